// Plain stand-in of the platform's report engine. Report definitions and menu items are data objects
// in the store (platform.model); GetReportMenuItems serves the menu items there, and the generators
// make result files computed from the report definition and the parameter values given.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using EntityNamespace;
using Newtonsoft.Json.Linq;
using ProcessModel;
using VCLib.Common.Collections;
using VCLib.Entities;
using VCLib.Expressions;

namespace VCLib.Expressions
{
    public class TypeExpression : Expression
    {
        readonly string dataName;
        public TypeExpression(string dataName) { this.dataName = dataName; }
        public override object Evaluate(EntityLookup entity) => dataName;
    }

    /// <summary>A filter text; the user query objects in it are written ?NAME.</summary>
    public class FilterExpression : Expression
    {
        public FilterExpression(string text) { Text = text; }
        public string Text { get; set; }
        public override object Evaluate(EntityLookup entity) => Text;
    }

    /// <summary>A value the user gives when the report runs (?NAME in a filter).</summary>
    public class UserQueryObject : Expression
    {
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        public UserQueryObject(string identifier) { UqoIdentifier = identifier; }
        public string UqoIdentifier { get; }
        public object Value { get; set; }
        public Dictionary<string, object> Parameters() => parameters;
        public void CopyParameter(string key, object value) => parameters[key] = value;
        public override object Evaluate(EntityLookup entity) => Value;

        public static void CollectFrom(Expression expression, List<UserQueryObject> found)
        {
            if (expression is UserQueryObject uqo) found.Add(uqo);
            else if (expression is FilterExpression filter)
                found.AddRange(Regex.Matches(filter.Text, @"\?(\w+)").Select(m => new UserQueryObject(m.Groups[1].Value)));
        }

        /// <summary>Writes the values of the user query objects into the filter.</summary>
        public static void ResolveUqos(FilterExpression filter, IEnumerable<UserQueryObject> values)
        {
            foreach (var uqo in values) filter.Text = filter.Text.Replace("?" + uqo.UqoIdentifier, Convert.ToString(uqo.Value));
        }
    }

    public static class ExpressionParser
    {
        public static Expression Parse(string text) => Regex.IsMatch(text.Trim(), @"^\?\w+$") ? new UserQueryObject(text.Trim().Substring(1)) : new FilterExpression(text);
    }

    public static class RegisteredReference
    {
        public static object Resolve(string name) => new UserQueryObject(name);
    }
}

namespace VCLib.Common.Collections
{
    public class ReportResult
    {
        public ReportResult(string fileName, byte[] content) { FileName = fileName; Content = content; }
        public string FileName { get; }
        public byte[] Content { get; }
    }

    public class ReportResults : List<ReportResult> { }

    public class ReportLogGenerator
    {
        public string GeneratorCode, Name;
        public int Index;
        public List<ReportLogGenerator> Group = new List<ReportLogGenerator>();
    }

    public class ReportLogModel
    {
        public string Code, Name;
        public int Dimensions;
        public List<ReportLogGenerator> Generators = new List<ReportLogGenerator>();
        public List<KeyValuePair<int[], object>> Values = new List<KeyValuePair<int[], object>>();
    }

    /// <summary>A report's result as data: its models with their generators and values.</summary>
    public class ReportLog
    {
        public string Name;
        public Guid ProcessId;
        public List<ReportLogModel> Reports = new List<ReportLogModel>();
    }

    public static class CollectionExtensions
    {
        /// <summary>One item a key; the later ones with that key are merged into the first.</summary>
        public static IEnumerable<T> DistinctBy<T, TKey>(this IEnumerable<T> items, Func<T, TKey> key, Action<T, T> merge)
        {
            var kept = new Dictionary<TKey, T>();
            foreach (var item in items)
                if (kept.TryGetValue(key(item), out var first)) merge(first, item);
                else kept[key(item)] = item;
            return kept.Values.ToList();
        }
    }
}

namespace NamedKeys
{
    public class NamedKey<TKey, TName>
    {
        public NamedKey(TKey key, TName name) { Key = key; Name = name; }
        public TKey Key { get; }
        public TName Name { get; }
    }
}

namespace VCLib.Common
{
    /// <summary>A report definition or part of one: a data object of the platform's report model.</summary>
    public class ReportEntity : EntityLookup
    {
        protected ReportEntity(string dataName) : base(dataName) { }
        protected ReportEntity(ObjectDefinition od, Partition apartment, object pkValue) : base(od, apartment, pkValue) { }
        protected override EntityLookup CreateInstance(ObjectDefinition od, Partition apartment, object pkValue) => (EntityLookup)Activator.CreateInstance(GetType(), od, apartment, pkValue);
        protected ObjectField Field(EntityKey key) => Fields()[key.Name];
        protected EntityCollection List(EntityKey key) => (EntityCollection)Fields()[key.Name];
        public ItemFilter RequiredAttributes { get; private set; }
        public void SetRequiredAttributes(ItemFilter attributes) => RequiredAttributes = attributes;
        public bool Hidden { get; private set; }
        public void SetHidden(bool hidden) => Hidden = hidden;
        public void Hide() => Hidden = true;
        public ReportEntity ToDTO() => this;
    }

    public class ReportBase : ReportEntity
    {
        public static readonly EntityKey NAME = new EntityKey("NAME");
        protected ReportBase(string dataName) : base(dataName) { }
        public ReportBase(ObjectDefinition od, Partition apartment, object pkValue) : base(od, apartment, pkValue) { }
        public ObjectField Name() => Field(NAME);
    }

    /// <summary>Type 1: a grouped report with parameters and formatters.</summary>
    public class GroupedReport : ReportBase
    {
        public static readonly EntityKey PARAMETERS = new EntityKey("PARAMETERS");
        public static readonly EntityKey FORMATTERS = new EntityKey("FORMATTERS");
        public GroupedReport() : base("VCLib.GENERIC_REPORT") { }
        public GroupedReport(ObjectDefinition od, Partition apartment, object pkValue) : base(od, apartment, pkValue) { }
        public EntityCollection Parameters() => List(PARAMETERS);
        public IList Formatters() => List(FORMATTERS).Cast<object>().ToList();
    }

    public interface ReportFormatter
    {
        ObjectField Template();
    }

    /// <summary>A formatter writes the report into a file of its template's kind, or without a template, of its file name's.</summary>
    public class ReportFormatterEntity : ReportEntity, ReportFormatter
    {
        public static readonly EntityKey TEMPLATE = new EntityKey("TEMPLATE");
        public static readonly EntityKey FILE_NAME = new EntityKey("FILE_NAME");
        public ReportFormatterEntity() : base("VCLib.REPORT_FORMATTER") { }
        public ReportFormatterEntity(ObjectDefinition od, Partition apartment, object pkValue) : base(od, apartment, pkValue) { }
        public ObjectField Template() => Field(TEMPLATE);
        public ObjectField FileName() => Field(FILE_NAME);
    }

    public class ReportParameter : ReportEntity
    {
        public static readonly EntityKey DEFAULT_VALUE = new EntityKey("DEFAULT_VALUE");
        public static readonly EntityKey FIELD_SET = new EntityKey("FIELD_SET");
        public ReportParameter() : base("VCLib.REPORT_PARAMETER") { }
        public ReportParameter(ObjectDefinition od, Partition apartment, object pkValue) : base(od, apartment, pkValue) { }
        public ObjectField DefaultValue() => Field(DEFAULT_VALUE);
        public FieldSet FieldSet() => (FieldSet)Field(FIELD_SET).Value;
    }

    public class FieldSet : ReportEntity
    {
        public static readonly EntityKey RELATIONS = new EntityKey("RELATIONS");
        public static readonly EntityKey VALUES = new EntityKey("VALUES");
        public FieldSet() : base("VCLib.FIELD_SET") { }
        public FieldSet(ObjectDefinition od, Partition apartment, object pkValue) : base(od, apartment, pkValue) { }
        public EntityCollection Relations() => List(RELATIONS);
        public EntityCollection Values() => List(VALUES);
    }

    public class FieldSetRelation : ReportEntity
    {
        public static readonly EntityKey SETTINGS = new EntityKey("SETTINGS");
        public FieldSetRelation() : base("VCLib.FIELD_SET_RELATION") { }
        public FieldSetRelation(ObjectDefinition od, Partition apartment, object pkValue) : base(od, apartment, pkValue) { }
        public ReportSettings Settings() => (ReportSettings)Field(SETTINGS).Value;
    }

    public class ReportSettings : ReportEntity
    {
        public static readonly EntityKey ITEMS = new EntityKey("ITEMS");
        public ReportSettings() : base("VCLib.REPORT_SETTINGS") { }
        public ReportSettings(ObjectDefinition od, Partition apartment, object pkValue) : base(od, apartment, pkValue) { }
        public EntityCollection Items() => List(ITEMS);
    }

    public class GroupItem : ReportEntity
    {
        protected GroupItem(string dataName) : base(dataName) { }
        public GroupItem(ObjectDefinition od, Partition apartment, object pkValue) : base(od, apartment, pkValue) { }
    }

    public class StaticGroup : GroupItem
    {
        public static readonly EntityKey FILTER = new EntityKey("FILTER");
        public static readonly EntityKey CAPTION = new EntityKey("CAPTION");
        public static readonly EntityKey SORT = new EntityKey("SORT");
        public StaticGroup() : base("VCLib.STATIC_GROUPS") { }
        public StaticGroup(ObjectDefinition od, Partition apartment, object pkValue) : base(od, apartment, pkValue) { }
        public ObjectField Filter() => Field(FILTER);
        public ObjectField Caption() => Field(CAPTION);
        public ObjectField Sort() => Field(SORT);
    }

    public class GroupByItem : GroupItem
    {
        public static readonly EntityKey EXPRESSION = new EntityKey("EXPRESSION");
        public GroupByItem() : base("VCLib.GENERIC_REPORT_GROUPBY") { }
        public GroupByItem(ObjectDefinition od, Partition apartment, object pkValue) : base(od, apartment, pkValue) { }
        public ObjectField Expression() => Field(EXPRESSION);
    }

    public class ParameterValue : ReportEntity
    {
        public static readonly EntityKey IS_ARRAY = new EntityKey("IS_ARRAY");
        public static readonly EntityKey VALUE = new EntityKey("VALUE");
        public ParameterValue() : base("VCLib.PARAMETER_VALUE") { }
        public ParameterValue(ObjectDefinition od, Partition apartment, object pkValue) : base(od, apartment, pkValue) { }
        public ObjectField IsArray() => Field(IS_ARRAY);
        public ObjectField Value() => Field(VALUE);
    }

    /// <summary>Type 2: a document made from templates by the REPORT_CREATE process.</summary>
    public class ReportDocument : ReportBase
    {
        public static readonly EntityKey FILTER_KEY = new EntityKey("FILTER_KEY");
        public static readonly EntityKey CREATE_TEMPLATE = new EntityKey("CREATE_TEMPLATE");
        public ReportDocument() : base("VCLib.REPORT_DOCUMENT") { }
        public ReportDocument(ObjectDefinition od, Partition apartment, object pkValue) : base(od, apartment, pkValue) { }
        public ObjectField FilterKey() => Field(FILTER_KEY);
        public EntityCollection CreateTemplates() => List(CREATE_TEMPLATE);
    }

    public class CreateTemplate : ReportEntity
    {
        public static readonly EntityKey RELATIONS = new EntityKey("RELATIONS");
        public static readonly EntityKey FILE_OUTPUT = new EntityKey("FILE_OUTPUT");
        public static readonly EntityKey PARAMETERS = new EntityKey("PARAMETERS");
        public CreateTemplate() : base("VCLib.CREATE_TEMPLATE") { }
        public CreateTemplate(ObjectDefinition od, Partition apartment, object pkValue) : base(od, apartment, pkValue) { }
        public EntityCollection Relations() => List(RELATIONS);
        public ObjectField IsFileOutput() => Field(FILE_OUTPUT);
    }

    public interface TemplateRelation
    {
        public static readonly EntityKey TEMPLATE = new EntityKey("TEMPLATE");
        public static readonly EntityKey IS_MASTER = new EntityKey("IS_MASTER");
        public static readonly EntityKey FILE_NAME = new EntityKey("FILE_NAME");
        public static readonly EntityKey FILE = new EntityKey("FILE");
        public static readonly EntityKey PARAMETERS = new EntityKey("PARAMETERS");
        ObjectField IsMaster();
        ObjectField Template();
        List<UserQueryObject> ValueObjects();
    }

    /// <summary>A template of a document: its file name and the user query objects of its parameters.</summary>
    public class TemplateRelationEntity : ReportEntity, TemplateRelation
    {
        public TemplateRelationEntity() : base("VCLib.TEMPLATE_RELATION") { }
        public TemplateRelationEntity(ObjectDefinition od, Partition apartment, object pkValue) : base(od, apartment, pkValue) { }
        public ObjectField IsMaster() => Field(TemplateRelation.IS_MASTER);
        public ObjectField Template() => Field(TemplateRelation.TEMPLATE);
        public ObjectField FileName() => Field(TemplateRelation.FILE_NAME);
        public List<UserQueryObject> ValueObjects()
        {
            var found = new List<UserQueryObject>();
            if (!Field(TemplateRelation.PARAMETERS).IsNull()) UserQueryObject.CollectFrom(ExpressionParser.Parse(Field(TemplateRelation.PARAMETERS).AsString()), found);
            return found;
        }
    }

    public static class DocumentTemplate
    {
        public static readonly EntityKey NAME = new EntityKey("NAME");
    }

    public static class ReportDocumentExtensions
    {
        public static CreateTemplate GetMainTemplate(ReportDocument report, object context) => report.CreateTemplates().OfType<CreateTemplate>().FirstOrDefault();
        public static Expression GetUqoGroup(ReportDocument report) => report.FilterKey().IsNull() ? null : ExpressionParser.Parse(report.FilterKey().AsString());
    }

    /// <summary>Type 5: an export of several reports.</summary>
    public class ExportData : ReportBase
    {
        public static readonly EntityKey COMPUTED_COLUMNS = new EntityKey("COMPUTED_COLUMNS");
        public static readonly EntityKey REPORTS = new EntityKey("REPORTS");
        public ExportData() : base("VCLib.EXPORT_DATA") { }
        public ExportData(ObjectDefinition od, Partition apartment, object pkValue) : base(od, apartment, pkValue) { }
        public EntityCollection Reports() => List(REPORTS);
        public ObjectField ComputedColumns() => Field(COMPUTED_COLUMNS);

        /// <summary>The export process: one file per export report, named by its output file name.</summary>
        public Process StartProcess(IEnumerable<UserQueryObject> values, Hashtable options)
        {
            var process = new Process("REPORT_EXPORT", this);
            process.SetParameterValue("ClientParameters", values);
            return process;
        }
    }

    public class ExportReport : ReportEntity
    {
        public static readonly EntityKey NAME = new EntityKey("NAME");
        public static readonly EntityKey OUTPUT_FILE_NAME = new EntityKey("OUTPUT_FILE_NAME");
        public static readonly EntityKey PARAMETERS = new EntityKey("PARAMETERS");
        public ExportReport() : base("VCLib.EXPORT_REPORT") { }
        public ExportReport(ObjectDefinition od, Partition apartment, object pkValue) : base(od, apartment, pkValue) { }
        public ObjectField Name() => Field(NAME);
        public ObjectField OutputFileName() => Field(OUTPUT_FILE_NAME);
        public EntityCollection Parameters() => List(PARAMETERS);
    }

    public class ExportParameter : ReportEntity
    {
        public static readonly EntityKey VALUE = new EntityKey("VALUE");
        public ExportParameter() : base("VCLib.EXPORT_PARAMETER") { }
        public ExportParameter(ObjectDefinition od, Partition apartment, object pkValue) : base(od, apartment, pkValue) { }
        public ObjectField Value() => Field(VALUE);
    }

    /// <summary>A report menu item as the report API serves it.</summary>
    public class ReportMenuItem
    {
        readonly EntityLookup entity;
        public ReportMenuItem(EntityLookup entity) { this.entity = entity; }
        public Guid REPORT_MENU_ITEM_ID => (Guid)entity.GetId();
        public string NAME => entity.Fields()["NAME"].AsString();
        public int REPORT_TYPE => entity.Fields()["REPORT_TYPE"].Index();
        public ReportEntity GENERIC_REPORT_MODULE => (ReportEntity)entity.Fields()["GENERIC_REPORT_MODULE"].Value;
        public EntityLookup ToEntity() => entity;
    }

    /// <summary>
    /// The engine's processes: GetReportMenuItems lists the menu items in the store; REPORT_CREATE and
    /// REPORT_EXPORT make one file per file template or export report, written from the definition
    /// and the parameter values.
    /// </summary>
    public class ReportEngineHandler : Processing.ProcessHandler
    {
        public override List<CommandInfo> GetProcesses() => new List<CommandInfo> { new CommandInfo("GetReportMenuItems", null), new CommandInfo("REPORT_CREATE", null), new CommandInfo("REPORT_EXPORT", null) };

        public override void Execute(Process process, ProcessOutput output)
        {
            var values = (IEnumerable<UserQueryObject>)process.GetParameterValue("ClientParameters") ?? new UserQueryObject[0];
            if (process.Name == "GetReportMenuItems")
                output[process] = Partition.Default.Query("VCLib.REPORT_MENU_ITEM", e => true).Select(e => new ReportMenuItem(e)).ToList();
            else if (process.Object is ReportDocument document)
            {
                var results = new ReportResults();
                var filter = process.GetParameterValue("ClientFilter") as FilterExpression;
                foreach (var template in document.CreateTemplates().OfType<CreateTemplate>().Where(t => t.IsFileOutput().IsTrue()))
                    foreach (var relation in template.Relations().OfType<TemplateRelationEntity>().Where(r => !r.IsMaster().IsTrue()))
                        results.Add(ReportGenerator.Write(ReportGenerator.FileName(relation.Template(), relation.FileName()), document.Name().AsString(), values, filter?.Text));
                output[process] = results;
            }
            else if (process.Object is ExportData export)
            {
                var results = new ReportResults();
                foreach (var report in export.Reports().OfType<ExportReport>())
                    results.Add(ReportGenerator.Write(report.OutputFileName().AsString(), report.Name().AsString(), values, null));
                output[process] = results;
            }
        }
    }

    public static class ReportGenerator
    {
        /// <summary>A result file is named by its template, or where there is none, by its file name.</summary>
        internal static string FileName(ObjectField template, ObjectField fileName) => template.IsNull() ? fileName.AsString() : template.AsString();

        /// <summary>A text file: the report's name, the filter, and one "name = value" line per parameter.</summary>
        internal static ReportResult Write(string fileName, string title, IEnumerable<UserQueryObject> values, string filter)
        {
            var text = new StringBuilder(title).AppendLine();
            if (filter != null) text.AppendLine(filter);
            foreach (var uqo in values) text.AppendLine(uqo.UqoIdentifier + " = " + uqo.Value);
            return new ReportResult(fileName, Encoding.UTF8.GetBytes(text.ToString()));
        }

        /// <summary>Runs a grouped report through the formatters, telling the observer as a process would.</summary>
        public static void GenerateReportSync(GroupedReport report, ReportFormatter[] formatters, IEnumerable<UserQueryObject> values, bool open, object a, object b, IProcessObserver observer)
        {
            var process = new Process("GenerateReport", report);
            observer.Start(process);
            var output = new ProcessOutput();
            var results = new ReportResults();
            results.AddRange(formatters.Select(f => Write(FileName(f.Template(), ((ReportFormatterEntity)f).FileName()), report.Name().AsString(), values, null)));
            output[process] = results;
            observer.OnCompleted(process, output, null, Status.Completed, new ProcessContext());
        }
    }

    public static class JsonReportGenerator
    {
        /// <summary>Runs a grouped report as data: one model with one value a parameter.</summary>
        public static void GenerateReportSync(ReportEntity report, IEnumerable<UserQueryObject> values, bool open, object a, object b, IProcessObserver observer)
        {
            var process = new Process("GenerateReport", report);
            observer.Start(process);
            var model = new ReportLogModel { Code = report.GetDataName(), Name = ((ReportBase)report).Name().AsString(), Dimensions = 1 };
            int index = 0;
            foreach (var uqo in values)
            {
                model.Generators.Add(new ReportLogGenerator { GeneratorCode = uqo.UqoIdentifier, Name = uqo.UqoIdentifier, Index = index });
                model.Values.Add(new KeyValuePair<int[], object>(new[] { index++ }, Convert.ToString(uqo.Value)));
            }
            var log = new ReportLog { Name = model.Name, ProcessId = (Guid)report.GetId(), Reports = { model } };
            var output = new ProcessOutput();
            output[process] = log;
            observer.OnCompleted(process, output, null, Status.Completed, new ProcessContext());
        }
    }
}

namespace VCLib.WebApi.API.Models
{
    /// <summary>A parameter value as the client sends it.</summary>
    public class Field
    {
        public string name { get; set; }
        public object value { get; set; }
    }
}

namespace VCLib.WebApi.ApiModelsExtensions
{
    public static class ApiModelsExtensions
    {
        /// <summary>The user query objects with the values the client gave by name; null with no parameters.</summary>
        public static IEnumerable<UserQueryObject> ResolveUqos(this IEnumerable<VCLib.WebApi.API.Models.Field> fields, IEnumerable<UserQueryObject> uqos)
        {
            if (fields == null) return null;
            var list = uqos.ToList();
            foreach (var uqo in list) uqo.Value = fields.FirstOrDefault(f => f.name == uqo.UqoIdentifier)?.value?.ToString();
            return list;
        }

        public static JArray ToJObjects(this IEnumerable<UserQueryObject> uqos) => new JArray(uqos.Select(u => new JObject { ["name"] = u.UqoIdentifier, ["value"] = u.Value == null ? null : JToken.FromObject(u.Value) }));
    }
}

namespace VCLib.WebApi.DtoModelExtensions
{
    public static class DtoModelExtensions { }
}

namespace VCLib.WebApi.Holders
{
    /// <summary>The DTO of a data name: the fields of its objects as JSON.</summary>
    public class DtoModelHolder
    {
        public static DtoModelHolder CurrentHolder { get; } = new DtoModelHolder();
        public DtoModel GetDTOByEntity(string dataName, string alias) => new DtoModel(VCLib.Common.ModelContext.Instance.GetDefinition(dataName));
    }

    public class DtoModel
    {
        readonly ObjectDefinition definition;
        public DtoModel(ObjectDefinition definition) { this.definition = definition; }

        public string GetDtoResult(IEnumerable<EntityLookup> entities) => new JArray(entities.Select(e =>
        {
            var json = new JObject();
            foreach (var f in definition.AllFields().Where(f => f.Kind != "list" && f.Kind != "binary"))
            {
                var value = e.Fields()[f.FieldName].Value;
                json[f.FieldName] = value is EntityLookup target ? JToken.FromObject(target.GetId()) : value == null ? null : JToken.FromObject(value);
            }
            return json;
        })).ToString();
    }
}
