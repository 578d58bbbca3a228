/*
 * Edits a CalculationSchedule fetched through a getter delegate, and on Save returns a newly built
 * schedule through a setter delegate. The constructor fetches the schedule. Load then fills the
 * time pickers, the notification grid and the frequency dropdown. Choosing a frequency swaps in a
 * FreqOptions panel, which reads its fields from the loaded schedule and writes them into the new
 * one on Save. Times arrive as strings parsed to local time, and leave as UTC strings built by the
 * static formatting helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using static ZenroRa.UiApi.ModelCalculationDesigner;
using NorvoNor;
using ZenroRa.Properties;

namespace ZenroRa
{
    public partial class SchedulerManager : Form
    {
        /// <summary>
        /// Called once by the constructor to obtain the schedule to edit; a null result means there
        /// is nothing to edit, and the form is never shown.
        /// </summary>
        public delegate CalculationSchedule GetCurrentSchedule();
        /// <summary>
        /// Receives the schedule rebuilt by buttonSave_Click; the form closes only after this
        /// returns without throwing.
        /// </summary>
        public delegate void SetCurrentSchedule( CalculationSchedule oNewSchedule );

        /// <summary>
        /// Options panel for the selected frequency; null until the first selection change, then
        /// replaced on every change by OnFrequencyChange.
        /// </summary>
        private FreqOptions m_oActiveOptions;
        /// <summary>
        /// Grid column indexes set by SetupAlerts; they stay -1 until then and are used both to
        /// place cell values and to read the checkboxes back on Save.
        /// </summary>
        private int m_iAlertsNameEmailColumn = -1;
        private int m_iAlertsSuccessColumn = -1;
        private int m_iAlertsFailureColumn = -1;

        /// <summary>
        /// Source of every initial control value; Save builds a separate CalculationSchedule
        /// instead of writing into this one.
        /// </summary>
        private CalculationSchedule m_oSchedule;
        private GetCurrentSchedule m_fnGetCurrentSchedule;
        private SetCurrentSchedule m_fnSetCurrentSchedule;

        public SchedulerManager( GetCurrentSchedule fnGetCurrentSchedule, SetCurrentSchedule fnSetCurrentSchedule )
        {
            // Both delegates are required, since one supplies the data and the other is the only
            // way results leave the form.
            if ( fnGetCurrentSchedule.IsNull() || fnSetCurrentSchedule.IsNull() )
            {
                throw new Exception( "SchedulerManager() - fnGetCurrentSchedule or fnSetCurrentSchedule is NULL" );
            }

            m_fnGetCurrentSchedule = fnGetCurrentSchedule;
            m_fnSetCurrentSchedule = fnSetCurrentSchedule;
            // Fetched before InitializeComponent, so a null schedule returns early with no
            // controls created; ShowSchedulerManager checks this field and skips ShowDialog.
            m_oSchedule = m_fnGetCurrentSchedule();

            if ( m_oSchedule.IsNull() ) return; // user error message already displayed

            InitializeComponent();

            ShowInTaskbar = false;
            FormBorderStyle = FormBorderStyle.Sizable;
            // Pressing Esc clicks buttonCancel.
            CancelButton = buttonCancel;
        }

        /// <summary>
        /// Static entry point that builds the form and shows it modally, unless the getter returned
        /// no schedule.
        /// </summary>
        public static void ShowSchedulerManager( GetCurrentSchedule fnGetCurrentSchedule, SetCurrentSchedule fnSetCurrentSchedule )
        {
            SchedulerManager oSchedManager = new SchedulerManager( fnGetCurrentSchedule, fnSetCurrentSchedule );
            if ( oSchedManager.m_oSchedule.IsNull() ) return; // error already displayed
            oSchedManager.ShowDialog();
        }

        /// <summary>
        /// Pickers and grid are set up before the dropdown, because selecting a frequency loads an
        /// options panel and PositionPanel then lays out the alerts label, divider and grid around
        /// it.
        /// </summary>
        private void SchedulerManager_Load(object sender, EventArgs e)
        {
            Width = 380;
            Height = 500;
            CenterToParent();
            ShowIcon = false;

            SetupScheduleDTP();
            SetupIntervalDTP( dtpBegin, m_oSchedule.startDate, true );
            SetupIntervalDTP( dtpEnd, m_oSchedule.endDate, false );
            SetupAlerts();
            SetupFrequencyDropdown();
        }

        /// <summary>
        /// Removes and disposes the previous options panel, so at most one panel is hosted among
        /// Controls at a time.
        /// </summary>
        private void ClearPrevFrequency()
        {
            if ( !m_oActiveOptions.IsNull() )
            {
                UserControl uiOptions = m_oActiveOptions.GetUserControl();

                if ( !uiOptions.IsNull() )
                {
                    Controls.Remove( uiOptions );
                    uiOptions.Dispose();
                    uiOptions = null;
                }
            }

            m_oActiveOptions = null;
        }

        /// <summary>
        /// Stacks the options panel under the Options label, then the alerts label, divider and
        /// grid below it, using comboFrequency.Top as the margin. With Top 9 and a client width of
        /// 363, the panel's left edge is 29 and its width is 363-9-29 = 325.
        /// </summary>
        private void PositionPanel( Control oNewPanel )
        {
            int iSharedMargin = comboFrequency.Top;

            oNewPanel.Top = labelOptions.Bottom;
            oNewPanel.Left = iSharedMargin + 20;
            oNewPanel.Width = ClientRectangle.Right - iSharedMargin - oNewPanel.Left;
            oNewPanel.Visible = true;
            oNewPanel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

            // The alerts section moves with the panel's bottom, so panels of different heights
            // push it down or pull it up.
            labelAlerts.Top = oNewPanel.Bottom + iSharedMargin;
            labelAlerts.Left = iSharedMargin;
            labelAlerts.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

            groupAlerts.Top = oNewPanel.Bottom + iSharedMargin + 2;
            groupAlerts.Left = labelAlerts.Right;
            groupAlerts.Width = ClientRectangle.Right - iSharedMargin - groupAlerts.Left;
            groupAlerts.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

            listAlerts.Top = labelAlerts.Bottom; 
            // The grid fills the space down to just above the Save button; if a tall panel pushes
            // its top past that point, the height comes out smaller.
            listAlerts.Height = buttonSave.Top - iSharedMargin - listAlerts.Top;
            listAlerts.Left = iSharedMargin;
            listAlerts.Width = ClientRectangle.Right - iSharedMargin - listAlerts.Left;
            listAlerts.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        }

        /// <summary>
        /// Styles the grid as a plain list and adds the three columns. It then adds one row per
        /// notification entry.
        /// </summary>
        private void SetupAlerts()
        {
            // lets make the datagrid invisible

            listAlerts.CellBorderStyle = DataGridViewCellBorderStyle.None;
            listAlerts.BorderStyle = BorderStyle.FixedSingle;
            listAlerts.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            listAlerts.BackgroundColor = listAlerts.DefaultCellStyle.BackColor; // same color as other cells
            listAlerts.DefaultCellStyle.Padding = new Padding( 1 );
            listAlerts.DefaultCellStyle.SelectionBackColor = Color.FromArgb( 240, 240, 240 );
            listAlerts.DefaultCellStyle.SelectionForeColor = listAlerts.DefaultCellStyle.ForeColor;
            listAlerts.AllowUserToResizeColumns = false;
            listAlerts.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;

            listAlerts.RowHeadersVisible = false;
            listAlerts.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.None;
            listAlerts.AllowUserToResizeRows = false;
            listAlerts.AllowUserToAddRows = false;

            m_iAlertsNameEmailColumn = AddColumn( Resources.Schedule_Alerts_Columns_Name, DataGridViewAutoSizeColumnMode.Fill, false );
            m_iAlertsSuccessColumn = AddCheckBoxColumn( Resources.Schedule_Alerts_Columns_Success, DataGridViewAutoSizeColumnMode.AllCells, DataGridViewContentAlignment.MiddleCenter );
            m_iAlertsFailureColumn = AddCheckBoxColumn( Resources.Schedule_Alerts_Columns_Failure, DataGridViewAutoSizeColumnMode.AllCells, DataGridViewContentAlignment.MiddleCenter );

            foreach ( EmailEntry oEntry in m_oSchedule.notifications )
            {
                // Rows are cloned from RowTemplate so each one picks up the grid's template
                // settings before CreateCells.
                DataGridViewRow row = (DataGridViewRow)listAlerts.RowTemplate.Clone();

                bool bIsEmail = string.IsNullOrWhiteSpace( oEntry.name ); // email nickname is empty
                string sEmail = oEntry.email;  // always display the email

                /* use index values so that if columns change our tooltip code still works */
                object[] aCellValues = new object[ 3 ];
                // Values are placed by the indexes returned from AddColumn and AddCheckBoxColumn,
                // so the array order follows the actual column order.
                aCellValues[ m_iAlertsNameEmailColumn ]    = sEmail;
                aCellValues[ m_iAlertsSuccessColumn ]      = oEntry.success;
                aCellValues[ m_iAlertsFailureColumn ]      = oEntry.failure;

                row.CreateCells( listAlerts, aCellValues );

                // Save reads the entry back from Tag and writes the current checkbox states onto
                // it.
                row.Tag = oEntry; // stores our email address within each row in the grid
                
                // if there is a nick name, lets store it as a tool tip
                if ( !bIsEmail )
                    row.Cells[ m_iAlertsNameEmailColumn ].ToolTipText = oEntry.name;

                listAlerts.Rows.Add( row );
            }
        }

        /// <summary>
        /// Adds a read-only, sortable text column and returns its index in listAlerts.Columns;
        /// bBoldCells gives its cells a bold copy of the grid font.
        /// </summary>
        private int AddColumn( string sCaption, DataGridViewAutoSizeColumnMode eAutoSizeMode, bool bBoldCells )
        {
            DataGridViewTextBoxColumn col = new DataGridViewTextBoxColumn();
            col.HeaderText = sCaption;
            col.ReadOnly = true; // user cant edit columns
            col.AutoSizeMode = eAutoSizeMode;
            col.SortMode = DataGridViewColumnSortMode.Automatic;

            if ( bBoldCells )
            {
                DataGridViewCellStyle oBoldStyle = new DataGridViewCellStyle();
                oBoldStyle.Font = new Font( listAlerts.Font, FontStyle.Bold );
                col.DefaultCellStyle = oBoldStyle;
            }

            int iColIdx = listAlerts.Columns.Add( col );

            return iColIdx;
        }

        /// <summary>
        /// Adds a centered checkbox column that cannot be resized and returns its index.
        /// </summary>
        private int AddCheckBoxColumn( string sCaption, DataGridViewAutoSizeColumnMode eAutoSizeMode, DataGridViewContentAlignment eAlignment )
        {
            DataGridViewCheckBoxColumn col = new DataGridViewCheckBoxColumn();
            col.HeaderText = sCaption;
            col.AutoSizeMode = eAutoSizeMode;
            col.Resizable = DataGridViewTriState.False; // user cant resize column.. width is always 'col.MinimumWidth'
            col.FlatStyle = FlatStyle.Standard;
            col.ThreeState = true; // so we set cells within a column to false to be blank
            col.CellTemplate = new DataGridViewCheckBoxCell();
            col.DefaultCellStyle.Alignment = eAlignment; // center the checkbox 

            int iColIdx = listAlerts.Columns.Add( col );

            return iColIdx;
        }

        /// <summary>
        /// Shows only a time, edited with up/down arrows; the date part is set to today and is
        /// replaced by the Begin date on Save.
        /// </summary>
        private void SetupScheduleDTP()
        {
            dtpSchedule.Format = DateTimePickerFormat.Time;
            dtpSchedule.ShowUpDown = true; // up/down arrows vs a dropdown
            // An empty scheduleTime yields the current time, because ExtractLocalTime falls back
            // to DateTime.Now.
            DateTime dtTime = ExtractLocalTime( m_oSchedule.scheduleTime ); // extract "HH:mm:ss.FFFz" from scheduleTime and convert A DateTime
            dtpSchedule.Value = new DateTime(  DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, // use today to put controls in a know state
                                               dtTime.Hour, dtTime.Minute, dtTime.Second, DateTimeKind.Local );
        }

        /// <summary>
        /// Shows date and time in the current culture's short patterns. An empty value defaults
        /// Begin to today 00:00:00 and End to today 23:59:59.
        /// </summary>
        private void SetupIntervalDTP( DateTimePicker dtpInterval, string sValue, bool bStartPoint )
        {
            dtpInterval.Format = DateTimePickerFormat.Custom;
            dtpInterval.CustomFormat = string.Format( "{0} {1}", System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern,
                                                      System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern );
            // Parsed before the empty check; for an empty string this returns Now, and the lines
            // below then overwrite it.
            DateTime dtTime = ExtractLocalTime( sValue );
            if ( string.IsNullOrWhiteSpace( sValue ) )
            {
                if ( bStartPoint )
                    dtTime = DateTime.Today;
                else
                    dtTime = DateTime.Today.AddDays( 1 ).AddSeconds( -1 ); // 23:59:59 of today for 'Endof..'
            }

            dtpInterval.Value = dtTime; // set a default 'Begin'
        }

        /// <summary>
        /// Parses a stored time string to local time. With bAssumeUTC, a string without an offset
        /// is read as UTC and converted, so "10:00:00" gives 12:00 at UTC+2. The kind is then
        /// forced to Local. An empty or whitespace value returns Now, and an unparsable one throws
        /// from DateTime.Parse.
        /// </summary>
        public static DateTime ExtractLocalTime( string sValue, bool bAssumeUTC = true )
        {
            DateTime dtTime = DateTime.Now;
            if ( !string.IsNullOrWhiteSpace( sValue ) )
            {
                dtTime = DateTime.Parse( sValue, null, bAssumeUTC ? System.Globalization.DateTimeStyles.AssumeUniversal : System.Globalization.DateTimeStyles.AssumeLocal );
                dtTime = DateTime.SpecifyKind( dtTime, DateTimeKind.Local );
            }

            return dtTime;
        }

        /// <summary>
        /// Offers Daily, Weekly and Monthly only. A match with the stored frequency selects that
        /// item; otherwise the first item is selected. Each change of SelectedIndex raises
        /// SelectedIndexChanged and loads a panel.
        /// </summary>
        private void SetupFrequencyDropdown()
        {
            comboFrequency.DropDownStyle = ComboBoxStyle.DropDownList;
            AddFrequencyItem( FrequencyOption.ScheduleFrequency.Daily );
            AddFrequencyItem( FrequencyOption.ScheduleFrequency.Weekly );
            AddFrequencyItem( FrequencyOption.ScheduleFrequency.Monthly );

            // set a default
            if ( comboFrequency.Items.Count > 0 && comboFrequency.SelectedIndex == -1 )
                comboFrequency.SelectedIndex = 0;
        }

        private int AddFrequencyItem( FrequencyOption.ScheduleFrequency eFrequency )
        {
            FrequencyOption oOption = new FrequencyOption( eFrequency );

            int iIdx = comboFrequency.Items.Add( oOption );

            // Compared against the server string, not the display text, because the display text
            // comes from resources.
            if ( oOption.GetProperties().m_sServerFreq == m_oSchedule.frequency )
                comboFrequency.SelectedIndex = iIdx;

            return iIdx;
        }

        /// <summary>
        /// Builds a new schedule from the frequency, the options panel, the three pickers and the
        /// grid rows. Any exception is shown through UserNotification and the form stays open.
        /// </summary>
        private void buttonSave_Click(object sender, EventArgs e)
        {
            try
            {
                CalculationSchedule oSchedule = new CalculationSchedule();

                oSchedule.frequency = GetSelectedFrequency().GetProperties().m_sServerFreq;
                m_oActiveOptions.OnParentSave( oSchedule );

                DateTime dtTime = dtpSchedule.Value; // extract time in local
                // Joins the picked time to the Begin date before converting, so the UTC offset of
                // the start day is used; 08:30 on the Begin day becomes that local moment and then
                // UTC. The picker itself is updated as well.
                dtpSchedule.Value = new DateTime( dtpBegin.Value.Year, dtpBegin.Value.Month, dtpBegin.Value.Day, dtTime.Hour, dtTime.Minute, dtTime.Second, DateTimeKind.Local );
                oSchedule.scheduleTime = ConvertDateTimeToUTCString( dtpSchedule.Value );

                oSchedule.startDate = ConvertDateTimeToUTCString( dtpBegin.Value );
                oSchedule.endDate = ConvertDateTimeToUTCString( dtpEnd.Value );

                List<EmailEntry> listEntries = new List<EmailEntry>();
                foreach ( DataGridViewRow row in listAlerts.Rows )
                {
                    EmailEntry oEntry = (EmailEntry)row.Tag;

                    // Reads each checkbox by its stored column index and casts the cell value to
                    // bool.
                    oEntry.success  = (bool)row.Cells[ m_iAlertsSuccessColumn ].Value; // update entry with current cell value
                    oEntry.failure  = (bool)row.Cells[ m_iAlertsFailureColumn ].Value;
                    listEntries.Add( oEntry );
                }
                oSchedule.notifications = listEntries;
                    
                // Passes the new schedule to the caller's setter before closing.
                m_fnSetCurrentSchedule( oSchedule );
                Close();
            }
            catch ( Exception oErr )
            {
                UserNotification.ShowMessage( oErr, null, false );
            }
        }

        /// <summary>
        /// Keeps only the calendar date, sets the time to 00:01:00 and labels it UTC without
        /// converting; any date at 17:45 becomes that date at 00:01:00.000Z.
        /// </summary>
        public static string FormatDateOnlyAsUTC( DateTime oDateTime )
        {
            DateTime dtTime = DateTime.SpecifyKind( oDateTime.Date + new TimeSpan( 0, 0, 1, 0 ), DateTimeKind.Utc ); // interpret the date as UTC
            return FormatDateTimeAsUTCString( dtTime );
        }

        /// <summary>
        /// Converts to UTC first, so a local value is shifted by the machine's offset; a value
        /// already marked Utc is left unchanged.
        /// </summary>
        public static string ConvertDateTimeToUTCString( DateTime oDateTime )
        {
            return FormatDateTimeAsUTCString( oDateTime.ToUniversalTime() ); // convert from local time to universal/UTC time
        }

        /// <summary>
        /// Every separator is quoted and the invariant culture is used, so the output is always
        /// like "…T10:05:00.000Z" regardless of the user's culture; fff gives milliseconds.
        /// </summary>
        public static string FormatDateTimeAsUTCString( DateTime oDateTime )
        {
            // Control Chars [ \ " ' % ]
            return oDateTime.ToString( @"yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fff'Z'", System.Globalization.CultureInfo.InvariantCulture );
        }

        /// <summary>
        /// Item stored in comboFrequency; ToString supplies the text the combo box displays.
        /// </summary>
        private class FrequencyOption
        {
            public enum ScheduleFrequency { Hourly, Daily, Weekly, Monthly, Yearly };

            public class FrequencyProperties
            {
                public ScheduleFrequency m_eFreq;
                public string m_sDisplayFreq;
                public string m_sServerFreq;
                /// <summary>
                /// Factory for the options panel; null for Hourly and Yearly, which are never added
                /// to the dropdown.
                /// </summary>
                public Func<FreqOptions> GetOptionsUI;

                public FrequencyProperties( ScheduleFrequency eFreq, string sDisplayFreq, string sServerFreq, Func<FreqOptions> GetOptionsUIEx )
                {
                    m_eFreq = eFreq;
                    m_sDisplayFreq = sDisplayFreq; // what the user sees
                    m_sServerFreq = sServerFreq; // what the server gets
                    GetOptionsUI = GetOptionsUIEx;
                }
            }

            /// <summary>
            /// Static lookup table with one entry for each enum value, holding the resource display
            /// text and the fixed server string.
            /// </summary>
            static List<FrequencyProperties> m_listProperties = new List<FrequencyProperties>()
            {
                new FrequencyProperties( ScheduleFrequency.Daily, Resources.Schedule_Frequency_Daily, "Daily", () => { return new SchedulerManagerDailyOptions(); } ),
                new FrequencyProperties( ScheduleFrequency.Weekly, Resources.Schedule_Frequency_Weekly, "Weekly", () => { return new SchedulerManagerWeeklyOptions(); } ),
                new FrequencyProperties( ScheduleFrequency.Monthly, Resources.Schedule_Frequency_Monthly, "Monthly", () => { return new SchedulerManagerMonthlyOptions(); } ),
                new FrequencyProperties( ScheduleFrequency.Hourly, Resources.Schedule_Frequency_Hourly, "Hourly", null ),
                new FrequencyProperties( ScheduleFrequency.Yearly, Resources.Schedule_Frequency_Yearly, "Yearly", null ),
            };

            ScheduleFrequency m_eFrequency;
            public ScheduleFrequency Frequency { get { return m_eFrequency; } }

            public FrequencyOption( ScheduleFrequency eFrequency )
            {
                m_eFrequency = eFrequency;
            }

            public FrequencyProperties GetProperties()
            {
                // First throws if an enum value has no entry in the table.
                return m_listProperties.First( oProps => oProps.m_eFreq == m_eFrequency );
            }

            public override string ToString()
            {
                return GetProperties().m_sDisplayFreq;
            }
        }

        private void comboFrequency_SelectedIndexChanged(object sender, EventArgs e)
        {
            OnFrequencyChange();
        }

        private void OnFrequencyChange()
        {
            ClearPrevFrequency();

            // Calls the factory of the selected item; only the three items with factories can be
            // selected.
            m_oActiveOptions = GetSelectedFrequency().GetProperties().GetOptionsUI();

            // The panel is parented before OnParentLoad and positioned after it, so its size after
            // loading decides where the alerts section goes.
            m_oActiveOptions.GetUserControl().Parent = this;
            m_oActiveOptions.OnParentLoad( m_oSchedule );
            PositionPanel( m_oActiveOptions.GetUserControl() );
        }

        private FrequencyOption GetSelectedFrequency()
        {
            return (FrequencyOption)comboFrequency.SelectedItem;
        }

        private void SchedulerManager_Resize(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Contract for the frequency panels: OnParentLoad fills the panel from the loaded
        /// schedule, OnParentSave writes its settings into the new schedule, and GetUserControl
        /// returns the control that the form hosts, positions and disposes.
        /// </summary>
        public interface FreqOptions
        {
            void OnParentLoad( CalculationSchedule oSchedule );
            void OnParentSave( CalculationSchedule oSchedule );
            UserControl GetUserControl();
        }
    }
}
