using System.Windows.Forms;

namespace NorvoNor.UI.CTP
{
	/// <summary>
	/// The control placed in a task pane; it shows the one shared content control, which moves
	/// between the panes of the workbook windows.
	/// </summary>
	public class CTPContainer : UserControl
	{
		/// <summary>
		/// Creates the content control on first use and keeps it.
		/// </summary>
		public class CTPContent
		{
			public delegate UserControl CreateCTPContent();

			CreateCTPContent m_delegateCreateCTPContent;
			UserControl m_oContent;

			public CTPContent(CreateCTPContent delegateCreateCTPContent)
			{
				m_delegateCreateCTPContent = delegateCreateCTPContent;
			}

			public UserControl Content
			{
				get
				{
					if (m_oContent == null)
					{
						m_oContent = m_delegateCreateCTPContent();
						m_oContent.Dock = DockStyle.Fill;
					}
					return m_oContent;
				}
			}
		}

		public CTPContainer(CTPContent oContent)
		{
			AttachContent(oContent);
		}

		public void AttachContent(CTPContent oContent)
		{
			oContent.Content.Parent = this;
		}
	}
}
