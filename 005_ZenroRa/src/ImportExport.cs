/*
 * Runs a dialog that either backs up a server model to a zip file or restores a model from one.
 * The single flag m_bImportMode decides which controls are shown, how ResizeControls lays them
 * out, and what the OK button does; the radio button clicks flip it and call OnActionChanged. In
 * backup mode the model list comes from ModelApi.GetAllModels, choosing a model fills the
 * data-option combo, and OK writes the bytes returned by ModelApi.Export to a file the user picks.
 * In restore mode, browsing to a zip reads its config entry to prefill the restore name, and OK
 * passes the path and name to ModelApi.Import and then calls Ribbon.RefreshModels.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json;
using RestSharp;
using ZenroRa;
using static ZenroRa.Properties.Resources;
using NorvoNor;
using NorvoNor.UiApi;

namespace ZenroRa
{
    public partial class ImportExport : Form
    {
        /// <summary>
        /// OnModelChanged compares model.type with this value; models of this type are not offered
        /// the Leaf data option.
        /// </summary>
        public const string TYPE_ESMSOURCE = "ESMSource";
        /// <summary>
        /// ESMCONFIG and CONFIG are the archive entry names searched for when a backup file is
        /// picked; whichever entry comes first is used.
        /// </summary>
        public const string ESMCONFIG = "_esmConfig";
        public const string CONFIG = "_config";

        /// <summary>
        /// Starts as true, but ImportExport_Load sets it to false, so the dialog always opens in
        /// backup mode.
        /// </summary>
        private bool m_bImportMode = true;
        /// <summary>
        /// Static, so one value is shared by every instance of the dialog; it holds the hint text
        /// shown in the empty file box.
        /// </summary>
        private static string m_sFileCueBanner = "";

        public ImportExport()
        {
            InitializeComponent();
        }

        private void ImportExport_Load(object sender, EventArgs e)
        {
            // The size is set before CenterToParent so that centering uses the final dimensions.
            Width = 500;
            Height = 285;

            this.CenterToParent();
            this.KeyPreview = true;
            this.ShowIcon = false;

            m_sFileCueBanner = ImportExport_ImportExport_Load_Backup_file_location;
            // EM_SETCUEBANNER needs the text box's window handle, which exists by the time Load
            // runs; a wParam of 1 keeps the hint visible even while the box has focus.
            NorvoNor.Hooks.NativeMethods.SendMessage(textFile.Handle, NorvoNor.Hooks.NativeMethods.WindowsMessagesEnum.EM_SETCUEBANNER, new IntPtr(1), m_sFileCueBanner);

            labelFile.TextAlign = ContentAlignment.MiddleLeft;
            labelModel.TextAlign = ContentAlignment.MiddleLeft;

            // DropDownList lets the user pick only listed items and not type free text.
            comboModels.DropDownStyle = ComboBoxStyle.DropDownList;
            comboDataOptions.DropDownStyle = ComboBoxStyle.DropDownList;

            m_bImportMode = false;
            SetActionsState();
        }

        /// <summary>
        /// Setting Checked from code does not raise the Click handlers, so OnActionChanged is
        /// called here to update visibility and layout.
        /// </summary>
        private void SetActionsState()
        {
            radioExport.Checked = !m_bImportMode;
            radioImport.Checked = m_bImportMode;

            OnActionChanged();
        }

        private void buttonFileBrowse_Click(object sender, EventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = ImportExport_buttonFileBrowse_Click_Spotlight_model_backup_files____zip____zip_All_files__________;
            dlg.FilterIndex = 1;
            dlg.RestoreDirectory = true;

            // Any failure to open the zip or parse its config is reported to the user, but the
            // path typed into textFile stays.
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    OnRestoreFileSelected(dlg.FileName);
                }
                catch (Exception exc)
                {
                    UserNotification.ShowMessage(exc);
                }
            }
        }

        /// <summary>
        /// The path is shown before the archive is opened. First throws when no entry matches
        /// either config name; that is logged and leaves configEntry null, so the restore name is
        /// not prefilled.
        /// </summary>
        private void OnRestoreFileSelected(string sFileName)
        {
            textFile.Text = sFileName;
            using (ZipArchive archive = ZipFile.Open(sFileName, ZipArchiveMode.Read))
            {
                ZipArchiveEntry configEntry = null;
                try
                {
                    configEntry = archive.Entries.First(oEntry => oEntry.Name == CONFIG || oEntry.Name == ESMCONFIG);
                }
                catch (Exception exc)
                {
                    Logger.Log(exc);
                }

                if (configEntry.NotNull())
                {
                    // The whole entry is read as JSON, and only its modelName field is used as the
                    // default name to restore as.
                    ImportConfig config = JsonConvert.DeserializeObject<ImportConfig>(new StreamReader(configEntry.Open()).ReadToEnd());
                    textModelRestore.Text = config.modelName;
                    textModelRestore.Enabled = true;
                }
            }
        }

        private void radioImport_Click(object sender, EventArgs e)
        {
            m_bImportMode = true;
            OnActionChanged();
        }

        /// <summary>
        /// The backup controls (model and data combos) and the restore controls (file and
        /// restore-as fields) are shown as mutually exclusive sets. The restore-name box is enabled
        /// only once a file path is present, and the layout is redone because the visible set has
        /// changed.
        /// </summary>
        private void OnActionChanged()
        {
            labelModel.Visible = !m_bImportMode;
            comboModels.Visible = !m_bImportMode;
            RefreshModels();

            labelDataOptions.Visible = !m_bImportMode;
            comboDataOptions.Visible = !m_bImportMode;

            labelFile.Visible = m_bImportMode;
            textFile.Visible = m_bImportMode;
            buttonFileBrowse.Visible = m_bImportMode;

            labelModelRestore.Visible = m_bImportMode;
            textModelRestore.Visible = m_bImportMode;
            textModelRestore.Enabled = !string.IsNullOrEmpty(textFile.Text);

            buttonOK.Text = m_bImportMode ? "Restore" : "Backup";

            ResizeControls();
        }

        /// <summary>
        /// GetSelectedModel has already warned the user when nothing is selected, so a null model
        /// simply ends the update.
        /// </summary>
        private void OnModelChanged()
        {
            ModelApi.ModelInfo model = GetSelectedModel();
            if (model.IsNull())
            {
                return;
            }
            
            comboDataOptions.Items.Clear();
            // ESM source models get None and All; every other model also gets Leaf, so the list
            // has either two or three items.
            if (model.type == TYPE_ESMSOURCE)
            {
                comboDataOptions.Items.Add(new ExportDataOption(ExportDataOption.DataOptions.None));
                comboDataOptions.Items.Add(new ExportDataOption(ExportDataOption.DataOptions.All));
            }
            else
            {
                comboDataOptions.Items.Add(new ExportDataOption(ExportDataOption.DataOptions.None));
                comboDataOptions.Items.Add(new ExportDataOption(ExportDataOption.DataOptions.Leaf));
                comboDataOptions.Items.Add(new ExportDataOption(ExportDataOption.DataOptions.All));
            }
            // The data choice can be changed only for materialized models; otherwise it stays
            // fixed at None.
            comboDataOptions.Enabled = model.Materialized;
            // None is added in both branches, so this First always finds a match.
            comboDataOptions.SelectedItem = comboDataOptions.Items.Cast<ExportDataOption>().First(oDataOption => oDataOption.IsNoData());
        }

        /// <summary>
        /// When nothing is selected, this warns the user and then returns null from the cast, so
        /// callers must check the result.
        /// </summary>
        private ModelApi.ModelInfo GetSelectedModel()
        {
            if (comboModels.SelectedItem.IsNull())
            {
                UserNotification.ShowMessage(ImportExport_buttonOK_Click_Select_a_model_to_backup, null, true);
            }
            return (ModelApi.ModelInfo)comboModels.SelectedItem;
        }

        /// <summary>
        /// Restore mode needs no model list, so the server is not queried. A null or empty result
        /// keeps whatever items were already listed.
        /// </summary>
        private void RefreshModels()
        {
            if (m_bImportMode)
            {
                return;
            }

            List<ModelApi.ModelInfo> models = ModelApi.GetAllModels();
            if(models.IsNull() || models.Count == 0)
            {
                return;
            }

            comboModels.Items.Clear();
            foreach(ModelApi.ModelInfo model in models)
            {
                comboModels.Items.Add(model);
            }
            // Setting the index raises SelectedIndexChanged, which runs OnModelChanged and fills
            // the data options. Because this runs on each switch to backup mode, the selection
            // goes back to the first model.
            comboModels.SelectedIndex = 0;
        }

        /// <summary>
        /// Stacks the controls under the group box with 10-pixel margins and centres each label
        /// vertically against the input beside it.
        /// </summary>
        private void ResizeControls()
        {
            Rectangle ClientArea = this.ClientRectangle;

            groupActions.Top = 10;
            groupActions.Left = 10;
            groupActions.Width = ClientArea.Right - groupActions.Left - 10;

            radioExport.Top = groupActions.Top + 10;
            radioExport.Left = groupActions.Left + 10;
            radioExport.Width = groupActions.Right - 10 - radioExport.Left;

            radioImport.Top = radioExport.Bottom + 2; // +2 so that they are not right up next to each other
            radioImport.Left = groupActions.Left + 10;
            radioImport.Width = groupActions.Right - 10 - radioImport.Left;

            // The group box ends 20 pixels below the Restore radio button, so its height follows
            // the radio buttons' actual sizes.
            groupActions.Height = radioImport.Bottom + 20 - groupActions.Top;
            if (m_bImportMode)
            {
                labelFile.Left = 10;
                // With a label height of 20 and a text box height of 26, (20 - 26) / 2 is -3, so
                // the label sits 3 pixels lower than the text box and their centres line up.
                labelFile.Top = groupActions.Bottom + 10 - (labelFile.Height - textFile.Height)/2;

                labelModelRestore.Left = 10;

                // Uses the right edge of the wider label, so the inputs in both rows start at the
                // same x position.
                int maxLabelWidth = Math.Max(labelFile.Right, labelModelRestore.Right);

                buttonFileBrowse.Top = groupActions.Bottom + 10 - (buttonFileBrowse.Height - textFile.Height) / 2;
                buttonFileBrowse.Left = this.ClientRectangle.Right - 10 - buttonFileBrowse.Width;

                textFile.Top = groupActions.Bottom + 10;
                textFile.Left = maxLabelWidth + 10;
                textFile.Width = buttonFileBrowse.Left - 10 - textFile.Left;

                labelModelRestore.Top = textFile.Bottom + 10 - (labelModelRestore.Height - textModelRestore.Height) / 2;

                textModelRestore.Top = textFile.Bottom + 10;
                textModelRestore.Left = maxLabelWidth + 10;
                textModelRestore.Width = buttonFileBrowse.Left - 10 - textModelRestore.Left;
            }
            else
            {
                labelModel.Top = groupActions.Bottom + 10;
                labelModel.Left = 10;

                labelDataOptions.Left = 10;

                // With a label height of 20 and a combo height of 28 the offset is -4, so each
                // combo sits 4 pixels above its label. The same offset serves both rows, which
                // assumes both labels and both combos share these heights.
                int labelOffset = (labelModel.Height - comboModels.Height) / 2;
                int maxLabelWidth = Math.Max(labelDataOptions.Right, labelModel.Right);

                comboModels.Top = labelModel.Top + labelOffset;
                comboModels.Left = maxLabelWidth + 10;
                comboModels.Width = this.ClientRectangle.Right - 10 - comboModels.Left;

                labelDataOptions.Top = comboModels.Bottom + 10;

                comboDataOptions.Top = labelDataOptions.Top + labelOffset;
                comboDataOptions.Left = maxLabelWidth + 10;
                comboDataOptions.Width = this.ClientRectangle.Right - 10 - comboDataOptions.Left;

            }

            // Close is placed in the bottom-right corner and OK just to its left, so both follow
            // the window edge when it is resized.
            buttonCancel.Top = this.ClientRectangle.Bottom - 10 - buttonCancel.Height;
            buttonCancel.Left = this.ClientRectangle.Right - 10 - buttonCancel.Width;

            buttonOK.Top = buttonCancel.Top;
            buttonOK.Left = buttonCancel.Left - 10 - buttonOK.Width;
        }

        private void radioExport_Click(object sender, EventArgs e)
        {
            m_bImportMode = false;
            OnActionChanged();
        }

        private void comboModels_SelectedIndexChanged(object sender, EventArgs e)
        {
            OnModelChanged();
        }

        /// <summary>
        /// Every resize re-runs the full layout for the current mode.
        /// </summary>
        private void ImportExport_Resize(object sender, EventArgs e)
        {
            ResizeControls();
        }

        private void ImportExport_SizeChanged(object sender, EventArgs e)
        {
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            try
            {
                if (m_bImportMode)
                {
                    string sFileName = textFile.Text;
                    // Only the file path is required; the restore name is sent exactly as it
                    // appears in the text box, empty or not.
                    if (string.IsNullOrWhiteSpace(sFileName))
                    {
                        UserNotification.ShowMessage(ImportExport_buttonOK_Click_Select_Spotlight_model_backup_file_to_restore);
                        return;
                    }

                    string sRestoreAs = textModelRestore.Text;
                    string sResult = "";

                    // The progress display is disposed only after both the import and the ribbon
                    // refresh have finished.
                    using (new ProgressScope(true, RestoreModelProgressTitle))
                    {
                        ProgressScope.UpdateSummary(string.Format(RestoreModelProgressUpdateRestoring, sRestoreAs));
                        sResult = ModelApi.Import(sFileName, sRestoreAs, NeonGlobals.serverUrl, NeonGlobals.authToken);
                        ProgressScope.UpdateSummary(RestoreModelProgressUpdateRefreshingModels);
                        Ribbon.RefreshModels();
                    }

                    // The server's result string and the success text are both handed to
                    // ApiError.FromResult, and whatever it returns is shown.
                    UserNotification.ShowMessage(ApiError.FromResult(sResult, string.Format(ImportExport_buttonOK_Click_Model_restored_successfully, sRestoreAs)));
                }
                else
                {
                    ModelApi.ModelInfo model = GetSelectedModel();
                    if (model.IsNull())
                    {
                        return;
                    }
                    // OnModelChanged always selects an option once a model is selected, so
                    // SelectedItem is set here.
                    string stringDataOption = ((ExportDataOption)comboDataOptions.SelectedItem).GetOption();

                    IRestResponse response = null;
                    using (new ProgressScope(true, BackupModelProgressTitle))
                    {
                        ProgressScope.UpdateSummary(string.Format(BackupModelProgressUpdateBackingUp, model.model));
                        response = ModelApi.Export(NeonGlobals.serverUrl, NeonGlobals.authToken, stringDataOption, model);
                    }

                    // The save dialog appears only when the export returned at least one byte;
                    // otherwise nothing further is shown to the user.
                    if (response.NotNull() && response.RawBytes.NotNull() && response.RawBytes.Count() > 0)
                    {
                        SaveFileDialog dlg = new SaveFileDialog();
                        dlg.Filter = ImportExport_buttonFileBrowse_Click_Spotlight_model_backup_files____zip____zip_All_files__________;
                        dlg.FilterIndex = 1;
                        // The suggested file name is the model's name, and FileMode.Create
                        // overwrites any existing file.
                        dlg.FileName = model.model;
                        dlg.RestoreDirectory = true;
                        if (dlg.ShowDialog() == DialogResult.OK)
                        {
                            using (FileStream oStream = File.Open(dlg.FileName, FileMode.Create))
                            {
                                if (oStream.IsNull())
                                {
                                    return;
                                }
                                oStream.Write(response.RawBytes, 0, response.RawBytes.Count());
                                oStream.Flush();
                                oStream.Close();
                                UserNotification.ShowMessage(string.Format(ImportExport_buttonOK_Click_Model___0___backed_up_successfully, model.model));
                            }
                        }
                    }
                }
            }
            catch (ApiError error)
            {
                error.Handle();
            }
            catch (Exception exc)
            {
                UserNotification.ShowMessage(exc);
            }
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Item stored in the data-option combo. ToString supplies the text the combo displays from
        /// resources, and GetOption supplies the lowercase value passed to ModelApi.Export.
        /// </summary>
        private class ExportDataOption
        {
            private DataOptions m_eDataOption;

            public ExportDataOption(DataOptions eDataOption)
            {
                m_eDataOption = eDataOption;
            }

            public string GetOption()
            {
                string sOption = "";
                switch (m_eDataOption)
                {
                    case DataOptions.None:
                        sOption = "none";
                        break;
                    case DataOptions.Leaf:
                        sOption = "leaf";
                        break;
                    case DataOptions.All:
                        sOption = "all";
                        break;
                }
                return sOption;
            }

            public bool IsNoData()
            {
                return m_eDataOption == DataOptions.None;
            }

            public override string ToString()
            {
                string sText = "";
                switch (m_eDataOption)
                {
                    case DataOptions.None:
                        sText = Export_Model_Data_None;
                        break;
                    case DataOptions.Leaf:
                        sText = Export_Model_Data_Leaf;
                        break;
                    case DataOptions.All:
                        sText = Export_Model_Data_All;
                        break;
                }
                return sText;
            }

            public enum DataOptions
            {
                None = 0,
                Leaf = 1,
                All = 2,
            }
        }

        /// <summary>
        /// JSON shape of the config entry inside a backup zip; only modelName is read.
        /// </summary>
        private class ImportConfig
        {
            public string modelName;
        }
    }

}
