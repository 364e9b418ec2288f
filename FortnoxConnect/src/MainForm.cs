/*
 * When the form loads, the settings are read and the list box is bound to the jobs read from disk,
 * showing each job's JobName. After the new-job dialog closes, the jobs are read from disk again,
 * so a job saved there shows in the list.
 */
using PririVio;
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace FortnoxConnect
{
    /// <summary>
    /// Lists the jobs saved in the data folder and opens NewJobForm to create one.
    /// </summary>
    public partial class MainForm : Form
    {
        JobService js;

        public MainForm()
        {
            InitializeComponent();
        }

        private void MainForm_Load(object sender, EventArgs e)
        {
            AppSettings.LoadAppSettings();
            js = new JobService();
            RefreshJobList();
        }

        public void RefreshJobList()
        {
            JobListBox.DataSource = null;
            JobListBox.DataSource = js.LoadJobsFromDisk().JobList;
            JobListBox.DisplayMember = "JobName";
        }

        private void NewJobButton_Click(object sender, EventArgs e)
        {
            NewJobForm newJobForm = new NewJobForm(js, new BindingList<AppConnection>(AppSettings.AppConnections));
            newJobForm.ShowDialog(this);
            // ShowDialog returns only when the dialog closes, so this reread sees any job file the
            // dialog wrote.
            RefreshJobList();
        }
    }
}
