using System;
using System.Xml;

namespace App.Collections
{
	// Reads a SOAP response by paths like "/Envelope/Body/[1]/DATA/[2]/WA": element local names,
	// "[n]" the n-th child element (1-based).
	internal class XmlReaderCursor
	{
		private XmlDocument document = null;
		private XmlElement current = null;

		// Match element names by their local name (no prefix).
		protected bool useLocalNames = true;

		public XmlReaderCursor(string sXml)
		{
			this.Load(sXml);
		}

		protected XmlReaderCursor()
		{
		}

		protected void Load(string sXml)
		{
			this.document = new XmlDocument();
			this.document.XmlResolver = null;
			// Keep the spaces of cell values.
			this.document.PreserveWhitespace = true;
			this.document.LoadXml(sXml);
			this.current = null;
		}

		// Tell whether a path exists.
		public bool HasPath(string sPath)
		{
			return this.Find(sPath) != null;
		}

		// Select the element of a path.
		public void Select(string sPath)
		{
			this.current = this.Find(sPath);
		}

		// Get the child element count of the selected element.
		public int CountChildElements()
		{
			int nCount = 0;

			if ( this.current != null )
			{
				foreach ( XmlNode tNode in this.current.ChildNodes )
				{
					if ( tNode is XmlElement )
						++nCount;
				}
			}

			return nCount;
		}

		// Get the text of the selected element.
		public string GetText()
		{
			return this.current == null ? "" : this.current.InnerText;
		}

		// Get the inner XML of the selected element.
		protected string InnerXml()
		{
			return this.current == null ? "" : this.current.InnerXml;
		}

		private XmlElement Find(string sPath)
		{
			if ( this.document == null )
				return null;

			XmlNode tNode = this.document;

			foreach ( string sStep in sPath.Split('/') )
			{
				if ( sStep.Length == 0 )
					continue;

				int nWanted = 0;
				bool bByIndex = sStep.StartsWith("[") && sStep.EndsWith("]") && int.TryParse(sStep.Substring(1, sStep.Length - 2), out nWanted);
				XmlNode tFound = null;
				int nIndex = 0;

				foreach ( XmlNode tChild in tNode.ChildNodes )
				{
					if ( !(tChild is XmlElement) )
						continue;

					++nIndex;

					if ( bByIndex ? nIndex == nWanted : (this.useLocalNames ? tChild.LocalName : tChild.Name) == sStep )
					{
						tFound = tChild;
						break;
					}
				}

				if ( tFound == null )
					return null;

				tNode = tFound;
			}

			return tNode as XmlElement;
		}
	}

	// Reads a plain XML document whose root element is the table, by paths like "/TABLE/[1]/COL".
	internal class ParamNavigator : XmlReaderCursor
	{
		public ParamNavigator(object tOwner, object tSyncRoot)
		{
		}

		// Match element names by local name (true) or by qualified name.
		public void SetUseLocalNames(bool bLocalNames)
		{
			this.useLocalNames = bLocalNames;
		}

		// Load the XML text.
		public void LoadXml(string sXml)
		{
			this.Load(sXml);
		}

		// Tell whether a path exists.
		public bool PathExists(string sPath)
		{
			return this.HasPath(sPath);
		}

		// Select the element of a path.
		public void SelectPath(string sPath)
		{
			this.Select(sPath);
		}

		// Get the child element count of the selected element.
		public int GetChildCount()
		{
			return this.CountChildElements();
		}

		// Get the text of the selected element.
		public string GetSelectedText()
		{
			return this.GetText();
		}

		// Get the inner XML of the selected element.
		public string GetInnerXml()
		{
			return this.InnerXml();
		}
	}
}
