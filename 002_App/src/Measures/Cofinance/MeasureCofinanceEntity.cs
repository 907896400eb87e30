/*
 * Defines the co-financing measure entity, which keeps all base measure fields and adds one
 * PersonalType attribute. Its constructors forward to the base, and its two overrides make created
 * and cloned instances stay of this type.
 */
using EntityNamespace;
using System;
using System.Runtime.Serialization;

namespace Measures.Cofinance
{
    /// <summary>
    /// Co-financing measure stored under "GALMEMEX.MEASURE_COFINANCE"; it adds PersonalType to the
    /// base measure fields.
    /// </summary>
    [Serializable()]
    public class MeasureCofinanceEntity : MeasureEntity
    {
        public MeasureCofinanceEntity() : base("GALMEMEX.MEASURE_COFINANCE") { }

        /// <summary>
        /// CloneEmpty calls this to build a blank copy under the same data name.
        /// </summary>
        protected MeasureCofinanceEntity(string DataName) : base(DataName)
        {

        }

        protected MeasureCofinanceEntity(ObjectDefinition od, Partition apartment, object pkValue)
            : base(od, apartment, pkValue)
        {

        }

        protected MeasureCofinanceEntity(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {

        }

        static public readonly EntityKey PersonalTypeName = new EntityKey("PersonalType");

        protected override EntityLookup CreateInstance(ObjectDefinition od, Partition apartment, object pkValue)
        {
            return new MeasureCofinanceEntity(od, apartment, pkValue);
        }

        protected override EntityLookup CloneEmpty()
        {
            return new MeasureCofinanceEntity(base.GetDataName());
        }

        /// <summary>
        /// The attribute object itself is cast, not its Value, and the lookup string must stay
        /// equal to PersonalTypeName.
        /// </summary>
        public CreateOutcome PersonalType
        {
            get { return (CreateOutcome)Fields()["PersonalType"]; }
        }
    }
}
