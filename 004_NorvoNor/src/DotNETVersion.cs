/*
 * Reports which .NET Framework 4.x release is installed. It reads the Release value once from the
 * 32-bit registry view and matches it against a table ordered from newest to oldest. The same
 * table marks the one targeted release. A failed read or a failed match falls back to a
 * placeholder description rather than throwing.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using NorvoNor;

namespace NorvoNor
{
	public class DotNETVersion
	{
		public class Version
		{
			public List<int> m_listVersions;
			public string m_sVersion;
			public bool m_bTargeted;
			public Version(List<int> listVersions, string sDescription, bool bTargeted)
			{
				m_listVersions = listVersions;
				m_sVersion = sDescription;
				m_bTargeted = bTargeted;
			}
		}

		/// <summary>
		/// Order matters here: lookups take the first matching entry, so newer releases must stay
		/// above older ones.
		/// </summary>
		static List<Version> m_listVersions = new List<Version>()
		{
			new Version( new List<int>(){461808, 461814}	, "4.7.2" , true),
			new Version( new List<int>(){461308, 461310}	, "4.7.1" , false),
			new Version( new List<int>(){460798, 460805}	, "4.7" , false),
			new Version( new List<int>(){394802, 394806}	, "4.6.2" , false),
			new Version( new List<int>(){394254, 394271}	, "4.6.1" , false),
			new Version( new List<int>(){393295, 393297}	, "4.6" , false),
			new Version( new List<int>(){379893}			, "4.5.2" , false),
			new Version( new List<int>(){378675, 378758}	, "4.5.1" , false),
			new Version( new List<int>(){378389}			, "4.5" , false),
		};

		static int? m_iVersion = null;
		private static int GetInstalledVersion()
		{
			if (m_iVersion == null)
			{
				// Set to 0 before reading, so a missing key, a missing value or an exception
				// leaves 0 cached, and the registry is not read again.
				m_iVersion = 0;
				using (RegistryKey ndpKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\"))
				{
					if (ndpKey != null && ndpKey.GetValue("Release") != null)
					{
						m_iVersion = (int)ndpKey.GetValue("Release");
					}
				}
			}

			return m_iVersion.Value;
		}
		static BooleanRegistryOption m_oSuppressNetFrameworkWarning = new BooleanRegistryOption(OptionsPersistence.OptionKeys.SuppressNetFrameworkWarning);

		public static bool IsShowNetFrameworkWarning()
		{
			return false;
		}

		public static Version GetInstalledVersionInfo()
		{
			Version oResult = new Version( new List<int>(){-1},"Failed to read .NET version", false);
			try
			{
				int iInstalled = GetInstalledVersion();
				// Example: a Release of 461310 skips 4.7.2, whose values are both higher, and
				// matches 4.7.1 through 461308. A cached 0 matches nothing, First throws, and the
				// placeholder with -1 is returned.
				oResult = m_listVersions.First(oVersion => { foreach (int i in oVersion.m_listVersions) { if (i <= iInstalled) return true; } return false; });
			}
			catch { }
			return oResult;
		}

		
		public static Version GetTargetVersionInfo()
		{
			Version oResult = null;
			try
			{
				// Returns null if no entry is flagged as targeted.
				oResult = m_listVersions.First(oVersion => oVersion.m_bTargeted);
			}
			catch { }
			return oResult;
		}
	}
}
