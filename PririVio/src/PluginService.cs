using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;

using System.Data;

namespace PririVio
{
    /// <summary>
    /// Discovers IPlugin implementations among the DLLs next to the program, creates one instance
    /// of each, and runs job commands through the plugin whose Name matches the command's
    /// PluginName.
    /// </summary>
    public class PluginService
    {
        private ICollection<IPlugin> plugins; //stores reference to all the loaded plugins
        private List<string> loadedPlugins; //contains a list of loaded plugin names ie. CC7, CC9 etc.
        private Dictionary<string, List<string>> loadedAPIs; //holds a list of all the API names for each plugin <PluginName, List<APINames>>
        private JobHelper jobHelper = new JobHelper(); //help deal with working out parameter values.
        private DBService dbService = new DBService();
        private SpreadsheetService spreadsheetService = new SpreadsheetService();



        //find all plugins (.dlls) in job bin folder.
        //load them into this app.
        public List<string> LoadPlugins()
        {
            LogService.WriteToDebugLog("Starting to load Plugins");
            string pluginPath = StaticHelpers.AssemblyDirectory;
            string[] files = null;

            if (Directory.Exists(pluginPath))
            {
                files = Directory.GetFiles(pluginPath, "*.dll");

            }

            // If the folder does not exist, files stays null and this line throws, so a missing
            // folder is not reported through the returned list.
            if (files.Count() == 0)
            {
                LogService.WriteToDebugLog("Error: There are no valid plugins in the TalveTor program files directory.");

                string pluginErrorMessage = "Error: There are no valid plugins in the TalveTor program files directory.";
                // On an empty folder the returned list holds the error text instead of plugin
                // names, and plugins and loadedAPIs stay unset, so GetPlugin and GetAPINames will
                // throw until a load succeeds.
                loadedPlugins = new List<string>();
                loadedPlugins.Add(pluginErrorMessage);


                return loadedPlugins;
            }
            //*** Create Assemblies from the files***//
            //Populate List of Assemblies from those Files
            ICollection<Assembly> assemblies = new List<Assembly>(files.Length);
            foreach (string f in files)
            {
                // Every DLL in the folder is loaded, including the program's own libraries; a file
                // that is not a .NET assembly, such as a native library, is skipped.
                AssemblyName an;
                try
                {
                    an = AssemblyName.GetAssemblyName(f);
                }
                catch (BadImageFormatException)
                {
                    continue;
                }
                Assembly assembly = Assembly.Load(an);
                assemblies.Add(assembly);
            }


            //** Create Plugins from the Assemblies***//
            Type pluginType = typeof(IPlugin);
            ICollection<Type> pluginTypes = new List<Type>();

            //loop through all the assemblies
            foreach (Assembly assembly in assemblies)
            {
                if (assembly != null)
                {
                    //get all the types in the assembly for example SalesForce.ProcessJobCommand
                    Type[] types = assembly.GetTypes();

                    //loop through all the types find the ones that have the inteface IPlugin
                    foreach (Type type in types)
                    {
                        // Interfaces and abstract classes cannot be created by Activator, so only
                        // concrete types are kept.
                        if (type.IsInterface || type.IsAbstract)
                        {
                            continue;
                        }
                        else
                        {
                            // Matching by full name also accepts a type that implements an IPlugin
                            // interface from a different assembly, and the cast below would then
                            // fail.
                            if (type.GetInterface(pluginType.FullName) != null)
                            {
                                pluginTypes.Add(type);
                            }
                        }
                    }
                }
            }
            //Create List of Plugin Instances
            plugins = new List<IPlugin>(pluginTypes.Count);
            foreach (Type type in pluginTypes)
            {
                //create an intance of the Plugin (Activator = dynamically create an instance of a type)
                IPlugin plugin = (IPlugin)Activator.CreateInstance(type);
                plugins.Add(plugin);
            }




            //List of Plugins Loaded - return to program GUI for display.
            loadedPlugins = new List<string>(); //contains a list of loaded plugin names ie. CC7, CC9 etc.
            loadedAPIs = new Dictionary<string, List<string>>(); //holds a list of all the API names for each plugin <PluginName, List<APINames>>
            foreach (IPlugin p in plugins)
            {
                loadedPlugins.Add(p.Name);

                // Adding a second plugin with the same Name throws, which is logged here; that
                // name then appears twice in loadedPlugins while only the first plugin's API list
                // is kept.
                try
                {
                    loadedAPIs.Add(p.Name, p.APINameList);
                }
                catch (Exception ex)
                {
                    LogService.WriteToErrorLog(ex);
                }

            }

      
            LogService.WriteToDebugLog("Plugins loaded.");
            return loadedPlugins;

    

        }


        //Returns List of Loaded Plugins - used at program start-up to display info to the user.
        public List<string> GetLoadedPlugins()
        {
            return loadedPlugins;
        }

        /// <summary>
        /// Returns null for an unknown plugin name rather than an empty list.
        /// </summary>
        public List<string> GetAPINames(string PluginName)
        {
            List<string> ReturnList;
            if (loadedAPIs.TryGetValue(PluginName, out ReturnList))
            {
                return ReturnList;
            }
            else
            { return null; }
        }

        /// <summary>
        /// Returns null when no loaded plugin has the given name.
        /// </summary>
        public string GeneratePluginJsonFile(string PluginName)
        {
            IPlugin p = GetPlugin(PluginName);

            if (p != null)
            {
                return p.GeneratePluginJsonFile();
            }
            else { return null; }
    
        }

        /// <summary>
        /// Works out where the command's output goes, reads the last load time for SQL Server
        /// targets, runs the plugin and writes the resulting tables to the database or to a
        /// spreadsheet. Errors are logged and never rethrown.
        /// </summary>
        public void ExecuteCommand(JobCommand JobCommand, Job Job, JobClient JobClient)
        {

            //Find the right plugin.
            IPlugin plugin = GetPlugin(JobCommand.PluginName);
            if (plugin == null)
            {
                LogService.WriteToErrorLog(new Exception("ExecuteCommand Cannot find plugin: " + JobCommand.PluginName + " " + JobClient.ClientId + " " + Job.JobId + " " + Job.JobName + " " + JobCommand.PluginName + " " + JobCommand.CommandName + Job.DatabaseAlias));
            }

            if (plugin != null)
            {

                try
                {
                    //get Target Type for Job Command.
                    if (jobHelper.GetCommandParameterValue("TargetType", JobCommand, Job, JobClient) == "Spreadsheet")
                    {
                        // The file name is only read for spreadsheet targets; any other TargetType
                        // value leaves the command's existing TargetType in place.
                        JobCommand.TargetType = TargetType.Spreadsheet;
                        JobCommand.FileName = jobHelper.GetCommandParameterValue("FileName", JobCommand, Job, JobClient);
                    }

                    // An existing SQLServer TargetType also qualifies, so the schema and table
                    // name are resolved even when the parameter is absent.
                    if (jobHelper.GetCommandParameterValue("TargetType", JobCommand, Job, JobClient) == "SQLServer" || JobCommand.TargetType == TargetType.SQLServer)
                    {
                        //get Schema for Job Command.
                        string SchemaName = jobHelper.GetCommandParameterValue("SchemaName", JobCommand, Job, JobClient);
                        // A null schema keeps whatever schema the command already had.
                        if(SchemaName != null)
                        {
                            JobCommand.SchemaName = SchemaName;
                        }
                        //get TableName from JobCommand.
                        JobCommand.TableName = plugin.GetTableName(JobCommand, Job, JobClient);
                        // Only an empty alias is replaced; a null alias is left as it is.
                        if (Job.DatabaseAlias == "")
                        { Job.DatabaseAlias = jobHelper.GetCommandParameterValue("DatabaseAlias", JobCommand, Job, JobClient); }
                    }
                }
                catch (Exception ex)
                { LogService.WriteToErrorLog(new Exception(ex.Message + " " + ex.InnerException + " " + JobClient.ClientId + " " + Job.JobId + " " + Job.JobName + " " + JobCommand.PluginName + " " + JobCommand.CommandName + "  Stacktrace: " + ex.StackTrace,ex)); }
          


                //get JobCommand Last Load DateTime. Load from Command Table - LastLoadDateTime column.
                if (JobCommand.TargetType == TargetType.SQLServer)
                {
                    try
                    {
                    // Runs only for SQL Server targets, so spreadsheet commands keep whatever
                    // LastLoadDateTime they already carry.
                    JobCommand.LastLoadDateTime = dbService.GetJobCommandLastLoadDateTime(JobCommand, Job, JobClient);
                    LogService.WriteToDebugLog("LastLoadDateTime from table " + JobCommand.TableName + " is: " +JobCommand.LastLoadDateTime.ToString());
                    }
                    catch(Exception ex)
                    { LogService.WriteToErrorLog(new Exception(ex.Message + " " + ex.InnerException + " " + JobClient.ClientId + " " + Job.JobId + " " + Job.JobName + " " + JobCommand.PluginName + " " + JobCommand.CommandName + " Stacktrace: " + ex.StackTrace)); }
                }

                //create DataPackage Object - DataTable/DataSet, JobCommand, Job and JobClient objects.

                //Load Data Table into CommandDataPackage.DataSet Tables
                LogService.WriteToDebugLog("PluginService ExecuteCommand Request data from Plugin:" + plugin.Name + " CommandName: " + JobCommand.CommandName + " LastLoadDateTime: " + JobCommand.LastLoadDateTime.ToString("yyyy-MM-dd HH:mm:ss"));
                // Captured before the plugin runs and passed on as the load time, so it marks the
                // start of the fetch rather than the write.
                DateTime LoadStarted = DateTime.Now;
                CommandDataPackage commandDataPackage = ExecuteCommandDataPackage(plugin, JobCommand, Job, JobClient);

                // A null package means the plugin threw and the error was already logged.
                if (commandDataPackage != null && commandDataPackage.DataSet.Tables.Count > 0)
                {
                    string TableList = " ";
                    foreach (DataTable t in commandDataPackage.DataSet.Tables)
                    {
                        // Empty tables are still written to the target; they are only left out of
                        // the log text.
                        if (t.Rows.Count > 0)
                        {
                            TableList = TableList + " Table:" + t.TableName + " Records: " + t.Rows.Count;
                        }
                    }
                    // The list starts as a single space, so still being that value means every
                    // table was empty and nothing is logged.
                    if(TableList != " "){ LogService.WriteToEventLog("Client: " + commandDataPackage.JobClient.ClientId + " Recived DataSet with Tables:" + TableList);
                    LogService.WriteToDebugLog("Client: " + commandDataPackage.JobClient.ClientId + " Recived DataSet with Tables:" + TableList); }

                    if (JobCommand.TargetType == TargetType.SQLServer)
                    {
                        try { dbService.LoadDataToDatabase(commandDataPackage, LoadStarted); }
                        catch (Exception ex)
                        { LogService.WriteToErrorLog(new Exception(ex.Message + " " + ex.InnerException + " " + JobClient.ClientId + " " + Job.JobId + " " + Job.JobName + " " + JobCommand.PluginName + " " + JobCommand.CommandName + Job.DatabaseAlias + " Stacktrace: " + ex.StackTrace, ex)); }
                    }

                    if (JobCommand.TargetType == TargetType.Spreadsheet)
                    {
                        try { spreadsheetService.CreateSpreadsheetFile(commandDataPackage, LoadStarted); }
                        catch (Exception ex)
                        { LogService.WriteToErrorLog(new Exception(ex.Message + " " + ex.InnerException + " " + JobClient.ClientId + " " + Job.JobId + " " + Job.JobName + " " + JobCommand.PluginName + " " + JobCommand.CommandName +  Job.DatabaseAlias + " Stacktrace: " + ex.StackTrace, ex)); }
                    }

                }
 

            }

       }

        /// <summary>
        /// Returns null when the plugin throws, after logging every command and job parameter
        /// except ClientSecret.
        /// </summary>
        public CommandDataPackage ExecuteCommandDataPackage(IPlugin Plugin, JobCommand JobCommand, Job Job, JobClient JobClient)
        {

            try
            {
                //ExecuteCommand for specific Plugin.        
                CommandDataPackage commandDataPackage = Plugin.ExecuteCommand(JobCommand, Job, JobClient);
                return commandDataPackage;

          
            }
            catch (Exception ex)
            {
                string cmdParameters = " ";
                foreach(CommandParameter cc in JobCommand.CommandParameters)
                {
                    if(cc.Name != "ClientSecret")
                    { cmdParameters = cmdParameters + " " + cc.Name + ":" + cc.Value; }                  
                }

                foreach (CommandParameter cc in Job.JobParameters)
                {
                    if (cc.Name != "ClientSecret")
                    { cmdParameters = cmdParameters + " " + cc.Name + ":" + cc.Value; }
                }
                LogService.WriteToErrorLog(new Exception(ex.Message + " " + ex.InnerException + " " + JobClient.ClientId + " " + Job.JobId + " " + Job.JobName + " " + JobCommand.PluginName + " " + JobCommand.CommandName + " " + cmdParameters + " Stacktrace: " + ex.StackTrace,ex));
                return null;
            }
        }

        /// <summary>
        /// Exact, case-sensitive name match; the first plugin with that name wins and null is
        /// returned when none matches.
        /// </summary>
        public IPlugin GetPlugin(string PluginName)
        {
            foreach (IPlugin p in plugins)
            {
                if (p.Name == PluginName)
                {
                    return p;
                }
            }
            return null;
        }


    }
}
