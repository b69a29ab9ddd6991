#pragma warning disable 1591

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class ProductServiceClient : System.ServiceModel.ClientBase<IProductService>, IProductService {
        
        public ProductServiceClient() {
        }
        
        public ProductServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public void SetTransportData(Calnobex.Exess.Services.SetTransportDataParams setTransportDataParams) {
            base.Channel.SetTransportData(setTransportDataParams);
        }
        
        public System.Threading.Tasks.Task SetTransportDataAsync(Calnobex.Exess.Services.SetTransportDataParams setTransportDataParams) {
            return base.Channel.SetTransportDataAsync(setTransportDataParams);
        }
        
        public Calnobex.Exess.Services.ApplyBlocksResult ApplyBlocks(Calnobex.Exess.Services.ApplyBlocksParams applyBlocksParams) {
            return base.Channel.ApplyBlocks(applyBlocksParams);
        }
        
        public System.Threading.Tasks.Task<Calnobex.Exess.Services.ApplyBlocksResult> ApplyBlocksAsync(Calnobex.Exess.Services.ApplyBlocksParams applyBlocksParams) {
            return base.Channel.ApplyBlocksAsync(applyBlocksParams);
        }
        
        public Calnobex.Exess.Services.CalculateGhsClassificationResult CalculateGhsClassification(Calnobex.Exess.Services.CalculateGhsClassificationParams calculateGhsClassificationParams) {
            return base.Channel.CalculateGhsClassification(calculateGhsClassificationParams);
        }
        
        public System.Threading.Tasks.Task<Calnobex.Exess.Services.CalculateGhsClassificationResult> CalculateGhsClassificationAsync(Calnobex.Exess.Services.CalculateGhsClassificationParams calculateGhsClassificationParams) {
            return base.Channel.CalculateGhsClassificationAsync(calculateGhsClassificationParams);
        }
        
        public Calnobex.Exess.Services.GenerateGhsCalculationReportResult GenerateGhsCalculationReport(Calnobex.Exess.Services.GenerateGhsCalculationReportParams generateGhsCalculationReportParams) {
            return base.Channel.GenerateGhsCalculationReport(generateGhsCalculationReportParams);
        }
        
        public System.Threading.Tasks.Task<Calnobex.Exess.Services.GenerateGhsCalculationReportResult> GenerateGhsCalculationReportAsync(Calnobex.Exess.Services.GenerateGhsCalculationReportParams generateGhsCalculationReportParams) {
            return base.Channel.GenerateGhsCalculationReportAsync(generateGhsCalculationReportParams);
        }
        
        public Calnobex.Exess.Services.GetInheritFromResult GetInheritFrom(Calnobex.Exess.Services.GetInheritFromParams getInheritFromParams) {
            return base.Channel.GetInheritFrom(getInheritFromParams);
        }
        
        public System.Threading.Tasks.Task<Calnobex.Exess.Services.GetInheritFromResult> GetInheritFromAsync(Calnobex.Exess.Services.GetInheritFromParams getInheritFromParams) {
            return base.Channel.GetInheritFromAsync(getInheritFromParams);
        }
        
        public Calnobex.Exess.Services.UpdateInheritanceResult UpdateInheritance(Calnobex.Exess.Services.UpdateInheritanceParams updateInheritanceParams) {
            return base.Channel.UpdateInheritance(updateInheritanceParams);
        }
        
        public System.Threading.Tasks.Task<Calnobex.Exess.Services.UpdateInheritanceResult> UpdateInheritanceAsync(Calnobex.Exess.Services.UpdateInheritanceParams updateInheritanceParams) {
            return base.Channel.UpdateInheritanceAsync(updateInheritanceParams);
        }
        
        public Calnobex.Exess.Services.SearchProductLibraryMatchResult SearchProductLibraryMatch(Calnobex.Exess.Services.SearchProductLibraryMatchParams searchProductLibraryMatchParams) {
            return base.Channel.SearchProductLibraryMatch(searchProductLibraryMatchParams);
        }
        
        public System.Threading.Tasks.Task<Calnobex.Exess.Services.SearchProductLibraryMatchResult> SearchProductLibraryMatchAsync(Calnobex.Exess.Services.SearchProductLibraryMatchParams searchProductLibraryMatchParams) {
            return base.Channel.SearchProductLibraryMatchAsync(searchProductLibraryMatchParams);
        }
        
        public Calnobex.Exess.Services.InheritFromProductLibraryResult InheritFromProductLibrary(Calnobex.Exess.Services.InheritFromProductLibraryParams inheritFromProductLibraryParams) {
            return base.Channel.InheritFromProductLibrary(inheritFromProductLibraryParams);
        }
        
        public System.Threading.Tasks.Task<Calnobex.Exess.Services.InheritFromProductLibraryResult> InheritFromProductLibraryAsync(Calnobex.Exess.Services.InheritFromProductLibraryParams inheritFromProductLibraryParams) {
            return base.Channel.InheritFromProductLibraryAsync(inheritFromProductLibraryParams);
        }
        
        public Calnobex.Exess.Services.ImportXmlInterfaceResult ImportXmlInterfaceFile(Calnobex.Exess.Services.ImportXmlInterfaceParams importXmlInterfaceParams) {
            return base.Channel.ImportXmlInterfaceFile(importXmlInterfaceParams);
        }
        
        public System.Threading.Tasks.Task<Calnobex.Exess.Services.ImportXmlInterfaceResult> ImportXmlInterfaceFileAsync(Calnobex.Exess.Services.ImportXmlInterfaceParams importXmlInterfaceParams) {
            return base.Channel.ImportXmlInterfaceFileAsync(importXmlInterfaceParams);
        }
        
        public Calnobex.Exess.Services.ExportXmlInterfaceResult ExportXmlInterfaceFile(Calnobex.Exess.Services.ExportXmlInterfaceParams exportXmlInterfaceParams) {
            return base.Channel.ExportXmlInterfaceFile(exportXmlInterfaceParams);
        }
        
        public System.Threading.Tasks.Task<Calnobex.Exess.Services.ExportXmlInterfaceResult> ExportXmlInterfaceFileAsync(Calnobex.Exess.Services.ExportXmlInterfaceParams exportXmlInterfaceParams) {
            return base.Channel.ExportXmlInterfaceFileAsync(exportXmlInterfaceParams);
        }
        
        public Calnobex.Exess.Services.GetDocumentFromSdsComResult GetDocumentFromSdsCom(Calnobex.Exess.Services.GetDocumentFromSdsComParams getDocumentFromSdsComParams) {
            return base.Channel.GetDocumentFromSdsCom(getDocumentFromSdsComParams);
        }
        
        public System.Threading.Tasks.Task<Calnobex.Exess.Services.GetDocumentFromSdsComResult> GetDocumentFromSdsComAsync(Calnobex.Exess.Services.GetDocumentFromSdsComParams getDocumentFromSdsComParams) {
            return base.Channel.GetDocumentFromSdsComAsync(getDocumentFromSdsComParams);
        }

        public Calnobex.Exess.Services.CalculateRsaResult CalculateRsa(Calnobex.Exess.Services.CalculateRsaParams calculateRsaParams) {
            return base.Channel.CalculateRsa(calculateRsaParams);
        }

        public System.Threading.Tasks.Task<Calnobex.Exess.Services.CalculateRsaResult> CalculateRsaAsync(Calnobex.Exess.Services.CalculateRsaParams calculateRsaParams) {
            return base.Channel.CalculateRsaAsync(calculateRsaParams);
        }

        public Calnobex.Exess.Services.CalculateIfraMaxLevelResult CalculateIfraMaxLevel(Calnobex.Exess.Services.CalculateIfraMaxLevelParams calculateIfraMaxLevelParams) {
            return base.Channel.CalculateIfraMaxLevel(calculateIfraMaxLevelParams);
        }

        public System.Threading.Tasks.Task<Calnobex.Exess.Services.CalculateIfraMaxLevelResult> CalculateIfraMaxLevelAsync(Calnobex.Exess.Services.CalculateIfraMaxLevelParams calculateIfraMaxLevelParams) {
            return base.Channel.CalculateIfraMaxLevelAsync(calculateIfraMaxLevelParams);
        }

        public Calnobex.Exess.Services.GetProductUfiResult GetProductUfi(Calnobex.Exess.Services.GetProductUfiParams getProductUfiParams)
        {
            return base.Channel.GetProductUfi(getProductUfiParams);
        }

        public System.Threading.Tasks.Task<Calnobex.Exess.Services.GetProductUfiResult> GetProductUfiAsync(Calnobex.Exess.Services.GetProductUfiParams getProductUfiParams)
        {
            return base.Channel.GetProductUfiAsync(getProductUfiParams);
        }

    }
#pragma warning restore 1591
