/*
 * Exercises the stage-group save and move handlers end to end by creating and saving real
 * entities, then reloading them to check what the handlers stored. xUnit builds a new instance for
 * each test, so each test gets its own two templates (first's NextStage points at last) and one
 * measure per template. GroupWithStages attaches one stage per template, each with its measure,
 * and saves the group. Move runs the MoveMeasure process, and GroupOf then finds the group the
 * process made for a stage. All tests share the program collection, so the server fixture starts
 * once for all of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Documents;
using App.Process.Stage;
using App.ProcessStageGroups;
using App.ProcessStageMeasures;
using App.StageDocuments;
using EntityNamespace;
using GALMEMEX.Server.API.Controllers;
using Measures;
using StageTemplates;
using Stages;
using VCLib.Common;
using VCLib.Entities;
using Xunit;

namespace Backend.Tests
{
    /// <summary>The GALMEMEX Save and MoveMeasure handlers on stage groups, through the platform's save and process run.</summary>
    [Collection("program")]
    public class StageGroupTests
    {
        /// <summary>
        /// Creates a new entity of the given data name and lets the caller set fields before the
        /// first save, so save handlers see those values.
        /// </summary>
        static T Saved<T>(string dataName, Action<T> fill = null) where T : EntityLookup
        {
            var entity = (T)EntityLookup.CreateEntity(dataName, true);
            fill?.Invoke(entity);
            entity.Save();
            return entity;
        }

        /// <summary>
        /// Reloads by data name and id instead of reusing the instance, so assertions see what the
        /// handlers stored rather than the in-memory copy.
        /// </summary>
        static T Read<T>(T entity) where T : EntityLookup => (T)EntityLookup.ReadEntity(entity.GetDataName(), entity.GetId());

        /// <summary>A template that links a next template, the last one that links none, and a measure for each.</summary>
        readonly StageTemplateEntity last = Saved<StageTemplateEntity>("GALMEMEX.STAGE_TEMPLATE");
        /// <summary>
        /// Assigned in the constructor because its NextStage must refer to last, and a field
        /// initializer cannot read another instance field.
        /// </summary>
        readonly StageTemplateEntity first;
        readonly MeasureEntity atFirst = Saved<MeasureEntity>("GALMEMEX.MEASURE");
        readonly MeasureEntity atLast = Saved<MeasureEntity>("GALMEMEX.MEASURE");

        public StageGroupTests()
        {
            first = Saved<StageTemplateEntity>("GALMEMEX.STAGE_TEMPLATE", t => t.Fields()["NextStage"].SetValue(last));
        }

        /// <summary>
        /// Builds a group with a stage for first and then one for last, each holding one stage
        /// measure, and saves it once.
        /// </summary>
        ProcessStageGroupEntity GroupWithStages(bool closed)
        {
            var group = (ProcessStageGroupEntity)EntityLookup.CreateEntity("GALMEMEX.PROCESS_STAGE_GROUP", true);
            foreach (var (template, measure) in new[] { (first, atFirst), (last, atLast) })
            {
                var stage = (ProcessStageEntity)group.ProcessStages.AddNew();
                stage.SetStageTemplate(template);
                ((ProcessStageMeasureEntity)stage.ProcessStageMeasures().AddNew()).Measure = measure;
            }
            // IsClosed is set before the only save, so passing true covers a new group that is
            // saved already closed.
            group.IsClosed.SetValue(closed);
            group.Save();
            return group;
        }

        [Fact]
        public void ClosingAGroupStampsItFinishesTheLastTemplatesMeasuresAndLocksIt()
        {
            var group = GroupWithStages(false);
            // Baseline: before closing, the last template's measure is not finished.
            Assert.False(Read(atLast).IsFinished.IsTrue());

            group = Read(group);
            group.IsClosed.SetValue(true);
            group.Save();
            // Closing must stamp today as DateEnd and the current user as ClosedUser. It must
            // finish only the measure under the template with no NextStage, so atFirst stays
            // unfinished.
            var closed = Read(group);
            Assert.Equal(DateTime.Today, closed.DateEnd.Value);
            Assert.Equal(UserContext.Current().GetEntity().GetId(), closed.ClosedUser.GetId());
            Assert.True(Read(atLast).IsFinished.IsTrue());
            Assert.False(Read(atFirst).IsFinished.IsTrue());

            // Any later change to a closed group must be refused on save with exactly this
            // message.
            closed.Comment.SetValue("изменение");
            Assert.Equal("Сохранение невозможно! Этап закрыт.", Assert.ThrowsAny<Exception>(() => closed.Save()).Message);
        }

        [Fact]
        public void NewGroupSavedClosedIsPreparedTheSameWay()
        {
            GroupWithStages(true);
            Assert.True(Read(atLast).IsFinished.IsTrue());
            Assert.False(Read(atFirst).IsFinished.IsTrue());
        }

        [Fact]
        public void DocumentOfAClosedGroupCannotBeSaved()
        {
            var group = GroupWithStages(false);
            // The document is linked to the group before its first save. It saves again while the
            // group is open, then is refused with the document message once the group is closed.
            var document = Saved<StageDocumentEntity>("GALMEMEX.STAGE_DOCUMENT", d => d.ProcessStageGroup = group);
            document.Save();
            group = Read(group);
            group.IsClosed.SetValue(true);
            group.Save();
            Assert.Equal("Сохранение невозможно! Документ закрыт.", Assert.ThrowsAny<Exception>(() => Read(document).Save()).Message);
        }

        /// <summary>
        /// Runs MoveMeasure synchronously; a null document is passed through unchanged, as the
        /// failure tests rely on.
        /// </summary>
        static void Move(MoveData moveData, DocumentEntity document = null)
        {
            var move = new Process("MoveMeasure");
            move.SetParameterValue("moveData", moveData);
            move.SetParameterValue("document", document);
            move.Run();
        }

        /// <summary>
        /// Single throws unless exactly one stored group points at the stage, so each move uses a
        /// fresh stage to keep this lookup unique.
        /// </summary>
        static ProcessStageGroupEntity GroupOf(StageEntity stage) =>
            new EntityQuery("GALMEMEX.PROCESS_STAGE_GROUP").GetItems().Cast<ProcessStageGroupEntity>().Single(g => g.Stage?.GetId() == stage.GetId());

        /// <summary>
        /// Each tuple is measure id, template id, volume: first gets atFirst at 2 and atLast at 3,
        /// and last gets atLast at 5.
        /// </summary>
        List<Tuple<Guid, Guid, decimal>> Volumes() => new List<Tuple<Guid, Guid, decimal>>
        {
            Tuple.Create(atFirst.GetId(), first.GetId(), 2m),
            Tuple.Create(atLast.GetId(), first.GetId(), 3m),
            Tuple.Create(atLast.GetId(), last.GetId(), 5m),
        };

        [Fact]
        public void SuccessfulMoveMakesAClosedGroupWithTheDocumentAndAStagePerTemplate()
        {
            // DocumentType is set to an entity, and moveInfo asks for a new document, which must
            // end up as the passed document on the group.
            var stage = Saved<StageEntity>("GALMEMEX.STAGE", s => s.Fields()["DocumentType"].SetValue(EntityLookup.CreateEntity("VCLib.ENTITY", true)));
            var document = Saved<DocumentEntity>("GALMEMEX.DOCUMENT");
            Move(new MoveData { stageId = stage.GetId(), ok = true, moveInfo = new MoveData.MoveInfo { document = "new" }, idsInfo = Volumes() }, document);

            // A successful move must give a closed group that begins and ends today, has Result 0
            // and has the current user as creator.
            var group = GroupOf(stage);
            Assert.True(group.IsClosed.IsTrue());
            Assert.Equal(DateTime.Today, group.DateEnd.Value);
            Assert.Equal(DateTime.Today, group.DateBegin.Value);
            Assert.Equal(0, Convert.ToInt32(group.Result.Value));
            Assert.Equal(document.GetId(), group.Document.GetId());
            Assert.Equal(UserContext.Current().GetEntity().GetId(), group.CreatedUser.GetId());
            // Keyed by template, so volumes 2 and 3 land under first and the single atLast measure
            // under last. Sorting makes the comparison independent of stored order.
            var stages = group.ProcessStages.Cast<ProcessStageEntity>().ToDictionary(s => s.StageTemplate().GetId());
            Assert.Equal(new[] { 2m, 3m }, stages[first.GetId()].ProcessStageMeasures().Cast<ProcessStageMeasureEntity>().Select(m => (decimal)m.Volume.Value).OrderBy(v => v));
            Assert.Equal(atLast.GetId(), stages[last.GetId()].ProcessStageMeasures().Cast<ProcessStageMeasureEntity>().Single().Measure.GetId());
        }

        [Fact]
        public void MoveToAStageWithAnErrorOrAFailedMoveLeavesTheGroupOpen()
        {
            // A stage carrying an Error value: even with ok true, the group stays open and no
            // document is attached.
            var erring = Saved<StageEntity>("GALMEMEX.STAGE", s => s.Fields()["Error"].SetValue("нет подписи"));
            Move(new MoveData { stageId = erring.GetId(), ok = true, idsInfo = Volumes() }, Saved<DocumentEntity>("GALMEMEX.DOCUMENT"));
            Assert.False(GroupOf(erring).IsClosed.IsTrue());
            Assert.Null(GroupOf(erring).Document);

            var failing = Saved<StageEntity>("GALMEMEX.STAGE");
            // With ok false, the group stays open, takes its comment from moveInfo and gets Result
            // 1.
            Move(new MoveData { stageId = failing.GetId(), ok = false, moveInfo = new MoveData.MoveInfo { comment = "отказ" }, idsInfo = Volumes() });
            var failed = GroupOf(failing);
            Assert.False(failed.IsClosed.IsTrue());
            Assert.Equal("отказ", failed.Comment.AsString());
            Assert.Equal(1, Convert.ToInt32(failed.Result.Value));
        }

        [Fact]
        public void MoveIntoAStoredGroupAddsItsStages()
        {
            var group = GroupWithStages(false);
            // Giving the stored group's id in moveInfo instead of a stageId adds one stage per
            // template in Volumes to the two already there, so the count is 4.
            Move(new MoveData { ok = true, moveInfo = new MoveData.MoveInfo { id = group.GetId() }, idsInfo = Volumes() });
            Assert.Equal(4, Read(group).ProcessStages.Count);
        }

        [Fact]
        public void MoveWithMissingDataFails()
        {
            // A null MoveData fails with the not-enough-information message. MoveData with only ok
            // set fails with the same prefix and some other detail.
            Assert.Equal("Ошибка в движении мероприятия: Не достаточно информации для обработки процесса.", Assert.ThrowsAny<Exception>(() => Move(null)).Message);
            Assert.StartsWith("Ошибка в движении мероприятия: ", Assert.ThrowsAny<Exception>(() => Move(new MoveData { ok = true })).Message);
        }
    }
}
