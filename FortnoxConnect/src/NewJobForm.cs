/*
 * Collects the details for a new scheduled job and saves it. On load it reads job templates from a
 * Jobs folder beside the executable and binds them, along with the caller's database connections,
 * to two dropdowns. Clicking Create first checks the fields. It then takes the chosen template,
 * replaces its id, name and clients with the organisation number and company name, and trades the
 * API code for an access token through the Fortnox REST API. Finally it sets the interval and
 * database alias and saves the job through JobService. The Create handler relies on appJobs, which
 * is filled only in the Load handler.
 */
using PririVio;
using RestSharp;
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;

namespace FortnoxConnect
{
    public partial class NewJobForm : Form
    {
        /// <summary>
        /// Supplied by the caller and used both to read the existing jobs and to save the new one.
        /// </summary>
        JobService js;
        /// <summary>
        /// Null until NewJobForm_Load runs; both the template dropdown and the Create handler read
        /// it.
        /// </summary>
        PririVio.Jobs appJobs;
        BindingList<AppConnection> connections;

        public NewJobForm(JobService JobService, BindingList<AppConnection> Connections)
        {
            js = JobService;
            connections = Connections;
            InitializeComponent();
        }

        private void NewJobForm_Load(object sender, EventArgs e)
        {
            var jobs = js.LoadJobsFromDisk();
            var appJobsFolder = ApplicationJobsFolder();
            appJobs = ClientHelper.LoadAppJobsFromDisk(appJobsFolder);
            RefreshApplicationJobsDropDown();
            RefreshDatabaseConnectionDropDown();

        }
        /// <summary>
        /// CodeBase is a file URI, so its escaped path is unescaped before the directory is taken;
        /// for example, C:/App/FortnoxConnect.exe yields C:\App\Jobs.
        /// </summary>
        static private string ApplicationJobsFolder()
        {
            string codeBase = System.Reflection.Assembly.GetExecutingAssembly().CodeBase;
            UriBuilder uri = new UriBuilder(codeBase);
            string path = Uri.UnescapeDataString(uri.Path);
            return Path.GetDirectoryName(path) + @"\Jobs";
        }

        private void CreateJobButton_Click(object sender, EventArgs e)
        {
            if (ClientIdTextBox.Text == "" || ClientNameTextBox.Text == "")
            {
                MessageBox.Show("Organisationsnummer och Företagsnamn måste fyllas i!");
                return;
            }

            if (DatabaseConnectionDropdown.SelectedItem == null)
            {
                MessageBox.Show("Ett företag måste välja en databaskoppling!");
                return;
            }

            Job selectedAppJob = (Job)ApplicationJobsDropDown.SelectedItem;
            // An empty template selection gives a null id.
            string id = selectedAppJob?.JobId;
            Job thejob = new Job();

            // On duplicate ids the last matching template wins; with no match, a blank Job is
            // filled in instead.
            foreach (Job job in appJobs.JobList)
            {
                if (job.JobId == id)
                {
                    thejob = job;
                }
            }

            // The organisation number serves both as the job id and as the id of its single
            // client.
            thejob.JobId = ClientIdTextBox.Text;
            thejob.JobName = ClientNameTextBox.Text;
            // Any clients inherited from the template are dropped, leaving exactly one client.
            thejob.JobClients.Clear();
            var jc = new JobClient();
            jc.ClientId = ClientIdTextBox.Text;
            jc.ClientName = ClientNameTextBox.Text;
            thejob.JobClients.Add(jc);

            var access_token = GetAccessToken(APIKEYTextBox.Text);
            // GetAccessToken has already shown a message before returning this sentinel, so the
            // handler simply stops.
            if (access_token == "Error")
            {
                return;
            }
            thejob.JobParameters.Add(new CommandParameter("AccessToken", access_token));
            
            try
            {
                // Non-numeric or out-of-range text falls back to 600 seconds, which is also the
                // textbox default.
                thejob.ExecuteEveryNnSec = Convert.ToInt32(ExecuteEveryNnSecTextBox.Text);
            }
            catch
            {
                thejob.ExecuteEveryNnSec = 600;
            }

            // This cannot be null here, because a missing selection returned earlier.
            AppConnection dc = (AppConnection)DatabaseConnectionDropdown.SelectedItem; 
            thejob.DatabaseAlias = dc.DatabaseAlias;

            js.SaveJobToDisk(thejob);
            MessageBox.Show("New Job created");
            Close();
            Dispose();
        }

        public void RefreshDatabaseConnectionDropDown()
        {                    
            // Clearing the DataSource first forces a full rebind to the list, and the first entry
            // is then selected when one exists.
            DatabaseConnectionDropdown.DataSource = null;
            DatabaseConnectionDropdown.DataSource = connections;
            DatabaseConnectionDropdown.DisplayMember = "DatabaseAlias";  
            DatabaseConnectionDropdown.Refresh();
            DatabaseConnectionDropdown.Invalidate();

            if (DatabaseConnectionDropdown.Items.Count > 0)
                DatabaseConnectionDropdown.SelectedIndex = 0;
        }
        public void RefreshApplicationJobsDropDown()
        {
            ApplicationJobsDropDown.DataSource = null;
            ApplicationJobsDropDown.DataSource = appJobs.JobList;
            ApplicationJobsDropDown.DisplayMember = "JobName";       
            ApplicationJobsDropDown.Refresh();
            ApplicationJobsDropDown.Invalidate();

            if (ApplicationJobsDropDown.Items.Count > 0)
                ApplicationJobsDropDown.SelectedIndex = 0;
        }

        private void label19_Click(object sender, EventArgs e)
        {
           
        }

        /// <summary>
        /// Sends GET accounts/ with the API code as a header. It returns Authorization.AccessToken
        /// from the JSON reply, or "Error" after a message box when the transport fails or the body
        /// carries ErrorInformation.
        /// </summary>
        private string GetAccessToken(string APIKEY)
        {
            var client = new RestClient();
            client.BaseUrl = new System.Uri(Properties.Settings.Default.FortnoxApiUrl);

            var request = new RestRequest("accounts/", Method.GET);

            request.AddHeader("Authorization-Code", APIKEY);
            request.AddHeader("client-secret", "<CLIENT_SECRET>");
            request.AddHeader("content-type", "application/json");
            request.AddHeader("Accept", "application/json");

            string content = "";

            try
            {
                // A request that fails before any reply is recorded on the response, not thrown.
                var response = client.Execute(request);
                if (response.ErrorException != null)
                {
                    throw response.ErrorException;
                }
                content = response.Content;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message + " " + e.InnerException);
                return "Error";
            }
            var myobj = Newtonsoft.Json.Linq.JObject.Parse(content);

            var error = myobj.SelectToken("ErrorInformation");

            if (error != null)
            {
                var message = "Felaktig API-kod. Testa skapa en ny API-kod i Fortnox. ";
                // Each child value of ErrorInformation is appended to the message, separated by
                // spaces.
                foreach (var _error in error.Children())
                {
                    var item = (string)_error;
                    message = message + " " + item;
                }
                MessageBox.Show(message);
                return "Error";
            }
            var access_token = myobj.SelectToken("Authorization.AccessToken");
            var theToken = access_token.ToString();
            return theToken;

        }

        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Opens the address with the system's default handler.
            System.Diagnostics.Process.Start("https://youtu.be/Gvg5MDJfO4E");
        }
    }
}
