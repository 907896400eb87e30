// Stand-in for the platform's SQL Server access. SQL Server cannot run here: the connection factory
// hands out an in-memory connection that runs, as they are, the statements the parts send.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;

namespace SqlAccess
{
    /// <summary>
    /// Statements change the shared in-memory state the moment they run, and a rollback only
    /// replays the undo actions recorded on the connection, so, unlike SQL Server, other
    /// connections see uncommitted counter values and refbook loads at once.
    /// </summary>
    public class ConnectionFactory
    {
        static readonly ConnectionFactory instance = new ConnectionFactory();
        public static ConnectionFactory GetDefault() => instance;
        public static string GetDatabaseType() => "MEMORY";

        public IDbConnection CreateConnection() => new MemoryConnection();
        public IDbCommand CreateCommand() => new MemoryCommand();
        public IDbDataParameter CreateParameter(string name, object value) => new MemoryParameter { ParameterName = name, Value = value };
    }

    /// <summary>The stand-in database: the rows of dbo.t_version, the number counters, the procedures and the refbook loads they took over.</summary>
    public static class MemoryDatabase
    {
        public static readonly List<string> Versions = new List<string>();
        public static readonly Dictionary<(int, string), int> Counters = new Dictionary<(int, string), int>();

        /// <summary>Runs a named procedure; registered by the parts that ship its logic.</summary>
        public static readonly Dictionary<string, Func<MemoryCommand, object>> Procedures = new Dictionary<string, Func<MemoryCommand, object>>(StringComparer.OrdinalIgnoreCase)
        {
            ["sp_GenerateNumber"] = GenerateNumber,
            ["dbo.sp_Process_BR9AP1S2QB"] = ProcessRefbook,
            ["dbo.sp_Process_EP3FVD4DUL"] = ProcessRefbook,
        };

        /// <summary>The refbook loads a dbo.sp_Process_* procedure took over: code, name, version, OID and the columns of its temp table.</summary>
        public static readonly List<string[]> RefbookLoads = new List<string[]>();

        /// <summary>Takes over a refbook load from the temp table named after its code, created on the same connection.</summary>
        static object ProcessRefbook(MemoryCommand command)
        {
            var code = (string)command.Value("@Code");
            if (!command.Connection.TempTables.TryGetValue("#" + code, out var columns))
                throw new InvalidOperationException("Invalid object name '#" + code + "'.");
            var load = new[] { code, (string)command.Value("@Name"), (string)command.Value("@CurrVersion"), (string)command.Value("@OID"), columns };
            lock (RefbookLoads) RefbookLoads.Add(load);
            command.Connection.Undo.Add(() => { lock (RefbookLoads) RefbookLoads.Remove(load); });
            return 0;
        }

        /// <summary>Draws the next number of the counter of an entity id and number name, @count steps at once.</summary>
        static object GenerateNumber(MemoryCommand command)
        {
            var key = (Convert.ToInt32(command.Value("@EntityID")), (string)command.Value("@NumberName"));
            var count = command.Value("@count") == null ? 1 : Convert.ToInt32(command.Value("@count"));
            if (count < 1) return -1;
            lock (Counters)
            {
                Counters.TryGetValue(key, out var last);
                Counters[key] = last + count;
                command.Connection.Undo.Add(() => { lock (Counters) Counters[key] = last; });
                return last + 1;
            }
        }
    }

    public class MemoryConnection : IDbConnection
    {
        internal readonly List<Action> Undo = new List<Action>();
        /// <summary>The temp tables created on this connection, with their column lists.</summary>
        public readonly Dictionary<string, string> TempTables = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public string ConnectionString { get; set; } = "";
        public int ConnectionTimeout => 0;
        public string Database => "memory";
        public ConnectionState State { get; private set; }
        public IDbTransaction BeginTransaction() => new MemoryTransaction(this);
        public IDbTransaction BeginTransaction(IsolationLevel il) => BeginTransaction();
        public void ChangeDatabase(string databaseName) { }
        public void Close() => State = ConnectionState.Closed;
        public IDbCommand CreateCommand() => new MemoryCommand { Connection = this };
        /// <summary>
        /// Only sets State, so opening never fails or times out as a SQL Server connection can.
        /// </summary>
        public void Open() => State = ConnectionState.Open;
        public void Dispose() => Close();
    }

    public class MemoryTransaction : IDbTransaction
    {
        readonly MemoryConnection connection;
        public MemoryTransaction(MemoryConnection connection) { this.connection = connection; connection.Undo.Clear(); }
        public IDbConnection Connection => connection;
        /// <summary>
        /// Always reports ReadCommitted, because BeginTransaction drops the level it is given,
        /// while a SQL Server transaction reports the level it was begun with.
        /// </summary>
        public IsolationLevel IsolationLevel => IsolationLevel.ReadCommitted;
        public void Commit() => connection.Undo.Clear();
        public void Rollback()
        {
            for (int i = connection.Undo.Count - 1; i >= 0; i--) connection.Undo[i]();
            connection.Undo.Clear();
        }
        /// <summary>
        /// Does nothing, so a transaction disposed without Commit keeps its changes, whereas the
        /// SQL Server client rolls back an uncommitted transaction when it is disposed.
        /// </summary>
        public void Dispose() { }
    }

    public class MemoryParameter : IDbDataParameter
    {
        public DbType DbType { get; set; }
        public ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public bool IsNullable => true;
        public string ParameterName { get; set; }
        public string SourceColumn { get; set; }
        public DataRowVersion SourceVersion { get; set; }
        public object Value { get; set; }
        public byte Precision { get; set; }
        public byte Scale { get; set; }
        public int Size { get; set; }
    }

    public class MemoryParameters : List<object>, IDataParameterCollection
    {
        public object this[string parameterName]
        {
            get => this.Cast<IDataParameter>().FirstOrDefault(p => string.Equals(p.ParameterName.TrimStart('@'), parameterName.TrimStart('@'), StringComparison.OrdinalIgnoreCase));
            set => throw new NotSupportedException();
        }
        public bool Contains(string parameterName) => this[parameterName] != null;
        public int IndexOf(string parameterName) => IndexOf(this[parameterName]);
        public void RemoveAt(string parameterName) => Remove(this[parameterName]);
    }

    public class MemoryCommand : IDbCommand
    {
        public string CommandText { get; set; }
        public int CommandTimeout { get; set; }
        public CommandType CommandType { get; set; }
        public MemoryConnection Connection { get; set; }
        IDbConnection IDbCommand.Connection { get => Connection; set => Connection = (MemoryConnection)value; }
        public IDataParameterCollection Parameters { get; } = new MemoryParameters();
        public IDbTransaction Transaction { get; set; }
        public UpdateRowSource UpdatedRowSource { get; set; }
        public void Cancel() { }
        public IDbDataParameter CreateParameter() => new MemoryParameter();
        public void Dispose() { }
        public void Prepare() { }

        public object Value(string name) => ((IDataParameter)((MemoryParameters)Parameters)[name])?.Value;

        public int ExecuteNonQuery()
        {
            var text = CommandText.Trim();
            if (text.StartsWith("CREATE TABLE #", StringComparison.OrdinalIgnoreCase))
            {
                var open = text.IndexOf('(');
                Connection.TempTables[text.Substring(13, open - 13).Trim()] = text.Substring(open + 1, text.LastIndexOf(')') - open - 1);
                return 0;
            }
            if (!MemoryDatabase.Procedures.TryGetValue(text, out var procedure))
                throw new NotSupportedException("The stand-in database does not run: " + text);
            var result = procedure(this);
            var returned = Parameters.Cast<IDataParameter>().FirstOrDefault(p => p.Direction == ParameterDirection.ReturnValue);
            if (returned != null) returned.Value = result;
            return 0;
        }

        public IDataReader ExecuteReader() => ExecuteReader(CommandBehavior.Default);

        public IDataReader ExecuteReader(CommandBehavior behavior)
        {
            if (!CommandText.Trim().Equals("select top 1 [version] from dbo.t_version", StringComparison.OrdinalIgnoreCase))
                throw new NotSupportedException("The stand-in database does not run: " + CommandText);
            var table = new DataTable();
            table.Columns.Add("version", typeof(string));
            lock (MemoryDatabase.Versions)
                foreach (var version in MemoryDatabase.Versions.Take(1)) table.Rows.Add(version);
            return table.CreateDataReader();
        }

        /// <summary>
        /// Always throws, where an ADO.NET command would return the first column of the first row.
        /// </summary>
        public object ExecuteScalar() => throw new NotSupportedException();
    }
}

namespace ExecutionModes
{
    public enum CommandBehavior { Default, NonQuery }
}

namespace CommandRunners
{
    public static class CommandRunner
    {
        /// <summary>Runs a command as a reader or without a result, after a cancellation check.</summary>
        public static object ExecuteCommand(IDbCommand command, ExecutionModes.CommandBehavior behavior, CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            if (behavior == ExecutionModes.CommandBehavior.NonQuery) return command.ExecuteNonQuery();
            return command.ExecuteReader();
        }
    }
}

namespace DataAccess
{
    public static class Database
    {
        /// <summary>The transaction of the running head process: the one it asked for, or null when it asked for none.</summary>
        public static IDbTransaction GetTransaction(out CancellationToken token)
        {
            var head = VCLib.Common.Process.Current?.GetHeadProcess() ?? throw new InvalidOperationException("No process is running.");
            token = head.Cancellation.Token;
            return head.Transaction;
        }
    }
}
