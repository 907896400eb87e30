/*
 * Link record that ties one measure equipment entity to one equipment standard and carries its own
 * id field. Both reference fields are read through the field's Value and written through SetValue,
 * while the id getter returns the field object itself. Static EntityKey members name the three
 * fields with the same strings the accessors use. The CreateInstance and CloneEmpty overrides let
 * the base build new instances of this class.
 */
namespace App.Measures.EquipmentStandard {
    [System.Serializable]
    public class MeasureEquipmentStandardEntity : Entities.EntityBase {
        public MeasureEquipmentStandardEntity() : base("GALMEMEX.MEASURE_EQUIPMENT_STANDARD") {
        }

        protected MeasureEquipmentStandardEntity(string DataName) : base(DataName) {
        }

        protected MeasureEquipmentStandardEntity(ObjectDefinition od, Partition apartment, object pkValue) : base(od, apartment, pkValue) {
        }

        protected MeasureEquipmentStandardEntity(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) {
        }

        /// <summary>
        /// Returns this concrete type, so instances the base creates from a definition, partition
        /// and key are link records.
        /// </summary>
        protected override EntityNamespace.EntityLookup CreateInstance(ObjectDefinition od, Partition apartment, object pkValue) {
            return new MeasureEquipmentStandardEntity(od, apartment, pkValue);
        }

        protected override EntityNamespace.EntityLookup CloneEmpty() {
            return new MeasureEquipmentStandardEntity(base.GetDataName());
        }

        public EntityId MeasureEquipmentStandardId() {
            // The key spells "ID" in capitals; the getter and MeasureEquipmentStandardIdName must
            // keep the same spelling.
            return (EntityId)base.Fields()["MeasureEquipmentStandardID"];
        }

        public global::Measures.Equipment.MeasureEquipmentEntity MeasureEquipment() {
            // The cast applies to Value; a null Value passes through as null.
            return (global::Measures.Equipment.MeasureEquipmentEntity)base.Fields()["MeasureEquipment"].Value;
        }

        public void SetMeasureEquipment(global::Measures.Equipment.MeasureEquipmentEntity value) {
            // Writes go through SetValue on the existing field rather than replacing the field
            // object in the map.
            base.Fields()["MeasureEquipment"].SetValue(value);
        }

        public EquipmentStandardModel.EquipmentStandardEntity EquipmentStandard() {
            return (EquipmentStandardModel.EquipmentStandardEntity)base.Fields()["EquipmentStandard"].Value;
        }

        public void SetEquipmentStandard(EquipmentStandardModel.EquipmentStandardEntity value) {
            base.Fields()["EquipmentStandard"].SetValue(value);
        }

        public static readonly EntityKey MeasureEquipmentStandardIdName = new EntityKey("MeasureEquipmentStandardID");

        public static readonly EntityKey MeasureEquipmentName = new EntityKey("MeasureEquipment");

        public static readonly EntityKey EquipmentStandardName = new EntityKey("EquipmentStandard");
    }
}
