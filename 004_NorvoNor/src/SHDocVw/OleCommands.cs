namespace SHDocVw
{
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComImport, TypeIdentifier, Guid("EAB22AC1-30C1-11CF-A7EB-0000C05BAE0B")]
    public interface IWebBrowser
    {
    }

    /// <summary>
    /// The coclass interface of the browser control; ActiveXInstance is cast to it.
    /// </summary>
    [ComImport, TypeIdentifier, Guid("D30C1661-CDAF-11D0-8A3E-00C04FC9E26E")]
    public interface WebBrowser : IWebBrowser2
    {
    }

    [TypeIdentifier("eab22ac0-30c1-11cf-a7eb-0000c05bae0b", "SHDocVw.OLECMDID")]
    public enum OLECMDID
    {
        OLECMDID_OPTICAL_ZOOM = 63
    }
}
