/*
 * Maps cookie identifiers to their wire names and pulls one cookie's value out of a JSON array of
 * cookie objects, each with Name and Value fields. ExtractCookie looks up the wanted name through
 * GetCookieName before it scans the array.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace NorvoNor
{
    public class CookieManager
    {
        public enum COOKIES
        {
            API_SESSION,
            API_URI,
            WEB_SESSION,
            ASP_NET_SESSION_ID
        }

        /// <summary>
        /// Any enum value without a case, such as an integer cast outside the four members, throws
        /// instead of returning a name.
        /// </summary>
        public static string GetCookieName(COOKIES eCookie)
        {
            switch (eCookie)
            {
                case COOKIES.API_SESSION:
                    return "X-AUTH-TOKEN";
                case COOKIES.API_URI:
                    return "X-API-URI";
                case COOKIES.WEB_SESSION:
                    return "SPOTLIGHT-SID";
                case COOKIES.ASP_NET_SESSION_ID:
                    return "ASP.NET_SessionId";
                default:
                    throw new Exception("Unknown Cookie " + eCookie.ToString());
            }
        }

        public static bool ExtractCookie(string sWholeCookie, COOKIES eCookie, out string sValue, bool bUnescapeURL)
        {
            dynamic cookies = JsonConvert.DeserializeObject(sWholeCookie);
            bool bFound = false;
            sValue = "";
            string sCookieName = GetCookieName(eCookie);
            foreach (JToken cookie in cookies)
            {
                string cookieName = cookie.SelectToken("Name").ToString();
                // The name comparison is exact and case-sensitive. Every entry is scanned, so a
                // later matching entry overwrites sValue.
                if (cookieName.Equals(sCookieName))
                {
                    sValue = cookie.SelectToken("Value").ToString();
                    sValue = sValue.Trim();
                    // A value that is blank after trimming does not count as found. Unescaping,
                    // for example %20 to a space, is applied only to a found value.
                    if (sValue.Length != 0)
                    {
                        bFound = true;
                        if (bUnescapeURL)
                            sValue = Uri.UnescapeDataString(sValue);
                    }
                }
            }           

            return bFound;
        }
    }
}
