/*
 * Process stage record holding an id, a creation time, links to a stage template, the creating
 * user and a stage group, and a collection of stage measures. Scalar and collection fields are
 * returned as the field objects themselves, while each link is read from the field's Value and
 * written through SetValue. Static EntityKey members name all six fields with the same strings the
 * accessors use. CreateInstance and CloneEmpty let the base produce fresh stage instances, the
 * empty clone keeping the current data name.
 */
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

        /// <summary>
        /// Binds the stage to an object definition, partition and primary key value; CreateInstance
        /// is what calls it here.
        /// </summary>
        protected ProcessStageEntity(ObjectDefinition od, Partition apartment, object pkValue) : base(od, apartment, pkValue) {
        }

        /// <summary>
        /// Deserialization constructor; the base rebuilds all state from the serialization info.
        /// </summary>
        protected ProcessStageEntity(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) {
        }

        protected override EntityNamespace.EntityLookup CreateInstance(ObjectDefinition od, Partition apartment, object pkValue) {
            return new ProcessStageEntity(od, apartment, pkValue);
        }

        protected override EntityNamespace.EntityLookup CloneEmpty() {
            return new ProcessStageEntity(base.GetDataName());
        }

        public EntityId ProcessStageId() {
            return (EntityId)base.Fields()["ProcessStageID"];
        }

        public DateValue CreatedDateTime() {
            // Returned as the DateValue field object; no setter is defined here, so changes go
            // through that object.
            return (DateValue)base.Fields()["CreatedDateTime"];
        }

        public StageTemplates.StageTemplateEntity StageTemplate() {
            return (StageTemplates.StageTemplateEntity)base.Fields()["StageTemplate"].Value;
        }

        public void SetStageTemplate(StageTemplates.StageTemplateEntity value) {
            base.Fields()["StageTemplate"].SetValue(value);
        }

        public UserLink CreatedUser() {
            // UserLink is read through Value like the entity links, so an unset link yields null.
            return (UserLink)base.Fields()["CreatedUser"].Value;
        }

        public void SetCreatedUser(UserLink value) {
            base.Fields()["CreatedUser"].SetValue(value);
        }

        public App.ProcessStageGroups.ProcessStageGroupEntity ProcessStageGroup() {
            return (App.ProcessStageGroups.ProcessStageGroupEntity)base.Fields()["ProcessStageGroup"].Value;
        }

        public void SetProcessStageGroup(App.ProcessStageGroups.ProcessStageGroupEntity value) {
            base.Fields()["ProcessStageGroup"].SetValue(value);
        }

        public EntityCollection ProcessStageMeasures() {
            // The collection is cast from the field entry itself rather than its Value, so callers
            // get the object held in this stage's field map.
            return (EntityCollection)base.Fields()["ProcessStageMeasures"];
        }

        /// <summary>
        /// Key spells "ID" in capitals to match the getter's indexer string.
        /// </summary>
        public static readonly EntityKey ProcessStageIdName = new EntityKey("ProcessStageID");

        public static readonly EntityKey CreatedDateTimeName = new EntityKey("CreatedDateTime");

        public static readonly EntityKey StageTemplateName = new EntityKey("StageTemplate");

        public static readonly EntityKey CreatedUserName = new EntityKey("CreatedUser");

        public static readonly EntityKey ProcessStageGroupName = new EntityKey("ProcessStageGroup");

        public static readonly EntityKey ProcessStageMeasuresName = new EntityKey("ProcessStageMeasures");
    }
}
