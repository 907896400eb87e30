using System;
using System.Collections.Generic;

using VCLib.Common;

using ProcessEvents;
using ProcessModel;
using ProcessTargets;
using Processing;


namespace SaveHandlers
{
    /// <summary>
    /// Handles the "Save" process; at the Check stage it casts the object to EntityLookup, so a
    /// non-EntityLookup object fails the check with an invalid cast.
    /// </summary>
    class PersonCardHandler: ProcessHandler
    {
        public override List<CommandInfo> GetProcesses()
        {
            var result = base.GetProcesses();
            result.Add(new CommandInfo("Save", null));
            return result;
        }
        

        public override void HandleStage(ProcessStage stage, Process callee, ProcessOutput output)
        {
            if (stage == ProcessStage.Check)
            {
                var v=(EntityLookup)callee.Object;
                return;
            }
            // The Completed stage uses an "is" test, so other object types pass through silently.
            if(stage == ProcessStage.Completed && callee.Object is EntityLookup)
            {
                var v = (EntityLookup)callee.Object;
            }
        }
    }
}
