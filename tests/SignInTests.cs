using System.Linq;
using System.Windows.Forms;
using NorvoNor;
using Xunit;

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
				Assert.False(LogInThroughDialog("wrong"));
				Assert.NotEmpty(ErrorSuppressor.GetErrors());
			}
			Assert.False(ServerConnectivity.IsConnected(false));

			Assert.True(LogInThroughDialog("demo123"));
			Assert.Equal(AddinSession.ApiUrl, OptionsPersistence.ReadOption(OptionsPersistence.OptionKeys.LoginURL));
			Assert.True(ServerConnectivity.IsConnected(true));
		}

		/// <summary>Types into the login dialog as a user would and presses Login.</summary>
		private static bool LogInThroughDialog(string sPassword)
		{
			using (SSOLoginDlg oDlg = new SSOLoginDlg())
			{
				oDlg.Show();
				Control[] aoControls = All(oDlg).ToArray();
				aoControls.OfType<ComboBox>().First().Text = AddinSession.ApiUrl;
				TextBox[] aoBoxes = aoControls.OfType<TextBox>().ToArray();
				aoBoxes[0].Text = "demo";
				aoBoxes[1].Text = sPassword;
				aoControls.OfType<Button>().First(b => b.Text == "Login").PerformClick();
				return oDlg.DialogResult == DialogResult.OK;
			}
		}

		private static System.Collections.Generic.IEnumerable<Control> All(Control oParent)
		{
			foreach (Control oChild in oParent.Controls)
			{
				yield return oChild;
				foreach (Control oGrandChild in All(oChild))
				{
					yield return oGrandChild;
				}
			}
		}
	}
}
