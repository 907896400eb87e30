/*
 * Exposes report generation over HTTP POST: listing report menu items, describing their
 * parameters, starting a run, polling its status, cancelling it and downloading the produced
 * files. Every lookup re-runs the GetReportMenuItems process and picks an item by
 * REPORT_MENU_ITEM_ID. A started run is a ReportHistoryTask held in the shared
 * RemoteReportCreateHolder singleton, and the status, cancel and result actions find it there by
 * id. When the holder no longer has the task, status and result fall back to the stored
 * REPORT_CREATE_HISTORY entity and its files, so clients poll status with the returned process_id
 * until finished and then fetch the result.
 */
using System;
using VCLib.Common;
using VCLib.Common.Collections;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text.RegularExpressions;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using VCLib.Expressions;
using VCLib.WebApi.ApiModelsExtensions;
using VCLib.WebApi.DtoModelExtensions;
using Newtonsoft.Json.Linq;
using RemoteReporting;
using ReportHistory;
using NamedKeys;

namespace GALMEMEX.Server.API.Controllers
{
    /// <summary>
    /// The action name from ActionName is joined with each method's template, so the routes read
    /// "api/report/get/list/{alias}", "api/report/create/{id}/{mode}", "api/report/cancel/{id}" and
    /// so on, all as POST.
    /// </summary>
    [Route("api/report/[action]")]
    [ApiController]
    public class ReportAPIController : VCLib.WebApi.API.Controllers.BaseApiController
    {
        [ActionName("get")]
        [HttpPost("list/{alias:=}")]
        public IActionResult ReportList(string alias = null)
        {
            var process = new VCLib.Common.Process("GetReportMenuItems");
            var reports = (List<ReportMenuItem>)process.Run()[process];
            // The menu items are mapped to entities and serialized through the DTO registered for
            // VCLib.REPORT_MENU_ITEM under the given alias; the returned JSON string is parsed
            // back into a JToken so Ok writes it as JSON rather than as a quoted string.
            var reportListJson = VCLib.WebApi.Holders.DtoModelHolder.CurrentHolder.GetDTOByEntity("VCLib.REPORT_MENU_ITEM", alias)
                .GetDtoResult(reports.Select(x => x.ToEntity()));

            return Ok(JToken.Parse(reportListJson));
        }

        [ActionName("get")]
        [HttpPost("parameters/{id}")]
        public IActionResult ReportParameters(Guid id)
        {
            var process = new VCLib.Common.Process("GetReportMenuItems");
            var reports = (List<ReportMenuItem>)process.Run()[process];
            // The menu is fetched fresh on every call and searched linearly; an unknown id leaves
            // rmi null and yields 404.
            var rmi = reports.Where(ri => ri.REPORT_MENU_ITEM_ID == id).FirstOrDefault();

            if (rmi != null && rmi.ToEntity() != null)
            {
                // Returns the user query objects the report needs as input, collected by the
                // collectUqoValues overloads for the item's REPORT_TYPE.
                return Ok(collectUqoValues(rmi).ToJObjects());
            }
            else
            {
                return NotFound();
            }
        }

        [ActionName("create")]
        [HttpPost("{id}/{mode:int=0}")]
        public IActionResult CreateReport(Guid id, int mode, [FromBody]IEnumerable<VCLib.WebApi.API.Models.Field> parameters)
        {
            // The task is created and registered before the menu lookup so that its ReportId
            // exists for status polling; mode is stored on the task and also chooses the output
            // branch for type 1 below.
            var rpi = new ReportHistoryTask();
            rpi.SetMode(mode);
            RemoteReportCreateHolder.Instance.Register(rpi);

            try
            {
                var process = new VCLib.Common.Process("GetReportMenuItems");
                var reports = (List<ReportMenuItem>)process.Run()[process];
                var rmi = reports.Where(ri => ri.REPORT_MENU_ITEM_ID == id).FirstOrDefault();
                // This early return still runs the finally block, which unregisters the
                // never-started task.
                if (rmi == null) return NotFound();

                rpi.StatusMessage = rmi.NAME;
                // Recording the menu item id in the history row ties the stored result back to the
                // menu entry.
                rpi.History.ReportMenuId().SetValue(rmi.REPORT_MENU_ITEM_ID);

                if (rmi.ToEntity() != null)
                {
                    var grm = rmi.GENERIC_REPORT_MODULE.ToDTO();
                    // Loading is restricted to the attribute paths built by getRequiredAttributes
                    // for this report type, which are the attributes the branches below read.
                    grm.SetRequiredAttributes(getRequiredAttributes(rmi));
                    grm.SetHidden(true);

                    // Posted fields are matched against the query objects the report declares,
                    // giving the values passed to every generator below.
                    var uqoValues = parameters.ResolveUqos(collectUqoValues(rmi));

                    if (rmi.REPORT_TYPE == 1)
                    {
                        var repexp = (GroupedReport)grm;
                        if (uqoValues == null) return BadRequest("Не указаны параметры отчета");

                        rpi.SetReport(repexp);

                        // A type 1 report is written through its first formatter only when it has
                        // one and mode is 0; any other mode, or no formatter, produces JSON.
                        if (repexp.Formatters().Count > 0 && mode == 0)
                        {
                            var formatter = (ReportFormatter)repexp.Formatters()[0];

                            // The extension comes from the formatter's Template, or from its
                            // FileName when Template is null; for "sales.xlsx" Path.GetExtension
                            // gives ".xlsx" and Substring(1) stores "xlsx".
                            rpi.History.FileExtension().SetValue(Path.GetExtension(formatter.Template().IsNull() ? ((ReportFormatterEntity)formatter).FileName().AsString() : formatter.Template().AsString()).Substring(1));

                            ReportGenerator.GenerateReportSync(repexp, new ReportFormatter[] { formatter }, uqoValues, false, null, null, rpi);
                        }
                        else
                        {
                            rpi.History.FileExtension().SetValue("json");

                            JsonReportGenerator.GenerateReportSync(repexp.ToDTO(), uqoValues, false, null, null, rpi);
                        }
                    }
                    else if (rmi.REPORT_TYPE == 2)
                    {
                        var genericReport = (ReportDocument)grm;
                        // Type 2 reports run through the REPORT_CREATE process with the client
                        // parameters and are forced to generate on the server without opening the
                        // produced file.
                        var rprocess = new VCLib.Common.Process("REPORT_CREATE", genericReport);

                        rprocess.SetParameterValue("SKIP_OPEN_FILE", true);
                        rprocess.SetParameterValue("ClientParameters", uqoValues);
                        rprocess.SetParameterValue("FORCE_SERVER_SIDE_GENERATION", true);

                        if (!genericReport.FilterKey().IsNull())
                        {
                            // The stored filter key is parsed, its query objects are filled from
                            // the client values, and the resolved filter is handed to the process.
                            var clientFilter = (FilterExpression)ExpressionParser.Parse(genericReport.FilterKey().AsString());
                            UserQueryObject.ResolveUqos(clientFilter, uqoValues);
                            rprocess.SetParameterValue("ClientFilter", clientFilter);
                        }
                        // Counts non-master relations across all file-output templates; for
                        // example two file-output templates with one non-master relation each sum
                        // to 2, so the result is recorded as a zip, while a single such relation
                        // takes its own extension in the else branch.
                        if (genericReport.CreateTemplates().OfType<CreateTemplate>().Sum(x => !x.IsFileOutput().IsTrue() ? 0 : x.Relations().OfType<TemplateRelation>().Count(y => !y.IsMaster().IsTrue())) > 1) 
                        {
                            rpi.History.FileExtension().SetValue("zip");
                        }
                        else
                        {
                            var template = genericReport.CreateTemplates().OfType<CreateTemplate>().FirstOrDefault(x => x.IsFileOutput().IsTrue());

                            if (template != null)
                            {
                                var relation = template.Relations().OfType<TemplateRelation>().FirstOrDefault(x => !x.IsMaster().IsTrue());

                                if (relation != null)
                                {
                                    // As for formatters, Template is preferred and FileName is the
                                    // fallback; the leading dot is dropped.
                                    rpi.History.FileExtension().SetValue(Path.GetExtension(relation.Template().IsNull() ? ((TemplateRelationEntity)relation).FileName().AsString() : relation.Template().AsString()).Substring(1));
                                }
                            }
                        }

                        // RunAsync starts the run with the task attached, so the request does not
                        // wait for the report to finish.
                        rprocess.RunAsync(rpi);
                    }
                    else if (rmi.REPORT_TYPE == 5)
                    {
                        ((ExportData)grm)
                            .StartProcess(uqoValues, (Hashtable)null)
                            .RunAsync(rpi);
                    }


                    // The response is the task's current status JSON, which carries process_id for
                    // later status, cancel and result calls.
                    return Ok(getReportStatus(rpi));
                }
                else
                {
                    return NotFound();
                }
            }
            catch (Exception ex)
            {
                // The task is removed before the error is rethrown wrapped with the original as
                // inner exception, so a failed start leaves no entry in the holder.
                RemoteReportCreateHolder.Instance.Unregister(rpi);
                throw new Exception("Ошибка формирования отчета.", ex);
            }
            finally
            {
                // A request that started no run leaves nothing registered.
                if (!rpi.IsStarted) RemoteReportCreateHolder.Instance.Unregister(rpi);
            }
        }

        [ActionName("get")]
        [HttpPost("status/{id}")]
        public IActionResult ReportStatus(Guid id)
        {
            // A task still held in memory reports live progress; otherwise the run is looked up in
            // stored history.
            if (RemoteReportCreateHolder.Instance.TryGetTask(id, out var rpi))
            {
                return Ok(getReportStatus(rpi));
            }
            else
            {
                // Only the result, error text and file contents are selected, the attributes
                // getReportStatus reads for a stored run; MaxRows 1 since the id is the history
                // key.
                var query = new EntityQuery("GALMEMEX.REPORT_CREATE_HISTORY", new EqualExpression(ReportCreateHistoryEntity.ReportCreateHistoryIdProperty, new ConstantExpression(id)));
                query.MaxRows = 1;
                var attributes = new ItemFilter();
                attributes.Add(ReportCreateHistoryEntity.CreateResultProperty);
                attributes.Add(ReportCreateHistoryEntity.ErrorTextProperty);
                attributes.Add(new PropertyPath(new Expression[] { ReportCreateHistoryEntity.ReportCreateFilesProperty, ReportCreateFile.ContentKey }));
                query.ApplySelection(attributes);
                var hst = query.GetItems();
                if (hst.Count > 0)
                {
                    return Ok(getReportStatus((ReportCreateHistoryEntity)hst[0]));
                }
                else
                {
                    return NotFound();
                }
            }
        }

        [ActionName("get")]
        [HttpPost("active")]
        public IActionResult ActiveReports()
        {
            // Only tasks without FinishedAt are listed, so finished ones still waiting for their
            // result to be fetched are left out.
            return Ok(RemoteReportCreateHolder.Instance.GetTasks()
                .Where(r => !r.FinishedAt.HasValue)
                .Select(r => getReportStatus(r)));
        }

        [ActionName("cancel")]
        [HttpPost("{id}")]
        public IActionResult CancelReport(Guid id)
        {
            // The task is cancelled and dropped from the holder; an unknown id still returns 200,
            // so repeating a cancel is harmless.
            if (RemoteReportCreateHolder.Instance.TryGetTask(id, out var rpi))
            {
                rpi.Cancel();
                RemoteReportCreateHolder.Instance.Unregister(rpi);
            }

            return Ok();
        }

        [ActionName("get")]
        [HttpPost("result/{id}")]
        public IActionResult ReportResult(Guid id)
        {
            var results = new ReportResults();
            string processName = null;

            // Only a finished in-memory task is served from memory, and it is unregistered at
            // once, so a later call for the same id goes to the history query; an unfinished task
            // also falls through to history.
            if (RemoteReportCreateHolder.Instance.TryGetTask(id, out var rpi) && rpi.FinishedAt.HasValue)
            {
                RemoteReportCreateHolder.Instance.Unregister(rpi);
                processName = rpi.StatusMessage;

                if (rpi.Error != null)
                {
                    // A failed run answers 400 with the error message, and since the task was
                    // already removed, a repeated call reads from history instead.
                    return BadRequest(rpi.Error.Message);
                }

                results.AddRange(rpi.Results);
            }
            else
            {
                var query = new EntityQuery("GALMEMEX.REPORT_CREATE_HISTORY", new EqualExpression(ReportCreateHistoryEntity.ReportCreateHistoryIdProperty, new ConstantExpression(id)));
                query.MaxRows = 1;
                var attributes = new ItemFilter();
                attributes.Add(ReportCreateHistoryEntity.ReportNameProperty);
                attributes.Add(ReportCreateHistoryEntity.CreateResultProperty);
                attributes.Add(new PropertyPath(new Expression[] { ReportCreateHistoryEntity.ReportCreateFilesProperty, ReportCreateFile.ContentKey }));
                query.ApplySelection(attributes);
                var hst = query.GetItems();

                if (hst.Count > 0)
                {
                    var entity = (ReportCreateHistoryEntity)hst[0];
                    processName = entity.ReportName().AsString();
                    // Each stored file becomes a ReportResult from its name and raw byte content;
                    // the history's report name becomes the zip name below.
                    results.AddRange(entity.ReportCreateFiles().OfType<ReportCreateFile>().Select(x => new VCLib.Common.Collections.ReportResult(x.FileName().AsString(), (byte[])x.Content().Value)));
                }
                else
                {
                    return NotFound();
                }
            }

            // Exactly one file is returned as is, with its MIME type looked up from its extension;
            // zero or several files go into a zip, so an empty result gives an archive with no
            // entries.
            if (results.Count == 1)
            {
                return File(results[0].Content, MimeTypeMap.GetMimeType(Path.GetExtension(results[0].FileName)), results[0].FileName);
            }
            else
            {
                MemoryStream ms = new MemoryStream();

                // leaveOpen is true so that disposing the archive, which finishes writing it, does
                // not close the memory stream that is returned.
                using (var archive = new ZipArchive(ms, ZipArchiveMode.Create, true))
                {
                    foreach (var item in results)
                    {
                        using (var entry = archive.CreateEntry(item.FileName, CompressionLevel.Optimal).Open())
                        {
                            entry.Write(item.Content, 0, item.Content.Length);
                        }
                    }
                }

                // Rewinding is needed because writing left the position at the end, and File
                // streams from the current position.
                ms.Position = 0;

                return File(ms, "application/zip", $"{processName}.zip");
            }
        }

        [ActionName("get")]
        [HttpPost("file/{id}")]
        public IActionResult DownloadReportFile(Guid id)
        {
            // The id here is a history id, not a file id; MaxRows 1 means only the first stored
            // file of that run is returned, and a run with no files gets 204.
            var query = new EntityQuery("GALMEMEX.REPORT_CREATE_FILE", new EqualExpression(ReportCreateFile.ReportCreateHistoryKey, new ConstantExpression(id)));
            query.MaxRows = 1;
            query.ApplySelection(new ItemFilter(ReportCreateFile.ContentKey));
            var hst = query.GetItems();
            if (hst.Count > 0)
            {
                var file = (ReportCreateFile)hst[0];
                return File((byte[])(file.Content()).Value, MimeTypeMap.GetMimeType(Path.GetExtension(file.FileName().AsString())), file.FileName().AsString());
            }
            else
            {
                return NoContent();
            }
        }
        #region Support

        /// <summary>
        /// Builds the attribute paths loaded for a report module, one set per REPORT_TYPE; any
        /// other type gets an empty filter.
        /// </summary>
        private static ItemFilter getRequiredAttributes(ReportMenuItem item)
        {
            var requiredAttributes = new ItemFilter();
            if (item.REPORT_TYPE == 1)
            {
                requiredAttributes.Add(new PropertyPath(new Expression[] { GroupedReport.NAME, EntityKey.All }));
                requiredAttributes.Add(new PropertyPath(new Expression[] { GroupedReport.PARAMETERS, ReportParameter.DEFAULT_VALUE }));
                // The TypeExpression step in these paths picks the kind of settings item whose
                // attribute follows, matching the StaticGroup and GroupByItem branches in
                // collectUqoValues for grouped reports.
                requiredAttributes.Add(new PropertyPath(new Expression[] { GroupedReport.PARAMETERS, ReportParameter.FIELD_SET, FieldSet.RELATIONS, FieldSetRelation.SETTINGS, ReportSettings.ITEMS, new TypeExpression("VCLib.GENERIC_REPORT_GROUPBY"), GroupByItem.EXPRESSION }));
                requiredAttributes.Add(new PropertyPath(new Expression[] { GroupedReport.PARAMETERS, ReportParameter.FIELD_SET, FieldSet.RELATIONS, FieldSetRelation.SETTINGS, ReportSettings.ITEMS, new TypeExpression("VCLib.STATIC_GROUPS"), StaticGroup.FILTER }));
                requiredAttributes.Add(new PropertyPath(new Expression[] { GroupedReport.PARAMETERS, ReportParameter.FIELD_SET, FieldSet.RELATIONS, FieldSetRelation.SETTINGS, ReportSettings.ITEMS, new TypeExpression("VCLib.STATIC_GROUPS"), StaticGroup.CAPTION }));
                requiredAttributes.Add(new PropertyPath(new Expression[] { GroupedReport.PARAMETERS, ReportParameter.FIELD_SET, FieldSet.RELATIONS, FieldSetRelation.SETTINGS, ReportSettings.ITEMS, new TypeExpression("VCLib.STATIC_GROUPS"), StaticGroup.SORT }));
                requiredAttributes.Add(new PropertyPath(new Expression[] { GroupedReport.PARAMETERS, ReportParameter.FIELD_SET, FieldSet.VALUES, ParameterValue.IS_ARRAY }));
                requiredAttributes.Add(new PropertyPath(new Expression[] { GroupedReport.PARAMETERS, ReportParameter.FIELD_SET, FieldSet.VALUES, ParameterValue.VALUE }));
            }
            else if (item.REPORT_TYPE == 2)
            {
                requiredAttributes.Add(new PropertyPath((EntityKey)ReportBase.NAME));
                requiredAttributes.Add(new PropertyPath((EntityKey)ReportDocument.FILTER_KEY));
                requiredAttributes.Add(new PropertyPath(new Expression[] { ReportDocument.CREATE_TEMPLATE, CreateTemplate.RELATIONS, TemplateRelation.TEMPLATE, DocumentTemplate.NAME }));
                requiredAttributes.Add(new PropertyPath(new Expression[] { ReportDocument.CREATE_TEMPLATE, CreateTemplate.FILE_OUTPUT }));
                requiredAttributes.Add(new PropertyPath(new Expression[] { ReportDocument.CREATE_TEMPLATE, CreateTemplate.PARAMETERS }));
                requiredAttributes.Add(new PropertyPath(new Expression[] { ReportDocument.CREATE_TEMPLATE, CreateTemplate.RELATIONS, TemplateRelation.FILE }));
                requiredAttributes.Add(new PropertyPath(new Expression[] { ReportDocument.CREATE_TEMPLATE, CreateTemplate.RELATIONS, TemplateRelation.IS_MASTER }));
                requiredAttributes.Add(new PropertyPath(new Expression[] { ReportDocument.CREATE_TEMPLATE, CreateTemplate.RELATIONS, TemplateRelation.FILE_NAME }));
                requiredAttributes.Add(new PropertyPath(new Expression[] { ReportDocument.CREATE_TEMPLATE, CreateTemplate.RELATIONS, TemplateRelation.PARAMETERS, EntityKey.All }));
            }
            else if (item.REPORT_TYPE == 5) //Export
            {
                requiredAttributes.Add(new PropertyPath((EntityKey)ExportData.NAME));
                requiredAttributes.Add(new PropertyPath((EntityKey)ExportData.COMPUTED_COLUMNS));
                requiredAttributes.Add(new PropertyPath(new Expression[] { ExportData.REPORTS, ExportReport.NAME }));
                requiredAttributes.Add(new PropertyPath(new Expression[] { ExportData.REPORTS, ExportReport.OUTPUT_FILE_NAME }));
                requiredAttributes.Add(new PropertyPath(new Expression[] { ExportData.REPORTS, ExportReport.PARAMETERS, ExportParameter.VALUE }));
            }

            return requiredAttributes;
        }

        /// <summary>
        /// Gathers the query objects of a grouped report from parameter default values, non-array
        /// field set values, static group filter, caption and sort, and group-by expressions.
        /// </summary>
        private static IEnumerable<UserQueryObject> collectUqoValues(GroupedReport grm)
        {
            List<UserQueryObject> uqos = new List<UserQueryObject>();

            // result starts as the same list that CollectFrom keeps filling, and the Concat calls
            // below are lazy, so items added to uqos later in the loop are still enumerated.
            IEnumerable<UserQueryObject> result = uqos;

            foreach (EntityLookup entity in grm.Parameters())
            {
                ReportParameter parameter = (ReportParameter)entity;

                if (!parameter.DefaultValue().IsNull())
                {
                    UserQueryObject.CollectFrom((FilterExpression)ExpressionParser.Parse(parameter.DefaultValue().AsString()), uqos);
                }

                // Each non-array value is parsed and cast straight to UserQueryObject; being lazy,
                // this parsing and casting happen only when the caller enumerates the returned
                // sequence.
                result = result.Concat(parameter.FieldSet().Values().Cast<ParameterValue>().Where(v => !v.IsArray().IsTrue()).Select(v => ExpressionParser.Parse(v.Value().AsString())).Cast<UserQueryObject>());

                foreach (EntityLookup relationEntity in parameter.FieldSet().Relations())
                {
                    foreach (EntityLookup itemEntity in ((FieldSetRelation)relationEntity).Settings().Items())
                    {
                        GroupItem groupItem = (GroupItem)itemEntity;

                        if (groupItem is StaticGroup staticGroup)
                        {
                            if (!staticGroup.Filter().IsNull())
                            {
                                UserQueryObject.CollectFrom((FilterExpression)ExpressionParser.Parse(staticGroup.Filter().AsString()), uqos);
                            }
                            if (!staticGroup.Caption().IsNull())
                            {
                                UserQueryObject.CollectFrom((FilterExpression)ExpressionParser.Parse(staticGroup.Caption().AsString()), uqos);
                            }
                            if (!staticGroup.Sort().IsNull())
                            {
                                UserQueryObject.CollectFrom((FilterExpression)ExpressionParser.Parse(staticGroup.Sort().AsString()), uqos);
                            }
                        }
                        else if (groupItem is GroupByItem groupBy)
                        {
                            UserQueryObject.CollectFrom((FilterExpression)ExpressionParser.Parse(groupBy.Expression().AsString()), uqos);
                        }
                    }
                }
            }

            // Entries are keyed by UqoIdentifier; the callback copies every parameter of the
            // source entry onto the target, doing nothing when the source has no parameters.
            return result.DistinctBy(uqo => uqo.UqoIdentifier, (target, source) =>
            {
                if (source.Parameters() == null) return;
                foreach (var pair in source.Parameters()) target.CopyParameter(pair.Key, pair.Value);
            });
        }

        private static IEnumerable<UserQueryObject> collectUqoValues(ReportDocument report)
        {
            try
            {
                var template = ReportDocumentExtensions.GetMainTemplate(report, null);

                // Only non-master relations of the main template contribute value objects; a
                // missing template or a relation with no value objects adds nothing.
                var result = template == null ? null : template.Relations()
                        .Cast<TemplateRelation>()
                        .Where(f => !f.IsMaster().IsTrue())
                        .SelectMany(f => f.ValueObjects() ?? new List<UserQueryObject>(0));

                if (result == null)
                {
                    result = new List<UserQueryObject>(0);
                }

                var uqo = ReportDocumentExtensions.GetUqoGroup(report);
                List<UserQueryObject> uqoList = new List<UserQueryObject>();

                if (uqo != null)
                {
                    UserQueryObject.CollectFrom(uqo, uqoList);
                }

                // Query objects from the report's group come first, then those from the relations,
                // merged by identifier as in the grouped-report overload.
                return uqoList.Concat(result).DistinctBy(u => u.UqoIdentifier, (target, source) =>
                {
                    if (source.Parameters() == null) return;
                    foreach (var pair in source.Parameters()) target.CopyParameter(pair.Key, pair.Value);
                });
            }
            catch (Exception ex)
            {
                throw new Exception("Ошибка сбора параметров отчета.", ex);
            }
        }

        private static IEnumerable<UserQueryObject> collectUqoValues(ExportData exportData)
        {
            try
            {
                var result = new List<UserQueryObject>();

                foreach (EntityLookup entity in exportData.Reports())
                {
                    ExportReport report = (ExportReport)entity;

                    if (!report.Name().IsNull())
                    {
                        // Report names, parameter values and output file names are each parsed as
                        // expressions, and any query objects in them are appended to result.
                        UserQueryObject.CollectFrom((Expression)ExpressionParser.Parse(report.Name().AsString()), result);
                    }

                    foreach (EntityLookup parameterEntity in report.Parameters())
                    {
                        ExportParameter parameter = (ExportParameter)parameterEntity;
                        if (!parameter.Value().IsNull())
                        {
                            UserQueryObject.CollectFrom((Expression)ExpressionParser.Parse(parameter.Value().AsString()), result);
                        }
                    }

                    if (!report.OutputFileName().IsNull())
                    {
                        UserQueryObject.CollectFrom((Expression)ExpressionParser.Parse(report.OutputFileName().AsString()), result);
                    }
                }

                IEnumerable<UserQueryObject> computedColumns = result;

                if (!exportData.ComputedColumns().IsNull())
                {
                    // Computed columns are a ';'-separated list of name=expression pairs;
                    // "A=%%X%%;B=y" gives a table {A: "%%X%%", B: "y"}, the regex finds "%%X%%",
                    // trimming '%' leaves "X", and RegisteredReference.Resolve("X") is cast to a
                    // query object.
                    var comp = exportData.ComputedColumns().AsString().Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                    var ht = new Hashtable(comp.Length);
                    foreach (var item in comp)
                    {
                        var pair = item.Split('=');
                        // A repeated column name overwrites the earlier entry, so only its last
                        // expression is scanned.
                        ht[pair[0].Trim()] = pair[1].Trim();
                    }
                    var richColumns = ht.Values.Cast<string>().Select(s => Regex.Matches(s, "%%.*?%%")).SelectMany(mc => mc.Cast<Match>()).Select(m => RegisteredReference.Resolve(m.Value.Trim(new[] { '%' }))).Cast<UserQueryObject>();

                    computedColumns = computedColumns.Concat(richColumns);
                }

                return computedColumns.DistinctBy(uqo => uqo.UqoIdentifier, (target, source) =>
                {
                    if (source.Parameters() == null) return;
                    foreach (var pair in source.Parameters()) target.CopyParameter(pair.Key, pair.Value);
                });
            }
            catch (Exception ex)
            {
                throw new Exception("Ошибка сбора параметров отчета.", ex);
            }
        }

        /// <summary>
        /// Converts the module to its DTO for the item's type, limits it to the required
        /// attributes, hides it and dispatches to the matching overload; other types return null.
        /// </summary>
        private static IEnumerable<UserQueryObject> collectUqoValues(ReportMenuItem item)
        {
            if (item.REPORT_TYPE == 1)
            {
                var grm = (GroupedReport)item.GENERIC_REPORT_MODULE.ToDTO();
                grm.SetRequiredAttributes(getRequiredAttributes(item));
                grm.Hide();

                return collectUqoValues(grm);
            }
            else if (item.REPORT_TYPE == 2)
            {
                var report = (ReportDocument)item.GENERIC_REPORT_MODULE.ToDTO();
                report.SetRequiredAttributes(getRequiredAttributes(item));
                report.Hide();

                return collectUqoValues(report);
            }
            else if (item.REPORT_TYPE == 5) // Export
            {
                var exportData = (ExportData)item.GENERIC_REPORT_MODULE.ToDTO();
                exportData.SetRequiredAttributes(getRequiredAttributes(item));
                exportData.Hide();
                return collectUqoValues(exportData);
            }
            else
            {
                return null;
            }
        }

        private static JObject getReportStatus(ReportHistoryTask rpi)
        {
            // Status codes: 0 while running, 1 finished without error, 2 finished with error, 3
            // finished with error after a cancel request; percent is forced to 100 once finished
            // and is 0 before the first progress report.
            var status = new JObject() {
                    { "process_id", rpi.ReportId },
                    { "status", rpi.FinishedAt.HasValue ? (rpi.Error == null ? 1 : rpi.CancelRequested ? 3 : 2) : 0 },
                    { "percent", rpi.FinishedAt.HasValue ? 100 : (rpi.LatestStatus == null ? 0 : rpi.LatestStatus.ProgressPercent) },
                    { "name", rpi.StatusMessage }
                };

            if (rpi.LatestStatus != null)
            {
                // After finishing, the last progress description is replaced by a fixed completion
                // text.
                status["descr"] = rpi.FinishedAt.HasValue ? "Формирование завершено" : rpi.LatestStatus.ProcessDescription;
            }
            if (rpi.Error != null)
            {
                status["error"] = rpi.Error.Message;
            }
            if (rpi.Results != null && rpi.History.ReportCreateFiles().Count > 0)
            {
                // Each file is listed as a NamedKey of its id and file name, taken from the
                // history row rather than from Results.
                status["files"] = new JArray(from file in rpi.History.ReportCreateFiles().OfType<ReportCreateFile>() select JObject.FromObject(new NamedKey<object, string>(file.GetId(), file.FileName().AsString())));
            }

            return status;
        }

        public static JObject getReportStatus(ReportCreateHistoryEntity rch)
        {
            // A stored run is always finished, so percent is 100 and the status is the index of
            // its create result; index 2 is the one that carries error text.
            var status = new JObject() {
                    { "process_id", rch.GetId() },
                    { "status", rch.CreateResult().Index() },
                    { "percent", 100 }
                };

            if (rch.CreateResult().Index() == 2)
            {
                status["error"] = rch.ErrorText().AsString();
            }
            if (rch.ReportCreateFiles().Count > 0)
            {
                status["files"] = new JArray(from file in rch.ReportCreateFiles().OfType<ReportCreateFile>() select JObject.FromObject(new NamedKey<object, string>(file.GetId(), file.FileName().AsString())));
            }

            return status;
        }
        #endregion
    }
}
