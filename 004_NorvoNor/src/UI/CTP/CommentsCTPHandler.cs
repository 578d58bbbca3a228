/*
 * Handler for the COMMENTS type: showing waits until the comments host activates its context, and
 * hiding is passed on to the host.
 */
namespace NorvoNor.UI.CTP
{
	public class CommentsCTPHandler : CTPHandler
	{
		public CommentsCTPHandler()
		{
		}

		public async void ActivateContext(bool bShow)
		{
			if (bShow)
			{
				// Activate context logic
				if (await (this.GetContent() as NorvoNor.UI.Comments.CommentsHost).ActivateContext())
				{
					// Show(true) runs only when the host's activation succeeds; otherwise the pane
					// stays as it was.
					Show(true);
				}				
			}
			else
			{
				Show(false);
			}
		}

		public override void OnHide()
		{
			(this.GetContent() as NorvoNor.UI.Comments.CommentsHost).OnHide();
		}
	}
}
