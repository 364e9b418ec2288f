/*
 * Contract that PluginService finds by reflection in loaded DLLs; each plugin is built with a
 * parameterless constructor, then asked for table names and data.
 */
using System.Data.SqlClient;
using System.Collections.Generic;


namespace PririVio
{
    public interface IPlugin
    {
        string Name { get;}
        List<string> APINameList { get; }

        string GetTableName(JobCommand JobCommand, Job Job, JobClient JobClient);
        
        CommandDataPackage ExecuteCommand(JobCommand JobCommand, Job Job, JobClient JobClient);

        string GeneratePluginJsonFile();
        
    }



}
