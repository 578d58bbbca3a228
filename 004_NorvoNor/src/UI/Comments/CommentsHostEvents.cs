/*
 * A COM-visible callback object whose methods pass events from the comments view to its
 * CommentsHost, mostly one call each. Some of them parse their input or serialise the host's
 * result as JSON.
 */
using Newtonsoft.Json;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using Newtonsoft.Json.Linq;
using System.Security;

namespace NorvoNor.UI.Comments
{
	[ComVisible(true)]
	[PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
	public class CommentsHostEvents
	{
		CommentsHost m_oHost;

		public CommentsHostEvents( CommentsHost oHost)
		{
			this.m_oHost = oHost;
		}

		public void NotifyActivateCell(string sCommentId)
		{
			this.m_oHost.ActivateCell(sCommentId);
		}

		public string notifyAddComment(string commentMessage)
		{
			// Returns the host's result serialised as a JSON string.
			return JsonConvert.SerializeObject(m_oHost.NotifyAddComment(commentMessage));
		}

		public void notifyAddCommentStarted()
		{
			m_oHost.NotifyAddCommentStarted();
		}

		public void notifyAddCommentCancelled()
		{
			m_oHost.NotifyAddCommentCancelled();
		}

		public void notifyDeleteComment(string sId)
		{
			this.m_oHost.NotifyDeleteComment(sId);
		}

		public void notifyCellOrArtfactComments(bool bCellComments)
		{
		}

		public void notifyError(string message)
		{
			UserNotification.ShowMessage(message, null, false);
		}
		
		public void notifyDOMLoaded()
		{
			this.m_oHost.LoadComments();
		}

		public void notifyCommentModified(string eventdetails)
		{
			string sCommentId = string.Empty;
			if (!string.IsNullOrWhiteSpace(eventdetails))
			{
				// Reads the value of the first property: {"commentId":"42"} gives "42". Empty
				// input passes an empty id, and malformed JSON throws.
				sCommentId = JObject.Parse(eventdetails)?.First?.First?.ToString();
			}
			this.m_oHost.notifyCommentModified(sCommentId);
		}
	}
}
