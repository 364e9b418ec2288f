/*
 * Covers jobs and clients on disk and in memory: ClientHelper's static client list and its plan
 * count, JobService saving a job to the test's data folder and loading it back, and JobHelper's
 * lookup order for a parameter. ClientHelper keeps its list in a static field, so the test resets
 * it before use and again before loading, which proves the loaded client came from disk.
 */
using System.Collections.Generic;
using PririVio;
using Xunit;

namespace PririVio.Tests
{
    public class JobTests : DataFolder
    {
        [Fact]
        public void ClientsAreAddedRemovedSavedAndCountedAgainstThePlan()
        {
            ClientHelper.JobClientList = new List<JobClient>();
            // The first client gets a database alias and the second none. Removing by ClientId
            // alone drops the first, so only the second survives the save and load.
            ClientHelper.AddClient("556677-8899", "Alfa AB", "token-a", "Main");
            ClientHelper.AddClient("112233-4455", "Beta AB", "token-b");
            ClientHelper.RemoveClient(new JobClient { ClientId = "556677-8899" });
            ClientHelper.SaveJobClients();

            ClientHelper.JobClientList = new List<JobClient>();
            ClientHelper.LoadJobClients();

            JobClient client = Assert.Single(ClientHelper.JobClientList);
            Assert.Equal("Beta AB", client.ClientName);
            // The token given to AddClient becomes the client's only parameter, named AccessToken.
            CommandParameter token = Assert.Single(client.ClientParameters);
            Assert.Equal("AccessToken", token.Name);
            Assert.Equal("token-b", token.Value);

            // A known plan sets the count of available clients, 2 here. An unknown plan sets it to
            // -1 instead of throwing.
            ClientHelper.CalcNoOfAvailableJobClients("plan-fcM03");
            Assert.Equal(2, ClientHelper.NoOfAvailableJobClients);
            ClientHelper.CalcNoOfAvailableJobClients("no-such-plan");
            Assert.Equal(-1, ClientHelper.NoOfAvailableJobClients);
        }

        [Fact]
        public void SavedJobIsLoadedAgain()
        {
            JobService jobService = new JobService();
            // A fresh data folder holds no saved jobs, so the list is empty before the save.
            Assert.Empty(jobService.LoadJobsFromDisk().JobList);

            Job job = new Job { JobId = "556677-8899", JobName = "Alfa AB", DatabaseAlias = "Main", ExecuteEveryNnSec = 600 };
            job.JobParameters.Add(new CommandParameter("AccessToken", "token-a"));
            // The enum values and the run interval are set so the reload shows they survive the
            // saved form.
            job.JobCommands.Add(new JobCommand { CommandName = "Customers", PluginName = "FortnoxPlugin", TargetType = TargetType.Spreadsheet, LoadMethod = LoadMethod.TempFillReplaceRecords });
            job.JobClients.Add(new JobClient { ClientId = "556677-8899", ClientName = "Alfa AB" });
            jobService.SaveJobToDisk(job);

            Job loaded = Assert.Single(jobService.LoadJobsFromDisk().JobList);
            Assert.Equal("Alfa AB", loaded.JobName);
            Assert.Equal(600, loaded.ExecuteEveryNnSec);
            Assert.Equal("token-a", loaded.JobParameters[0].Value);
            Assert.Equal(TargetType.Spreadsheet, loaded.JobCommands[0].TargetType);
            Assert.Equal(LoadMethod.TempFillReplaceRecords, loaded.JobCommands[0].LoadMethod);
            Assert.Equal("556677-8899", loaded.JobClients[0].ClientId);
        }

        [Fact]
        public void ParameterIsTakenFromCommandThenClientThenJob()
        {
            JobCommand command = new JobCommand();
            JobClient client = new JobClient();
            Job job = new Job();
            JobHelper helper = new JobHelper();
            // Each step adds the same name at a higher level: the job's value is used alone, the
            // client's overrides the job's, and the command's overrides both. A name set nowhere
            // gives null.
            job.JobParameters.Add(new CommandParameter("FileName", "job.xlsx"));
            Assert.Equal("job.xlsx", helper.GetCommandParameterValue("FileName", command, job, client));
            client.ClientParameters.Add(new CommandParameter("FileName", "client.xlsx"));
            Assert.Equal("client.xlsx", helper.GetCommandParameterValue("FileName", command, job, client));
            command.CommandParameters.Add(new CommandParameter("FileName", "command.xlsx"));
            Assert.Equal("command.xlsx", helper.GetCommandParameterValue("FileName", command, job, client));
            Assert.Null(helper.GetCommandParameterValue("SchemaName", command, job, client));
        }
    }
}
