namespace App.Measures.PersonnelEducation {
    [System.Serializable]
    public class MeasurePersonnelEducationEntity : global::Measures.MeasureEntity {
        public MeasurePersonnelEducationEntity() : base("GALMEMEX.MEASURE_PERSONNEL_EDUCATION") {
        }

        protected MeasurePersonnelEducationEntity(string DataName) : base(DataName) {
        }

        protected MeasurePersonnelEducationEntity(ObjectDefinition od, Partition apartment, object pkValue) : base(od, apartment, pkValue) {
        }

        protected MeasurePersonnelEducationEntity(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) {
        }

        /// <summary>
        /// Factory override so the base measure lookup produces this education type.
        /// </summary>
        protected override EntityNamespace.EntityLookup CreateInstance(ObjectDefinition od, Partition apartment, object pkValue) {
            return new MeasurePersonnelEducationEntity(od, apartment, pkValue);
        }

        /// <summary>
        /// Keeps GetDataName rather than the default name, so empty copies of subclasses stay bound
        /// to their own data.
        /// </summary>
        protected override EntityNamespace.EntityLookup CloneEmpty() {
            return new MeasurePersonnelEducationEntity(base.GetDataName());
        }

        [System.Runtime.CompilerServices.SpecialName]
        public TextValue get_EducationProgram() {
            // Scalar getters cast the field object straight from the field collection. A field of
            // another type throws InvalidCastException here.
            return (TextValue)(object)base.Fields()["EducationProgram"];
        }

        [System.Runtime.CompilerServices.SpecialName]
        public CodeValue get_EducationProgramDuration() {
            return (CodeValue)(object)base.Fields()["EducationProgramDuration"];
        }

        [System.Runtime.CompilerServices.SpecialName]
        public CreateOutcome get_DurationType() {
            return (CreateOutcome)(object)base.Fields()["DurationType"];
        }

        [System.Runtime.CompilerServices.SpecialName]
        public App.Staff.MedicalStaffEntity get_MedicalStaff() {
            // Linked entities come from the field's Value. If Value is null, the cast yields null
            // rather than throwing.
            return (App.Staff.MedicalStaffEntity)(object)base.Fields()["MedicalStaff"].Value;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void set_MedicalStaff(App.Staff.MedicalStaffEntity value) {
            // The setter stores through SetValue on the existing field rather than swapping the
            // field entry.
            base.Fields()["MedicalStaff"].SetValue((object)value);
        }

        [System.Runtime.CompilerServices.SpecialName]
        public MedicalSpecialityEntity get_NewMedicalSpeciality() {
            return (MedicalSpecialityEntity)(object)base.Fields()["NewMedicalSpeciality"].Value;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void set_NewMedicalSpeciality(MedicalSpecialityEntity value) {
            base.Fields()["NewMedicalSpeciality"].SetValue((object)value);
        }

        [System.Runtime.CompilerServices.SpecialName]
        public MedicalPositionEntity get_MedicalPosition() {
            return (MedicalPositionEntity)(object)base.Fields()["MedicalPosition"].Value;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void set_MedicalPosition(MedicalPositionEntity value) {
            base.Fields()["MedicalPosition"].SetValue((object)value);
        }

        /// <summary>
        /// Callers can address fields by these keys. Each string must equal the literal used in the
        /// matching getter or setter, or the two will point at different fields.
        /// </summary>
        public static readonly EntityKey EducationProgramName = new EntityKey("EducationProgram");

        public static readonly EntityKey EducationProgramDurationName = new EntityKey("EducationProgramDuration");

        public static readonly EntityKey DurationTypeName = new EntityKey("DurationType");

        public static readonly EntityKey MedicalStaffName = new EntityKey("MedicalStaff");

        public static readonly EntityKey NewMedicalSpecialityName = new EntityKey("NewMedicalSpeciality");

        public static readonly EntityKey MedicalPositionName = new EntityKey("MedicalPosition");
    }
}
