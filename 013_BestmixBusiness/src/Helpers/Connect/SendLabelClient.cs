/*
 * Sends a label's XML to the label endpoint of a communication route through the inherited
 * PerformApiCall, identifying the label by a domain key built from its code, site, customer when
 * present, and version.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.FunctionArguments.ImportExport;
using Bestmix.Domain.ListObjects;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;

namespace Bestmix.Business.Helpers.Connect
{
    public class SendLabelClient : DataUploaderClient
    {
        public override Encoding Encoder => Encoding.UTF8;


        public override string FileExtension => "xml";

        public SendLabelClient(INorrorelContext context) : base(context) { }

        public Task<DataUploaderRequestStatus> SendLabelToBestmixConnect(ListCommunicationRoute communicationRoute, List<ImportExportLog> logs, Label label, string labelXml)
        {
            // The task from PerformApiCall is returned without awaiting, so callers get the upload
            // status directly.
            return PerformApiCall(new DataUploaderRequestArg(communicationRoute.LabelEndpointCode, labelXml, BestmixDomainType.Label.Name, GetLabelDomainKey(label), logs, BestmixDomainType.CommunicationRoute.Name, communicationRoute.Code));
        }

        private static string GetLabelDomainKey(Label label)
        {
            // A customer id of -1 leaves out the customer part, giving code, site code and version
            // joined by the separator.
            if (label.CustomerId == -1)
                return string.Join(Constants.DOMAINKEYSEPARATOR, label.Code, label.Site.Code, label.Version);

            // Customer is only read on this path, so labels with customer id -1 never access it.
            return string.Join(Constants.DOMAINKEYSEPARATOR, label.Code, label.Site.Code, label.Customer.Code, label.Version);
        }
    }
}
