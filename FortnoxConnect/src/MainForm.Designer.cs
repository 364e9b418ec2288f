namespace FortnoxConnect
{
    partial class MainForm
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
            this.label1 = new System.Windows.Forms.Label();
            this.JobListBox = new System.Windows.Forms.ListBox();
            this.NewJobButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(17, 13);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(29, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Jobs";
            // 
            // JobListBox
            // 
            this.JobListBox.FormattingEnabled = true;
            this.JobListBox.Location = new System.Drawing.Point(17, 32);
            this.JobListBox.Name = "JobListBox";
            this.JobListBox.Size = new System.Drawing.Size(312, 134);
            this.JobListBox.TabIndex = 0;
            // 
            // NewJobButton
            // 
            this.NewJobButton.Location = new System.Drawing.Point(344, 32);
            this.NewJobButton.Name = "NewJobButton";
            this.NewJobButton.Size = new System.Drawing.Size(75, 23);
            this.NewJobButton.TabIndex = 2;
            this.NewJobButton.Text = "New Job";
            this.NewJobButton.UseVisualStyleBackColor = true;
            this.NewJobButton.Click += new System.EventHandler(this.NewJobButton_Click);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(436, 183);
            this.Controls.Add(this.NewJobButton);
            this.Controls.Add(this.JobListBox);
            this.Controls.Add(this.label1);
            this.Name = "MainForm";
            this.Text = "FortnoxConnect";
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ListBox JobListBox;
        private System.Windows.Forms.Button NewJobButton;
    }
}
