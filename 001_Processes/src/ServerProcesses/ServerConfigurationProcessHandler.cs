/*
 * Serves three process names. ServerConfigurationProcess returns an app setting or the server's
 * local time. Execute marks the two number processes as needing a transaction, and
 * ExecuteNumberProcess then draws their number from the sp_GenerateNumber stored procedure on that
 * transaction. The Gibdd variant further maps the drawn number onto a certificate blank series
 * given in its parameters.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using System.Configuration;
using System.Data.SqlClient;

using VCLib.Common;

using CommandRunners;
using DataAccess;
using ProcessModel;
using Processing;
using SqlAccess;


namespace ServerProcesses
{
    class ServerConfigurationProcessHandler : ProcessHandler
    {
        public override List<CommandInfo> GetProcesses()
        {
            var result = base.GetProcesses();
            result.Add(new CommandInfo("ServerConfigurationProcess", null));
            result.Add(new CommandInfo("GenerateNumberProcess", null));
            result.Add(new CommandInfo("GenerateSpravkaGibddNumberProcess", null));
            return result;
        }

        public override void Execute(Process callee, ProcessOutput output)
        {
            if (callee.Name == "ServerConfigurationProcess")
            {
                // The process object is the setting key. The key GetDateTime is special-cased and
                // returns the server's current local time instead of a setting.
                var key = callee.Object as string;
                var value = ConfigurationManager.AppSettings[key];
                if (key == "GetDateTime")
                {
                    output[callee] = DateTime.Now;
                }
                else
                {
                    output[callee] = value;
                }
            }
            if (callee.Name == "GenerateNumberProcess" || callee.Name == "GenerateSpravkaGibddNumberProcess")
            {
                // Execute only flags the number processes; the number itself is produced in
                // ExecuteNumberProcess.
                callee.NeedTransaction = true;
            }
        }

        public override void ExecuteNumberProcess(Process callee, ProcessOutput output)
        {
            if (callee.Name == "GenerateNumberProcess" || callee.Name == "GenerateSpravkaGibddNumberProcess")
            {
                var entityId = (int)callee.GetParameterValue("EntityID");
                var numberName = (string)callee.GetParameterValue("NumberName");
                var count = callee.GetParameterValue("Count");

                CancellationToken token;
                // Gets a transaction and a token from Database. The command runs on that
                // transaction's connection and is cancelled through that token.
                var transaction = Database.GetTransaction(out token);
               
                using (var cmd = ConnectionFactory.GetDefault().CreateCommand())
                {
                    cmd.Connection = transaction.Connection;
                    cmd.Transaction = transaction;
                    cmd.CommandText = "sp_GenerateNumber";
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.Add(new SqlParameter("@EntityID", entityId));
                    cmd.Parameters.Add(new SqlParameter("@NumberName", numberName));
                    // Count is optional and is passed only when given; when present it must be a
                    // boxed int for the cast.
                    if (count != null)
                        cmd.Parameters.Add(new SqlParameter("@count", (int)count));
                    // Receives the procedure's RETURN value, which SQL Server gives as an int, so
                    // the cast below holds. A value of -1 is read as failure.
                    var prm=new SqlParameter("Result", null);
                    prm.Direction = ParameterDirection.ReturnValue;
                    cmd.Parameters.Add(prm);
                    CommandRunner.ExecuteCommand(cmd, ExecutionModes.CommandBehavior.NonQuery, token);
                    var result = (int)prm.Value;
                    if (result == -1) 
                    { 
                        callee.Abort("Ошибка выполнения процедуры 'sp_GenerateNumber'."); 
                    }
                    output[callee] = result;
                    // The Gibdd variant replaces the plain number with a blank number, but only
                    // after a draw that did not return -1.
                    if (callee.Name == "GenerateSpravkaGibddNumberProcess" && result != -1)
                        output[callee] = GibddCertificateNumber(callee, result);
                }
            }
        }

        /// <summary>
        /// The drawn number as a certificate blank number of the series range: the first draw gives
        /// StartSeriaNumber, each next one the number after it, kept to its width; a number past
        /// EndSeriaNumber aborts the process.
        /// </summary>
        static string GibddCertificateNumber(Process callee, int drawn)
        {
            var start = (string)callee.GetParameterValue("StartSeriaNumber");
            var end = (string)callee.GetParameterValue("EndSeriaNumber");
            // Example with start "000100" and end "000199": drawn 1 gives 100, drawn 5 gives 104,
            // and drawn 101 gives 200, which is past 199, so the process is aborted.
            var number = long.Parse(start) + drawn - 1;
            if (number > long.Parse(end))
                callee.Abort("Номера бланков серии " + start + " - " + end + " исчерпаны.");
            // Left-padding to the width of start keeps leading zeros, giving "000104" rather than
            // "104".
            return number.ToString().PadLeft(start.Length, '0');
        }

       
    }
}
