/*
 * Gives typed access to one stored GALMEMEX.STAGE_REPORT object: each member looks up a field by
 * name in Fields() and casts it, and the static keys name the same fields for callers.
 */
using System;
using App.ProcessStageGroups;
using Entities;

namespace App.StageReports
{
    /// <summary>
    /// Report of a stage group, stored under GALMEMEX.STAGE_REPORT; its sign time is stamped when it
    /// is saved.
    /// </summary>
    [Serializable]
    public class StageReportEntity : EntityBase
    {
        public StageReportEntity() : base("GALMEMEX.STAGE_REPORT")
        {
        }

        protected StageReportEntity(string DataName) : base(DataName)
        {
        }

        protected StageReportEntity(ObjectDefinition od, Partition apartment, object pkValue) : base(od, apartment, pkValue)
        {
        }

        /// <summary>
        /// Objects that the base class builds from a definition and key come back as
        /// StageReportEntity, so the typed members work on them.
        /// </summary>
        protected override EntityNamespace.EntityLookup CreateInstance(ObjectDefinition od, Partition apartment, object pkValue)
        {
            return new StageReportEntity(od, apartment, pkValue);
        }

        protected override EntityNamespace.EntityLookup CloneEmpty()
        {
            // GetDataName keeps the data name of the object being cloned, including one given
            // through the protected constructor.
            return new StageReportEntity(base.GetDataName());
        }

        public EntityId StageReportId
        {
            get { return (EntityId)Fields()["StageReportID"]; }
        }

        public DateValue SignReportedTime()
        {
            return (DateValue)Fields()["SignReportedTime"];
        }

        public ProcessStageGroupEntity ProcessStageGroup
        {
            // This casts the field's Value. A value of another type throws InvalidCastException,
            // while an empty field gives null.
            get { return (ProcessStageGroupEntity)Fields()["ProcessStageGroup"].Value; }
            set { Fields()["ProcessStageGroup"].SetValue(value); }
        }

        /// <summary>
        /// These names must stay identical to the literals used in the accessors above, such as
        /// StageReportID.
        /// </summary>
        public static readonly EntityKey StageReportIdField = new EntityKey("StageReportID");
        public static readonly EntityKey SignReportedTimeField = new EntityKey("SignReportedTime");
        public static readonly EntityKey ProcessStageGroupField = new EntityKey("ProcessStageGroup");
    }
}
