/*
 * Keeps the in-memory list of job clients and its JSON file in the data folder, loads job
 * definitions from disk, counts the clients a plan still allows, and starts, stops or queries a
 * Windows service. The client list is a static field shared by every caller: AddClient and
 * RemoveClient change it, SaveJobClients writes all of it, and LoadJobClients replaces it.
 * CalcNoOfAvailableJobClients reads the list's count, so its result is current only when it is
 * called after the list has been loaded or changed. Each of the three service methods builds a
 * fresh ServiceController and probes its status before acting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using System.Linq;
using Newtonsoft.Json.Linq;
using RestSharp;
using SpreadsheetGear;
using System.ServiceProcess;

namespace PririVio
{
    public static class ClientHelper
    {
        /// <summary>
        /// LoadJobClients replaces this list as a whole, so references taken before a load keep
        /// pointing at the old list.
        /// </summary>
        public static List<JobClient> JobClientList = new List<JobClient>();
        /// <summary>
        /// Only CalcNoOfAvailableJobClients sets this value, and it goes negative when more clients
        /// exist than the plan allows.
        /// </summary>
        public static int NoOfAvailableJobClients = 0;

        /// <summary>
        /// Load all job files .ccjob from the given folder
        /// </summary>
        public static Jobs LoadAppJobsFromDisk(string ApplicationJobsPath)
        {
            Jobs Jobs = new Jobs();
            string folder = ApplicationJobsPath;
            // Only the top folder is searched, and a missing folder makes GetFiles throw before
            // any job is read.
            string[] files = Directory.GetFiles(folder, "*.ccjob", SearchOption.TopDirectoryOnly);
            List<string> Filelist = files.ToList();

            foreach (string file in Filelist)
            {
                // Each file is checked again because it can be removed between listing and
                // reading.
                if (File.Exists(file))
                {
                    string text = File.ReadAllText(file);
                    // A file that is not valid job JSON throws here and stops the whole load, and
                    // the jobs read so far are lost.
                    Job NewJob = JsonConvert.DeserializeObject<Job>(text);
                    Jobs.JobList.Add(NewJob);
                }
            }
            return Jobs;
        }

        public static void AddClient(string ClientId, string ClientName, string AccessToken, string DatabaseAlias = null)
        {
            JobClient jobClient = new JobClient();
            jobClient.ClientId = ClientId;
            jobClient.ClientName = ClientName;
            // The access token is always stored as a client parameter, so JobHelper finds it among
            // the client parameters.
            jobClient.ClientParameters.Add(new CommandParameter("AccessToken", AccessToken));
            if (DatabaseAlias != null)
            {
                jobClient.ClientParameters.Add(new CommandParameter("DatabaseAlias", DatabaseAlias));
            }
            JobClientList.Add(jobClient);
        }

        public static void RemoveClient(JobClient JobClient)
        {
            // Clients are matched by ClientId, not by object identity, so any JobClient with the
            // same id removes the first entry with that id.
            foreach (JobClient JobC in JobClientList)
            {
                if (JobC.ClientId == JobClient.ClientId)
                {
                    JobClientList.Remove(JobC);
                    // The loop must end right after Remove, because continuing to enumerate a list
                    // that has changed would throw.
                    break;
                }
            }
        }

        public static void SaveJobClients()
        {
            string ccFolder = StaticHelpers.TalveTorDataFolder;

            StaticHelpers.CreateDataDirectoryIfNotExists(ccFolder);

            string json = JsonConvert.SerializeObject(JobClientList, Newtonsoft.Json.Formatting.Indented);
            // The whole list is written indented and overwrites any earlier file.
            File.WriteAllText(ccFolder + "\\JobClientList.json", json);
        }

        public static void LoadJobClients()
        {
            string ccFolder = StaticHelpers.TalveTorDataFolder;
            string jobClientFilePath = ccFolder + "\\JobClientList.json";
            if (File.Exists(jobClientFilePath))
            {
                string json = File.ReadAllText(jobClientFilePath);
                // The deserialized list replaces the current one; when the file is missing, the
                // current list is kept unchanged.
                JobClientList = JsonConvert.DeserializeObject<List<JobClient>>(json);
                LogService.WriteToDebugLog("Loaded JobClientList.");
            }
            else
            {
                LogService.WriteToDebugLog("There are no JobClients defined, cant find JobClientList.json in folder: " + jobClientFilePath);
            }
        }

        /// <summary>
        /// Calculate number of available job clients = clients allowed by the plan - defined clients
        /// </summary>
        public static void CalcNoOfAvailableJobClients(string Plan)
        {
            // A plan string that is not in the table below, including null, leaves zero allowed
            // clients.
            int AllowedClients = 0;
            if (Plan == "plan-92b55") { AllowedClients = 1; }
            if (Plan == "plan-e713f") { AllowedClients = 5; }
            if (Plan == "plan-c9a76") { AllowedClients = 20; }
            if (Plan == "plan-7953e") { AllowedClients = 10000; }
            if (Plan == "plan-f0762") { AllowedClients = 10000; }
            if (Plan == "plan-d0ed0") { AllowedClients = 1; }
            if (Plan == "plan-fcQ01") { AllowedClients = 1; }
            if (Plan == "plan-fcY01") { AllowedClients = 1; }
            if (Plan == "plan-8481f") { AllowedClients = 1; }
            if (Plan == "plan-0ef78") { AllowedClients = 1; }

            if (Plan == "plan-fcM02") { AllowedClients = 2; }
            if (Plan == "plan-fcQ02") { AllowedClients = 2; }
            if (Plan == "plan-fcY02") { AllowedClients = 2; }
            if (Plan == "plan-fcM03") { AllowedClients = 3; }
            if (Plan == "plan-fcQ03") { AllowedClients = 3; }
            if (Plan == "plan-fcY03") { AllowedClients = 3; }
            if (Plan == "plan-fcM04") { AllowedClients = 4; }
            if (Plan == "plan-fcQ04") { AllowedClients = 4; }
            if (Plan == "plan-fcY04") { AllowedClients = 4; }

            if (Plan == "plan-c22c6") { AllowedClients = 5; }
            if (Plan == "plan-fcQ05") { AllowedClients = 5; }
            if (Plan == "plan-fcY05") { AllowedClients = 5; }

            if (Plan == "plan-05534") { AllowedClients = 20; }
            if (Plan == "plan-a6077") { AllowedClients = 10000; }
            if (Plan == "plan-bb173") { AllowedClients = 10000; }

            // Example: a plan mapped to 5 with 2 saved clients gives 3, and the same 2 clients
            // with an unknown plan give -2.
            NoOfAvailableJobClients = AllowedClients - JobClientList.Count;
        }

        public static string StartService()
        {
            ServiceController ccService = new ServiceController();
            ccService.ServiceName = "TalveTor Service";
            try
            {
                // Reading Status works as a probe: it throws when the service is not installed or
                // cannot be reached, and that case returns the not-available message.
                string status = ccService.Status.ToString();
            }
            catch(Exception ex)
            {
                LogService.WriteToErrorLog(ex);
                return "TalveTor Service not installed / available";
            }

            // Only a stopped service is started; any other status, including pending or paused,
            // returns the running message without acting.
            if (ccService.Status == ServiceControllerStatus.Stopped)
            {
                try
                {
                    ccService.Start();
                    try
                    {
                        // The wait lasts up to 10 seconds. A timeout here lands in the inner
                        // catch, while a failure in Start lands in the outer one.
                        ccService.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, 0, 10));
                    }
                    catch (Exception ex)
                    {
                        LogService.WriteToEventLog("Error: Cannot start TalveTor Service. See ErrorLog");
                        LogService.WriteToErrorLog(ex);
                        return "Error. Cannot start TalveTor Service. See log files";
                    }
                }
                catch (System.InvalidOperationException ex)
                {
                    LogService.WriteToEventLog("Error: Cannot start TalveTor Service. See ErrorLog");
                    LogService.WriteToErrorLog(ex);
                    return "Error. Cannot start TalveTor Service. See log files";
                }
                return "Service Started";
            }
            else
            {
                return "TalveTor Service running";
            }
        }

        public static string StopService()
        {
            ServiceController ccService = new ServiceController();
            ccService.ServiceName = "TalveTor Service";

            try
            {
                string status = ccService.Status.ToString();
            }
            catch (Exception ex)
            {
                LogService.WriteToErrorLog(ex);
                return "TalveTor Service not installed / available";
            }

            // Only a running service is stopped; any other status returns the not-running message.
            if (ccService.Status == ServiceControllerStatus.Running)
            {
                try
                {
                    ccService.Stop();
                    try
                    {
                        // Waits up to 10 seconds for the stopped status before reporting success.
                        ccService.WaitForStatus(ServiceControllerStatus.Stopped, new TimeSpan(0, 0, 10));
                    }
                    catch (Exception ex)
                    {
                        LogService.WriteToEventLog("Error: Cannot start TalveTor Service. See ErrorLog");
                        LogService.WriteToErrorLog(ex);
                        return "Error. Cannot start TalveTor Service. See log files";
                    }
                }
                catch (System.InvalidOperationException ex)
                {
                    LogService.WriteToEventLog("Error: Cannot start TalveTor Service. See ErrorLog");
                    LogService.WriteToErrorLog(ex);
                    return "Error. Cannot start TalveTor Service. See log files";
                }
                return "Service stopped";
            }
            else
            {
                return "TalveTor Service is not running";
            }

        }

        public static string CheckServiceStatus()
        {
            ServiceController ccService = new ServiceController();
            ccService.ServiceName = "TalveTor Service";
            try
            {
                string status = ccService.Status.ToString();
                // Returns the name of the status enum value, such as Running or Stopped.
                return status;
            }
            catch (Exception ex)
            {
                LogService.WriteToErrorLog(ex);
                return "TalveTor Service not installed / available";
            }

        }


    }
}
