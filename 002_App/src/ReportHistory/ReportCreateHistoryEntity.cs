/*
 * Maps one report-generation history record to typed accessors over the base entity's field set.
 * Each accessor indexes Fields() by a field-name string and casts the entry. Scalar fields such as
 * IDs, dates and texts come back as the cast entry itself. The linked user is read from the
 * entry's Value and written with SetValue. The overridden factory methods let the base class build
 * and clone instances of this concrete type.
 */
namespace ReportHistory
{
    [global::System.Serializable]
    public class ReportCreateHistoryEntity : Entities.EntityBase
    {
        /// <summary>
        /// The accessors below index Fields() by string literals, not by these constants, so
        /// renaming a field means changing both copies of its name.
        /// </summary>
        public static readonly EntityKey ReportCreateHistoryIdProperty = new EntityKey("ReportCreateHistoryID");
        public static readonly EntityKey ReportIdProperty = new EntityKey("ReportID");
        public static readonly EntityKey CreateStartProperty = new EntityKey("CreateStart");
        public static readonly EntityKey CreateEndProperty = new EntityKey("CreateEnd");
        public static readonly EntityKey ErrorTextProperty = new EntityKey("ErrorText");
        public static readonly EntityKey ReportNameProperty = new EntityKey("ReportName");
        public static readonly EntityKey ReportMenuIdProperty = new EntityKey("ReportMenuID");
        public static readonly EntityKey FileExtensionProperty = new EntityKey("FileExtension");
        public static readonly EntityKey CreateResultProperty = new EntityKey("CreateResult");
        public static readonly EntityKey UsersProperty = new EntityKey("Users");
        public static readonly EntityKey ReportCreateFilesProperty = new EntityKey("ReportCreateFiles");

        /// <summary>
        /// Binds new instances to a fixed data name; a subclass can pass another through the
        /// protected string constructor.
        /// </summary>
        public ReportCreateHistoryEntity() : base("GALMEMEX.REPORT_CREATE_HISTORY")
        {
        }

        protected ReportCreateHistoryEntity(string DataName) : base(DataName)
        {
        }

        protected ReportCreateHistoryEntity(ObjectDefinition od, Partition apartment, object pkValue) : base(od, apartment, pkValue)
        {
        }

        /// <summary>
        /// Deserialization constructor that lets the base's info/context path rebuild instances of
        /// this type.
        /// </summary>
        protected ReportCreateHistoryEntity(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }

        protected override EntityNamespace.EntityLookup CreateInstance(ObjectDefinition od, Partition apartment, object pkValue)
        {
            // Returning this type keeps records the base creates for a definition, partition and
            // key typed as ReportCreateHistoryEntity.
            return new ReportCreateHistoryEntity(od, apartment, pkValue);
        }

        protected override EntityNamespace.EntityLookup CloneEmpty()
        {
            // GetDataName makes an empty clone keep the source's data name, not necessarily the
            // default one.
            return new ReportCreateHistoryEntity(base.GetDataName());
        }


        /// <summary>
        /// Первичный ключ.
        /// </summary>
        public EntityId ReportCreateHistoryId()
        {
            return (EntityId)(this.Fields()["ReportCreateHistoryID"]);
        }

        /// <summary>
        /// Код отчета.
        /// </summary>
        public EntityId ReportId()
        {
            return (EntityId)(this.Fields()["ReportID"]);
        }

        /// <summary>
        /// Время начала генерации отчета.
        /// </summary>
        public DateValue CreateStart()
        {
            return (DateValue)(this.Fields()["CreateStart"]);
        }

        /// <summary>
        /// Время окончания генерации отчета.
        /// </summary>
        public DateValue CreateEnd()
        {
            return (DateValue)(this.Fields()["CreateEnd"]);
        }

        /// <summary>
        /// Текст ошибки при генерации.
        /// </summary>
        public TextValue ErrorText()
        {
            return (TextValue)(this.Fields()["ErrorText"]);
        }

        /// <summary>
        /// Имя отчета.
        /// </summary>
        public TextValue ReportName()
        {
            return (TextValue)(this.Fields()["ReportName"]);
        }

        /// <summary>
        /// Ссылка на выбранный пункт в меню.
        /// </summary>
        public EntityId ReportMenuId()
        {
            return (EntityId)(this.Fields()["ReportMenuID"]);
        }

        /// <summary>
        /// Расширение выбранного формата генерации.
        /// </summary>
        public TextValue FileExtension()
        {
            return (TextValue)(this.Fields()["FileExtension"]);
        }
        
        public CreateOutcome CreateResult()
        {
            return (CreateOutcome)(this.Fields()["CreateResult"]);
        }
        
        public UserLink Users()
        {
            // Unlike the scalar accessors, this casts the entry's Value and returns the linked
            // user object; a non-null value of another type throws InvalidCastException.
            return (UserLink)(this.Fields()["Users"].Value);
        }

        public void Users(UserLink value)
        {
            // Assigns through SetValue on the existing entry rather than replacing the entry in
            // Fields().
            this.Fields()["Users"].SetValue(value);
        }

        /// <summary>
        /// Идентификатор запуска отчета.
        /// </summary>
        public EntityId RunId()
        {
            return (EntityId)(this.Fields()["RunID"]);
        }

        public EntityCollection ReportCreateFiles()
        {
            return (EntityCollection)(this.Fields()["ReportCreateFiles"]);
        }
    }
}
