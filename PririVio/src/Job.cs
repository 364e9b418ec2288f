using System;
using System.Collections.Generic;
using System.Data;

namespace PririVio
{
    /// <summary>
    /// A job as kept in its .ccjob file: parameters for all its commands, the clients it runs for
    /// and the commands it runs.
    /// </summary>
    public class Job
    {
        public string JobId { get; set; }
        public string JobName { get; set; }
        public string DatabaseAlias { get; set; }
        public int ExecuteEveryNnSec { get; set; }
        public List<CommandParameter> JobParameters { get; set; } = new List<CommandParameter>();
        public List<JobClient> JobClients { get; set; } = new List<JobClient>();
        public List<JobCommand> JobCommands { get; set; } = new List<JobCommand>();
    }

    public class Jobs
    {
        public List<Job> JobList { get; set; } = new List<Job>();
    }

    public class JobClient
    {
        public string ClientId { get; set; }
        public string ClientName { get; set; }
        public List<CommandParameter> ClientParameters { get; set; } = new List<CommandParameter>();
    }

    public class JobCommand
    {
        public string CommandName { get; set; }
        public string PluginName { get; set; }
        public string SchemaName { get; set; }
        public string TableName { get; set; }
        public string FileName { get; set; }
        public TargetType TargetType { get; set; }
        public LoadMethod LoadMethod { get; set; }
        public DateTime LastLoadDateTime { get; set; }
        public List<CommandParameter> CommandParameters { get; set; } = new List<CommandParameter>();
    }

    public class CommandParameter
    {
        public string Name { get; set; }
        public string Value { get; set; }

        public CommandParameter(string Name, string Value)
        {
            this.Name = Name;
            this.Value = Value;
        }
    }

    /// <summary>
    /// A plugin's result: the tables it read, with the command, job and client they belong to.
    /// </summary>
    public class CommandDataPackage
    {
        public JobCommand JobCommand { get; set; }
        public Job Job { get; set; }
        public JobClient JobClient { get; set; }
        public DataSet DataSet { get; set; }
    }
}
