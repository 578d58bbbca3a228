/*
 * Shows a small topmost tool window directly under a grid cell, where the user edits a
 * substitution variable expression. DisplayDropdown closes any open instance and builds a new one.
 * It stores the model, dimension, display option, overrides and callbacks, shows the window and
 * evaluates the initial text at once. Enter re-evaluates the text through SubVarExpressionAPI.Eval
 * and writes the first result, or an invalid-text resource, into the label. OK passes the trimmed
 * text to the expression callback and closes. Closing clears the static reference and reports
 * whether OK was used.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using NorvoNor.UI.Substitution_Variables.Run;

namespace NorvoNor
{
    /// <summary>
    /// Dropdown under a member cell to edit a substitution variable expression. Enter shows the
    /// member the expression resolves to; OK hands the expression back.
    /// </summary>
    public class SubVarExpressionDropdown : Form
    {
        public enum SubVarType
        {
            NotSubVar,
            SubVar,
            SubVarExpression
        }

        private static SubVarExpressionDropdown m_oDropdown = null;

        private TextBox m_textExpression;
        private Label m_labelValue;
        private SubVarExpressionAPI.EvalExpression m_oExpression;
        private List<SubVarRun.SubVarRunInfo> m_listOverrides;
        private Action<string> m_fnOnExpression;
        private Action<bool> m_fnOnClosed;
        private bool m_bNewExpression = false;

        /// <summary>
        /// "&Name" is a substitution variable; "&Name" followed by anything else, e.g.
        /// "&CurMonth.prev(1)", is an expression.
        /// </summary>
        public static SubVarType IsSubVar(string sValue)
        {
            // Text shorter than two characters, or not starting with '&', is plain text; for
            // example "&" alone and "Jan" both return NotSubVar.
            if (string.IsNullOrEmpty(sValue) || sValue.Length < 2 || sValue[0] != '&')
            {
                return SubVarType.NotSubVar;
            }
            // "&CurMonth" has only letters after '&', so it is SubVar; "&CurMonth.prev(1)"
            // contains '.', '(' and ')', so it is SubVarExpression.
            return sValue.Skip(1).All(c => char.IsLetterOrDigit(c) || c == '_') ? SubVarType.SubVar : SubVarType.SubVarExpression;
        }

        public static void DisplayDropdown(string sModel, string sDimension, string sExpression, string sDisplayOption, List<SubVarRun.SubVarRunInfo> listOverrides, Rectangle rcCell, Action<string> fnOnExpression, Action<bool> fnOnClosed)
        {
            // Closing the previous dropdown runs its FormClosed handler, which calls that
            // dropdown's own closed callback.
            if (m_oDropdown != null)
            {
                m_oDropdown.Close();
            }
            m_oDropdown = new SubVarExpressionDropdown(rcCell);
            // expression is left unset here; Evaluate fills it from the text box each time it
            // runs.
            m_oDropdown.m_oExpression = new SubVarExpressionAPI.EvalExpression() { model = sModel, dimension = sDimension, display = sDisplayOption };
            m_oDropdown.m_listOverrides = listOverrides;
            m_oDropdown.m_fnOnExpression = fnOnExpression;
            m_oDropdown.m_fnOnClosed = fnOnClosed;
            m_oDropdown.m_textExpression.Text = sExpression;
            m_oDropdown.Show();
            // Evaluating right after Show fills the label for the expression passed in, so its
            // member is visible before any Enter.
            m_oDropdown.Evaluate();
        }

        /// <summary>
        /// A click outside the dropdown closes it.
        /// </summary>
        public static void OnClick(Point ptClickScreen)
        {
            // ptClickScreen must be in screen coordinates, because it is compared with Bounds,
            // which for a top-level form is in screen coordinates.
            if (m_oDropdown != null && m_oDropdown.Visible && !m_oDropdown.Bounds.Contains(ptClickScreen))
            {
                m_oDropdown.Close();
            }
        }

        private SubVarExpressionDropdown(Rectangle rcCell)
        {
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ControlBox = false;
            ShowInTaskbar = false;
            TopMost = true;
            StartPosition = FormStartPosition.Manual;
            // The window sits at the cell's bottom-left corner, 90 px high and at least 300 px
            // wide; for example, a 120 px wide cell still gets a 300 px wide dropdown.
            Bounds = new Rectangle(rcCell.Left, rcCell.Bottom, Math.Max(rcCell.Width, 300), 90);
            // KeyPreview lets the form handle Enter and Escape before the text box sees them.
            KeyPreview = true;

            m_textExpression = new TextBox() { Dock = DockStyle.Top };
            m_labelValue = new Label() { Dock = DockStyle.Top, Height = 24 };
            Button btnOK = new Button() { Text = "OK", Dock = DockStyle.Bottom };
            btnOK.Click += (s, e) => Apply();
            Controls.Add(m_labelValue);
            Controls.Add(m_textExpression);
            Controls.Add(btnOK);

            KeyDown += (s, e) =>
            {
                if (e.KeyCode == Keys.Enter)
                {
                    Evaluate();
                    // Suppressing the key press keeps Enter from reaching the text box.
                    e.SuppressKeyPress = true;
                }
                else if (e.KeyCode == Keys.Escape)
                {
                    Close();
                }
            };
            FormClosed += (s, e) =>
            {
                // A newer dropdown may already be stored in the static field, so the field is
                // cleared only while it still points to this one.
                if (m_oDropdown == this)
                {
                    m_oDropdown = null;
                }
                if (m_fnOnClosed != null)
                {
                    m_fnOnClosed(m_bNewExpression);
                }
            };
        }

        private void Evaluate()
        {
            try
            {
                m_oExpression.expression = m_textExpression.Text.Trim();
                // Text without the '&' prefix is never sent to the server and counts as invalid;
                // otherwise exactly one expression is evaluated with the stored overrides.
                List<string> listResults = IsSubVar(m_oExpression.expression) == SubVarType.NotSubVar ? null : SubVarExpressionAPI.Eval(new List<SubVarExpressionAPI.EvalExpression> { m_oExpression }, m_listOverrides);
                // Only the first result is shown; a missing, empty or whitespace result shows the
                // invalid-text resource.
                m_labelValue.Text = listResults != null && listResults.Count > 0 && !string.IsNullOrWhiteSpace(listResults[0]) ? listResults[0] : Properties.Resources.SubVarExpession_Invalid;
            }
            catch (Exception ex)
            {
                // Errors are logged and shown as invalid instead of escaping from the Enter key
                // handler.
                Logger.Log(ex, LogLevel.Error);
                m_labelValue.Text = Properties.Resources.SubVarExpession_Invalid;
            }
        }

        private void Apply()
        {
            // Set before the callback and Close, so that FormClosed reports true to the closed
            // callback.
            m_bNewExpression = true;
            if (m_fnOnExpression != null)
            {
                m_fnOnExpression(m_textExpression.Text.Trim());
            }
            Close();
        }
    }
}
