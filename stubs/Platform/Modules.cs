// Stand-in for the application server's module host: the starter loads modules, registers their
// handlers and holders, starts and stops them; holders keep keyed data under a reader/writer lock.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Threading;
using System.Xml;
using EntityNamespace;
using HandlerInfos;
using KeyedStores;
using ModuleStarters;
using Newtonsoft.Json.Linq;
using ProcessEvents;
using ProcessModel;
using Registration.Core;
using VCLib.Common;
using VCLib.Entities;

namespace HandlerInfos
{
    /// <summary>A handler's module and name.</summary>
    public record HandlerKey(string Module, string Name);
}

namespace VCLib.Common
{
    public partial class ModelContext
    {
        internal readonly Dictionary<HandlerKey, Type> Handlers = new Dictionary<HandlerKey, Type>();

        /// <summary>Registers a handler type under its key unless one is there already.</summary>
        public void SetDefaultHandler(HandlerKey key, Type type) { lock (Handlers) Handlers.TryAdd(key, type); }

        /// <summary>Registers a handler type under its key, in place of any other.</summary>
        public void SetHandler(HandlerKey key, Type type) { lock (Handlers) Handlers[key] = type; }
    }

    public static class ConfigReader
    {
        static XmlNode Element(XmlNode section, string name) => section?.SelectSingleNode(name);

        /// <summary>Reads the attribute (or the text) of the element of that name; a missing element leaves the value.</summary>
        public static void ReadXmlBool(XmlNode section, string name, ref bool value, string attribute)
        {
            var node = Element(section, name);
            var text = node?.Attributes?[attribute]?.Value ?? node?.InnerText;
            if (!string.IsNullOrEmpty(text)) value = text == "1" || (text != "0" && bool.Parse(text));
        }

        public static void ReadXml(XmlNode section, string name, ref int value)
        {
            var node = Element(section, name);
            var text = node?.Attributes?["value"]?.Value ?? node?.InnerText;
            if (!string.IsNullOrEmpty(text)) value = int.Parse(text);
        }
    }
}

namespace GEst.Server
{
    public static class Configuration
    {
        /// <summary>The platform's connection string, from the start program's settings.</summary>
        public static string GetConnectionString() => ConfigurationManager.ConnectionStrings["Platform"]?.ConnectionString ?? "";
    }
}

namespace ContextModel
{
    /// <summary>Plain stand-in of the platform's context base; it has no behaviour here.</summary>
    public class ContextBase { }
}

namespace Hosting
{
    /// <summary>Plain stand-in of the platform's host provider base; it has no behaviour here.</summary>
    public class HostBase { }
}

namespace ModuleStarters
{
    /// <summary>Loads modules, creates their registered handlers and holders, and starts and stops them.</summary>
    public class ModuleStarter
    {
        readonly List<IListener.ModuleBase> modules = new List<IListener.ModuleBase>();
        readonly List<object> created = new List<object>();

        public ModelContext Context => ModelContext.Instance;

        public void Load(IListener.ModuleBase module)
        {
            modules.Add(module);
            module.Initialize();
            module.RegisterHandlers();
        }

        /// <summary>Creates each registered handler: process handlers serve their processes, holders start.</summary>
        public void Start()
        {
            List<Type> types;
            lock (Context.Handlers) types = Context.Handlers.Values.Distinct().ToList();
            foreach (var type in types)
            {
                var instance = Activator.CreateInstance(type, true);
                created.Add(instance);
                if (instance is IHolder holder) holder.Start();
                else if (instance is IProcessHandlers.IProcessHandler handler) ProcessRegistry.AddHandler(handler);
            }
            foreach (var module in modules) module.OnStart();
        }

        public void Stop()
        {
            foreach (var module in modules)
            {
                module.OnStop();
                try { module.DetachLocalDb(); }
                catch (Exception ex) { ErrorLogger.Log(ex.ToString(), module.GetModuleName()); }
            }
            foreach (var item in created)
            {
                if (item is IHolder holder) holder.Stop();
                else if (item is IProcessHandlers.IProcessHandler handler) ProcessRegistry.RemoveHandler(handler);
            }
            created.Clear();
        }
    }
}

namespace IListener
{
    /// <summary>A module of the server: its name, its handlers, and its lifecycle.</summary>
    public abstract class ModuleBase
    {
        protected ModuleBase(ModuleStarter starter) { Starter = starter; }
        public ModuleStarter Starter { get; }
        public ModelContext Conveyor => Starter.Context;
        public abstract string GetModuleName();
        public virtual void Initialize() { }
        public virtual void RegisterHandlers() { }
        public virtual void OnStart() { }
        public virtual void OnStop() { }
        public virtual void OnReset() { }
        public virtual void DetachLocalDb() { }
    }
}

namespace KeyedStores
{
    public enum ServiceState { Stopped, SettingSet }

    public interface IHolder
    {
        void Start();
        void Stop();
    }

    /// <summary>A holder: keyed data under a reader/writer lock, an index rebuilt after each write, start and stop.</summary>
    public abstract class KeyedStoreBase<TKey, TValue> : Processing.ProcessHandler, IHolder
    {
        readonly ReaderWriterLock rwLock = new ReaderWriterLock();
        protected readonly Dictionary<TKey, TValue> innerHashtable = new Dictionary<TKey, TValue>();
        string name, caption;

        public ServiceState State { get; private set; }
        public void SetName(string value) => name = value;
        public void SetCaption(string value) => caption = value;
        public string GetName() => name;

        public void AcquireReaderLock() => rwLock.AcquireReaderLock(Timeout.Infinite);
        public void ReleaseReaderLock() => rwLock.ReleaseReaderLock();
        public void AcquireWriterLock() => rwLock.AcquireWriterLock(Timeout.Infinite);
        public LockCookie UpgradeToWriterLock() => rwLock.UpgradeToWriterLock(Timeout.Infinite);
        public void DowngradeFromWriterLock(ref LockCookie cookie) => rwLock.DowngradeFromWriterLock(ref cookie);

        /// <summary>Releases the writer lock after the index and the watched processes follow the change.</summary>
        public void ReleaseWriterLock()
        {
            try { Reindex(); }
            finally { rwLock.ReleaseWriterLock(); }
        }

        void Reindex()
        {
            ClearIndex();
            RebuildIndex();
            ProcessRegistry.RemoveHandler(this);
            if (State == ServiceState.SettingSet) ProcessRegistry.AddHandler(this);
        }

        protected virtual void RebuildIndex() { }
        protected virtual void ClearIndex() { }
        protected virtual void OnStart() { }
        protected virtual void OnStop() { }

        public void Start()
        {
            State = ServiceState.SettingSet;
            AcquireWriterLock();
            ReleaseWriterLock();
            OnStart();
        }

        public void Stop()
        {
            OnStop();
            State = ServiceState.Stopped;
            ProcessRegistry.RemoveHandler(this);
        }
    }
}

namespace ProcessTargets
{
    /// <summary>
    /// The platform's own handler of data objects: a Save validates and stores the object with the
    /// new objects it holds, then runs KERNEL_INSERT or KERNEL_UPDATE for each; a Delete removes it.
    /// </summary>
    public class DataHandler : Processing.ProcessHandler
    {
        public override List<CommandInfo> GetProcesses() => new List<CommandInfo> { new CommandInfo("Save", null), new CommandInfo("Delete", null), new CommandInfo("KERNEL_INSERT", null), new CommandInfo("KERNEL_UPDATE", null), new CommandInfo("KERNEL_DELETE", null), new CommandInfo("NormCalculation", null) };

        public override void Execute(Process process, ProcessOutput output)
        {
            if (!(process.Object is EntityLookup entity)) return;
            if (process.Name == "Save")
            {
                var graph = entity.Graph().ToList();
                var errors = graph.SelectMany(e => e.Validate().Errors).ToList();
                if (errors.Count > 0) { output.ValidationErrors.AddRange(errors); return; }
                foreach (var item in graph)
                {
                    var kernel = new Process(item.IsNew() ? "KERNEL_INSERT" : "KERNEL_UPDATE", item);
                    item.Stored();
                    process.Add(kernel);
                }
            }
            else if (process.Name == "Delete")
            {
                entity.Removed();
                process.Add(new Process("KERNEL_DELETE", entity));
            }
        }
    }
}

namespace VCLib.Server
{
    /// <summary>
    /// The platform context the host creates: it loads the model files that ship beside the parts,
    /// registers the platform's own handlers, loads the modules and runs their lifecycle.
    /// </summary>
    public class ApplicationServer
    {
        public ModuleStarter Starter { get; } = new ModuleStarter();

        public ApplicationServer(string modelFolder)
        {
            foreach (var file in System.IO.Directory.GetFiles(modelFolder, "*.model", System.IO.SearchOption.AllDirectories).OrderBy(f => f)) ModelContext.Instance.LoadModel(file);
            ProcessRegistry.AddHandler(new ProcessTargets.DataHandler());
            ProcessRegistry.AddHandler(new ReportEngineHandler());
            foreach (var type in new[] { typeof(VCLib.Entities.UserLink), typeof(VCLib.Entities.RoleRef), typeof(VCLib.Entities.DocumentKind), typeof(GroupedReport), typeof(ReportFormatterEntity),
                typeof(ReportParameter), typeof(FieldSet), typeof(FieldSetRelation), typeof(ReportSettings), typeof(StaticGroup), typeof(GroupByItem), typeof(ParameterValue),
                typeof(ReportDocument), typeof(CreateTemplate), typeof(TemplateRelationEntity), typeof(ExportData), typeof(ExportReport), typeof(ExportParameter) })
                ModelContext.Instance.LoadModelClass(((EntityLookup)Activator.CreateInstance(type, true)).GetDataName(), type);
        }

        public void Load(params IListener.ModuleBase[] modules)
        {
            foreach (var module in modules) Starter.Load(module);
        }

        public void Start() => Starter.Start();
        public void Stop() => Starter.Stop();

        /// <summary>
        /// Creates the objects of a data file and saves them: a JSON array of objects whose "DataName" names
        /// their data name and whose id field gives their id; each other key is a field of the model, a nested
        /// object fills a reference and an array a list ("DataName" there only where the target's is not meant).
        /// </summary>
        public void LoadData(string path)
        {
            foreach (JObject values in JArray.Parse(System.IO.File.ReadAllText(path)))
            {
                var dataName = (string)values["DataName"];
                var id = (Guid?)values[ModelContext.Instance.GetDefinition(dataName).AllFields().First(f => f.IsIdentifier()).FieldName];
                Fill(EntityLookup.CreateEntity(dataName, true, null, id), values).Save();
            }
        }

        static EntityLookup Fill(EntityLookup entity, JObject values)
        {
            foreach (var pair in values.Properties().Where(p => p.Name != "DataName"))
            {
                var field = entity.Fields()[pair.Name];
                if (pair.Value is JArray items) foreach (JObject item in items) Fill(((EntityCollection)field).AddNew((string)item["DataName"]), item);
                else if (pair.Value is JObject target) field.SetValue(Fill(EntityLookup.CreateEntity((string)target["DataName"] ?? field.Definition.Target, true), target));
                else field.SetValue(((JValue)pair.Value).Value);
            }
            return entity;
        }
    }
}
