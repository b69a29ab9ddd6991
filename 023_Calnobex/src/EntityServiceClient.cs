#pragma warning disable 1591

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class EntityServiceClient : System.ServiceModel.ClientBase<IEntityService>, IEntityService {
        
        public EntityServiceClient() {
        }
        
        public EntityServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public Calnobex.Exess.Services.SearchEntitiesResult SearchEntities(Calnobex.Exess.Services.SearchEntitiesParams searchEntitiesParams) {
            return base.Channel.SearchEntities(searchEntitiesParams);
        }
        
        public System.Threading.Tasks.Task<Calnobex.Exess.Services.SearchEntitiesResult> SearchEntitiesAsync(Calnobex.Exess.Services.SearchEntitiesParams searchEntitiesParams) {
            return base.Channel.SearchEntitiesAsync(searchEntitiesParams);
        }
        
        public Calnobex.Exess.Services.CreateOrUpdateEntitiesResult CreateOrUpdateEntities(Calnobex.Exess.Services.CreateOrUpdateEntitiesParams createOrUpdateEntitiesParams) {
            return base.Channel.CreateOrUpdateEntities(createOrUpdateEntitiesParams);
        }
        
        public System.Threading.Tasks.Task<Calnobex.Exess.Services.CreateOrUpdateEntitiesResult> CreateOrUpdateEntitiesAsync(Calnobex.Exess.Services.CreateOrUpdateEntitiesParams createOrUpdateEntitiesParams) {
            return base.Channel.CreateOrUpdateEntitiesAsync(createOrUpdateEntitiesParams);
        }
        
        public Calnobex.Exess.Services.Report GenerateReport(Calnobex.Exess.Services.GenerateReportParams generateReportParams) {
            return base.Channel.GenerateReport(generateReportParams);
        }
        
        public System.Threading.Tasks.Task<Calnobex.Exess.Services.Report> GenerateReportAsync(Calnobex.Exess.Services.GenerateReportParams generateReportParams) {
            return base.Channel.GenerateReportAsync(generateReportParams);
        }
        
        public byte[] ExportToXml(Calnobex.Exess.Services.ExportToXmlParams exportToXmlParams) {
            return base.Channel.ExportToXml(exportToXmlParams);
        }
        
        public System.Threading.Tasks.Task<byte[]> ExportToXmlAsync(Calnobex.Exess.Services.ExportToXmlParams exportToXmlParams) {
            return base.Channel.ExportToXmlAsync(exportToXmlParams);
        }
        
        public string[] GetPossibleEntityTextFieldValues(Calnobex.Exess.Services.GetPossibleEntityTextFieldValuesParams getPossibleEntityTextFieldValuesParams) {
            return base.Channel.GetPossibleEntityTextFieldValues(getPossibleEntityTextFieldValuesParams);
        }
        
        public System.Threading.Tasks.Task<string[]> GetPossibleEntityTextFieldValuesAsync(Calnobex.Exess.Services.GetPossibleEntityTextFieldValuesParams getPossibleEntityTextFieldValuesParams) {
            return base.Channel.GetPossibleEntityTextFieldValuesAsync(getPossibleEntityTextFieldValuesParams);
        }
        
        public Calnobex.Exess.Services.CanDeleteEntitiesResult CanDeleteEntities(Calnobex.Exess.Services.CanDeleteEntitiesParams canDeleteEntitiesParams) {
            return base.Channel.CanDeleteEntities(canDeleteEntitiesParams);
        }
        
        public System.Threading.Tasks.Task<Calnobex.Exess.Services.CanDeleteEntitiesResult> CanDeleteEntitiesAsync(Calnobex.Exess.Services.CanDeleteEntitiesParams canDeleteEntitiesParams) {
            return base.Channel.CanDeleteEntitiesAsync(canDeleteEntitiesParams);
        }
        
        public void DeleteEntities(Calnobex.Exess.Services.DeleteEntitiesParams deleteEntitiesParams) {
            base.Channel.DeleteEntities(deleteEntitiesParams);
        }
        
        public System.Threading.Tasks.Task DeleteEntitiesAsync(Calnobex.Exess.Services.DeleteEntitiesParams deleteEntitiesParams) {
            return base.Channel.DeleteEntitiesAsync(deleteEntitiesParams);
        }
        
        public void GenerateReportSets(Calnobex.Exess.Services.GenerateReportSetsParams generateReportSetsParams) {
            base.Channel.GenerateReportSets(generateReportSetsParams);
        }
        
        public System.Threading.Tasks.Task GenerateReportSetsAsync(Calnobex.Exess.Services.GenerateReportSetsParams generateReportSetsParams) {
            return base.Channel.GenerateReportSetsAsync(generateReportSetsParams);
        }
        
        public Calnobex.Exess.Services.GenerateReportSetsResult GenerateReportSetsWithResponse(Calnobex.Exess.Services.GenerateReportSetsParams generateReportSetsParams) {
            return base.Channel.GenerateReportSetsWithResponse(generateReportSetsParams);
        }
        
        public System.Threading.Tasks.Task<Calnobex.Exess.Services.GenerateReportSetsResult> GenerateReportSetsWithResponseAsync(Calnobex.Exess.Services.GenerateReportSetsParams generateReportSetsParams) {
            return base.Channel.GenerateReportSetsWithResponseAsync(generateReportSetsParams);
        }
        
        public Calnobex.Exess.Services.IndexFieldsResult IndexFields(Calnobex.Exess.Services.IndexFieldsParams indexFieldParams) {
            return base.Channel.IndexFields(indexFieldParams);
        }
        
        public System.Threading.Tasks.Task<Calnobex.Exess.Services.IndexFieldsResult> IndexFieldsAsync(Calnobex.Exess.Services.IndexFieldsParams indexFieldParams) {
            return base.Channel.IndexFieldsAsync(indexFieldParams);
        }
        
        public Calnobex.Exess.Services.GetFieldsResult GetFields(Calnobex.Exess.Services.GetFieldsParams getFieldsParams) {
            return base.Channel.GetFields(getFieldsParams);
        }
        
        public System.Threading.Tasks.Task<Calnobex.Exess.Services.GetFieldsResult> GetFieldsAsync(Calnobex.Exess.Services.GetFieldsParams getFieldsParams) {
            return base.Channel.GetFieldsAsync(getFieldsParams);
        }
        
        public Calnobex.Exess.Services.GetEntityChangeLogResult GetChangeLogEntries(Calnobex.Exess.Services.GetEntityChangeLogParams getEntityChangeLogParams) {
            return base.Channel.GetChangeLogEntries(getEntityChangeLogParams);
        }
        
        public System.Threading.Tasks.Task<Calnobex.Exess.Services.GetEntityChangeLogResult> GetChangeLogEntriesAsync(Calnobex.Exess.Services.GetEntityChangeLogParams getEntityChangeLogParams) {
            return base.Channel.GetChangeLogEntriesAsync(getEntityChangeLogParams);
        }
        
        public Calnobex.Exess.Services.ImportExessXmlResult ImportExessEntityXml(Calnobex.Exess.Services.ImportExessXmlParams importExessXmlParams) {
            return base.Channel.ImportExessEntityXml(importExessXmlParams);
        }
        
        public System.Threading.Tasks.Task<Calnobex.Exess.Services.ImportExessXmlResult> ImportExessEntityXmlAsync(Calnobex.Exess.Services.ImportExessXmlParams importExessXmlParams) {
            return base.Channel.ImportExessEntityXmlAsync(importExessXmlParams);
        }
    }
#pragma warning restore 1591
