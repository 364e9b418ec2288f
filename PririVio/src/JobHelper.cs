/*
 * Looks up a named parameter value across three parameter lists: those of a command, its client
 * and its job.
 */
namespace PririVio
{
    public class JobHelper
    {
        /// <summary>
        /// get commandparameters from 1:st JobCommand, 2:nd Clientparameter, 3:rd Jobparameter, and return parameters
        /// </summary>
        public string GetCommandParameterValue(string ParameterName, JobCommand JobCommand, Job Job, JobClient JobClient)
        {
            foreach (CommandParameter CommandParameter in JobCommand.CommandParameters)
            {
                if (CommandParameter.Name == ParameterName)
                {
                    // The first match in a list wins, so a duplicate name later in the same list
                    // is never read.
                    return CommandParameter.Value;
                }
            }
            // Client values override job values of the same name.
            foreach (CommandParameter CommandParameter in JobClient.ClientParameters)
            {
                if( CommandParameter.Name == ParameterName)
                {
                    return CommandParameter.Value;
                }
            }
            foreach (CommandParameter CommandParameter in Job.JobParameters)
            {
                if (CommandParameter.Name == ParameterName)
                {
                    return CommandParameter.Value;
                }   
            }
            // Null means the name is in none of the three lists.
            return null;
        }

    }
}
