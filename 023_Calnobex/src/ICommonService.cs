[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.ServiceContractAttribute(ConfigurationName="ICommonService")]
public interface ICommonService
{
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICommonService/SearchListItems", ReplyAction="http://tempuri.org/ICommonService/SearchListItemsResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(www.microsoft.com.practices.EnterpriseLibrary._2007._01.wcf.validation.ValidationFault), Action="http://tempuri.org/ICommonService/SearchListItemsValidationFaultFault", Name="ValidationFault", Namespace="http://www.microsoft.com/practices/EnterpriseLibrary/2007/01/wcf/validation")]
    Calnobex.Exess.Services.ListItem[] SearchListItems(Calnobex.Exess.Services.SearchListItemsParams searchListItemsParams);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICommonService/SearchListItems", ReplyAction="http://tempuri.org/ICommonService/SearchListItemsResponse")]
    System.Threading.Tasks.Task<Calnobex.Exess.Services.ListItem[]> SearchListItemsAsync(Calnobex.Exess.Services.SearchListItemsParams searchListItemsParams);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICommonService/GetFileByPath", ReplyAction="http://tempuri.org/ICommonService/GetFileByPathResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(www.microsoft.com.practices.EnterpriseLibrary._2007._01.wcf.validation.ValidationFault), Action="http://tempuri.org/ICommonService/GetFileByPathValidationFaultFault", Name="ValidationFault", Namespace="http://www.microsoft.com/practices/EnterpriseLibrary/2007/01/wcf/validation")]
    byte[] GetFileByPath(Calnobex.Exess.Services.GetFileByPathParams getDocByPathParams);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICommonService/GetFileByPath", ReplyAction="http://tempuri.org/ICommonService/GetFileByPathResponse")]
    System.Threading.Tasks.Task<byte[]> GetFileByPathAsync(Calnobex.Exess.Services.GetFileByPathParams getDocByPathParams);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICommonService/GetFileByAttachmentId", ReplyAction="http://tempuri.org/ICommonService/GetFileByAttachmentIdResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(www.microsoft.com.practices.EnterpriseLibrary._2007._01.wcf.validation.ValidationFault), Action="http://tempuri.org/ICommonService/GetFileByAttachmentIdValidationFaultFault", Name="ValidationFault", Namespace="http://www.microsoft.com/practices/EnterpriseLibrary/2007/01/wcf/validation")]
    byte[] GetFileByAttachmentId(Calnobex.Exess.Services.GetFileByAttachmentIdParams getDocByAttachmentIdParams);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICommonService/GetFileByAttachmentId", ReplyAction="http://tempuri.org/ICommonService/GetFileByAttachmentIdResponse")]
    System.Threading.Tasks.Task<byte[]> GetFileByAttachmentIdAsync(Calnobex.Exess.Services.GetFileByAttachmentIdParams getDocByAttachmentIdParams);

    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICommonService/GetTranslations", ReplyAction="http://tempuri.org/ICommonService/GetTranslationsResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(www.microsoft.com.practices.EnterpriseLibrary._2007._01.wcf.validation.ValidationFault), Action="http://tempuri.org/ICommonService/GetTranslationsValidationFaultFault", Name="ValidationFault", Namespace="http://www.microsoft.com/practices/EnterpriseLibrary/2007/01/wcf/validation")]
    Calnobex.Exess.Services.TranslationValue[] GetTranslations(Calnobex.Exess.Services.GetTranslationsParams getTranslationsParams);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICommonService/GetTranslations", ReplyAction="http://tempuri.org/ICommonService/GetTranslationsResponse")]
    System.Threading.Tasks.Task<Calnobex.Exess.Services.TranslationValue[]> GetTranslationsAsync(Calnobex.Exess.Services.GetTranslationsParams getTranslationsParams);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICommonService/GetLanguages", ReplyAction="http://tempuri.org/ICommonService/GetLanguagesResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(www.microsoft.com.practices.EnterpriseLibrary._2007._01.wcf.validation.ValidationFault), Action="http://tempuri.org/ICommonService/GetLanguagesValidationFaultFault", Name="ValidationFault", Namespace="http://www.microsoft.com/practices/EnterpriseLibrary/2007/01/wcf/validation")]
    Calnobex.Exess.Services.Language[] GetLanguages(Calnobex.Exess.Services.GetLanguagesParams getLanguagesParams);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICommonService/GetLanguages", ReplyAction="http://tempuri.org/ICommonService/GetLanguagesResponse")]
    System.Threading.Tasks.Task<Calnobex.Exess.Services.Language[]> GetLanguagesAsync(Calnobex.Exess.Services.GetLanguagesParams getLanguagesParams);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICommonService/GetReportTemplates", ReplyAction="http://tempuri.org/ICommonService/GetReportTemplatesResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(www.microsoft.com.practices.EnterpriseLibrary._2007._01.wcf.validation.ValidationFault), Action="http://tempuri.org/ICommonService/GetReportTemplatesValidationFaultFault", Name="ValidationFault", Namespace="http://www.microsoft.com/practices/EnterpriseLibrary/2007/01/wcf/validation")]
    Calnobex.Exess.Services.ReportTemplate[] GetReportTemplates(Calnobex.Exess.Services.GetReportTemplatesParams getReportTemplatesParams);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICommonService/GetReportTemplates", ReplyAction="http://tempuri.org/ICommonService/GetReportTemplatesResponse")]
    System.Threading.Tasks.Task<Calnobex.Exess.Services.ReportTemplate[]> GetReportTemplatesAsync(Calnobex.Exess.Services.GetReportTemplatesParams getReportTemplatesParams);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICommonService/GetReportPresets", ReplyAction="http://tempuri.org/ICommonService/GetReportPresetsResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(www.microsoft.com.practices.EnterpriseLibrary._2007._01.wcf.validation.ValidationFault), Action="http://tempuri.org/ICommonService/GetReportPresetsValidationFaultFault", Name="ValidationFault", Namespace="http://www.microsoft.com/practices/EnterpriseLibrary/2007/01/wcf/validation")]
    Calnobex.Exess.Services.ReportPreset[] GetReportPresets(Calnobex.Exess.Services.GetReportPresetsParams getReportPresetsParams);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICommonService/GetReportPresets", ReplyAction="http://tempuri.org/ICommonService/GetReportPresetsResponse")]
    System.Threading.Tasks.Task<Calnobex.Exess.Services.ReportPreset[]> GetReportPresetsAsync(Calnobex.Exess.Services.GetReportPresetsParams getReportPresetsParams);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICommonService/GetUnits", ReplyAction="http://tempuri.org/ICommonService/GetUnitsResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(www.microsoft.com.practices.EnterpriseLibrary._2007._01.wcf.validation.ValidationFault), Action="http://tempuri.org/ICommonService/GetUnitsValidationFaultFault", Name="ValidationFault", Namespace="http://www.microsoft.com/practices/EnterpriseLibrary/2007/01/wcf/validation")]
    Calnobex.Exess.Services.Unit[] GetUnits(Calnobex.Exess.Services.GetUnitsParams getUnitsParams);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICommonService/GetUnits", ReplyAction="http://tempuri.org/ICommonService/GetUnitsResponse")]
    System.Threading.Tasks.Task<Calnobex.Exess.Services.Unit[]> GetUnitsAsync(Calnobex.Exess.Services.GetUnitsParams getUnitsParams);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICommonService/ConvertTo", ReplyAction="http://tempuri.org/ICommonService/ConvertToResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(www.microsoft.com.practices.EnterpriseLibrary._2007._01.wcf.validation.ValidationFault), Action="http://tempuri.org/ICommonService/ConvertToValidationFaultFault", Name="ValidationFault", Namespace="http://www.microsoft.com/practices/EnterpriseLibrary/2007/01/wcf/validation")]
    decimal ConvertTo(Calnobex.Exess.Services.ConvertToParams convertToParams);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICommonService/ConvertTo", ReplyAction="http://tempuri.org/ICommonService/ConvertToResponse")]
    System.Threading.Tasks.Task<decimal> ConvertToAsync(Calnobex.Exess.Services.ConvertToParams convertToParams);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICommonService/GetSequenceNextValue", ReplyAction="http://tempuri.org/ICommonService/GetSequenceNextValueResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(www.microsoft.com.practices.EnterpriseLibrary._2007._01.wcf.validation.ValidationFault), Action="http://tempuri.org/ICommonService/GetSequenceNextValueValidationFaultFault", Name="ValidationFault", Namespace="http://www.microsoft.com/practices/EnterpriseLibrary/2007/01/wcf/validation")]
    int GetSequenceNextValue(Calnobex.Exess.Services.GetSequenceNextValueParams getSequenceNextValueParams);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICommonService/GetSequenceNextValue", ReplyAction="http://tempuri.org/ICommonService/GetSequenceNextValueResponse")]
    System.Threading.Tasks.Task<int> GetSequenceNextValueAsync(Calnobex.Exess.Services.GetSequenceNextValueParams getSequenceNextValueParams);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICommonService/SendMail", ReplyAction="http://tempuri.org/ICommonService/SendMailResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(www.microsoft.com.practices.EnterpriseLibrary._2007._01.wcf.validation.ValidationFault), Action="http://tempuri.org/ICommonService/SendMailValidationFaultFault", Name="ValidationFault", Namespace="http://www.microsoft.com/practices/EnterpriseLibrary/2007/01/wcf/validation")]
    void SendMail(Calnobex.Exess.Services.SendMailParams sendMailParams);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICommonService/SendMail", ReplyAction="http://tempuri.org/ICommonService/SendMailResponse")]
    System.Threading.Tasks.Task SendMailAsync(Calnobex.Exess.Services.SendMailParams sendMailParams);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICommonService/GetGhsClassifications", ReplyAction="http://tempuri.org/ICommonService/GetGhsClassificationsResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(www.microsoft.com.practices.EnterpriseLibrary._2007._01.wcf.validation.ValidationFault), Action="http://tempuri.org/ICommonService/GetGhsClassificationsValidationFaultFault", Name="ValidationFault", Namespace="http://www.microsoft.com/practices/EnterpriseLibrary/2007/01/wcf/validation")]
    Calnobex.Exess.Services.GetGhsClassificationsResult GetGhsClassifications(Calnobex.Exess.Services.GetGhsClassificationsParams getGhsClassificationsResult);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICommonService/GetGhsClassifications", ReplyAction="http://tempuri.org/ICommonService/GetGhsClassificationsResponse")]
    System.Threading.Tasks.Task<Calnobex.Exess.Services.GetGhsClassificationsResult> GetGhsClassificationsAsync(Calnobex.Exess.Services.GetGhsClassificationsParams getGhsClassificationsResult);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICommonService/ImportExessXml", ReplyAction="http://tempuri.org/ICommonService/ImportExessXmlResponse")]
    Calnobex.Exess.Services.ImportExessXmlResult ImportExessXml(Calnobex.Exess.Services.ImportExessXmlParams importExessXmlParams);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICommonService/ImportExessXml", ReplyAction="http://tempuri.org/ICommonService/ImportExessXmlResponse")]
    System.Threading.Tasks.Task<Calnobex.Exess.Services.ImportExessXmlResult> ImportExessXmlAsync(Calnobex.Exess.Services.ImportExessXmlParams importExessXmlParams);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICommonService/ExecuteWorkflow", ReplyAction="http://tempuri.org/ICommonService/ExecuteWorkflowResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(www.microsoft.com.practices.EnterpriseLibrary._2007._01.wcf.validation.ValidationFault), Action="http://tempuri.org/ICommonService/ExecuteWorkflowValidationFaultFault", Name="ValidationFault", Namespace="http://www.microsoft.com/practices/EnterpriseLibrary/2007/01/wcf/validation")]
    Calnobex.Exess.Services.ExecuteWorkflowResult ExecuteWorkflow(Calnobex.Exess.Services.ExecuteWorkflowParams executeWorkflowParams);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICommonService/ExecuteWorkflow", ReplyAction="http://tempuri.org/ICommonService/ExecuteWorkflowResponse")]
    System.Threading.Tasks.Task<Calnobex.Exess.Services.ExecuteWorkflowResult> ExecuteWorkflowAsync(Calnobex.Exess.Services.ExecuteWorkflowParams executeWorkflowParams);
}
