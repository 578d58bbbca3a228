/*
 * Exercises three NorvoNor pieces without Excel: options written and read through the registry,
 * the nested DisableUIEvents scope, and the order-free comparison of selected member lists.
 */
using System.Collections.Generic;
using NorvoNor;
using Xunit;
using SelectedMember = NorvoNor.MemberSelectorTreeDlg.SelectedMember;

namespace Tests
{
	public class NorvoNorTests
	{
		[Fact]
		public void OptionsRoundTripThroughTheRegistry()
		{
			OptionsPersistence.WriteOption(OptionsPersistence.OptionKeys.LoginUserName, "demo");
			OptionsPersistence.WriteOption(OptionsPersistence.OptionKeys.LoginWebSession, "token-123");
			OptionsPersistence.WriteOption(OptionsPersistence.OptionKeys.LoginUserName, null);	// null keeps the value

			Assert.Equal("demo", OptionsPersistence.ReadOption(OptionsPersistence.OptionKeys.LoginUserName));
			Assert.Equal("token-123", OptionsPersistence.ReadOption(OptionsPersistence.OptionKeys.LoginWebSession));
			// The raw value under the registry key differs from the token that is read back, so
			// ReadOption returns something other than what the key holds.
			Assert.NotEqual("token-123", Microsoft.Win32.Registry.GetValue(@"HKEY_CURRENT_USER\Software\ObnoNia\Options", "LoginWebSession", ""));
		}

		[Fact]
		public void ScopeGuardStartsOnceAndEndsWithTheOutermost()
		{
			int iStarts = 0, iEnds = 0;
			// Both scopes share the counters. After the inner scope closes, no end has run; after
			// the outer one, there has been one start and one end in total.
			using (new DisableUIEvents(() => iStarts++, () => iEnds++))
			{
				using (new DisableUIEvents(() => iStarts++, () => iEnds++))
				{
					Assert.True(DisableUIEvents.IsDisableUIEvents());
				}
				Assert.True(DisableUIEvents.IsDisableUIEvents());
				Assert.Equal(0, iEnds);
			}
			Assert.False(DisableUIEvents.IsDisableUIEvents());
			Assert.Equal(1, iStarts);
			Assert.Equal(1, iEnds);
		}

		[Fact]
		public void SelectedMembersCompareIgnoringOrder()
		{
			List<SelectedMember> list1 = new List<SelectedMember> { new SelectedMember("East", "Region"), new SelectedMember("West", "Region") };
			List<SelectedMember> list2 = new List<SelectedMember> { new SelectedMember("West", "Region"), new SelectedMember("East", "Region") };
			List<SelectedMember> list3 = new List<SelectedMember> { new SelectedMember("West", "Region") };

			// Order does not matter; a shorter list, or a single null list, compares unequal,
			// while two nulls compare equal.
			Assert.True(SelectedMember.Compare(list1, list2));
			Assert.False(SelectedMember.Compare(list1, list3));
			Assert.False(SelectedMember.Compare(list1, null));
			Assert.True(SelectedMember.Compare(null, null));
		}
	}
}
