namespace ExcelShared
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Runtime.InteropServices;
	using System.Windows.Forms;
	using Newtonsoft.Json;
	using Newtonsoft.Json.Linq;

	/// <summary>
	///		Small helpers shared by all parts: null checks that read as a sentence (oRange.IsNull()),
	///		deep copies and comparisons through JSON, typed reads of options and COM values.
	/// </summary>
	public static class NeonExtensions
	{
		public static bool IsNull(this object oObject)
		{
			return oObject == null;
		}

		public static bool NotNull(this object oObject)
		{
			return oObject != null;
		}

		public static bool IsNotNull(this object oObject)
		{
			return oObject != null;
		}

		/// <summary>A COM value that is empty or mixed (null or DBNull).</summary>
		public static bool IsNullable(object oValue)
		{
			return oValue == null || oValue is DBNull;
		}

		public static T Clone<T>(this T oObject)
		{
			if (oObject == null)
			{
				return default(T);
			}
			return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(oObject));
		}

		public static bool CompareAsJSON<T>(this T oObject, T oOther)
		{
			return JsonConvert.SerializeObject(oObject) == JsonConvert.SerializeObject(oOther);
		}

		public static T GetJsonValue<T>(this JToken oJson, string sPath)
		{
			JToken oToken = oJson?.SelectToken(sPath);
			return oToken == null || oToken.Type == JTokenType.Null ? default(T) : oToken.ToObject<T>();
		}

		/// <summary>The value under sKey converted to T, or oDefault when it is missing or null.</summary>
		public static T GetOption<T>(this IDictionary<string, object> mapOptions, string sKey, T oDefault)
		{
			if (mapOptions == null || !mapOptions.TryGetValue(sKey, out object oValue) || oValue == null)
			{
				return oDefault;
			}
			if (oValue is T oTyped)
			{
				return oTyped;
			}
			if (oValue is JToken oToken)
			{
				return oToken.ToObject<T>();
			}
			return (T)Convert.ChangeType(oValue, typeof(T), CultureInfo.InvariantCulture);
		}

		/// <summary>A COM value of type TIn converted to TOut; oDefault when it has another type (empty, mixed).</summary>
		public static TOut GetDynamicValueCheckType<TIn, TOut>(object oValue, TOut oDefault)
		{
			if (oValue is TIn)
			{
				return (TOut)Convert.ChangeType(oValue, typeof(TOut), CultureInfo.InvariantCulture);
			}
			return oDefault;
		}

		public static bool COMPropertyExists(object oObject, string sProperty, bool bRead)
		{
			if (oObject == null)
			{
				return false;
			}
			if (!bRead)
			{
				return oObject.GetType().GetProperty(sProperty) != null;
			}
			try
			{
				oObject.GetType().InvokeMember(sProperty, System.Reflection.BindingFlags.GetProperty, null, oObject, null);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		public static void TRY_CATCH_EAT(Action fnAction)
		{
			try
			{
				fnAction();
			}
			catch (Exception)
			{
			}
		}

		public static bool StringContains(this string sText, string sPart, StringComparison eComparison)
		{
			return sText != null && sPart != null && sText.IndexOf(sPart, eComparison) >= 0;
		}

		/// <summary>A number shown with iDecimals decimals; text that is not a number stays as it is.</summary>
		public static string FormatAsDouble(this string sValue, int iDecimals)
		{
			if (double.TryParse(sValue, NumberStyles.Any, CultureInfo.CurrentCulture, out double dValue))
			{
				return dValue.ToString("N" + iDecimals, CultureInfo.CurrentCulture);
			}
			return sValue;
		}

		public static string ConvertToUnsecureString(this System.Security.SecureString sSecure)
		{
			if (sSecure == null)
			{
				return null;
			}
			IntPtr pText = Marshal.SecureStringToGlobalAllocUnicode(sSecure);
			try
			{
				return Marshal.PtrToStringUni(pText);
			}
			finally
			{
				Marshal.ZeroFreeGlobalAllocUnicode(pText);
			}
		}

		[DllImport("user32.dll")]
		private static extern IntPtr SendMessage(IntPtr hWnd, int iMsg, IntPtr wParam, IntPtr lParam);
		private const int WM_SETREDRAW = 0x000B;

		public static void SuspendDrawing(this Control oControl)
		{
			SendMessage(oControl.Handle, WM_SETREDRAW, IntPtr.Zero, IntPtr.Zero);
		}

		public static void ResumeDrawing(this Control oControl)
		{
			SendMessage(oControl.Handle, WM_SETREDRAW, new IntPtr(1), IntPtr.Zero);
			oControl.Refresh();
		}

		/// <summary>Two values that print the same (invariant culture), e.g. 1000.0 and 1000L.</summary>
		public static bool CompareAsStrings(this object oObject, object oOther)
		{
			return Convert.ToString(oObject, CultureInfo.InvariantCulture) == Convert.ToString(oOther, CultureInfo.InvariantCulture);
		}

		/// <summary>Replaces the value under sPath; a path the object does not have stays unset.</summary>
		public static void SetJsonValue<T>(this JToken oJson, string sPath, T oValue)
		{
			JToken oToken = oJson?.SelectToken(sPath);
			oToken?.Replace(oValue == null ? JValue.CreateNull() : JToken.FromObject(oValue));
		}

		/// <summary>The text without leading and trailing white space, line breaks included.</summary>
		public static string TrimAll(this string sText)
		{
			return sText.Trim();
		}

		/// <summary>The first iMaxLength characters, or the whole text when it is not longer.</summary>
		public static string Truncate(this string sText, int iMaxLength)
		{
			return sText.Length <= iMaxLength ? sText : sText.Substring(0, iMaxLength);
		}

		/// <summary>True for null, for the type's default value and for an empty string.</summary>
		public static bool IsNullOrDefault<T>(this T oValue)
		{
			return oValue == null || EqualityComparer<T>.Default.Equals(oValue, default(T)) || (oValue as string) == "";
		}
	}
}
