/*
 * Adds checks and stamps that run before an entity is saved by the "Save" process. In the Before
 * phase it stamps a report's sign time and refuses to save a group or stage document whose stored
 * group is already closed. When a group is being closed, it records who closed it and marks the
 * measures on final stages as finished. Every other phase is passed to the base handler.
 */
using System;
using System.Collections.Generic;
using VCLib.Common;
using VCLib.Entities;

namespace Processes.Save
{
    class SaveProcessHandler : ProcessHandler
    {
        /// <summary>
        /// Keeps the base handler's commands and adds "Save" with no parameter info.
        /// </summary>
        public override List<CommandInfo> GetProcesses()
        {
            List<CommandInfo> commands = base.GetProcesses();
            commands.Add(new CommandInfo("Save", null));
            return commands;
        }

        public override void HandleStage(ProcessStage phase, VCLib.Common.Process process, VCLib.Common.ProcessOutput output)
        {
            // The Before phase is not forwarded to the base handler; only the other phases are.
            if (phase == ProcessStage.Before)
            {
                switch (process.Object)
                {
                    case StageReportEntity report:
                        {
                            report.SignReportedTime().SetValue(DateTime.Now);
                            break;
                        }
                    case ProcessStageGroupEntity group:
                        {
                            if (!group.IsNew())
                            {
                                // The stored group is read by id with only IsClosed selected, so
                                // the check uses the saved value: an already closed group rejects
                                // any save, while a group being closed in this save passes because
                                // its stored flag is still false.
                                var storedGroup = (ProcessStageGroupEntity) EntityLookup.ReadEntity("GALMEMEX.PROCESS_STAGE_GROUP", group.GetId());
                                storedGroup.ApplySelection(new ItemFilter(ProcessStageGroupEntity.IsClosedField));
                                storedGroup.Load();
                                if (storedGroup.IsClosed.IsTrue())
                                    throw new Exception("Сохранение невозможно! Этап закрыт.");

                                // Closing data is filled only when the flag was switched to true
                                // in this save, not on every save of a closed group.
                                if (group.IsClosed.IsChanged() && group.IsClosed.IsTrue()) //Если нужно закрвывать, значит эта какие то данные и их нужно подготовить
                                {
                                    group.DateEnd.SetValue(DateTime.Now.Date);
                                    group.ClosedUser = (UserLink)UserContext.Current().GetEntity();

                                    PrepareClosing(group);
                                }
                            }
                            else if (group.IsClosed.IsTrue())
                            {
                                PrepareClosing(group);
                            }
                            break;
                        }
                    case StageDocumentEntity document:
                        {
                            if (!document.IsNew())
                            {
                                // The closed flag is checked through the document's group, loaded
                                // on a copy rather than on the document being saved.
                                StageDocumentEntity storedDocument = EntityHelper.CreateCopy<StageDocumentEntity>(document);
                                storedDocument.ApplySelection(new ItemFilter(new PropertyPath(new PathElement[] { StageDocumentEntity.ProcessStageGroupField, ProcessStageGroupEntity.IsClosedField })));
                                storedDocument.Load();
                                if (storedDocument.ProcessStageGroup.IsClosed.IsTrue())
                                    throw new Exception("Сохранение невозможно! Документ закрыт.");
                            }
                            break;
                        }
                }
            }
            else
                base.HandleStage(phase, process, output);
        }

        private static void PrepareClosing(ProcessStageGroupEntity group)
        {
            // The selection is cleared first, then the listed paths are added. Every group loads
            // each stage template's next stage, and stored groups also load each measure's start
            // stage template.
            group.ApplySelection(new ItemFilter());
            if (!group.IsNew())
                group.Fields().Add(new PropertyPath(new PathElement[] { ProcessStageGroupEntity.ProcessStagesField, ProcessStageEntity.ProcessStageMeasuresName, ProcessStageMeasureEntity.MeasureField, MeasureEntity.StartStageTemplateName }));

            group.Fields().Add(new PropertyPath(new PathElement[] { ProcessStageGroupEntity.ProcessStagesField, ProcessStageEntity.StageTemplateName, StageTemplateEntity.NextStageProperty }));
            group.Load(false);

            foreach (ProcessStageEntity stage in group.ProcessStages)
            {
                // A stage whose template has no next stage is final, and every measure on it is
                // marked finished; with stages A (next B) and B (no next), only B's measures
                // become finished.
                if (stage.StageTemplate().GetReference(StageTemplateEntity.NextStageProperty) == null)
                {
                    foreach (ProcessStageMeasureEntity stageMeasure in stage.ProcessStageMeasures())
                        stageMeasure.Measure.IsFinished.SetValue(true);
                }
            }
        }
    }
}
