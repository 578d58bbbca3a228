/*
 * Shows a toggle button for each day of the month, 1 to 31, and maps the pressed ones to and from
 * the schedule's dates list. The Load handler builds the buttons, stores each day number in Tag
 * and gives them all one width. OnParentLoad and OnParentSave then walk the panel's controls and
 * match on that Tag, so the buttons must exist before either runs.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using static ZenroRa.UiApi.ModelCalculationDesigner;

namespace ZenroRa
{
    public partial class SchedulerManagerMonthlyOptions : UserControl, SchedulerManager.FreqOptions
    {
        public SchedulerManagerMonthlyOptions()
        {
            InitializeComponent();
        }

        private void SchedulerManagerMonthlyOptions_Load(object sender, EventArgs e)
        {
            m_arDaysOfMonthButtons = new CheckBox[31];
            int iLastWidth = 0;
            for (int iDay = 1; iDay <= 31; iDay++)
            {
                CheckBox oButton = m_arDaysOfMonthButtons[iDay - 1];
                oButton = new CheckBox();
                oButton.Appearance = Appearance.Button;
                oButton.UseVisualStyleBackColor = true;
                oButton.Margin = new Padding(0);
                oButton.TextAlign = ContentAlignment.MiddleCenter;
                oButton.Text = iDay.ToString();
                // Keeps the widest preferred width seen so far, which the two-digit labels such as
                // 31 set rather than 1.
                if (iLastWidth < oButton.PreferredSize.Width)
                {
                    iLastWidth = oButton.PreferredSize.Width;
                }
                oButton.Tag = iDay;
                flowLayoutWeekDays.Controls.Add(oButton);
            }
            // A second pass is needed because the widest width is known only after every button
            // exists; fixing it on each gives an even grid.
            foreach (Control oControl in flowLayoutWeekDays.Controls)
            {
                CheckBox oButton = oControl as CheckBox;
                if (!oButton.IsNull())
                {
                    oButton.AutoSize = false;
                    oButton.Width = iLastWidth;
                }
            }
        }

        void SchedulerManager.FreqOptions.OnParentLoad(CalculationSchedule oSchedule)
        {
            List<int> lstDays = oSchedule.dates;
            foreach (Control oControl in flowLayoutWeekDays.Controls)
            {
                CheckBox oButton = oControl as CheckBox;
                if (!oButton.IsNull())
                {
                    // Each button is cleared first so no choice from an earlier schedule survives,
                    // and a null list leaves all unchecked.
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
            // A fresh list replaces the old one, so no pressed day saves an empty list; days are
            // added in panel order, ascending from 1.
            oSchedule.dates = new List<int>();
            foreach (Control oControl in flowLayoutWeekDays.Controls)
            {
                CheckBox oButton = oControl as CheckBox;
                if ((!oButton.IsNull()) && oButton.Checked)
                {
                    oSchedule.dates.Add((int)(oButton.Tag));
                }
            }
        }

        UserControl SchedulerManager.FreqOptions.GetUserControl()
        {
            return this;
        }
    }
}
