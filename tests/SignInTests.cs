/*
 * Exercises sign-in and sign-out through the automation object, the login dialog and the ribbon,
 * and tenant switching through the ribbon dropdown. Each test sets up its own starting state by
 * disconnecting or by calling AddinSession.SignedIn. Server-side session state is checked apart
 * from the add-in by calling the user-profile endpoint with the session token.
 */
using System.Linq;
using System.Net;
using System.Windows.Forms;
using NorvoNor;
using Xunit;
using static Tests.AddinSession;

namespace Tests
{
	public class SignInTests
	{
		[Fact]
		public void MacroSignsInAndOut()
		{
			AddinSession oSession = AddinSession.SignedIn();
			Assert.StartsWith("demo", ZenroRa.NeonGlobals.userName);
			Assert.False(string.IsNullOrEmpty(NorvoNor.NeonGlobals.authToken));

			oSession.Automation.Disconnect();
			Assert.False(ServerConnectivity.IsConnected(false));
		}

		[Fact]
		public void LoginDialogRefusesAWrongPasswordAndKeepsAGoodSession()
		{
			AddinSession oSession = AddinSession.Get();
			oSession.Automation.Disconnect();

			using (new ErrorSuppressor())
			{
				// A wrong password leaves the dialog without an OK result and reports at least one
				// error, which the suppressor captures.
				Assert.False(LogInThroughDialog("wrong"));
				Assert.NotEmpty(ErrorSuppressor.GetErrors());
			}
			Assert.False(ServerConnectivity.IsConnected(false));

			Assert.True(LogInThroughDialog("demo123"));
			// A successful login stores the server URL typed into the dialog as the login URL
			// option.
			Assert.Equal(AddinSession.ApiUrl, OptionsPersistence.ReadOption(OptionsPersistence.OptionKeys.LoginURL));
			Assert.True(ServerConnectivity.IsConnected(true));
		}

		[Fact]
		public void RibbonLogsInAndOff()
		{
			AddinSession oSession = AddinSession.Get();
			oSession.Automation.Disconnect();
			AddinSession.RibbonControl oLogin = new AddinSession.RibbonControl("Login");
			Assert.Equal("Login", oSession.Ribbon.GetCommonText(oLogin));

			// The ribbon's Login opens the login dialog modally: the user fills it in while it is shown.
			using (Timer oTimer = new Timer { Interval = 100 })
			{
				oTimer.Tick += (o, e) =>
				{
					SSOLoginDlg oDlg = Application.OpenForms.OfType<SSOLoginDlg>().FirstOrDefault(d => d.Visible);
					if (oDlg != null)
					{
						oTimer.Stop();
						FillAndLogIn(oDlg, "demo123");
					}
				};
				oTimer.Start();
				oSession.Click("Login");
			}
			Assert.True(ServerConnectivity.IsConnected(true));
			Assert.Equal("Log off", oSession.Ribbon.GetCommonText(oLogin));
			Assert.Equal("User: demo", oSession.Ribbon.GetText(new AddinSession.RibbonControl("InfoMsg1")));
			Assert.Equal("App: ACME", oSession.Ribbon.GetText(new AddinSession.RibbonControl("SelectedTenant")));

			string sToken = NorvoNor.NeonGlobals.authToken;
			using (new ErrorSuppressor())	// confirms the log off
			{
				// Clicking Login while signed in logs off.
				oSession.Click("Login");
			}
			Assert.False(ServerConnectivity.IsConnected(false));
			Assert.Equal("Login", oSession.Ribbon.GetCommonText(oLogin));
			// The server now refuses the old token: WebClient throws a WebException for the 401,
			// and the status code is read from its response.
			WebException oRefused = Assert.Throws<WebException>(() => UserProfile(sToken));
			Assert.Equal(HttpStatusCode.Unauthorized, ((HttpWebResponse)oRefused.Response).StatusCode);
			// Signs back in, since the test has left the session logged off.
			AddinSession.SignedIn();
		}

		[Fact]
		public void TenantDropdownSwitchesTheTenant()
		{
			AddinSession oSession = AddinSession.SignedIn();
			Assert.Equal("ACME", NorvoNor.NeonGlobals.selectedTenant);

			ChooseTenant(oSession, "GLOBEX");
			Assert.Equal("GLOBEX", NorvoNor.NeonGlobals.selectedTenant);
			Assert.Equal("App: GLOBEX", oSession.Ribbon.GetText(new AddinSession.RibbonControl("SelectedTenant")));
			// The profile must hold the tenant as compact JSON, with no space around the colon.
			Assert.Contains("\"tenant\":\"GLOBEX\"", UserProfile(NorvoNor.NeonGlobals.authToken));

			ChooseTenant(oSession, "ACME");
			Assert.Equal("ACME", NorvoNor.NeonGlobals.selectedTenant);
		}

		/// <summary>Chooses a tenant in the dropdown: Office passes the item's id from getItemID (else its index) and its index.</summary>
		private static void ChooseTenant(AddinSession oSession, string sTenant)
		{
			AddinSession.RibbonControl oDropdown = new AddinSession.RibbonControl("TenantDropdown");
			// The index is found by label, e.g. GLOBEX at index 1 when listed second; First throws
			// if no item has that label.
			int iIndex = Enumerable.Range(0, oSession.Ribbon.GetItemCount(oDropdown)).First(i => oSession.Ribbon.GetItemLabel(oDropdown, i) == sTenant);
			string sGetItemId = (string)oSession.RibbonXml.Descendants().First(x => (string)x.Attribute("id") == oDropdown.Id).Attribute("getItemID");
			// With a getItemID callback in the ribbon XML, the id comes from invoking that Ribbon
			// method by reflection; otherwise the index text, e.g. "1", is used.
			string sId = sGetItemId == null ? iIndex.ToString() : (string)typeof(ZenroRa.Ribbon).GetMethod(sGetItemId).Invoke(oSession.Ribbon, new object[] { oDropdown, iIndex });
			using (new ErrorSuppressor())
			{
				oSession.Click(oDropdown.Id, sId, iIndex);
				Assert.Empty(ErrorSuppressor.GetErrors());
			}
		}

		/// <summary>The user profile as the server gives it for a session token.</summary>
		private static string UserProfile(string sToken)
		{
			using (WebClient oClient = new WebClient())
			{
				oClient.Headers["X-AUTH-TOKEN"] = sToken;
				// A refused token throws a WebException instead of returning text.
				return oClient.DownloadString(AddinSession.ApiUrl + "/api/security/user");
			}
		}

		/// <summary>Types into the login dialog as a user would and presses Login.</summary>
		private static bool LogInThroughDialog(string sPassword)
		{
			using (SSOLoginDlg oDlg = new SSOLoginDlg())
			{
				// Shown modelessly, so the fields can be filled in from code before the dialog is
				// disposed.
				oDlg.Show();
				return FillAndLogIn(oDlg, sPassword);
			}
		}

		private static bool FillAndLogIn(SSOLoginDlg oDlg, string sPassword)
		{
			Control[] aoControls = All(oDlg).ToArray();
			// Relies on control order: the first combo takes the server URL, the first text box
			// the user name and the second the password.
			aoControls.OfType<ComboBox>().First().Text = AddinSession.ApiUrl;
			TextBox[] aoBoxes = aoControls.OfType<TextBox>().ToArray();
			aoBoxes[0].Text = "demo";
			aoBoxes[1].Text = sPassword;
			aoControls.OfType<Button>().First(b => b.Text == "Login").PerformClick();
			// DialogResult is read right after the click, so the login must finish within the
			// click handler.
			return oDlg.DialogResult == DialogResult.OK;
		}
	}
}
