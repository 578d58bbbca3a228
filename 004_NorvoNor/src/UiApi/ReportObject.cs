/*
 * Describes a report with its name, type, creator and free-form params. The helpers read flags
 * from params and test the type name, ignoring letter case.
 */
using System;
using System.Collections.Generic;

namespace NorvoNor.UiApi
{
    public class ReportObject
    {
        public string id;

        public string name {get; set;}
        public string type { get; set; }
        public Dictionary<string, Object> @params { get; set; }
        public Object createdOn { get; set; }
        public string createdBy { get; set; }

        public bool IsNew()
        {
            return IsTrue("isNew");
        }

        public bool IsDefault()
        {
            return IsTrue("isDefault");
        }

        public bool IsSelect()
        {
            return IsTrue("isSelect");
        }

        public bool IsEsmView()
        {
            return string.Compare(type, "EsmView", true) == 0;
        }

        public bool IsNewDefaultOrSelect()
        {
            return IsNew() || IsDefault() || IsSelect();
        }

        /// <summary>
        /// Compares ToString against true.ToString(), which is "True". A boolean true matches, but
        /// the string "true" does not. A missing key or null params gives false.
        /// </summary>
        private bool IsTrue(string sParamName)
        {
            if (!@params.IsNull() && @params.ContainsKey(sParamName))
            {
                return (@params[sParamName].ToString() == true.ToString());
            }
            return false;
        }

        public bool IsSnapshot()
        {
            return string.Compare(type, "Snapshot", true) == 0;
        }

    }
}
