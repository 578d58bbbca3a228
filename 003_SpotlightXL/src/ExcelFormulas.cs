/*
 * Registers this class as an Excel automation add-in for the current user and forwards its
 * worksheet functions to another COM add-in named "SpotlightXL". Registration writes the ProgId,
 * the CLSID and the InprocServer32 keys under HKCU\Software\Classes, then adds the ProgId to the
 * Add-in Manager of each Office version key found; unregistration removes the same keys and
 * values. Excel's OnConnection call stores the application in static fields, and every formula
 * call later reads them to find the SpotlightXL add-in. Each formula resolves that add-in's Object
 * late-bound, caches it in a static field and calls the matching method on it. Failures come back
 * to the cell as text starting with "#ERROR".
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.IO;
using System.Diagnostics;

using Microsoft.Win32;

using Excel = Microsoft.Office.Interop.Excel;

using NorvoNor;

namespace SpotlightXL
{
	/// <summary>
	/// The Guid becomes the CLSID through oClassType.GUID during registration, and the ProgId
	/// equals the namespace-qualified name that GetAddinName builds, "SpotlightXL.ExcelFormulas".
	/// </summary>
	[Guid("4F3DE79F-4D8F-4E72-906B-B86C9073558D")]
	[ProgId("SpotlightXL.ExcelFormulas")]
	[ClassInterface(ClassInterfaceType.AutoDual)]
	[ComVisible(true), ComDefaultInterface(typeof(ISpotlightXLFormulas))]
	public class ExcelFormulas : Extensibility.IDTExtensibility2, ISpotlightXLFormulas
	{
		/// <summary>
		/// Static, so every instance Excel creates shares the application stored by OnConnection;
		/// the formula methods need OnConnection to have run first.
		/// </summary>
		private static Excel.Application m_oExcelApplication;
		/// <summary>
		/// Read again on each call to UseMSCoreeLoader, so changing the option changes the loader
		/// path that later registrations and IsRegistered checks compare against.
		/// </summary>
		private static BooleanRegistryOption m_bUseMSCoreeLoader = new BooleanRegistryOption(OptionsPersistence.OptionKeys.EBRUseMSCoreeLoader);
		/// <summary>
		/// Late-bound cache of the SpotlightXL add-in's Object; null means it must be resolved
		/// again on the next formula call.
		/// </summary>
		private static dynamic m_oNeonFormulaImpl = null;

		private static object m_oThisAddIn;

		public ExcelFormulas()
		{
			NorvoNor.Logger.Log("In IDTExtensibility2, ExcelFormula initiated", LogLevel.Trace);
		}

		private static Type GetAutomationAddinType()
		{
			NorvoNor.Logger.Log("In GetAutomationAddinType()", LogLevel.Trace);

			return typeof(ExcelFormulas);
		}

		public string RegisterAutomationAddin()
		{
			NorvoNor.Logger.Log("Entered RegisterAutomationAddin", LogLevel.Trace);

			// Registers through the same static routine that COM registration calls, then returns
			// the ProgId so the caller can refer to the add-in.
			RegisterClassAsExcelAutomationAddin(GetAutomationAddinType());

			return GetProgId();
		}

		public void UnregisterAutomationAddin()
		{
			NorvoNor.Logger.Log("Entered UnregisterAutomationAddin", LogLevel.Trace);

			UnregisterClassAsExcelAutomationAddin(GetAutomationAddinType());
		}

		[ComRegisterFunction]
		public static void RegisterClassAsExcelAutomationAddin(Type oClassType)
		{
			NorvoNor.Logger.Log("Entered RegisterClassAsExcelAutomationAddin", LogLevel.Trace);

			RegistryKey oXLAddinRegistryKey;
			string sAddinName, sCLSID, sAddinClassesSubkey, sAddinClassesCLSIDSubkey, sAssemblyFullName, sAssemblyPath, sAssemblyVersion;
			// Derives every name and path from the class type and the executing assembly, so
			// registration and IsRegistered compare the same strings.
			GetAddinInfo(oClassType, out sAddinName, out sCLSID, out sAddinClassesSubkey, out sAddinClassesCLSIDSubkey, out sAssemblyFullName, out sAssemblyPath, out sAssemblyVersion);

			//add the Xll path to the Excel add-in registration registry
			RegistryKey oUserRegistry = Registry.CurrentUser.OpenSubKey("Software", true);

			// 1) Check if already registered - if so - exit
			if (oUserRegistry.OpenSubKey(sAddinClassesCLSIDSubkey+ "\\InprocServer32\\"+ sAssemblyVersion) != null
				&& string.Compare(oUserRegistry.OpenSubKey(sAddinClassesCLSIDSubkey + "\\InprocServer32").GetValue("") as string, GetCOMLoaderPath(), true) == 0)
			{
				// The version subkey is written last, so its presence, with the current loader
				// path, means a full registration for this assembly version already exists; a new
				// assembly version or loader re-registers over the older keys.
				NorvoNor.Logger.Log("In - Automation Addin is already registered", LogLevel.Trace);
				return;
			}

			//Registering for the Addin class machine name
			oXLAddinRegistryKey = oUserRegistry.CreateSubKey(sAddinClassesSubkey);
			// Subkey paths are relative to HKCU\Software, so "Classes\SpotlightXL.ExcelFormulas"
			// ends up at HKCU\Software\Classes\SpotlightXL.ExcelFormulas.
			oXLAddinRegistryKey.SetValue("", sAddinName);

			//Registering for the Addin class GUID
			oXLAddinRegistryKey = oUserRegistry.CreateSubKey(sAddinClassesSubkey + "\\CLSID");
			oXLAddinRegistryKey.SetValue("", sCLSID);

			//3.	Registering for the CLSID
			oXLAddinRegistryKey = oUserRegistry.CreateSubKey(sAddinClassesCLSIDSubkey);
			oXLAddinRegistryKey.SetValue("", sAddinName);

			oXLAddinRegistryKey = oUserRegistry.CreateSubKey(sAddinClassesCLSIDSubkey + "\\Implemented Categories")
				.CreateSubKey("{62C8FE65-4EBB-45e7-B440-6E39B2CDBF29}");

			oXLAddinRegistryKey = oUserRegistry.CreateSubKey(sAddinClassesCLSIDSubkey + "\\ProgId");
			oXLAddinRegistryKey.SetValue("", sAddinName);

			oXLAddinRegistryKey = oUserRegistry.CreateSubKey(sAddinClassesCLSIDSubkey + "\\Programmable");

			// The default value names the native loader DLL that COM loads, and the Class,
			// Assembly and CodeBase values tell it which managed type to create.
			oXLAddinRegistryKey = oUserRegistry.CreateSubKey(sAddinClassesCLSIDSubkey + "\\InprocServer32");
			oXLAddinRegistryKey.SetValue("", GetCOMLoaderPath());
			oXLAddinRegistryKey.SetValue("Class", sAddinName);
			oXLAddinRegistryKey.SetValue("Assembly", sAssemblyFullName);
			oXLAddinRegistryKey.SetValue("CodeBase", sAssemblyPath);
			oXLAddinRegistryKey.SetValue("RuntimeVersion", "v4.0.30319");
			oXLAddinRegistryKey.SetValue("ThreadingModel", "Both");

			// Written last because the early-exit check above looks for this version subkey to
			// decide that registration already finished.
			oXLAddinRegistryKey = oUserRegistry.CreateSubKey(sAddinClassesCLSIDSubkey + "\\InprocServer32\\" + sAssemblyVersion);
			oXLAddinRegistryKey.SetValue("Class", sAddinName);
			oXLAddinRegistryKey.SetValue("Assembly", sAssemblyFullName);
			oXLAddinRegistryKey.SetValue("CodeBase", sAssemblyPath);
			oXLAddinRegistryKey.SetValue("RuntimeVersion", "v4.0.30319");

			//5.	Register the add-in in COM registry; make sure we register with Excel 9,10,...
			RegistryKey oXLRegistry = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Office\\");
			// Each version-named subkey, such as "16.0", gets an empty value named after the
			// add-in in its Add-in Manager key; versions without that key are skipped.
			foreach (string sKeyName in oXLRegistry.GetSubKeyNames())
			{
				if (VerifyExcelVersionFormat(sKeyName))
				{
					oXLAddinRegistryKey = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Office\\" + sKeyName + "\\Excel\\Add-in Manager", true);
					if (oXLAddinRegistryKey != null)
					{
						oXLAddinRegistryKey.SetValue(sAddinName, "");
					}
				}
			}
		}

		private static bool UseMSCoreeLoader()
		{
			// Reads the current registry option on every call rather than caching it.
			bool bUseMsCoree = m_bUseMSCoreeLoader.IsTrue;
			NorvoNor.Logger.Log(string.Format("In - UseMSCoreeLoader: {0}", bUseMsCoree), LogLevel.Trace);
			return bUseMsCoree;
		}

		private static string GetCOMLoaderPath()
		{
			string sCOMLoaderPath = "";
			if (UseMSCoreeLoader())
			{
				// GetFolderPath(Environment.SpecialFolder.Windows) does not work under a UWP AppContainer
				string sWinRoot = Environment.GetEnvironmentVariable("windir");

				// If that failed - fall back to most likely location
				if (string.IsNullOrEmpty(sWinRoot))
					sWinRoot = @"C:\Windows";

				// True only for a 32-bit process on 64-bit Windows; for example a 32-bit Excel on
				// 64-bit Windows gets "C:\Windows\SysWow64\mscoree.dll", while a 64-bit Excel gets
				// System32.
				bool bIs64Bit = Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess;
				sCOMLoaderPath = sWinRoot + (bIs64Bit ? "\\SysWow64\\mscoree.dll" : "\\System32\\mscoree.dll");
			}
			else
			{
				// use our own loader - cannot refer to it directly since the shipping install path isn't known at build time.
				// Instead - use the path of the current DLL, and expect COMLoader32.dll or COMLoader64.dll in the same directory
				string directory = Path.GetDirectoryName(Uri.UnescapeDataString(new UriBuilder(Assembly.GetExecutingAssembly().CodeBase).Path));
				// Chosen by the bitness of the running process, not of the OS, so it matches the
				// Excel process that loads the add-in.
				string loaderName = Environment.Is64BitProcess ? @"COMLoader64.dll" : @"COMLoader32.dll";
				sCOMLoaderPath = String.Format(@"{0}\{1}", directory, loaderName);
			}

			NorvoNor.Logger.Log("ComLoaderPath: " + sCOMLoaderPath, LogLevel.Trace);

			return sCOMLoaderPath;
		}

		private static void GetAddinInfo(Type oClassType, out string sAddinName, out string sCLSID, out string sAddinClassesSubkey, out string sAddinClassesCLSIDSubkey, out string sAssemblyFullName, out string sAssemblyPath, out string sAssemblyVersion)
		{
			sAddinName = GetAddinName(oClassType);
			// For example the class GUID becomes "{4F3DE79F-4D8F-4E72-906B-B86C9073558D}" in upper
			// case with braces, the form used under Classes\CLSID.
			sCLSID = String.Format(@"{{{0}}}", oClassType.GUID.ToString().ToUpper());
			sAddinClassesSubkey = String.Format(@"Classes\{0}", sAddinName);
			sAddinClassesCLSIDSubkey = String.Format(@"Classes\CLSID\{0}", sCLSID);
			AssemblyName oAssemblyName = Assembly.GetExecutingAssembly().GetName();
			sAssemblyFullName = Assembly.GetExecutingAssembly().FullName;
			// Stored with forward slashes in CodeBase, and IsRegistered compares the registry
			// value against this same converted string.
			sAssemblyPath = oAssemblyName.CodeBase.Replace("\\", "/");
			sAssemblyVersion = oAssemblyName.Version.ToString();
		}

		private static string GetAddinName(Type oClassType)
		{
			// For this class it gives "SpotlightXL.ExcelFormulas"; the same string serves as
			// ProgId, as the Add-in Manager value name and as the text searched for in OPEN
			// values.
			string sAddinName = String.Format("{0}.{1}", oClassType.Namespace, oClassType.Name);
			
			NorvoNor.Logger.Log(string.Format("In - GetAddinName: {0}", sAddinName), LogLevel.Trace);

			return sAddinName;
		}

		public static string GetProgId()
		{
			return GetAddinName(GetAutomationAddinType());
		}

		/// <summary>
		/// Verify format is in this format 12.0 or 15.0
		/// </summary>
		/// <param name="sKeyName"></param>
		/// <returns></returns>
		public static bool VerifyExcelVersionFormat(string sKeyName)
		{
			// Both digit runs may be empty, so "16.0" and "12.0" pass, and so does a bare ".",
			// while names such as "Common" fail.
			bool bIsValid = System.Text.RegularExpressions.Regex.Match(sKeyName, @"^\d*\.\d*$").Success;
			
			NorvoNor.Logger.Log(string.Format("In - VerifyExcelVersionFormat 12.0 or 15.0: {0}", bIsValid), LogLevel.Trace);

			return bIsValid;
		}

		[ComUnregisterFunction]
		public static void UnregisterClassAsExcelAutomationAddin(Type oClassType)
		{
			NorvoNor.Logger.Log("Entered UnregisterClassAsExcelAutomationAddin", LogLevel.Trace);

			string sAddinName = GetAddinName(oClassType);
			// Rebuilt here with the same formats as GetAddinInfo, so the deleted keys are the ones
			// registration created.
			string sCLSID = String.Format(@"{{{0}}}", oClassType.GUID.ToString().ToUpper());
			string sAddinClassesSubkey = String.Format(@"Classes\{0}", sAddinName);
			string sAddinClassesCLSIDSubkey = String.Format(@"Classes\CLSID\{0}", sCLSID);

			//remove registry entries
			RegistryKey oUserRegistry = Registry.CurrentUser.OpenSubKey("Software", true);
			// Each tree is deleted in its own try block, so a failure on the ProgId tree still
			// lets the CLSID tree be removed.
			try
			{
				oUserRegistry.DeleteSubKeyTree(sAddinClassesSubkey);
			}
			catch (Exception oException)
			{
				NorvoNor.Logger.Log(oException.ToString(), LogLevel.Error);
			}
			try
			{
				oUserRegistry.DeleteSubKeyTree(sAddinClassesCLSIDSubkey);
			}
			catch (Exception oException)
			{
				NorvoNor.Logger.Log(oException.ToString(), LogLevel.Error);
			}

			RegistryKey oXLRegistry = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Office\\");
			foreach (string sKeyName in oXLRegistry.GetSubKeyNames())
			{
				if (VerifyExcelVersionFormat(sKeyName))
				{
					// The Add-in Manager value is removed per version key; a missing value only
					// logs an error and the loop goes on.
					RegistryKey oXLAddinRegistryKey = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Office\\" + sKeyName + "\\Excel\\Add-in Manager", true);
					if (oXLAddinRegistryKey != null)
					{
						try
						{
							oXLAddinRegistryKey.DeleteValue(sAddinName);
						}
						catch (Exception oException)
						{
							NorvoNor.Logger.Log(oException.ToString(), LogLevel.Error);
						}
					}	
					
					oXLAddinRegistryKey = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Office\\" + sKeyName + "\\Excel\\Options", true);
					if (oXLAddinRegistryKey != null)
					{
						// GetValueNames returns an array snapshot, so deleting values inside the
						// loop does not disturb the iteration; any value whose name starts with
						// OPEN and whose data holds the add-in name is removed.
						foreach (string sValueName in oXLAddinRegistryKey.GetValueNames())
						{
							if (sValueName.StartsWith("OPEN") && oXLAddinRegistryKey.GetValue(sValueName).ToString().Contains(sAddinName))
							{
								try
								{
									oXLAddinRegistryKey.DeleteValue(sValueName);
								}
								catch (Exception oException)
								{
									NorvoNor.Logger.Log(oException, LogLevel.Error);
								}
							}
						}
					}
				}
			}
		}

		public bool IsRegistered(Excel.Application oExcelApp)
		{
			NorvoNor.Logger.Log("In IsRegistered()   ", LogLevel.Trace);

			// The GUID without braces; matching with Contains on the upper-cased AddIn.CLSID works
			// whether or not Excel adds braces.
			string sObjectClass = GetAutomationAddinType().GUID.ToString().ToUpper();

			NorvoNor.Logger.Log("In IsRegistered - Guid: " + sObjectClass, LogLevel.Trace);


			foreach (Excel.AddIn oAddin in oExcelApp.AddIns)
			{
				try
				{
					NorvoNor.Logger.Log("In IsRegistered - AddinNames: " + oAddin.Name, LogLevel.Trace);
					if (oAddin.CLSID.ToUpper().Contains(sObjectClass))
					{
						string sAddinName, sCLSID, sAddinClassesSubkey, sAddinClassesCLSIDSubkey, sAssemblyFullName, sAssemblyPath, sAssemblyVersion;
						GetAddinInfo(GetAutomationAddinType(), out sAddinName, out sCLSID, out sAddinClassesSubkey, out sAddinClassesCLSIDSubkey, out sAssemblyFullName, out sAssemblyPath, out sAssemblyVersion);

						RegistryKey oUserRegistry = Registry.CurrentUser.OpenSubKey("Software", true);
						RegistryKey oAddinRegKey = oUserRegistry.OpenSubKey(sAddinClassesCLSIDSubkey + "\\InprocServer32");

						if (oAddinRegKey != null)
						{
							string sRegClassCLRAddinCodeBase = oAddinRegKey.GetValue("CodeBase") as string;
							string sRegClassCLRAddinAssembly = oAddinRegKey.GetValue("Assembly") as string;
							string sRegClassCLRAddinCOMLoaderPath = oAddinRegKey.GetValue("") as string;
							// Counts as registered only if CodeBase, Assembly and the loader path
							// in the registry all match the running assembly and the current
							// loader option, case-insensitively.
							if (sRegClassCLRAddinCodeBase != null && string.Compare(sRegClassCLRAddinCodeBase, sAssemblyPath, true) == 0
							  && sRegClassCLRAddinAssembly != null && string.Compare(sRegClassCLRAddinAssembly, sAssemblyFullName, true) == 0
							  && sRegClassCLRAddinCOMLoaderPath != null && string.Compare(sRegClassCLRAddinCOMLoaderPath, GetCOMLoaderPath(), true) == 0)
							{
								// A matching registration also makes sure Excel has the add-in
								// switched on.
								if (!oAddin.Installed)
								{
									oAddin.Installed = true;
								}

								NorvoNor.Logger.Log("In  oAddin.Installed = true", LogLevel.Trace);

								return true;
							}
						}
						// Only the first add-in whose CLSID matches is checked; a stale
						// registration stops the search and returns false.
						break;
					}
				}
				catch (Exception ex)
				{
					// An error reading one add-in is logged and the loop moves on to the next
					// entry.
					NorvoNor.Logger.Log(ex, LogLevel.Error);
				}
			}
			return false;
		}

		void Extensibility.IDTExtensibility2.OnConnection(object oApplication, Extensibility.ext_ConnectMode ConnectMode, object AddInInst, ref System.Array custom)
		{
			NorvoNor.Logger.Log("UDFSetup: OnConnection", LogLevel.Trace);

			// Both are kept static so later formula calls, which arrive on other instances, can
			// reach the application.
			m_oThisAddIn = AddInInst;
			m_oExcelApplication = oApplication as Excel.Application;
		}

		void Extensibility.IDTExtensibility2.OnDisconnection(Extensibility.ext_DisconnectMode RemoveMode, ref System.Array custom)
		{
			NorvoNor.Logger.Log("UDFSetup: OnDisconnection", LogLevel.Trace);

			// Releases the COM reference before clearing the field; the forced collections that
			// follow let remaining runtime wrappers finalize so Excel is not kept alive by them.
			Marshal.ReleaseComObject(m_oExcelApplication);
			m_oExcelApplication = null;

			m_oThisAddIn = null;

			GC.Collect();
			GC.Collect();
			GC.WaitForPendingFinalizers();
		}

		void Extensibility.IDTExtensibility2.OnAddInsUpdate(ref System.Array custom)
		{
			NorvoNor.Logger.Log("In  OnAddInsUpdate()", LogLevel.Trace);
		}

		void Extensibility.IDTExtensibility2.OnBeginShutdown(ref System.Array custom)
		{
			NorvoNor.Logger.Log("In  OnBeginShutdown()", LogLevel.Trace);
		}

		void Extensibility.IDTExtensibility2.OnStartupComplete(ref System.Array custom)
		{
			NorvoNor.Logger.Log("In  OnStartupComplete()", LogLevel.Trace);
		}

		object ISpotlightXLFormulas.SpotlightData(object oSetData, string sDefinition)
		{
			try
			{
				// True selects NeonData with the data argument; the metadata call below passes
				// false and null.
				return InvokeNeonFormula(true, oSetData, sDefinition);
			}
			catch (Exception ex)
			{
				// The error text is returned as the cell value instead of throwing back into
				// Excel.
				return HandleException(ex);
			}
		}

		object ISpotlightXLFormulas.SpotlightMetadata(string sDefinition)
		{
			try
			{
				return InvokeNeonFormula(false, null, sDefinition);
			}
			catch (Exception ex)
			{
				return HandleException(ex);
			}
		}

		private string HandleException(Exception ex)
		{
			const string errorMsg = "#ERROR";
			if (ex == null)
			{
				return errorMsg;
			}
			// For example an exception with message "Timeout" yields "#ERROR - Timeout"; a null
			// exception yields just "#ERROR".
			string error = string.Format("{0} - {1}", errorMsg, ex.Message);
			NorvoNor.Logger.Log("Error in EBR: " + error + "\r\n" + ex, LogLevel.Error);
			return error;
		}

		private object GetNeonFormulaImpl()
		{
			NorvoNor.Logger.Log("Entered GetNeonFormulaImpl", LogLevel.Trace);

			Microsoft.Office.Core.COMAddIns comAddins = m_oExcelApplication.COMAddIns;
			// Looks the add-in up by name "SpotlightXL" and overwrites the cache on every call,
			// unlike GetNeonFormulaEx, which keeps an existing value.
			Microsoft.Office.Core.COMAddIn spotlightXLAddin = comAddins.Item("SpotlightXL");

			if (spotlightXLAddin == null)
				throw new Exception("SpotlightXL addin is not available");

			m_oNeonFormulaImpl = spotlightXLAddin.Object;

			if (m_oNeonFormulaImpl == null)
			{

				// An add-in that is present but not loaded has no Object, so the list is refreshed
				// and the add-in connected before Object is read again.
				m_oExcelApplication.COMAddIns.Update();

				comAddins = m_oExcelApplication.COMAddIns;
				spotlightXLAddin = comAddins.Item("SpotlightXL");
				spotlightXLAddin.Connect = true;
				m_oNeonFormulaImpl = spotlightXLAddin.Object;
			}

			return m_oNeonFormulaImpl;

		}

		private object InvokeNeonFormula(bool bData, object oSetData, string sDefinition)
		{
			object oResult = null;

			try
			{
				oResult = InvokeNeonFormulaEx(bData, oSetData, sDefinition);
			}
			catch (Exception ex)
			{
				NorvoNor.Logger.Log(ex, LogLevel.Error);
				// Release the field and try to recreate it as the option may have changed
				// in SpotlightXL, using Spotlight Admin, or user options
				m_oNeonFormulaImpl = null;

				// Just to be safe - catch the exception and log it - and try get the data
				oResult = InvokeNeonFormulaEx(bData, oSetData, sDefinition);
			}

			return oResult;
		}

		private object InvokeNeonFormulaEx(bool bData, object oSetData, string sDefinition)
		{
			var formula = GetNeonFormulaEx();
			if (formula != null)
			{
				if (bData)
				{
					// Late-bound call: the method is looked up on the Object at run time, so a
					// missing method throws, and that exception triggers the single retry in
					// InvokeNeonFormula.
					return formula.NeonData(oSetData, sDefinition);
				}
				else
				{
					return formula.NeonMetadata(sDefinition);
				}
			}
			return null;
		}

		private dynamic GetNeonFormulaEx()
		{
			// Resolves the Object only when nothing is cached, so most formula calls reuse the
			// cached Object without touching the COMAddIns collection.
			if (m_oNeonFormulaImpl == null)
			{
				Microsoft.Office.Core.COMAddIns comAddins = m_oExcelApplication.COMAddIns;
				Microsoft.Office.Core.COMAddIn spotlightXLAddin = comAddins.Item("SpotlightXL");

				if (spotlightXLAddin == null)
				{
					spotlightXLAddin = GetSpotlightXLAddin();
					if (spotlightXLAddin == null)
						throw new Exception("SpotlightXL addin is not available");
				}

				m_oNeonFormulaImpl = spotlightXLAddin.Object;

				if (m_oNeonFormulaImpl == null)
				{
					// The add-in was found but its Object was null, so it is reloaded and
					// connected; if Object is still null, the call fails with an exception.
					spotlightXLAddin = GetSpotlightXLAddin();
					m_oNeonFormulaImpl = spotlightXLAddin.Object;
					if (m_oNeonFormulaImpl == null)
					{
						throw new Exception("SpotlightXL addin COM object is not available");
					}
				}
			}
			return m_oNeonFormulaImpl;
		}

		object ISpotlightXLFormulas.SpotlightComments(string Metadata)
		{
			try
			{
				// Comments and formula calls skip the retry in InvokeNeonFormula, so a stale
				// cached Object surfaces directly as "#ERROR" text.
				var formula = GetNeonFormulaEx();
				if (formula != null)
				{
					return formula.NeonComments(Metadata);
				}
			}
			catch (Exception ex)
			{
				return HandleException(ex);
			}
			return null;
		}

		object ISpotlightXLFormulas.SpotlightFormula(string formula)
		{
			try
			{
				var neonFormula = GetNeonFormulaEx();
				if (neonFormula != null)
				{
					return neonFormula.NeonCalcFormula(formula);
				}
			}
			catch (Exception ex)
			{
				return HandleException(ex);
			}
			return null;
		}

		private static Microsoft.Office.Core.COMAddIn GetSpotlightXLAddin()
		{
			NorvoNor.Logger.Log("Entered GetSpotlightXLAddin()", LogLevel.Trace);

			// Update rereads the add-in list so a newly registered SpotlightXL can be found, and
			// setting Connect to true loads it so that its Object becomes available.
			m_oExcelApplication.COMAddIns.Update();
			
			Microsoft.Office.Core.COMAddIns comAddins = m_oExcelApplication.COMAddIns;
			Microsoft.Office.Core.COMAddIn spotlightXLAddin = comAddins.Item("SpotlightXL");
			
			spotlightXLAddin.Connect = true;
			
			return spotlightXLAddin;
		}
	}
}
