/*
 * Checks the GALMEMEX entity classes and the client helpers: every registered GALMEMEX data name
 * must create its own class, and new entities must come with their defaults. It also checks that a
 * required parent blocks saving, that numbers come from counters keyed by entity and name, and
 * that server time is fetched once and then served locally. Entities are created through
 * EntityLookup.CreateEntity and read back through ReadEntity, so each round trip goes through the
 * store shared by the program collection.
 */
using System;
using System.Linq;
using App.ProcessStageGroups;
using App.Staff;
using EntityNamespace;
using Extensions;
using GibddCertificates;
using HealthcareProtocolModel;
using Measures;
using Numbering;
using Organizations;
using ServerTime;
using TfomsBranches;
using TfomsFunds;
using VCLib.Common;
using Xunit;

namespace Backend.Tests
{
    /// <summary>The GALMEMEX entity classes, their defaults and rules, and the client helpers of 002_App.</summary>
    [Collection("program")]
    public class GalmemexDataTests
    {
        [Fact]
        public void EachRegisteredDataNameCreatesAndLoadsItsClassWithItsDefaults()
        {
            // Saving an MO makes it the current MO that ServerClock reports, and a new medical
            // staff record later takes it as its default Mo.
            var mo = (MoEntity)EntityLookup.CreateEntity("GALMEMEX.MO", true);
            mo.Code().SetValue("0001");
            mo.Save();
            Assert.Equal(mo.GetId(), ServerClock.CurrentMoId);

            // Every definition whose data name starts with GALMEMEX. must create exactly its
            // registered class, so a missing or wrong registration fails here.
            var galmemex = ModelContext.Instance.Definitions().Where(d => d.DataName.StartsWith("GALMEMEX.")).ToList();
            foreach (var definition in galmemex)
                Assert.Equal(definition.ClassType, EntityLookup.CreateEntity(definition.DataName, true).GetType());

            var organization = (OrganizationEntity)EntityLookup.CreateEntity("GALMEMEX.ORGANIZATION", true);
            Assert.False(organization.IsJur().IsTrue());
            Assert.True(organization.IsActive().IsTrue());
            // Only the date part is compared, so the time of day moving between creation and the
            // check does not matter.
            Assert.Equal(ServerClock.GetServerTime().Date, ((DateTime)organization.LastEditDateTime().Value).Date);
            var measure = (MeasureEntity)EntityLookup.CreateEntity("GALMEMEX.MEASURE", true);
            Assert.Equal(ServerClock.GetServerTime().Date, measure.RegistrationDate.Value);
            Assert.Equal(1, Convert.ToInt32(measure.Quantity.Value));
            Assert.False(measure.IsFinished.IsTrue());
            Assert.False(((ProcessStageGroupEntity)EntityLookup.CreateEntity("GALMEMEX.PROCESS_STAGE_GROUP", true)).IsClosed.IsTrue());
            Assert.True(((MedicalPositionEntity)EntityLookup.CreateEntity("GALMEMEX.MEDICAL_POSITION", true)).IsActive().IsTrue());
            var protocol = (HealthcareProtocolEntity)EntityLookup.CreateEntity("GALMEMEX.HEALTHCARE_PROTOCOL", true);
            Assert.Equal(0, Convert.ToInt32(protocol.DocumentType().Value));
            Assert.Equal(mo.GetId(), ((MedicalStaffEntity)EntityLookup.CreateEntity("GALMEMEX.MEDICAL_STAFF", true)).Mo.GetId());

            // The saved measure must read back as MeasureEntity, not as a base class.
            measure.Save();
            Assert.IsType<MeasureEntity>(EntityLookup.ReadEntity("GALMEMEX.MEASURE", measure.GetId()));
            var repair = (App.Measures.EquipmentRepair.MeasureEquipmentRepairEntity)EntityLookup.CreateEntity("GALMEMEX.MEASURE_EQUIPMENT_REPAIR", true);
            // ProduceDate must keep its value through save and read.
            repair.ProduceDate().SetValue(new DateTime(2019, 5, 1));
            repair.Save();
            Assert.Equal(new DateTime(2019, 5, 1), ((App.Measures.EquipmentRepair.MeasureEquipmentRepairEntity)EntityLookup.ReadEntity("GALMEMEX.MEASURE_EQUIPMENT_REPAIR", repair.GetId())).ProduceDate().Value);
        }

        [Fact]
        public void TfomsBranchNeedsAParent()
        {
            var branch = (TfomsBranchEntity)EntityLookup.CreateEntity("GALMEMEX.TFOMS_BRANCH", true);
            // Saving a branch with no parent throws, and the message names ParentID as a required
            // field.
            var error = Assert.Throws<Exception>(() => branch.Save());
            Assert.Contains("ParentID: Обязательное поле", error.Message);

            var fund = (TfomsEntity)EntityLookup.CreateEntity("GALMEMEX.TFOMS", true);
            fund.Save();
            // Once the fund is saved and set as the parent, the branch saves and reads back with
            // the fund's id as its parent.
            branch.SetParent(fund);
            branch.Save();
            Assert.Equal(fund.GetId(), ((TfomsBranchEntity)EntityLookup.ReadEntity("GALMEMEX.TFOMS_BRANCH", branch.GetId())).Parent().GetId());
        }

        [Fact]
        public void NumbersAreDrawnForTheEntityFoundByItsAlias()
        {
            // The first draw finds the entity by its alias Document and gives 1; the draw for id
            // 2001 then gives 2, showing that both calls share one counter.
            Assert.Equal(1, NumberGeneration.GenerateNumberForEntityCode("Document", "DOC-NUMBER"));
            Assert.Equal(2, NumberGeneration.GenerateNumber(2001, "DOC-NUMBER"));
        }

        [Fact]
        public void GibddCertificateNumbersRunThroughTheSeriesRange()
        {
            // Within the series range 000101 to 000102 each call hands out the next number, and
            // once both are used the third call aborts.
            Assert.Equal("000101", GibddNumberGeneration.GenerateGibddCertificateNumbers(2003, "GIBDD", "000101", "000102"));
            Assert.Equal("000102", GibddNumberGeneration.GenerateGibddCertificateNumbers(2003, "GIBDD", "000101", "000102"));
            Assert.Throws<ProcessAbortedException>(() => GibddNumberGeneration.GenerateGibddCertificateNumbers(2003, "GIBDD", "000101", "000102"));
        }

        /// <summary>
        /// Counts only the GetDateTime requests that reach a ServerConfigurationProcess handler.
        /// </summary>
        class TimeRequests : Processing.ProcessHandler
        {
            public int Count;
            public override void Execute(Process process, ProcessOutput output) { if ((string)process.Object == "GetDateTime") Count++; }
        }

        [Fact]
        public void ServerTimeIsAskedOnFirstUseOnlyAndNotInLocalMode()
        {
            // Server time may already be cached by earlier tests; the check allows a minute of
            // difference either way.
            Assert.InRange(ServerClock.GetServerTime(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            var requests = new TimeRequests();
            // The counting handler is added after time has been obtained, so any further request
            // would show in Count; the finally block turns local mode off and removes the handler
            // so other tests run unchanged.
            Registration.Core.ProcessRegistry.AddHandler("ServerConfigurationProcess", null, requests);
            try
            {
                ServerClock.GetServerTime();
                Assert.Equal(0, requests.Count);
                ModelContext.Instance.LocalMode = true;
                // In local mode the time comes from the local clock and no request is made.
                Assert.InRange(ServerClock.GetServerTime(), DateTime.Now.AddSeconds(-1), DateTime.Now);
                Assert.Equal(0, requests.Count);
            }
            finally
            {
                ModelContext.Instance.LocalMode = false;
                Registration.Core.ProcessRegistry.RemoveHandler(requests);
            }
        }

        [Fact]
        public void ConvertToGivesAScaledCopyOfTheSameClass()
        {
            // Held by a variable of its base class, the copy still comes back as the object's own class.
            OrganizationEntity mo = (MoEntity)EntityLookup.CreateEntity("GALMEMEX.MO", true);
            mo.Code().SetValue("0777");
            // The copy must be a new object of the runtime class MoEntity, with the same Code.
            var copy = mo.ConvertTo();
            Assert.IsType<MoEntity>(copy);
            Assert.NotSame(mo, copy);
            Assert.Equal("0777", copy.Code().AsString());
        }
    }
}
