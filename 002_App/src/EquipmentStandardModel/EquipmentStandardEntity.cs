using System;
using System.Runtime.Serialization;

namespace EquipmentStandardModel
{
	/// <summary>
	/// Represents the GALMEMEX.EQUIPMENT_STANDARD business object.
	/// </summary>
    [Serializable]
	public class EquipmentStandardEntity : Entities.EntityBase
	{
		#region Lookup fields

		/// <summary>
		/// Represents the field EquipmentStandardID.
		/// </summary>
		public static readonly EntityKey EquipmentStandardIdColumn = new EntityKey("EquipmentStandardID");

		/// <summary>
		/// Represents the field AttachmentNumber.
		/// </summary>
		public static readonly EntityKey AttachmentNumberColumn = new EntityKey("AttachmentNumber");

		/// <summary>
		/// Represents the field ParagraphNumber.
		/// </summary>
		public static readonly EntityKey ParagraphNumberColumn = new EntityKey("ParagraphNumber");

		/// <summary>
		/// Represents the field Name.
		/// </summary>
		public static readonly EntityKey NameColumn = new EntityKey("Name");

		/// <summary>
		/// Represents the field EquipmentName.
		/// </summary>
		public static readonly EntityKey EquipmentNameColumn = new EntityKey("EquipmentName");

		/// <summary>
		/// Represents the field EquipmentType.
		/// </summary>
		public static readonly EntityKey EquipmentTypeColumn = new EntityKey("EquipmentType");

		/// <summary>
		/// Represents the field HealthcareProtocol.
		/// </summary>
		public static readonly EntityKey HealthcareProtocolColumn = new EntityKey("HealthcareProtocol");

		/// <summary>
		/// Represents the field EquipmentStandardSpecialitys.
		/// </summary>
		public static readonly EntityKey EquipmentStandardSpecialitysColumn = new EntityKey("EquipmentStandardSpecialitys");
		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="EquipmentStandardEntity" /> class.
		/// </summary>
		public EquipmentStandardEntity()
			: base("GALMEMEX.EQUIPMENT_STANDARD")
		{
		}

		/// <summary>
		/// Used internally to instantiate child instances.
		/// </summary>
		/// <param name="DataName">The data name to instantiate.</param>
		protected EquipmentStandardEntity(string DataName)
			: base(DataName)
		{
		}

		/// <summary>
		/// Used internally to instantiate existing instances.
		/// </summary>
		/// <param name="od">The data to instantiate.</param>
		/// <param name="apartment">The apartment to use to resolve references.</param>
		/// <param name="pkValue">The primary key value to resolve.</param>
		protected EquipmentStandardEntity(ObjectDefinition od, Partition apartment, object pkValue)
			: base(od, apartment, pkValue)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="EquipmentStandardEntity" /> class.
		/// </summary>
		/// <param name="info">The object that holds the serialization info.</param>
		/// <param name="context">The streaming content.</param>
		protected EquipmentStandardEntity(SerializationInfo info, StreamingContext context): base(info, context)
		{

		}

		#endregion

		/// <summary>
		/// Overrides the base factory so instances it builds for existing rows are
		/// EquipmentStandardEntity, which the typed getters of other entities cast to.
		/// </summary>
		protected override EntityNamespace.EntityLookup CreateInstance(ObjectDefinition od, Partition apartment, object pkValue)
		{
			return new EquipmentStandardEntity(od, apartment, pkValue);
		}

		protected override EntityNamespace.EntityLookup CloneEmpty()
		{
			// Passes GetDataName() rather than the fixed table name, so the empty copy keeps the
			// data name this instance was built with, including one given through the protected
			// string constructor.
			return new EquipmentStandardEntity(GetDataName());
		}

		#region EquipmentStandardID

		/// <summary>
		/// Gets the EquipmentStandardID field.
		/// </summary>
		public EntityId EquipmentStandardID()
		{
			// The key string must match EquipmentStandardIdColumn exactly. The field is cast
			// directly, so a field of another type throws InvalidCastException.
			return (EntityId)this.Fields()["EquipmentStandardID"];
		}


		#endregion

		#region AttachmentNumber

		/// <summary>
		/// Gets the AttachmentNumber field.
		/// </summary>
		public TextValue AttachmentNumber()
		{
			// AttachmentNumber and ParagraphNumber are TextValue fields despite their names, so
			// treat them as text, not integers.
			return (TextValue)this.Fields()["AttachmentNumber"];
		}


		#endregion

		#region ParagraphNumber

		/// <summary>
		/// Gets the ParagraphNumber field.
		/// </summary>
		public TextValue ParagraphNumber()
		{
			return (TextValue)this.Fields()["ParagraphNumber"];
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

		#region EquipmentName

		/// <summary>
		/// Gets the EquipmentName field.
		/// </summary>
		public TextValue EquipmentName()
		{
			return (TextValue)this.Fields()["EquipmentName"];
		}


		#endregion

		#region EquipmentType

		/// <summary>
		/// Gets the value of the EquipmentType column for the associated data row.
		/// </summary>
		public EquipmentTypeModel.EquipmentTypeEntity EquipmentKind()
		{
			// EquipmentType holds an EquipmentTypeEntity, which lists its standards in its own
			// EquipmentStandards collection. A null reference comes back as null, and any other
			// stored type throws InvalidCastException.
			return (EquipmentTypeModel.EquipmentTypeEntity)this.Fields()["EquipmentType"].Value;
		}

		/// <summary>
		/// Sets the value of the EquipmentType column for the associated data row.
		/// </summary>
		/// <param name="value">The value to set.</param>
		public void EquipmentKind(EquipmentTypeModel.EquipmentTypeEntity value)
		{
			// The typed parameter lets only an EquipmentTypeEntity be stored through this
			// accessor.
			this.Fields()["EquipmentType"].SetValue(value);
		}
		#endregion

		#region HealthcareProtocol

		/// <summary>
		/// Gets the value of the HealthcareProtocol column for the associated data row.
		/// </summary>
		public HealthcareProtocolModel.HealthcareProtocolEntity Protocol()
		{
			// Same cast rule for HealthcareProtocol: only a HealthcareProtocolEntity or null gets
			// through.
			return (HealthcareProtocolModel.HealthcareProtocolEntity)this.Fields()["HealthcareProtocol"].Value;
		}

		/// <summary>
		/// Sets the value of the HealthcareProtocol column for the associated data row.
		/// </summary>
		/// <param name="value">The value to set.</param>
		public void Protocol(HealthcareProtocolModel.HealthcareProtocolEntity value)
		{
			this.Fields()["HealthcareProtocol"].SetValue(value);
		}
		#endregion

		#region EquipmentStandardSpecialitys

		/// <summary>
		/// Gets the EquipmentStandardSpecialitys child records.
		/// </summary>
		public EntityCollection EquipmentStandardSpecialitys()
		{
			// Child link rows to medical specialities. Each EquipmentStandardSpecialityEntity
			// carries an EquipmentStandard field typed to this entity.
			return (EntityCollection)this.Fields()["EquipmentStandardSpecialitys"];
		}


		#endregion
	}
}
