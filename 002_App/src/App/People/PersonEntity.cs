namespace App.People
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// An entity class for the 'GALMEMEX.PERSON' data object.
    /// 
    /// </summary>
    [Serializable]
    public class PersonEntity : Entities.EntityBase
    {
        /// <summary>
        ///  Constructor that uses 'GALMEMEX.PERSON' as its data object.
        /// 
        /// </summary>
        public PersonEntity()
            : base("GALMEMEX.PERSON")
        {
        }

        /// <summary>
        ///  Constructor that uses a custom data object.
        /// 
        /// </summary>
        /// <param name="DataName">
        ///  The name of the data object used instead of 'GALMEMEX.PERSON'.
        /// </param>
        protected PersonEntity(string DataName)
            : base(DataName)
        {
        }

        /// <summary>
        ///  Constructor for the instance with the given primary key.
        /// 
        /// </summary>
        protected PersonEntity(ObjectDefinition od, Partition apartment, object pkValue)
            : base(od, apartment, pkValue)
        {
        }

        /// <summary>
        ///  Constructor for de-serialising an instance.
        /// 
        /// </summary>
        protected PersonEntity(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Subclasses override this too. Without that, loaded rows of a subclass would be built as
        /// a plain PersonEntity.
        /// </summary>
        protected override EntityNamespace.EntityLookup CreateInstance(ObjectDefinition od, Partition apartment, object pkValue)
        {
            return new PersonEntity(od, apartment, pkValue);
        }

        /// <summary>
        /// Passes on this instance's data name, so a subclass on its own data object, such as
        /// MedicalStaffEntity, gets an empty copy on that object.
        /// </summary>
        protected override EntityNamespace.EntityLookup CloneEmpty()
        {
            return new PersonEntity(base.GetDataName());
        }

        /// <summary>
        /// Returns the id wrapper as held in the data package. There is no setter here.
        /// </summary>
        public EntityId PersonId
        {
            get
            {
                return (EntityId)(base.Fields()["PersonID"]);
            }
        }

        /// <summary>
        /// Each name part is a separate text wrapper. None is combined or checked here, so an empty
        /// part comes through as stored.
        /// </summary>
        public TextValue Surname
        {
            get
            {
                return (TextValue)(base.Fields()["Surname"]);
            }
        }

        public TextValue Forename
        {
            get
            {
                return (TextValue)(base.Fields()["Forename"]);
            }
        }

        public TextValue Patronymic
        {
            get
            {
                return (TextValue)(base.Fields()["Patronymic"]);
            }
        }

        /// <summary>
        /// Read-only like the name fields, with no setter on this property.
        /// </summary>
        public DateValue Birthday
        {
            get
            {
                return (DateValue)(base.Fields()["Birthday"]);
            }
        }

        /// <summary>
        /// <c>T:&quot;GALMEMEX.PERSON&quot;</c>
        /// </summary>
        public static readonly EntityKey PersonIdColumn = new EntityKey("PersonID");

        /// <summary>
        /// <c>T:&quot;GALMEMEX.PERSON&quot;</c>
        /// </summary>
        public static readonly EntityKey SurnameColumn = new EntityKey("Surname");

        /// <summary>
        /// <c>T:&quot;GALMEMEX.PERSON&quot;</c>
        /// </summary>
        public static readonly EntityKey ForenameColumn = new EntityKey("Forename");

        /// <summary>
        /// <c>T:&quot;GALMEMEX.PERSON&quot;</c>
        /// </summary>
        public static readonly EntityKey PatronymicColumn = new EntityKey("Patronymic");

        /// <summary>
        /// <c>T:&quot;GALMEMEX.PERSON&quot;</c>
        /// </summary>
        public static readonly EntityKey BirthdayColumn = new EntityKey("Birthday");
    }
}
