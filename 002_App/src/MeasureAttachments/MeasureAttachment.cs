using System;

namespace MeasureAttachments
{
    /// <summary>
    /// Marked serializable so instances can be serialized; the protected SerializationInfo
    /// constructor is what rebuilds an instance during deserialization.
    /// </summary>
    [Serializable]
    public class MeasureAttachment : EntityLookup
    {
        public static readonly EntityKey MeasureKey = new EntityKey("Measure");

        /// <summary>
        /// The public constructor always binds to the GALMEMEX.MEASURE_ATTACHMENT table.
        /// </summary>
        public MeasureAttachment() : base("GALMEMEX.MEASURE_ATTACHMENT")
        {
        }

        protected MeasureAttachment(string DataName) : base(DataName)
        {
        }

        protected MeasureAttachment(ObjectDefinition od, Partition apartment, object pkValue) : base(od, apartment, pkValue)
        {
        }

        protected MeasureAttachment(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// Factory override so the base class creates records of this type rather than a plain
        /// EntityLookup.
        /// </summary>
        protected override EntityNamespace.EntityLookup CreateInstance(ObjectDefinition od, Partition apartment, object pkValue) => new MeasureAttachment(od, apartment, pkValue);

        protected override EntityNamespace.EntityLookup CloneEmpty() => new MeasureAttachment(GetDataName());

        public MeasureEntity Measure
        {
            // Cast throws if the stored "Measure" value is not a MeasureEntity.
            get { return (MeasureEntity)Fields()["Measure"].Value; }
            set { Fields()["Measure"].SetValue(value); }
        }
    }
}
