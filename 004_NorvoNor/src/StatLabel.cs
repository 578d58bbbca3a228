/*
 * A label that sizes its width to its text and reports visibility and text changes through one
 * caller-supplied handler.
 */
using System;
using System.Windows.Forms;
using static ExcelShared.NeonExtensions;

namespace NorvoNor
{
    public class StatLabel : Label
    {
        //----------------------------------------------------------------------------------------
        //  PRIVATE
        //----------------------------------------------------------------------------------------
        private EventHandler m_eventOnVisibilityOrSizeChanged;

        //----------------------------------------------------------------------------------------
        //  PUBLIC
        //----------------------------------------------------------------------------------------
        public StatLabel(EventHandler OnVisibilityOrSizeChanged)
        {
            // attach events
            m_eventOnVisibilityOrSizeChanged = OnVisibilityOrSizeChanged;
            // The same handler is stored for text changes, where it is called directly, so it must
            // not be null once text is set.
            VisibleChanged += OnVisibilityOrSizeChanged;
            TextChanged += StatLabel_TextChanged;
        }

        private void StatLabel_TextChanged(object sender, EventArgs e)
        {
            // Width is updated before the handler runs, so the handler sees the new size.
            Width = PreferredWidth;
            m_eventOnVisibilityOrSizeChanged(sender, e);
        }
    }
}
