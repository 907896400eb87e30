/*
 * Plugs the EHR module into the host. Initialize binds stored table names to entity types.
 * RegisterHandlers binds handler types to keys built from the module name, and binds three refbook
 * process names to one shared RefbookLoader instance. DetachLocalDb takes the database named in
 * the configured connection string offline on LocalDB, detaches it, and wraps any failure in one
 * exception.
 */
using System;
using System.Configuration;
using System.Data.SqlClient;

using EhrRusRefbookLoader;
using HandlerInfos;
using IListener;
using IProcessHandlers;
using ModuleStarters;

namespace Ehr
{
    public class PipeChannelListener : ModuleBase
    {
        public PipeChannelListener(ModuleStarter starter) : base(starter)
        {
        }

        public override string GetModuleName()
        {
            // Module name that forms the first half of every handler key built in
            // RegisterHandlers.
            return "EHR";
        }

        public static void Startup()
        {
        }

        public static void ConfigureStarter(ModuleStarter starter)
        {
        }

        public override void Initialize()
        {
            Conveyor.LoadModelClass("EHR.EHR_RUS_REF_BOOKS", typeof(EHR.Entities.RefbookEntity));
            Conveyor.LoadModelClass("EHR.EHR_RUS_ITEM", typeof(EHR.Entities.ProcessItem));
            Conveyor.LoadModelClass("EHR.EHR_RUS_TREE", typeof(EHR.Entities.TreeNode));
            Conveyor.LoadModelClass("VCLib.ENTITY", typeof(EHR.Entities.EntityTarget));
        }

        public override void RegisterHandlers()
        {
            ConfigurationManager.GetSection("EHR.Server");
            Conveyor.SetDefaultHandler(new HandlerKey(GetModuleName(), "LoadEHRProcessHandler"), typeof(RefbookLoader));
            // One loader instance serves all three refbook process names below, so any state it
            // keeps is shared among them.
            IProcessHandler handler = new RefbookLoader();
            Registration.Core.ProcessRegistry.AddHandler("GetRefbookList", null, handler);
            Registration.Core.ProcessRegistry.AddHandler("GetVersionList", null, handler);
            Registration.Core.ProcessRegistry.AddHandler("GetRefbook", null, handler);
            Conveyor.SetDefaultHandler(new HandlerKey(GetModuleName(), "VersionProcessPlugin"), typeof(Processes.Versioning.VersionProcessPlugin));
            Conveyor.SetDefaultHandler(new HandlerKey(GetModuleName(), "ServerConfigurationProcessHandler"), typeof(ServerProcesses.ServerConfigurationProcessHandler));
            Conveyor.SetDefaultHandler(new HandlerKey(GetModuleName(), "DeleteProcessPlugin"), typeof(Processes.Deletion.DeleteProcessPlugin));
            Conveyor.SetDefaultHandler(new HandlerKey(GetModuleName(), "PersonCardHandler"), typeof(SaveHandlers.PersonCardHandler));
            Conveyor.SetDefaultHandler(new HandlerKey(GetModuleName(), "VersionHolder"), typeof(VersionHolders.VersionHolder));
        }

        public override void OnStart()
        {
        }

        public override void OnStop()
        {
        }

        public override void DetachLocalDb()
        {
            try
            {
                string connectionString = GEst.Server.Configuration.GetConnectionString();
                string database = string.Empty;
                // Finds the database name in the connection string. For "Data Source=x;Initial
                // Catalog=Ehr", the part "Initial Catalog=Ehr" splits into two pieces and database
                // becomes "Ehr". With no such part, or no '=' in it, database stays empty and
                // nothing is detached.
                string[] parts = connectionString.Split(new char[] { ';' });
                foreach (string part in parts)
                {
                    if (part.Contains("Initial Catalog"))
                    {
                        string[] pair = part.Split(new char[] { '=' });
                        if (pair.Length <= 1)
                        {
                            break;
                        }
                        database = pair[1];
                        break;
                    }
                }
                if (database != string.Empty)
                {
                    // Works through master, because the database being detached cannot be the
                    // connection's own catalog.
                    using (var connection = new SqlConnection("Data Source=(LocalDB)\\v11.0;Initial Catalog=master;Integrated Security=True"))
                    {
                        connection.Open();
                        // Setting the database offline with ROLLBACK IMMEDIATE ends other
                        // sessions, so open connections do not block sp_detach_db. The name is
                        // bracket-quoted because ALTER DATABASE cannot take it as a parameter.
                        using (var offline = new SqlCommand(string.Format("ALTER DATABASE {0} SET OFFLINE WITH ROLLBACK IMMEDIATE", QuoteName(database)), connection))
                        {
                            offline.ExecuteNonQuery();
                        }
                        using (var detach = new SqlCommand("exec sp_detach_db @dbname", connection))
                        {
                            detach.Parameters.AddWithValue("@dbname", database);
                            detach.ExecuteNonQuery();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a null connection string or a failed command, is rethrown
                // with the original as the inner exception.
                throw new Exception("Error: Fail to detach LocalDB file", ex);
            }
        }

        private static string QuoteName(string name)
        {
            // Doubles each closing bracket so the name cannot end the quote early: a]b becomes
            // [a]]b].
            return "[" + name.Replace("]", "]]") + "]";
        }
    }
}
