/*
 * Declares the web browser COM chain IWebBrowser2, IWebBrowserApp, IWebBrowser, each tied by GUID.
 * Name is redeclared with new at DispId 0 on each level, matching the DefaultMember attribute, so
 * the same dispatch slot serves every level.
 */
namespace SHDocVw
{
    using System;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComImport, TypeIdentifier, Guid("D30C1661-CDAF-11D0-8A3E-00C04FC9E26E"), DefaultMember("Name")]
    public interface IWebBrowser2 : IWebBrowserApp
    {
        [DispId(0)]
        new string Name { [DispId(0), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; }

        /// <summary>
        /// Runs an OLE command on the browser; pvaIn and pvaOut are optional VARIANTs passed by
        /// ref, and pvaOut can carry a result back.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(502)]
        void ExecWB([In] OLECMDID cmdID, [In] OLECMDEXECOPT cmdexecopt, [In, Optional, MarshalAs(UnmanagedType.Struct)] ref object pvaIn, [In, Out, Optional, MarshalAs(UnmanagedType.Struct)] ref object pvaOut);
    }

    [ComImport, TypeIdentifier, Guid("0002DF05-0000-0000-C000-000000000046"), DefaultMember("Name")]
    public interface IWebBrowserApp : IWebBrowser
    {
        [DispId(0)]
        new string Name { [DispId(0), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; }
    }

    /// <summary>
    /// Values are explicit 0 to 3, so they pass to ExecWB unchanged as the option numbers.
    /// </summary>
    [TypeIdentifier("eab22ac0-30c1-11cf-a7eb-0000c05bae0b", "SHDocVw.OLECMDEXECOPT")]
    public enum OLECMDEXECOPT
    {
        OLECMDEXECOPT_DODEFAULT = 0,
        OLECMDEXECOPT_PROMPTUSER = 1,
        OLECMDEXECOPT_DONTPROMPTUSER = 2,
        OLECMDEXECOPT_SHOWHELP = 3
    }
}
