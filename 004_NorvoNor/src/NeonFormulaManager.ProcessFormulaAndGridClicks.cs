/*
 * Gathers formula data from selected cells into the form's shared state and handles clicks in the
 * member grid. ProcessNeonFormula is called once per formula. The first formula with an object
 * fixes the model. Each accepted formula then updates the formula count, the data point type and
 * the distinct dimension members map. Grid double-clicks on the value columns open the custom
 * range, substitution variable expression or member selector editor. Clicks on button cells open a
 * context menu chosen by the row's Tag.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Windows.Forms;
using ExcelShared;
using static NorvoNor.MemberSelectorTreeDlg;
using Newtonsoft.Json;
using NorvoNor.Properties;
using NorvoNor.UI;
using NorvoNor.UiApi;

namespace NorvoNor
{
   public partial class NeonFormulaManager : Form, IMessageFilter
   {
      /// <summary>
      /// Formulas whose object is null are ignored. A formula from a model other than the first one
      /// adds nothing to the members map.
      /// </summary>
      private void ProcessNeonFormula(NeonFormulaInfo oNeonFormula, bool bMultiModelsErrorOut)
      {
         var oNeonFormulaObj = oNeonFormula.NeonFormula;
         if (oNeonFormulaObj == null)
            return;
         if (string.IsNullOrEmpty(m_sModel))
         {
            // The first formula seen while m_sModel is empty also sets the shared models, and
            // later formulas of the same model keep them.
            m_sModel = oNeonFormulaObj.model;
            m_arSharedModels = oNeonFormulaObj.sharedModels;
         }
         else if (m_sModel != oNeonFormulaObj.model)
         {
            // With error-out set, a different model shows the message and the formula is
            // skipped; otherwise both models are recorded and this formula is skipped.
            if (bMultiModelsErrorOut)
            {
               UserNotification.ShowMessage(NorvoNor.Properties.Resources
                                               .NeonFormulaManager_ProcessExcelCell_All_selected_Spotlight_formula_cells_must_share_the_same_model);
               return;
            }
            else
            {
               m_arSelectedModels.Add(m_sModel);
               m_arSelectedModels.Add(oNeonFormulaObj.model);
               return;
            }
         }

         // The display option is taken from the first formula that supplies it while it is still
         // empty, so later formulas don't override it.
         if (string.IsNullOrEmpty(m_sDisplayOption))
            m_sDisplayOption = oNeonFormulaObj.display;

         // Only formulas with a Range are counted and set m_eDataPointType, so the last such
         // formula decides the type. For example, with three formulas of which two have a Range,
         // the count rises by 2 and the type comes from the later of those two.
         bool bHasEqualSignInFormula = oNeonFormula.Range != null;
         if (bHasEqualSignInFormula)
            m_iFormulaCount++;

         var lExcludeFromPOVdims      = oNeonFormulaObj.GetExcludeFromPOV();
         UiDataPoint.Type eFormulaType = oNeonFormulaObj.GetFormulaType();

         if (bHasEqualSignInFormula)
            m_eDataPointType = eFormulaType;

         switch (eFormulaType)
         {
            case UiDataPoint.Type.DataPoint:
            case UiDataPoint.Type.Member:
            case UiDataPoint.Type.POV:
            case UiDataPoint.Type.FormulaReference: // Reference cell will be rendered as regular formula dataPoint
            case UiDataPoint.Type.CascadeSubtotal:
            case UiDataPoint.Type.CascadeSubtotalCaption:
            {
               // A multiselect POV is stored once, under the dimension of its first member key.
               // The break skips the per-dimension loop below.
               if (eFormulaType == UiDataPoint.Type.POV && oNeonFormulaObj.IsMultiselect())
               {
                  var sDimName = oNeonFormulaObj.members.First().Key;
                  // A null exclusion list means the dimension is not excluded.
                  var bExcludeFromPOV = lExcludeFromPOVdims?.Contains(sDimName) ?? false;
                  m_mapDistinctDimensionMembers.InsertPOVMultiselectPair(m_sModel, sDimName, oNeonFormulaObj.selection, oNeonFormulaObj.display, 
                                                                         oNeonFormula.Range, oNeonFormula.IsSelectedByUser,
                                                                         oNeonFormulaObj.members, bExcludeFromPOV, false);
                  break;
               }

               // Every other listed type stores one entry per dimension key, each with its own
               // exclusion flag.
               foreach (var sDimName in oNeonFormulaObj.members.Keys)
               {
                  var bExcludeFromPOV = lExcludeFromPOVdims?.Contains(sDimName) ?? false;
                  m_mapDistinctDimensionMembers.InsertDimensionMemberPair(m_sModel, sDimName, oNeonFormulaObj.members[sDimName], oNeonFormulaObj.display, 
                                                                          oNeonFormulaObj.GetFormulaType(), oNeonFormula.Range, 
                                                                          oNeonFormula.IsSelectedByUser, oNeonFormulaObj.members, bExcludeFromPOV, false);
               }

               break;
            }
            // Cascade members turn on the cascade view and are stored whole with their range.
            // Types not listed in this switch add nothing to the map, though the model and count
            // were already updated above.
            case UiDataPoint.Type.CascadeMember:
            {
               multiCascadeVisiblity = true;
               m_mapDistinctDimensionMembers.InsertCascadedDimension(oNeonFormulaObj, oNeonFormula.Range);
               break;
            }
         }
      }
      
      private void m_comboDimensions_SelectedValueChanged(object sender, EventArgs e)
      {
         // Shared models are updated first, then the table layout is rebuilt, and only then are
         // the member rows filled in.
         UpdateSharedModels();
         SetupTable();
         UpdateMemberTable();
      }

      private void m_listMembers_MouseDoubleClick(object sender, MouseEventArgs e)
      {
      }

      private void m_listMembers_CellMouseDoubleClick(object sender, DataGridViewCellMouseEventArgs e)
      {
         // Only the current and new value columns react, and rows whose value can't be changed are
         // ignored.
         if (e.ColumnIndex == m_iCurrentValueColumnIndex || e.ColumnIndex == m_iNewValueColumnIndex)
         {
            var oSelectedRowData = GetSelectedMemberData();
            if (!oSelectedRowData.ValueIsChangeable)
               return;

            // The expression editor applies only to single-select rows holding a substitution
            // variable expression.
            var bIsSubstitutionVariableExp =
               !oSelectedRowData.IsMultiselect && oSelectedRowData.IsSubVar() == SubVarExpressionDropdown.SubVarType.SubVarExpression;

            if (AreCellReferencesAllowed())
            {
               var bCellRef = false;
               // A new value that is a cell reference opens the custom range editor, but not while
               // a grid editing control is active.
               if (oSelectedRowData.IsNewValueCellRef(out bCellRef))
               {
                  if (m_listMembers.EditingControl == null)
                     ShowCustomRange(oSelectedRowData.GetNewValue(true));
               }
               else
               {
                  if (bIsSubstitutionVariableExp)
                     ShowSubVarExpression();
                  else
                     ShowMemberSelector();
               }
            }
            else
            {
               if (bIsSubstitutionVariableExp)
                  ShowSubVarExpression();
               else
                  ShowMemberSelector();
            }
         }
      }

      private void oCellComboBox_DropDown(object sender, EventArgs e)
      {
         // Opening a cell's dropdown shows the member selector instead of the list.
         ShowMemberSelector();
      }

      private void m_listMembers_CellClick(object sender, DataGridViewCellEventArgs e)
      {
         // Header cells report negative indexes, so clicks on them are ignored.
         if (e.RowIndex < 0 || e.ColumnIndex < 0)
            return;

         var row = m_listMembers.Rows[e.RowIndex];
         var cell = row.Cells[e.ColumnIndex];

         // Only button cells trigger the row actions.
         var bButtonClicked = cell is DataGridViewButtonCell;
         if (bButtonClicked)
         {
            OnActionsButton(row);
         }
      }

      private void OnActionsButton(DataGridViewRow oSelectedRow)
      {
         // The menu depends on the row Tag. Subtotals get the subtotal menu, and members of a
         // cascaded dimension get the cascaded member menu. Other members get the member menu
         // unless they are cascade references, and any other Tag gets no menu.
         if (oSelectedRow.Tag is CascadeSubtotalInfo)
         {
            ShowContextMenu4Row(oSelectedRow, m_contextMenu4Subtotal);
         }
         else if (oSelectedRow.Tag is MemberData)
         {
            var oSelectedRowData = (MemberData)oSelectedRow.Tag;
            if (oSelectedRowData.GetDimension().Cascaded)
               ShowContextMenu4Row(oSelectedRow, m_contextMenu4CascadedMember);
            else if (!oSelectedRowData.IsCascadeReference())
               ShowContextMenu4Row(oSelectedRow, m_contextMenu4Member);
         }
      }
   }
}
