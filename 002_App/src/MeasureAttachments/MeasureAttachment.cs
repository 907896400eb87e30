using System;

namespace MeasureAttachments
{
    /// <summary>
    /// Marked serializable so instances can be serialized; the protected SerializationInfo
    /// constructor is what rebuilds an instance during deserialization.
    /// </summary>
    [Serializable]
    public class MeasureAttachment : DataObject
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
        /// DataObject.
        /// </summary>
        protected override EntityNamespace.EntityLookup CreateRecord(ObjectDefinition a, Partition b, object c) => new MeasureAttachment(a, b, c);

        protected override EntityNamespace.EntityLookup CreateClone() => new MeasureAttachment(f7a22e9d0e9e548f7b8a3316dfe7a0589());

        public MeasureEntity Measure
        {
            // Cast throws if the stored "Measure" value is not a MeasureEntity.
            get { return (MeasureEntity)fe9f20cfbaeda4c7689f9d7ebf5bba8ca()["Measure"].Value; }
            set { fe9f20cfbaeda4c7689f9d7ebf5bba8ca()["Measure"].f00c4788df9bf41249f83df844bddeb76(value); }
        }
    }
}
