/*
 * Exposes a stage record through typed accessors over the base entity's fields, keyed by the same
 * strings as its static EntityKey constants. Text fields are returned as cast Fields() entries.
 * The role and document-kind links are read from each entry's Value and replaced through SetValue.
 * CreateInstance and CloneEmpty let the base class build fresh and empty copies as StageEntity.
 */
namespace Stages
{
    [global::System.Serializable]
    public class StageEntity : Entities.EntityBase
    {
        /// <summary>
        /// Keys and accessor literals are separate copies of each field name, so a rename must
        /// touch both.
        /// </summary>
        public static readonly EntityKey StageIdProperty = new EntityKey("StageID");
        public static readonly EntityKey NameProperty = new EntityKey("Name");
        public static readonly EntityKey StageConditionProperty = new EntityKey("StageCondition");
        public static readonly EntityKey AcceptActionTextProperty = new EntityKey("AcceptActionText");
        public static readonly EntityKey DenyActionTextProperty = new EntityKey("DenyActionText");
        public static readonly EntityKey WebDocumentTypeProperty = new EntityKey("WebDocumentType");
        public static readonly EntityKey DocumentDescriptionProperty = new EntityKey("DocumentDescription");
        public static readonly EntityKey ColorProperty = new EntityKey("Color");
        public static readonly EntityKey RoleMainProperty = new EntityKey("RoleMain");
        public static readonly EntityKey DocumentTypeProperty = new EntityKey("DocumentType");
        public static readonly EntityKey ApproveRoleProperty = new EntityKey("ApproveRole");

        /// <summary>
        /// Default instances bind to a fixed data name; the protected string constructor lets a
        /// subclass supply another.
        /// </summary>
        public StageEntity() : base("GALMEMEX.STAGE")
        {
        }

        protected StageEntity(string DataName) : base(DataName)
        {
        }

        protected StageEntity(ObjectDefinition od, Partition apartment, object pkValue) : base(od, apartment, pkValue)
        {
        }

        /// <summary>
        /// Needed so deserialization through the base's info/context constructor can recreate this
        /// concrete type.
        /// </summary>
        protected StageEntity(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }

        protected override EntityNamespace.EntityLookup CreateInstance(ObjectDefinition od, Partition apartment, object pkValue)
        {
            // Returning StageEntity keeps records the base creates for a definition, partition and
            // key typed as stages.
            return new StageEntity(od, apartment, pkValue);
        }

        protected override EntityNamespace.EntityLookup CloneEmpty()
        {
            return new StageEntity(base.GetDataName());
        }


        /// <summary>
        /// Первичный ключ
        /// </summary>
        public EntityId StageId()
        {
            return (EntityId)(this.Fields()["StageID"]);
        }

        public TextValue Name()
        {
            // Callers get the TextValue entry itself, not a raw string; the other text accessors
            // below work the same way.
            return (TextValue)(this.Fields()["Name"]);
        }

        public TextValue StageCondition()
        {
            return (TextValue)(this.Fields()["StageCondition"]);
        }

        public TextValue AcceptActionText()
        {
            return (TextValue)(this.Fields()["AcceptActionText"]);
        }

        public TextValue DenyActionText()
        {
            return (TextValue)(this.Fields()["DenyActionText"]);
        }

        public TextValue DocumentDescription()
        {
            return (TextValue)(this.Fields()["DocumentDescription"]);
        }

        public TextValue Color()
        {
            return (TextValue)(this.Fields()["Color"]);
        }

        public RoleRef RoleMain()
        {
            // RoleMain and ApproveRole hold links of the same RoleRef type in separate fields;
            // reading casts Value, so an entry holding another non-null type throws.
            return (RoleRef)(this.Fields()["RoleMain"].Value);
        }

        public void RoleMain(RoleRef value)
        {
            this.Fields()["RoleMain"].SetValue(value);
        }

        public DocumentKind DocumentType()
        {
            return (DocumentKind)(this.Fields()["DocumentType"].Value);
        }

        public void DocumentType(DocumentKind value)
        {
            this.Fields()["DocumentType"].SetValue(value);
        }

        /// <summary>
        /// Текст ошибки этапа; null, когда этап ошибки не сообщает.
        /// </summary>
        public string Error()
        {
            // Unlike the TextValue fields, this one reads Value and casts it to a plain string.
            return (string)(this.Fields()["Error"].Value);
        }

        public RoleRef ApproveRole()
        {
            return (RoleRef)(this.Fields()["ApproveRole"].Value);
        }

        public void ApproveRole(RoleRef value)
        {
            this.Fields()["ApproveRole"].SetValue(value);
        }
    }
}
