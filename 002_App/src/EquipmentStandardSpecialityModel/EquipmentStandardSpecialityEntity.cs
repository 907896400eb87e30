using System;
using System.Runtime.Serialization;

namespace EquipmentStandardSpecialityModel
{
	/// <summary>
	/// Represents the GALMEMEX.EQUIPMENT_STANDARD_SPECIALITY business object.
	/// </summary>
    [Serializable]
	public class EquipmentStandardSpecialityEntity : Entities.EntityBase
	{
		#region Lookup fields

		/// <summary>
		/// Represents the field EquipmentStandardSpecialityID.
		/// </summary>
		public static readonly EntityKey EquipmentStandardSpecialityIdColumn = new EntityKey("EquipmentStandardSpecialityID");

		/// <summary>
		/// Represents the field EquipmentStandard.
		/// </summary>
		public static readonly EntityKey EquipmentStandardColumn = new EntityKey("EquipmentStandard");

		/// <summary>
		/// Represents the field MedicalSpeciality.
		/// </summary>
		public static readonly EntityKey MedicalSpecialityColumn = new EntityKey("MedicalSpeciality");
		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="EquipmentStandardSpecialityEntity" /> class.
		/// </summary>
		public EquipmentStandardSpecialityEntity()
			: base("GALMEMEX.EQUIPMENT_STANDARD_SPECIALITY")
		{
		}

		/// <summary>
		/// Used internally to instantiate child instances.
		/// </summary>
		/// <param name="DataName">The data name to instantiate.</param>
		protected EquipmentStandardSpecialityEntity(string DataName)
			: base(DataName)
		{
		}

		/// <summary>
		/// Used internally to instantiate existing instances.
		/// </summary>
		/// <param name="od">The data to instantiate.</param>
		/// <param name="apartment">The apartment to use to resolve references.</param>
		/// <param name="pkValue">The primary key value to resolve.</param>
		protected EquipmentStandardSpecialityEntity(ObjectDefinition od, Partition apartment, object pkValue)
			: base(od, apartment, pkValue)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="EquipmentStandardSpecialityEntity" /> class.
		/// </summary>
		/// <param name="info">The object that holds the serialization info.</param>
		/// <param name="context">The streaming content.</param>
		protected EquipmentStandardSpecialityEntity(SerializationInfo info, StreamingContext context): base(info, context)
		{

		}

		#endregion

		/// <summary>
		/// Overrides the base factory so instances it builds for existing rows are
		/// EquipmentStandardSpecialityEntity.
		/// </summary>
		protected override EntityNamespace.EntityLookup CreateInstance(ObjectDefinition od, Partition apartment, object pkValue)
		{
			return new EquipmentStandardSpecialityEntity(od, apartment, pkValue);
		}

		protected override EntityNamespace.EntityLookup CloneEmpty()
		{
			// Passes GetDataName() rather than the fixed table name, so the empty copy keeps this
			// instance's data name.
			return new EquipmentStandardSpecialityEntity(GetDataName());
		}

		#region EquipmentStandardSpecialityID

		/// <summary>
		/// Gets the EquipmentStandardSpecialityID field.
		/// </summary>
		public EntityId EquipmentStandardSpecialityID()
		{
			// The key must match EquipmentStandardSpecialityIdColumn, and a field of another type
			// throws InvalidCastException.
			return (EntityId)this.Fields()["EquipmentStandardSpecialityID"];
		}


		#endregion

		#region EquipmentStandard

		/// <summary>
		/// Gets the value of the EquipmentStandard column for the associated data row.
		/// </summary>
		public EquipmentStandardModel.EquipmentStandardEntity ParentEquipmentStandard()
		{
			// Reads the EquipmentStandard field. A null reference passes through as null, and any
			// other stored type throws InvalidCastException.
			return (EquipmentStandardModel.EquipmentStandardEntity)this.Fields()["EquipmentStandard"].Value;
		}

		/// <summary>
		/// Sets the value of the EquipmentStandard column for the associated data row.
		/// </summary>
		/// <param name="value">The value to set.</param>
		public void ParentEquipmentStandard(EquipmentStandardModel.EquipmentStandardEntity value)
		{
			// This field ties the row to its standard. That standard exposes such rows through its
			// EquipmentStandardSpecialitys collection.
			this.Fields()["EquipmentStandard"].SetValue(value);
		}
		#endregion

		#region MedicalSpeciality

		/// <summary>
		/// Gets the value of the MedicalSpeciality column for the associated data row.
		/// </summary>
		public MedicalSpecialityEntity MedicalSpeciality()
		{
			// MedicalSpecialityEntity is named without a namespace prefix, unlike the other entity
			// types here, and the same cast rule applies.
			return (MedicalSpecialityEntity)this.Fields()["MedicalSpeciality"].Value;
		}

		/// <summary>
		/// Sets the value of the MedicalSpeciality column for the associated data row.
		/// </summary>
		/// <param name="value">The value to set.</param>
		public void MedicalSpeciality(MedicalSpecialityEntity value)
		{
			this.Fields()["MedicalSpeciality"].SetValue(value);
		}
		#endregion
	}
}
