namespace App.Staff.Positions
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// An entity class for the 'GALMEMEX.MEDICAL_STAFF_POSITION' data object.
    /// 
    /// </summary>
    [Serializable]
    public class MedicalStaffPositionEntity : Entities.EntityBase
    {
        /// <summary>
        ///  Constructor that uses 'GALMEMEX.MEDICAL_STAFF_POSITION' as its data object.
        /// 
        /// </summary>
        public MedicalStaffPositionEntity()
            : base("GALMEMEX.MEDICAL_STAFF_POSITION")
        {
        }

        /// <summary>
        ///  Constructor that uses a custom data object.
        /// 
        /// </summary>
        /// <param name="DataName">
        ///  The name of the data object used instead of 'GALMEMEX.MEDICAL_STAFF_POSITION'.
        /// </param>
        protected MedicalStaffPositionEntity(string DataName)
            : base(DataName)
        {
        }

        /// <summary>
        ///  Constructor for the instance with the given primary key.
        /// 
        /// </summary>
        protected MedicalStaffPositionEntity(ObjectDefinition od, Partition apartment, object pkValue)
            : base(od, apartment, pkValue)
        {
        }

        /// <summary>
        ///  Constructor for de-serialising an instance.
        /// 
        /// </summary>
        protected MedicalStaffPositionEntity(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Returns this concrete type, so rows fetched by primary key come back as position records
        /// rather than a base entity.
        /// </summary>
        protected override EntityNamespace.EntityLookup CreateInstance(ObjectDefinition od, Partition apartment, object pkValue)
        {
            return new MedicalStaffPositionEntity(od, apartment, pkValue);
        }

        /// <summary>
        /// Reuses this instance's data name, so an empty copy stays on the same data object.
        /// </summary>
        protected override EntityNamespace.EntityLookup CloneEmpty()
        {
            return new MedicalStaffPositionEntity(base.GetDataName());
        }

        /// <summary>
        /// The id wrapper is returned as held, with no setter here.
        /// </summary>
        public EntityId MedicalStaffPositionId
        {
            get
            {
                return (EntityId)(base.Fields()["MedicalStaffPositionID"]);
            }
        }

        /// <summary>
        /// Links the position to its staff record through the "MedicalStaff" key, the same key the
        /// speciality record uses.
        /// </summary>
        public App.Staff.MedicalStaffEntity MedicalStaff
        {
            get
            {
                // A null reference casts to null, but a value of another entity type throws
                // InvalidCastException.
                return (App.Staff.MedicalStaffEntity)(base.Fields()["MedicalStaff"].Value);
            }
            set
            {
                base.Fields()["MedicalStaff"].Value = (value);
            }
        }

        public MedicalPositionEntity MedicalPosition
        {
            get
            {
                return (MedicalPositionEntity)(base.Fields()["MedicalPosition"].Value);
            }
            set
            {
                base.Fields()["MedicalPosition"].Value = (value);
            }
        }

        /// <summary>
        /// These key strings must match the ones used in the accessors above. A mismatch makes
        /// key-based access miss the field.
        /// </summary>
        public static readonly EntityKey PositionIdColumn = new EntityKey("MedicalStaffPositionID");

        public static readonly EntityKey MedicalStaffColumn = new EntityKey("MedicalStaff");

        public static readonly EntityKey MedicalPositionColumn = new EntityKey("MedicalPosition");
    }
}
