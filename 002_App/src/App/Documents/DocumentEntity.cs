using System; 
using System.Runtime.Serialization;
using VCLib.Expressions; 
using VCLib.Common; 
using VCLib.Entities; 
using Entities;
namespace App.Documents
{
	[Serializable]
	public class DocumentEntity : EntityBase
	{
		/// <summary>Содержит сведения о поле DocumentID.</summary>
		public static readonly EntityKey DocumentIdField = new EntityKey("DocumentID");

		/// <summary>Содержит сведения о поле Number.</summary>
		public static readonly EntityKey NumberField = new EntityKey("Number");

		/// <summary>Содержит сведения о поле DocumentDate.</summary>
		public static readonly EntityKey DocumentDateField = new EntityKey("DocumentDate");

		/// <summary>Содержит сведения о поле DocumentAttachments.</summary>
		public static readonly EntityKey DocumentAttachmentsField = new EntityKey("DocumentAttachments");
			 
		/// <summary>
		/// Binds to the GALMEMEX.DOCUMENT data name; subclasses supply their own through the
		/// protected constructor.
		/// </summary>
		public DocumentEntity() : base("GALMEMEX.DOCUMENT")
		{
		}
		protected DocumentEntity(string DataName) : base(DataName)
		{
		}
		protected DocumentEntity(ObjectDefinition od, Partition apartment, object pkValue): base(od, apartment,pkValue)
		{
		}
		protected DocumentEntity(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context): base(info,context)
		{
		}
		protected override EntityNamespace.EntityLookup CreateInstance(ObjectDefinition od, Partition apartment, object pkValue)
		{
		return new DocumentEntity(od, apartment, pkValue);
		}
		protected override EntityNamespace.EntityLookup CloneEmpty()
		{
		// Passes this instance's data name, so a blank copy keeps the storage name it was created
		// with.
		return new DocumentEntity(this.GetDataName());
		}
		public  EntityId DocumentId
		{
		  get{
			// Returns the stored field object, not its Value; the key must name a field of this
			// type.
			return (EntityId)this.Fields()["DocumentID"];
		  }
		}
		public  TextValue Number
		{
		  get{
			return (TextValue)this.Fields()["Number"];
		  }
		}
		public  DateValue DocumentDate
		{
		  get{
			return (DateValue)this.Fields()["DocumentDate"];
		  }
		}
		public  EntityCollection DocumentAttachments
		{
		  get{
			return (EntityCollection)this.Fields()["DocumentAttachments"];
		  }
		}
	}
}
