namespace App.Staff
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// An entity class for the 'GALMEMEX.MEDICAL_STAFF' data object.
    /// 
    /// </summary>
    [Serializable]
    public class MedicalStaffEntity : App.People.PersonEntity
    {
        /// <summary>
        ///  Constructor that uses 'GALMEMEX.MEDICAL_STAFF' as its data object.
        /// 
        /// </summary>
        public MedicalStaffEntity()
            : base("GALMEMEX.MEDICAL_STAFF")
        {
        }

        /// <summary>
        ///  Constructor that uses a custom data object.
        /// 
        /// </summary>
        /// <param name="DataName">
        ///  The name of the data object used instead of 'GALMEMEX.MEDICAL_STAFF'.
        /// </param>
        protected MedicalStaffEntity(string DataName)
            : base(DataName)
        {
        }

        /// <summary>
        ///  Constructor for the instance with the given primary key.
        /// 
        /// </summary>
        protected MedicalStaffEntity(ObjectDefinition od, Partition apartment, object pkValue)
            : base(od, apartment, pkValue)
        {
        }

        /// <summary>
        ///  Constructor for de-serialising an instance.
        /// 
        /// </summary>
        protected MedicalStaffEntity(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Returns this concrete type, so rows loaded by primary key can be cast to
        /// MedicalStaffEntity. A base instance here would make those casts fail.
        /// </summary>
        protected override EntityNamespace.EntityLookup CreateInstance(ObjectDefinition od, Partition apartment, object pkValue)
        {
            return new MedicalStaffEntity(od, apartment, pkValue);
        }

        /// <summary>
        /// Keeps this instance's data name, so an empty copy of one built on a custom data object
        /// stays on that object rather than the default.
        /// </summary>
        protected override EntityNamespace.EntityLookup CloneEmpty()
        {
            return new MedicalStaffEntity(base.GetDataName());
        }

        /// <summary>
        /// Returns the stored value wrapper, not a plain date. There is no setter, so the end date
        /// below is the same.
        /// </summary>
        public DateValue DateBegin
        {
            get
            {
                return (DateValue)(base.Fields()["DateBegin"]);
            }
        }

        public DateValue DateEnd
        {
            get
            {
                return (DateValue)(base.Fields()["DateEnd"]);
            }
        }

        public MoEntity Mo
        {
            get
            {
                return (MoEntity)(base.Fields()["Mo"].Value);
            }
            set
            {
                base.Fields()["Mo"].Value = (value);
            }
        }

        /// <summary>
        /// The key string is spelled as the data package holds it and must match
        /// SpecialitiesColumn. The property name differs from it.
        /// </summary>
        public EntityCollection MedicalStaffSpecialities
        {
            get
            {
                return (EntityCollection)(base.Fields()["MedicalStaffSpecialitys"]);
            }
        }

        public EntityCollection MedicalStaffPositions
        {
            get
            {
                return (EntityCollection)(base.Fields()["MedicalStaffPositions"]);
            }
        }

        /// <summary>
        /// Runs the base defaults first, so the assignment below comes after them and wins for the
        /// same field.
        /// </summary>
        protected override void SetDefaults()
        {
            base.SetDefaults();

            // With no current id, nothing is fetched and the reference stays as the base defaults
            // leave it.
            if (ServerTime.ServerClock.CurrentMoId.HasValue)
            {
                // Fetches that row from the owning database and links it, so each new record
                // starts out pointing at it.
                this.Mo = ((MoEntity)(base.Context.Find("GALMEMEX.MO", ServerTime.ServerClock.CurrentMoId.Value)));
            }
        }

        /// <summary>
        /// <c>T:&quot;GALMEMEX.MEDICAL_STAFF&quot;</c>
        /// </summary>
        public static readonly EntityKey DateBeginColumn = new EntityKey("DateBegin");

        /// <summary>
        /// <c>T:&quot;GALMEMEX.MEDICAL_STAFF&quot;</c>
        /// </summary>
        public static readonly EntityKey DateEndColumn = new EntityKey("DateEnd");

        /// <summary>
        /// <c>T:&quot;GALMEMEX.MEDICAL_STAFF&quot;</c>
        /// </summary>
        public static readonly EntityKey MoColumn = new EntityKey("Mo");

        /// <summary>
        /// <c>T:&quot;GALMEMEX.MEDICAL_STAFF&quot;</c>
        /// </summary>
        public static readonly EntityKey SpecialitiesColumn = new EntityKey("MedicalStaffSpecialitys");

        /// <summary>
        /// <c>T:&quot;GALMEMEX.MEDICAL_STAFF&quot;</c>
        /// </summary>
        public static readonly EntityKey PositionsColumn = new EntityKey("MedicalStaffPositions");
    }
}
