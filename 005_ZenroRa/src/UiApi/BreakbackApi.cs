/*
 * Builds a breakback request from the UI's enums and posts it to the server. It also converts
 * value-type and spread settings between those enums and the wire strings, in both directions.
 * Breakback fills a BreakbackParams and uses SpreadEnum2String and ValueTypeEnum2String to set its
 * string fields. It then posts to the global server URL with the global auth token and ignores the
 * response. The String2Enum methods go the other way, turning stored strings back into enum values
 * for the UI.
 */
using System.Collections.Generic;
using System.Linq;
using NorvoNor.UiApi;
using System;
using ZenroRa;
using NorvoNor;
using static ZenroRa.UI.Breakback.BreakbackManager;
using static NorvoNor.UiApi.ApiHelper;
using BaseTypesString = System.String;
using BaseTypesStringDictionary = System.Collections.Generic.Dictionary<System.String, System.String>;

namespace ZenroRa.UiApi
{
    class BreakbackApi
    {
        public static void Breakback(BaseTypesString sModel, BaseTypesString sArtifactId, BaseTypesString sArtifactName, bool bArtifactIsAdhoc
                                     , UiObject oUIObject, BaseTypesStringDictionary mapCell
                                     , Spread eSpread, Value eValue, BaseTypesString sValue
                                     , Dictionary<string, List<string>> mapHold, Dictionary<string, Dictionary<string, string>> mapReference
                                     , bool bRunCalculation)
        {
			NorvoNor.UiApi.BreakbackApi.BreakbackParams reqObject = new NorvoNor.UiApi.BreakbackApi.BreakbackParams();

			reqObject.modelName = sModel;
			reqObject.artifactId = sArtifactId;
			reqObject.artifactName = sArtifactName;
			// Any worksheet not flagged as adhoc is sent as "Executive", so these are the only two
			// artifact types produced.
			reqObject.artifactType = bArtifactIsAdhoc ? "Adhoc" : "Executive";
			reqObject.reportWorksheet = oUIObject;
			reqObject.cell = mapCell;

			// One Spread value sets two fields. For example, Spread.Reference becomes spread
			// "TREND" with trend "HISTORIC", and Spread.Even leaves trend null.
			SpreadEnum2String(eSpread, ref reqObject.spread, ref reqObject.trend);
			reqObject.value = sValue;
			ValueTypeEnum2String(eValue, ref reqObject.type);
			reqObject.hold = mapHold;
			reqObject.historic = mapReference;
			reqObject.runCalculation = bRunCalculation;

			// Uses the global serverUrl and authToken rather than parameters, and the returned
			// object is discarded.
			Execute<object>(NeonGlobals.serverUrl + "/api/breakback", "POST", NeonGlobals.authToken, reqObject);
        }

		/// <summary>
		/// The switch has no default, so an enum value without a case leaves sType unchanged.
		/// </summary>
		public static void ValueTypeEnum2String(Value eValue, ref BaseTypesString sType)
		{
			switch (eValue)
			{
				case Value.Amount:
					sType = "AMOUNT";
					break;
				case Value.PercentageDown:
					sType = "PERCENTAGE_DOWN";
					break;
				case Value.PercentageUp:
					sType = "PERCENTAGE_UP";
					break;
			}
		}

		/// <summary>
		/// Decodes a stored value type into UI state. An empty or whitespace sType means an Amount
		/// entered by the user. If a reference map is present, the value comes from cells and the
		/// string value is dropped. Otherwise the user's value is kept. Both outputs are reset
		/// first so that every return path leaves them defined.
		/// </summary>
		public static void ValueTypeString2Enum(BaseTypesString sType, BaseTypesString sValueIn, BaseTypesStringDictionary mapValueReferenceIn
												, ref Value eValue, ref ValueInput eValueInput
												, ref BaseTypesString sValueOut, ref BaseTypesStringDictionary mapValueReferenceOut)
		{
			sValueOut = "";
			mapValueReferenceOut = new BaseTypesStringDictionary();

			if (string.IsNullOrWhiteSpace(sType))
			{
				eValue = Value.Amount;
				eValueInput = ValueInput.User;
				return;
			}

			if (mapValueReferenceIn.NotNull())
			{
				eValueInput = ValueInput.Cell;
				mapValueReferenceOut = mapValueReferenceIn;
				switch (sType)
				{
					case "AMOUNT":
						eValue = Value.Amount;
						break;
					case "PERCENTAGE_UP":
						eValue = Value.PercentageUp;
						break;
					case "PERCENTAGE_DOWN":
						eValue = Value.PercentageDown;
						break;
					default:
						throw new Exception(String.Format("Wrong value type '{0}'", sType));
				}
				return;
			}

			eValueInput = ValueInput.User;
			sValueOut = sValueIn;
			switch (sType)
			{
				case "AMOUNT":
					eValue = Value.Amount;
					break;
				case "PERCENTAGE":
					// The generic "PERCENTAGE" type carries its direction in the sign. "-5"
					// becomes PercentageDown with sValueOut "5", while "5" becomes PercentageUp
					// unchanged.
					if (sValueIn.First() == '-')
					{
						eValue = Value.PercentageDown;
						sValueOut = sValueOut.Remove(0, 1);
						break;
					}
					eValue = Value.PercentageUp;
					break;
				case "PERCENTAGE_UP":
					eValue = Value.PercentageUp;
					break;
				case "PERCENTAGE_DOWN":
					eValue = Value.PercentageDown;
					break;
				default:
					throw new Exception(String.Format("Wrong value type '{0}'", sType));
			}
		}

		public static void SpreadEnum2String(Spread eSpread, ref BaseTypesString sSpread, ref BaseTypesString sTrend)
		{
			switch (eSpread)
			{
				case Spread.Even:
					sSpread = "EVEN";
					sTrend = null;
					break;
				case Spread.Trend:
					sSpread = "TREND";
					sTrend = "CURRENT";
					break;
				case Spread.Reference:
					sSpread = "TREND";
					sTrend = "HISTORIC";
					break;
			}
		}

		/// <summary>
		/// Inverse of SpreadEnum2String. Any pair it does not recognise, such as "EVEN" with a
		/// non-null trend, falls through to Spread.Trend.
		/// </summary>
		public static void SpreadString2Enum(BaseTypesString sSpread, BaseTypesString sTrend, ref Spread eSpread)
		{
			if (sSpread == "EVEN" && sTrend == null)
			{
				eSpread = Spread.Even;
				return;
			}
			if (sSpread == "TREND" && sTrend == "CURRENT")
			{
				eSpread = Spread.Trend;
				return;
			}
			if (sSpread == "TREND" && sTrend == "HISTORIC")
			{
				eSpread = Spread.Reference;
				return;
			}

			eSpread = Spread.Trend;
		}
	}
}
