/*
 * Describes equipment measure records: the base measure fields plus producer, trade mark and model
 * text values, an equipment type reference and a standards collection. All reads go through the
 * inherited Fields() table keyed by attribute name. Text and collection fields return the
 * attribute object. The equipment type returns the entity held in its Value and is changed only
 * through SetEquipmentType. CreateInstance and CloneEmpty keep new and blank copies typed as this
 * class.
 */
using EntityNamespace;
using EquipmentTypeModel;
using System;
using System.Runtime.Serialization;

namespace Measures.Equipment
{
    /// <summary>
    /// Equipment measure stored under "GALMEMEX.MEASURE_EQUIPMENT". It adds producer, trade mark,
    /// model, equipment type and a standards collection. It is also the parent of the purchase
    /// variant, which passes its own data name through the protected constructor.
    /// </summary>
    [Serializable()]
    public class MeasureEquipmentEntity : MeasureEntity
    {
        public MeasureEquipmentEntity() : base("GALMEMEX.MEASURE_EQUIPMENT") { }

        /// <summary>
        /// Besides subclasses, CloneEmpty calls this to reuse the current data name instead of the
        /// default one.
        /// </summary>
        protected MeasureEquipmentEntity(string DataName) : base(DataName)
        {

        }

        protected MeasureEquipmentEntity(ObjectDefinition od, Partition apartment, object pkValue)
            : base(od, apartment, pkValue)
        {

        }

        protected MeasureEquipmentEntity(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {

        }

        /// <summary>
        /// These are public names for the attributes. The properties below look fields up by
        /// matching literal strings, so a rename must change both.
        /// </summary>
        static public readonly EntityKey ProducerName = new EntityKey("Producer");
        static public readonly EntityKey TradeMarkName = new EntityKey("TradeMark");
        static public readonly EntityKey ModelName = new EntityKey("Model");
        static public readonly EntityKey EquipmentTypeName = new EntityKey("EquipmentType");
        static public readonly EntityKey MeasureEquipmentStandardsName = new EntityKey("MeasureEquipmentStandards");

        protected override EntityLookup CreateInstance(ObjectDefinition od, Partition apartment, object pkValue)
        {
            return new MeasureEquipmentEntity(od, apartment, pkValue);
        }

        protected override EntityLookup CloneEmpty()
        {
            return new MeasureEquipmentEntity(base.GetDataName());
        }

        public TextValue Producer
        {
            get { return (TextValue)Fields()["Producer"]; }
        }

        public TextValue TradeMark
        {
            get { return (TextValue)Fields()["TradeMark"]; }
        }

        public TextValue Model
        {
            get { return (TextValue)Fields()["Model"]; }
        }

        /// <summary>
        /// Unlike the text properties, this unwraps the reference attribute's Value before the
        /// cast.
        /// </summary>
        public EquipmentTypeEntity EquipmentType
        {
            get { return (EquipmentTypeEntity)Fields()["EquipmentType"].Value; }
        }

        public void SetEquipmentType(EquipmentTypeEntity value)
        {
            Fields()["EquipmentType"].Value = value;
        }

        public EntityCollection MeasureEquipmentStandards
        {
            get { return (EntityCollection)Fields()["MeasureEquipmentStandards"]; }
        }
    }
}
