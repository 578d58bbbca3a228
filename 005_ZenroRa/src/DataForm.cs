/*
 * Shows a modal dialog that asks for a name and saves the current model, formula, report or view
 * under it. The kind of save is chosen from NeonGlobals.currentSubMenuSelection. Show stores the
 * save-as flag in a static field before it opens the dialog, and OnSave reads that field later.
 * Load sets the caption for the current mode. The Save button and the Enter key both run OnSave,
 * while Escape closes the dialog. After a save, the global lists and ribbon controls are
 * refreshed, and the dialog closes only if no exception was raised.
 */
#region ***** USING *****

using ZenroRa.Properties;
using ZenroRa.UiApi;
using NorvoNor;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

#endregion

namespace ZenroRa
{
    public class DataForm : Form
    {
        /// <summary>
        /// Because the field is static, it is shared by all instances; Show overwrites it each time
        /// before a dialog opens.
        /// </summary>
        static bool m_bSaveAs;
        private IContainer components;
        private Label label1;
        private Button button1;
        private TextBox ObjectName;

        /// <summary>
        /// ShowDialog blocks until the dialog closes, so the flag stays valid for the whole time
        /// the dialog is open.
        /// </summary>
        public static void Show(bool bSaveAs)
        {
            m_bSaveAs = bSaveAs;

            DataForm form = new DataForm();
            form.ShowDialog();
        }

        private DataForm()
        {
            InitializeComponent();
            KeyPreview = true;
        }

        private void Save_Click(object sender, EventArgs e)
        {
            OnSave();
        }
        /// <summary>
        /// The name is trimmed; an empty or whitespace-only name shows a message and leaves the
        /// dialog open for another try.
        /// </summary>
        private void OnSave()
        {
            try
            {
                string sObjectName = ObjectName.Text.Trim();
                if (String.IsNullOrWhiteSpace(sObjectName))
                {
                    UserNotification.ShowMessage(Properties.Resources.DataForm_OnSave_Enter_a_valid_name_to_proceed_, null, true);
                    return;
                }

                // Any other value of currentSubMenuSelection saves nothing, but the code still
                // invalidates the controls and closes the dialog.
                switch (NeonGlobals.currentSubMenuSelection)
                {
                    case "RunAdhocModeling":
                        // The object returned by the server replaces the global analysisObject;
                        // the mode then switches to RunAdhocView and the model list is refreshed
                        // with the new name.
                        NeonGlobals.analysisObject = AdhocModelingApi.SaveModel(NeonGlobals.serverUrl,NeonGlobals.authToken, NeonGlobals.analysisObject, sObjectName);
                        NeonGlobals.currentSubMenuSelection = "RunAdhocView";
                        NeonGlobals.interactiveAnalysisSubMenu = "RunAdhocView";
                        Ribbon.RefreshModels(sObjectName);
                        Ribbon.GetDefaultView(true);
                        break;

                    case "RunAdhocFormula":
                        // The grid ranges are read from Excel and copied into analysisObject
                        // before SaveFormula, so the saved formula carries the sheet's current
                        // ranges.
                        RangeProcessor.RangeProcessorExcel.getGridRangeEx(NeonGlobals.analysisExcelRanges, false);
                        RangeProcessor.RangeProcessorUi.ExcelRangesToUiRanges(NeonGlobals.analysisObject, NeonGlobals.analysisExcelRanges);
                        NeonGlobals.analysisObject = AdhocModelingApi.SaveFormula(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.analysisObject, sObjectName);
                        NeonGlobals.currentSubMenuSelection = "RunAdhocView";
                        Ribbon.invalidateControls();
                        Ribbon.RefreshViewsAndRefreshSheet();
                        break;

                    case "DesignFormattedReport":
                        string sReportName = sObjectName;
                        string sNewName = "";
                        // With save-as, the typed name is first checked against the existing
                        // reports; the current report's name becomes the source and the typed name
                        // becomes the new name. A plain save passes the typed name and an empty
                        // new name.
                        if (m_bSaveAs == true)
                        {
                            Ribbon.ValidateName(sObjectName, NeonGlobals.currentReports);
                            sReportName = NeonGlobals.currentReport.name;
                            sNewName = sObjectName;
                        }
                        Ribbon.SaveFormattedReport("", sReportName, sNewName);

                        // After reloading the reports, the code selects the first one whose name
                        // equals the typed name; if none matches, currentReportIndex stays as it
                        // was and the report design is not refreshed.
                        NeonGlobals.currentReports = ReportDesignApi.ReportDesignMethodApi.GetReports(NeonGlobals.serverUrl, NeonGlobals.authToken, true);

                        for (int i = 0; i < NeonGlobals.currentReports.Count; ++i)
                        {
                            if (NeonGlobals.currentReports[i].name == sObjectName)
                            {
                                NeonGlobals.currentReportIndex = i;
                                Ribbon.RefreshReportDesign(true);
                                break;
                            }
                        }
                        break;

                    case "DesignAdhocView":
                        string sViewName = sObjectName;
                        string sNewViewName = "";
                        // Follows the same save-as rule as reports, but checks the name against
                        // the current views.
                        if (m_bSaveAs == true)
                        {
                            Ribbon.ValidateName(sObjectName, NeonGlobals.currentViews);
                            sViewName = NeonGlobals.currentView.name;
                            sNewViewName = sObjectName;
                        }
                        Ribbon.SaveViewDesign(sViewName, sNewViewName);

                        // Reloads the views of the current model and selects the first view with
                        // the typed name, refreshing it with the default layout; if none matches,
                        // nothing is selected.
                        NeonGlobals.currentViews = AdhocAnalysisApi.GetViews(NeonGlobals.serverUrl, NeonGlobals.authToken, NeonGlobals.currentModel, true, false);
                        for (int i = 0; i < NeonGlobals.currentViews.Count; ++i)
                        {
                            if (NeonGlobals.currentViews[i].name == sObjectName)
                            {
                                NeonGlobals.currentViewIndex = i;
                                Ribbon.RefreshViewDesign(Ribbon.RefreshDesignViewModes.GetDefaultViewLayout, true);
                                break;
                            }
                        }
                        break;  
                }

                Ribbon.invalidateControls();

            }
            catch (Exception exc)
            {
                // Returning here keeps the dialog open, so a failed save can be retried.
                UserNotification.ShowMessage(exc);
                return;
            }
            try
            {
                // Close has its own try block, so an error while closing is reported separately,
                // after the save has already succeeded.
                Close();
            }
            catch (Exception exc)
            {
                UserNotification.ShowMessage(exc);
            }
        }

        /// <summary>
        /// Sets the caption for the current mode; the label uses the same Name resource in every
        /// mode, and focus goes to the name box.
        /// </summary>
        private void Dataform_Load(object sender, EventArgs e)
        {
            switch (NeonGlobals.currentSubMenuSelection)
            {
                case "RunAdhocFormula":
                    Text = Resources.DataForm_Dataform_Load_New_Formula;
                    label1.Text = Resources.DataForm_Dataform_Load_Name;
                    break;

                case "RunAdhocModeling":
                    Text = Resources.DataForm_Dataform_Load_New_Model;
                    label1.Text = Resources.DataForm_Dataform_Load_Name;
                    break;

                case "DesignFormattedReport":
                    Text = Resources.DataForm_Dataform_Load_New_Report;
                    label1.Text = Resources.DataForm_Dataform_Load_Name;
                    break;

                case "DesignAdhocView":
                    Text = Resources.DataForm_Dataform_Load_New_View;
                    label1.Text = Resources.DataForm_Dataform_Load_Name;
                    break;
            }
            ActiveControl = ObjectName;
            CenterToScreen();
        }

        /// <summary>
        /// This handler receives form-level key presses because KeyPreview is true. Enter saves
        /// exactly as the button does, and Escape closes the dialog without saving.
        /// </summary>
        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Return:
                    OnSave();
                    break;

                case Keys.Escape:
                    Close();
                    break;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.button1 = new Button();
            this.ObjectName = new TextBox();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new Font("Microsoft Sans Serif", 10F);
            this.label1.Location = new Point(12, 9);
            this.label1.Name = "label1";
            this.label1.Size = new Size(87, 17);
            this.label1.TabIndex = 1;
            this.label1.Text = "Model Name";
            // 
            // button1
            // 
            this.button1.BackColor = SystemColors.Highlight;
            this.button1.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.button1.ForeColor = SystemColors.ControlLight;
            this.button1.Location = new Point(239, 35);
            this.button1.Name = "button1";
            this.button1.Size = new Size(125, 27);
            this.button1.TabIndex = 8;
            this.button1.Text = "Save";
            this.button1.UseVisualStyleBackColor = false;
            this.button1.Click += new EventHandler(this.Save_Click);
            // 
            // ObjectName
            // 
            this.ObjectName.Location = new Point(105, 9);
            this.ObjectName.Name = "ObjectName";
            this.ObjectName.Size = new Size(259, 20);
            this.ObjectName.TabIndex = 9;
            // 
            // DataForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(373, 69);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.ObjectName);
            this.Controls.Add(this.button1);
            this.Font = new Font("Microsoft Sans Serif", 8.25F);
            this.KeyPreview = true;
            this.Name = "DataForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "Adhoc Modeling";
            this.Load += new EventHandler(this.Dataform_Load);
            this.KeyDown += new KeyEventHandler(this.OnKeyDown);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
