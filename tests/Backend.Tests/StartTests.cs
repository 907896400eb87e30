/*
 * Starts the services once for every test in the program collection, then checks that the started
 * host answers a process call, runs a save handler and serves the report list over HTTP.
 */
using System;
using System.Configuration;
using System.IO;
using System.Net.Http;
using Microsoft.AspNetCore.Builder;
using App.StageReports;
using EntityNamespace;
using VCLib.Common;
using VCLib.Server;
using Xunit;

namespace Backend.Tests
{
    /// <summary>Starts the NSI stand-in and the program once, as the README's commands do.</summary>
    public sealed class ProgramFixture : IDisposable
    {
        /// <summary>
        /// Initialized before Server, since initializers run in declaration order. Its URL comes
        /// from app settings and its data from the Data folder beside the test binaries.
        /// </summary>
        public WebApplication Nsi { get; set; } = global::Nsi.Program.Start(ConfigurationManager.AppSettings["NsiServiceUrl"], Path.Combine(AppContext.BaseDirectory, "Data"));
        public ApplicationServer Server { get; } = Host.Program.Start();
        /// <summary>
        /// Stops the server first, then blocks until the other web application has stopped.
        /// </summary>
        public void Dispose() { Server.Stop(); Nsi.StopAsync().Wait(); }
    }

    [CollectionDefinition("program")]
    public class ProgramCollection : ICollectionFixture<ProgramFixture> { }

    [Collection("program")]
    public class StartTests
    {
        [Fact]
        public void StartedProgramRunsEachModulesHandlersAndServesTheReportApi()
        {
            // Reads a configuration value through a process run; the expected value comes from the
            // test configuration.
            var setting = new Process("ServerConfigurationProcess", "EhrRusUserID");
            Assert.Equal("local-user", setting.Run()[setting]);

            var report = (StageReportEntity)EntityLookup.CreateEntity("GALMEMEX.STAGE_REPORT", true);
            report.Save();
            // A freshly saved report must have SignReportedTime filled, which shows a module save
            // handler ran.
            Assert.False(EntityLookup.ReadEntity("GALMEMEX.STAGE_REPORT", report.GetId()).Fields()["SignReportedTime"].IsNull());

            using var client = new HttpClient();
            // Posts with no body to the port the host listens on; the returned list must name each
            // shipped report.
            var answer = client.PostAsync("http://127.0.0.1:5080/api/report/get/list", null).Result;
            Assert.True(answer.IsSuccessStatusCode);
            var list = answer.Content.ReadAsStringAsync().Result;
            foreach (var shipped in new[] { "Мероприятия за период", "Акты выполненных мероприятий", "Выгрузка мероприятий" }) Assert.Contains(shipped, list);
        }
    }
}
