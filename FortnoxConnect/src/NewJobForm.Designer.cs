namespace FortnoxConnect
{
    partial class NewJobForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.ApplicationJobsDropDown = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.ExecuteEveryNnSecTextBox = new System.Windows.Forms.TextBox();
            this.DatabaseConnectionDropdown = new System.Windows.Forms.ComboBox();
            this.Databaskoppling = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.CreateJobButton = new System.Windows.Forms.Button();
            this.OrgNrx = new System.Windows.Forms.Label();
            this.ClientIdTextBox = new System.Windows.Forms.TextBox();
            this.label17 = new System.Windows.Forms.Label();
            this.ClientNameTextBox = new System.Windows.Forms.TextBox();
            this.label19 = new System.Windows.Forms.Label();
            this.APIKEYTextBox = new System.Windows.Forms.TextBox();
            this.linkLabel1 = new System.Windows.Forms.LinkLabel();
            this.SuspendLayout();
            // 
            // ApplicationJobsDropDown
            // 
            this.ApplicationJobsDropDown.FormattingEnabled = true;
            this.ApplicationJobsDropDown.Location = new System.Drawing.Point(17, 32);
            this.ApplicationJobsDropDown.Name = "ApplicationJobsDropDown";
            this.ApplicationJobsDropDown.Size = new System.Drawing.Size(312, 21);
            this.ApplicationJobsDropDown.TabIndex = 0;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(17, 13);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(71, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Job Template";
            // 
            // ExecuteEveryNnSecTextBox
            // 
            this.ExecuteEveryNnSecTextBox.Location = new System.Drawing.Point(20, 124);
            this.ExecuteEveryNnSecTextBox.Name = "ExecuteEveryNnSecTextBox";
            this.ExecuteEveryNnSecTextBox.Size = new System.Drawing.Size(74, 20);
            this.ExecuteEveryNnSecTextBox.TabIndex = 6;
            this.ExecuteEveryNnSecTextBox.Text = "600";
            // 
            // DatabaseConnectionDropdown
            // 
            this.DatabaseConnectionDropdown.FormattingEnabled = true;
            this.DatabaseConnectionDropdown.Location = new System.Drawing.Point(344, 32);
            this.DatabaseConnectionDropdown.Name = "DatabaseConnectionDropdown";
            this.DatabaseConnectionDropdown.Size = new System.Drawing.Size(244, 21);
            this.DatabaseConnectionDropdown.TabIndex = 1;
            // 
            // Databaskoppling
            // 
            this.Databaskoppling.AutoSize = true;
            this.Databaskoppling.Location = new System.Drawing.Point(344, 16);
            this.Databaskoppling.Name = "Databaskoppling";
            this.Databaskoppling.Size = new System.Drawing.Size(110, 13);
            this.Databaskoppling.TabIndex = 4;
            this.Databaskoppling.Text = "Database Connection";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(17, 108);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(134, 13);
            this.label5.TabIndex = 8;
            this.label5.Text = "Syncronize every x second";
            // 
            // CreateJobButton
            // 
            this.CreateJobButton.Location = new System.Drawing.Point(513, 121);
            this.CreateJobButton.Name = "CreateJobButton";
            this.CreateJobButton.Size = new System.Drawing.Size(75, 23);
            this.CreateJobButton.TabIndex = 7;
            this.CreateJobButton.Text = "Create Job";
            this.CreateJobButton.UseVisualStyleBackColor = true;
            this.CreateJobButton.Click += new System.EventHandler(this.CreateJobButton_Click);
            // 
            // OrgNrx
            // 
            this.OrgNrx.AutoSize = true;
            this.OrgNrx.Location = new System.Drawing.Point(17, 63);
            this.OrgNrx.Name = "OrgNrx";
            this.OrgNrx.Size = new System.Drawing.Size(83, 13);
            this.OrgNrx.TabIndex = 64;
            this.OrgNrx.Text = "Organisation Nr.";
            // 
            // ClientIdTextBox
            // 
            this.ClientIdTextBox.Location = new System.Drawing.Point(17, 79);
            this.ClientIdTextBox.Name = "ClientIdTextBox";
            this.ClientIdTextBox.Size = new System.Drawing.Size(104, 20);
            this.ClientIdTextBox.TabIndex = 3;
            // 
            // label17
            // 
            this.label17.AutoSize = true;
            this.label17.Location = new System.Drawing.Point(344, 63);
            this.label17.Name = "label17";
            this.label17.Size = new System.Drawing.Size(118, 13);
            this.label17.TabIndex = 63;
            this.label17.Text = "API-code (from Fortnox)";
            // 
            // ClientNameTextBox
            // 
            this.ClientNameTextBox.Location = new System.Drawing.Point(127, 79);
            this.ClientNameTextBox.Name = "ClientNameTextBox";
            this.ClientNameTextBox.Size = new System.Drawing.Size(202, 20);
            this.ClientNameTextBox.TabIndex = 4;
            // 
            // label19
            // 
            this.label19.AutoSize = true;
            this.label19.Location = new System.Drawing.Point(124, 63);
            this.label19.Name = "label19";
            this.label19.Size = new System.Drawing.Size(82, 13);
            this.label19.TabIndex = 61;
            this.label19.Text = "Company Name";
            this.label19.Click += new System.EventHandler(this.label19_Click);
            // 
            // APIKEYTextBox
            // 
            this.APIKEYTextBox.Location = new System.Drawing.Point(344, 79);
            this.APIKEYTextBox.Name = "APIKEYTextBox";
            this.APIKEYTextBox.Size = new System.Drawing.Size(244, 20);
            this.APIKEYTextBox.TabIndex = 5;
            // 
            // linkLabel1
            // 
            this.linkLabel1.AutoSize = true;
            this.linkLabel1.Location = new System.Drawing.Point(17, 168);
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.Size = new System.Drawing.Size(312, 13);
            this.linkLabel1.TabIndex = 71;
            this.linkLabel1.TabStop = true;
            this.linkLabel1.Text = "Click here to get information how to generate a Fortnox API-code";
            this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
            // 
            // NewJobForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(627, 203);
            this.Controls.Add(this.linkLabel1);
            this.Controls.Add(this.OrgNrx);
            this.Controls.Add(this.ClientIdTextBox);
            this.Controls.Add(this.label17);
            this.Controls.Add(this.ClientNameTextBox);
            this.Controls.Add(this.label19);
            this.Controls.Add(this.APIKEYTextBox);
            this.Controls.Add(this.CreateJobButton);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.Databaskoppling);
            this.Controls.Add(this.DatabaseConnectionDropdown);
            this.Controls.Add(this.ExecuteEveryNnSecTextBox);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.ApplicationJobsDropDown);
            this.Name = "NewJobForm";
            this.Text = "Create a new Job";
            this.Load += new System.EventHandler(this.NewJobForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ComboBox ApplicationJobsDropDown;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox ExecuteEveryNnSecTextBox;
        private System.Windows.Forms.ComboBox DatabaseConnectionDropdown;
        private System.Windows.Forms.Label Databaskoppling;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Button CreateJobButton;
        private System.Windows.Forms.Label OrgNrx;
        private System.Windows.Forms.TextBox ClientIdTextBox;
        private System.Windows.Forms.Label label17;
        private System.Windows.Forms.TextBox ClientNameTextBox;
        private System.Windows.Forms.Label label19;
        private System.Windows.Forms.TextBox APIKEYTextBox;
        private System.Windows.Forms.LinkLabel linkLabel1;
    }
}
