/*
 * Wraps a username, password and client value into a request object and posts it to the server's
 * UI authentication endpoint, returning the string result.
 */
using NorvoNor.UiApi;

namespace NorvoNor
{
    public class LoginHelper
    {
        public class LoginRequest
        {
            public string Username { get; set; }
            public string Password { get; set; }
            public string Client { get; set; }

        }

        public static string Login(string sUserName, string sPassword, string client)
        {
            LoginRequest loginReq = new LoginRequest()
            {
                Username = sUserName,
                Password = sPassword,
                Client = client
            };
            // The URL is the global server base plus a fixed path, and whatever ApiHelper.Execute
            // yields is returned unchanged.
            var response = ApiHelper.Execute<string>($"{NeonGlobals.serverUrl}" + "/api/login/ui/authenticate", "POST", string.Empty, string.Empty, loginReq);
            return response;
        }
    }
}
