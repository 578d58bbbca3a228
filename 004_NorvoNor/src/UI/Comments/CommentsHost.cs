/*
 * Task-pane content that lists the comment threads of the active sheet and lets the user add a
 * comment to the active cell or delete the selected thread. The static entry points find the
 * single host through CTPHandler for the COMMENTS content type, and do nothing to the list when no
 * host exists. Every read and write goes through NorvoNorCF.Get.Comments, and LoadComments
 * rebuilds the list after each change. m_listThreadInfos runs parallel to the list box items,
 * index for index. m_bAddInProgress stops cell-selection events from reloading the list while a
 * comment is being typed.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Forms;
using NorvoNor.UI.CTP;
using NorvoNor.UiApi;

namespace NorvoNor.UI.Comments
{
	/// <summary>
	/// Content of the comments task pane: the sheet's comment threads, with a box to add a comment
	/// to the active cell and a button to delete the selected thread.
	/// </summary>
	public class CommentsHost : UserControl
	{
		ListBox m_listThreads;
		TextBox m_textComment;
		/// <summary>
		/// Kept index-aligned with m_listThreads.Items; LoadComments rebuilds both together.
		/// </summary>
		List<CommentThreadInfo> m_listThreadInfos = new List<CommentThreadInfo>();
		bool m_bAddInProgress;

		public CommentsHost()
		{
			m_listThreads = new ListBox() { Dock = DockStyle.Fill };
			m_textComment = new TextBox() { Dock = DockStyle.Top, Multiline = true, Height = 60 };
			Button btnAdd = new Button() { Text = Properties.Resources.Ribbon_GetLabelEx_AddComment, AutoSize = true };
			Button btnDelete = new Button() { Text = Properties.Resources.Ribbon_GetLabelEx_DeleteComment, AutoSize = true };
			FlowLayoutPanel oButtons = new FlowLayoutPanel() { Dock = DockStyle.Top, AutoSize = true };
			oButtons.Controls.Add(btnAdd);
			oButtons.Controls.Add(btnDelete);
			Controls.Add(m_listThreads);
			Controls.Add(oButtons);
			Controls.Add(m_textComment);

			m_listThreads.SelectedIndexChanged += (s, e) => OnUIAction(() =>
			{
				// The Focused check keeps selections made by LoadComments itself from moving the
				// cell, so only a pick in the focused list activates a cell.
				if (m_listThreads.Focused && m_listThreads.SelectedIndex >= 0)
				{
					ActivateCell(m_listThreadInfos[m_listThreads.SelectedIndex].m_iID);
				}
			});
			m_textComment.Enter += (s, e) => NotifyAddCommentStarted();
			// Leaving the box empty ends the add, so selection changes reload the list again;
			// leaving text in the box keeps the list from reloading.
			m_textComment.Leave += (s, e) =>
			{
				if (m_textComment.Text.Trim().Length == 0)
				{
					NotifyAddCommentCancelled();
				}
			};
			btnAdd.Click += (s, e) => OnUIAction(() =>
			{
				// When NotifyAddComment returns null, the typed text stays in the box.
				if (m_textComment.Text.Trim().Length > 0 && NotifyAddComment(m_textComment.Text.Trim()) != null)
				{
					m_textComment.Text = "";
				}
			});
			btnDelete.Click += (s, e) => OnUIAction(() =>
			{
				if (m_listThreads.SelectedIndex >= 0)
				{
					NotifyDeleteComment(m_listThreadInfos[m_listThreads.SelectedIndex].m_iID);
				}
			});
		}

		public static void OnStartup()
		{
			// Registers a factory rather than an instance, so CTPHandler decides when a host is
			// built.
			CTPHandler.InitContent(() => new CommentsHost(), CTPHandler.ContentTypes.COMMENTS, Properties.Resources.Ribbon_GetLabelEx_GroupComments, 300);
		}

		static CommentsHost GetHost()
		{
			CTPHandler oHandler = CTPHandler.GetCTP(CTPHandler.ContentTypes.COMMENTS);
			// Null when there is no COMMENTS pane or when its content is not a CommentsHost.
			return oHandler == null ? null : oHandler.GetContent() as CommentsHost;
		}

		public static void OnConnect(bool bConnected)
		{
			try
			{
				CTPHandler oHandler = CTPHandler.GetCTP(CTPHandler.ContentTypes.COMMENTS);
				if (oHandler == null)
				{
					return;
				}
				if (bConnected)
				{
					Ribbon.UpdateCommentsDisplay();
				}
				else
				{
					// On disconnect the pane is hidden; on connect the ribbon refreshes the
					// comments display.
					oHandler.Show(false);
				}
			}
			catch (Exception ex)
			{
				Logger.Log(ex, LogLevel.Error);
			}
		}

		/// <summary>
		/// Shows the pane and puts the cursor into the new-comment box.
		/// </summary>
		public static void AddComment()
		{
			// The shown flag is set before the ribbon update so that the update sees it; focus
			// moves to the box only if a host exists afterwards.
			NorvoNorCF.Get.Comments.Shown = true;
			Ribbon.UpdateCommentsDisplay();
			CommentsHost oHost = GetHost();
			if (oHost != null)
			{
				oHost.m_textComment.Focus();
			}
		}

		public static void DeleteComment()
		{
			NorvoNorCF.Get.Comments.DeleteComment();
			CommentsHost oHost = GetHost();
			if (oHost != null)
			{
				oHost.LoadComments();
			}
		}

		/// <summary>
		/// Follows the cell selection: selects the thread of the active cell.
		/// </summary>
		public static void OnActivateComment()
		{
			CommentsHost oHost = GetHost();
			// No reload happens while a comment is being typed, because a reload would reset the
			// list selection.
			if (oHost != null && !oHost.m_bAddInProgress)
			{
				oHost.LoadComments();
			}
		}

		/// <summary>
		/// True when the pane can show comments for the active sheet.
		/// </summary>
		public Task<bool> ActivateContext()
		{
			// When inactive, the list is not loaded; either way the returned task is already
			// completed.
			bool bActive = ServerConnectivity.IsConnected(false) && NorvoNorCF.Get.Comments.Enabled;
			if (bActive)
			{
				LoadComments();
			}
			return Task.FromResult(bActive);
		}

		public void OnHide()
		{
			// Hiding drops any unfinished comment and clears the add flag, so cell selection
			// reloads the list again.
			m_bAddInProgress = false;
			m_textComment.Text = "";
		}

		public void ActivateCell(string sCommentId)
		{
			NorvoNorCF.Get.Comments.ActivateCell(sCommentId);
		}

		public UiComment NotifyAddComment(string sCommentMessage)
		{
			UiComment oComment = NorvoNorCF.Get.Comments.InsertComment(sCommentMessage);
			// Cleared once InsertComment returns, whether or not it produced a comment.
			m_bAddInProgress = false;
			LoadComments();
			return oComment;
		}

		public void NotifyAddCommentStarted()
		{
			m_bAddInProgress = true;
		}

		public void NotifyAddCommentCancelled()
		{
			m_bAddInProgress = false;
		}

		public void NotifyDeleteComment(string sId)
		{
			// Deleting works on the active cell, so the comment's cell is selected first.
			ActivateCell(sId);
			NorvoNorCF.Get.Comments.DeleteComment();
			LoadComments();
		}

		public void LoadComments()
		{
			m_listThreadInfos = NorvoNorCF.Get.Comments.GetAllComments();
			CommentThreadInfo oSelected = NorvoNorCF.Get.Comments.GetSelectedComments();
			// FindIndex gives -1 when nothing is selected, and setting SelectedIndex to -1 later
			// clears the list selection.
			int iSelected = m_listThreadInfos.FindIndex(oInfo => oSelected != null && oInfo.m_iID == oSelected.m_iID);
			// A selected thread missing from GetAllComments is appended so it can still be shown
			// and selected; with 3 threads, for example, it lands at index 3.
			if (oSelected != null && iSelected < 0)
			{
				m_listThreadInfos.Add(oSelected);
				iSelected = m_listThreadInfos.Count - 1;
			}
			m_listThreads.Items.Clear();
			// Null summaries appear as empty entries, which keeps the items aligned with
			// m_listThreadInfos.
			m_listThreadInfos.ForEach(oInfo => m_listThreads.Items.Add(oInfo.m_sSummary ?? ""));
			m_listThreads.SelectedIndex = iSelected;
		}

		public void notifyCommentModified(string sCommentId)
		{
			// The change is passed on first, so the rebuilt list reflects it.
			NorvoNorCF.Get.Comments.onCommentModified(sCommentId);
			LoadComments();
		}

		void OnUIAction(Action oAction)
		{
			try
			{
				oAction();
			}
			catch (Exception ex)
			{
				// Exceptions from the list and button handlers are shown to the user instead of
				// escaping the UI event.
				UserNotification.ShowMessage(ex);
			}
		}
	}
}
