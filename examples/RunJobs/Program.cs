using System;
using PririVio;

namespace RunJobs
{
    /// <summary>
    /// Loads the plug-ins beside PririVio.dll and runs every command of every saved job for each of
    /// the job's clients. The data folder may be given as the first argument.
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            if (args.Length > 0)
            {
                StaticHelpers.TalveTorDataFolder = args[0];
            }
            AppSettings.LoadAppSettings();

            PluginService pluginService = new PluginService();
            foreach (string plugin in pluginService.LoadPlugins())
            {
                Console.WriteLine("Plug-in " + plugin + ": " + string.Join(", ", pluginService.GetAPINames(plugin) ?? new System.Collections.Generic.List<string>()));
            }

            foreach (Job job in new JobService().LoadJobsFromDisk().JobList)
            {
                foreach (JobClient client in job.JobClients)
                {
                    foreach (JobCommand command in job.JobCommands)
                    {
                        Console.WriteLine("Running " + job.JobName + " / " + client.ClientName + " / " + command.CommandName);
                        pluginService.ExecuteCommand(command, job, client);
                    }
                }
            }
            Console.WriteLine("Done. Errors, if any, are in " + System.IO.Path.Combine(StaticHelpers.TalveTorDataFolder, "ErrorLog.txt"));
        }
    }
}
