/*
 * Declares the nested enums and callback delegate signatures used by the formula manager form:
 * dimension orientation, the POV-exclusion display state, the form's working mode, and member- and
 * model-change notifications.
 */
using ExcelShared;
using Microsoft.Office.Interop.Excel;
using Newtonsoft.Json;
using NorvoNor.UiApi;
using System.Collections.Generic;
using System.Windows.Forms;
using static System.Windows.Forms.AxHost;
using MSDN = Microsoft.Office.Interop.Excel;


namespace NorvoNor
{
   public partial class NeonFormulaManager : System.Windows.Forms.Form, IMessageFilter
   {
      public enum DimensionOrientation
      {
         /// <summary>
         /// Invalid is 0, so a field of this type that was never assigned reads as Invalid rather
         /// than as a real orientation.
         /// </summary>
         Invalid = 0,
         Vertical = 1,
         Horizontal = 2,
         POV = 3,
      }

      private enum ExcludePOVState
      {
         /// <summary>
         /// Blank is 0, so it is the default state of an unassigned value.
         /// </summary>
         Blank = 0,
         Checkbox = 1,
         POV = 2,
      }

      private enum Mode
      {
         CreateNewDataPoint = 0,
         CreateNewMember = 1,
         CreateNewPOV = 2,
         CreateNewFormulaReference = 3,
         ModifySingleFormula = 4,
         ModifyMultipleFormulas = 5,
         ModifyFormulaReference = 6,
         FormControl = 7,
      }

      public delegate void fnMembersChanged(string sDimension, string sMember);

      /// <summary>
      /// The model name comes with a dictionary of string keys to string members.
      /// </summary>
      public delegate void fnModelChanged(string sModel, Dictionary<string, string> mapMembers);
   }
}
