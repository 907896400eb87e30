using System;
using Entities;

/// <summary>
/// Serializable depends on the protected (SerializationInfo, StreamingContext) constructor below;
/// without it this type cannot be deserialized.
/// </summary>
[Serializable]
public class MedicalSpecialityEntity : EntityBase 
{    

    /// <summary>
    /// New instances are bound to the "GALMEMEX.MEDICAL_SPECIALITY" data definition.
    /// </summary>
    public MedicalSpecialityEntity() : base("GALMEMEX.MEDICAL_SPECIALITY") { }
    
    protected MedicalSpecialityEntity(string DataName) : base(DataName) { }
    
    protected MedicalSpecialityEntity(ObjectDefinition od, Partition apartment, object pkValue) : base(od, apartment, pkValue) { }
    
    protected MedicalSpecialityEntity(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
      
    /// <summary>
    /// Materialized records come back as MedicalSpecialityEntity, so the cast in ParentSpeciality()
    /// holds for parents loaded by the framework.
    /// </summary>
    protected override EntityNamespace.EntityLookup CreateInstance(ObjectDefinition od, Partition apartment, object pkValue)
    { return new MedicalSpecialityEntity(od, apartment, pkValue); }
    /// <summary>
    /// The clone keeps this instance's data name rather than the default one.
    /// </summary>
    protected override EntityNamespace.EntityLookup CloneEmpty()
    { return new MedicalSpecialityEntity(base.GetDataName()); }

    #region Proprieties declared by entity metainfo.
    

    /// <summary>
    /// The parent has the same type, so specialities nest to any depth. An unset parent gives null.
    /// The key must stay equal to ParentSpecialityColumn.
    /// </summary>
    public MedicalSpecialityEntity ParentSpeciality()
	{
		return (MedicalSpecialityEntity)this.Fields()["ParentMedicalSpeciality"].Value;
	}
	
	
	public void SetParentSpeciality(MedicalSpecialityEntity value)
	{
		this.Fields()["ParentMedicalSpeciality"].SetValue(value);
	}
	

    /// <summary>
    /// Base defaults run first so they cannot overwrite IsActive; new specialities start active.
    /// </summary>
    protected override void SetDefaults()
    {
        base.SetDefaults();
        IsActive().SetValue(true);
    }

    #endregion
    
    #region Property getters

    public EntityId SpecialityId()
	{
		return  (EntityId) this.Fields()["MedicalSpecialityID"];
	}

	 
	public CodeValue Code()
	{
		return  (CodeValue) this.Fields()["Code"];
	}

	 
	public TextValue Name()
	{
		return  (TextValue) this.Fields()["Name"];
	}

	 
	public FlagValue IsActive()
	{
		return  (FlagValue) this.Fields()["IsActive"];
	}

	 
	/// <summary>
	/// Reads "DateOut", the key held by OutDateColumn.
	/// </summary>
	public DateValue OutDate()
	{
		return  (DateValue) this.Fields()["DateOut"];
	}

	#endregion

    #region Property metainfo

    /// <summary>
    /// Class containing property metainfo for 'MedicalSpecialityID'.
    /// </summary>
    public static readonly EntityKey SpecialityIdColumn = new EntityKey("MedicalSpecialityID");
	/// <summary>
    /// Class containing property metainfo for 'Code'.
    /// </summary>
    public static readonly EntityKey CodeColumn = new EntityKey("Code");
	/// <summary>
    /// Class containing property metainfo for 'Name'.
    /// </summary>
    public static readonly EntityKey NameColumn = new EntityKey("Name");
	/// <summary>
    /// Class containing property metainfo for 'IsActive'.
    /// </summary>
    public static readonly EntityKey IsActiveColumn = new EntityKey("IsActive");
	/// <summary>
    /// Class containing property metainfo for 'DateOut'.
    /// </summary>
    public static readonly EntityKey OutDateColumn = new EntityKey("DateOut");
	/// <summary>
    /// Class containing property metainfo for 'ParentMedicalSpeciality'.
    /// </summary>
    public static readonly EntityKey ParentSpecialityColumn = new EntityKey("ParentMedicalSpeciality");
    #endregion
}
