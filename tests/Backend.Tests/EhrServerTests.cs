/*
 * Checks the EHR module as the running program uses it: values read from its configuration
 * section, processes run by name through Process, holder stamps refreshed by entity saves, and the
 * LocalDB detach of the pipe listener. Each process's result is read from its own output with the
 * process as the key. All tests share the "program" collection fixture and its in-memory store. A
 * test that changes shared state, such as MemoryDatabase.Versions, puts it back before returning.
 */
using System;
using System.Collections.Generic;
using EntityNamespace;
using SqlAccess;
using VCLib.Common;
using VersionHolders;
using Xunit;

namespace Backend.Tests
{
    /// <summary>The EHR module's settings, server processes, version stamps and LocalDB detach, as the program runs them.</summary>
    [Collection("program")]
    public class EhrServerTests
    {
        /// <summary>
        /// Shared fixture; only the detach test uses it, for the server's starter.
        /// </summary>
        readonly ProgramFixture program;
        public EhrServerTests(ProgramFixture program) { this.program = program; }

        [Fact]
        public void SectionValuesReplaceTheDefaultsAndMissingOnesKeepThem()
        {
            // The first three values are expected to come from the configured section, and
            // CcEnabled is expected to stay at its default of false.
            Assert.Equal(5000, EHR.Server.Configuration.ServerPollInterval);
            Assert.True(EHR.Server.Configuration.StateDiagramEnabled);
            Assert.Equal(30000, EHR.Server.Configuration.ClientSendTimeout);
            Assert.False(EHR.Server.Configuration.CcEnabled);
        }

        [Fact]
        public void ServerConfigurationGivesNullForAMissingKeyAndTheServerTimeForGetDateTime()
        {
            // An unknown setting name gives a null result rather than an error.
            var missing = new Process("ServerConfigurationProcess", "NoSuchSetting");
            Assert.Null(missing.Run()[missing]);
            var time = new Process("ServerConfigurationProcess", "GetDateTime");
            // The returned server time must fall within the last minute of local time.
            Assert.InRange((DateTime)time.Run()[time], DateTime.Now.AddMinutes(-1), DateTime.Now);
        }

        /// <summary>
        /// Builds the process without running it; Count is set only when given, so null leaves the
        /// process to draw a single number.
        /// </summary>
        static Process Number(int entityId, string name, int? count)
        {
            var process = new Process("GenerateNumberProcess");
            process.SetParameterValue("EntityID", entityId);
            process.SetParameterValue("NumberName", name);
            if (count != null) process.SetParameterValue("Count", count.Value);
            return process;
        }

        [Fact]
        public void GenerateNumberDrawsSuccessiveNumbersInATransactionAndAbortsOnMinusOne()
        {
            // Counters are kept per entity and name: the first draw gives 1, a block of 3 returns
            // its first number 2 and uses 2 to 4, the next single draw gives 5, and the name OTHER
            // starts its own counter at 1.
            var first = Number(7001, "CARD", null);
            Assert.Equal(1, first.Run()[first]);
            // Drawing a number is expected to need a transaction.
            Assert.True(first.NeedTransaction);
            var block = Number(7001, "CARD", 3);
            Assert.Equal(2, block.Run()[block]);
            var next = Number(7001, "CARD", null);
            Assert.Equal(5, next.Run()[next]);
            var other = Number(7001, "OTHER", null);
            Assert.Equal(1, other.Run()[other]);

            // A count of 0 aborts the run with a message naming the stored procedure
            // sp_GenerateNumber.
            var failed = Assert.Throws<ProcessAbortedException>(() => Number(7001, "CARD", 0).Run());
            Assert.Equal("Ошибка выполнения процедуры 'sp_GenerateNumber'.", failed.Message);
        }

        [Fact]
        public void ServerVersionIsTheAssemblyMajorAndTheFirstDatabaseVersion()
        {
            var version = new Process("GetServerVersion");
            // The version joins the assembly's major part with the first stored database version,
            // and the process needs a transaction; BLANK_PROCESS returns null and needs none.
            Assert.Equal("1.12.5", version.Run()[version]);
            Assert.True(version.NeedTransaction);
            var blank = new Process("BLANK_PROCESS");
            Assert.Null(blank.Run()[blank]);
            Assert.False(blank.NeedTransaction);

            // Other code that locks the same list waits while it is emptied, and the finally block
            // restores every saved entry so later tests see the same versions.
            lock (MemoryDatabase.Versions)
            {
                var saved = new List<string>(MemoryDatabase.Versions);
                MemoryDatabase.Versions.Clear();
                try
                {
                    var empty = new Process("GetServerVersion");
                    // With no database version the result is only the major part and a dot, not an
                    // error.
                    Assert.Equal("1.", empty.Run()[empty]);
                }
                finally { MemoryDatabase.Versions.AddRange(saved); }
            }
        }

        [Fact]
        public void SavingATrackedEntityRefreshesItsHoldersStamp()
        {
            // VersionHolder.Instance is shared by the whole process, so RoleHolder stays
            // registered for later tests.
            var holder = VersionHolder.Instance;
            holder.AddVersion("RoleHolder", new List<string> { "VCLib.ROLE" });
            // Stamp "0" reports every holder as changed and returns the current stamp; asking
            // again with that stamp reports nothing.
            Assert.True(holder.TryGetChanges("0", out var stamp, out var changed));
            Assert.Contains("RoleHolder", changed);
            Assert.False(holder.TryGetChanges(stamp, out _, out _));

            // Saving a VCLib.USER entity, which no holder tracks here, leaves the stamp unchanged.
            EntityLookup.CreateEntity("VCLib.USER", true).Save();
            Assert.False(holder.TryGetChanges(stamp, out _, out changed));

            // Saving a VCLib.ROLE entity refreshes only RoleHolder, which is the only holder
            // reported.
            EntityLookup.CreateEntity("VCLib.ROLE", true).Save();
            Assert.True(holder.TryGetChanges(stamp, out _, out changed));
            Assert.Equal(new[] { "RoleHolder" }, changed);
            // Reads the holder's private stamp map by reflection; passing RoleHolder's stored
            // stamp back is still expected to report a change.
            var stamps = (Dictionary<string, string>)typeof(KeyedStores.KeyedStoreBase<string, string>).GetField("innerHashtable", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(holder);
            Assert.True(holder.TryGetChanges(stamps["RoleHolder"], out _, out changed));

            // A stamp with an extra leading character is not one the holder issued, and RoleHolder
            // is reported as changed.
            Assert.True(holder.TryGetChanges("F" + stamp, out _, out changed));
            Assert.Contains("RoleHolder", changed);
        }

        [Fact]
        public void SaveChecksThatItsObjectIsADataObject()
        {
            // Save casts its object to a data object, so a string object makes the run throw
            // InvalidCastException.
            Assert.Throws<InvalidCastException>(() => new Process("Save", "not a data object").Run());
        }

        [Fact]
        public void DetachLocalDbEndsInItsWrappedError()
        {
            // The detach is expected to fail here, surfacing as a plain Exception with a fixed
            // message that wraps the underlying failure as its InnerException.
            var error = Assert.Throws<Exception>(() => new Ehr.PipeChannelListener(program.Server.Starter).DetachLocalDb());
            Assert.Equal("Error: Fail to detach LocalDB file", error.Message);
            Assert.NotNull(error.InnerException);
        }
    }
}
