/*
 * Declares task pane interfaces as ComImport types with fixed GUIDs.
 */
namespace Microsoft.Office.Tools
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    [ComImport, Guid("881b42fd-484d-4494-8500-779de4e4aac1")]
    public interface CustomTaskPane : IDisposable
    {
        UserControl Control { get; }
        int Width { get; set; }
        bool Visible { get; set; }
    }

    [ComImport, Guid("c3a84bf1-e95b-4d23-952d-59e35673958e"), DefaultMember("Item")]
    public interface CustomTaskPaneCollection : IEnumerable<CustomTaskPane>, IEnumerable, IDisposable
    {
        /// <summary>
        /// Wraps a WinForms UserControl under a title and returns the pane, whose Width and Visible
        /// can then be set.
        /// </summary>
        CustomTaskPane Add(UserControl control, string title);
    }
}
