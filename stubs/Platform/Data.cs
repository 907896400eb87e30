// Stand-in for the application server's data objects: an in-memory store per data name, with the
// fields of each data name read from the model files the parts ship (see ModelContext.LoadModel).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using VCLib.Common;
using VCLib.Entities;
using EntityNamespace;

namespace VCLib.Entities
{
    public class PathElement { }

    /// <summary>A path of fields to load, from the object outwards.</summary>
    public class PropertyPath : PathElement
    {
        public PropertyPath(params PathElement[] elements) { Elements = elements; }
        public PathElement[] Elements { get; }
    }

    public class EntityKey : VCLib.Expressions.Expression
    {
        public static readonly EntityKey All = new EntityKey("*");
        public EntityKey(string name) { Name = name; }
        public override object Evaluate(EntityLookup entity) => entity.Fields()[Name].Value;
        public string Name { get; }
        public override string ToString() => Name;
    }

    /// <summary>One field of a data name: kind is id, text, int, bool, decimal, date, enum, binary, password, blob, ref or list.</summary>
    public class AttributeInfo
    {
        public string FieldName, Kind, Target, BackRef;
        public int Length;
        public string Name() => FieldName;
        public bool IsIdentifier() => Kind == "id";
        public bool IsEntityRef() => Kind == "list";
        public bool IsRowCount() => false;
        public bool IsEntityName() => false;
        public bool IsClassName() => false;
        public bool IsRowVersion() => false;
        public bool IsCalculated() => false;
        public bool HasDataType() => Kind != "list" && Kind != "ref";
        public GEst.Common.DataType DataType() => Kind switch
        {
            "text" => GEst.Common.DataType.DataTypeString,
            "bool" => GEst.Common.DataType.DataTypeBool,
            "password" => GEst.Common.DataType.DataTypePassword,
            "blob" => GEst.Common.DataType.DataTypeBlobText,
            "xml" => GEst.Common.DataType.DataTypeBlobXML,
            _ => GEst.Common.DataType.DataTypeOther,
        };
    }

    public class TypedAttribute : AttributeInfo
    {
        public int MaxLength() => Length;
    }

    /// <summary>The attributes of a data name, its own and its parents'.</summary>
    public class AttributeSet
    {
        readonly List<AttributeInfo> attributes;
        public AttributeSet(IEnumerable<AttributeInfo> attributes) { this.attributes = attributes.ToList(); }
        public IEnumerable<AttributeInfo> All() => attributes;
        public bool TryGet(string name, ref AttributeInfo attribute)
        {
            attribute = attributes.FirstOrDefault(a => string.Equals(a.FieldName, name, StringComparison.OrdinalIgnoreCase));
            return attribute != null;
        }
    }

    /// <summary>The fields of one data name, with its parent data name and the class it loads as.</summary>
    public class ObjectDefinition
    {
        public string DataName, Parent, Alias;
        public int Id;
        public Type ClassType;
        public readonly List<AttributeInfo> OwnFields = new List<AttributeInfo>();
        public readonly Dictionary<string, string> Aliases = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public IEnumerable<AttributeInfo> AllFields()
        {
            var parent = Parent == null ? null : ModelContext.Instance.GetDefinition(Parent);
            return (parent == null ? Enumerable.Empty<AttributeInfo>() : parent.AllFields()).Concat(OwnFields);
        }

        public bool IsA(string dataName)
        {
            for (var d = this; d != null; d = d.Parent == null ? null : ModelContext.Instance.GetDefinition(d.Parent))
                if (d.DataName == dataName) return true;
            return false;
        }

        public int GetID() => Id;
        public string Code() => DataName;
        public ObjectDefinition ParentNode() => Parent == null ? null : ModelContext.Instance.GetDefinition(Parent);
        public AttributeSet Attributes() => new AttributeSet(AllFields());
        public AliasMap AttributeAliases() => new AliasMap(this);
    }

    /// <summary>Service keys mapped to attribute names, a data name's own aliases before its parents'; a key with no alias gives null.</summary>
    public class AliasMap
    {
        readonly ObjectDefinition definition;
        public AliasMap(ObjectDefinition definition) { this.definition = definition; }
        public string this[string key] => key == null ? null : definition.Aliases.TryGetValue(key, out var name) ? name : definition.ParentNode()?.AttributeAliases()[key];
    }

    /// <summary>The fields of a data object by name; Add names a field or path to load with it.</summary>
    public class FieldTable : Dictionary<string, ObjectField>
    {
        public FieldTable() : base(StringComparer.OrdinalIgnoreCase) { }
        public readonly List<object> Selected = new List<object>();
        public void Add(object fieldOrPath) => Selected.Add(fieldOrPath);
    }

    /// <summary>Which fields and paths to load; the in-memory store always has them all.</summary>
    public class ItemFilter
    {
        public ItemFilter(params object[] paths) { Paths = paths.ToList(); }
        public List<object> Paths { get; }
        public void Add(object path) => Paths.Add(path);
    }

    public static class FieldDescriptor
    {
        public static readonly EntityKey Identity = new EntityKey("ID");
    }

    /// <summary>All of its conditions must hold.</summary>
    public class EntityFilter : VCLib.Expressions.Expression
    {
        readonly List<VCLib.Expressions.Expression> conditions = new List<VCLib.Expressions.Expression>();
        public void Add(VCLib.Expressions.Expression condition) => conditions.Add(condition);
        public override bool Matches(EntityLookup entity) => conditions.All(c => c.Matches(entity));
        public override object Evaluate(EntityLookup entity) => Matches(entity);
    }

    public static class ObjectResultFactory
    {
        /// <summary>An object to add to a process, which saves it with its run.</summary>
        public static object Create(EntityLookup entity) => entity;
    }

    /// <summary>A field of a data object: its value, whether it changed since load, and its definition.</summary>
    public class ObjectField
    {
        internal EntityLookup Owner;
        internal AttributeInfo Definition;
        internal object Raw;
        bool changed;

        public object Value
        {
            get
            {
                if (Definition.Kind == "ref" && Raw is Guid id) Raw = Owner.Context.Find(Definition.Target, id);
                return Raw;
            }
            set => SetValue(value);
        }

        public void SetValue(object value)
        {
            Raw = Convert(value);
            changed = true;
        }

        internal virtual void Load(object raw) { Raw = raw; changed = false; }

        object Convert(object value)
        {
            if (value == null || value is DBNull) return null;
            switch (Definition.Kind)
            {
                case "int": case "enum": return System.Convert.ToInt32(value, CultureInfo.InvariantCulture);
                case "decimal": return System.Convert.ToDecimal(value, CultureInfo.InvariantCulture);
                case "bool": return value is string s ? s == "1" || bool.Parse(s) : System.Convert.ToBoolean(value);
                case "date": return System.Convert.ToDateTime(value, CultureInfo.InvariantCulture);
                case "text": return System.Convert.ToString(value, CultureInfo.InvariantCulture);
                case "id": case "guid": return value is string g ? Guid.Parse(g) : value;
                default: return value;
            }
        }

        public bool IsChanged() => changed;
        public bool IsNull() => Raw == null;
        public bool IsEmpty() => IsNull() || AsString() == "";
        public string AsString() => Raw == null ? null : System.Convert.ToString(Raw, CultureInfo.InvariantCulture);
        public bool IsTrue() => Raw is bool b && b;
        public int Index() => Raw == null ? 0 : (int)Raw;
    }

    public class EntityId : ObjectField
    {
        public new Guid Value { get => base.Value is Guid id ? id : Guid.Empty; set => base.Value = value; }
    }

    public class TextValue : ObjectField
    {
        public new string Value { get => (string)base.Value; set => base.Value = value; }
    }
    public class DateValue : ObjectField { }
    public class CodeValue : ObjectField { }
    public class FlagValue : ObjectField { }
    public class CostValue : ObjectField { }
    public class CreateOutcome : ObjectField { }
    public class BinaryField : ObjectField { }

    /// <summary>A list field: the stored objects whose back reference names the owner, read once until reloaded, and those added since.</summary>
    public class EntityCollection : ObjectField, IEnumerable
    {
        internal readonly List<EntityLookup> Added = new List<EntityLookup>();
        List<EntityLookup> stored;

        internal override void Load(object raw) { base.Load(raw); stored = null; }

        /// <summary>The objects already in memory: those read and those added.</summary>
        internal IEnumerable<EntityLookup> Held() => (stored ?? new List<EntityLookup>()).Concat(Added);

        List<EntityLookup> Items()
        {
            stored ??= Owner.IsNew() ? new List<EntityLookup>() : Owner.Context.Query(Definition.Target, e => Equals(e.RawValue(Definition.BackRef), Owner.GetId()));
            return stored.Concat(Added.Where(a => !stored.Any(s => Equals(s.GetId(), a.GetId())))).ToList();
        }

        /// <summary>Creates a new object of the list's data name, or of the one given, linked back to the owner.</summary>
        public EntityLookup AddNew(string dataName = null)
        {
            var item = EntityLookup.CreateEntity(dataName ?? Definition.Target, true, Owner.Context);
            item.Fields()[Definition.BackRef].SetValue(Owner);
            Added.Add(item);
            return item;
        }

        /// <summary>Deletes every item of the list.</summary>
        public void Clear()
        {
            foreach (var item in Items()) if (!item.IsNew()) item.Delete();
            Load(null);
            Added.Clear();
        }

        public int Count => Items().Count;
        public IEnumerator GetEnumerator() => Items().GetEnumerator();
    }

    public class ValidationContext { }

    /// <summary>Validation errors of the objects of one save.</summary>
    public class ObjectErrors
    {
        public readonly List<string> Errors = new List<string>();
        public void AddError(EntityLookup entity, EntityKey key, string text) => Errors.Add($"{entity.GetDataName()}.{key.Name}: {text}");
    }

    /// <summary>A query over one data name: conditions, the maximum row count and the output column.</summary>
    public class EntityQuery
    {
        readonly string dataName;
        public EntityQuery(string dataName) { this.dataName = dataName; }
        public EntityQuery(string dataName, VCLib.Expressions.Expression condition) : this(dataName) { Conditions = condition; }
        public int MaxRows;
        public EntityKey OutputColumn;
        public VCLib.Expressions.Expression Conditions;
        readonly FieldTable fields = new FieldTable();
        public void ApplySelection(ItemFilter filter) { }
        public FieldTable Fields() => fields;
        public List<EntityLookup> GetItems()
        {
            var items = Partition.Default.Query(dataName, e => Conditions == null || Conditions.Matches(e));
            return MaxRows > 0 ? items.Take(MaxRows).ToList() : items;
        }

        /// <summary>Runs the query for the output column only.</summary>
        public QueryResult Execute() => new QueryResult(GetItems().Select(e => new[] { OutputColumn == null ? e.GetId() : e.RawValue(OutputColumn.Name) }).ToList());
    }

    public class QueryResult
    {
        readonly List<object[]> rows;
        public QueryResult(List<object[]> rows) { this.rows = rows; }
        public int Count => rows.Count;
        public object GetValue(int row, int column) => rows[row][column];
    }

    /// <summary>The in-memory store: one row of raw values per object id, refs held as ids.</summary>
    public class Partition
    {
        public static Partition Default = new Partition();
        readonly Dictionary<Guid, (string DataName, Dictionary<string, object> Values)> rows = new Dictionary<Guid, (string, Dictionary<string, object>)>();

        public EntityLookup Find(string dataName, object id)
        {
            var key = id is Guid g ? g : Guid.Parse(id.ToString());
            lock (rows)
            {
                if (!rows.TryGetValue(key, out var row) || !ModelContext.Instance.GetDefinition(row.DataName).IsA(dataName)) return null;
                var entity = EntityLookup.Materialize(row.DataName, this, key);
                foreach (var field in row.Values) entity.Fields()[field.Key].Load(field.Value);
                return entity;
            }
        }

        public EntityLookup CreateEntity(string dataName, bool setDefaults) => EntityLookup.CreateEntity(dataName, setDefaults, this);

        public List<EntityLookup> Query(string dataName, Func<EntityLookup, bool> where)
        {
            List<Guid> ids;
            lock (rows) ids = rows.Where(r => ModelContext.Instance.GetDefinition(r.Value.DataName).IsA(dataName)).Select(r => r.Key).ToList();
            return ids.Select(id => Find(dataName, id)).Where(where).ToList();
        }

        internal void Store(EntityLookup entity)
        {
            var values = entity.Definition.AllFields().Where(f => f.Kind != "list" && f.Kind != "id")
                .ToDictionary(f => f.FieldName, f => entity.Fields()[f.FieldName].Raw is EntityLookup e ? e.GetId() : entity.Fields()[f.FieldName].Raw);
            lock (rows) rows[entity.GetId()] = (entity.GetDataName(), values);
        }

        internal void Remove(EntityLookup entity) { lock (rows) rows.Remove(entity.GetId()); }
    }
}

namespace VCLib.Common
{
    /// <summary>The model: the data names with their fields, and the class each loads as.</summary>
    public partial class ModelContext
    {
        public static ModelContext Instance = new ModelContext();
        readonly Dictionary<string, ObjectDefinition> definitions = new Dictionary<string, ObjectDefinition>();
        public bool LocalMode;

        public ObjectDefinition GetDefinition(string dataName)
        {
            lock (definitions)
                return definitions.TryGetValue(dataName, out var d) ? d : throw new KeyNotFoundException("Нет описания данных " + dataName);
        }

        public IEnumerable<ObjectDefinition> Definitions() { lock (definitions) return definitions.Values.ToList(); }

        public void LoadModelClass(string dataName, Type type) => GetDefinition(dataName).ClassType = type;

        /// <summary>
        /// Reads a model file: blocks separated by blank lines, each opening with
        /// "DATA.NAME [: PARENT.NAME] [#id alias]", then one "Field kind [target [backref]] [maxlength]"
        /// a line; "@alias Key Field" maps a service key to a field.
        /// </summary>
        public void LoadModel(string path)
        {
            ObjectDefinition current = null;
            foreach (var raw in File.ReadAllLines(path))
            {
                var line = raw.Trim();
                if (line.StartsWith("//")) continue;
                if (line == "") { current = null; continue; }
                var parts = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (current == null)
                {
                    current = new ObjectDefinition { DataName = parts[0] };
                    for (int i = 1; i < parts.Length; i++)
                        if (parts[i] == ":") current.Parent = parts[++i];
                        else if (parts[i].StartsWith("#")) { current.Id = int.Parse(parts[i].Substring(1)); current.Alias = parts[++i]; }
                    lock (definitions) definitions[current.DataName] = current;
                }
                else if (parts[0] == "@alias") current.Aliases[parts[1]] = parts[2];
                else
                {
                    var field = new TypedAttribute { FieldName = parts[0], Kind = parts[1] };
                    var rest = parts.Skip(2).ToList();
                    if (rest.Count > 0 && int.TryParse(rest[rest.Count - 1], out var max)) { field.Length = max; rest.RemoveAt(rest.Count - 1); }
                    if (rest.Count > 0) field.Target = rest[0];
                    if (rest.Count > 1) field.BackRef = rest[1];
                    current.OwnFields.Add(field);
                }
            }
        }
    }
}

namespace EntityNamespace
{
    /// <summary>A data object of one data name, in one partition of the store.</summary>
    [Serializable]
    public class EntityLookup
    {
        internal ObjectDefinition Definition;
        Partition partition;
        Guid id;
        bool isNew;
        FieldTable fields;

        public EntityLookup(string DataName)
        {
            Definition = ModelContext.Instance.GetDefinition(DataName);
            partition = Partition.Default;
            id = Guid.NewGuid();
            isNew = true;
        }

        public EntityLookup(ObjectDefinition od, Partition apartment, object pkValue)
        {
            Definition = od;
            partition = apartment ?? Partition.Default;
            id = pkValue is Guid g ? g : Guid.Parse(pkValue.ToString());
        }

        protected EntityLookup(SerializationInfo info, StreamingContext context) : this(info.GetString("DataName")) { }

        /// <summary>Builds an object of this class for a stored or new record; each entity class overrides it.</summary>
        protected virtual EntityLookup CreateInstance(ObjectDefinition od, Partition apartment, object pkValue) => new EntityLookup(od, apartment, pkValue);

        /// <summary>A new empty object of this class bound to the same data name; each entity class overrides it.</summary>
        protected virtual EntityLookup CloneEmpty() => new EntityLookup(GetDataName());

        protected virtual void SetDefaults() { }

        protected virtual ObjectErrors ValidateRequired(ValidationContext context) => new ObjectErrors();

        internal ObjectErrors Validate() => ValidateRequired(new ValidationContext());

        static EntityLookup Prototype(ObjectDefinition od)
        {
            for (var d = od; d != null; d = d.Parent == null ? null : ModelContext.Instance.GetDefinition(d.Parent))
                if (d.ClassType != null) return (EntityLookup)Activator.CreateInstance(d.ClassType, true);
            return null;
        }

        internal static EntityLookup Materialize(string dataName, Partition partition, object pk)
        {
            var od = ModelContext.Instance.GetDefinition(dataName);
            var prototype = Prototype(od);
            return prototype == null ? new EntityLookup(od, partition, pk) : prototype.CreateInstance(od, partition, pk);
        }

        /// <summary>Creates a new object of the data name as its registered class, with its defaults when asked, and a new id where none is given.</summary>
        public static EntityLookup CreateEntity(string dataName, bool setDefaults, Partition partition = null, Guid? id = null)
        {
            var entity = Materialize(dataName, partition ?? Partition.Default, id ?? Guid.NewGuid());
            entity.isNew = true;
            if (setDefaults) entity.SetDefaults();
            return entity;
        }

        public static EntityLookup ReadEntity(string dataName, object id) => Partition.Default.Find(dataName, id);
        public static ObjectDefinition GetEntityNode(string dataName) => ModelContext.Instance.GetDefinition(dataName);

        public void ApplySelection(ItemFilter filter) { }

        /// <summary>Reads the stored values again; a new object keeps its own.</summary>
        public void Load(bool refresh = true, bool children = true)
        {
            var stored = isNew ? null : partition.Find(GetDataName(), id);
            if (stored == null) return;
            foreach (var field in stored.Fields().Values)
                if (refresh || !Fields()[field.Definition.FieldName].IsChanged()) Fields()[field.Definition.FieldName].Load(field.Raw);
        }

        public void SetModified(bool modified)
        {
            foreach (var field in Fields().Values) field.Load(field.Raw);
        }

        /// <summary>The object a reference field links to, or null.</summary>
        public EntityLookup GetReference(EntityKey key) => Fields()[key.Name].Value as EntityLookup;

        public void SetValue(EntityKey key, object value) => Fields()[key.Name].SetValue(value);
        public object GetValue(EntityKey key) => Fields()[key.Name].Value;

        public static ObjectDefinition GetInstanceByAlias(string alias) => ModelContext.Instance.Definitions().First(d => d.Alias == alias);

        public string GetDataName() => Definition.DataName;
        public string GetEntityName() => Definition.DataName;
        public Partition Context => partition;
        public Guid GetId() => id;
        public bool IsNew() => isNew;

        public FieldTable Fields()
        {
            if (fields == null)
            {
                fields = new FieldTable();
                foreach (var f in Definition.AllFields())
                {
                    ObjectField field = f.Kind == "list" ? new EntityCollection() : f.Kind == "id" || f.Kind == "guid" ? new EntityId() : f.Kind == "text" ? new TextValue()
                        : f.Kind == "date" ? new DateValue() : f.Kind == "bool" ? new FlagValue() : f.Kind == "decimal" ? new CostValue()
                        : f.Kind == "enum" ? new CreateOutcome() : f.Kind == "int" ? new CodeValue() : f.Kind == "binary" ? new BinaryField() : new ObjectField();
                    field.Owner = this;
                    field.Definition = f;
                    if (f.Kind == "id") field.Raw = id;
                    fields[f.FieldName] = field;
                }
            }
            return fields;
        }

        internal object RawValue(string name)
        {
            var raw = Fields()[name].Raw;
            return raw is EntityLookup e ? e.GetId() : raw;
        }

        /// <summary>A copy of this object's values in an object of the same class, new in the given partition.</summary>
        public EntityLookup ScaleCopy(Partition apartment)
        {
            var copy = CloneEmpty();
            copy.partition = apartment ?? partition;
            foreach (var f in Fields().Values.Where(f => f.Definition.Kind != "list" && f.Definition.Kind != "id"))
                copy.Fields()[f.Definition.FieldName].Raw = f.Raw;
            return copy;
        }

        /// <summary>Saves through the Save process, so the save handlers run; validation errors throw.</summary>
        public void Save()
        {
            var process = new Process("Save", this);
            if (process.Run().HasValidationErrors(out var info)) throw new Exception(info);
        }

        public void Delete() => new Process("Delete", this).Run();

        /// <summary>What a save of this object stores: the object, and the new or changed objects it holds in memory.</summary>
        internal IEnumerable<EntityLookup> Graph()
        {
            var held = new List<EntityLookup>();
            Collect(held);
            return held.Where(e => e == this || e.isNew || (e.fields != null && e.fields.Values.Any(f => f.IsChanged())));
        }

        void Collect(List<EntityLookup> held)
        {
            if (held.Contains(this)) return;
            held.Add(this);
            foreach (var field in Fields().Values)
            {
                if (field is EntityCollection list) foreach (var item in list.Held().ToList()) item.Collect(held);
                else if (field.Raw is EntityLookup target) target.Collect(held);
            }
        }

        internal void Stored()
        {
            partition.Store(this);
            isNew = false;
            SetModified(false);
            foreach (var list in Fields().Values.OfType<EntityCollection>()) list.Added.Clear();
        }

        internal void Removed() => partition.Remove(this);
    }
}

namespace VCLib.Entities
{
    /// <summary>The platform's user record.</summary>
    [Serializable]
    public class UserLink : EntityLookup
    {
        public UserLink() : base("VCLib.USER") { }
        protected UserLink(ObjectDefinition od, Partition apartment, object pkValue) : base(od, apartment, pkValue) { }
        protected override EntityLookup CreateInstance(ObjectDefinition od, Partition apartment, object pkValue) => new UserLink(od, apartment, pkValue);
    }

    /// <summary>The platform's role record.</summary>
    [Serializable]
    public class RoleRef : EntityLookup
    {
        public RoleRef() : base("VCLib.ROLE") { }
        protected RoleRef(ObjectDefinition od, Partition apartment, object pkValue) : base(od, apartment, pkValue) { }
        protected override EntityLookup CreateInstance(ObjectDefinition od, Partition apartment, object pkValue) => new RoleRef(od, apartment, pkValue);
    }

    /// <summary>The platform's record of a data name (an entity type).</summary>
    [Serializable]
    public class DocumentKind : EntityLookup
    {
        public DocumentKind() : base("VCLib.ENTITY") { }
        protected DocumentKind(ObjectDefinition od, Partition apartment, object pkValue) : base(od, apartment, pkValue) { }
        protected override EntityLookup CreateInstance(ObjectDefinition od, Partition apartment, object pkValue) => new DocumentKind(od, apartment, pkValue);
    }

    /// <summary>The user the running request or process acts for; the host signs in its service user.</summary>
    public class UserContext
    {
        static readonly AsyncLocal<UserContext> current = new AsyncLocal<UserContext>();
        static UserContext service;
        readonly UserLink user;
        public UserContext(UserLink user) { this.user = user; }
        public static UserContext Current() => current.Value ?? service;
        public static void SignIn(UserLink user, bool forService = false) { if (forService) service = new UserContext(user); else current.Value = new UserContext(user); }
        public EntityLookup GetEntity() => user;
    }
}

namespace GEst.Common
{
    public enum DataType { DataTypeOther, DataTypeString, DataTypeBool, DataTypePassword, DataTypeBlobText, DataTypeBlobXML }
}

namespace VCLib.Entities
{
    public static class EntityHelper
    {
        /// <summary>Another object of the same class and id, to load the stored values into.</summary>
        public static T CreateCopy<T>(T entity) where T : EntityLookup => (T)EntityLookup.Materialize(entity.GetDataName(), entity.Context, entity.GetId());
    }

    public static class EntityProcesses
    {
        public static Process CreateSave(EntityLookup entity) => new Process("Save", entity);
    }

    /// <summary>
    /// Plain stand-in of the platform's norm calculation: a process over the saved object that the
    /// stand-in serves without computing norms.
    /// </summary>
    public static class NormCalculation
    {
        public static Process Create(EntityLookup entity, object period, object options, bool recalculate) => new Process("NormCalculation", entity);
    }
}
