/*
 * Exposes a process template record through typed properties over named fields held by the base
 * entity. The identifier, Name and the two dates return their field objects, and the two lists
 * return collection fields. The type therefore declares no setters: values are changed through the
 * returned objects. Its constructors and factory overrides match those of the other entity types.
 */
using System;
using Entities;

namespace App.ProcessTemplates
{
    /// <summary>
    /// Process template stored under GALMEMEX.PROCESS_TEMPLATE. DateBegin and DateEnd hold the
    /// period the template is valid for, and the collections hold its measures and stage templates.
    /// </summary>
    [Serializable]
    public class ProcessTemplateEntity : EntityBase
    {
        public ProcessTemplateEntity() : base("GALMEMEX.PROCESS_TEMPLATE")
        {
        }

        protected ProcessTemplateEntity(string DataName) : base(DataName)
        {
        }

        protected ProcessTemplateEntity(ObjectDefinition od, Partition apartment, object pkValue) : base(od, apartment, pkValue)
        {
        }

        // конструктор для восстановления данных через сериализацию/десериализацию
        protected ProcessTemplateEntity(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// Returns this type for a definition, partition and key, so records made this way expose
        /// the template properties.
        /// </summary>
        protected override EntityNamespace.EntityLookup CreateInstance(ObjectDefinition od, Partition apartment, object pkValue)
        {
            return new ProcessTemplateEntity(od, apartment, pkValue);
        }

        /// <summary>
        /// Builds an empty template that carries only the data name of this one.
        /// </summary>
        protected override EntityNamespace.EntityLookup CloneEmpty()
        {
            return new ProcessTemplateEntity(base.GetDataName());
        }

#region Поля класса

        public EntityId ProcessTemplateId
        {
            get { return (EntityId)Fields()["ProcessTemplateID"]; }
        }

        public TextValue Name
        {
            get { return (TextValue)Fields()["Name"]; }
        }

        public DateValue DateBegin
        {
            get { return (DateValue)Fields()["DateBegin"]; }
        }

        public DateValue DateEnd
        {
            get { return (DateValue)Fields()["DateEnd"]; }
        }

        /// <summary>
        /// Returns the field under this key cast to EntityCollection; the same string appears in
        /// ProcessTemplateMeasuresField below.
        /// </summary>
        public EntityCollection ProcessTemplateMeasures
        {
            get { return (EntityCollection)Fields()["ProcessTemplateMeasures"]; }
        }

        public EntityCollection StageTemplates
        {
            get { return (EntityCollection)Fields()["StageTemplates"]; }
        }

#endregion

#region Ключи

        /// <summary>
        /// Each key string matches the one its property passes to Fields(), including the
        /// upper-case ID on the identifier, so keyed access and property access reach the same
        /// field.
        /// </summary>
        public static readonly EntityKey ProcessTemplateIdField = new EntityKey("ProcessTemplateID");
        public static readonly EntityKey NameField = new EntityKey("Name");
        public static readonly EntityKey DateBeginField = new EntityKey("DateBegin");
        public static readonly EntityKey DateEndField = new EntityKey("DateEnd");
        public static readonly EntityKey ProcessTemplateMeasuresField = new EntityKey("ProcessTemplateMeasures");
        public static readonly EntityKey StageTemplatesField = new EntityKey("StageTemplates");

#endregion

    }
}
