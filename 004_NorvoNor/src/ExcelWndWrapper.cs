using System.Windows.Forms;

namespace NorvoNor
{
    public class ExcelWndWrapper : IWin32Window
    {
        System.IntPtr m_Handle;
        //constructor. sets the handle
        public ExcelWndWrapper(long pParent = 0)
        {
            // Zero means no handle was passed, so the handle is taken from
            // NorvoNorCF.Get.Hwnd instead.
            if (pParent == 0)
            {
                pParent = NorvoNorCF.Get.Hwnd;
            }
            // The explicit IntPtr conversion throws OverflowException in a 32-bit process when the
            // value exceeds 32 bits.
            m_Handle = (System.IntPtr)pParent;
        }
        public System.IntPtr Handle
        {
            get { return m_Handle; }
        }
    }
}
