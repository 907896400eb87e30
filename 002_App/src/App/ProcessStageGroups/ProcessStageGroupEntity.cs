/*
 * Maps one stage group record onto named fields held by the base entity, each read through
 * Fields() by string key. Scalar members return the field object itself, so callers read or change
 * the value through that object. The stage, document and user links instead unwrap the stored
 * value and write it back through SetValue. The protected constructors and the two factory
 * overrides produce loaded, empty or deserialized instances of this exact type, and SetDefaults
 * makes a new group start as not closed.
 */
using System;
using App.Documents;
using Entities;
using Stages;

namespace App.ProcessStageGroups
{
    /// <summary>
    /// Stage group record stored under the data name GALMEMEX.PROCESS_STAGE_GROUP. Every property
    /// below is looked up by string key, so the keys here and in the Ключи region must match that
    /// definition exactly.
    /// </summary>
    [Serializable]
    public class ProcessStageGroupEntity : EntityBase
    {
        /// <summary>
        /// Fixes the data name for groups created directly; subclasses pass their own name through
        /// the protected string overload.
        /// </summary>
        public ProcessStageGroupEntity() : base("GALMEMEX.PROCESS_STAGE_GROUP")
        {
        }

        protected ProcessStageGroupEntity(string DataName) : base(DataName)
        {
        }

        /// <summary>
        /// Builds a record for a given definition, partition and primary key value; all the setup
        /// is done by the base.
        /// </summary>
        protected ProcessStageGroupEntity(ObjectDefinition od, Partition apartment, object pkValue) : base(od, apartment, pkValue)
        {
        }

        // конструктор для восстановления данных через сериализацию/десериализацию
        protected ProcessStageGroupEntity(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// Returning this type rather than a base entity means records made through this override
        /// carry the typed properties below.
        /// </summary>
        protected override EntityNamespace.EntityLookup CreateInstance(ObjectDefinition od, Partition apartment, object pkValue)
        {
            return new ProcessStageGroupEntity(od, apartment, pkValue);
        }

        /// <summary>
        /// Only the data name of the current object reaches the new instance; no partition, key or
        /// field values are passed on.
        /// </summary>
        protected override EntityNamespace.EntityLookup CloneEmpty()
        {
            return new ProcessStageGroupEntity(base.GetDataName());
        }

        protected override void SetDefaults()
        {
            // Base defaults run first, so the IsClosed assignment after them sets the starting
            // value even if the base gave one.
            base.SetDefaults();
            IsClosed.Value = false;
        }

		#region Поля класса

        /// <summary>
        /// The key text ends in upper-case ID, unlike the property name, and the lookup goes by
        /// that text.
        /// </summary>
        public EntityId ProcessStageGroupId
        {
            get { return (EntityId)Fields()["ProcessStageGroupID"]; }
        }

        public DateValue CreatedDateTime
        {
            get { return (DateValue)Fields()["CreatedDateTime"]; }
        }

        public TextValue Comment
        {
            get { return (TextValue)Fields()["Comment"]; }
        }

        public FlagValue IsClosed
        {
            get { return (FlagValue)Fields()["IsClosed"]; }
        }

        public DateValue DateBegin
        {
            get { return (DateValue)Fields()["DateBegin"]; }
        }

        public DateValue DateEnd
        {
            get { return (DateValue)Fields()["DateEnd"]; }
        }

        public CreateOutcome Result
        {
            get { return (CreateOutcome)Fields()["Result"]; }
        }

        /// <summary>
        /// Linked records work differently from scalar fields: the getter casts the field's Value,
        /// and the setter stores through SetValue on the existing field.
        /// </summary>
        public StageEntity Stage
        {
            get { return (StageEntity)Fields()["Stage"].Value; }
            set { Fields()["Stage"].SetValue(value); }
        }

        public UserLink CreatedUser
        {
            get { return (UserLink)Fields()["CreatedUser"].Value; }
            set { Fields()["CreatedUser"].SetValue(value); }
        }

        public DocumentEntity Document
        {
            get { return (DocumentEntity)Fields()["Document"].Value; }
            set { Fields()["Document"].SetValue(value); }
        }

        public UserLink ClosedUser
        {
            get { return (UserLink)Fields()["ClosedUser"].Value; }
            set { Fields()["ClosedUser"].SetValue(value); }
        }

        public EntityCollection ProcessStages
        {
            get { return (EntityCollection)Fields()["ProcessStages"]; }
        }

        public EntityCollection ProcessStageMeasures
        {
            get { return (EntityCollection)Fields()["ProcessStageMeasures"]; }
        }

		#endregion

        #region Ключи

        /// <summary>
        /// Each key holds the same string that its property passes to Fields(), so code that
        /// addresses a field by key reaches the same entry.
        /// </summary>
        public static readonly EntityKey ProcessStageGroupIdField = new EntityKey("ProcessStageGroupID");
        public static readonly EntityKey CreatedDateTimeField = new EntityKey("CreatedDateTime");
        public static readonly EntityKey CommentField = new EntityKey("Comment");
        public static readonly EntityKey IsClosedField = new EntityKey("IsClosed");
        public static readonly EntityKey DateBeginField = new EntityKey("DateBegin");
        public static readonly EntityKey DateEndField = new EntityKey("DateEnd");
        public static readonly EntityKey ResultField = new EntityKey("Result");
        public static readonly EntityKey StageField = new EntityKey("Stage");
        public static readonly EntityKey CreatedUserField = new EntityKey("CreatedUser");
        public static readonly EntityKey DocumentField = new EntityKey("Document");
        public static readonly EntityKey ClosedUserField = new EntityKey("ClosedUser");
        public static readonly EntityKey ProcessStagesField = new EntityKey("ProcessStages");
        public static readonly EntityKey ProcessStageMeasuresField = new EntityKey("ProcessStageMeasures");

        #endregion

    }
}
