/*
 * Lets the user choose a repeat interval of 1 to 31 days and copies it between a drop-down list
 * and the schedule's every field; OnParentLoad must run first, since it fills the list and selects
 * the item that OnParentSave reads back.
 */
using System.Windows.Forms;
using static ZenroRa.UiApi.ModelCalculationDesigner;

namespace ZenroRa
{
    public partial class SchedulerManagerDailyOptions : UserControl, SchedulerManager.FreqOptions
    {
        public SchedulerManagerDailyOptions()
        {
            InitializeComponent();
        }

        void SchedulerManager.FreqOptions.OnParentLoad(CalculationSchedule oSchedule)
        {
            comboEvery.DropDownStyle = ComboBoxStyle.DropDownList;
            for (int iDay = 1; iDay <= 31; iDay++)
            {
                comboEvery.Items.Add(iDay);
            }
            // FindString matches by prefix and returns the first hit, so 1 finds index 0 ahead of
            // 10, while 0 or 32 match nothing and fall back to 1.
            int iIndex = comboEvery.FindString(oSchedule.every.ToString());
            if (iIndex >= 0)
            {
                comboEvery.SelectedIndex = iIndex;
            }
            else
            {
                comboEvery.SelectedIndex = 0;
            }
        }
        void SchedulerManager.FreqOptions.OnParentSave(CalculationSchedule oSchedule)
        {
            oSchedule.every = (int)(comboEvery.SelectedItem);
        }

        UserControl SchedulerManager.FreqOptions.GetUserControl()
        {
            return this;
        }
    }

}
