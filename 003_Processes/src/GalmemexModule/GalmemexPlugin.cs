/*
 * Registers this module with the host: it names itself, registers entities when initialized, and
 * maps handler keys to the save, move-measure and remote-report handler types and to the web API
 * startup type. The start, stop and reset hooks do nothing.
 */
using System;
using System.Collections.Generic;
using Processes.MoveMeasure;
using Processes.Save;
using RemoteReporting;
using VCLib.Common;
using VCLib.WebApi.Holders;
using WebApiHost;

namespace GalmemexModule
{
    public class GalmemexPlugin : ModuleBase
    {
        public GalmemexPlugin(ModuleStarter starter) : base(starter)
        {
        }
        public override string GetModuleName() => "GALMEMEX";
        public override void Initialize()
        {
            EntityRegistry.RegisterEntities(Conveyor);
        }
        public override void RegisterHandlers()
        {
            // The first three keys are scoped by GetModuleName, so renaming the module changes the
            // keys these handlers are found under. The web API key uses the fixed VCLib scope and
            // SetHandler instead of SetDefaultHandler.
            Conveyor.SetDefaultHandler(new HandlerKey(GetModuleName(), "SaveNotifyHandler"), typeof(SaveProcessHandler));
            Conveyor.SetDefaultHandler(new HandlerKey(GetModuleName(), "StageProcessHandler"), typeof(MoveMeasureProcessHandler));
            Conveyor.SetDefaultHandler(new HandlerKey(GetModuleName(), "RemoteReportCreateHolder"), typeof(RemoteReportCreateHolder));
            Conveyor.SetHandler(new HandlerKey("VCLib", "WebApiHolder"), typeof(WebApiStartup));
        }
        public override void OnStart()
        {
        }
        public override void OnStop()
        {
        }
        public override void OnReset()
        {
        }
        /// <summary>
        /// Turns "a=1; B = 2" into a=1 and b=2: keys are trimmed and lowercased and values are
        /// trimmed. A pair without '=' gets an empty value, a repeated key keeps its last value,
        /// and in "a=b=c" the text after the second '=' is dropped.
        /// </summary>
        private Dictionary<string, string> ParseSettings(string settings)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            foreach (var pair in settings.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = pair.Split(new string[] { "=" }, StringSplitOptions.RemoveEmptyEntries);
                result[parts[0].Trim().ToLower()] = parts.Length > 1 ? parts[1].Trim() : string.Empty;
            }
            return result;
        }
    }
}
