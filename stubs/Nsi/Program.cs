// Stand-in for the federal NSI SOAP service, which cannot be reached from here: a small HTTP service on
// 127.0.0.1 that answers the SOAP calls of the EHR module's client (getRefbookList, getVersionList,
// getRefbook, getRefbookParts, getRefbookPartial) from the refbook files in Data/ and the user keys in
// Data/users.txt. A refbook with more records than its partSize is served in parts.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Nsi
{
    /// <summary>A refbook file: code, name, OID, versions (oldest first), part size (0: never split) and records.</summary>
    public class Refbook
    {
        public string Code { get; set; } = "";
        public string Name { get; set; } = "";
        public string Oid { get; set; } = "";
        public List<string> Versions { get; set; } = new List<string>();
        public int PartSize { get; set; }
        public List<Dictionary<string, string>> Records { get; set; } = new List<Dictionary<string, string>>();
    }

    public static class Program
    {
        static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        static readonly XNamespace Service = "urn:service";

        /// <summary>Starts the service on the URL (http://host:port/path) with the files of a data folder.</summary>
        public static WebApplication Start(string url, string dataFolder)
        {
            var uri = new Uri(url);
            var users = File.ReadAllLines(Path.Combine(dataFolder, "users.txt")).Select(u => u.Trim()).Where(u => u != "").ToHashSet();
            var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
            var refbooks = Directory.GetFiles(dataFolder, "*.json").OrderBy(f => f, StringComparer.Ordinal)
                .Select(f => JsonSerializer.Deserialize<Refbook>(File.ReadAllText(f), options)).ToList();
            var builder = WebApplication.CreateBuilder();
            builder.WebHost.UseUrls(uri.GetLeftPart(UriPartial.Authority));
            builder.Logging.ClearProviders();
            var app = builder.Build();
            app.MapPost(uri.AbsolutePath, async context =>
            {
                var call = (await XDocument.LoadAsync(context.Request.Body, LoadOptions.None, context.RequestAborted)).Root.Element(Soap + "Body").Elements().First();
                string Arg(string name) => call.Elements().FirstOrDefault(e => e.Name.LocalName == name)?.Value;
                var answer = Answer(call.Name.LocalName, users.Contains(Arg("userKey") ?? ""), refbooks, Arg("refbookCode"), Arg("version"), Arg("part"));
                var body = new XElement(Service + (call.Name.LocalName + "Response"),
                    new XElement(call.Name.LocalName + "Return", answer.Select(ToXml)));
                context.Response.ContentType = "text/xml; charset=utf-8";
                await context.Response.WriteAsync(new XDocument(new XElement(Soap + "Envelope", new XElement(Soap + "Body", body))).ToString(SaveOptions.DisableFormatting));
            });
            app.StartAsync().GetAwaiter().GetResult();
            return app;
        }

        /// <summary>The nodes that answer one call: a node per record or version, or one node holding an 03x code.</summary>
        static List<Node> Answer(string operation, bool knownUser, List<Refbook> refbooks, string code, string version, string part)
        {
            if (!knownUser) return Error("03x0001", "Пользователь не найден");
            if (operation == "getRefbookList")
                return refbooks.Select(r => Record(new Dictionary<string, string> { ["S_CODE"] = r.Code, ["S_NAME"] = r.Name, ["OID"] = r.Oid })).ToList();
            var refbook = refbooks.FirstOrDefault(r => code != null && (code == r.Code || code == r.Oid));
            if (refbook == null) return Error("03x0002", $"Справочник {code} не найден");
            if (operation == "getVersionList")
                return refbook.Versions.Select(v => Record(new Dictionary<string, string> { ["S_VERSION"] = v })).ToList();
            if (!refbook.Versions.Contains(version)) return Error("03x0004", $"Версия {version} справочника {code} не найдена");
            var size = refbook.PartSize > 0 ? refbook.PartSize : Math.Max(refbook.Records.Count, 1);
            var parts = (refbook.Records.Count + size - 1) / size;
            switch (operation)
            {
                case "getRefbook":
                    return parts > 1 ? Error("03x0003", "Справочник слишком большой, загрузите его по частям") : refbook.Records.Select(Record).ToList();
                case "getRefbookParts":
                    return new List<Node> { Record(new Dictionary<string, string> { ["partsAmount"] = parts.ToString() }) };
                case "getRefbookPartial":
                    if (!int.TryParse(part, out var number) || number < 1 || number > parts) return Error("03x0005", $"Часть {part} справочника {code} не найдена");
                    return refbook.Records.Skip((number - 1) * size).Take(size).Select(Record).ToList();
                default:
                    return Error("03x0006", $"Операция {operation} не поддерживается");
            }
        }

        class Node
        {
            public string Key;
            public string Value;
            public List<Node> Children = new List<Node>();
        }

        static Node Record(Dictionary<string, string> fields) =>
            new Node { Children = fields.Select(f => new Node { Key = f.Key, Value = f.Value }).ToList() };

        static List<Node> Error(string key, string text) => new List<Node> { Record(new Dictionary<string, string> { [key] = text }) };

        static XElement ToXml(Node node) => new XElement("item",
            node.Key == null ? null : new XElement("key", node.Key),
            node.Value == null ? null : new XElement("value", node.Value),
            node.Children.Count == 0 ? null : new XElement("children", node.Children.Select(ToXml)));

        public static void Main(string[] args)
        {
            var app = Start(args.Length > 0 ? args[0] : "http://127.0.0.1:5081/nsi", Path.Combine(AppContext.BaseDirectory, "Data"));
            Console.WriteLine("NSI stand-in started; Ctrl+C stops.");
            app.WaitForShutdown();
        }
    }
}
