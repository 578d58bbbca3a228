/*
 * Wraps a string in double quotes so a path with spaces stays one command-line argument.
 */
using System.Windows;
using System.Windows.Forms;

namespace ClickonceUpgradeInfra
{
    public static class StringExtensions
    {
        public static string Quotify(this string s)
        {
            return string.Format("\"{0}\"", s);
        }
    }
}
