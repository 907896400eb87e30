using VCLib.Common;

namespace EntityRegistration
{
	/// <summary>
	/// Функции для работы с моделью данных НСИ
	/// </summary>
	public static class EntityRegistry
	{
		/// <summary>
		/// Maps each GALMEMEX data name to its entity class so loaded rows are created as that type.
		/// </summary>
		public static void RegisterEntities(ModelContext appart)
		{
			appart.LoadModelClass("GALMEMEX.MO", typeof(MoEntity));
			appart.LoadModelClass("GALMEMEX.ORGANIZATION", typeof(OrganizationEntity));
			appart.LoadModelClass("GALMEMEX.TFOMS", typeof(TfomsEntity));
			appart.LoadModelClass("GALMEMEX.TFOMS_BRANCH", typeof(TfomsBranchEntity));
			appart.LoadModelClass("GALMEMEX.TFOMS_MO", typeof(TfomsMoEntity));
			appart.LoadModelClass("GALMEMEX.EQUIPMENT_STANDARD", typeof(EquipmentStandardEntity));
			appart.LoadModelClass("GALMEMEX.EQUIPMENT_STANDARD_SPECIALITY", typeof(EquipmentStandardSpecialityEntity));
			appart.LoadModelClass("GALMEMEX.EQUIPMENT_TYPE", typeof(EquipmentTypeEntity));
			appart.LoadModelClass("GALMEMEX.HEALTHCARE_PROTOCOL", typeof(HealthcareProtocolEntity));
			appart.LoadModelClass("GALMEMEX.MEDICAL_POSITION", typeof(MedicalPositionEntity));
			appart.LoadModelClass("GALMEMEX.MEDICAL_SPECIALITY", typeof(MedicalSpecialityEntity));
			appart.LoadModelClass("GALMEMEX.PERSON", typeof(PersonEntity));
			appart.LoadModelClass("GALMEMEX.MEDICAL_STAFF", typeof(MedicalStaffEntity));
			appart.LoadModelClass("GALMEMEX.MEDICAL_STAFF_POSITION", typeof(MedicalStaffPositionEntity));
			appart.LoadModelClass("GALMEMEX.MEDICAL_STAFF_SPECIALITY", typeof(MedicalStaffSpecialityEntity));
			appart.LoadModelClass("GALMEMEX.MEASURE", typeof(MeasureEntity));
			appart.LoadModelClass("GALMEMEX.MEASURE_COFINANCE", typeof(MeasureCofinanceEntity));
			appart.LoadModelClass("GALMEMEX.MEASURE_EQUIPMENT", typeof(MeasureEquipmentEntity));
			appart.LoadModelClass("GALMEMEX.MEASURE_EQUIPMENT_BUY", typeof(MeasureEquipmentBuyEntity));
			appart.LoadModelClass("GALMEMEX.MEASURE_EQUIPMENT_REPAIR", typeof(MeasureEquipmentRepairEntity));
			appart.LoadModelClass("GALMEMEX.MEASURE_PERSONNEL_EDUCATION", typeof(MeasurePersonnelEducationEntity));
			appart.LoadModelClass("GALMEMEX.MEASURE_EQUIPMENT_STANDARD", typeof(MeasureEquipmentStandardEntity));
			// This and a few other entries use types from other namespaces; the data name must
			// stay identical to the one each entity passes to its base constructor, as
			// DocumentAttachment does with GALMEMEX.DOCUMENT_ATTACHMENT.
			appart.LoadModelClass("GALMEMEX.MEASURE_ATTACHMENT", typeof(MeasureAttachments.MeasureAttachment));
			appart.LoadModelClass("GALMEMEX.PROCESS_STAGE_GROUP", typeof(ProcessStageGroupEntity));
			appart.LoadModelClass("GALMEMEX.PROCESS_STAGE", typeof(ProcessStageEntity));
			appart.LoadModelClass("GALMEMEX.PROCESS_STAGE_MEASURE", typeof(ProcessStageMeasureEntity));
			appart.LoadModelClass("GALMEMEX.PROCESS_TEMPLATE", typeof(ProcessTemplateEntity));
			appart.LoadModelClass("GALMEMEX.PROCESS_TEMPLATE_MEASURE", typeof(ProcessTemplateMeasureEntity));
			appart.LoadModelClass("GALMEMEX.STAGE_TEMPLATE", typeof(StageTemplateEntity));
			appart.LoadModelClass("GALMEMEX.STAGE", typeof(StageEntity));
			// Registered before DocumentAttachment, whose Document property casts its stored value
			// to DocumentEntity.
			appart.LoadModelClass("GALMEMEX.DOCUMENT", typeof(DocumentEntity));
			appart.LoadModelClass("GALMEMEX.STAGE_DOCUMENT", typeof(StageDocumentEntity));
			appart.LoadModelClass("GALMEMEX.STAGE_REPORT", typeof(App.StageReports.StageReportEntity));
			appart.LoadModelClass("GALMEMEX.DOCUMENT_ATTACHMENT", typeof(DocumentAttachmentEntities.DocumentAttachment));
			appart.LoadModelClass("GALMEMEX.REPORT_CREATE_HISTORY", typeof(ReportCreateHistoryEntity));
			appart.LoadModelClass("GALMEMEX.REPORT_CREATE_FILE", typeof(Reporting.ReportCreateFile));
		}
	}
}
