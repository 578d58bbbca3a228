/*
 * Turns breakback option strings into the enum values used by the breakback manager and, for
 * percentage decreases, flips the sign of the value string. Two static stopwatches shared by all
 * instances sit alongside.
 */
using System;
using System.Diagnostics;

namespace ZenroRa
{
    public partial class Modelator : IModelator
    {
        /// <summary>
        /// Matching ignores case because of ToLower, and any unrecognised string falls back to
        /// Amount; a null string throws instead.
        /// </summary>
        private UI.Breakback.BreakbackManager.Value getValueTypeFromString(string sValue)
        {
            UI.Breakback.BreakbackManager.Value va = UI.Breakback.BreakbackManager.Value.Amount;
            switch (sValue.ToLower())
            {
                case "amount":
                    va = UI.Breakback.BreakbackManager.Value.Amount;
                    break;
                case "percentageincrease":
                    va = UI.Breakback.BreakbackManager.Value.PercentageUp;
                    break;
                case "percentagedecrease":
                    va = UI.Breakback.BreakbackManager.Value.PercentageDown;
                    break;
            }
            return va;
        }

        /// <summary>
        /// Note that "current" maps to Trend rather than a same-named member; unrecognised strings
        /// fall back to Even.
        /// </summary>
        private UI.Breakback.BreakbackManager.Spread getSpreadFromString(string sValue)
        {
            UI.Breakback.BreakbackManager.Spread va = UI.Breakback.BreakbackManager.Spread.Even;
            switch (sValue.ToLower())
            {
                case "current":
                    va = UI.Breakback.BreakbackManager.Spread.Trend;
                    break;
                case "even":
                    va = UI.Breakback.BreakbackManager.Spread.Even;
                    break;
                case "reference":
                    va = UI.Breakback.BreakbackManager.Spread.Reference;
                    break;
            }
            return va;
        }

        /// <summary>
        /// Only PercentageDown parses and negates, so "5" becomes "-5"; every other type returns
        /// the input unchanged without parsing it.
        /// </summary>
        private string convertValueFromValueType(string sValue, UI.Breakback.BreakbackManager.Value valueType)
        {
            string result = sValue;
            if (UI.Breakback.BreakbackManager.Value.PercentageDown == valueType)
            {
                result = (-1.0 * Double.Parse(sValue)).ToString();
            }
            return result;
        }

        /// <summary>
        /// Being static, this field is shared by every Modelator instance.
        /// </summary>
        private static Stopwatch stopwatch = new Stopwatch();

        private static Stopwatch overallExecutionStopwatch = new Stopwatch();
    }
}
