/*
 * Exposes one stage measure record through typed properties over named fields kept by the base
 * entity. Cost and Volume return the cost field objects themselves. ProcessStage and Measure
 * unwrap the linked records on read and write them back through SetValue. The constructors and
 * overrides follow the other entity types, so loaded, empty or deserialized instances come back as
 * this type.
 */
using System;
using App.Process.Stage;
using Entities;
using Measures;

namespace App.ProcessStageMeasures
{
    /// <summary>
    /// Measure recorded for one process stage, stored under GALMEMEX.PROCESS_STAGE_MEASURE. The key
    /// strings must match that definition.
    /// </summary>
    [Serializable]
    public class ProcessStageMeasureEntity : EntityBase
    {
        public ProcessStageMeasureEntity() : base("GALMEMEX.PROCESS_STAGE_MEASURE")
        {
        }

        protected ProcessStageMeasureEntity(string DataName) : base(DataName)
        {
        }

        protected ProcessStageMeasureEntity(ObjectDefinition od, Partition apartment, object pkValue) : base(od, apartment, pkValue)
        {
        }

        // конструктор для восстановления данных через сериализацию/десериализацию
        protected ProcessStageMeasureEntity(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// Gives back this subclass for a definition, partition and key, so the casts in the
        /// properties below hold on records made through it.
        /// </summary>
        protected override EntityNamespace.EntityLookup CreateInstance(ObjectDefinition od, Partition apartment, object pkValue)
        {
            return new ProcessStageMeasureEntity(od, apartment, pkValue);
        }

        /// <summary>
        /// Copies only the data name into the new instance.
        /// </summary>
        protected override EntityNamespace.EntityLookup CloneEmpty()
        {
            return new ProcessStageMeasureEntity(base.GetDataName());
        }

#region Поля класса

        public EntityId ProcessStageMeasureId
        {
            get { return (EntityId)Fields()["ProcessStageMeasureID"]; }
        }

        public CostValue Cost
        {
            get { return (CostValue)Fields()["Cost"]; }
        }

        /// <summary>
        /// Volume is read as a cost value under its own key, so it has the same type as Cost but a
        /// separate field.
        /// </summary>
        public CostValue Volume
        {
            get { return (CostValue)Fields()["Volume"]; }
        }

        public ProcessStageEntity ProcessStage
        {
            get { return (ProcessStageEntity)Fields()["ProcessStage"].Value; }
            set { Fields()["ProcessStage"].SetValue(value); }
        }

        public MeasureEntity Measure
        {
            get { return (MeasureEntity)Fields()["Measure"].Value; }
            set { Fields()["Measure"].SetValue(value); }
        }

#endregion

#region Ключи

        /// <summary>
        /// As in the getter above, the ID suffix in the key text is upper-case.
        /// </summary>
        public static readonly EntityKey ProcessStageMeasureIdField = new EntityKey("ProcessStageMeasureID");
        public static readonly EntityKey CostField = new EntityKey("Cost");
        public static readonly EntityKey ProcessStageField = new EntityKey("ProcessStage");
        public static readonly EntityKey MeasureField = new EntityKey("Measure");
        public static readonly EntityKey ProcessStageGroupField = new EntityKey("ProcessStageGroup");

#endregion



    }
}
