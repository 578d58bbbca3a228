/*
 * Checks that every on or get callback named in the ribbon XML is a public instance method of
 * Ribbon. It also checks that the SpotlightXL COM add-in exposes the session's automation object,
 * of type Common.
 */
using System.Linq;
using System.Reflection;
using Xunit;
using Ribbon = ZenroRa.Ribbon;

namespace Tests
{
	public class StartTests
	{
		[Fact]
		public void AddinLoadsWithItsRibbonAndAutomationObject()
		{
			AddinSession oSession = AddinSession.Get();

			string[] asMethods = typeof(Ribbon).GetMethods(BindingFlags.Public | BindingFlags.Instance).Select(m => m.Name).ToArray();
			string[] asCallbacks = oSession.RibbonXml.Descendants().SelectMany(e => e.Attributes())
				.Where(a => a.Name.LocalName.StartsWith("on") || a.Name.LocalName.StartsWith("get"))
				.Select(a => a.Value).Distinct().ToArray();
			Assert.NotEmpty(asCallbacks);
			Assert.Empty(asCallbacks.Except(asMethods));

			Assert.Same(oSession.Automation, oSession.Excel.COMAddIns.Item("SpotlightXL").Object);
			Assert.IsType<ZenroRa.Common>(oSession.Automation);
		}
	}
}
