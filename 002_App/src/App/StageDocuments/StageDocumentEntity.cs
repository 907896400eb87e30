/*
 * Maps a stage document record under its own data name on top of the inherited document fields,
 * adding a link to a process stage group. The CreateInstance and CloneEmpty overrides make the
 * base machinery build this subclass rather than a plain document, and the link is read and
 * written through the field's Value.
 */
using System; 
using System.Runtime.Serialization;
using VCLib.Expressions; 
using VCLib.Common; 
using VCLib.Entities; 
using App.Documents;
using App.ProcessStageGroups;
namespace App.StageDocuments
{
	[Serializable]
	public class StageDocumentEntity : DocumentEntity
	{
		/// <summary>Содержит сведения о поле ProcessStageGroup.</summary>
		public static readonly EntityKey ProcessStageGroupField = new EntityKey("ProcessStageGroup");
			 
		public StageDocumentEntity() : base("GALMEMEX.STAGE_DOCUMENT")
		{
		}
		protected StageDocumentEntity(string DataName) : base(DataName)
		{
		}
		protected StageDocumentEntity(ObjectDefinition od, Partition apartment, object pkValue): base(od, apartment,pkValue)
		{
		}
		protected StageDocumentEntity(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context): base(info,context)
		{
		}
		protected override EntityNamespace.EntityLookup CreateInstance(ObjectDefinition od, Partition apartment, object pkValue)
		{
		// Returning this type keeps instances built from a definition and key typed as stage
		// documents.
		return new StageDocumentEntity(od, apartment, pkValue);
		}
		protected override EntityNamespace.EntityLookup CloneEmpty()
		{
		return new StageDocumentEntity(this.GetDataName());
		}
		public  ProcessStageGroupEntity ProcessStageGroup
		{
		  get{
			// Unlike the inherited accessors, this unwraps Value; a non-null value of another type
			// makes the cast throw.
			return (ProcessStageGroupEntity)this.Fields()["ProcessStageGroup"].Value;
		  }
		  set{
			this.Fields()["ProcessStageGroup"].Value = value;
		  }
		}
	}
}
