/*
 * Tracks one report-creation run as a process observer and records it in a history entity. The
 * constructor creates the history row for the current user and uses the row's id as the report id.
 * The host calls Start, then OnProgress as the status changes, then OnCompleted, which stores the
 * outcome and any produced files and saves the history. Cancel asks the process manager to stop
 * the run and sets a flag, so OnCompleted can tell a cancellation from a failure. A report log
 * result is converted to JSON and stored as a single file.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Text;
using Newtonsoft.Json.Linq;
using Reporting;
using VCLib.Common;
using VCLib.Common.Collections;
using VCLib.Entities;

namespace ReportHistory
{
    public class ReportHistoryTask : IProcessObserver
    {
        private Process _process;
        private EntityLookup _runContext;
        public ArrayList PendingEntries;
        private readonly Guid _reportId;
        private int _progress;
        private readonly ReportCreateHistoryEntity _history;
        private bool _isStarted;
        private bool _cancelRequested;
        private DateTime? _finishedAt;
        private ProcessStatus _latestStatus;
        private ProcessOutput _output;
        private Exception _error;
        private ReportResults _results;
        public ReportHistoryTask()
        {
            _history = (ReportCreateHistoryEntity)EntityLookup.CreateEntity("GALMEMEX.REPORT_CREATE_HISTORY", true);
            History.Users((UserLink)UserContext.Current().GetEntity());
            // The report id is the history row's own id, so ReportId can be used to find the saved
            // history.
            _reportId = History.ReportCreateHistoryId().Value;
        }
        public Guid ReportId => _reportId;
        public int Progress
        {
            get => _progress;
            set => _progress = value;
        }
        public ReportCreateHistoryEntity History => _history;
        /// <summary>The report mode asked for: 0 through the report's formatter, otherwise as JSON.</summary>
        public int Mode { get; private set; }
        public void SetMode(int mode) => Mode = mode;
        public GroupedReport Report { get; private set; }
        public void SetReport(GroupedReport report) => Report = report;
        public EntityLookup RunContext
        {
            get => _runContext;
            // Setting the run context also copies its id into the history's run id. That id must
            // be a Guid, or the cast throws.
            set
            {
                _runContext = value;
                History.RunId().Value = (Guid)_runContext.GetId();
            }
        }
        /// <summary>
        /// Kept in the history's ReportName field rather than in a local field, so whatever is set
        /// here is what gets saved.
        /// </summary>
        public string StatusMessage
        {
            get => History.ReportName().Value;
            set => History.ReportName().Value = value;
        }
        public bool IsStarted
        {
            get => _isStarted;
            private set => _isStarted = value;
        }
        public bool CancelRequested
        {
            get => _cancelRequested;
            private set => _cancelRequested = value;
        }
        public DateTime? FinishedAt
        {
            get => _finishedAt;
            private set => _finishedAt = value;
        }
        public ProcessStatus LatestStatus
        {
            get => _latestStatus;
            private set => _latestStatus = value;
        }
        public ProcessOutput Output
        {
            get => _output;
            private set => _output = value;
        }
        public Exception Error
        {
            get => _error;
            private set => _error = value;
        }
        public ReportResults Results
        {
            get => _results;
            private set => _results = value;
        }
        /// <summary>
        /// Calls are never marshalled: InvokeRequired is false, and both invoke methods below
        /// return null without calling the delegate.
        /// </summary>
        public bool InvokeRequired => false;
        /// <summary>
        /// Does nothing once the run has finished or before Start has supplied a process. Otherwise
        /// CancelRequested is set before the cancel call, so OnCompleted records the error as 3
        /// instead of 2.
        /// </summary>
        public void Cancel()
        {
            if (FinishedAt.HasValue)
                return;
            if (_process != null)
            {
                CancelRequested = true;
                ProcessManager.Cancel(_process);
            }
        }
        public object InvokeDelegate(Delegate method)
        {
            return null;
        }
        public object Invoke(Delegate method, params object[] args)
        {
            return null;
        }
        /// <summary>
        /// Keeps the process so Cancel can use it, and stamps the start time. Returns true whenever
        /// it is called.
        /// </summary>
        public bool Start(Process process)
        {
            _process = process;
            IsStarted = true;
            History.CreateStart().Value = DateTime.Now;
            return true;
        }
        public void OnProgress(Process process, ProcessStatus status)
        {
            LatestStatus = status;
        }
        /// <summary>
        /// Result codes written here are 1 when there is no error, 3 for an error after a cancel
        /// request, and 2 for any other error. FinishedAt is set first, so a Cancel arriving after
        /// this point is ignored.
        /// </summary>
        public void OnCompleted(Process process, ProcessOutput output, Exception error, Status state, ProcessContext context)
        {
            FinishedAt = DateTime.Now;
            Output = output;
            Error = error;
            History.CreateEnd().Value = DateTime.Now;
            try
            {
                if (Error == null)
                {
                    // The result is looked up in the output by the process itself. A ReportResults
                    // is stored as is, while a ReportLog becomes one file named view.json holding
                    // its compact UTF-8 JSON.
                    object result = output[process];
                    if (result is ReportResults)
                        Results = (ReportResults)result;
                    else if (result is ReportLog)
                    {
                        string json = ToJObject((ReportLog)result).ToString(Newtonsoft.Json.Formatting.None);
                        ReportResults viewResults = new ReportResults();
                        viewResults.Add(new ReportResult("view.json", Encoding.UTF8.GetBytes(json)));
                        Results = viewResults;
                    }
                    // Set before the files are added. If adding a file throws, the catch below
                    // replaces it with 2 and the exception message.
                    History.CreateResult().Value = 1;
                    foreach (var reportResult in Results)
                    {
                        var file = (ReportCreateFile)History.ReportCreateFiles().AddNew();
                        file.FileName().Value = reportResult.FileName;
                        file.Content().SetValue(reportResult.Content);
                        // The path is a folder named after the current date in yyyy-MM-dd form,
                        // under CreatedReports. The separator comes from Path.Combine on the
                        // running platform.
                        file.ServerPath().Value = Path.Combine(@"CreatedReports", DateTime.Now.ToString("yyyy-MM-dd"));
                    }
                }
                else
                {
                    if (CancelRequested)
                        History.CreateResult().Value = 3;
                    else
                    {
                        History.CreateResult().Value = 2;
                        History.ErrorText().Value = Error.Message;
                    }
                }
            }
            catch(Exception ex)
            {
                History.CreateResult().Value = 2;
                History.ErrorText().Value = ex.Message;
            }
            // Saved on every path through this method, including after a caught exception, so each
            // completed run writes its history row.
            History.Save();
        }
        /// <summary>
        /// Builds {name, processId, reports} with one object per report model, in the order the log
        /// lists them.
        /// </summary>
        private static JObject ToJObject(ReportLog log)
        {
            JObject json = new JObject();
            json["name"] = log.Name;
            json["processId"] = log.ProcessId;
            JArray reports = new JArray();
            json["reports"] = reports;
            foreach (ReportLogModel model in log.Reports)
            {
                reports.Add(ToJObject(model));
            }
            return json;
        }
        private static JObject ToJObject(ReportLogModel model)
        {
            JObject json = new JObject();
            JArray generators = new JArray();
            json["code"] = model.Code;
            json["name"] = model.Name;
            json["dimensions"] = model.Dimensions;
            json["generators"] = generators;
            foreach (ReportLogGenerator generator in model.Generators)
            {
                generators.Add(ToJObject(generator));
            }
            JArray values = new JArray();
            json["values"] = values;
            // Values are flattened into one array, with each entry's key indices followed by its
            // value. A key [0, 2] with value 5 and a key [1, 0] with value 7 give [0, 2, 5, 1, 0,
            // 7], so a reader must know each key's length to split the array back.
            foreach (var entry in model.Values)
            {
                foreach (int index in entry.Key)
                {
                    values.Add(index);
                }
                values.Add(entry.Value);
            }
            return json;
        }
        private static JObject ToJObject(ReportLogGenerator generator)
        {
            JObject json = new JObject();
            json["code"] = generator.GeneratorCode;
            json["name"] = generator.Name;
            json["index"] = generator.Index;
            // The group array is written only when the generator has members, so a null group and
            // an empty group both leave the key out. Each member is serialized with the matching
            // ToJObject overload.
            if (generator.Group != null && generator.Group.Count > 0)
            {
                JArray group = new JArray();
                json["group"] = group;
                foreach (var member in generator.Group)
                {
                    group.Add(ToJObject(member));
                }
            }
            return json;
        }
    }
}
