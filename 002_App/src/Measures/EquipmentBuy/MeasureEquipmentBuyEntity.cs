/*
 * Describes equipment purchase measures, which inherit the base and equipment fields through the
 * parent chain and add four more. Rooms readiness and characteristics are text attributes returned
 * as the attribute objects. Medical speciality and medical position are references, read from and
 * written to the attribute's Value through paired getters and Set methods. The overrides keep
 * created and cloned instances of this type rather than the equipment parent.
 */
using EntityNamespace;
using Measures.Equipment;
using System;
using System.Runtime.Serialization;

namespace Measures.EquipmentBuy
{
    /// <summary>
    /// Equipment purchase measure stored under "GALMEMEX.MEASURE_EQUIPMENT_BUY". It inherits the
    /// base and equipment fields and adds rooms readiness, characteristics, medical speciality and
    /// medical position.
    /// </summary>
    [Serializable()]
    public class MeasureEquipmentBuyEntity : MeasureEquipmentEntity
    {
        public MeasureEquipmentBuyEntity() : base("GALMEMEX.MEASURE_EQUIPMENT_BUY") { }

        protected MeasureEquipmentBuyEntity(string DataName) : base(DataName)
        {

        }

        protected MeasureEquipmentBuyEntity(ObjectDefinition od, Partition apartment, object pkValue)
            : base(od, apartment, pkValue)
        {

        }

        /// <summary>
        /// Constructors are not inherited, so each serializable subclass declares its own and
        /// passes the stored state up the chain.
        /// </summary>
        protected MeasureEquipmentBuyEntity(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {

        }

        static public readonly EntityKey RoomsReadyName = new EntityKey("RoomsReady");
        static public readonly EntityKey CharacteristicsName = new EntityKey("Characteristics");
        static public readonly EntityKey MedicalSpecialityName = new EntityKey("MedicalSpeciality");
        static public readonly EntityKey MedicalPositionName = new EntityKey("MedicalPosition");

        protected override EntityLookup CreateInstance(ObjectDefinition od, Partition apartment, object pkValue)
        {
            return new MeasureEquipmentBuyEntity(od, apartment, pkValue);
        }

        protected override EntityLookup CloneEmpty()
        {
            // Takes the data name from this instance, so a blank copy keeps
            // "GALMEMEX.MEASURE_EQUIPMENT_BUY" or whatever name a further subclass passed in.
            return new MeasureEquipmentBuyEntity(base.GetDataName());
        }

        public TextValue RoomsReady
        {
            get { return (TextValue)Fields()["RoomsReady"]; }
        }

        public TextValue Characteristics
        {
            get { return (TextValue)Fields()["Characteristics"]; }
        }

        public MedicalSpecialityEntity MedicalSpeciality
        {
            get { return (MedicalSpecialityEntity)Fields()["MedicalSpeciality"].Value; }
        }

        public void SetMedicalSpeciality(MedicalSpecialityEntity value)
        {
            // Writes into the existing attribute's Value rather than replacing the attribute in
            // the field table.
            Fields()["MedicalSpeciality"].Value = value;
        }

        public MedicalPositionEntity MedicalPosition
        {
            get { return (MedicalPositionEntity)Fields()["MedicalPosition"].Value; }
        }

        public void SetMedicalPosition(MedicalPositionEntity value)
        {
            Fields()["MedicalPosition"].Value = value;
        }
    }
}
