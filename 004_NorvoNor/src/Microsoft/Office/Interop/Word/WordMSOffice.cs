/*
 * Declares the Word automation interfaces for the open-documents collection and the application
 * object, each tied to its COM type by GUID through ComImport and TypeIdentifier. Every member
 * carries a DispId, and calls go straight to the COM object through InternalCall, so the DispId
 * values must match Word's own. The application exposes its documents, the active document,
 * visibility and COM add-ins.
 */
namespace Microsoft.Office.Interop.Word
{
    using System;
    using System.Collections;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [DefaultMember("Item"), TypeIdentifier, ComImport, Guid("0002096C-0000-0000-C000-000000000046")]
    public interface Documents : IEnumerable
    {
        [DispId(2)]
        int Count { [DispId(2), MethodImpl(MethodImplOptions.InternalCall)] get; }
        /// <summary>
        /// All four arguments are optional object values passed by ref and marshaled as VARIANTs;
        /// callers can pass Type.Missing to leave one unset.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(14)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Document Add([In, Optional, MarshalAs(UnmanagedType.Struct)] ref object Template, [In, Optional, MarshalAs(UnmanagedType.Struct)] ref object NewTemplate, [In, Optional, MarshalAs(UnmanagedType.Struct)] ref object DocumentType, [In, Optional, MarshalAs(UnmanagedType.Struct)] ref object Visible);
    }

    [Guid("00020970-0000-0000-C000-000000000046"), TypeIdentifier, ComImport, DefaultMember("Name")]
    public interface _Application
    {
        [DispId(0)]
        string Name { [DispId(0), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; }
        
        //
        // Summary:
        //     Returns an object that represents all of the open Word documents.
        [DispId(6)]
        Documents Documents { [DispId(6), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        
        //
        // Summary:
        //     Returns an object representing the active document. Read-only.
        [DispId(3)]
        Document ActiveDocument { [DispId(3), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        [DispId(23)]
        bool Visible { [DispId(23), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(23), MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }

        [DispId(111)]
        Microsoft.Office.Core.COMAddIns COMAddIns { [DispId(111), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Interface)] get; }
    }

    /// <summary>
    /// Shares its GUID with _Application and adds no members, so code can name the application type
    /// directly while using the inherited members.
    /// </summary>
    [ComImport, TypeIdentifier, Guid("00020970-0000-0000-C000-000000000046")]
    public interface Application : _Application
    {
    }

}
