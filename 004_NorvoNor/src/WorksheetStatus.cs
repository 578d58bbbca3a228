/*
 * Holds one sheet's entry in a progress detail list: the sheet's name, its parent's name, a status
 * and a list of error messages. Names are read late-bound from the sheet object when the entry is
 * built.
 */
namespace NorvoNor
{
    using System.Collections.Generic;

    public class WorksheetStatus
    {
        private string m_sSheetName;
        public string SheetName
        {
            get { return (m_sSheetName); }
        }
        private string m_sWorkbookName;
        public string WorkbookName
        {
            get { return (m_sWorkbookName); }
        }

        public enum StatusEnum
        {
            BeginCompleted,
            Completed,

            /// <summary>
            /// Initial state given by the constructor.
            /// </summary>
            NotCompeleted,

            NotApplicable,

            Error
        }

        private StatusEnum m_eStatus;
        public StatusEnum Status
        {
            get { return m_eStatus; }
            set { m_eStatus = value; }
        }

        private System.Collections.Generic.List<string> m_listErrors = null;
        public System.Collections.Generic.List<string> Errors
        {
            get { return m_listErrors; }
            set { m_listErrors = value; }
        }

        public WorksheetStatus(dynamic oSheet)
        {
            // Writes the name fields straight through out parameters, so both are set before the
            // status and errors.
            ExtractInfo(oSheet, out m_sSheetName, out m_sWorkbookName);

            m_eStatus = StatusEnum.NotCompeleted;
            // The error list starts empty, not null, so readers of Errors can enumerate it at
            // once.
            m_listErrors = new List<string>();
        }

        public static void ExtractInfo(dynamic oSheet, out string sWorksheetName, out string sWorkbookName)
        {
            // Late-bound reads: an object lacking Name or Parent.Name fails at runtime, not at
            // compile time.
            sWorksheetName = ((string)(oSheet.Name));
            sWorkbookName = ((string)(oSheet.Parent.Name));
        }
    }
}
