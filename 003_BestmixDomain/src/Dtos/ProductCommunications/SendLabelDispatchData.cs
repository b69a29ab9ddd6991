/*
 * Mutable description of one label dispatch on a communication route. It carries the route
 * identity, layout, label action, XML root and export path, plus label payloads keyed by label id.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace Bestmix.Domain.Dtos.ProductCommunications;

public class SendLabelDispatchData
{
    public int CommunicationRouteId { get; set; }
    public string CommunicationRouteCode { get; set; }
    public string CommunicationRouteDisplayValue { get; set; }
    public int ProductCommunicationId { get; set; }
    public string FileLayoutName { get; set; }
    public string BestmixCommunicationRouteTypeName { get; set; }
    public string LabelActionName { get; set; }
    public XElement XmlRootPlural { get; set; }
    public string ExportLabelFilePath { get; set; }
        
    /// <summary>
    /// Both collections start empty rather than null, so entries can be added directly.
    /// </summary>
    public Dictionary<int, LabelData> SendLabelDataByLabelId { get; set; } = new();
    public List<int> ProductIds { get; set; } = new();

    public class LabelData(string prnxData, string xmlData)
    {
        public string PrnxData { get; set; } = prnxData;
        public string XmlData { get; set; } = xmlData;
    }
}
