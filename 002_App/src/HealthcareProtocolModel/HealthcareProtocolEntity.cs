using System;
using System.Runtime.Serialization;

namespace HealthcareProtocolModel
{
	/// <summary>
	/// Represents the GALMEMEX.HEALTHCARE_PROTOCOL business object.
	/// </summary>
    [Serializable]
	public class HealthcareProtocolEntity : Entities.EntityBase
	{
		#region Lookup fields

		/// <summary>
		/// Represents the field HealthcareProtocolID.
		/// </summary>
		public static readonly EntityKey HealthcareProtocolIdColumn = new EntityKey("HealthcareProtocolID");

		/// <summary>
		/// Represents the field Number.
		/// </summary>
		public static readonly EntityKey NumberColumn = new EntityKey("Number");

		/// <summary>
		/// Represents the field DocumentDate.
		/// </summary>
		public static readonly EntityKey DocumentDateColumn = new EntityKey("DocumentDate");

		/// <summary>
		/// Represents the field Name.
		/// </summary>
		public static readonly EntityKey NameColumn = new EntityKey("Name");

		/// <summary>
		/// Represents the field DocumentType.
		/// </summary>
		public static readonly EntityKey DocumentTypeColumn = new EntityKey("DocumentType");
		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="HealthcareProtocolEntity" /> class.
		/// </summary>
		public HealthcareProtocolEntity()
			: base("GALMEMEX.HEALTHCARE_PROTOCOL")
		{
		}

		/// <summary>
		/// Used internally to instantiate child instances.
		/// </summary>
		/// <param name="DataName">The data name to instantiate.</param>
		protected HealthcareProtocolEntity(string DataName)
			: base(DataName)
		{
		}

		/// <summary>
		/// Used internally to instantiate existing instances.
		/// </summary>
		/// <param name="od">The data to instantiate.</param>
		/// <param name="apartment">The apartment to use to resolve references.</param>
		/// <param name="pkValue">The primary key value to resolve.</param>
		protected HealthcareProtocolEntity(ObjectDefinition od, Partition apartment, object pkValue)
			: base(od, apartment, pkValue)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="HealthcareProtocolEntity" /> class.
		/// </summary>
		/// <param name="info">The object that holds the serialization info.</param>
		/// <param name="context">The streaming content.</param>
		protected HealthcareProtocolEntity(SerializationInfo info, StreamingContext context): base(info, context)
		{

		}

		#endregion

		/// <summary>
		/// Overrides the base factory so instances built for existing rows are
		/// HealthcareProtocolEntity.
		/// </summary>
		protected override EntityNamespace.EntityLookup CreateInstance(ObjectDefinition od, Partition apartment, object pkValue)
		{
			return new HealthcareProtocolEntity(od, apartment, pkValue);
		}

		protected override EntityNamespace.EntityLookup CloneEmpty()
		{
			// Uses GetDataName() instead of the fixed table name, so the empty copy keeps this
			// instance's data name.
			return new HealthcareProtocolEntity(GetDataName());
		}

		#region HealthcareProtocolID

		/// <summary>
		/// Gets the HealthcareProtocolID field.
		/// </summary>
		public EntityId HealthcareProtocolID()
		{
			return (EntityId)this.Fields()["HealthcareProtocolID"];
		}


		#endregion

		#region Number

		/// <summary>
		/// Gets the Number field.
		/// </summary>
		public TextValue Number()
		{
			return (TextValue)this.Fields()["Number"];
		}


		#endregion

		#region DocumentDate

		/// <summary>
		/// Gets the the DocumentDate field.
		/// </summary>
		public DateValue DocumentDate()
		{
			// New protocols receive today's server date here from SetDefaults below.
			return (DateValue)this.Fields()["DocumentDate"];
		}


		#endregion

		#region Name

		/// <summary>
		/// Gets the Name field.
		/// </summary>
		public TextValue Name()
		{
			return (TextValue)this.Fields()["Name"];
		}


		#endregion

		#region DocumentType

		/// <summary>
		/// Gets the the DocumentType field.
		/// </summary>
		public CreateOutcome DocumentType()
		{
			// The field is cast to CreateOutcome, and a stored field of another type throws
			// InvalidCastException.
			return (CreateOutcome)this.Fields()["DocumentType"];
		}


		#endregion

		#region HealthcareProtocol-specific code

		protected override void SetDefaults()
		{
			// Base defaults run first, so the two values set below replace anything the base
			// assigns to the same fields.
			base.SetDefaults();
			// The date comes from the server clock, not the local machine, and .Date drops the
			// time part. For example, a server time of 14:41 is stored as 00:00 of that same day.
			this.DocumentDate().SetValue(ServerTime.ServerClock.GetServerTime().Date);

			// Every new protocol starts with DocumentType 0, and code reading it sees 0 until it
			// is set explicitly.
			this.DocumentType().SetValue(0);
		}

		#endregion HealthcareProtocol-specific code
	}
}
