/*
 * Holds one template-measure link record as named fields in the base entity and exposes them as
 * typed properties. The identifier is returned as its field object. The template and the Entities
 * link unwrap the stored value on read and store through SetValue on write. The constructors and
 * overrides follow the same pattern as the other entity types.
 */
using System;
using App.ProcessTemplates;
using Entities;

namespace App.ProcessTemplateMeasures
{
    /// <summary>
    /// Links one measure to a process template, stored under GALMEMEX.PROCESS_TEMPLATE_MEASURE. The
    /// key strings must match that definition.
    /// </summary>
    [Serializable]
    public class ProcessTemplateMeasureEntity : EntityBase
    {
        public ProcessTemplateMeasureEntity() : base("GALMEMEX.PROCESS_TEMPLATE_MEASURE")
        {
        }

        protected ProcessTemplateMeasureEntity(string DataName) : base(DataName)
        {
        }

        protected ProcessTemplateMeasureEntity(ObjectDefinition od, Partition apartment, object pkValue) : base(od, apartment, pkValue)
        {
        }

        // конструктор для восстановления данных через сериализацию/десериализацию
        protected ProcessTemplateMeasureEntity(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// Returns this type for a given definition, partition and key value, so the casts in the
        /// properties apply to records built here.
        /// </summary>
        protected override EntityNamespace.EntityLookup CreateInstance(ObjectDefinition od, Partition apartment, object pkValue)
        {
            return new ProcessTemplateMeasureEntity(od, apartment, pkValue);
        }

        /// <summary>
        /// Only the data name reaches the new instance; field values are not carried over.
        /// </summary>
        protected override EntityNamespace.EntityLookup CloneEmpty()
        {
            return new ProcessTemplateMeasureEntity(base.GetDataName());
        }

#region Поля класса

        public EntityId ProcessTemplateMeasureId
        {
            get { return (EntityId)Fields()["ProcessTemplateMeasureID"]; }
        }

        public ProcessTemplateEntity ProcessTemplate
        {
            get { return (ProcessTemplateEntity)Fields()["ProcessTemplate"].Value; }
            set { Fields()["ProcessTemplate"].SetValue(value); }
        }

        /// <summary>
        /// The value stored under the Entities key is read and written as a DocumentKind.
        /// </summary>
        public DocumentKind Entities
        {
            get { return (DocumentKind)Fields()["Entities"].Value; }
            set { Fields()["Entities"].SetValue(value); }
        }

#endregion

#region Ключи

        /// <summary>
        /// The key strings match the ones the properties pass to Fields(), including the upper-case
        /// ID.
        /// </summary>
        public static readonly EntityKey ProcessTemplateMeasureIdField = new EntityKey("ProcessTemplateMeasureID");
        public static readonly EntityKey ProcessTemplateField = new EntityKey("ProcessTemplate");
        public static readonly EntityKey EntitiesField = new EntityKey("Entities");

#endregion



    }
}
