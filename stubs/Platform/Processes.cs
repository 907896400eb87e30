// Stand-in for the application server's processes: a process is run by the handlers registered for
// its name, stage by stage (check, before, execute, number, completed), in one transaction when asked.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EntityNamespace;
using ProcessEvents;
using ProcessModel;
using Processing;
using Registration.Core;

namespace ProcessEvents
{
    public enum ProcessStage { Check, Before, Execute, Number, Completed }
}

namespace ProcessModel
{
    /// <summary>A process name a handler serves, with the data name it is limited to (null for any).</summary>
    public class CommandInfo
    {
        public CommandInfo(string name, string target) { Name = name; Target = target; }
        public string Name { get; }
        public string Target { get; }
    }
}

namespace IProcessHandlers
{
    public interface IProcessHandler
    {
        List<CommandInfo> GetProcesses();
        void HandleStage(ProcessStage stage, VCLib.Common.Process process, VCLib.Common.ProcessOutput output);
    }
}

namespace Processing
{
    /// <summary>Base of process handlers: each stage goes to its own overridable method.</summary>
    public class ProcessHandler : IProcessHandlers.IProcessHandler
    {
        public virtual List<CommandInfo> GetProcesses() => new List<CommandInfo>();

        public virtual void HandleStage(ProcessStage stage, VCLib.Common.Process process, VCLib.Common.ProcessOutput output)
        {
            if (stage == ProcessStage.Before) BeforeExecute(process, output);
            else if (stage == ProcessStage.Execute) Execute(process, output);
            else if (stage == ProcessStage.Number) ExecuteNumberProcess(process, output);
        }

        public virtual void BeforeExecute(VCLib.Common.Process process, VCLib.Common.ProcessOutput output) { }
        public virtual void Execute(VCLib.Common.Process process, VCLib.Common.ProcessOutput output) { }
        public virtual void ExecuteNumberProcess(VCLib.Common.Process process, VCLib.Common.ProcessOutput output) { }
    }
}

namespace Registration.Core
{
    /// <summary>The handlers of each process name.</summary>
    public static class ProcessRegistry
    {
        static readonly List<(string Name, string Target, IProcessHandlers.IProcessHandler Handler)> handlers = new List<(string, string, IProcessHandlers.IProcessHandler)>();

        public static void AddHandler(string name, string target, IProcessHandlers.IProcessHandler handler)
        {
            lock (handlers) handlers.Add((name, target, handler));
        }

        /// <summary>Registers the handler for every process its list names.</summary>
        public static void AddHandler(IProcessHandlers.IProcessHandler handler)
        {
            foreach (var command in handler.GetProcesses()) AddHandler(command.Name, command.Target, handler);
        }

        public static void RemoveHandler(IProcessHandlers.IProcessHandler handler)
        {
            lock (handlers) handlers.RemoveAll(h => h.Handler == handler);
        }

        public static List<IProcessHandlers.IProcessHandler> Find(string name, object target)
        {
            var entity = target as EntityLookup;
            lock (handlers)
                return handlers.Where(h => h.Name == name && (h.Target == null || (entity != null && entity.Definition.IsA(h.Target))))
                    .Select(h => h.Handler).Distinct().ToList();
        }
    }
}

namespace VCLib.Common
{
    public class ProcessStatus
    {
        public int ProgressPercent { get; set; }
        public string ProcessDescription { get; set; }
    }

    public enum Status { Completed, Failed, Cancelled }

    public class ProcessContext { }

    public interface IProcessObserver
    {
        bool InvokeRequired { get; }
        object InvokeDelegate(Delegate method);
        object Invoke(Delegate method, params object[] args);
        bool Start(Process process);
        void OnProgress(Process process, ProcessStatus status);
        void OnCompleted(Process process, ProcessOutput output, Exception error, Status state, ProcessContext context);
    }

    /// <summary>The results of a run, by process, with the validation errors of its saves.</summary>
    public class ProcessOutput
    {
        readonly Dictionary<Process, object> results = new Dictionary<Process, object>();
        internal readonly List<string> ValidationErrors = new List<string>();

        public object this[Process process]
        {
            get { lock (results) return results.TryGetValue(process, out var value) ? value : null; }
            set { lock (results) results[process] = value; }
        }

        public bool HasValidationErrors(out string info)
        {
            info = string.Join(Environment.NewLine, ValidationErrors);
            return ValidationErrors.Count > 0;
        }
    }

    public static class ProcessManager
    {
        public static void Cancel(Process process) => process.Cancellation.Cancel();
    }

    public static class ErrorLogger
    {
        public static void Log(string text, string source) => Console.Error.WriteLine($"[{source}] {text}");
    }

    /// <summary>A server process: a name, an object, parameters, and what it adds to be saved with it.</summary>
    public class Process
    {
        static readonly AsyncLocal<Process> running = new AsyncLocal<Process>();
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        readonly List<object> added = new List<object>();
        string abortMessage;
        IProcessObserver observer;
        internal readonly CancellationTokenSource Cancellation = new CancellationTokenSource();
        internal IDbTransaction Transaction;

        public Process(string name) : this(name, null) { }
        public Process(string name, object obj) { Name = name; Object = obj; }

        public string Name { get; }
        public object Object { get; set; }
        public Process Parent { get; private set; }
        public bool NeedTransaction { get; set; }
        public int Percent { get; private set; }
        public string StatusText { get; private set; }

        /// <summary>The process now running on this thread.</summary>
        public static Process Current => running.Value;

        public Process GetHeadProcess() => Parent == null ? this : Parent.GetHeadProcess();
        public void SetParameterValue(string name, object value) => parameters[name] = value;
        public object GetParameterValue(string name) => parameters.TryGetValue(name, out var value) ? value : null;

        /// <summary>Adds a process to run after this one's execution, or a data object to save with it.</summary>
        public void Add(object item) => added.Add(item);

        /// <summary>Marks the process aborted: it stops after the stage now running, and the run throws with the text.</summary>
        public void Abort(string message) => abortMessage = abortMessage ?? message;

        public void SetProcesStatus(int percent, string text)
        {
            Cancellation.Token.ThrowIfCancellationRequested();
            Percent = percent;
            StatusText = text;
            GetHeadProcess().observer?.OnProgress(this, new ProcessStatus { ProgressPercent = percent, ProcessDescription = text });
        }

        public ProcessOutput Run()
        {
            var output = new ProcessOutput();
            Run(output);
            return output;
        }

        /// <summary>Runs the process on another thread, telling the observer its start, progress and end.</summary>
        public void RunAsync(IProcessObserver processObserver)
        {
            observer = processObserver;
            observer.Start(this);
            Task.Run(() =>
            {
                var output = new ProcessOutput();
                Exception error = null;
                try { Run(output); }
                catch (Exception ex) { error = ex; }
                observer.OnCompleted(this, output, error, error == null ? Status.Completed : Cancellation.IsCancellationRequested ? Status.Cancelled : Status.Failed, new ProcessContext());
            });
        }

        internal void Run(ProcessOutput output)
        {
            var handlers = ProcessRegistry.Find(Name, Object);
            if (handlers.Count == 0) throw new InvalidOperationException("Процесс " + Name + " не обслуживается ни одним обработчиком.");
            var previous = running.Value;
            running.Value = this;
            try
            {
                foreach (ProcessStage stage in Enum.GetValues(typeof(ProcessStage)))
                {
                    Cancellation.Token.ThrowIfCancellationRequested();
                    var head = GetHeadProcess();
                    if (head.NeedTransaction && (stage == ProcessStage.Execute || stage == ProcessStage.Number)) head.EnlistTransaction();
                    foreach (var handler in handlers)
                    {
                        handler.HandleStage(stage, this, output);
                        if (abortMessage != null) throw new ProcessAbortedException(abortMessage);
                    }
                    if (stage == ProcessStage.Execute) RunAdded(output);
                }
                if (Parent == null) Transaction?.Commit();
            }
            catch
            {
                if (Parent == null) Transaction?.Rollback();
                throw;
            }
            finally
            {
                running.Value = previous;
                if (Parent == null && Transaction != null) { Transaction.Connection?.Close(); Transaction = null; }
            }
        }

        /// <summary>The transaction of this (head) process, opened on first use; the head commits or rolls it back at its end.</summary>
        internal IDbTransaction EnlistTransaction()
        {
            if (Transaction == null)
            {
                var connection = SqlAccess.ConnectionFactory.GetDefault().CreateConnection();
                connection.Open();
                Transaction = connection.BeginTransaction();
            }
            return Transaction;
        }

        void RunAdded(ProcessOutput output)
        {
            foreach (var item in added)
            {
                var child = item as Process ?? new Process("Save", item);
                child.Parent = this;
                child.Run(output);
            }
        }
    }

    public class ProcessAbortedException : Exception
    {
        public ProcessAbortedException(string message) : base(message) { }
    }
}
