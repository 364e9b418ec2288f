/*
 * Drives NewJobForm's private steps by reflection. Call invokes a non-public instance method on
 * the form, and the template list is read from its private combo box. The token request goes to
 * the address in the FortnoxConnect settings, which the test points at the local API server before
 * building the form. The plugin then uses the returned token to read financial years.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using FortnoxConnect;
using PririVio;
using Xunit;

namespace PririVio.Tests
{
    /// <summary>
    /// NewJobForm's steps: loading the templates, and trading a good API code for a token at the
    /// address in the program's settings.
    /// </summary>
    public class NewJobFormTests : FortnoxApiStandIn
    {
        static object Call(Form form, string method, params object[] arguments)
        {
            // The name must match a non-public instance method. For any other name GetMethod
            // returns null and the call throws.
            return typeof(NewJobForm).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, arguments);
        }

        [Fact]
        public void TemplatesAreListedAndAGoodCodeGivesAToken()
        {
            Type settingsType = typeof(NewJobForm).Assembly.GetType("FortnoxConnect.Properties.Settings");
            SettingsBase settings = (SettingsBase)settingsType.GetProperty("Default").GetValue(null);
            settings["FortnoxApiUrl"] = Server.Address;

            using (NewJobForm form = new NewJobForm(new JobService(), new BindingList<AppConnection>()))
            {
                Call(form, "NewJobForm_Load", form, EventArgs.Empty);
                ComboBox templates = (ComboBox)typeof(NewJobForm).GetField("ApplicationJobsDropDown", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
                // The names are sorted ordinally so the check does not depend on the combo box's
                // item order.
                Assert.Equal(new[] { "Fortnox to SQL Server", "Fortnox to Spreadsheet" }, templates.Items.Cast<Job>().Select(j => j.JobName).OrderBy(n => n, StringComparer.Ordinal).ToArray());

                string token = (string)Call(form, "GetAccessToken", "good-code");
                Job job = new Job();
                JobClient client = new JobClient();
                client.ClientParameters.Add(new CommandParameter("AccessToken", token));
                JobCommand command = new JobCommand();
                command.CommandParameters.Add(new CommandParameter("GetApiName", "financialyears"));
                // The server accepts the returned token, so the financial years call returns its
                // two rows.
                Assert.Equal(2, new Fortnox.FortnoxPlugin().ExecuteCommand(command, job, client).DataSet.Tables[0].Rows.Count);

                // With the service down the form shows its message, closed here, and gives up.
                Server.Dispose();
                // The message shown while the service is down would block the call. The WinForms
                // timer ticks every 200 ms while it is shown and closes every open form, so
                // GetAccessToken can return Error.
                using (Timer closer = new Timer { Interval = 200 })
                {
                    closer.Tick += (sender, e) => { foreach (Form open in Application.OpenForms.Cast<Form>().ToList()) { open.Close(); } };
                    closer.Start();
                    Assert.Equal("Error", Call(form, "GetAccessToken", "good-code"));
                }
            }
        }
    }
}
