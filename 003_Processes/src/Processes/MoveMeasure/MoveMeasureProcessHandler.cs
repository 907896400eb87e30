/*
 * Records the movement of measures between stages as a process stage group and saves it with a
 * norm recalculation. Execute either builds a new group from the move result or reads the stored
 * group named by moveInfo.id. It then appends one process stage per stage template, each holding
 * that template's measures and volumes. Finally it runs a save process that carries a
 * NormCalculation. Any failure, including validation errors from the save, surfaces as one
 * exception whose message is prefixed and whose inner exception is the original.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GALMEMEX.Server.API.Controllers;
using VCLib.Common;
using VCLib.Entities;
using VCLib.WebApi.ApiModelsExtensions;

namespace Processes.MoveMeasure
{
    class MoveMeasureProcessHandler : ProcessHandler
    {
        /// <summary>
        /// Keeps the base handler's commands and adds "MoveMeasure" with no parameter info.
        /// </summary>
        public override List<CommandInfo> GetProcesses()
        {
            List<CommandInfo> commands = base.GetProcesses();
            commands.Add(new CommandInfo("MoveMeasure", null));
            return commands;
        }
        /// <summary>
        /// Only "MoveMeasure" is handled here; any other process name falls through the switch and
        /// does nothing.
        /// </summary>
        public override void Execute(Process process, ProcessOutput output)
        {
            switch (process.Name)
            {
                case "MoveMeasure":
                    try
                    {
                        MoveData moveData = (MoveData)process.GetParameterValue("moveData");
                        // The document parameter may be null, in which case no document is
                        // attached to a new group.
                        DocumentEntity document = (DocumentEntity)process.GetParameterValue("document");

                        if (moveData == null)
                            throw new Exception("Не достаточно информации для обработки процесса.");

                        ProcessStageGroupEntity group = null;

                        // A group is created only when no existing group id is given; with an id,
                        // the measures are appended to the stored group and its result, stage and
                        // closing fields are left as stored.
                        if (moveData.moveInfo == null || moveData.moveInfo.id == null) //Если информация о том как перемещать мероприятия отсутствует, то необходимо создать её
                        {
                            group = (ProcessStageGroupEntity)EntityLookup.CreateEntity("GALMEMEX.PROCESS_STAGE_GROUP", true);
                            group.CreatedUser = (UserLink)UserContext.Current().GetEntity();
                            group.CreatedDateTime.SetValue(DateTime.Now); //время отправки информации
                            group.DateBegin.SetValue(DateTime.Now.Date);
                            // Result is 0 when the move succeeded and 1 when it failed.
                            group.Result.SetValue(moveData.ok ? 0 : 1);
                            group.Stage = (StageEntity)group.Context.Find("GALMEMEX.STAGE", moveData.stageId.Value);

                            if (moveData.ok)
                            {
                                // Only the stage id and document type are loaded, which is enough
                                // for the document check below.
                                group.Stage.ApplySelection(new ItemFilter(StageEntity.StageIdProperty));
                                group.Stage.Fields().Add(StageEntity.DocumentTypeProperty);

                                group.Stage.Load();

                                // moveInfo is read with ?. because this branch is also reached
                                // when moveInfo itself is null, and then no document is attached.
                                if (moveData.moveInfo?.document != null && document != null && group.Stage.DocumentType() != null)
                                    group.Document = document;
                                // The stage is loaded again with only its id selected before
                                // Error() is read.
                                group.Stage.ApplySelection(new ItemFilter(StageEntity.StageIdProperty));
                                group.Stage.Load();

                                // A stage with no error closes the group at once, and only then
                                // are the closing user and end date recorded.
                                group.IsClosed.SetValue(group.Stage.Error() == null);

                                if (group.Stage.Error() == null)
                                {
                                    group.ClosedUser = (UserLink)UserContext.Current().GetEntity();
                                    group.DateEnd.SetValue(DateTime.Now.Date);
                                }
                            }
                            else //Если процесс выполнился неудачно, то нужно записать ошибку
                            {
                                group.Comment.SetValue(moveData.moveInfo?.comment);
                            }
                        }
                        else
                        {
                            group = (ProcessStageGroupEntity)EntityLookup.ReadEntity("GALMEMEX.PROCESS_STAGE_GROUP", moveData.moveInfo.id.Value);
                        }

                        // Measures are grouped by template id (Item2); for example (m1,t1,5),
                        // (m2,t1,3), (m3,t2,1) give two process stages: t1 holding m1 with volume
                        // 5 and m2 with volume 3, and t2 holding m3 with volume 1.
                        foreach (var templateInfo in moveData.idsInfo.GroupBy(info => info.Item2))
                        {
                            ProcessStageEntity groupStage = (ProcessStageEntity)group.ProcessStages.AddNew();
                            groupStage.SetStageTemplate((StageTemplateEntity)group.Context.Find("GALMEMEX.STAGE_TEMPLATE", templateInfo.Key));
                            groupStage.SetCreatedUser((UserLink)UserContext.Current().GetEntity());
                            groupStage.CreatedDateTime().SetValue(DateTime.Now);

                            foreach (var measureInfo in templateInfo)
                            {
                                ProcessStageMeasureEntity stageMeasure = (ProcessStageMeasureEntity)groupStage.ProcessStageMeasures().AddNew();
                                stageMeasure.Measure = (MeasureEntity)group.Context.Find("GALMEMEX.MEASURE", measureInfo.Item1);
                                stageMeasure.Volume.SetValue(measureInfo.Item3);
                            }
                        }

                        // The norm calculation is added to the save process so that both run in
                        // the single Run call below.
                        Process saveProcess = EntityProcesses.CreateSave(group); //Сохранить данные и посчитать норму
                        saveProcess.Add(NormCalculation.Create(group, null, null, true));

                        String info;
                        if (saveProcess.Run().HasValidationErrors(out info))
                            throw new Exception(info);
                    }
                    catch (Exception e)
                    {
                        // This also wraps the exceptions thrown inside the try, so callers always
                        // see this prefix with the original kept as the inner exception.
                        throw new Exception("Ошибка в движении мероприятия: " + e.Message, e);
                    }
                    break;

            }
        }
    }
}
