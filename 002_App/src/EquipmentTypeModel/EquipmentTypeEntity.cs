using System;
using System.Runtime.Serialization;

namespace EquipmentTypeModel
{
	/// <summary>
	/// Represents the GALMEMEX.EQUIPMENT_TYPE business object.
	/// </summary>
    [Serializable]
	public class EquipmentTypeEntity : Entities.EntityBase
	{
		#region Lookup fields

		/// <summary>
		/// Represents the field EquipmentTypeID.
		/// </summary>
		public static readonly EntityKey EquipmentTypeIdColumn = new EntityKey("EquipmentTypeID");

		/// <summary>
		/// Represents the field Name.
		/// </summary>
		public static readonly EntityKey NameColumn = new EntityKey("Name");

		/// <summary>
		/// Represents the field MedicalPositions.
		/// </summary>
		public static readonly EntityKey MedicalPositionsColumn = new EntityKey("MedicalPositions");

		/// <summary>
		/// Represents the field Keywords.
		/// </summary>
		public static readonly EntityKey KeywordsColumn = new EntityKey("Keywords");

		/// <summary>
		/// Represents the field EquipmentStandards.
		/// </summary>
		public static readonly EntityKey EquipmentStandardsColumn = new EntityKey("EquipmentStandards");
		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="EquipmentTypeEntity" /> class.
		/// </summary>
		public EquipmentTypeEntity()
			: base("GALMEMEX.EQUIPMENT_TYPE")
		{
		}

		/// <summary>
		/// Used internally to instantiate child instances.
		/// </summary>
		/// <param name="DataName">The data name to instantiate.</param>
		protected EquipmentTypeEntity(string DataName)
			: base(DataName)
		{
		}

		/// <summary>
		/// Used internally to instantiate existing instances.
		/// </summary>
		/// <param name="od">The data to instantiate.</param>
		/// <param name="apartment">The apartment to use to resolve references.</param>
		/// <param name="pkValue">The primary key value to resolve.</param>
		protected EquipmentTypeEntity(ObjectDefinition od, Partition apartment, object pkValue)
			: base(od, apartment, pkValue)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="EquipmentTypeEntity" /> class.
		/// </summary>
		/// <param name="info">The object that holds the serialization info.</param>
		/// <param name="context">The streaming content.</param>
		protected EquipmentTypeEntity(SerializationInfo info, StreamingContext context): base(info, context)
		{

		}

		#endregion

		/// <summary>
		/// Overrides the base factory so instances built for existing rows are EquipmentTypeEntity.
		/// </summary>
		protected override EntityNamespace.EntityLookup CreateInstance(ObjectDefinition od, Partition apartment, object pkValue)
		{
			return new EquipmentTypeEntity(od, apartment, pkValue);
		}

		protected override EntityNamespace.EntityLookup CloneEmpty()
		{
			// Uses GetDataName() instead of the fixed table name, so the empty copy keeps this
			// instance's data name.
			return new EquipmentTypeEntity(GetDataName());
		}

		#region EquipmentTypeID

		/// <summary>
		/// Gets the EquipmentTypeID field.
		/// </summary>
		public EntityId EquipmentTypeID()
		{
			// The key must match EquipmentTypeIdColumn, and the direct cast throws
			// InvalidCastException for a field of another type.
			return (EntityId)this.Fields()["EquipmentTypeID"];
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

		#region MedicalPositions

		/// <summary>
		/// Gets the MedicalPositions field.
		/// </summary>
		public TextValue MedicalPositions()
		{
			// MedicalPositions is a single TextValue field, so any list it holds lives inside one
			// string.
			return (TextValue)this.Fields()["MedicalPositions"];
		}


		#endregion

		#region Keywords

		/// <summary>
		/// Gets the Keywords field.
		/// </summary>
		public TextValue Keywords()
		{
			// Keywords is a single TextValue field as well, so several keywords share one string.
			return (TextValue)this.Fields()["Keywords"];
		}


		#endregion

		#region EquipmentStandards

		/// <summary>
		/// Gets the EquipmentStandards child records.
		/// </summary>
		public EntityCollection EquipmentStandards()
		{
			// These are the standards that reference this type through their EquipmentType field,
			// which EquipmentStandardEntity exposes as EquipmentKind.
			return (EntityCollection)this.Fields()["EquipmentStandards"];
		}


		#endregion
	}
}
