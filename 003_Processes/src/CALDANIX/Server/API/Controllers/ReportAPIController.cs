/*
 * Exposes report generation over HTTP. It lists report menu items, reports which parameters a
 * report needs, starts a report run, and lets the client poll, cancel and fetch the result. Each
 * report action finds its item by running the GetReportMenuItems process, and the item's
 * ReportType (1, 2 or 5) decides which report class, attribute paths and parameter collector
 * apply. A started run is tracked as a ReportProcessInfo in DepProcessHolder.OccuredExceptions
 * under its id, and status, cancel and result look there first. When the id is no longer held in
 * memory, status and result query the stored report-creation history instead.
 */
using Entities;
using CALDANIX.Entities.Models;
using CALDANIX.Services.ServiceInterface;
using CALDANIX.Services.Services;
using CALDANIX.Server.API.Models;
using CALDANIX.Server.API.Models.Kp;
using CALDANIX.Server.API.Models.Message;
using CALDANIX.Server.API.Models.Query;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ServiceInterface;
using Services;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using VCLib.Common;
using VCLib.Common.Collections;
using VCLib.Entities.AttributeEnums;
using VCLib.Entities.AttributeExpression;
using VCLib.Entities.QueryParamModel.Clauses;
using VCLib.Entities.QueryParamModel.TableMetaInfo;
using VCLib.Messages;
using VCLib.SD;
using VCLib.SDProcessing;
using VCLib.WebApi.API.Controllers;
using VCLib.WebApi.API.Models;
using VCLib.WebApi.ApiModelsExtensions;
using VCLib.WebApi.DtoModelExtensions;
using VCLib.WebApi.Holders;
using VCLib.WebApi.Infrastructure.Json;
using VCLib.WebApi.Services.Interfaces;
using VCLib.WebApi.Models.Grid;
using VCLib.WebApi.Models;

namespace CALDANIX.Server.API.Controllers
{
    /// <summary>
    /// The controller route ends in [action] and each action sets ActionName, so URLs join both
    /// parts, e.g. POST api/report/get/status/{id}, api/report/create/{id} and
    /// api/report/cancel/{id}. Several methods share the "get" name and differ only by their own
    /// templates.
    /// </summary>
    [ApiController]
    [Route("api/report/[action]")]
    public class ReportAPIController : BaseApiController
    {
        [HttpPost("list/{alias:=}")]
        [ActionName("get")]
        public IActionResult ReportList(string alias = null)
        {
            Process procObt = new Process("GetReportMenuItems");
            // Run returns results keyed by the process object itself, so indexing with procObt
            // yields this run's output, which is cast to the menu item list.
            var repItems = (List<ReportMenuItem>)procObt.Run()[procObt];
            // alias selects which DTO model for the menu item entity shapes the response.
            var dtoModel = DtoModelHolder.CurrentHolder.GetDTOByEntity("VCLib.REPORT_MENU_ITEM", alias);
            // Each menu item becomes a JObject and the DTO model turns the list into a JSON
            // string. JToken.Parse turns that string back into a token, so Ok writes it as JSON
            // rather than as a plain string.
            var result = DtoModelHolder.CurrentHolder.GetDTOResultListFromList(repItems.Select(x => x.CreateJObject()), dtoModel);
            return Ok(JToken.Parse(result));
        }

        /// <summary>
        /// Answers with the user-queryable objects collected for the report's type, the same set
        /// CreateReport later resolves the posted fields against.
        /// </summary>
        [HttpPost("parameters/{id}")]
        [ActionName("get")]
        public IActionResult ReportParameters(Guid id)
        {
            Process procObt = new Process("GetReportMenuItems");
            // The whole menu is fetched and filtered in memory, and the first item with a matching
            // ID is used.
            var repItem = ((List<ReportMenuItem>)procObt.Run()[procObt]).Where(ri => ri.ID == id).FirstOrDefault();
            // A missing item, or one whose CreateJObject returns null, is answered with NotFound.
            if (repItem != null && repItem.CreateJObject() != null)
            {
                return Ok(collectUqoValues(repItem).ToJObjects());
            }
            else
                return NotFound();
                
        }

        [HttpPost("{id}")]
        [ActionName("create")]
        public IActionResult CreateReport(Guid id, [FromBody] IEnumerable<Field> parameters)
        {
            // parameters holds the client's field values, which are matched against the report's
            // collected queryable objects at ResolveUqos.
            ReportProcessInfo rpi = new ReportProcessInfo();
            // Registers the run so the status, cancel and result actions can look it up by id. The
            // finally block removes it on every exit that starts no run, including the early
            // NotFound and BadRequest returns; a started run stays until its result is taken.
            DepProcessHolder.OccuredExceptions.AddCurrentDependentProcess(rpi);
            // started becomes true only right after a run is handed off, which tells the finally
            // block whether the registry entry must be dropped.
            bool started = false;
            try
            {
                Process procObt = new Process("GetReportMenuItems");
                var repItem = ((List<ReportMenuItem>)procObt.Run()[procObt]).Where(ri => ri.ID == id).FirstOrDefault();
                if (repItem == null)
                    return NotFound();

                rpi.ReportID = repItem.Code;
                // The report code and server info are stored on rpi before any type-specific work,
                // so every later status answer built from rpi carries them.
                rpi.ProcessResult.ServerInfo.LoadServerInfo(repItem.ID);

                if (repItem.CreateJObject() != null)
                {
                    var reportObject = repItem.Report.Value;
                    reportObject.RequiredAttributes = getRequiredAttributes(repItem);
                    reportObject.FormatClientParameters(true);

                    // collectUqoValues rebuilds the parameter set for this item's type, and
                    // ResolveUqos fills it from the posted fields. For a type other than 1, 2 or 5
                    // the collector returns null. Only type 1 rejects a null uqo; types 2 and 5
                    // pass it on as it is.
                    var uqo = parameters.ResolveUqos(collectUqoValues(repItem));
                    if (repItem.ReportType == 1)
                    {
                        var report = (GenericReport)reportObject;
                        if (uqo == null)
                            return BadRequest("Не указаны параметры отчета"); // нет необходимых параметров
                        // Only the first template file is used, even when the report holds
                        // several, and a report with none is rejected.
                        if (report.ReportFiles.Count > 0)
                        {
                            rpi.AddReport(report);
                            var rfs = new GenericReportFile[] { (GenericReportFile)report.ReportFiles[0] };
                            // The extension comes from FilePath, or from FileName when FilePath is
                            // empty, and Substring(1) drops the dot, e.g. "out.xlsx" gives "xlsx".
                            rpi.ProcessResult.ResultInfo.ResultFileExtension = System.IO.Path.GetExtension(rfs[0].FilePath.IsNullOrEmpty() ? ((ReportFile)rfs[0]).FileName.CliendValue : rfs[0].FilePath.CliendValue).Substring(1);

                            // started is set only after Start returns, so an exception thrown by
                            // Start still lets the finally block remove the entry.
                            ReportCreateProcess.Start(report, rfs, uqo, false, null, null, rpi);
                            started = true;
                        }
                        else
                        {
                            return BadRequest("Отчет не имеет шаблона!"); // ошибка
                        }
                    }
                    else if (repItem.ReportType == 2)
                    {
                        var filter = (CreateGPEFileReport)reportObject;
                        var procedureReport = new Process("REPORT_CREATE", filter);

                        procedureReport.SetParameterValue("SKIP_OPEN_FILE", true);
                        procedureReport.SetParameterValue("ClientParameters", uqo); // Параметры передаются в отчет такие как они пришли с клиента (без нумератора) 
                        procedureReport.SetParameterValue("FORCE_SERVER_SIDE_GENERATION", true);

                        // ObjectIDList holds a serialized Filter. It is deserialized, given the
                        // resolved parameter values, and passed as ClientFilter alongside the raw
                        // client parameters.
                        if (!filter.ObjectIDList.IsNullOrEmpty())
                        {
                            var clientFilter = (Filter)BaseClientObjectFromString.GetBaseClientObject(filter.ObjectIDList.CliendValue);
                            UserQueryableObject.AppendFilteredParameters(clientFilter, uqo); // Параметры передаются в отчет после подстановки нумератора.
                            procedureReport.SetParameterValue("ClientFilter", clientFilter);
                        }

                        // Counts the files with a non-empty FileUrl inside groups whose own
                        // FileUrl is empty; more than one such file marks the result as zip.
                        // Example: two URL-less groups with one URL file each sum to 2, so the
                        // extension is "zip".
                        if (filter.ReportFiles.OfType<GPEReportFileGroup>().Sum(x => x.FileUrl.IsNullOrEmpty() ? x.ReportFiles.OfType<GPEReportFile>().Where(y => !y.FileUrl.IsNullOrEmpty()).Count() : 0) > 1)
                            rpi.ProcessResult.ResultInfo.ResultFileExtension = "zip";
                        else
                        {
                            // With at most one such file, the extension is taken from the first
                            // file with a FileUrl in the first URL-less group, dropping the dot as
                            // for type 1. If there is no such file, the extension is left unset.
                            var frf0 = filter.ReportFiles.OfType<GPEReportFileGroup>().Where(x => x.FileUrl.IsNullOrEmpty()).FirstOrDefault();
                            if (frf0 != null)
                            {
                                var frf = frf0.ReportFiles.OfType<GPEReportFile>().Where(x => !x.FileUrl.IsNullOrEmpty()).FirstOrDefault();
                                if (frf != null)
                                    rpi.ProcessResult.ResultInfo.ResultFileExtension = Path.GetExtension(frf.FilePath.IsNullOrEmpty() ? ((ReportFile)frf).FileName.CliendValue : frf.FilePath.CliendValue).Substring(1);
                            }
                        }

                        // RunAsync receives rpi as the tracking object, and the status and result
                        // actions later read the run's progress and outcome from it.
                        procedureReport.RunAsync(rpi, null, null, null);
                        started = true;
                    }
                    else if (repItem.ReportType == 5)
                    {
                        var filter = (ExportTablesFilter)reportObject;
                        // Type 5 builds its process from the export filter and the resolved
                        // parameters, and sets no result extension here.
                        var procedureReport = ExportTablesReport.CreateProcess(filter, uqo, null);
                        procedureReport.RunAsync(rpi, null, null, null);
                        started = true;
                    }
                    // When a DTO for the history entity exists, the response is the process result
                    // shaped by it; otherwise it is the JSON from getReportStatus. A report type
                    // other than 1, 2 or 5 also reaches this point with no run started, and the
                    // finally block then drops rpi.
                    var reportHistory = DtoModelHolder.CurrentHolder.GetDTOByEntity("GALMEMEX.REPORT_CREATE_HISTORY");
                    if (reportHistory != null)
                    {
                        var result = DtoModelHolder.CurrentHolder.GetDTOResultFromBaseObject(rpi.ProcessResult, reportHistory);
                        return Ok(JToken.Parse(result));
                    }
                    else
                        return Ok(getReportStatus(rpi));
                }
                else
                    return NotFound();
            }
            finally
            {
                if (!started)
                    DepProcessHolder.OccuredExceptions.Remove(rpi);
            }
        }

        [HttpPost("status/{id}")]
        [ActionName("get")]
        public IActionResult ReportStatus(Guid id)
        {
            // A run still held in memory answers from its live state; any other id is looked up in
            // the stored history.
            if (DepProcessHolder.OccuredExceptions.TryGetExistingDependentProcess(id, out ReportProcessInfo rpi))
                return Ok(getReportStatus(rpi));
            else
            {
                // The history is filtered by ID equal to the requested id. The required attributes
                // name the process id, the error text and the nested file data to load with the
                // row.
                var frm = new FilterRequestMessage("GALMEMEX.REPORT_CREATE_HISTORY", new FilterCondition(ReportCreateHistory.IDAttribute, new ValueExpression(id)));
                frm.OperationTimeout = 1;
                var requiredAttributes = new AttributeList();
                requiredAttributes.Add(ReportCreateHistory.ProcessIDAttribute);
                requiredAttributes.Add(ReportCreateHistory.ErrorDescAttribute);
                requiredAttributes.AppendRequired(new AttributePath(new BaseExpression[] { ReportCreateHistory.ReportFilesAttribute, ReportFile.DataAttribute }));
                frm.SetRequiredAttributes(requiredAttributes);
                var frmResult = frm.Send();
                // Only the first matching history row is used, and no row means NotFound.
                if (frmResult.Count > 0)
                {
                    return Ok(getReportStatus((ReportCreateHistory)frmResult[0]));
                }
                else
                    return NotFound();                
            }
        }

        [HttpPost("{id}")]
        [ActionName("cancel")]
        public IActionResult CancelReport(Guid id)
        {
            // The run is told to abort and its entry is removed, so later status and result calls
            // go to the history. The response is Ok whether or not the id was found.
            if (DepProcessHolder.OccuredExceptions.TryGetExistingDependentProcess(id, out ReportProcessInfo rpi))
            {
                rpi.OperationAbortedByUserActions();

                DepProcessHolder.OccuredExceptions.Remove(rpi);
            }
            return Ok();
        }

        [HttpPost("result/{id}")]
        [ActionName("get")]
        public IActionResult ReportResult(Guid id)
        {
            
            // result gathers name-and-content pairs from either source. zipFileName is set only on
            // the history path and names the archive.
            ReportResults result = new ReportResults();
            string zipFileName = null;
            
            // The in-memory entry is used only once CompletedAt is set; a run still in progress
            // falls through to the history query. The entry is removed before it is read, so a
            // result is served from memory at most once, and later calls go to the history.
            if (DepProcessHolder.OccuredExceptions.TryGetExistingDependentProcess(id, out ReportProcessInfo rpi) && rpi.CompletedAt.HasValue)
            {
                DepProcessHolder.OccuredExceptions.Remove(rpi);
                // A run that ended with an exception answers BadRequest with its message instead
                // of files.
                if (rpi.ExceptionOccurence != null)
                    return BadRequest(rpi.ExceptionOccurence.Message);
                else
                    result.AddRange(rpi.ResultFiles);
            }
            else
            {
                var frm = new FilterRequestMessage("GALMEMEX.REPORT_CREATE_HISTORY", new FilterCondition(ReportCreateHistory.IDAttribute, new ValueExpression(id)));
                frm.OperationTimeout = 1;
                var requiredAttributes = new AttributeList();
                requiredAttributes.Add(ReportCreateHistory.ReportNameAttribute);
                requiredAttributes.Add(ReportCreateHistory.ProcessIDAttribute);
                requiredAttributes.AppendRequired(new AttributePath(new BaseExpression[] { ReportCreateHistory.ReportFilesAttribute, ReportFile.DataAttribute }));
                frm.SetRequiredAttributes(requiredAttributes);
                var frmResult = frm.Send();
                if (frmResult.Count > 0)
                {
                    var rph = (ReportCreateHistory)frmResult[0];
                    zipFileName = rph.ReportName.CliendValue;
                    // Each stored file becomes a ReportResult holding its file name and the Blob's
                    // raw bytes taken via GetSqlValue.
                    result.AddRange(rph.ReportFiles.OfType<ReportRequestFileInfo>().Select(x => new ReportResult(((ReportFile)x).FileName.CliendValue, (byte[])((Blob)((ReportFile)x).Data).GetSqlValue())));
                }
                else
                    return NotFound();
            }
            // A single file is returned as it is, with a content type derived from its extension.
            // Zero or several files produce a zip archive.
            if (result.Count == 1)
            {
                return File(result[0].Content, FileUrlHelper.GetContentType(Path.GetExtension(result[0].FileName)), result[0].FileName);
            }
            else
            {
                var memoryStream = new MemoryStream();
                // leaveOpen is true, so disposing the archive, which finishes writing the zip,
                // leaves memoryStream usable for the response.
                using (var archive = new ZipArchive(memoryStream, ZipArchiveMode.Create, true))
                {
                    foreach (ReportResult fileInfo in result)
                    {
                        ZipArchiveEntry zipEntry = archive.CreateEntry(fileInfo.FileName, CompressionLevel.Optimal);
                        using (Stream s = zipEntry.Open())
                        {
                            s.Write(fileInfo.Content, 0, fileInfo.Content.Length);
                        }
                    }                    
                }
                // Without rewinding, the response would start reading at the end of the written
                // data and send nothing.
                memoryStream.Position = 0;                
                return File(memoryStream, "application/zip", zipFileName + ".zip");                
            }
        }

        [HttpPost("file/{id}")]
        [ActionName("get")]
        public IActionResult DownloadReportFile(Guid id) // Получение файла результата отчета без report_process handle (Используется при создании отчетов с одним результирующим файлом)
        {
            // Looks up the stored report file whose ReportProcessID equals id and loads only its
            // Data; only the first match is sent.
            var frm = new FilterRequestMessage("GALMEMEX.REPORT_CREATE_FILE", new FilterCondition(ReportFile.ReportProcessIDAttribute, new ValueExpression(id)));
            frm.OperationTimeout = 1;
            frm.SetRequiredAttributes(new AttributeList(ReportFile.DataAttribute));
            var frmResult = frm.Send();
            // An id without a stored file is answered with NoContent rather than NotFound.
            if (frmResult.Count > 0)
            {
                ReportFile file = (ReportFile)frmResult[0];
                return File((byte[])((Blob)file.Data).GetSqlValue(), 
                    FileUrlHelper.GetContentType(Path.GetExtension(file.FileName.CliendValue)), file.FileName.CliendValue);
            }
            else
                return NoContent();
        }

        #region Methods

        /// <summary>
        /// Builds the attribute paths that must be loaded for a report of the item's type before
        /// its parameters are read. Each path is a chain from the report object down to a nested
        /// attribute, such as serialized client parameters, grouping parameter values, static group
        /// filter values, GPE file queries and URLs, or export group settings. An unrecognised type
        /// gives an empty list.
        /// </summary>
        private static AttributeList getRequiredAttributes(ReportMenuItem item)
        {
            AttributeList result = new AttributeList();
            if (item.ReportType == 1)
            {
                // SearchAttribute.All as the last segment requests every attribute of the report's
                // files.
                result.AppendRequired(new AttributePath(new BaseExpression[] { GenericReport.ReportFilesAttribute, SearchAttribute.All }));
                result.AppendRequired(new AttributePath(new BaseExpression[] { GenericReport.ReportFormatsAttribute, GenericReportFormatGroup.ClientParametersAttribute }));
                // These four paths reach the custom grouping items. One carries an EntityLink for
                // VCLib.GENERIC_REPORT_GROUPBY and three for VCLib.STATIC_GROUPS, and each ends in
                // a parameter attribute that the CustomGroupReportRefName or
                // CustomGroupingByCaption branch of collectUqoValues reads.
                result.AppendRequired(new AttributePath(new BaseExpression[] { GenericReport.ReportFormatsAttribute, GenericReportFormatGroup.GroupSettingsAttribute, ReportGroupSettings.ReportGroupBysAttribute, GenericReportGroupBy.CustomGroupsAttribute, CustomGroupList.ItemsAttribute, new EntityLink("VCLib.GENERIC_REPORT_GROUPBY"), CustomGroupReportRefName.ParameterValueAttribute }));
                result.AppendRequired(new AttributePath(new BaseExpression[] { GenericReport.ReportFormatsAttribute, GenericReportFormatGroup.GroupSettingsAttribute, ReportGroupSettings.ReportGroupBysAttribute, GenericReportGroupBy.CustomGroupsAttribute, CustomGroupList.ItemsAttribute, new EntityLink("VCLib.STATIC_GROUPS"), CustomGroupingByCaption.ParameterValueAttribute }));
                result.AppendRequired(new AttributePath(new BaseExpression[] { GenericReport.ReportFormatsAttribute, GenericReportFormatGroup.GroupSettingsAttribute, ReportGroupSettings.ReportGroupBysAttribute, GenericReportGroupBy.CustomGroupsAttribute, CustomGroupList.ItemsAttribute, new EntityLink("VCLib.STATIC_GROUPS"), CustomGroupingByCaption.SummarizeParameterValueAttribute }));
                result.AppendRequired(new AttributePath(new BaseExpression[] { GenericReport.ReportFormatsAttribute, GenericReportFormatGroup.GroupSettingsAttribute, ReportGroupSettings.ReportGroupBysAttribute, GenericReportGroupBy.CustomGroupsAttribute, CustomGroupList.ItemsAttribute, new EntityLink("VCLib.STATIC_GROUPS"), CustomGroupingByCaption.SummarizeFieldsExAttribute }));
                result.AppendRequired(new AttributePath(new BaseExpression[] { GenericReport.ReportFormatsAttribute, GenericReportFormatGroup.GroupSettingsAttribute, ReportGroupSettings.StaticGroupingsAttribute, GenericReportStaticGroup.FilterValueAttribute }));
                result.AppendRequired(new AttributePath(new BaseExpression[] { GenericReport.ReportFormatsAttribute, GenericReportFormatGroup.GroupSettingsAttribute, ReportGroupSettings.StaticGroupingsAttribute, GenericReportStaticGroup.ValueAttribute }));
            }
            else if (item.ReportType == 2)
            {
                result.AppendRequired(new AttributePath(StaticGroup.IndexAttribute));
                result.AppendRequired(new AttributePath(CreateGPEFileReport.ObjectIDListAttribute));
                // The file-level paths cover what the type 2 code reads: each file's query
                // parameters, URL, path, data and all of its RequiredValues.
                result.AppendRequired(new AttributePath(new BaseExpression[] { CreateGPEFileReport.ReportFilesAttribute, GPEReportFileGroup.ReportFilesAttribute, GPEReportFile.QueryAttribute, QueryDefinition.ClientParametersAttribute }));
                result.AppendRequired(new AttributePath(new BaseExpression[] { CreateGPEFileReport.ReportFilesAttribute, GPEReportFileGroup.FileUrlAttribute }));
                result.AppendRequired(new AttributePath(new BaseExpression[] { CreateGPEFileReport.ReportFilesAttribute, GPEReportFileGroup.NameAttribute }));
                result.AppendRequired(new AttributePath(new BaseExpression[] { CreateGPEFileReport.ReportFilesAttribute, GPEReportFileGroup.ReportFilesAttribute, ReportFile.DataAttribute }));
                result.AppendRequired(new AttributePath(new BaseExpression[] { CreateGPEFileReport.ReportFilesAttribute, GPEReportFileGroup.ReportFilesAttribute, GPEReportFile.FileUrlAttribute }));
                result.AppendRequired(new AttributePath(new BaseExpression[] { CreateGPEFileReport.ReportFilesAttribute, GPEReportFileGroup.ReportFilesAttribute, GPEReportFile.FilePathAttribute }));
                result.AppendRequired(new AttributePath(new BaseExpression[] { CreateGPEFileReport.ReportFilesAttribute, GPEReportFileGroup.ReportFilesAttribute, GPEReportFile.RequiredValuesAttribute, SearchAttribute.All }));
            }
            else if (item.ReportType == 5)
            {
                // These are the fields collectUqoValues(ExportTablesFilter) reads: Parameters,
                // each group's ClientParameters and SortingPool, and each grid's FilterCondition.
                // Caption is loaded as well.
                result.AppendRequired(new AttributePath(ExportTablesFilter.ParametersAttribute));
                result.AppendRequired(new AttributePath(ExportTablesFilter.CaptionAttribute));
                result.AppendRequired(new AttributePath(new BaseExpression[] { ExportTablesFilter.GroupsAttribute, ExportTablesFilterGroup.ClientParametersAttribute }));
                result.AppendRequired(new AttributePath(new BaseExpression[] { ExportTablesFilter.GroupsAttribute, ExportTablesFilterGroup.SortingPoolAttribute }));
                result.AppendRequired(new AttributePath(new BaseExpression[] { ExportTablesFilter.GroupsAttribute, ExportTablesFilterGroup.GridsAttribute, ExportTablesFilterGrid.FilterConditionAttribute }));
            }
            return result;
        }

        /// <summary>
        /// Gathers the user-queryable objects of a generic report from every format group:
        /// serialized client parameter filters, static group filter values and the parameters of
        /// used custom groupings.
        /// </summary>
        private static IEnumerable<UserQueryableObject> collectUqoValues(GenericReport grm)
        {
            var list = new List<UserQueryableObject>();
            // result starts as the list itself and gets each group's static-group objects
            // concatenated lazily. Objects appended to list later in the loop therefore still come
            // first when result is enumerated. Example: with two formats, the list items from both
            // come first, followed by format 1's static groups, then format 2's.
            var result = (IEnumerable<UserQueryableObject>)list;
            foreach (GenericReportFormat reportFormat in grm.ReportFormats)
            {
                GenericReportFormatGroup grfg = (GenericReportFormatGroup)reportFormat;
                if (!grfg.ClientParameters.IsNullOrEmpty())
                    UserQueryableObject.AppendQueryableObjects((Filter)BaseClientObjectFromString.GetBaseClientObject(grfg.ClientParameters.CliendValue), list);
                // The deserialization in this Select runs only when result is enumerated, not
                // inside this loop.
                var _subResult = grfg.StaticGroupings.Cast<GenericReportStaticGroup>().Where(gp => !gp.FilterValue.IsNullOrEmpty()).Select(gp => (UserQueryableObject)BaseClientObjectFromString.GetBaseClientObject(gp.FilterValue.CliendValue)).Cast<UserQueryableObject>();
                result = result.Concat(_subResult);
                // Only groupings returned by GetUsedGroupings are inspected, and grouping types
                // other than the two below add nothing.
                foreach (var grb in grfg.ReportGroupBys.GetUsedGroupings())
                {
                    if (grb is CustomGroupingByCaption)
                    {
                        CustomGroupingByCaption cd = (CustomGroupingByCaption)grb;
                        if (!cd.ParameterValue.IsNullOrEmpty())
                            UserQueryableObject.AppendQueryableObjects((Filter)BaseClientObjectFromString.GetBaseClientObject(cd.ParameterValue.CliendValue), list);
                        if (!cd.SummarizeParameterValue.IsNullOrEmpty())
                            UserQueryableObject.AppendQueryableObjects((Filter)BaseClientObjectFromString.GetBaseClientObject(cd.SummarizeParameterValue.CliendValue), list);
                        if (!cd.SummarizeFieldsEx.IsNullOrEmpty())
                            UserQueryableObject.AppendQueryableObjects((Filter)BaseClientObjectFromString.GetBaseClientObject(cd.SummarizeFieldsEx.CliendValue), list);
                    }
                    else if (grb is CustomGroupReportRefName)
                    {
                        CustomGroupReportRefName cd = (CustomGroupReportRefName)grb;
                        if (!cd.ParameterValue.IsNullOrEmpty())
                            UserQueryableObject.AppendQueryableObjects((Filter)BaseClientObjectFromString.GetBaseClientObject(cd.ParameterValue.CliendValue), list);
                    }
                }
            }
            // Objects sharing a QueryId collapse into one. The lambda copies each ResolvedUqos
            // entry of source onto target, overwriting equal keys.
            return result.DistinctBy(uqo => uqo.QueryId, (target, source) => { if (source.ResolvedUqos != null) foreach (var pair in source.ResolvedUqos) target.ResolvedUqos[pair.Key] = pair.Value; });
        }

        private static IEnumerable<UserQueryableObject> collectUqoValues(CreateGPEFileReport report)
        {
            try
            {
                // CreateSelectQuery(null) may give null and a file's RequiredValues may be null;
                // both cases yield an empty sequence. Only files with a non-empty FileUrl
                // contribute.
                var uqo = report.CreateSelectQuery(null)?.ReportFiles.Cast<GPEReportFile>().Where(f => !f.FileUrl.IsNullOrEmpty()).SelectMany(f => f.RequiredValues ?? new List<UserQueryableObject>(0)) ?? new List<UserQueryableObject>(0);

                // Client-level parameters are placed ahead of the per-file values before the
                // QueryId merge.
                var clientParameters = report.GetClientParameters();
                var uqo1 = new List<UserQueryableObject>();

                if (clientParameters != null)
                    UserQueryableObject.AppendQueryableObjects(clientParameters, uqo1);

                return uqo1.Concat(uqo).DistinctBy(t => t.QueryId, (target, source) => { if (source.ResolvedUqos != null) foreach (var pair in source.ResolvedUqos) target.ResolvedUqos[pair.Key] = pair.Value; });
            }
            catch (Exception e)
            {
                // Any failure while collecting is rethrown with the original exception as its
                // inner exception.
                throw new Exception("Ошибка сбора параметров отчета.", e);
            }
        }

        private static IEnumerable<UserQueryableObject> collectUqoValues(ExportTablesFilter exportData)
        {
            try
            {
                var result = new List<UserQueryableObject>();
                // Each export group contributes its client parameters, each grid's filter
                // condition and its sorting pool. Each of these is a serialized Filter whose
                // queryable objects are appended to result.
                foreach (ExportTablesFilterGroup etg in exportData.Groups)
                {
                    if (!etg.ClientParameters.IsNullOrEmpty())
                        UserQueryableObject.AppendQueryableObjects((Filter)BaseClientObjectFromString.GetBaseClientObject(etg.ClientParameters.CliendValue), result);
                    foreach (ExportTablesFilterGrid etgr in etg.Grids)
                    {
                        ExportTablesFilterGrid eg = (ExportTablesFilterGrid)etgr;
                        if (!eg.FilterCondition.IsNullOrEmpty())
                        {
                            UserQueryableObject.AppendQueryableObjects((Filter)BaseClientObjectFromString.GetBaseClientObject(eg.FilterCondition.CliendValue), result);
                        }
                    }
                    if (!etg.SortingPool.IsNullOrEmpty())
                    {
                        UserQueryableObject.AppendQueryableObjects((Filter)BaseClientObjectFromString.GetBaseClientObject(etg.SortingPool.CliendValue), result);
                    }
                }

                if (!exportData.Parameters.IsNullOrEmpty())
                {
                    // Parameters is a ';'-separated list of name=value pairs; e.g. "A = %%X%%;B=y"
                    // gives keys "A" and "B" with values "%%X%%" and "y". Empty pieces are
                    // dropped, and a repeated name keeps its last value.
                    string[] parameters = exportData.Parameters.CliendValue.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                    Hashtable uqoParameters = new Hashtable(parameters.Length);
                    foreach (var param in parameters)
                    {
                        var kv = param.Split(new char[] { '=' });
                        uqoParameters[kv[0].Trim()] = kv[1].Trim();
                    }

                    var regEx = new Regex(@"%%.*?%%", RegexOptions.Multiline);
                    // The values come in Hashtable enumeration order, which is not insertion
                    // order, and only the first of them is scanned for %%…%% tokens.
                    var first = regEx.Matches(uqoParameters.Values.Cast<String>().Select(s => s.ToString()).FirstOrDefault()); //берем только первые попаданиях под регулярное выражение, так как своя реализация построения фильтра не поддреживает UQO больше одного на фильтр

                    // The lazy regex matches each %%…%% span separately, e.g. "%%A%% or %%B%%"
                    // yields "%%A%%" and "%%B%%", and Trim('%') leaves "A" and "B". Each token is
                    // spliced unquoted into a fixed JSON template as the ident value and
                    // deserialized into a UserQueryableObject.
                    var uqo = from userQueryObject in first.Cast<Match>()
                              let queryConditionFieldValue = userQueryObject.Value.Trim('%')
                              select (UserQueryableObject)BaseClientObjectFromString.GetBaseClientObject(("{\"state\":1,\"uqoTypeName\":\"VCLib.Entities.UserQueryableObjectImpl\",\"propertyValue\":\"{\\\"entities-fieldsEX\\\":[{\\\"entId\\\":\\\"VCLib.Entities.PropertyValueUserQueryableObjectImpl`1[[System.String, mscorlib]]\\\",\\\"ident\\\":" + queryConditionFieldValue + "}],\\\"uqoProperties-queryName\\\":\\\"Запрос ценностей по MainChara para\\\",\\\"uqoProperties-queryDescr\\\":\\\"\\\",\\\"uqoProperties-uqoContext\\\":null,\\\"uqoProperties-uqoContextTypeName\\\":null}\"}"));
                    result.AddRange(uqo);
                }

                // Duplicates by QueryId are merged the same way as in the other overloads.
                return result.DistinctBy(uqo => uqo.QueryId, (target, source) => { if (source.ResolvedUqos != null) foreach (var pair in source.ResolvedUqos) target.ResolvedUqos[pair.Key] = pair.Value; });
            }
            catch (Exception e)
            {
                throw new Exception("Ошибка сбора параметров отчета.", e);
            }
        }

        private static IEnumerable<UserQueryableObject> collectUqoValues(ReportMenuItem item)
        {
            // Each branch assigns the type's required attributes and calls Refresh before handing
            // the report to the matching overload. A type other than 1, 2 or 5 gives null.
            if (item.ReportType == 1)
            {
                var genericReport = (GenericReport)item.Report.Value;
                genericReport.RequiredAttributes = getRequiredAttributes(item);
                genericReport.Refresh();
                return collectUqoValues(genericReport);
            }
            if (item.ReportType == 2)
            {
                var gpeReport = (CreateGPEFileReport)item.Report.Value;
                gpeReport.RequiredAttributes = getRequiredAttributes(item);
                gpeReport.Refresh();
                return collectUqoValues(gpeReport);
            }
            if (item.ReportType == 5)
            {
                var exportData = (ExportTablesFilter)item.Report.Value;
                exportData.RequiredAttributes = getRequiredAttributes(item);
                exportData.Refresh();
                return collectUqoValues(exportData);
            }
            return null;
        }

        /// <summary>
        /// Builds the polling JSON from a live run.
        /// </summary>
        private static JObject getReportStatus(ReportProcessInfo rpi)
        {
            JObject result = new JObject();
            result["process_id"] = rpi.PID;
            // status is 0 while CompletedAt is unset. Once completed it is 1 without an exception,
            // 3 when there is an exception and IsCanceled is true, and 2 for any other exception.
            result["status"] = rpi.CompletedAt.HasValue ? rpi.ExceptionOccurence == null ? 1 : rpi.IsCanceled ? 3 : 2 : 0;
            // percent is 100 once completed; otherwise it is the execution state's percentage, or
            // 0 before any state exists.
            result["percent"] = rpi.CompletedAt.HasValue ? 100 : rpi.ExecutionState == null ? 0 : rpi.ExecutionState.ExecutionPercent;
            if (rpi.ExecutionState != null)
                result["descr"] = rpi.ExecutionState.ExecutionStepDecription;
            if (rpi.ExceptionOccurence != null)
                result["error"] = rpi.ExceptionOccurence.Message;
            // Files are listed only when ResultFiles is set and ProcessResult holds at least one
            // file, and each entry's Url carries the file name.
            if (rpi.ResultFiles != null)
                if (rpi.ProcessResult.ReportFiles.Count > 0)
                    result["files"] = new JArray(rpi.ProcessResult.ReportFiles.OfType<ReportRequestFileInfo>().Select(x => JObject.FromObject(new { Name = x.Caption, Url = ((ReportFile)x).FileName.CliendValue })));
            return result;
        }

        /// <summary>
        /// Builds the same JSON shape from a stored history row, with percent fixed at 100 and
        /// status copied from the stored value. error is added only for stored status 2, the code
        /// the live builder uses for a failed run.
        /// </summary>
        public static JObject getReportStatus(ReportCreateHistory rch)
        {
            JObject result = new JObject();
            result["process_id"] = rch.ProcessID;
            result["status"] = rch.ReportStatus.CliendValue;
            result["percent"] = 100;
            if (rch.ReportStatus.CliendValue == 2)
                result["error"] = rch.ErrorDesc.CliendValue;
            if (rch.ReportFiles.Count > 0)
                result["files"] = new JArray(rch.ReportFiles.OfType<ReportRequestFileInfo>().Select(x => JObject.FromObject(new { Name = x.Caption, Url = ((ReportFile)x).FileName.CliendValue })));
            return result;
        }

        #endregion
    }
}
