/*
 * Typed record for equipment repair measures, extending the equipment measure entity with five
 * date fields. Each date getter looks up its field by key in the base field map and casts the
 * field object itself to DateValue. The static EntityKey members carry the same key strings for
 * callers that address fields by key. CreateInstance and CloneEmpty let the base produce new
 * instances of this class.
 */
namespace App.Measures.EquipmentRepair {
    [System.Serializable]
    public class MeasureEquipmentRepairEntity : global::Measures.Equipment.MeasureEquipmentEntity {
        /// <summary>
        /// The default constructor binds this entity to the GALMEMEX.MEASURE_EQUIPMENT_REPAIR data
        /// name. Subclasses pass their own name through the protected overload.
        /// </summary>
        public MeasureEquipmentRepairEntity() : base("GALMEMEX.MEASURE_EQUIPMENT_REPAIR") {
        }

        protected MeasureEquipmentRepairEntity(string DataName) : base(DataName) {
        }

        /// <summary>
        /// Binds an instance to an object definition, partition and primary key value;
        /// CreateInstance is what calls it here.
        /// </summary>
        protected MeasureEquipmentRepairEntity(ObjectDefinition od, Partition apartment, object pkValue) : base(od, apartment, pkValue) {
        }

        /// <summary>
        /// Deserialization constructor; the base restores all state from the serialization info.
        /// </summary>
        protected MeasureEquipmentRepairEntity(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) {
        }

        protected override EntityNamespace.EntityLookup CreateInstance(ObjectDefinition od, Partition apartment, object pkValue) {
            return new MeasureEquipmentRepairEntity(od, apartment, pkValue);
        }


        /// <summary>
        /// The empty copy reuses the current data name, so an instance built through the protected
        /// name overload keeps that name.
        /// </summary>
        protected override EntityNamespace.EntityLookup CloneEmpty() {
            return new MeasureEquipmentRepairEntity(base.GetDataName());
        }

        /// <summary>
        /// The field object itself is returned, not an inner value; a field of another type under
        /// this key throws InvalidCastException.
        /// </summary>
        public DateValue ServiceEntryDate() {
            return (DateValue)base.Fields()["ServiceEntryDate"];
        }

        public DateValue ProduceDate() {
            return (DateValue)base.Fields()["ProduceDate"];
        }

        public DateValue AccountEntryDate() {
            return (DateValue)base.Fields()["AccountEntryDate"];
        }

        public DateValue BreakageDate() {
            return (DateValue)base.Fields()["BreakageDate"];
        }

        public DateValue WarrantyDate() {
            return (DateValue)base.Fields()["WarrantyDate"];
        }

        /// <summary>
        /// Each key string here must match the indexer string in its getter above, or code using
        /// the key reaches a different field.
        /// </summary>
        public static readonly EntityKey ServiceEntryDateName = new EntityKey("ServiceEntryDate");

        public static readonly EntityKey ProduceDateName = new EntityKey("ProduceDate");

        public static readonly EntityKey AccountEntryDateName = new EntityKey("AccountEntryDate");

        public static readonly EntityKey BreakageDateName = new EntityKey("BreakageDate");

        public static readonly EntityKey WarrantyDateName = new EntityKey("WarrantyDate");
    }
}
