using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using VCLib.Common;

namespace Processes.Versioning
{
	/// <summary>
	/// Переопределенный класс серверных процедур
	/// </summary>
	public sealed class VersionProcessPlugin : Processing.ProcessHandler
	{
		#region Public methods

		/// <summary>
		/// Получить описание собственных процедур
		/// </summary>
		public override List<ProcessModel.CommandInfo> GetProcesses()
		{
			List<ProcessModel.CommandInfo> descriptions = base.GetProcesses();
			// BLANK_PROCESS is registered here and skipped in BeforeExecute and Execute, so it
			// does nothing and requests no transaction.
			descriptions.Add(new ProcessModel.CommandInfo("GetServerVersion", null));
			descriptions.Add(new ProcessModel.CommandInfo("BLANK_PROCESS", null));
			return descriptions;
		}

		/// <summary>
		/// Перед выполнением собственных серверных процедур
		/// </summary>
		public override void BeforeExecute(Process process, ProcessOutput output)
		{
			if (process.Name == "BLANK_PROCESS")
				return;

			// Execute takes its command's transaction and connection from the database
			// transaction, so every other process here must set NeedTransaction on the head
			// process first.
			process.GetHeadProcess().NeedTransaction = true;
		}

		/// <summary>
		/// Процедуры приложения, выполняемые на сервере
		/// </summary>
		public override void Execute(Process process, ProcessOutput output)
		{
			if (process.Name == "BLANK_PROCESS")
				return;

			var transaction = DataAccess.Database.GetTransaction(out var token);
			using (IDbCommand command = SqlAccess.ConnectionFactory.GetDefault().CreateCommand())
			{
				command.Transaction = transaction;
				command.Connection = transaction.Connection;
				command.CommandText = "select top 1 [version] from dbo.t_version";
				using (IDataReader reader = (IDataReader)CommandRunners.CommandRunner.ExecuteCommand(command, ExecutionModes.CommandBehavior.Default, token))
				{
					// The result is the assembly major version, a dot, then the first database
					// version string; with major 3 and "12.5" it reads "3.12.5". An empty
					// t_version yields just "3.".
					string version = Assembly.GetExecutingAssembly().GetName().Version.Major + ".";
					if (reader.Read())
						version += reader.GetString(0);
					output[process] = version;
				}
			}
		}
		#endregion
	}
}
