/*
 * Drives the EHR refbook processes GetRefbookList, GetVersionList and GetRefbook against the NSI
 * web service that the program fixture starts, then checks what lands in the entity store. Each
 * load saves a VCLib.ENTITY target naming the data name to fill, then runs GetRefbook with the
 * code, version, name, OID and that target. Items are read back through EntityQuery sorted by item
 * code, and the matching EHR.EHR_RUS_REF_BOOKS record is found by its EntityType. One test
 * replaces the shared service with a local ASP.NET Core host and must start the service again
 * afterwards, because other tests in the collection call it.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using EHR.Entities;
using EntityNamespace;
using SqlAccess;
using VCLib.Common;
using VCLib.Entities;
using Xunit;

namespace Backend.Tests
{
    /// <summary>The EHR refbook processes against the NSI stand-in, through the handlers the EHR module registers.</summary>
    [Collection("program")]
    public class RefbookTests
    {
        /// <summary>
        /// Fixture whose Nsi host one test stops, replaces and starts again.
        /// </summary>
        readonly ProgramFixture program;
        public RefbookTests(ProgramFixture program) { this.program = program; }

        /// <summary>
        /// Saves a VCLib.ENTITY record whose TypeCode names the data name that GetRefbook will
        /// fill; every call makes a new record.
        /// </summary>
        static EntityTarget Target(string dataName)
        {
            var target = (EntityTarget)EntityLookup.CreateEntity("VCLib.ENTITY", true);
            target.TypeCode().SetValue(dataName);
            target.Save();
            return target;
        }

        /// <summary>
        /// Runs GetRefbook with the refbook code as its object and the rest as parameters; errors
        /// from the service or from value checks come out of Run.
        /// </summary>
        static void Load(string code, string version, string name, string oid, EntityTarget target)
        {
            var process = new Process("GetRefbook", code);
            process.SetParameterValue("version", version);
            process.SetParameterValue("name", name);
            process.SetParameterValue("OID", oid);
            process.SetParameterValue("entity", target);
            process.Run();
        }

        /// <summary>
        /// Sorting by item code as a string gives a stable order across loads, so tests can index
        /// items by position.
        /// </summary>
        static List<ProcessItem> Items(string dataName) =>
            new EntityQuery(dataName).GetItems().Cast<ProcessItem>().OrderBy(i => i.ItemCode().AsString()).ToList();

        /// <summary>
        /// Single throws if there are zero or several refbook records for the data name, so reloads
        /// must reuse one record.
        /// </summary>
        static RefbookEntity Refbook(string dataName) =>
            new EntityQuery("EHR.EHR_RUS_REF_BOOKS").GetItems().Cast<RefbookEntity>().Single(r => r.Fields()["EntityType"].AsString() == dataName);

        [Fact]
        public void RefbookListIsKeyedByCodeOrByOidWhereTheCodeIsEmpty()
        {
            // Keys are the refbook code, or the OID where the code is empty, and each value is the
            // name followed by the OID; four refbooks are expected.
            var process = new Process("GetRefbookList");
            var list = (Dictionary<string, string[]>)process.Run()[process];
            Assert.Equal(new[] { "Пол пациента", "1.2.643.0.1.1" }, list["GENDER"]);
            Assert.Equal(new[] { "Виды медицинской помощи", "1.2.643.0.1.2" }, list["1.2.643.0.1.2"]);
            Assert.Equal(4, list.Count);
        }

        [Fact]
        public void VersionListGivesTheLastVersion()
        {
            var process = new Process("GetVersionList", "GENDER");
            // Only the last version is returned, as a string.
            Assert.Equal("1.2", process.Run()[process]);
        }

        [Fact]
        public void LoadMapsKeysThroughAliasesAndUpdatesStoredItemsAndTheRefbookRecord()
        {
            // The first load creates items 1 to 3 with Name and ShortName filled through alias
            // mapping; item 1 has no comment and stays null, and item 3 is the only one not
            // actual.
            var target = Target("EHR.EHR_RUS_GENDER");
            Load("GENDER", "1.1", "Пол пациента", "1.2.643.0.1.1", target);
            var items = Items("EHR.EHR_RUS_GENDER");
            Assert.Equal(new[] { "1", "2", "3" }, items.Select(i => i.ItemCode().AsString()));
            Assert.Equal("Мужской", items[0].Fields()["Name"].AsString());
            Assert.Equal("М", items[0].Fields()["ShortName"].AsString());
            Assert.Equal(new[] { true, true, false }, items.Select(i => i.Fields()["IsActual"].IsTrue()));
            Assert.True(items[0].Fields()["Comment"].IsNull());
            Assert.Equal("Указывается по документу", items[1].Fields()["Comment"].AsString());
            var refbook = Refbook("EHR.EHR_RUS_GENDER");
            Assert.Equal(new[] { "GENDER", "Пол пациента", "1.2.643.0.1.1", "1.1" },
                new[] { refbook.CodeValue().AsString(), refbook.NameValue().AsString(), refbook.OidValue().AsString(), refbook.VersionValue().AsString() });

            // A local edit to item 1 is overwritten by the next load, which updates the same
            // records (ids unchanged) rather than adding new ones, and moves the one refbook
            // record to version 1.2.
            items[0].Fields()["Name"].SetValue("изменено");
            items[0].Save();
            Load("GENDER", "1.2", "Пол пациента", "1.2.643.0.1.1", target);
            var reloaded = Items("EHR.EHR_RUS_GENDER");
            Assert.Equal(items.Select(i => i.GetId()), reloaded.Select(i => i.GetId()));
            Assert.Equal("Мужской", reloaded[0].Fields()["Name"].AsString());
            Assert.Equal(refbook.GetId(), Refbook("EHR.EHR_RUS_GENDER").GetId());
            Assert.Equal("1.2", Refbook("EHR.EHR_RUS_GENDER").VersionValue().AsString());
        }

        [Fact]
        public void ValuesThatDoNotFitTheAttributeAbortTheLoad()
        {
            // EHR.TEST_NARROW has a field of length 5, too short for the data, and EHR.TEST_FLAG
            // has a Boolean field given values that are not Boolean; each load fails with a
            // message naming that length or type.
            var tooLong = Assert.ThrowsAny<Exception>(() => Load("GENDER", "1.2", "Пол пациента", "1.2.643.0.1.1", Target("EHR.TEST_NARROW")));
            Assert.Contains("имеет длину поля 5", tooLong.ToString());
            var notBoolean = Assert.ThrowsAny<Exception>(() => Load("GENDER", "1.2", "Пол пациента", "1.2.643.0.1.1", Target("EHR.TEST_FLAG")));
            Assert.Contains("имеет тип поля Boolean", notBoolean.ToString());
            // Neither target keeps any item after its failed load.
            Assert.Empty(Items("EHR.TEST_NARROW").Concat(Items("EHR.TEST_FLAG")));
        }

        [Fact]
        public void TreeLoadLinksEachItemToItsParent()
        {
            // The code given here is the OID, matching the list key used for a refbook that has no
            // code.
            Load("1.2.643.0.1.2", "3.0", "Виды медицинской помощи", "1.2.643.0.1.2", Target("EHR.EHR_RUS_CARE_KIND"));
            var items = Items("EHR.EHR_RUS_CARE_KIND").ToDictionary(i => i.ItemCode().AsString());
            // Items 12 and 21 point through Parent to items 1 and 2, and the top-level item 1
            // keeps Parent null.
            Assert.Equal(items["1"].GetId(), ((EntityLookup)items["12"].Fields()["Parent"].Value).GetId());
            Assert.Equal(items["2"].GetId(), ((EntityLookup)items["21"].Fields()["Parent"].Value).GetId());
            Assert.True(items["1"].Fields()["Parent"].IsNull());
        }

        [Fact]
        public void LargeRefbookIsFetchedInParts()
        {
            // All five items of the parted refbook must arrive, in code order and with their
            // addresses.
            Load("MO", "5.1", "Медицинские организации", "1.2.643.0.1.3", Target("EHR.EHR_RUS_MO"));
            var items = Items("EHR.EHR_RUS_MO");
            Assert.Equal(new[] { "0001", "0002", "0003", "0004", "0005" }, items.Select(i => i.ItemCode().AsString()));
            Assert.Equal("пр. Победы, 10", items[2].Fields()["Address"].AsString());
        }

        [Fact]
        public void PartialRefbookGoesThroughTheTempTableAndItsProcedure()
        {
            // This refbook's data is not stored as items; the load is recorded in
            // MemoryDatabase.RefbookLoads as code, name, version, OID and the temp table's column
            // list, which ends with EhrRusID.
            Load("BR9AP1S2QB", "2.0", "Лекарственные препараты", "1.2.643.0.1.4", Target("EHR.EHR_RUS_DRUG"));
            var load = MemoryDatabase.RefbookLoads.Single(l => l[0] == "BR9AP1S2QB");
            Assert.Equal(new[] { "Лекарственные препараты", "2.0", "1.2.643.0.1.4" }, load.Skip(1).Take(3));
            Assert.Equal("[ID] varchar(max),[NAME] varchar(max),[FORM] varchar(max), EhrRusID uniqueidentifier", load[4]);
            Assert.Empty(Items("EHR.EHR_RUS_DRUG"));

            // A service that announces one part and then answers it with no data: four calls, then the load fails.
            var url = ConfigurationManager.AppSettings["NsiServiceUrl"];
            // The shared service is stopped so the local host can take its address.
            program.Nsi.StopAsync().Wait();
            var builder = WebApplication.CreateBuilder();
            builder.WebHost.UseUrls(new Uri(url).GetLeftPart(UriPartial.Authority));
            builder.Logging.ClearProviders();
            var empty = builder.Build();
            int partCalls = 0;
            // The operation is found by searching the request body, and getRefbookPartial must be
            // tried first, since getRefbook is a prefix of both other names.
            empty.MapPost(new Uri(url).AbsolutePath, async context =>
            {
                var call = await new StreamReader(context.Request.Body).ReadToEndAsync();
                var operation = new[] { "getRefbookPartial", "getRefbookParts", "getRefbook" }.First(call.Contains);
                if (operation == "getRefbookPartial") Interlocked.Increment(ref partCalls);
                // getRefbook answers with one item that has a child key, getRefbookParts announces
                // one part, and getRefbookPartial gets an empty answer, so the part never arrives.
                var answer = operation == "getRefbook" ? "<getRefbookReturn xmlns=\"\"><item><children><item><key>03x0003</key></item></children></item></getRefbookReturn>"
                    : operation == "getRefbookParts" ? "<getRefbookPartsReturn xmlns=\"\"><item><key>partsAmount</key><value>1</value></item></getRefbookPartsReturn>" : "";
                context.Response.ContentType = "text/xml; charset=utf-8";
                await context.Response.WriteAsync($"<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body><{operation}Response xmlns=\"urn:service\">{answer}</{operation}Response></s:Body></s:Envelope>");
            });
            empty.StartAsync().Wait();
            try
            {
                // The load runs on a task so that a hang ends after 30 seconds instead of blocking
                // the suite; it must fail reporting part 1 missing, after exactly four partial
                // calls.
                var emptyLoad = Task.Run(() => Load("BR9AP1S2QB", "2.0", "Лекарственные препараты", "1.2.643.0.1.4", Target("EHR.EHR_RUS_DRUG")));
                var error = Assert.ThrowsAny<Exception>(() => emptyLoad.Wait(TimeSpan.FromSeconds(30)));
                Assert.Contains("Часть 1 справочника BR9AP1S2QB не получена", error.ToString());
                Assert.Equal(4, partCalls);
            }
            finally
            {
                empty.StopAsync().Wait();
                // A new service instance replaces the fixture's, so later tests can reach the
                // service again.
                program.Nsi = global::Nsi.Program.Start(url, Path.Combine(AppContext.BaseDirectory, "Data"));
            }
        }

        [Fact]
        public void ServiceErrorIsThrownWithItsText()
        {
            // For an unknown code the service answers with an error, and its code and text appear
            // in the exception chain.
            var error = Assert.ThrowsAny<Exception>(() => Load("NOPE", "1.0", "Нет такого", "", Target("EHR.EHR_RUS_MO")));
            Assert.Contains("Ошибка 03x0002: Справочник NOPE не найден", error.ToString());
        }

        [Fact]
        public void LoadWithoutCodeClearsTheRefbook()
        {
            Load("GENDER", "1.2", "Пол пациента", "1.2.643.0.1.1", Target("EHR.TEST_CLEARED"));
            // GetRefbook with no code and only the refbook record's id in g empties the target's
            // items but keeps the refbook record and its code.
            var clear = new Process("GetRefbook");
            clear.SetParameterValue("g", Refbook("EHR.TEST_CLEARED").GetId());
            clear.Run();
            Assert.Empty(Items("EHR.TEST_CLEARED"));
            Assert.Equal("GENDER", Refbook("EHR.TEST_CLEARED").CodeValue().AsString());
        }
    }
}
