using System.Collections.Generic;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.FunctionArguments.ImportExport;

namespace Bestmix.Domain.Dtos.ProductCommunications
{
    /// <summary>
    /// 
    /// "CommunicationRouteId" : int
    /// "ProductData" : string
    /// "CommunicationStatus" : string
    /// "ProductId": int
    /// "ExportFilePath": string
    /// "ProductCommunicationId : int
    /// "IsMainProduct": bool
    /// Pour agréger les données à exporter s'il y a plusieurs produits dans la même valeur obtenue via GetProductsData
    /// </summary>
    public class ProductsDataDTO
    {
        /// <summary>
        /// The route is fixed at construction, unlike the other members, which callers may update.
        /// </summary>
        public int CommunicationRouteId { get; }
        public string ProductData { get; set; }
        public string CommunicationStatusName { get; set; }
        public int ProductId { get; set; }
        public string ExportFilePath { get; set; }
        public int ProductCommunicationId { get; set; }
        public bool IsMainProduct { get; set; }
        public bool IsForBestmixConnect { get; set; }
        public List<ImportExportLog> BestmixConnectLogs { get; set; }

        /// <summary>
        /// The status always starts as NotSent, whatever the other arguments are. productsData is
        /// stored in ProductData, and bestmixConnectLogs stays null when omitted.
        /// </summary>
        public ProductsDataDTO(int communicationRouteId, string productsData, int productId, string exportFilePath,
            int productCommunicationId, bool isMainProduct, bool isForBestmixConnect, List<ImportExportLog> bestmixConnectLogs = null)
        {
            CommunicationRouteId = communicationRouteId;
            ProductData = productsData;
            ProductId = productId;
            CommunicationStatusName = BestmixProductCommunicationStatus.NotSent.Name;
            ExportFilePath = exportFilePath;
            ProductCommunicationId = productCommunicationId;
            IsMainProduct = isMainProduct;
            IsForBestmixConnect = isForBestmixConnect;
            BestmixConnectLogs = bestmixConnectLogs;
        }
    }
}
