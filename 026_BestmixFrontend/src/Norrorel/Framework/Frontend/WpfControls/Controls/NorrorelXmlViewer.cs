using System.Windows;
using System.Windows.Controls;
using System.Xml;
using System.Xml.Linq;

namespace Norrorel.Framework.Frontend.WpfControls.Controls;

/// <summary>
/// Read-only view of an XML text, indented one element per line. A text that is no XML is shown
/// as it is.
/// </summary>
public class NorrorelXmlViewer : TextBox
{
    private string _xmlString;

    public NorrorelXmlViewer()
    {
        IsReadOnly = true;
        VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
        HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
        TextWrapping = TextWrapping.NoWrap;
    }

    public string XmlString
    {
        get => _xmlString;
        set
        {
            _xmlString = value;
            Text = Indent(value);
        }
    }

    private static string Indent(string xml)
    {
        if (string.IsNullOrWhiteSpace(xml))
            return xml;
        try
        {
            return XDocument.Parse(xml).ToString();
        }
        catch (XmlException)
        {
            return xml;
        }
    }
}
