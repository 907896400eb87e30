using System;

namespace DocumentAttachmentEntities
{
	#region DocumentAttachment
	/// <summary>
	/// Вложения для документа (DOCUMENT_ATTACHMENT)
	/// </summary>
	[Serializable()]
	public class DocumentAttachment : EntityLookup
	{
		/// <summary>
		/// Binds the entity to the GALMEMEX.DOCUMENT_ATTACHMENT data name; the same name is registered
		/// for this type in EntityRegistry.
		/// </summary>
		public DocumentAttachment() : 
				base("GALMEMEX.DOCUMENT_ATTACHMENT")
		{
		}
		
		protected DocumentAttachment(string DataName) : 
				base(DataName)
		{
		}
		
		protected DocumentAttachment(ObjectDefinition od, Partition apartment, object pkValue) : 
				base(od, apartment, pkValue)
		{
		}
		
		protected DocumentAttachment(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : 
				base(info, context)
		{
		}
		
		/// <summary>
		/// Factory hook the base uses to build instances of this exact type, so loaded rows come
		/// back as DocumentAttachment rather than a base entity.
		/// </summary>
		protected override EntityNamespace.EntityLookup CreateInstance(ObjectDefinition od, Partition apartment, object pkValue)
		{
			return new DocumentAttachment(od, apartment, pkValue);
		}
		
		/// <summary>
		/// Copies are built from this entity's data structure, so subclasses must override to keep
		/// their own type.
		/// </summary>
		protected override EntityNamespace.EntityLookup CloneEmpty()
		{
			return new DocumentAttachment(this.GetDataName());
		}

		/// <summary>
		/// The key text must match the field name used by the Document property below.
		/// </summary>
		public static readonly EntityKey DocumentKey = new EntityKey("Document");
		
		/// <summary>
		/// Документ (Document)
		/// </summary>
		public DocumentEntity Document
		{
			get
			{
				// The cast throws if the stored value is some other entity type.
				return ((DocumentEntity)(this.Fields()["Document"].Value));
			}
			set
			{
				this.Fields()["Document"].Value = value;
			}
		}
	}
	#endregion DocumentAttachment
}
