/*
 * Tells a ModelContext which entity class goes with each GALMEMEX data name, through one
 * LoadModelClass call per name in a single static method. Every data name in the list is distinct
 * and appears once. The method only pairs strings with types and reads no data. Most types are
 * written without a namespace, while four are qualified with MeasureAttachments, App.StageReports,
 * DocumentAttachmentEntities or Reporting, so adding an entity can mean adding a namespace too.
 */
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
		public static void RegisterEntities(ModelContext model)
		{
			// MO and ORGANIZATION map to separate classes, yet ServerClock queries the GALMEMEX.MO
			// name using OrganizationEntity keys, so renaming or remapping either entry can affect
			// that lookup.
			model.LoadModelClass("GALMEMEX.MO", typeof(MoEntity));
			model.LoadModelClass("GALMEMEX.ORGANIZATION", typeof(OrganizationEntity));
			model.LoadModelClass("GALMEMEX.TFOMS", typeof(TfomsEntity));
			model.LoadModelClass("GALMEMEX.TFOMS_BRANCH", typeof(TfomsBranchEntity));
			model.LoadModelClass("GALMEMEX.TFOMS_MO", typeof(TfomsMoEntity));
			model.LoadModelClass("GALMEMEX.EQUIPMENT_STANDARD", typeof(EquipmentStandardEntity));
			model.LoadModelClass("GALMEMEX.EQUIPMENT_STANDARD_SPECIALITY", typeof(EquipmentStandardSpecialityEntity));
			model.LoadModelClass("GALMEMEX.EQUIPMENT_TYPE", typeof(EquipmentTypeEntity));
			model.LoadModelClass("GALMEMEX.HEALTHCARE_PROTOCOL", typeof(HealthcareProtocolEntity));
			model.LoadModelClass("GALMEMEX.MEDICAL_POSITION", typeof(MedicalPositionEntity));
			model.LoadModelClass("GALMEMEX.MEDICAL_SPECIALITY", typeof(MedicalSpecialityEntity));
			model.LoadModelClass("GALMEMEX.PERSON", typeof(PersonEntity));
			model.LoadModelClass("GALMEMEX.MEDICAL_STAFF", typeof(MedicalStaffEntity));
			model.LoadModelClass("GALMEMEX.MEDICAL_STAFF_POSITION", typeof(MedicalStaffPositionEntity));
			model.LoadModelClass("GALMEMEX.MEDICAL_STAFF_SPECIALITY", typeof(MedicalStaffSpecialityEntity));
			model.LoadModelClass("GALMEMEX.MEASURE", typeof(MeasureEntity));
			model.LoadModelClass("GALMEMEX.MEASURE_COFINANCE", typeof(MeasureCofinanceEntity));
			model.LoadModelClass("GALMEMEX.MEASURE_EQUIPMENT", typeof(MeasureEquipmentEntity));
			model.LoadModelClass("GALMEMEX.MEASURE_EQUIPMENT_BUY", typeof(MeasureEquipmentBuyEntity));
			model.LoadModelClass("GALMEMEX.MEASURE_EQUIPMENT_REPAIR", typeof(MeasureEquipmentRepairEntity));
			model.LoadModelClass("GALMEMEX.MEASURE_PERSONNEL_EDUCATION", typeof(MeasurePersonnelEducationEntity));
			model.LoadModelClass("GALMEMEX.MEASURE_EQUIPMENT_STANDARD", typeof(MeasureEquipmentStandardEntity));
			// This and a few other entries use types from other namespaces; the data name must
			// stay identical to the one each entity passes to its base constructor, as
			// DocumentAttachment does with GALMEMEX.DOCUMENT_ATTACHMENT.
			model.LoadModelClass("GALMEMEX.MEASURE_ATTACHMENT", typeof(MeasureAttachments.MeasureAttachment));
			model.LoadModelClass("GALMEMEX.PROCESS_STAGE_GROUP", typeof(ProcessStageGroupEntity));
			model.LoadModelClass("GALMEMEX.PROCESS_STAGE", typeof(ProcessStageEntity));
			model.LoadModelClass("GALMEMEX.PROCESS_STAGE_MEASURE", typeof(ProcessStageMeasureEntity));
			model.LoadModelClass("GALMEMEX.PROCESS_TEMPLATE", typeof(ProcessTemplateEntity));
			model.LoadModelClass("GALMEMEX.PROCESS_TEMPLATE_MEASURE", typeof(ProcessTemplateMeasureEntity));
			model.LoadModelClass("GALMEMEX.STAGE_TEMPLATE", typeof(StageTemplateEntity));
			model.LoadModelClass("GALMEMEX.STAGE", typeof(StageEntity));
			// DocumentAttachment.Document casts its field value to DocumentEntity, so this mapping
			// and that cast have to name the same class.
			model.LoadModelClass("GALMEMEX.DOCUMENT", typeof(DocumentEntity));
			model.LoadModelClass("GALMEMEX.STAGE_DOCUMENT", typeof(StageDocumentEntity));
			// Qualified with App.StageReports because this entity lives outside the namespaces
			// used by the unqualified entries.
			model.LoadModelClass("GALMEMEX.STAGE_REPORT", typeof(App.StageReports.StageReportEntity));
			model.LoadModelClass("GALMEMEX.DOCUMENT_ATTACHMENT", typeof(DocumentAttachmentEntities.DocumentAttachment));
			model.LoadModelClass("GALMEMEX.REPORT_CREATE_HISTORY", typeof(ReportCreateHistoryEntity));
			// The last entry is qualified with Reporting, and its type name carries no Entity
			// suffix.
			model.LoadModelClass("GALMEMEX.REPORT_CREATE_FILE", typeof(Reporting.ReportCreateFile));
		}
	}
}
