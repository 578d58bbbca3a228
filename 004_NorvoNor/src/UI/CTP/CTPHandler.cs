/*
 * Keeps a static registry with one handler per content type and shows or hides each handler's
 * custom task pane. InitContent must register a type before GetCTP returns anything but null for
 * it. When IsSDI is true, each document window gets its own pane, keyed by the value from
 * GetWindowHWND, and the single content control is moved between them. Otherwise one pane is
 * created lazily and reused. The static OnWindowActivate and OnWindowDeactivate methods pass
 * window events on to every registered handler.
 */
using Microsoft.Office.Tools;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace NorvoNor.UI.CTP
{
	public class CTPHandler
	{
		public enum ContentTypes
		{ 
			TASK_LIST,
			COMMENTS
		}

		CustomTaskPane m_oActiveCTP;

		CTPContainer.CTPContent m_oCTPContent;

		/// <summary>
		/// Static, so it is shared by all callers; the first InitContent call for a type decides
		/// that type's handler.
		/// </summary>
		static Dictionary<ContentTypes, CTPHandler> m_mapHandlers = new Dictionary<ContentTypes, CTPHandler>();
		/// <summary>
		/// Used only in SDI mode: one pane per window, keyed by the window handle value.
		/// </summary>
		Dictionary<int, CustomTaskPane> m_mapCTPs = new Dictionary<int, CustomTaskPane>();

		/// <summary>
		/// Requested visibility; window activation applies it to whichever pane becomes active.
		/// </summary>
		bool m_bVisible;

		string m_sTitle;
		/// <summary>
		/// The default of -1, or any value of zero or less, leaves the pane's width untouched.
		/// </summary>
		int m_iMinWidth;

		public CTPHandler()
		{		
		}

		private static bool IsSDI()
		{
			return NeonGlobals.IsExcelSDI2013AndAbove();
		}	

		public static CTPHandler GetCTP( ContentTypes eType )
		{
			CTPHandler oHandler = null;
			if(m_mapHandlers.ContainsKey(eType))
			{
				oHandler = m_mapHandlers[eType];
			}
			return oHandler;
		}

		public UserControl GetContent()
		{
			return this.m_oCTPContent.Content;
		}

		public static void InitContent(CTPContainer.CTPContent.CreateCTPContent delegateCreateCTPContent, ContentTypes eType, string sTitle, int iMinWidth = -1)
		{
			// A repeated InitContent call for a registered type is ignored, so its delegate, title
			// and width are dropped.
			if (m_mapHandlers.ContainsKey(eType))
			{
				CTPHandler oControl = m_mapHandlers[eType];
				return;
			}
			CTPHandler oHandler = new CTPHandler();
			// COMMENTS gets the subclass so that its OnHide override and ActivateContext are used;
			// every other type gets the base handler.
			if( eType == ContentTypes.COMMENTS)
			{
				oHandler = new CommentsCTPHandler();							
			}	
			oHandler.m_oCTPContent = new CTPContainer.CTPContent(delegateCreateCTPContent);
			oHandler.m_sTitle = sTitle;
			oHandler.m_iMinWidth = iMinWidth;
			m_mapHandlers.Add(eType, oHandler);
		}

		public bool IsVisible()
		{
			return this.m_bVisible;
		}

		public void Show(bool bShow)
		{
			try
			{
				// Returning early keeps repeated Show(true) calls from showing or re-creating the
				// pane again.
				if (this.m_bVisible == bShow)
				{
					return;
				}
				this.m_bVisible = bShow;
				if (this.m_bVisible)
				{
					// In SDI mode, showing reuses the activation path, so the pane is the one
					// belonging to the active document's window.
					if (IsSDI())
					{
						this.OnWindowActivateEx();
					}
					else
					{
						// If there is no active ctp create a new one						
						if (this.m_oActiveCTP.IsNull())
						{
							CheckCTPContent();
							m_oActiveCTP = CreateNewCTP();
						}						
						m_oActiveCTP.Visible = true;
					}
				}
				else
				{
					if (IsSDI())
					{
						this.OnWindowDeactivateEx();
					}
					else if (this.m_oActiveCTP.NotNull())
					{
						m_oActiveCTP.Visible = false;
					}
					// Runs after hiding in both modes, so subclasses can react to the pane
					// closing.
					this.OnHide();
				}
			}
			catch (Exception ex)
			{
				Logger.Log(ex, LogLevel.Error);
			}
		}

		CustomTaskPane CreateNewCTP()
		{
			CTPContainer oContainer = new CTPContainer(m_oCTPContent);
			CustomTaskPane ctpNew = NorvoNorCF.Get.CustomTaskPanes.Add(oContainer, this.m_sTitle);
			if(this.m_iMinWidth > 0)
			{
				int iMinWidth = this.m_iMinWidth;
				if (WebBrowserEx.GetScale() > 100)
				{
					// Scales only above 100; for example, a minimum of 300 at a scale of 150 gives
					// 300*150/100 = 450.
					iMinWidth = iMinWidth * WebBrowserEx.GetScale() / 100;
				}
				ctpNew.Width = iMinWidth;
			}
			return ctpNew;
		}

		public virtual void OnHide()
		{
		}

		void CheckCTPContent()
		{
			if( this.m_oCTPContent == null )
			{
				throw new Exception("CheckCTPContent() - m_oCTPContent == null");
			}
		}

		public static void OnWindowActivate(object oWindow = null)
		{
			foreach (CTPHandler oHandler in m_mapHandlers.Values)
			{
				oHandler.OnWindowActivateEx(oWindow);
			}
		}

		void OnWindowActivateEx(object oWindow = null)
		{
			try
			{
				// Does nothing for uninitialised handlers or outside SDI mode, so the static
				// fan-out has no effect there.
				if (m_oCTPContent == null || !IsSDI())
				{
					return;
				}
				if (oWindow == null)
				{
					oWindow = NorvoNorCF.Get.GetDocumentWindow(NorvoNorCF.Get.ActiveDocument);
				}				
				int iHashCode = NorvoNorCF.Get.GetWindowHWND(oWindow);
				CheckCTPContent();
				CustomTaskPane oCTP = null;
				if (m_mapCTPs.ContainsKey(iHashCode))
				{					
					oCTP = m_mapCTPs[iHashCode];
					((CTPContainer)oCTP.Control).AttachContent(m_oCTPContent);
				}
				else
				{
					oCTP = CreateNewCTP();
					m_mapCTPs.Add(iHashCode, oCTP);
				}
				// Close the previous CTP		
				if (this.m_oActiveCTP.NotNull())
				{
					this.m_oActiveCTP.Visible = false;
				}
				this.m_oActiveCTP = oCTP;
				// A pane activated while the handler is hidden is created or selected but stays
				// hidden.
				this.m_oActiveCTP.Visible = m_bVisible;
			}
			catch (Exception ex)
			{
				Logger.Log(ex, LogLevel.Error);
			}

		}


		public static void OnWindowDeactivate(object oWindow = null)
		{
			foreach (CTPHandler oHandler in m_mapHandlers.Values)
			{
				oHandler.OnWindowDeactivateEx(oWindow);
			}
		}

		void OnWindowDeactivateEx(object oWindow = null)
		{
			try
			{
				if (m_oCTPContent == null || !IsSDI())
				{
					return;
				}

				if (oWindow == null)
				{
					oWindow = NorvoNorCF.Get.GetDocumentWindow(NorvoNorCF.Get.ActiveDocument);
				}				
				int iHashCode = NorvoNorCF.Get.GetWindowHWND(oWindow);
				CustomTaskPane oCustomTaskPane = null;
				if (m_mapCTPs.ContainsKey(iHashCode))
				{
					oCustomTaskPane = m_mapCTPs[iHashCode];
				}
				// A window with no pane from this handler is left alone.
				if (oCustomTaskPane.IsNull())
				{
					return;
				}
				// Detaching frees the shared content so the next window's container can take it.
				m_oCTPContent.Content.Parent = null;
				oCustomTaskPane.Visible = false;
				// Clearing this stops the next activation from hiding a pane that is already
				// hidden.
				this.m_oActiveCTP = null;
			}
			catch (Exception ex)
			{
				Logger.Log(ex, LogLevel.Error);
			}
		}

	}
}
