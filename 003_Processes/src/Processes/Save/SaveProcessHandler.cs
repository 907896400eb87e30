using System;
using System.Collections.Generic;
using VCLib.Common;
using VCLib.Entities;

namespace Processes.Save
{
    class SaveProcessHandler : ProcessHandlerBase
    {
        public override List<ProcessCommand> GetCommands()
        {
            List<ProcessCommand> commands = base.GetCommands();
            commands.Add(new ProcessCommand("Save", null));
            return commands;
        }

        /// <summary>
        /// Only the Before phase carries custom checks and stamping; every other phase goes to the
        /// base handler unchanged.
        /// </summary>
        public override void Execute(ProcessPhase phase, VCLib.Common.Process process, VCLib.Common.ProcessOutput output)
        {
            if (phase == ProcessPhase.Before)
            {
                switch (process.Object)
                {
                    case StageReport report:
                        {
                            report.SignReportedTime().SetDateTime(DateTime.Now);
                            break;
                        }
                    case ProcessStageGroup group:
                        {
                            if (!group.IsNew())
                            {
                                // The stored record is read fresh by id, so a client that sends
                                // Closed as false cannot reopen a group that is already closed.
                                var processStageGroup = (ProcessStageGroup) EntityObject.GetById("GALMEMEX.PROCESS_STAGE_GROUP", group.GetId());
                                processStageGroup.SetLoadParams(new LoadParams((QueryPath)ProcessStageGroup.TypePath));
                                processStageGroup.Load();
                                if (processStageGroup.Closed().GetBool())
                                    throw new Exception("Сохранение невозможно! Этап закрыт.");

                                // Closing data is stamped only on the save where Closed changes to
                                // true; later saves of a closed group never reach this point
                                // because of the check above.
                                if (group.Closed().IsChanged() && group.Closed().GetBool()) //Если нужно закрвывать, значит эта какие то данные и их нужно подготовить
                                {
                                    // The closing date keeps only the day part, while report times
                                    // keep the full clock time.
                                    group.ClosedDate().SetDateTime(DateTime.Now.Date);
                                    group.SetClosedBy((User)UserContext.Current().GetEntity());

                                    PrepareClosing(group);
                                }
                            }
                            else if (group.Closed().GetBool())
                            {
                                PrepareClosing(group);
                            }
                            break;
                        }
                    case StageDocument document:
                        {
                            if (!document.IsNew())
                            {
                                // A copy is loaded instead of the incoming document, so the
                                // pending edits are not overwritten by stored values during the
                                // check.
                                StageDocument storedDocument = EntityHelper.CreateCopy<StageDocument>(document);
                                storedDocument.SetLoadParams(new LoadParams(new PropertyPath(new PathElement[] { StageDocument.StageGroupProperty, ProcessStageGroup.TypePath })));
                                storedDocument.Load();
                                if (storedDocument.StageGroup().Closed().GetBool())
                                    throw new Exception("Сохранение невозможно! Документ закрыт.");
                            }
                            break;
                        }
                }
            }
            else
                base.Execute(phase, process, output);
        }

        /// <summary>
        /// Marks measures as finished for stages whose template has no linked template; stages with
        /// a linked template leave their measures untouched.
        /// </summary>
        private static void PrepareClosing(ProcessStageGroup group)
        {
            group.SetLoadParams(new LoadParams());
            // A new group has no stored volumes to read, so the volume path is added only for
            // existing groups and their in-memory volumes are used instead.
            if (!group.IsNew())
                group.Includes().AddPath(new PropertyPath(new PathElement[] { ProcessStageGroup.StagesProperty, GroupStage.TrailVolumesProperty, TrailVolume.MeasureProperty, Measure.TemplateProperty }));

            group.Includes().AddPath(new PropertyPath(new PathElement[] { ProcessStageGroup.StagesProperty, GroupStage.StageTemplateProperty, StageTemplate.LinkedProperty }));
            group.LoadData(false);

            foreach (GroupStage stage in group.Stages())
            {
                // A null reference here means the template links nowhere.
                if (stage.StageTemplate().GetReference((QueryPath)StageTemplate.LinkedProperty) == null)
                {
                    foreach (TrailVolume trailVolume in stage.TrailVolumes())
                        trailVolume.Measure().Finished().SetBool(true);
                }
            }
        }
    }
}
