/*
 * Shows a dialog that lists each distinct connection string found in a set of MDX formulas and
 * lets the user pick a model for each one from a list fetched from the server when the form loads.
 * Each grid row carries its ConnStringInfo in Tag. Clicking a model cell swaps it for a combo box
 * cell and opens the list; closing the list records the pick and swaps back to a read-only text
 * cell, and the dirty-state handler writes the recorded pick into the row's ConnStringInfo. Update
 * closes with OK only when every connection has a model, and callers then read
 * ConnectionModelMapping and FillMissingDimensions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ZenroRa.RangeProcessor;
using static ZenroRa.UiApi.ModelSetupDesign;
using NorvoNor;
using ZenroRa.UI.MDX_Conversion;

namespace ZenroRa.UI.MDX_Conversion
{
  public class MDXConversionMetadataResolution : Form
  {
    /// <summary>
    /// One entry per distinct connection string; grid rows hold these same objects in Tag, so picks
    /// made in the grid land here and ConnectionModelMapping reads them back.
    /// </summary>
    List<ConnStringInfo>                  m_listConnStringModels = new List<ConnStringInfo>();
    /// <summary>
    /// Column indexes stay -1 until SetupConnStringTable adds the columns.
    /// </summary>
    int                                 m_iConnStringColumn = -1;
    int                                 m_iModelColumn = -1;

    /// <summary>
    /// Filled on Load; every dropdown lists all of these models.
    /// </summary>
    List<ModelInfo>                       m_listModels;
    int                                 m_iLastSelectedRow = -1;

    bool                                  m_bFillMissingDimensions;
    /// <summary>
    /// Set when a dropdown closes and applied to the current row by the dirty-state handler.
    /// </summary>
    ModelInfo m_oLastSelectedValue;

    IContainer                            components = null;
    Label                                 m_labelCaption;
    DataGridView                          m_gridConnStrings;
    Button                                m_btnUpdate;
    Button                                m_btnCancel;
    CheckBox                              m_checkFillMissingDimensions;

    public Dictionary<string, ModelInfo>  ConnectionModelMapping
    {
      get
      {
        // Add throws on a key already present; keys come from the constructor's case-insensitive
        // distinct list, and a Model can still be null if Update was not used.
        var oConnectionModelMapping = new Dictionary<string, ModelInfo>(StringComparer.OrdinalIgnoreCase);
        foreach(ConnStringInfo oConnStringModel in m_listConnStringModels) oConnectionModelMapping.Add(oConnStringModel.ConnString, oConnStringModel.Model);
        return oConnectionModelMapping;
      }
    }

    public bool FillMissingDimensions
    {
      get { return m_bFillMissingDimensions; }
      set { m_bFillMissingDimensions = value; }
    }

    public MDXConversionMetadataResolution(List<MDXFormula> listMDXFormulas)
    {
      InitializeComponent();

      // KeyPreview lets the form see keystrokes before the focused control does.
      ShowInTaskbar         = false;
      KeyPreview            = true;
      ShowIcon              = false;

      MinimizeBox           = false;
      MaximizeBox           = false;
      FormBorderStyle       = System.Windows.Forms.FormBorderStyle.Sizable;
      SizeGripStyle         = SizeGripStyle.Show;
      MinimumSize           = new Size(0, 0);
      AutoSize              = false;
      AutoSizeMode          = AutoSizeMode.GrowAndShrink;
      // These outer dimensions replace the ClientSize set in InitializeComponent.
      Height                = 320;
      Width                 = 400;
      StartPosition         = FormStartPosition.CenterScreen;

      // Esc now activates the Cancel button.
      CancelButton          = m_btnCancel;

      // Example: formulas with "A", "a" and "B" yield two entries, "A" and "B", keeping the first
      // spelling met.
      var listConnStringModels  = listMDXFormulas.Select(oMDXFormula => oMDXFormula.ConnString).Distinct(StringComparer.CurrentCultureIgnoreCase).ToList();

      m_listConnStringModels = new List<ConnStringInfo>();
      foreach(string sConnString in listConnStringModels)
      {
        // Every connection starts with a null model, shown as the unselected placeholder.
        m_listConnStringModels.Add(new ConnStringInfo(sConnString, null));
      }

      // The field is still at its default false here, so the box starts unchecked; the Click
      // handler keeps the field in step afterward.
      m_checkFillMissingDimensions.Checked = m_bFillMissingDimensions;
    }

    private void MDXConversionMetadataResolution_Load(object sender, EventArgs e)
    {
      m_listModels = UiApi.ModelSetupDesign.GetModelsEx(NeonGlobals.serverUrl, NeonGlobals.authToken, false);

      // Setup must come before InsertItems, because InsertItems sorts by the column index that
      // setup assigns and that index is -1 before it.
      SetupConnStringTable();
      InsertItems();
    }




    //---------------------------------------------------------------------------------
    // BEGIN: Conn String table methods
    //---------------------------------------------------------------------------------
    #region Conn String Table methods

    void InsertItems()
    {
      // Inside this scope the dirty-state handler returns early, so filling rows applies no model
      // change.
      using(new DisableUIEvents())
      {
        try
        {
          m_gridConnStrings.SuspendDrawing();
          m_gridConnStrings.Rows.Clear();
          foreach(ConnStringInfo oConnStringInfo in m_listConnStringModels) InsertItem(oConnStringInfo);
          SortList();
        }
        finally
        {
          m_gridConnStrings.AutoResizeColumns();
          m_gridConnStrings.ResumeDrawing();
        }
      }
    }

    DataGridViewRow InsertItem(ConnStringInfo oConnStringInfo)
    {
      using(new DisableUIEvents())
      {
        try
        {
          m_gridConnStrings.SuspendDrawing();
          // CreateCells fills one cell per column in column order, so the values are added as
          // connection string, then model name.
          var oRow          = (DataGridViewRow)m_gridConnStrings.RowTemplate.Clone();
          var listRowItems  = new List<object>();

          listRowItems.Add(oConnStringInfo.ConnString);
          listRowItems.Add(oConnStringInfo.ModelName);

          oRow.CreateCells(m_gridConnStrings, listRowItems.ToArray());
          // Tag stays with the row through sorting, so handlers find the right object whatever the
          // row position.
          oRow.Tag = oConnStringInfo;

          m_gridConnStrings.Rows.Add(oRow);

          return oRow;
        }
        finally
        {
          m_gridConnStrings.AutoResizeColumns();
          m_gridConnStrings.ResumeDrawing();
        }
      }
    }

    void SortList()
    {
      // Sorts rows ascending by connection string once after filling; headers cannot re-sort
      // because columns are NotSortable.
      m_gridConnStrings.Sort(m_gridConnStrings.Columns[m_iConnStringColumn], ListSortDirection.Ascending);
    }


    void SetupConnStringTable()
    {
      // Clearing columns lets AddColumn's returned indexes start again at 0.
      m_gridConnStrings.Rows.Clear();
      m_gridConnStrings.Columns.Clear();

      m_iConnStringColumn                         = -1;
      m_iModelColumn                              = -1;

      m_gridConnStrings.CellBorderStyle           = DataGridViewCellBorderStyle.None;
      m_gridConnStrings.BorderStyle               = BorderStyle.FixedSingle;
      m_gridConnStrings.SelectionMode             = DataGridViewSelectionMode.FullRowSelect;

      // Matching the background to the cell colour makes the empty area below the rows look like
      // the rows.
      m_gridConnStrings.BackgroundColor           = m_gridConnStrings.DefaultCellStyle.BackColor;
      m_gridConnStrings.DefaultCellStyle.Padding  = new Padding(1);
      // Selected rows get a light gray background while keeping the normal text colour.
      m_gridConnStrings.DefaultCellStyle.SelectionBackColor   = Color.FromArgb(240, 240, 240);
      m_gridConnStrings.DefaultCellStyle.SelectionForeColor   = m_gridConnStrings.DefaultCellStyle.ForeColor;

      // setup header
      m_gridConnStrings.ColumnHeadersVisible      = true;
      m_gridConnStrings.AllowUserToResizeColumns  = false;
      // With Fill overall, the connection column sizes to its widest cell and the model column
      // takes the remaining width.
      m_gridConnStrings.AutoSizeColumnsMode       = DataGridViewAutoSizeColumnsMode.Fill;

      // setup columns
      m_gridConnStrings.RowHeadersVisible         = false;
      m_gridConnStrings.AutoSizeRowsMode          = DataGridViewAutoSizeRowsMode.None;
      m_gridConnStrings.AllowUserToResizeRows     = false;
      // No placeholder new row, so every row has a ConnStringInfo Tag; the casts in the handlers
      // depend on this.
      m_gridConnStrings.AllowUserToAddRows        = false;
      m_gridConnStrings.AllowUserToDeleteRows     = false;

      m_iConnStringColumn                         = AddColumn(m_gridConnStrings, ZenroRa.Properties.Resources.EQAMigrationManager_SetupTable_ConnString, DataGridViewAutoSizeColumnMode.AllCells, true);
      
      m_iModelColumn                              = AddColumn(m_gridConnStrings, ZenroRa.Properties.Resources.EQAMigrationManager_SetupTable_Models, DataGridViewAutoSizeColumnMode.Fill, false);
      
      // setup other stuff
      m_gridConnStrings.MultiSelect               = false;
      m_gridConnStrings.ScrollBars                = ScrollBars.Both;

      m_gridConnStrings.SelectionChanged          += gridConnStrings_SelectionChanged;
      m_gridConnStrings.CellClick                 += gridConnStrings_CellClick;
      m_gridConnStrings.CellDoubleClick           += gridConnStrings_CellDoubleClick;
      m_gridConnStrings.CurrentCellDirtyStateChanged += gridConnStrings_CurrentCellDirtyStateChanged;
      m_gridConnStrings.DataError                 += gridConnStrings_DataError;
    }

    void gridConnStrings_DataError(object sender, DataGridViewDataErrorEventArgs e)
    {
      // Handling DataError keeps the grid from showing its default error dialog, and Cancel stops
      // the failing operation.
      e.Cancel = true;    
    }

    void gridConnStrings_CurrentCellDirtyStateChanged(object sender, EventArgs e)
    {
      this.TRY_CATCH(() =>
      {
        // InsertItems and InsertItem hold a DisableUIEvents scope, so row building leaves models
        // untouched.
        if(DisableUIEvents.IsDisableUIEvents()) return;

        // The model applied is the one captured when the dropdown last closed, not a value read
        // from the cell.
        // From the list's commit the pick counts while the row still holds another model.
        if(m_gridConnStrings.IsCurrentCellDirty || sender is ComboBox && ((ConnStringInfo)m_gridConnStrings.CurrentRow.Tag).Model != m_oLastSelectedValue) OnDropdownSelectionChanged(m_oLastSelectedValue);
      });
    }

    void OnDropdownSelectionChanged(ModelInfo oNewValue)
    {
      // Committing first moves the editing control's value into the cell before the row is read.
      m_gridConnStrings.CommitEdit(DataGridViewDataErrorContexts.Commit);

      var oApplicationInfo = (ConnStringInfo)m_gridConnStrings.CurrentRow.Tag;

      // Only the model column changes a model; a dirty state on any other column leaves the row as
      // it was.
      if(m_gridConnStrings.CurrentCell.ColumnIndex == m_iModelColumn)
      {
        oApplicationInfo. Model = oNewValue;

        m_gridConnStrings.CurrentRow.Cells[m_iModelColumn].Value = oApplicationInfo.ModelName;
      }
    }

    void gridConnStrings_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
    {
      this.TRY_CATCH(() =>
      {
      });
    }

    void OpenDropdown(int iRow, int iColumn)
    {
      // Header clicks give -1 indexes, and only the model column has a dropdown.
      if(iRow < 0 || iColumn < 0 || (iColumn != m_iModelColumn)) return;
        
      var oSelectedRow        = m_gridConnStrings.Rows[iRow];
      var oAppInfo            = (ConnStringInfo)oSelectedRow.Tag;

      m_gridConnStrings.CurrentCell                           = oSelectedRow.Cells[iColumn];
      // Mono's grid inserts a cell set at an index instead of replacing it: there the old cell goes first (.NET refuses that).
      if(Type.GetType("Mono.Runtime") != null) oSelectedRow.Cells.RemoveAt(iColumn);
      oSelectedRow.Cells[iColumn]                             = new DataGridViewComboBoxCell();
      var oSelectedCell       = (DataGridViewComboBoxCell)oSelectedRow.Cells[iColumn];

      oSelectedCell.Value                                     = "";
      // DisplayStyle Nothing draws no drop-down button; the list is opened in code below.
      oSelectedCell.DisplayStyle                              = DataGridViewComboBoxDisplayStyle.Nothing;
      // The cell itself must be editable for BeginEdit to start.
      oSelectedCell.ReadOnly                                  = false;

      if(iColumn == m_iModelColumn)
      {
        foreach(ModelInfo mi in m_listModels) oSelectedCell.Items.Add(mi);
        // The row's current model becomes the selection, or null when none has been picked yet.
        oSelectedCell.Value = oAppInfo.Model;
      }
    
      // Mono's grid edits no cell of a read-only column: there the column opens for the edit below only (.NET opened it with the cell).
      var bColumnReadOnly     = m_gridConnStrings.Columns[iColumn].ReadOnly;
      if(bColumnReadOnly) m_gridConnStrings.Columns[iColumn].ReadOnly = false;
      // Mono's grid moves to its first cell when Items first binds: the cell is made current again (a no-op on .NET).
      m_gridConnStrings.CurrentCell                           = oSelectedCell;

      m_gridConnStrings.BeginEdit(true);
      // The column turns read-only again at once, so only this one edit is open.
      if(bColumnReadOnly) m_gridConnStrings.Columns[iColumn].ReadOnly = true;

      // EditingControl is the combo box the grid hosts for the combo cell; setting DroppedDown
      // opens its list without a second click.
      var oBox                = (ComboBox)m_gridConnStrings.EditingControl;
          oBox.DropDownClosed += OnComboBoxDropDownClosed;
          // A grid that raises no CurrentCellDirtyStateChanged (Mono's) gets the pick from the list's commit, after its message.
          oBox.SelectionChangeCommitted += (oSender, oArgs) => BeginInvoke(new EventHandler(gridConnStrings_CurrentCellDirtyStateChanged), oSender, oArgs);
          oBox.DroppedDown    = true;
    }

    void OnComboBoxDropDownClosed(object sender, EventArgs e)
    {
      this.TRY_CATCH(() =>
      {
        var oBox = (ComboBox)m_gridConnStrings.EditingControl;
        // SelectedItem is null when nothing is chosen, which leaves m_oLastSelectedValue null.
        if(oBox.NotNull()) m_oLastSelectedValue = (ModelInfo)oBox.SelectedItem;

        // The cell goes back to text whether or not a model was picked.
        RestoreCell();
      });
    }
    void RestoreCell()
    {
      var oSelectedRow    = m_gridConnStrings.CurrentRow;
      var oAppInfo        = (ConnStringInfo)oSelectedRow.Tag;
      var iColumn         = m_gridConnStrings.CurrentCell.ColumnIndex;
      // As in OpenDropdown, under Mono the old cell goes first.
      if(Type.GetType("Mono.Runtime") != null) oSelectedRow.Cells.RemoveAt(iColumn);
      oSelectedRow.Cells[iColumn] = new DataGridViewTextBoxCell();
      // Mono's grid keeps the old cell current, in edit, until the new one is made current (on .NET it already is).
      m_gridConnStrings.CurrentCell = oSelectedRow.Cells[iColumn];
      var oSelectedCell   = (DataGridViewTextBoxCell)oSelectedRow.Cells[iColumn];

      if(iColumn == m_iModelColumn )
      {
        // Shows the placeholder text while the model is still null.
        oSelectedCell.Value = oAppInfo.ModelName;
      }
      // Read-only again, so typing cannot edit it and the next click goes through OpenDropdown.
      oSelectedCell.ReadOnly              = true;
    }

    void gridConnStrings_CellClick(object sender, DataGridViewCellEventArgs e)
    {
      this.TRY_CATCH(() =>
      {
        // Clicks on headers report -1 for row or column.
        if(e.RowIndex < 0 || e.ColumnIndex < 0) return;

        var oSelectedRow  = m_gridConnStrings.Rows[e.RowIndex];
        var oSelectedCell = oSelectedRow.Cells[e.ColumnIndex];

        if(e.ColumnIndex == m_iModelColumn)
        {
          OpenDropdown(e.RowIndex, e.ColumnIndex);
        }
      });
    }

    int AddColumn(DataGridView oList, string sCaption, DataGridViewAutoSizeColumnMode eAutoSizeMode, bool bBoldCells)
    {
      var oColumn             = new DataGridViewTextBoxColumn();

      oColumn.HeaderText      = sCaption;
      // Cells never edit in place; model changes go only through the combo cell swap.
      oColumn.ReadOnly        = true;
      oColumn.AutoSizeMode    = eAutoSizeMode;
      oColumn.ToolTipText     = "";
      oColumn.SortMode        = DataGridViewColumnSortMode.NotSortable;

      if(bBoldCells)
      {
        var oStyle            = new DataGridViewCellStyle();
            // The bold font derives from the grid's own font, so both columns share family and
            // size.
            oStyle.Font       = new Font(oList.Font, FontStyle.Bold);
        
        oColumn.DefaultCellStyle = oStyle;
      }

      // Columns.Add returns the new index: after a clear, the connection column is 0 and the model
      // column is 1.
      return(oList.Columns.Add(oColumn));
    }

    void gridConnStrings_SelectionChanged(object sender, EventArgs e)
    {
      this.TRY_CATCH(() =>
      {
      });
    }

    void OnListSelectionChanged(DataGridView oList, int iColumn, ref int iLastSelectedRow)
    {
      if(iLastSelectedRow >= 0 && oList.RowCount > iLastSelectedRow) 
      {
        SetupActionsButton(oList, iColumn, iLastSelectedRow);
        iLastSelectedRow = -1;
      }

      if(oList.SelectedRows.Count > 0)
      {
        iLastSelectedRow = oList.SelectedRows[0].Index;
        SetupActionsButton(oList, iColumn, iLastSelectedRow);
      }
    }

    void SetupActionsButton(DataGridView oList, int iColumn, int iRow)
    {
      var oRow = oList.Rows[iRow];
      if(oRow.Selected)
      {
        if(!(oRow.Cells[iColumn] is NorvoNor.NeonFormulaManager.ButtonCellWithImage)) 
        {
          oRow.Cells[iColumn] = new NorvoNor.NeonFormulaManager.ButtonCellWithImage(Properties.Resources.naviconGray, Properties.Resources.naviconBlack);

          var oButtonCell = (NorvoNor.NeonFormulaManager.ButtonCellWithImage)oRow.Cells[iColumn];
        }
      }
      else
      {
        try
        {
          oList.SuspendDrawing();
          NorvoNor.NeonFormulaManager.MakeCellBlank(oRow, iColumn);
        }
        finally
        {
          oList.ResumeDrawing();
        }
      }
    }
    #endregion
    //---------------------------------------------------------------------------------
    // END: Conn String table methods
    //---------------------------------------------------------------------------------


    private void btnUpdate_Click(object sender, EventArgs e)
    {
      // With no connections the loop does nothing and the dialog returns OK.
      foreach(ConnStringInfo oConnStringInfo in m_listConnStringModels)
      {
        if(oConnStringInfo.Model.IsNull()) 
        {
          // Return leaves the form open with no DialogResult set, so the user can finish the
          // assignments.
          UserNotification.ShowMessage("Please select a respective Model for each Connection", null, false);
          return;
        }
      }

      DialogResult = DialogResult.OK;
      Close();
    }

    private void m_checkFillMissingDimensions_Click(object sender, EventArgs e)
    {
      // A CheckBox toggles Checked before raising Click, so this reads the new state.
      m_bFillMissingDimensions = m_checkFillMissingDimensions.Checked;
    }

    /// <summary>
    /// Grid event handlers run through here, so a failure is logged instead of escaping into the
    /// message loop.
    /// </summary>
    void TRY_CATCH(Action fnAction)
    {
      try
      {
        fnAction();
      }
      catch(Exception ex)
      {
        // The exception is logged and swallowed; the rest of the action is skipped and the event
        // returns normally.
        Logger.Log(ex, LogLevel.Error);
      }
    }

    protected override void Dispose(bool disposing)
    {
      if(disposing && components != null) components.Dispose();
      base.Dispose(disposing);
    }

    /// <summary>
    /// Builds and lays out the controls and wires Load, so models are fetched when the form is
    /// first shown, not when it is constructed; the constructor then overrides size and border
    /// settings made here.
    /// </summary>
    void InitializeComponent()
    {
      m_labelCaption                            = new Label();
      m_gridConnStrings                         = new DataGridView();
      m_btnUpdate                               = new Button();
      m_btnCancel                               = new Button();
      m_checkFillMissingDimensions              = new CheckBox();
      ((ISupportInitialize)m_gridConnStrings).BeginInit();
      SuspendLayout();

      // caption
      m_labelCaption.Anchor                     = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      m_labelCaption.Location                   = new Point(12, 9);
      m_labelCaption.Name                       = "m_labelCaption";
      m_labelCaption.Size                       = new Size(317, 13);
      m_labelCaption.TabIndex                   = 0;
      m_labelCaption.Text                       = "Assign a Direct Connect Model for MDX Connection(s):";

      // grid
      m_gridConnStrings.Anchor                  = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      m_gridConnStrings.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
      m_gridConnStrings.Location                = new Point(13, 27);
      m_gridConnStrings.Name                    = "m_gridConnStrings";
      m_gridConnStrings.Size                    = new Size(316, 182);
      m_gridConnStrings.TabIndex                = 1;

      // update button
      m_btnUpdate.Anchor                        = AnchorStyles.Bottom | AnchorStyles.Right;
      m_btnUpdate.Location                      = new Point(173, 229);
      m_btnUpdate.Name                          = "m_btnUpdate";
      m_btnUpdate.Size                          = new Size(75, 23);
      m_btnUpdate.TabIndex                      = 2;
      m_btnUpdate.Text                          = "Update";
      m_btnUpdate.UseVisualStyleBackColor       = true;
      m_btnUpdate.Click                         += btnUpdate_Click;

      // cancel button
      m_btnCancel.Anchor                        = AnchorStyles.Bottom | AnchorStyles.Right;
      m_btnCancel.Location                      = new Point(254, 229);
      m_btnCancel.Name                          = "m_btnCancel";
      m_btnCancel.Size                          = new Size(75, 23);
      m_btnCancel.TabIndex                      = 3;
      m_btnCancel.Text                          = "Cancel";
      m_btnCancel.UseVisualStyleBackColor       = true;

      // fill missing dimensions
      m_checkFillMissingDimensions.Anchor       = AnchorStyles.Bottom | AnchorStyles.Left;
      m_checkFillMissingDimensions.AutoSize     = true;
      m_checkFillMissingDimensions.Location     = new Point(12, 232);
      m_checkFillMissingDimensions.Name         = "m_checkFillMissingDimensions";
      m_checkFillMissingDimensions.Size         = new Size(147, 17);
      m_checkFillMissingDimensions.TabIndex     = 4;
      m_checkFillMissingDimensions.Text         = "Insert Missing Dimensions";
      m_checkFillMissingDimensions.UseVisualStyleBackColor = true;
      m_checkFillMissingDimensions.Click        += m_checkFillMissingDimensions_Click;

      // form
      AutoScaleDimensions                       = new SizeF(6f, 13f);
      AutoScaleMode                             = AutoScaleMode.Font;
      ClientSize                                = new Size(341, 264);
      Controls.Add(m_checkFillMissingDimensions);
      Controls.Add(m_btnCancel);
      Controls.Add(m_btnUpdate);
      Controls.Add(m_gridConnStrings);
      Controls.Add(m_labelCaption);
      Name                                      = "MDXConversionMetadataResolution";
      ShowIcon                                  = false;
      ShowInTaskbar                             = false;
      Text                                      = "MDX Convertion";
      Load                                      += MDXConversionMetadataResolution_Load;
      ((ISupportInitialize)m_gridConnStrings).EndInit();
      ResumeLayout(false);
      PerformLayout();
    }

    /// <summary>
    /// Pairs one connection string with its chosen model; a null Model marks the connection as
    /// unassigned.
    /// </summary>
    public class ConnStringInfo
    {
      string m_sConnString;
      UiApi.ModelSetupDesign.ModelInfo m_oModel;

      public ConnStringInfo(string sConnString, UiApi.ModelSetupDesign.ModelInfo oModel)
      {
        m_sConnString = sConnString;
        m_oModel      = oModel;
      }

      public string ConnString
      {
          get { return m_sConnString; } 
          set { m_sConnString = value; }
      }

      public UiApi.ModelSetupDesign.ModelInfo Model
      {
        get { return m_oModel; }
        set { m_oModel = value; }
      }

      public string ModelName
      {
        get 
        {
          // An unassigned model shows the resource placeholder text instead of a name.
          if(m_oModel.NotNull()) return m_oModel.m_sName;
          return ZenroRa.Properties.Resources.EQAMigration_ModelUnselected;
        }
      }
    }
  }
}
