namespace ZenroRa
{
    partial class ImportExport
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
            this.groupActions = new System.Windows.Forms.GroupBox();
            this.radioExport = new System.Windows.Forms.RadioButton();
            this.radioImport = new System.Windows.Forms.RadioButton();
            this.comboModels = new System.Windows.Forms.ComboBox();
            this.labelModel = new System.Windows.Forms.Label();
            this.labelFile = new System.Windows.Forms.Label();
            this.textFile = new System.Windows.Forms.TextBox();
            this.buttonFileBrowse = new System.Windows.Forms.Button();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.labelDataOptions = new System.Windows.Forms.Label();
            this.comboDataOptions = new System.Windows.Forms.ComboBox();
            this.labelModelRestore = new System.Windows.Forms.Label();
            this.textModelRestore = new System.Windows.Forms.TextBox();
            this.groupActions.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupActions
            // 
            this.groupActions.Controls.Add(this.radioExport);
            this.groupActions.Controls.Add(this.radioImport);
            this.groupActions.Location = new System.Drawing.Point(18, 18);
            this.groupActions.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.groupActions.Name = "groupActions";
            this.groupActions.Padding = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.groupActions.Size = new System.Drawing.Size(388, 102);
            this.groupActions.TabIndex = 0;
            this.groupActions.TabStop = false;
            this.groupActions.Text = "Select";
            // 
            // radioExport
            // 
            this.radioExport.AutoSize = true;
            this.radioExport.Location = new System.Drawing.Point(9, 29);
            this.radioExport.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.radioExport.Name = "radioExport";
            this.radioExport.Size = new System.Drawing.Size(308, 24);
            this.radioExport.TabIndex = 1;
            this.radioExport.TabStop = true;
            this.radioExport.Text = "Backup - saves selected model to a file";
            this.radioExport.UseVisualStyleBackColor = true;
            this.radioExport.Click += new System.EventHandler(this.radioExport_Click);
            // 
            // radioImport
            // 
            this.radioImport.AutoSize = true;
            this.radioImport.Location = new System.Drawing.Point(9, 65);
            this.radioImport.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.radioImport.Name = "radioImport";
            this.radioImport.Size = new System.Drawing.Size(276, 24);
            this.radioImport.TabIndex = 0;
            this.radioImport.TabStop = true;
            this.radioImport.Text = "Restore - imports model from a file";
            this.radioImport.UseVisualStyleBackColor = true;
            this.radioImport.Click += new System.EventHandler(this.radioImport_Click);
            // 
            // comboModels
            // 
            this.comboModels.FormattingEnabled = true;
            this.comboModels.Location = new System.Drawing.Point(81, 131);
            this.comboModels.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.comboModels.Name = "comboModels";
            this.comboModels.Size = new System.Drawing.Size(325, 28);
            this.comboModels.TabIndex = 1;
            this.comboModels.SelectedIndexChanged += new System.EventHandler(this.comboModels_SelectedIndexChanged);
            // 
            // labelModel
            // 
            this.labelModel.AutoSize = true;
            this.labelModel.Location = new System.Drawing.Point(18, 135);
            this.labelModel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelModel.Name = "labelModel";
            this.labelModel.Size = new System.Drawing.Size(52, 20);
            this.labelModel.TabIndex = 2;
            this.labelModel.Text = "Model";
            // 
            // labelFile
            // 
            this.labelFile.AutoSize = true;
            this.labelFile.Location = new System.Drawing.Point(18, 185);
            this.labelFile.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelFile.Name = "labelFile";
            this.labelFile.Size = new System.Drawing.Size(34, 20);
            this.labelFile.TabIndex = 3;
            this.labelFile.Text = "File";
            // 
            // textFile
            // 
            this.textFile.Location = new System.Drawing.Point(81, 180);
            this.textFile.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.textFile.Name = "textFile";
            this.textFile.Size = new System.Drawing.Size(202, 26);
            this.textFile.TabIndex = 4;
            // 
            // buttonFileBrowse
            // 
            this.buttonFileBrowse.Location = new System.Drawing.Point(294, 177);
            this.buttonFileBrowse.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.buttonFileBrowse.Name = "buttonFileBrowse";
            this.buttonFileBrowse.Size = new System.Drawing.Size(112, 35);
            this.buttonFileBrowse.TabIndex = 5;
            this.buttonFileBrowse.Text = "Browse...";
            this.buttonFileBrowse.UseVisualStyleBackColor = true;
            this.buttonFileBrowse.Click += new System.EventHandler(this.buttonFileBrowse_Click);
            // 
            // buttonOK
            // 
            this.buttonOK.Location = new System.Drawing.Point(296, 431);
            this.buttonOK.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(112, 35);
            this.buttonOK.TabIndex = 7;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Location = new System.Drawing.Point(172, 431);
            this.buttonCancel.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(112, 35);
            this.buttonCancel.TabIndex = 8;
            this.buttonCancel.Text = "Close";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // labelDataOptions
            // 
            this.labelDataOptions.AutoSize = true;
            this.labelDataOptions.Location = new System.Drawing.Point(14, 232);
            this.labelDataOptions.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelDataOptions.Name = "labelDataOptions";
            this.labelDataOptions.Size = new System.Drawing.Size(44, 20);
            this.labelDataOptions.TabIndex = 9;
            this.labelDataOptions.Text = "Data";
            // 
            // comboDataOptions
            // 
            this.comboDataOptions.FormattingEnabled = true;
            this.comboDataOptions.Location = new System.Drawing.Point(130, 226);
            this.comboDataOptions.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.comboDataOptions.Name = "comboDataOptions";
            this.comboDataOptions.Size = new System.Drawing.Size(152, 28);
            this.comboDataOptions.TabIndex = 10;
            // 
            // labelModelRestore
            // 
            this.labelModelRestore.AutoSize = true;
            this.labelModelRestore.Location = new System.Drawing.Point(22, 295);
            this.labelModelRestore.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelModelRestore.Name = "labelModelRestore";
            this.labelModelRestore.Size = new System.Drawing.Size(89, 20);
            this.labelModelRestore.TabIndex = 11;
            this.labelModelRestore.Text = "Restore As";
            // 
            // textModelRestore
            // 
            this.textModelRestore.Location = new System.Drawing.Point(120, 291);
            this.textModelRestore.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.textModelRestore.Name = "textModelRestore";
            this.textModelRestore.Size = new System.Drawing.Size(148, 26);
            this.textModelRestore.TabIndex = 12;
            // 
            // ImportExport
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(478, 485);
            this.Controls.Add(this.textModelRestore);
            this.Controls.Add(this.labelModelRestore);
            this.Controls.Add(this.comboDataOptions);
            this.Controls.Add(this.labelDataOptions);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonFileBrowse);
            this.Controls.Add(this.textFile);
            this.Controls.Add(this.labelFile);
            this.Controls.Add(this.labelModel);
            this.Controls.Add(this.comboModels);
            this.Controls.Add(this.groupActions);
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.MinimumSize = new System.Drawing.Size(500, 275);
            this.Name = "ImportExport";
            this.Text = "Model Backup/Restore";
            this.Load += new System.EventHandler(this.ImportExport_Load);
            this.SizeChanged += new System.EventHandler(this.ImportExport_SizeChanged);
            this.Resize += new System.EventHandler(this.ImportExport_Resize);
            this.groupActions.ResumeLayout(false);
            this.groupActions.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.GroupBox groupActions;
        private System.Windows.Forms.RadioButton radioExport;
        private System.Windows.Forms.RadioButton radioImport;
        private System.Windows.Forms.ComboBox comboModels;
        private System.Windows.Forms.Label labelModel;
        private System.Windows.Forms.Label labelFile;
        private System.Windows.Forms.TextBox textFile;
        private System.Windows.Forms.Button buttonFileBrowse;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Label labelDataOptions;
        private System.Windows.Forms.ComboBox comboDataOptions;
        private System.Windows.Forms.Label labelModelRestore;
        private System.Windows.Forms.TextBox textModelRestore;
    }
}
