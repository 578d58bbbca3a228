/*
 * Resolves substitution variable expressions to member values through SubVarExpressionAPI.Eval and
 * caches each result by expression. Outside a prefetch, Get evaluates one expression at a time.
 * During a prefetch, Get only records expressions with empty placeholders, and EndPrefetch
 * evaluates every unresolved one in a single batch. PrefetchSubVarResolution wraps a callback in
 * that begin/end pair. FetchSubVarValue builds an expression and appends its member to the text.
 */
using System;
using System.Collections.Generic;
using System.Linq;


using NorvoNor.UI.Substitution_Variables.Run;

namespace NorvoNor
{
    public class SubVarResolution
    {
        private Dictionary<SubVarExpressionAPI.EvalExpression, string> m_mapValues = new Dictionary<SubVarExpressionAPI.EvalExpression, string>();
        private bool m_bPrefetch = false;
        private List<SubVarRun.SubVarRunInfo> m_listOverrides = new List<SubVarRun.SubVarRunInfo>();

        /// <summary>
        /// These overrides go into every Eval call. A null argument replaces the empty default
        /// list.
        /// </summary>
        public SubVarResolution(List<SubVarRun.SubVarRunInfo> listOverrides = null)
        {
            m_listOverrides = listOverrides;
        }

        public string Get(SubVarExpressionAPI.EvalExpression oSubVarInfo)
        {
            if (m_mapValues.ContainsKey(oSubVarInfo))
            {
                return m_mapValues[oSubVarInfo];
            }
            else
            {
                // During a prefetch Get returns an empty string, and the placeholder key lets
                // EndPrefetch find the expression later.
                if (m_bPrefetch)
                {
                    m_mapValues.Add(oSubVarInfo, "");
                }
                else
                {
                    List<string> listResults = SubVarExpressionAPI.Eval(new List<SubVarExpressionAPI.EvalExpression> { oSubVarInfo }, m_listOverrides);

                    // A null or empty result list caches nothing, so the next Get for this
                    // expression calls Eval again.
                    if (listResults.NotNull() && listResults.Count > 0)
                    {
                        string sResult = listResults[0];

                        m_mapValues.Add(oSubVarInfo, sResult);

                        return sResult;
                    }
                }
            }

            return "";
        }

        public void FetchSubVarValue(string sModel, string sDimension, string sDisplayOption, ref string sSubVarExpression, ref string sSubVarExpressionMember)
        {
            sSubVarExpressionMember = "";

            if (SubVarExpressionDropdown.IsSubVar(sSubVarExpression) != SubVarExpressionDropdown.SubVarType.NotSubVar)
            {
                SubVarExpressionAPI.EvalExpression oExp = new SubVarExpressionAPI.EvalExpression();
                oExp.model = sModel;
                oExp.dimension = sDimension;
                oExp.expression = sSubVarExpression;
                oExp.display = sDisplayOption;

                sSubVarExpressionMember = Get(oExp);

                // Empty members, such as those returned during a prefetch, are shown as the
                // invalid-expression text. The expression then reads as the original text, a space
                // and the member.
                if (string.IsNullOrWhiteSpace(sSubVarExpressionMember))
                {
                    sSubVarExpressionMember = NorvoNor.Properties.Resources.SubVarExpession_Invalid;
                }

                sSubVarExpression = string.Format("{0} {1}", sSubVarExpression, sSubVarExpressionMember);
            }
        }

        public void PrefetchSubVarResolution(Action onPrefetch)
        {
            try
            {
                BeginPrefetch();

                onPrefetch();
            }
            finally
            {
                EndPrefetch();
            }
        }

        internal void BeginPrefetch()
        {
            m_bPrefetch = true;
        }

        internal void EndPrefetch()
        {
            // Every cached blank value is evaluated again, including blank results cached outside
            // a prefetch.
            m_bPrefetch = false;

            // find the ones that were not fetched during prefetch
            List<SubVarExpressionAPI.EvalExpression> listToEval = m_mapValues.Keys.Where<SubVarExpressionAPI.EvalExpression>(oExp => string.IsNullOrWhiteSpace(m_mapValues[oExp])).ToList();

            if (listToEval.IsNull() || listToEval.Count == 0)
            {
                return;
            }

            // and call evaluate
            List<string> listResults = SubVarExpressionAPI.Eval(listToEval, m_listOverrides);

            // Results are matched to expressions by position, so they are stored only when the
            // counts agree. Otherwise the placeholders stay empty, and later Get calls return them
            // from the cache without evaluating.
            if (listResults.NotNull() && listResults.Count == listToEval.Count)
            {
                int i = 0;
                foreach (SubVarExpressionAPI.EvalExpression oExp in listToEval)
                {
                    m_mapValues[oExp] = listResults[i];
                    i++;
                }
            }
        }
    }
}
