/*
 * Gives typed access to a stage-template record that ties a stage index to a process template and
 * a stage. Scalar fields come back as the cast Fields() entry. The linked process template and
 * stage are read from the entry's Value and written with SetValue. The overridden factories make
 * the base produce and clone this concrete type.
 */
namespace StageTemplates
{
    [global::System.Serializable]
    public class StageTemplateEntity : Entities.EntityBase
    {
        /// <summary>
        /// Each key string must stay identical to the literal its accessor indexes, because the
        /// accessors use the literals, not these constants.
        /// </summary>
        public static readonly EntityKey StageTemplateIdProperty = new EntityKey("StageTemplateID");
        public static readonly EntityKey StageIndexProperty = new EntityKey("StageIndex");
        public static readonly EntityKey ProcessTemplateProperty = new EntityKey("ProcessTemplate");
        public static readonly EntityKey NextStageProperty = new EntityKey("NextStage");
        public static readonly EntityKey StageProperty = new EntityKey("Stage");

        public StageTemplateEntity() : base("GALMEMEX.STAGE_TEMPLATE")
        {
        }

        protected StageTemplateEntity(string DataName) : base(DataName)
        {
        }

        protected StageTemplateEntity(ObjectDefinition od, Partition apartment, object pkValue) : base(od, apartment, pkValue)
        {
        }

        protected StageTemplateEntity(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }

        protected override EntityNamespace.EntityLookup CreateInstance(ObjectDefinition od, Partition apartment, object pkValue)
        {
            return new StageTemplateEntity(od, apartment, pkValue);
        }

        protected override EntityNamespace.EntityLookup CloneEmpty()
        {
            // Passing GetDataName keeps the clone on the same data name as the source, even one
            // set through the protected constructor.
            return new StageTemplateEntity(base.GetDataName());
        }


        /// <summary>
        /// Первичный ключ
        /// </summary>
        public EntityId StageTemplateId()
        {
            return (EntityId)(this.Fields()["StageTemplateID"]);
        }

        public CodeValue StageIndex()
        {
            // Returns the cast field entry, not a plain number or string, in the same way as the
            // other scalar accessors.
            return (CodeValue)(this.Fields()["StageIndex"]);
        }

        public App.ProcessTemplates.ProcessTemplateEntity ProcessTemplate()
        {
            // Casts Value, so a stored object of another type throws InvalidCastException instead
            // of yielding null.
            return (App.ProcessTemplates.ProcessTemplateEntity)(this.Fields()["ProcessTemplate"].Value);
        }

        public void ProcessTemplate(App.ProcessTemplates.ProcessTemplateEntity value)
        {
            this.Fields()["ProcessTemplate"].SetValue(value);
        }

        public Stages.StageEntity Stage()
        {
            return (Stages.StageEntity)(this.Fields()["Stage"].Value);
        }

        public void Stage(Stages.StageEntity value)
        {
            this.Fields()["Stage"].SetValue(value);
        }
    }
}
