/*
 * Holds the common fields of every measure record: identifier, registration date, quantity, cost,
 * finished flag, note, a reference to an Mo entity, and the stage and attachment collections. Each
 * property casts the entry stored in the inherited Fields() table under a literal key. Of these,
 * the Mo reference is the only one read through the attribute's Value. SetDefaults fills the
 * registration date, quantity and finished flag for a new record after the base defaults have run.
 */
using Entities;
using EntityNamespace;
using ServerTime;
using System;
using System.Runtime.Serialization;

namespace Measures
{
    /// <summary>
    /// Base measure record stored under "GALMEMEX.MEASURE". Each variant passes its own data name
    /// and must override Create and CloneEmpty, or lookups would build plain MeasureEntity objects.
    /// </summary>
    [Serializable()]
    public class MeasureEntity : EntityBase
    {
        public MeasureEntity() : base("GALMEMEX.MEASURE") { }

        /// <summary>
        /// Lets subclasses supply their own data name instead of "GALMEMEX.MEASURE".
        /// </summary>
        protected MeasureEntity(string DataName) : base(DataName)
        {

        }

        /// <summary>
        /// Forwards the definition, partition and primary key value to the base; CreateInstance
        /// uses this to build a measure for a given key.
        /// </summary>
        protected MeasureEntity(ObjectDefinition od, Partition apartment, object pkValue)
            : base(od, apartment, pkValue)
        {

        }

        protected MeasureEntity(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {

        }

        /// <summary>
        /// These are public attribute names. The property getters use literal strings that must
        /// stay equal to them, for example "MeasureID" for MeasureId.
        /// </summary>
        static public readonly EntityKey MeasureIdName = new EntityKey("MeasureID");
        static public readonly EntityKey RegistrationDateName = new EntityKey("RegistrationDate");
        static public readonly EntityKey QuantityName = new EntityKey("Quantity");
        static public readonly EntityKey CostName = new EntityKey("Cost");
        static public readonly EntityKey IsFinishedName = new EntityKey("IsFinished");
        static public readonly EntityKey NoteName = new EntityKey("Note");

        static public readonly EntityKey MoName = new EntityKey("Mo");

        static public readonly EntityKey BaseUsersName = new EntityKey("BaseUsers");
        static public readonly EntityKey CurrentProcessStageName = new EntityKey("CurrentProcessStage");
        static public readonly EntityKey StartStageTemplateName = new EntityKey("StartStageTemplate");
        static public readonly EntityKey ProcessStageMeasureName = new EntityKey("ProcessStageMeasure");
        static public readonly EntityKey ProcessStageMeasuresName = new EntityKey("ProcessStageMeasures");
        static public readonly EntityKey MeasureAttachmentsName = new EntityKey("MeasureAttachments");

        protected override EntityLookup CreateInstance(ObjectDefinition od, Partition apartment, object pkValue)
        {
            return new MeasureEntity(od, apartment, pkValue);
        }

        /// <summary>
        /// Passes the current data name rather than the default, so the copy maps to the same
        /// stored object as the original.
        /// </summary>
        protected override EntityLookup CloneEmpty()
        {
            return new MeasureEntity(base.GetDataName());
        }

        public EntityId MeasureId
        {
            get { return (EntityId)Fields()["MeasureID"]; }
        }

        public DateValue RegistrationDate
        {
            get { return (DateValue)Fields()["RegistrationDate"]; }
        }

        public CodeValue Quantity
        {
            get { return (CodeValue)Fields()["Quantity"]; }
        }

        public CostValue Cost
        {
            get { return (CostValue)Fields()["Cost"]; }
        }

        public FlagValue IsFinished
        {
            get { return (FlagValue)Fields()["IsFinished"]; }
        }

        public TextValue Note
        {
            get { return (TextValue)Fields()["Note"]; }
        }

        /// <summary>
        /// Reference attribute: the entity sits in the attribute's Value. The property has no
        /// setter, so SetMo is how it is changed.
        /// </summary>
        public MoEntity Mo
        {
            get { return (MoEntity)Fields()["Mo"].Value; }
        }

        public void SetMo(MoEntity value)
        {
            Fields()["Mo"].Value = value;
        }

        public EntityCollection ProcessStageMeasures
        {
            get { return (EntityCollection)Fields()["ProcessStageMeasures"]; }
        }

        public EntityCollection MeasureAttachments
        {
            get { return (EntityCollection)Fields()["MeasureAttachments"]; }
        }

        protected override void SetDefaults()
        {
            // The base defaults run first, so the three assignments below win if the base sets the
            // same fields.
            base.SetDefaults();

            // Keeps only the date part of the server clock reading, so a server time of 14:35 is
            // stored as midnight of that day.
            RegistrationDate.Value = ServerClock.GetServerTime().Date;
            // A new measure starts with a quantity of 1 and is not finished until set otherwise.
            Quantity.Value = 1;
            IsFinished.Value = false;
        }
    }
}
