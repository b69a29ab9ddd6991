#pragma warning disable 1591

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class CommonServiceClient : System.ServiceModel.ClientBase<ICommonService>, ICommonService {
        
        public CommonServiceClient() {
        }
        
        public CommonServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }

        public Calnobex.Exess.Services.ListItem[] SearchListItems(Calnobex.Exess.Services.SearchListItemsParams searchListItemsParams)
        {
            return base.Channel.SearchListItems(searchListItemsParams);
        }

        public System.Threading.Tasks.Task<Calnobex.Exess.Services.ListItem[]> SearchListItemsAsync(Calnobex.Exess.Services.SearchListItemsParams searchListItemsParams)
        {
            return base.Channel.SearchListItemsAsync(searchListItemsParams);
        }

        public byte[] GetFileByPath(Calnobex.Exess.Services.GetFileByPathParams getDocByPathParams) {
            return base.Channel.GetFileByPath(getDocByPathParams);
        }
        
        public System.Threading.Tasks.Task<byte[]> GetFileByPathAsync(Calnobex.Exess.Services.GetFileByPathParams getDocByPathParams) {
            return base.Channel.GetFileByPathAsync(getDocByPathParams);
        }
        
        public byte[] GetFileByAttachmentId(Calnobex.Exess.Services.GetFileByAttachmentIdParams getDocByAttachmentIdParams) {
            return base.Channel.GetFileByAttachmentId(getDocByAttachmentIdParams);
        }
        
        public System.Threading.Tasks.Task<byte[]> GetFileByAttachmentIdAsync(Calnobex.Exess.Services.GetFileByAttachmentIdParams getDocByAttachmentIdParams) {
            return base.Channel.GetFileByAttachmentIdAsync(getDocByAttachmentIdParams);
        }
        
        public Calnobex.Exess.Services.TranslationValue[] GetTranslations(Calnobex.Exess.Services.GetTranslationsParams getTranslationsParams) {
            return base.Channel.GetTranslations(getTranslationsParams);
        }
        
        public System.Threading.Tasks.Task<Calnobex.Exess.Services.TranslationValue[]> GetTranslationsAsync(Calnobex.Exess.Services.GetTranslationsParams getTranslationsParams) {
            return base.Channel.GetTranslationsAsync(getTranslationsParams);
        }
        
        public Calnobex.Exess.Services.Language[] GetLanguages(Calnobex.Exess.Services.GetLanguagesParams getLanguagesParams) {
            return base.Channel.GetLanguages(getLanguagesParams);
        }
        
        public System.Threading.Tasks.Task<Calnobex.Exess.Services.Language[]> GetLanguagesAsync(Calnobex.Exess.Services.GetLanguagesParams getLanguagesParams) {
            return base.Channel.GetLanguagesAsync(getLanguagesParams);
        }
        
        public Calnobex.Exess.Services.ReportTemplate[] GetReportTemplates(Calnobex.Exess.Services.GetReportTemplatesParams getReportTemplatesParams) {
            return base.Channel.GetReportTemplates(getReportTemplatesParams);
        }
        
        public System.Threading.Tasks.Task<Calnobex.Exess.Services.ReportTemplate[]> GetReportTemplatesAsync(Calnobex.Exess.Services.GetReportTemplatesParams getReportTemplatesParams) {
            return base.Channel.GetReportTemplatesAsync(getReportTemplatesParams);
        }
        
        public Calnobex.Exess.Services.ReportPreset[] GetReportPresets(Calnobex.Exess.Services.GetReportPresetsParams getReportPresetsParams) {
            return base.Channel.GetReportPresets(getReportPresetsParams);
        }
        
        public System.Threading.Tasks.Task<Calnobex.Exess.Services.ReportPreset[]> GetReportPresetsAsync(Calnobex.Exess.Services.GetReportPresetsParams getReportPresetsParams) {
            return base.Channel.GetReportPresetsAsync(getReportPresetsParams);
        }
        
        public Calnobex.Exess.Services.Unit[] GetUnits(Calnobex.Exess.Services.GetUnitsParams getUnitsParams) {
            return base.Channel.GetUnits(getUnitsParams);
        }
        
        public System.Threading.Tasks.Task<Calnobex.Exess.Services.Unit[]> GetUnitsAsync(Calnobex.Exess.Services.GetUnitsParams getUnitsParams) {
            return base.Channel.GetUnitsAsync(getUnitsParams);
        }
        
        public decimal ConvertTo(Calnobex.Exess.Services.ConvertToParams convertToParams) {
            return base.Channel.ConvertTo(convertToParams);
        }
        
        public System.Threading.Tasks.Task<decimal> ConvertToAsync(Calnobex.Exess.Services.ConvertToParams convertToParams) {
            return base.Channel.ConvertToAsync(convertToParams);
        }
        
        public int GetSequenceNextValue(Calnobex.Exess.Services.GetSequenceNextValueParams getSequenceNextValueParams) {
            return base.Channel.GetSequenceNextValue(getSequenceNextValueParams);
        }
        
        public System.Threading.Tasks.Task<int> GetSequenceNextValueAsync(Calnobex.Exess.Services.GetSequenceNextValueParams getSequenceNextValueParams) {
            return base.Channel.GetSequenceNextValueAsync(getSequenceNextValueParams);
        }
        
        public void SendMail(Calnobex.Exess.Services.SendMailParams sendMailParams) {
            base.Channel.SendMail(sendMailParams);
        }
        
        public System.Threading.Tasks.Task SendMailAsync(Calnobex.Exess.Services.SendMailParams sendMailParams) {
            return base.Channel.SendMailAsync(sendMailParams);
        }
        
        public Calnobex.Exess.Services.GetGhsClassificationsResult GetGhsClassifications(Calnobex.Exess.Services.GetGhsClassificationsParams getGhsClassificationsResult) {
            return base.Channel.GetGhsClassifications(getGhsClassificationsResult);
        }
        
        public System.Threading.Tasks.Task<Calnobex.Exess.Services.GetGhsClassificationsResult> GetGhsClassificationsAsync(Calnobex.Exess.Services.GetGhsClassificationsParams getGhsClassificationsResult) {
            return base.Channel.GetGhsClassificationsAsync(getGhsClassificationsResult);
        }
        
        public Calnobex.Exess.Services.ImportExessXmlResult ImportExessXml(Calnobex.Exess.Services.ImportExessXmlParams importExessXmlParams) {
            return base.Channel.ImportExessXml(importExessXmlParams);
        }
        
        public System.Threading.Tasks.Task<Calnobex.Exess.Services.ImportExessXmlResult> ImportExessXmlAsync(Calnobex.Exess.Services.ImportExessXmlParams importExessXmlParams) {
            return base.Channel.ImportExessXmlAsync(importExessXmlParams);
        }

        public Calnobex.Exess.Services.ExecuteWorkflowResult ExecuteWorkflow(Calnobex.Exess.Services.ExecuteWorkflowParams executeWorkflowParams)
        {
            return base.Channel.ExecuteWorkflow(executeWorkflowParams);
        }

        public System.Threading.Tasks.Task<Calnobex.Exess.Services.ExecuteWorkflowResult> ExecuteWorkflowAsync(Calnobex.Exess.Services.ExecuteWorkflowParams executeWorkflowParams)
        {
            return base.Channel.ExecuteWorkflowAsync(executeWorkflowParams);
        }
    }
#pragma warning restore 1591
