namespace App.Process.Stage {
    [System.Serializable]
    public class ProcessStageEntity : Entities.EntityBase {
        /// <summary>
        /// The default constructor binds the stage to the GALMEMEX.PROCESS_STAGE data name.
        /// </summary>
        public ProcessStageEntity() : base("GALMEMEX.PROCESS_STAGE") {
        }

        protected ProcessStageEntity(string DataName) : base(DataName) {
        }

        protected ProcessStageEntity(ObjectDefinition od, Partition apartment, object pkValue) : base(od, apartment, pkValue) {
        }

        protected ProcessStageEntity(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) {
        }

        /// <summary>
        /// Returns this type, so stages built by the base lookup are ProcessStageEntity instances.
        /// </summary>
        protected override EntityNamespace.EntityLookup CreateInstance(ObjectDefinition od, Partition apartment, object pkValue) {
            return new ProcessStageEntity(od, apartment, pkValue);
        }

        /// <summary>
        /// The empty copy keeps the current data name, not the default one.
        /// </summary>
        protected override EntityNamespace.EntityLookup CloneEmpty() {
            return new ProcessStageEntity(base.GetDataName());
        }

        [System.Runtime.CompilerServices.SpecialName]
        public EntityId ProcessStageId() {
            // The primary key field is spelled ProcessStageID, matching ProcessStageIdName.
            return (EntityId)(object)base.Fields()["ProcessStageID"];
        }

        [System.Runtime.CompilerServices.SpecialName]
        public DateValue CreatedDateTime() {
            return (DateValue)(object)base.Fields()["CreatedDateTime"];
        }

        [System.Runtime.CompilerServices.SpecialName]
        public StageTemplates.StageTemplateEntity get_StageTemplate() {
            return (StageTemplates.StageTemplateEntity)(object)base.Fields()["StageTemplate"].Value;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void set_StageTemplate(StageTemplates.StageTemplateEntity value) {
            base.Fields()["StageTemplate"].SetValue((object)value);
        }

        [System.Runtime.CompilerServices.SpecialName]
        public UserLink get_CreatedUser() {
            // CreatedUser holds a UserLink. Like the other links, it is read through Value.
            return (UserLink)(object)base.Fields()["CreatedUser"].Value;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void set_CreatedUser(UserLink value) {
            base.Fields()["CreatedUser"].SetValue((object)value);
        }

        [System.Runtime.CompilerServices.SpecialName]
        public App.ProcessStageGroups.ProcessStageGroupEntity get_ProcessStageGroup() {
            return (App.ProcessStageGroups.ProcessStageGroupEntity)(object)base.Fields()["ProcessStageGroup"].Value;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void set_ProcessStageGroup(App.ProcessStageGroups.ProcessStageGroupEntity value) {
            base.Fields()["ProcessStageGroup"].SetValue((object)value);
        }

        [System.Runtime.CompilerServices.SpecialName]
        public EntityCollection ProcessStageMeasures() {
            // The measures collection is the field object itself, not its Value. Changes made
            // through it act on the collection stored in this entity's fields.
            return (EntityCollection)(object)base.Fields()["ProcessStageMeasures"];
        }

        public static readonly EntityKey ProcessStageIdName = new EntityKey("ProcessStageID");

        public static readonly EntityKey CreatedDateTimeName = new EntityKey("CreatedDateTime");

        public static readonly EntityKey StageTemplateName = new EntityKey("StageTemplate");

        public static readonly EntityKey CreatedUserName = new EntityKey("CreatedUser");

        public static readonly EntityKey ProcessStageGroupName = new EntityKey("ProcessStageGroup");

        public static readonly EntityKey ProcessStageMeasuresName = new EntityKey("ProcessStageMeasures");
    }
}
