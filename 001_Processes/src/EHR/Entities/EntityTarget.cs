/*
 * Wraps a stored platform object of a data name: TypeCode() reads its TypeCode field as a
 * TextValue, GetEntityTypeName() turns that into a string, and ItemsField names the Items field
 * for callers.
 */
using EntityNamespace;
using VCLib.Entities;

namespace EHR.Entities
{
    /// <summary>The platform's record of a data name that a refbook is loaded into.</summary>
    public class EntityTarget : DocumentKind
    {
        public static readonly EntityKey ItemsField = new EntityKey("Items");

        public EntityTarget() { }
        protected EntityTarget(ObjectDefinition od, Partition apartment, object pkValue) : base(od, apartment, pkValue) { }

        protected override EntityLookup CreateInstance(ObjectDefinition od, Partition apartment, object pkValue) => new EntityTarget(od, apartment, pkValue);

        public TextValue TypeCode() => (TextValue)Fields()["TypeCode"];

        public string GetEntityTypeName() => TypeCode().AsString();
    }
}
