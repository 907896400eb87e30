// The host's part of the application server and no more: it reads the settings, creates the
// platform context, loads the EHR module and the GALMEMEX plug-in, starts them, fills the store with the
// report menu items of the data file its settings name, and runs until stopped.
using System;
using System.Configuration;
using System.Threading;
using EntityNamespace;
using SqlAccess;
using VCLib.Entities;
using VCLib.Server;

namespace Host
{
    public static class Program
    {
        /// <summary>Creates the context, loads both modules and starts their handlers, holders and web API.</summary>
        public static ApplicationServer Start()
        {
            var version = ConfigurationManager.AppSettings["DatabaseVersion"];
            if (version != null && !MemoryDatabase.Versions.Contains(version)) MemoryDatabase.Versions.Add(version);
            var server = new ApplicationServer(AppContext.BaseDirectory);
            Ehr.PipeChannelListener.Startup();
            Ehr.PipeChannelListener.ConfigureStarter(server.Starter);
            server.Load(new Ehr.PipeChannelListener(server.Starter), new GalmemexModule.GalmemexPlugin(server.Starter));
            UserContext.SignIn((UserLink)EntityLookup.CreateEntity("VCLib.USER", true), true);
            server.Start();
            var data = ConfigurationManager.AppSettings["ReportData"];
            if (data != null) server.LoadData(System.IO.Path.Combine(AppContext.BaseDirectory, data));
            return server;
        }

        public static void Main()
        {
            var server = Start();
            Console.WriteLine("Started; web API on " + ConfigurationManager.AppSettings["WebApiUrl"] + ". Ctrl+C stops.");
            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            using var term = System.Runtime.InteropServices.PosixSignalRegistration.Create(System.Runtime.InteropServices.PosixSignal.SIGTERM, e => { e.Cancel = true; stop.Set(); });
            stop.Wait();
            server.Stop();
        }
    }
}
