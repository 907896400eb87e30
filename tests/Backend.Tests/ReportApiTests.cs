/*
 * Exercises the report web API of the running program over HTTP at a fixed local address, with
 * menu items built in the store for grouped reports (type 1), document reports (type 2) and
 * exports (type 5). A run is created with a POST to create/{menu item}/{mode} carrying name/value
 * parameter pairs as JSON. It is then polled through get/status until its status leaves 0, and
 * fetched through get/result or get/file. Each finished run leaves a
 * GALMEMEX.REPORT_CREATE_HISTORY record under its process id. The last tests drive
 * ReportHistoryTask and RemoteReportCreateHolder directly, to check how outcomes are recorded and
 * how the holder refuses and cancels runs.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using EntityNamespace;
using Newtonsoft.Json.Linq;
using RemoteReporting;
using ReportHistory;
using VCLib.Common;
using VCLib.Common.Collections;
using VCLib.Entities;
using Xunit;

namespace Backend.Tests
{
    /// <summary>The report web API of the running program, with menu items of types 1, 2 and 5 in its store.</summary>
    [Collection("program")]
    public class ReportApiTests
    {
        /// <summary>
        /// One client serves all tests; paths are relative to the report API base, so the program
        /// must be listening on that port.
        /// </summary>
        static readonly HttpClient client = new HttpClient { BaseAddress = new Uri("http://127.0.0.1:5080/api/report/") };

        /// <summary>
        /// Adds a new row to a collection field of owner, lets fill set its fields and returns the
        /// row, so callers can nest rows as DocumentReport does.
        /// </summary>
        static EntityLookup Add(EntityLookup owner, string list, Action<EntityLookup> fill)
        {
            var item = ((EntityCollection)owner.Fields()[list]).AddNew();
            fill(item);
            return item;
        }

        /// <summary>
        /// Saves a menu item pointing at the given report; its id is what the API takes in its
        /// paths.
        /// </summary>
        static Guid MenuItem(string name, int type, EntityLookup report)
        {
            var item = EntityLookup.CreateEntity("VCLib.REPORT_MENU_ITEM", true);
            item.Fields()["NAME"].SetValue(name);
            item.Fields()["REPORT_TYPE"].SetValue(type);
            item.Fields()["GENERIC_REPORT_MODULE"].SetValue(report);
            item.Save();
            return item.GetId();
        }

        /// <summary>A grouped report with the parameters PERIOD (default value) and MO (field set value), and a formatter filled as asked.</summary>
        static Guid GroupedReport(Action<EntityLookup> formatter)
        {
            var report = EntityLookup.CreateEntity("VCLib.GENERIC_REPORT", true);
            report.Fields()["NAME"].SetValue("Сводный отчёт");
            var fieldSet = EntityLookup.CreateEntity("VCLib.FIELD_SET", true);
            // The field set supplies ?MO and the parameter's default value supplies ?PERIOD, which
            // are the two parameter names the API lists.
            Add(fieldSet, "VALUES", v => v.Fields()["VALUE"].SetValue("?MO"));
            Add(report, "PARAMETERS", p => { p.Fields()["DEFAULT_VALUE"].SetValue("Period = ?PERIOD"); p.Fields()["FIELD_SET"].SetValue(fieldSet); });
            // Passing null leaves the report without a formatter, which makes its result come out
            // as view.json.
            if (formatter != null) Add(report, "FORMATTERS", formatter);
            return MenuItem("Сводный отчёт", 1, report);
        }

        static Guid DocumentReport()
        {
            var report = EntityLookup.CreateEntity("VCLib.REPORT_DOCUMENT", true);
            report.Fields()["NAME"].SetValue("Акты");
            report.Fields()["FILTER_KEY"].SetValue("Date >= ?DATE");
            // The template writes files; with one master relation and two template relations, a
            // run gives two files named after the templates.
            var template = Add(report, "CREATE_TEMPLATE", t => t.Fields()["FILE_OUTPUT"].SetValue(true));
            Add(template, "RELATIONS", r => r.Fields()["IS_MASTER"].SetValue(true));
            Add(template, "RELATIONS", r => r.Fields()["TEMPLATE"].SetValue("акт.docx"));
            Add(template, "RELATIONS", r => r.Fields()["TEMPLATE"].SetValue("реестр.docx"));
            return MenuItem("Акты", 2, report);
        }

        static Guid ExportReport()
        {
            var export = EntityLookup.CreateEntity("VCLib.EXPORT_DATA", true);
            export.Fields()["NAME"].SetValue("Выгрузка");
            // The export's report name holds ?YEAR, which becomes its parameter, and
            // OUTPUT_FILE_NAME names the file served later.
            Add(export, "REPORTS", r => { r.Fields()["NAME"].SetValue("?YEAR"); r.Fields()["OUTPUT_FILE_NAME"].SetValue("выгрузка.csv"); });
            return MenuItem("Выгрузка", 5, export);
        }

        /// <summary>
        /// A null body sends the POST with no content; Result blocks until the answer arrives.
        /// </summary>
        static HttpResponseMessage Post(string path, string body = null) =>
            client.PostAsync(path, body == null ? null : new StringContent(body, Encoding.UTF8, "application/json")).Result;

        static JToken Json(HttpResponseMessage answer)
        {
            // A status other than OK fails with the answer body as the message, so server errors
            // show in the test output.
            Assert.True(answer.StatusCode == HttpStatusCode.OK, answer.Content.ReadAsStringAsync().Result);
            return JToken.Parse(answer.Content.ReadAsStringAsync().Result);
        }

        static JObject Finished(Guid run)
        {
            // Polls up to 100 times, 100 ms apart (about ten seconds), and returns the first
            // status other than 0; a run that never leaves 0 throws TimeoutException.
            for (int i = 0; i < 100; i++)
            {
                var status = (JObject)Json(Post("get/status/" + run));
                if ((int)status["status"] != 0) return status;
                Thread.Sleep(100);
            }
            throw new TimeoutException();
        }

        /// <summary>
        /// Mode 0 runs the report normally and mode 1 asks for the JSON view; the returned
        /// process_id names the run in every later call.
        /// </summary>
        static Guid Create(Guid menuItem, int mode, string body) => (Guid)Json(Post($"create/{menuItem}/{mode}", body))["process_id"];

        [Fact]
        public void ListAndParametersServeTheMenuItems()
        {
            var grouped = GroupedReport(f => f.Fields()["TEMPLATE"].SetValue("Сводный.xlsx"));
            var list = (JArray)Json(Post("get/list"));
            var item = list.Single(i => (Guid)i["REPORT_MENU_ITEM_ID"] == grouped);
            Assert.Equal("Сводный отчёт", (string)item["NAME"]);
            Assert.Equal(1, (int)item["REPORT_TYPE"]);

            var parameters = (JArray)Json(Post("get/parameters/" + grouped));
            // Parameters come in no fixed order, so names are sorted descending (PERIOD, then MO)
            // before comparing; an unknown menu item gives 404.
            Assert.Equal(new[] { "PERIOD", "MO" }, parameters.Select(p => (string)p["name"]).OrderByDescending(n => n));
            Assert.Equal(HttpStatusCode.NotFound, Post("get/parameters/" + Guid.NewGuid()).StatusCode);
        }

        [Fact]
        public void GroupedReportRunsThroughItsFormatterOrAsJson()
        {
            var grouped = GroupedReport(f => f.Fields()["TEMPLATE"].SetValue("Сводный.xlsx"));
            // The given values are put into the formatter output as name = value lines, and status
            // 1 with percent 100 marks a finished run.
            var run = Create(grouped, 0, "[{\"name\":\"PERIOD\",\"value\":\"2026\"},{\"name\":\"MO\",\"value\":\"0001\"}]");
            var status = Finished(run);
            Assert.Equal(1, (int)status["status"]);
            Assert.Equal(100, (int)status["percent"]);
            var answer = Post("get/result/" + run);
            // The result is a download named after the formatter template, with the xlsx content
            // type.
            Assert.Equal("Сводный.xlsx", answer.Content.Headers.ContentDisposition.FileNameStar);
            Assert.Equal("application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", answer.Content.Headers.ContentType.MediaType);
            var text = answer.Content.ReadAsStringAsync().Result;
            Assert.Contains("PERIOD = 2026", text);
            Assert.Contains("MO = 0001", text);

            // Mode 1 returns view.json holding the given value instead of the formatter file, and
            // the history records the extension json.
            var asJson = Create(grouped, 1, "[{\"name\":\"PERIOD\",\"value\":\"2025\"}]");
            Assert.Equal("view.json", (string)Finished(asJson)["files"][0]["Name"]);
            var view = JObject.Parse(Post("get/result/" + asJson).Content.ReadAsStringAsync().Result);
            Assert.Contains("2025", view["reports"][0]["values"].Select(v => (string)v));
            var history = (ReportCreateHistoryEntity)EntityLookup.ReadEntity("GALMEMEX.REPORT_CREATE_HISTORY", asJson);
            Assert.Equal("json", history.FileExtension().AsString());
            // Without a formatter, mode 0 also gives view.json; a formatter with only FILE_NAME
            // gives a file of that name, and the history takes its extension, csv.
            var withoutFormatter = Create(GroupedReport(null), 0, "[]");
            Assert.Equal("view.json", (string)Finished(withoutFormatter)["files"][0]["Name"]);
            var byFileName = Create(GroupedReport(f => f.Fields()["FILE_NAME"].SetValue("Сводный.csv")), 0, "[]");
            Assert.Equal("Сводный.csv", (string)Finished(byFileName)["files"][0]["Name"]);
            Assert.Equal("csv", ((ReportCreateHistoryEntity)EntityLookup.ReadEntity("GALMEMEX.REPORT_CREATE_HISTORY", byFileName)).FileExtension().AsString());

            // A JSON null body is refused with 400.
            Assert.Equal(HttpStatusCode.BadRequest, Post($"create/{grouped}/0", "null").StatusCode);
        }

        [Fact]
        public void DocumentReportWithSeveralFilesComesAsAZipNamedAfterTheReport()
        {
            // Both output files are listed in the status, and the history stores zip because they
            // are packed together when served.
            var run = Create(DocumentReport(), 0, "[{\"name\":\"DATE\",\"value\":\"2026-12-01\"}]");
            var status = Finished(run);
            Assert.Equal(new[] { "акт.docx", "реестр.docx" }, status["files"].Select(f => (string)f["Name"]));
            Assert.Equal("zip", ((ReportCreateHistoryEntity)EntityLookup.ReadEntity("GALMEMEX.REPORT_CREATE_HISTORY", run)).FileExtension().AsString());

            // Cancelling a finished run answers OK and drops its task from the holder, yet the
            // status still reads as finished with both files, now served from the history.
            Assert.Equal(HttpStatusCode.OK, Post("cancel/" + run).StatusCode);
            Assert.False(RemoteReportCreateHolder.Instance.TryGetTask(run, out _));
            var saved = (JObject)Json(Post("get/status/" + run));
            Assert.Equal(1, (int)saved["status"]);
            Assert.Equal(2, saved["files"].Count());

            var answer = Post("get/result/" + run);
            // The zip is named after the report and holds the files in template order; the first
            // one contains the DATE value that was passed.
            Assert.Equal("Акты.zip", answer.Content.Headers.ContentDisposition.FileNameStar);
            using var zip = new ZipArchive(answer.Content.ReadAsStreamAsync().Result);
            Assert.Equal(new[] { "акт.docx", "реестр.docx" }, zip.Entries.Select(e => e.FullName));
            using var reader = new StreamReader(zip.Entries[0].Open());
            Assert.Contains("DATE = 2026-12-01", reader.ReadToEnd());
        }

        [Fact]
        public void ExportRunsAndItsFileIsServedFromTheHistory()
        {
            var run = Create(ExportReport(), 0, "[{\"name\":\"YEAR\",\"value\":\"2026\"}]");
            Assert.Equal(1, (int)Finished(run)["status"]);
            // A finished run no longer appears in get/active, and its file is served through
            // get/file under the export's output name.
            Assert.DoesNotContain(((JArray)Json(Post("get/active"))), s => (Guid)s["process_id"] == run);
            var file = Post("get/file/" + run);
            Assert.Equal("выгрузка.csv", file.Content.Headers.ContentDisposition.FileNameStar);
            Assert.Contains("YEAR = 2026", file.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void UnknownRunsAreNotFoundHaveNoFileAndCancelQuietly()
        {
            var unknown = Guid.NewGuid();
            // For an unknown id, status answers 404, file answers 204 with no content, and cancel
            // still answers OK.
            Assert.Equal(HttpStatusCode.NotFound, Post("get/status/" + unknown).StatusCode);
            Assert.Equal(HttpStatusCode.NoContent, Post("get/file/" + unknown).StatusCode);
            Assert.Equal(HttpStatusCode.OK, Post("cancel/" + unknown).StatusCode);
        }

        [Fact]
        public void HistoryRecordsFailuresCancellationsAndResultsOfNoKnownKind()
        {
            // Start creates the history record and OnCompleted closes it: a failure stores result
            // index 2, the exception text, and both start and end times.
            var failed = new ReportHistoryTask();
            var process = new Process("REPORT_CREATE");
            failed.Start(process);
            failed.OnCompleted(process, new ProcessOutput(), new Exception("нет данных"), Status.Failed, new ProcessContext());
            var saved = (ReportCreateHistoryEntity)EntityLookup.ReadEntity("GALMEMEX.REPORT_CREATE_HISTORY", failed.ReportId);
            Assert.Equal(2, saved.CreateResult().Index());
            Assert.Equal("нет данных", saved.ErrorText().AsString());
            Assert.False(saved.CreateStart().IsNull() || saved.CreateEnd().IsNull());

            // A task cancelled before completion, finishing with status Cancelled, stores result
            // index 3.
            var cancelled = new ReportHistoryTask();
            cancelled.Start(process);
            cancelled.Cancel();
            cancelled.OnCompleted(process, new ProcessOutput(), new OperationCanceledException(), Status.Cancelled, new ProcessContext());
            Assert.Equal(3, ((ReportCreateHistoryEntity)EntityLookup.ReadEntity("GALMEMEX.REPORT_CREATE_HISTORY", cancelled.ReportId)).CreateResult().Index());

            var unknownKind = new ReportHistoryTask();
            unknownKind.Start(process);
            // A plain string result is not a kind the task saves, so even a Completed run is
            // stored with index 2, like a failure.
            var output = new ProcessOutput();
            output[process] = "text";
            unknownKind.OnCompleted(process, output, null, Status.Completed, new ProcessContext());
            Assert.Equal(2, ((ReportCreateHistoryEntity)EntityLookup.ReadEntity("GALMEMEX.REPORT_CREATE_HISTORY", unknownKind.ReportId)).CreateResult().Index());
        }

        [Fact]
        public void HolderRefusesRunsUntilStartedAndCancelsPendingRunsOnStop()
        {
            // The shared instance is kept and put back in the finally block, so later tests find
            // the running holder whatever the new holder changes.
            var running = RemoteReportCreateHolder.Instance;
            try
            {
                var holder = new RemoteReportCreateHolder();
                var task = new ReportHistoryTask();
                // A holder that has not been started refuses registration with a fixed message.
                Assert.Equal("RemoteReportCreateHolder отключен", Assert.Throws<Exception>(() => holder.Register(task)).Message);

                holder.Start();
                holder.Register(task);
                task.Start(new Process("REPORT_CREATE"));
                // Stopping the holder cancels the runs it still holds, which sets CancelRequested
                // on the task.
                holder.Stop();
                Assert.True(task.CancelRequested);
            }
            finally { RemoteReportCreateHolder.Instance = running; }
        }
    }
}
