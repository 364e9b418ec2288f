/*
 * Holds shared job counters and the enums for a job's run status, where a command's data is
 * written, and how a load replaces a table.
 */
using System.ServiceProcess;
using System.Security.Principal;
using RestSharp;



namespace PririVio
{
    public static class AppStatistics
    {
        public static int NoOfJobsExecuted = 0;
        public static int NoOfJobsCommandsExecuted = 0;
    }

    public enum JobStatus
    {
        NotRunning = 0,
        Running = 1,
        Error = 2
    }



    public enum TargetType
    {
        /// <summary>
        /// Zero, so an unset TargetType counts as SQL Server.
        /// </summary>
        SQLServer = 0,
        Spreadsheet = 1,
        LocalStorage_SQLite = 2
    }

    public enum LoadMethod
    {
        DeleteFill = 0,
        DropCreateFill = 1,
        TempFillReplaceTable = 2,
        TempFillReplaceRecords = 3,
        CreateBasedOnAPIColumns = 4,
    }




}
