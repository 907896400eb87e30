/*
 * Serializable EntityLookup subclass with no members of its own; its three protected constructors
 * only forward to the base, so only subclasses can create instances.
 */
using System;

namespace Entities
{
	[Serializable()]
	public class EntityBase : EntityLookup
	{
		protected EntityBase(string DataName) : 
				base(DataName)
		{
		}
		
		protected EntityBase(ObjectDefinition od, Partition apartment, object pkValue) : 
				base(od, apartment, pkValue)
		{
		}
		
		protected EntityBase(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : 
				base(info, context)
		{
		}
	}
}
