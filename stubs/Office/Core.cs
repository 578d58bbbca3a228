// Stand-in for the Office core interop (Microsoft.Office.Core, Extensibility): Office is not on these
// machines. Only the members that the project's code calls are here; the collections keep in memory
// what is written to them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Office.Core
{
	public enum MsoTriState { msoTrue = -1, msoCTrue = 1 }
	public enum MsoScaleFrom { msoScaleFromTopLeft = 0 }
	public enum MsoShapeType { msoChart = 3, msoPicture = 13 }
	public enum MsoColorType { msoColorTypeRGB = 1, msoColorTypeScheme = 2 }
	public enum MsoDocProperties { msoPropertyTypeString = 4 }
	public enum MsoChartElementType { msoElementChartTitleNone = 0 }

	public partial interface IRibbonUI
	{
		void InvalidateControl(string ControlID);
		void ActivateTab(string ControlID);
	}

	public partial interface IRibbonControl
	{
		string Id { get; }
	}

	public partial interface IRibbonExtensibility
	{
		string GetCustomUI(string RibbonID);
	}

	public partial class COMAddIn
	{
		internal COMAddIn(string sProgId)
		{
			ProgId = sProgId;
		}

		public string ProgId { get; }
		public bool Connect { get; set; }
		public object Object { get; set; }
	}

	/// <summary>The host adds the add-ins; Item finds one by its ProgId or 1-based index.</summary>
	public partial class COMAddIns : IEnumerable
	{
		private readonly List<COMAddIn> m_arAddIns = new List<COMAddIn>();

		public COMAddIn Add(string sProgId)
		{
			COMAddIn oAddIn = new COMAddIn(sProgId);
			m_arAddIns.Add(oAddIn);
			return oAddIn;
		}

		public COMAddIn Item(ref object Index)
		{
			return Item(Index);
		}

		public COMAddIn Item(object Index)
		{
			if (Index is string sProgId)
			{
				// An unknown ProgId gives null in this stub, unlike Office, which throws a COM
				// exception.
				return m_arAddIns.FirstOrDefault(a => string.Equals(a.ProgId, sProgId, StringComparison.OrdinalIgnoreCase));
			}
			return m_arAddIns[Convert.ToInt32(Index) - 1];
		}

		/// <summary>
		/// This stub does nothing here, while Office rereads the registered add-ins into the
		/// collection.
		/// </summary>
		public void Update()
		{
		}

		public IEnumerator GetEnumerator() => m_arAddIns.GetEnumerator();
	}

	public partial class CustomXMLPart
	{
		private readonly CustomXMLParts m_oParts;

		internal CustomXMLPart(CustomXMLParts oParts, string sXML, string sId = null)
		{
			m_oParts = oParts;
			XML = sXML;
			Id = sId ?? "{" + Guid.NewGuid().ToString().ToUpperInvariant() + "}";
		}

		public string Id { get; }
		public string XML { get; }

		public void Delete() => m_oParts.m_arParts.Remove(this);
	}

	public partial class CustomXMLParts : IEnumerable
	{
		internal readonly List<CustomXMLPart> m_arParts = new List<CustomXMLPart>();

		public CustomXMLPart Add(string XML = null)
		{
			CustomXMLPart oPart = new CustomXMLPart(this, XML);
			m_arParts.Add(oPart);
			return oPart;
		}

		public CustomXMLPart SelectByID(string Id) => m_arParts.FirstOrDefault(p => p.Id == Id);

		public IEnumerator GetEnumerator() => m_arParts.GetEnumerator();
	}

	public partial class DocumentProperty
	{
		private readonly DocumentProperties m_oProperties;

		internal DocumentProperty(DocumentProperties oProperties, string sName, object oValue)
		{
			m_oProperties = oProperties;
			Name = sName;
			Value = oValue;
		}

		public string Name { get; set; }
		public dynamic Value { get; set; }

		public void Delete() => m_oProperties.m_arProperties.Remove(this);
	}

	public partial class DocumentProperties : IEnumerable
	{
		internal readonly List<DocumentProperty> m_arProperties = new List<DocumentProperty>();

		public DocumentProperty Add(string Name, bool LinkToContent, object Type = null, object Value = null, object LinkSource = null)
		{
			DocumentProperty oProperty = new DocumentProperty(this, Name, Value);
			m_arProperties.Add(oProperty);
			return oProperty;
		}

		public IEnumerator GetEnumerator() => m_arProperties.GetEnumerator();
	}
}

namespace Extensibility
{
	public enum ext_ConnectMode { ext_cm_Startup = 1 }
	public enum ext_DisconnectMode { ext_dm_HostShutdown = 0 }

	public partial interface IDTExtensibility2
	{
		void OnConnection(object Application, ext_ConnectMode ConnectMode, object AddInInst, ref Array custom);
		void OnDisconnection(ext_DisconnectMode RemoveMode, ref Array custom);
		void OnAddInsUpdate(ref Array custom);
		void OnStartupComplete(ref Array custom);
		void OnBeginShutdown(ref Array custom);
	}
}
