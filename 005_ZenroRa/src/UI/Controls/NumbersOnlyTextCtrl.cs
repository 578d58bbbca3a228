using System;
using System.Drawing;
using System.Windows.Forms;
using NorvoNor.Hooks;
using ZenroRa.RangeProcessor;

namespace ZenroRa.UI.Controls
{
    /// <summary>
    /// NumericUpDown restyled as a plain numeric text box with thousands separators and an optional
    /// cue banner.
    /// </summary>
    class NumbersOnlyTextCtrl : NumericUpDown
    {
        bool m_bIgnoreTextChanged = false;          // Ignore the WM_SETTEXT and WM_TEXTCHANGED messages.

        string m_sCueBanner = "";

        public NumbersOnlyTextCtrl()
        {
            // The first child is the up-down button pair. Hiding it leaves only the edit box.
            Controls[0].Visible = false;
            // Do NOT use perthousandchar as it is not supported by excel.
            DecimalPlaces = 99;
            // The decimal range is opened in full so that entered values are never clamped.
            ThousandsSeparator = true;
            Maximum =  Decimal.MaxValue;
            Minimum = Decimal.MinValue;
        }

        protected override void CreateHandle()
        {
            base.CreateHandle();
            // The cue banner message needs a window handle. A banner set before the handle exists
            // is therefore sent again here.
            ShowCueBanner();
        }

        public string CueBanner
        {
            get { return m_sCueBanner; }
            set
            {
                m_sCueBanner = value;
                ShowCueBanner();
            }
        }

        void ShowCueBanner()
        {
            // A wParam of 1 keeps the banner visible while the box has focus. Empty or whitespace
            // banners are not sent.
            if (Created && !String.IsNullOrWhiteSpace(m_sCueBanner))
                NativeMethods.SendMessage(Handle, NativeMethods.WindowsMessagesEnum.EM_SETCUEBANNER, (IntPtr)1, m_sCueBanner);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Clears the window before the base paint, so the edit text is not drawn twice over
            // itself.
            e.Graphics.Clear(SystemColors.Window);  // Prevents the text from repeating itself, caused by SetWindowTheme.
            base.OnPaint(e);
        }


        protected override void UpdateEditText()
        {
            // Ignore the WM_SETTEXT and WM_TEXTCHANGED messages. 
            if (m_bIgnoreTextChanged)
                return;

            // A zero value leaves the text untouched, so an empty box keeps showing the cue banner
            // instead of "0"; only text left from an earlier non-zero value is cleared.
            if (Value == 0)
            {
                decimal dShown;
                if (decimal.TryParse(Text, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.CurrentCulture, out dShown) && dShown != 0)
                {
                    try
                    {
                        m_bIgnoreTextChanged = true;
                        Text = "";
                    }
                    finally
                    {
                        m_bIgnoreTextChanged = false;
                    }
                }
                return;
            }

            base.UpdateEditText();
            try
            {
                if (!String.IsNullOrWhiteSpace(Text))
                {
                    // Setting Text below calls back into this method. The flag stops that second
                    // pass, and finally clears it even if formatting throws.
                    m_bIgnoreTextChanged = true;
                    // "#," adds group separators, and the trailing '#' digits drop trailing zeros.
                    // For example, 1234567.50 shows as "1,234,567.5" under en-US.
                    Text = Value.ToString("#,#." + new string('#', DecimalPlaces), System.Globalization.CultureInfo.CurrentCulture);
                }
            }
            finally
            {
                m_bIgnoreTextChanged = false;
            }
        }


        public string GetValueAsStringEN_US()
        {
            return RangeProcessorExcel.Convert2EN_US(Value);
        }
    }
}
