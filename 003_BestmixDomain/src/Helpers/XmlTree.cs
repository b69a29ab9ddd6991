using System.Xml.Linq;


namespace Bestmix.Domain.Helpers
{
	/// <summary>
	/// this class can be used to build a Xml tree off Xml nodes,where the xml nodes can be 
	/// of format XElement or string
	/// </summary>
	public class XmlTree
	{
		#region variables
		/// <summary>
		/// Stays null when the parameterless constructor is used, so Append and GetConstructedTree
		/// need one of the other constructors first.
		/// </summary>
		private readonly XDocument _xml;
		/// <summary>
		/// Prepended as text by GetConstructedTree, because XDocument.ToString() never writes the
		/// declaration itself.
		/// </summary>
		public const string XmlHeader = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
		#endregion

		#region constructor
		/// <summary>
		/// creates a new instance of type <see cref="XmlTree"/>
		/// </summary>
		public XmlTree()
		{
		}

		/// <summary>
		/// creates a new instance of type <see cref="XmlTree"/>
		/// </summary>
		/// <param name="root">the root element to which the child nodes must be added</param>
		public XmlTree(XElement root)
		{
			_xml = new XDocument();
			// The given element becomes the document root, and every Append adds to it.
			_xml.Add(root);
		}

		/// <summary>
		/// Creates a new instance of type <see cref="XmlTree"/>
		/// </summary>
		/// <param name="exportFilePath">The path of the xml file in which the data to be read exists</param>
		public XmlTree(string exportFilePath)
		{
			_xml = XDocument.Load(exportFilePath);
		}
		#endregion

		#region public methods
		/// <summary>
		/// method gets used to add a new element to the existing tree
		/// </summary>
		/// <param name="xmlNode">a new element to be added</param>
		public void Append(string xmlNode)
		{
			// Throws XmlException when the text is not a single well-formed element.
			var xnode = XElement.Parse(xmlNode);

			// Root is null for a document without a root element, and then adding throws.
			_xml.Root.Add(xnode);
		}

		/// <summary>
		/// method gets used to add a new element to the existing tree
		/// </summary>
		/// <param name="xmlNode">a new element to be added</param>
		public void Append(XElement xmlNode)
		{
			_xml.Root.Add(xmlNode);
		}

		/// <summary>
		/// method gets used to get the tree constructed so far
		/// </summary>
		/// <param name="includeHeader"></param>
		/// <returns>the whole tree as a string</returns>
		public string GetConstructedTree(bool includeHeader)
		{
			if (!includeHeader)
				return _xml.ToString();
			// With no header, _xml.ToString() above already throws on a null document, so only
			// this branch tolerates it.
			string str = _xml?.ToString();
			return XmlHeader + str;
		}
		#endregion
	}
}
