/*
 * Shows a toggle button for each weekday and maps the pressed ones to and from the schedule's
 * daysOfWeek list as numbers 1 to 7. The Load handler creates the buttons and stores each number
 * in Tag. OnParentLoad and OnParentSave walk the panel's controls and match on that Tag, so Load
 * must have run before either.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using static ZenroRa.UiApi.ModelCalculationDesigner;

namespace ZenroRa
{
    public partial class SchedulerManagerWeeklyOptions : UserControl, SchedulerManager.FreqOptions
    {
        public SchedulerManagerWeeklyOptions()
        {
            InitializeComponent();
        }

        private void SchedulerManagerWeeklyInterval_Load(object sender, EventArgs e)
        {

            m_arDaysOfWeekButtons = new CheckBox[7];
            // The invariant culture gives the same English day names on every machine, and its
            // DayNames array starts with Sunday.
            CultureInfo oCulture = new CultureInfo("", false);
            string[] sDayNames = oCulture.DateTimeFormat.DayNames;
            for (int iDay = 0; iDay <= 6; iDay++)
            {
                CheckBox oButton = m_arDaysOfWeekButtons[iDay];
                oButton = new CheckBox();
                oButton.Appearance = Appearance.Button;
                oButton.UseVisualStyleBackColor = true;
                oButton.Margin = new Padding(0);
                oButton.TextAlign = ContentAlignment.MiddleCenter;
                oButton.AutoSize = true;
                // Pins the minimum height to the default height read before the text is set, so
                // auto sizing fits the width to each name without shrinking the height.
                oButton.MinimumSize = new Size(0, oButton.Height);
                oButton.Text = sDayNames[iDay];
                // Tag is one-based: Sunday at index 0 maps to 1 and Saturday to 7.
                oButton.Tag = iDay + 1;
                flowLayoutWeekDays.Controls.Add(oButton);
            }
        }

        void SchedulerManager.FreqOptions.OnParentLoad(CalculationSchedule oSchedule)
        {
            List<int> lstDays = oSchedule.daysOfWeek;
            foreach (Control oControl in flowLayoutWeekDays.Controls)
            {
                CheckBox oButton = oControl as CheckBox;
                if (!oButton.IsNull())
                {
                    oButton.Checked = false;
                    if ((lstDays != null) && lstDays.Any(iDay => iDay == (int)(oButton.Tag)))
                    {
                        oButton.Checked = true;
                    }
                }
            }
        }
        void SchedulerManager.FreqOptions.OnParentSave(CalculationSchedule oSchedule)
        {
            // Replaced by a new list, so saving with no pressed day stores an empty list.
            oSchedule.daysOfWeek = new List<int>();
            foreach (Control oControl in flowLayoutWeekDays.Controls)
            {
                CheckBox oButton = oControl as CheckBox;
                if ((!oButton.IsNull()) && oButton.Checked)
                {
                    oSchedule.daysOfWeek.Add((int)(oButton.Tag));
                }
            }
        }

        UserControl SchedulerManager.FreqOptions.GetUserControl()
        {
            return this;
        }

    }
}
