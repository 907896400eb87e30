/*
 * Defines an organization record whose values live in the base class's field map. Each accessor
 * looks up a field by its string name and casts it to the expected value type, and the static keys
 * below repeat those names for code that addresses fields by key. The parent link goes through a
 * "ParentID" field that holds another OrganizationEntity, and Children is a collection field.
 * Subclasses reuse all of this by passing their own data name down the protected string
 * constructor and overriding CreateInstance and CloneEmpty, so those members produce the subclass
 * type.
 */
namespace Organizations {
    using System;
    using System.Runtime.Serialization;
    using Entities;
    
    [Serializable()]
    public class OrganizationEntity : EntityBase {
        
        /// <summary>
        /// A plain new instance is bound to the "GALMEMEX.ORGANIZATION" data name. Subclasses pass their
        /// own name through the protected constructor below.
        /// </summary>
        public OrganizationEntity() : 
                base("GALMEMEX.ORGANIZATION") {
        }
        
        /// <summary>
        /// Passes the given data name on to EntityBase; TfomsEntity passes its own name here, and
        /// TfomsBranchEntity reaches it through TfomsEntity.
        /// </summary>
        protected OrganizationEntity(string DataName) : 
                base(DataName) {
        }
        
        /// <summary>
        /// CreateInstance uses this constructor to build a record for a given definition, partition
        /// and primary key value.
        /// </summary>
        protected OrganizationEntity(ObjectDefinition od, Partition apartment, object pkValue) : 
                base(od, apartment, pkValue) {
        }
        
        /// <summary>
        /// Restores an instance from serialized data by handing it unchanged to the base
        /// constructor.
        /// </summary>
        protected OrganizationEntity(SerializationInfo info, StreamingContext context) : 
                base(info, context) {
        }
        
        /// <summary>
        /// Each subclass overrides this with its own type; a subclass that did not would get a
        /// plain OrganizationEntity back from here.
        /// </summary>
        protected override EntityLookup CreateInstance(ObjectDefinition od, Partition apartment, object pkValue) {
            return new OrganizationEntity(od, apartment, pkValue);
        }
        
        protected override EntityLookup CloneEmpty() {
            // Uses the instance's own data name, so a clone of a subclass record keeps that
            // subclass's name, for example "GALMEMEX.TFOMS".
            return new OrganizationEntity(this.GetDataName());
        }
        
        public EntityId OrganizationId() {
            // The cast throws InvalidCastException when the stored field object is not of the
            // named type, so the field names and types in these accessors must agree with the data
            // definition.
            return ((EntityId)(this.Fields()["OrganizationID"]));
        }
        
        public CodeValue LeftIndex() {
            return ((CodeValue)(this.Fields()["LeftIndex"]));
        }
        
        public CodeValue RightIndex() {
            return ((CodeValue)(this.Fields()["RightIndex"]));
        }
        
        public CodeValue TreeLevel() {
            return ((CodeValue)(this.Fields()["TreeLevel"]));
        }
        
        public FlagValue IsJur() {
            return ((FlagValue)(this.Fields()["IsJur"]));
        }
        
        public TextValue NameShort() {
            return ((TextValue)(this.Fields()["NameShort"]));
        }
        
        public TextValue NameFull() {
            return ((TextValue)(this.Fields()["NameFull"]));
        }
        
        public TextValue Code() {
            return ((TextValue)(this.Fields()["Code"]));
        }
        
        public TextValue Inn() {
            return ((TextValue)(this.Fields()["Inn"]));
        }
        
        public TextValue Ogrn() {
            return ((TextValue)(this.Fields()["Ogrn"]));
        }
        
        public TextValue Kpp() {
            return ((TextValue)(this.Fields()["Kpp"]));
        }
        
        public TextValue IndexJ() {
            return ((TextValue)(this.Fields()["IndexJ"]));
        }
        
        public TextValue AddrJ() {
            return ((TextValue)(this.Fields()["AddrJ"]));
        }
        
        public FlagValue IsActive() {
            return ((FlagValue)(this.Fields()["IsActive"]));
        }
        
        public DateValue LastEditDateTime() {
            return ((DateValue)(this.Fields()["LastEditDateTime"]));
        }
        
        /// <summary>
        /// Reads the field's Value rather than the field object; a null value yields null, and a
        /// value that is not an OrganizationEntity throws on the cast.
        /// </summary>
        public OrganizationEntity Parent() {
            return ((OrganizationEntity)(this.Fields()["ParentID"].Value));
        }
        
        /// <summary>
        /// Writes the same "ParentID" field that Parent() reads and ParentKey names.
        /// </summary>
        public void SetParent(OrganizationEntity value) {
            this.Fields()["ParentID"].SetValue(value);
        }
        
        /// <summary>
        /// Unlike Parent(), returns the collection field object itself, not its Value.
        /// </summary>
        public EntityCollection Children() {
            return ((EntityCollection)(this.Fields()["Children"]));
        }
        
        /// <summary>
        /// The base defaults are applied first, so these three assignments override anything the
        /// base sets for the same fields. A new record starts with IsJur false, IsActive true and
        /// LastEditDateTime taken from ServerTime.ServerClock.
        /// </summary>
        protected override void SetDefaults() {
            base.SetDefaults();
            this.IsJur().SetValue(false);
            this.IsActive().SetValue(true);
            this.LastEditDateTime().SetValue(ServerTime.ServerClock.GetServerTime());
        }
        
        public static readonly EntityKey OrganizationIdKey = new EntityKey("OrganizationID");

        public static readonly EntityKey LeftIndexKey = new EntityKey("LeftIndex");

        public static readonly EntityKey RightIndexKey = new EntityKey("RightIndex");

        public static readonly EntityKey TreeLevelKey = new EntityKey("TreeLevel");

        public static readonly EntityKey IsJurKey = new EntityKey("IsJur");

        public static readonly EntityKey NameShortKey = new EntityKey("NameShort");

        public static readonly EntityKey NameFullKey = new EntityKey("NameFull");

        public static readonly EntityKey CodeKey = new EntityKey("Code");

        public static readonly EntityKey InnKey = new EntityKey("Inn");

        public static readonly EntityKey OgrnKey = new EntityKey("Ogrn");

        public static readonly EntityKey KppKey = new EntityKey("Kpp");

        public static readonly EntityKey IndexJKey = new EntityKey("IndexJ");

        public static readonly EntityKey AddrJKey = new EntityKey("AddrJ");

        public static readonly EntityKey IsActiveKey = new EntityKey("IsActive");

        public static readonly EntityKey LastEditDateTimeKey = new EntityKey("LastEditDateTime");

        /// <summary>
        /// The key string is "ParentID", not "Parent", so it matches the field used by Parent() and
        /// SetParent().
        /// </summary>
        public static readonly EntityKey ParentKey = new EntityKey("ParentID");

        public static readonly EntityKey ChildrenKey = new EntityKey("Children");
    }
}
