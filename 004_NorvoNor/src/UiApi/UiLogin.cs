/*
 * Login credentials. The password is kept in a SecureString and turned back into a plain string
 * only when read. UiTenant carries a tenant name.
 */
using System.Security;

namespace NorvoNor.UiApi
{
    public class UiLogin
    {
        public string username { get; set; }
        /// <summary>
        /// The setter appends characters without clearing, so setting the password twice joins both
        /// values; a null value throws at ToCharArray.
        /// </summary>
        public string password 
        { 
            get 
            { 
                return securePassword.ConvertToUnsecureString(); 
            }
            set
            {
                var chars = value.ToCharArray();
                foreach (var c in chars)
                    securePassword.AppendChar(c);
            }
        }

        public string tenantCode { get; set; }

        private SecureString securePassword = new SecureString();
    }

    public class UiTenant
    {
        public string tenant { get; set; }
    }
}
