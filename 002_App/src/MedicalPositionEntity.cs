using System;
using Entities;

/// <summary>
/// Serializable depends on the protected (SerializationInfo, StreamingContext) constructor below;
/// without it this type cannot be deserialized.
/// </summary>
[Serializable]
public class MedicalPositionEntity : EntityBase 
{    

    /// <summary>
    /// New instances are bound to the "GALMEMEX.MEDICAL_POSITION" data definition.
    /// </summary>
    public MedicalPositionEntity() : base("GALMEMEX.MEDICAL_POSITION") { }
    
    protected MedicalPositionEntity(string DataName) : base(DataName) { }
    
    protected MedicalPositionEntity(ObjectDefinition od, Partition apartment, object pkValue) : base(od, apartment, pkValue) { }
    
    protected MedicalPositionEntity(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
      
    /// <summary>
    /// Records the framework materializes come back as MedicalPositionEntity, which the cast in
    /// Position() depends on.
    /// </summary>
    protected override EntityNamespace.EntityLookup CreateInstance(ObjectDefinition od, Partition apartment, object pkValue)
    { return new MedicalPositionEntity(od, apartment, pkValue); }
    /// <summary>
    /// The clone keeps this instance's data name rather than the default one.
    /// </summary>
    protected override EntityNamespace.EntityLookup CloneEmpty()
    { return new MedicalPositionEntity(base.GetDataName()); }

    #region Proprieties declared by entity metainfo.
    

    /// <summary>
    /// Returns the stored value, not the property object; an unset value gives null. The key must
    /// stay equal to PositionColumn.
    /// </summary>
    public MedicalPositionEntity Position()
	{
		return (MedicalPositionEntity)this.Fields()["MedicalPosition"].Value;
	}
	
	
	public void SetPosition(MedicalPositionEntity value)
	{
		this.Fields()["MedicalPosition"].SetValue(value);
	}
	

    /// <summary>
    /// Base defaults run first so they cannot overwrite IsActive; new positions start active.
    /// </summary>
    protected override void SetDefaults()
    {
        base.SetDefaults();
        IsActive().SetValue(true);
    }

    #endregion
    
    #region Property getters

    public EntityId PositionId()
	{
		return  (EntityId) this.Fields()["MedicalPositionID"];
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
	/// Reads "DateEnd", the key held by EndDateColumn.
	/// </summary>
	public DateValue EndDate()
	{
		return  (DateValue) this.Fields()["DateEnd"];
	}

	#endregion

    #region Property metainfo

    /// <summary>
    /// Class containing property metainfo for 'MedicalPositionID'.
    /// </summary>
    public static readonly EntityKey PositionIdColumn = new EntityKey("MedicalPositionID");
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
    /// Class containing property metainfo for 'DateEnd'.
    /// </summary>
    public static readonly EntityKey EndDateColumn = new EntityKey("DateEnd");
	/// <summary>
    /// Class containing property metainfo for 'MedicalPosition'.
    /// </summary>
    public static readonly EntityKey PositionColumn = new EntityKey("MedicalPosition");
    #endregion
}
