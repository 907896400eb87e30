/*
 * Personnel education measure, extending the base measure entity with an education program, its
 * duration and duration type, and links to a medical staff member, a new medical speciality and a
 * medical position. Text, code and outcome fields are returned as the field objects themselves, so
 * callers read or change their contents through those objects. The three links are read from the
 * field's Value and written with SetValue. Static EntityKey members repeat the six key strings,
 * and the CreateInstance and CloneEmpty overrides keep base-created instances of this class.
 */
namespace App.Measures.PersonnelEducation {
    [System.Serializable]
    public class MeasurePersonnelEducationEntity : global::Measures.MeasureEntity {
        public MeasurePersonnelEducationEntity() : base("GALMEMEX.MEASURE_PERSONNEL_EDUCATION") {
        }

        /// <summary>
        /// Lets a subclass bind to its own data name while reusing these fields.
        /// </summary>
        protected MeasurePersonnelEducationEntity(string DataName) : base(DataName) {
        }

        protected MeasurePersonnelEducationEntity(ObjectDefinition od, Partition apartment, object pkValue) : base(od, apartment, pkValue) {
        }

        protected MeasurePersonnelEducationEntity(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) {
        }

        protected override EntityNamespace.EntityLookup CreateInstance(ObjectDefinition od, Partition apartment, object pkValue) {
            return new MeasurePersonnelEducationEntity(od, apartment, pkValue);
        }

        protected override EntityNamespace.EntityLookup CloneEmpty() {
            return new MeasurePersonnelEducationEntity(base.GetDataName());
        }

        public TextValue EducationProgram() {
            return (TextValue)base.Fields()["EducationProgram"];
        }

        public CodeValue EducationProgramDuration() {
            // The duration is held as a CodeValue field, separate from DurationType; this class
            // reads the two independently.
            return (CodeValue)base.Fields()["EducationProgramDuration"];
        }

        public CreateOutcome DurationType() {
            // The field under this key is cast to CreateOutcome as it stands; a field of another
            // type throws InvalidCastException.
            return (CreateOutcome)base.Fields()["DurationType"];
        }

        public App.Staff.MedicalStaffEntity MedicalStaff() {
            return (App.Staff.MedicalStaffEntity)base.Fields()["MedicalStaff"].Value;
        }

        public void SetMedicalStaff(App.Staff.MedicalStaffEntity value) {
            base.Fields()["MedicalStaff"].SetValue(value);
        }

        public MedicalSpecialityEntity NewMedicalSpeciality() {
            // Returns null when no speciality is linked, since a null Value passes the cast.
            return (MedicalSpecialityEntity)base.Fields()["NewMedicalSpeciality"].Value;
        }

        public void SetNewMedicalSpeciality(MedicalSpecialityEntity value) {
            base.Fields()["NewMedicalSpeciality"].SetValue(value);
        }

        public MedicalPositionEntity MedicalPosition() {
            return (MedicalPositionEntity)base.Fields()["MedicalPosition"].Value;
        }

        public void SetMedicalPosition(MedicalPositionEntity value) {
            base.Fields()["MedicalPosition"].SetValue(value);
        }

        /// <summary>
        /// Key strings match the getter indexers one for one; renaming a field means changing both.
        /// </summary>
        public static readonly EntityKey EducationProgramName = new EntityKey("EducationProgram");

        public static readonly EntityKey EducationProgramDurationName = new EntityKey("EducationProgramDuration");

        public static readonly EntityKey DurationTypeName = new EntityKey("DurationType");

        public static readonly EntityKey MedicalStaffName = new EntityKey("MedicalStaff");

        public static readonly EntityKey NewMedicalSpecialityName = new EntityKey("NewMedicalSpeciality");

        public static readonly EntityKey MedicalPositionName = new EntityKey("MedicalPosition");
    }
}
