namespace App.Staff.Specialities
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// An entity class for the 'GALMEMEX.MEDICAL_STAFF_SPECIALITY' data object.
    /// 
    /// </summary>
    [Serializable]
    public class MedicalStaffSpecialityEntity : Entities.EntityBase
    {
        /// <summary>
        ///  Constructor that uses 'GALMEMEX.MEDICAL_STAFF_SPECIALITY' as its data object.
        /// 
        /// </summary>
        public MedicalStaffSpecialityEntity()
            : base("GALMEMEX.MEDICAL_STAFF_SPECIALITY")
        {
        }

        /// <summary>
        ///  Constructor that uses a custom data object.
        /// 
        /// </summary>
        /// <param name="DataName">
        ///  The name of the data object used instead of 'GALMEMEX.MEDICAL_STAFF_SPECIALITY'.
        /// </param>
        protected MedicalStaffSpecialityEntity(string DataName)
            : base(DataName)
        {
        }

        /// <summary>
        ///  Constructor for the instance with the given primary key.
        /// 
        /// </summary>
        protected MedicalStaffSpecialityEntity(ObjectDefinition od, Partition apartment, object pkValue)
            : base(od, apartment, pkValue)
        {
        }

        /// <summary>
        ///  Constructor for de-serialising an instance.
        /// 
        /// </summary>
        protected MedicalStaffSpecialityEntity(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Builds this concrete type, so a speciality row loaded by primary key can be cast back to
        /// MedicalStaffSpecialityEntity.
        /// </summary>
        protected override EntityNamespace.EntityLookup CreateInstance(ObjectDefinition od, Partition apartment, object pkValue)
        {
            return new MedicalStaffSpecialityEntity(od, apartment, pkValue);
        }

        /// <summary>
        /// Carries over this instance's data name, so a copy made from a custom data object does
        /// not fall back to the default one.
        /// </summary>
        protected override EntityNamespace.EntityLookup CloneEmpty()
        {
            return new MedicalStaffSpecialityEntity(base.GetDataName());
        }

        /// <summary>
        /// The key is "MedicalStaffSpecialityID" although the property is named SpecialityId. The
        /// id is read-only here.
        /// </summary>
        public EntityId SpecialityId
        {
            get
            {
                return (EntityId)(base.Fields()["MedicalStaffSpecialityID"]);
            }
        }

        /// <summary>
        /// Back-reference to the owning staff record, stored under the "MedicalStaff" key.
        /// </summary>
        public App.Staff.MedicalStaffEntity MedicalStaff
        {
            get
            {
                // A null value casts to null, and an entity of another type throws
                // InvalidCastException.
                return (App.Staff.MedicalStaffEntity)(base.Fields()["MedicalStaff"].Value);
            }
            set
            {
                base.Fields()["MedicalStaff"].Value = (value);
            }
        }

        public MedicalSpecialityEntity MedicalSpeciality
        {
            get
            {
                return (MedicalSpecialityEntity)(base.Fields()["MedicalSpeciality"].Value);
            }
            set
            {
                base.Fields()["MedicalSpeciality"].Value = (value);
            }
        }

        /// <summary>
        /// Keep these strings identical to the accessor keys, or lookups by column key will not
        /// reach the same fields.
        /// </summary>
        public static readonly EntityKey SpecialityIdColumn = new EntityKey("MedicalStaffSpecialityID");

        public static readonly EntityKey MedicalStaffColumn = new EntityKey("MedicalStaff");

        public static readonly EntityKey MedicalSpecialityColumn = new EntityKey("MedicalSpeciality");
    }
}
