using EntityNamespace;
using VCLib.Entities;

namespace EHR.Entities
{
    /// <summary>
    /// The record of one loaded NSI reference book (EHR.EHR_RUS_REF_BOOKS): its code, name, OID,
    /// version, load time, the data name its items are stored under, and those items.
    /// </summary>
    public class RefbookEntity : EntityLookup
    {
        public static readonly EntityKey CodeField = new EntityKey("Code");
        public static readonly EntityKey NameField = new EntityKey("Name");
        public static readonly EntityKey OidField = new EntityKey("OID");
        public static readonly EntityKey VersionField = new EntityKey("Version");
        public static readonly EntityKey LoadedAtField = new EntityKey("LoadedAt");
        public static readonly EntityKey EntityTypeField = new EntityKey("EntityType");
        public static readonly EntityKey ItemsField = new EntityKey("Items");

        public RefbookEntity() : base("EHR.EHR_RUS_REF_BOOKS") { }
        protected RefbookEntity(string DataName) : base(DataName) { }
        protected RefbookEntity(ObjectDefinition od, Partition apartment, object pkValue) : base(od, apartment, pkValue) { }

        protected override EntityLookup CreateInstance(ObjectDefinition od, Partition apartment, object pkValue) => new RefbookEntity(od, apartment, pkValue);
        protected override EntityLookup CloneEmpty() => new RefbookEntity(GetDataName());

        public TextValue CodeValue() => (TextValue)Fields()["Code"];
        public TextValue NameValue() => (TextValue)Fields()["Name"];
        public TextValue OidValue() => (TextValue)Fields()["OID"];
        public TextValue VersionValue() => (TextValue)Fields()["Version"];
        public DateValue LoadedAtValue() => (DateValue)Fields()["LoadedAt"];

        /// <summary>Records the data name of the entity whose items this refbook loads.</summary>
        public void SetEntity(EntityTarget entity) => Fields()["EntityType"].SetValue(entity.GetEntityTypeName());

        public EntityCollection Content() => (EntityCollection)Fields()["Items"];
    }
}
