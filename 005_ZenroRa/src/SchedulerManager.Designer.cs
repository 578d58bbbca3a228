using System.Windows.Forms;

namespace ZenroRa
{
    partial class SchedulerManager : Form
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
            this.labelFrequency = new System.Windows.Forms.Label();
            this.comboFrequency = new System.Windows.Forms.ComboBox();
            this.labelAt = new System.Windows.Forms.Label();
            this.dtpSchedule = new System.Windows.Forms.DateTimePicker();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonSave = new System.Windows.Forms.Button();
            this.labelAlerts = new System.Windows.Forms.Label();
            this.groupAlerts = new System.Windows.Forms.GroupBox();
            this.listAlerts = new System.Windows.Forms.DataGridView();
            this.dtpEnd = new System.Windows.Forms.DateTimePicker();
            this.labelEnd = new System.Windows.Forms.Label();
            this.dtpBegin = new System.Windows.Forms.DateTimePicker();
            this.labelBegin = new System.Windows.Forms.Label();
            this.labelOptions = new System.Windows.Forms.Label();
            this.groupOptions = new System.Windows.Forms.GroupBox();
            ((System.ComponentModel.ISupportInitialize)(this.listAlerts)).BeginInit();
            this.SuspendLayout();
            // 
            // labelFrequency
            // 
            this.labelFrequency.AutoSize = true;
            this.labelFrequency.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelFrequency.Location = new System.Drawing.Point(9, 11);
            this.labelFrequency.Name = "labelFrequency";
            this.labelFrequency.Size = new System.Drawing.Size(66, 13);
            this.labelFrequency.TabIndex = 0;
            this.labelFrequency.Text = "Frequency";
            this.labelFrequency.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // comboFrequency
            // 
            this.comboFrequency.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.comboFrequency.FormattingEnabled = true;
            this.comboFrequency.Location = new System.Drawing.Point(81, 9);
            this.comboFrequency.Name = "comboFrequency";
            this.comboFrequency.Size = new System.Drawing.Size(268, 21);
            this.comboFrequency.TabIndex = 1;
            this.comboFrequency.SelectedIndexChanged += new System.EventHandler(this.comboFrequency_SelectedIndexChanged);
            // 
            // labelAt
            // 
            this.labelAt.AutoSize = true;
            this.labelAt.Location = new System.Drawing.Point(58, 37);
            this.labelAt.Name = "labelAt";
            this.labelAt.Size = new System.Drawing.Size(17, 13);
            this.labelAt.TabIndex = 2;
            this.labelAt.Text = "At";
            this.labelAt.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // dtpSchedule
            // 
            this.dtpSchedule.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dtpSchedule.Location = new System.Drawing.Point(81, 36);
            this.dtpSchedule.Name = "dtpSchedule";
            this.dtpSchedule.Size = new System.Drawing.Size(268, 20);
            this.dtpSchedule.TabIndex = 3;
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCancel.Location = new System.Drawing.Point(274, 457);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 9;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // buttonSave
            // 
            this.buttonSave.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonSave.Location = new System.Drawing.Point(193, 457);
            this.buttonSave.Name = "buttonSave";
            this.buttonSave.Size = new System.Drawing.Size(75, 23);
            this.buttonSave.TabIndex = 10;
            this.buttonSave.Text = "Save";
            this.buttonSave.UseVisualStyleBackColor = true;
            this.buttonSave.Click += new System.EventHandler(this.buttonSave_Click);
            // 
            // labelAlerts
            // 
            this.labelAlerts.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelAlerts.AutoSize = true;
            this.labelAlerts.Location = new System.Drawing.Point(12, 215);
            this.labelAlerts.Name = "labelAlerts";
            this.labelAlerts.Size = new System.Drawing.Size(295, 13);
            this.labelAlerts.TabIndex = 11;
            this.labelAlerts.Text = "Send notification to users when the process succeeds or fails";
            // 
            // groupAlerts
            // 
            this.groupAlerts.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.groupAlerts.Location = new System.Drawing.Point(326, 220);
            this.groupAlerts.Name = "groupAlerts";
            this.groupAlerts.Size = new System.Drawing.Size(43, 7);
            this.groupAlerts.TabIndex = 12;
            this.groupAlerts.TabStop = false;
            // 
            // listAlerts
            // 
            this.listAlerts.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.listAlerts.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.listAlerts.Location = new System.Drawing.Point(12, 383);
            this.listAlerts.Name = "listAlerts";
            this.listAlerts.Size = new System.Drawing.Size(328, 54);
            this.listAlerts.TabIndex = 1;
            // 
            // dtpEnd
            // 
            this.dtpEnd.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dtpEnd.Location = new System.Drawing.Point(81, 88);
            this.dtpEnd.Name = "dtpEnd";
            this.dtpEnd.Size = new System.Drawing.Size(268, 20);
            this.dtpEnd.TabIndex = 16;
            // 
            // labelEnd
            // 
            this.labelEnd.AutoSize = true;
            this.labelEnd.Location = new System.Drawing.Point(49, 90);
            this.labelEnd.Name = "labelEnd";
            this.labelEnd.Size = new System.Drawing.Size(26, 13);
            this.labelEnd.TabIndex = 15;
            this.labelEnd.Text = "End";
            this.labelEnd.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // dtpBegin
            // 
            this.dtpBegin.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dtpBegin.Location = new System.Drawing.Point(81, 62);
            this.dtpBegin.Name = "dtpBegin";
            this.dtpBegin.Size = new System.Drawing.Size(268, 20);
            this.dtpBegin.TabIndex = 14;
            // 
            // labelBegin
            // 
            this.labelBegin.AutoSize = true;
            this.labelBegin.Location = new System.Drawing.Point(41, 63);
            this.labelBegin.Name = "labelBegin";
            this.labelBegin.Size = new System.Drawing.Size(34, 13);
            this.labelBegin.TabIndex = 13;
            this.labelBegin.Text = "Begin";
            this.labelBegin.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // labelOptions
            // 
            this.labelOptions.AutoSize = true;
            this.labelOptions.Location = new System.Drawing.Point(9, 121);
            this.labelOptions.Name = "labelOptions";
            this.labelOptions.Size = new System.Drawing.Size(43, 13);
            this.labelOptions.TabIndex = 17;
            this.labelOptions.Text = "Options";
            // 
            // groupOptions
            // 
            this.groupOptions.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupOptions.Location = new System.Drawing.Point(52, 124);
            this.groupOptions.Name = "groupOptions";
            this.groupOptions.Size = new System.Drawing.Size(297, 7);
            this.groupOptions.TabIndex = 13;
            this.groupOptions.TabStop = false;
            // 
            // SchedulerManager
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(363, 492);
            this.Controls.Add(this.groupOptions);
            this.Controls.Add(this.labelOptions);
            this.Controls.Add(this.dtpEnd);
            this.Controls.Add(this.labelEnd);
            this.Controls.Add(this.dtpBegin);
            this.Controls.Add(this.labelBegin);
            this.Controls.Add(this.listAlerts);
            this.Controls.Add(this.groupAlerts);
            this.Controls.Add(this.labelAlerts);
            this.Controls.Add(this.buttonSave);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.dtpSchedule);
            this.Controls.Add(this.labelAt);
            this.Controls.Add(this.comboFrequency);
            this.Controls.Add(this.labelFrequency);
            this.Name = "SchedulerManager";
            this.Text = "  Scheduler Manager";
            this.Load += new System.EventHandler(this.SchedulerManager_Load);
            this.Resize += new System.EventHandler(this.SchedulerManager_Resize);
            ((System.ComponentModel.ISupportInitialize)(this.listAlerts)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label labelFrequency;
        private System.Windows.Forms.ComboBox comboFrequency;
        private System.Windows.Forms.Label labelAt;
        private System.Windows.Forms.DateTimePicker dtpSchedule;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Button buttonSave;
        private System.Windows.Forms.Label labelAlerts;
        private System.Windows.Forms.GroupBox groupAlerts;
        private System.Windows.Forms.DataGridView listAlerts;
        public System.Windows.Forms.DateTimePicker dtpEnd;
        private System.Windows.Forms.Label labelEnd;
        public System.Windows.Forms.DateTimePicker dtpBegin;
        private System.Windows.Forms.Label labelBegin;
        private System.Windows.Forms.Label labelOptions;
        private System.Windows.Forms.GroupBox groupOptions;
    }
}
