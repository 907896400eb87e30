/*
 * Lists a "Delete" command among the handler's processes; the stage handler is empty, so every
 * stage passes through it without any work.
 */
using System.Collections.Generic;
using EHR.Entities;
using VCLib.Common;
using VCLib.Server;

namespace Processes.Deletion
{
	internal class DeleteProcessPlugin : Processing.ProcessHandler
	{
		public override List<ProcessModel.CommandInfo> GetProcesses()
		{
			// Starting from the base list keeps the inherited commands listed alongside Delete.
			List<ProcessModel.CommandInfo> list = base.GetProcesses();
			list.Add(new ProcessModel.CommandInfo("Delete", null));
			return list;
		}
		public override void HandleStage(ProcessEvents.ProcessStage stage, Process process, ProcessOutput output)
		{
		}
	}
}
