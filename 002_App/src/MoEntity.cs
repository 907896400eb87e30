using System;
using Organizations;

/// <summary>
/// This type extends OrganizationEntity, so it overrides CreateRecord and CloneRecord instead of
/// CreateEntity and CloneEntity.
/// </summary>
[Serializable]
public class MoEntity : OrganizationEntity
{    

    /// <summary>
    /// New instances are bound to the "GALMEMEX.MO" data definition.
    /// </summary>
    public MoEntity() : base("GALMEMEX.MO") { }
    
    protected MoEntity(string DataName) : base(DataName) { }
    
    protected MoEntity(ObjectDefinition od, Partition apartment, object pkValue) : base(od, apartment, pkValue) { }
    
    protected MoEntity(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
      
    /// <summary>
    /// Materialized records come back as MoEntity rather than the base organization type.
    /// </summary>
    protected override EntityNamespace.EntityLookup CreateInstance(ObjectDefinition od, Partition apartment, object pkValue)
    { return new MoEntity(od, apartment, pkValue); }
    /// <summary>
    /// The clone keeps this instance's data name rather than the default one.
    /// </summary>
    protected override EntityNamespace.EntityLookup CloneEmpty()
    { return new MoEntity(base.GetDataName()); }

    #region Proprieties declared by entity metainfo.

    /// <summary>
    /// FamRuk
    /// </summary>

    public TextValue FamRuk()
	{
		// Upper-case keys such as "FAM_RUK" must match the Column fields below exactly; a mismatch
		// fails only at lookup time.
		return (TextValue)this.Fields()["FAM_RUK"];
	}
	
	
	/// <summary>
    /// ImRuk
    /// </summary>

    public TextValue ImRuk()
	{
		return (TextValue)this.Fields()["IM_RUK"];
	}
	
	
	/// <summary>
    /// OtRuk
    /// </summary>

    public TextValue OtRuk()
	{
		return (TextValue)this.Fields()["OT_RUK"];
	}
	
	
	/// <summary>
    /// MoNumber
    /// </summary>

    public TextValue MoNumber()
	{
		return (TextValue)this.Fields()["MO_NUMBER"];
	}
	
	
	/// <summary>
    /// NamMff
    /// </summary>

    public TextValue NamMff()
	{
		return (TextValue)this.Fields()["NAM_MFF"];
	}
	
	
	/// <summary>
    /// Org
    /// </summary>

    public CreateOutcome Organization()
	{
		// Returns the property object itself cast to CreateOutcome, not its Value, so the caller
		// reads or sets the value through it.
		return (CreateOutcome)this.Fields()["ORG"];
	}
	
	
	/// <summary>
	/// Unlike Organization(), this returns the stored Value; an unset link gives null. The key must
	/// stay equal to TfomsOrganizationColumn.
	/// </summary>
	public TfomsMos.TfomsMoEntity TfomsOrganization()
	{
		return (TfomsMos.TfomsMoEntity)this.Fields()["TfomsMo"].Value;
	}
	
	
	public void SetTfomsOrganization(TfomsMos.TfomsMoEntity value)
	{
		this.Fields()["TfomsMo"].SetValue(value);
	}
	
    #endregion
    
    #region Property getters

	/// <summary>
	/// Like Organization(), this casts the property object, not its Value.
	/// </summary>
	public CreateOutcome OwnershipType()
	{
		return  (CreateOutcome) this.Fields()["MoOwnershipType"];
	}

	#endregion

    #region Property metainfo

	/// <summary>
    /// Class containing property metainfo for 'FamRuk'.
    /// </summary>
    public static readonly EntityKey FamRukColumn = new EntityKey("FAM_RUK");
	/// <summary>
    /// Class containing property metainfo for 'ImRuk'.
    /// </summary>
    public static readonly EntityKey ImRukColumn = new EntityKey("IM_RUK");
	/// <summary>
    /// Class containing property metainfo for 'OtRuk'.
    /// </summary>
    public static readonly EntityKey OtRukColumn = new EntityKey("OT_RUK");
	/// <summary>
    /// Class containing property metainfo for 'MoNumber'.
    /// </summary>
    public static readonly EntityKey MoNumberColumn = new EntityKey("MO_NUMBER");
	/// <summary>
    /// Class containing property metainfo for 'NamMff'.
    /// </summary>
    public static readonly EntityKey NamMffColumn = new EntityKey("NAM_MFF");
	/// <summary>
    /// Class containing property metainfo for 'Org'.
    /// </summary>
    public static readonly EntityKey OrganizationColumn = new EntityKey("ORG");
	/// <summary>
    /// Class containing property metainfo for 'MoOwnershipType'.
    /// </summary>
    public static readonly EntityKey OwnershipTypeColumn = new EntityKey("MoOwnershipType");
	/// <summary>
    /// Class containing property metainfo for 'Tfoms'.
    /// </summary>
    public static readonly EntityKey TfomsColumn = new EntityKey("Tfoms");
	/// <summary>
    /// Class containing property metainfo for 'TfomsMo'.
    /// </summary>
    public static readonly EntityKey TfomsOrganizationColumn = new EntityKey("TfomsMo");
    #endregion
}
