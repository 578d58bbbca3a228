/*
 * Persists named string values inside an Excel workbook or worksheet, so they are saved with the
 * file. Worksheet values are stored directly as worksheet custom properties. Workbook values go
 * through two steps: the text is wrapped in a small XML document and stored as a custom XML part,
 * and a string custom document property with the same name holds that part's id. Reading a
 * workbook value follows the property to the part and unwraps the XML. Both overloads of each
 * operation find the property with a linear, case-sensitive name match.
 */
using System;
using System.Windows.Forms;
using Excel = Microsoft.Office.Interop.Excel;
using System.Xml;
using Microsoft.Office.Interop.Excel;
using Microsoft.Office.Core;
using ExcelShared;
using Newtonsoft.Json;
using RestSharp;
using System.IO.Compression;
using System.Security.Cryptography;
using NorvoNor;

namespace ZenroRa.RangeProcessor
{
    public class ExcelStorage
    {
        /// <summary>
        /// Returns true only when a property with this exact name existed and was removed; a
        /// missing name leaves the sheet unchanged and returns false.
        /// </summary>
        public static bool DeleteName(Excel.Worksheet oSheet, string sName)
        {

            var oProperty = GetPropertyByName(oSheet.CustomProperties, sName);

            if (!oProperty.IsNull())
            {
                oProperty.Delete();
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Returns the stored value, or null when the name is absent or any exception occurs; the
        /// exception is logged and not rethrown.
        /// </summary>
        public static string Read(Excel.Worksheet oSheet, string sName)
        {
            try
            {
                var oProperty = GetPropertyByName(oSheet.CustomProperties, sName);

                if (!oProperty.IsNull())
                    return oProperty.Value;
            }
            catch (Exception ex)
            {
                Logger.Log(ex, LogLevel.Error);
            }

            return null;
        }

        /// <summary>
        /// Updates the value in place when the name exists, otherwise adds a new property, so a
        /// name never appears twice through this method.
        /// </summary>
        public static void Write(Excel.Worksheet oSheet, string sName, string sValue)
        {

            var oProperty = GetPropertyByName(oSheet.CustomProperties, sName);

            if (oProperty.IsNull())
            {
                oSheet.CustomProperties.Add(sName, sValue);
            }
            else
            {
                oProperty.Value = sValue;
            }
        }

        /// <summary>
        /// Deletes the linked XML part before the property, because the property's value is the
        /// only record of the part's id.
        /// </summary>
        public static bool DeleteName(Excel.Workbook oBook, string sName)
        {

            Microsoft.Office.Core.DocumentProperty oProperty = GetPropertyByName(oBook.CustomDocumentProperties, sName);

            if (oProperty.NotNull())
            {
                Microsoft.Office.Core.CustomXMLPart customxmlpart = oBook.CustomXMLParts.SelectByID(oProperty.Value);
                if (customxmlpart.NotNull())
                    customxmlpart.Delete();

                oProperty.Delete();
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Returns null when the property or its XML part is missing or an exception is logged.
        /// Returns an empty string when the part's XML cannot be parsed.
        /// </summary>
        public static string Read(Excel.Workbook oBook, string sName)
        {
            try
            {
                Microsoft.Office.Core.DocumentProperty oProperty = GetPropertyByName(oBook.CustomDocumentProperties, sName);

                if (oProperty.NotNull())
                {
                    Microsoft.Office.Core.CustomXMLPart customxmlpart = oBook.CustomXMLParts.SelectByID(oProperty.Value);
                    if (customxmlpart.NotNull())
                        return FromXML(customxmlpart.XML);
                }
            }
            catch (Exception ex)
            {
                Logger.Log("Exception while trying to read " + sName + "\r\n" + ex.ToString(), LogLevel.Error);
            }

            return null;
        }

        /// <summary>
        /// Replaces any existing entry instead of editing it: the old part and property are
        /// removed, then a new part is added and the property stores the new part's id. For
        /// example, writing "a&lt;b" stores the part
        /// &lt;neon_storage&gt;&lt;![CDATA[a&lt;b]]&gt;&lt;/neon_storage&gt;, and Read returns
        /// "a&lt;b".
        /// </summary>
        public static void Write(Excel.Workbook oBook, string sName, string sValue)
        {

            Microsoft.Office.Core.DocumentProperty oProperty = GetPropertyByName(oBook.CustomDocumentProperties, sName);


            if (oProperty.NotNull())
            {
                Microsoft.Office.Core.CustomXMLPart customxmlpart = oBook.CustomXMLParts.SelectByID(oProperty.Value);
                if (customxmlpart.NotNull())
                    customxmlpart.Delete();

                oProperty.Delete();
            }

            Microsoft.Office.Core.CustomXMLPart oCustomXMLPart = oBook.CustomXMLParts.Add(ToXML(sValue));

            oBook.CustomDocumentProperties.Add(Name: sName, LinkToContent: false, Type: Microsoft.Office.Core.MsoDocProperties.msoPropertyTypeString, Value: oCustomXMLPart.Id, LinkSource: null);
        }

        /// <summary>
        /// The CDATA section keeps characters such as &lt; and &amp; as literal text, so FromXML
        /// gets the value back through InnerText.
        /// </summary>
        private static string ToXML(string sValue)
        {
            var doc = new XmlDocument();
            doc.AppendChild(doc.CreateElement("neon_storage"));
            var oCData = doc.CreateCDataSection(sValue);
            doc.DocumentElement.AppendChild(oCData);
            return doc.OuterXml;
        }

        /// <summary>
        /// Any parse failure is swallowed here, so callers see "" rather than an exception.
        /// </summary>
        private static string FromXML(string sXML)
        {
            try
            {
                var doc = new XmlDocument();
                doc.LoadXml(sXML);
                return doc.DocumentElement.InnerText;
            }
            catch
            {
            }

            return "";
        }

        /// <summary>
        /// Returns the first property whose name matches exactly, using ordinal string equality, or
        /// null if none does.
        /// </summary>
        private static Excel.CustomProperty GetPropertyByName(Excel.CustomProperties oProperties, string sName)
        {
            foreach (Excel.CustomProperty c in oProperties)
            {
                if (c.Name == sName)
                    return c;
            }

            return null;
        }

        private static Microsoft.Office.Core.DocumentProperty GetPropertyByName(Microsoft.Office.Core.DocumentProperties oProperties, string sName)
        {
            foreach (Microsoft.Office.Core.DocumentProperty c in oProperties)
            {
                if (c.Name == sName)
                    return c;
            }

            return null;
        }
    }
}
