/*
 * Wraps two POST calls to the server's variable lookup endpoints: Eval sends a batch of
 * expressions together with any variable overrides and gets a list of strings back, and Parse
 * sends one model, dimension and expression. Both build the URL from NeonGlobals.serverUrl, pass
 * NeonGlobals.authToken, and let ApiHelper.Execute turn the reply into the requested type.
 * EvalExpression is both the request item and a type that compares by value.
 */
using System.Collections.Generic;
using NorvoNor.UI.Substitution_Variables.Run;
using NorvoNor.UiApi;

namespace NorvoNor
{
    /// <summary>
    /// Server calls for substitution variable expressions such as "&CurMonth.prev(1)".
    /// </summary>
    public class SubVarExpressionAPI
    {
        public class EvalExpression
        {
            public string model;
            public string dimension;
            public string expression;
            public string display;

            // Value equality, so SubVarResolution can cache results by expression.
            public override bool Equals(object obj)
            {
                EvalExpression oOther = obj as EvalExpression;
                // Equal only when all four fields match under ordinary string equality, so two
                // nulls in the same field count as equal.
                return oOther != null && model == oOther.model && dimension == oOther.dimension && expression == oOther.expression && display == oOther.display;
            }

            public override int GetHashCode()
            {
                // Joining the four fields with '|' keeps the hash consistent with Equals, because
                // equal objects build the same string. Null fields join as empty text, so null and
                // "" hash alike while Equals still tells them apart.
                return (model + "|" + dimension + "|" + expression + "|" + display).GetHashCode();
            }
        }

        public class ParseExpressionInput
        {
            public string model;
            public string dimension;
            public string expression;
        }

        public class ParseExpressionOutput
        {
            public string substVariable;
        }

        /// <summary>
        /// Resolves the expressions to members, one result per expression, using the variable
        /// values overridden in listOverrides.
        /// </summary>
        public static List<string> Eval(List<EvalExpression> listExpressions, List<SubVarRun.SubVarRunInfo> listOverrides)
        {
            var body = new Dictionary<string, object>();
            body["expressions"] = listExpressions;
            // A null override list is sent as an empty list, so the body never carries null for
            // "overrides".
            body["overrides"] = listOverrides ?? new List<SubVarRun.SubVarRunInfo>();
            return ApiHelper.Execute<List<string>>(NeonGlobals.serverUrl + "/api/variableLookup/eval", "POST", NeonGlobals.authToken, body);
        }

        public static ParseExpressionOutput Parse(ParseExpressionInput oInput)
        {
            return ApiHelper.Execute<ParseExpressionOutput>(NeonGlobals.serverUrl + "/api/variableLookup/parse", "POST", NeonGlobals.authToken, oInput);
        }
    }
}
