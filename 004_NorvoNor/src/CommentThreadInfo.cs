/*
 * Holds a comment thread's identifier and summary text, both set once by the constructor.
 */
namespace NorvoNor
{
    public class CommentThreadInfo
    {
        public string m_iID;
        public string m_sSummary;

        public CommentThreadInfo(string sId, string sSummary)
        {
            m_iID = sId;
            m_sSummary = sSummary;
        }
    }

}
