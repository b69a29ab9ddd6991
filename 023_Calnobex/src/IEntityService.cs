[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.ServiceContractAttribute(ConfigurationName="IEntityService")]
public interface IEntityService
{
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEntityService/SearchEntities", ReplyAction="http://tempuri.org/IEntityService/SearchEntitiesResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(www.microsoft.com.practices.EnterpriseLibrary._2007._01.wcf.validation.ValidationFault), Action="http://tempuri.org/IEntityService/SearchEntitiesValidationFaultFault", Name="ValidationFault", Namespace="http://www.microsoft.com/practices/EnterpriseLibrary/2007/01/wcf/validation")]
    Calnobex.Exess.Services.SearchEntitiesResult SearchEntities(Calnobex.Exess.Services.SearchEntitiesParams searchEntitiesParams);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEntityService/SearchEntities", ReplyAction="http://tempuri.org/IEntityService/SearchEntitiesResponse")]
    System.Threading.Tasks.Task<Calnobex.Exess.Services.SearchEntitiesResult> SearchEntitiesAsync(Calnobex.Exess.Services.SearchEntitiesParams searchEntitiesParams);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEntityService/CreateOrUpdateEntities", ReplyAction="http://tempuri.org/IEntityService/CreateOrUpdateEntitiesResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(www.microsoft.com.practices.EnterpriseLibrary._2007._01.wcf.validation.ValidationFault), Action="http://tempuri.org/IEntityService/CreateOrUpdateEntitiesValidationFaultFault", Name="ValidationFault", Namespace="http://www.microsoft.com/practices/EnterpriseLibrary/2007/01/wcf/validation")]
    Calnobex.Exess.Services.CreateOrUpdateEntitiesResult CreateOrUpdateEntities(Calnobex.Exess.Services.CreateOrUpdateEntitiesParams createOrUpdateEntitiesParams);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEntityService/CreateOrUpdateEntities", ReplyAction="http://tempuri.org/IEntityService/CreateOrUpdateEntitiesResponse")]
    System.Threading.Tasks.Task<Calnobex.Exess.Services.CreateOrUpdateEntitiesResult> CreateOrUpdateEntitiesAsync(Calnobex.Exess.Services.CreateOrUpdateEntitiesParams createOrUpdateEntitiesParams);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEntityService/GenerateReport", ReplyAction="http://tempuri.org/IEntityService/GenerateReportResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(www.microsoft.com.practices.EnterpriseLibrary._2007._01.wcf.validation.ValidationFault), Action="http://tempuri.org/IEntityService/GenerateReportValidationFaultFault", Name="ValidationFault", Namespace="http://www.microsoft.com/practices/EnterpriseLibrary/2007/01/wcf/validation")]
    Calnobex.Exess.Services.Report GenerateReport(Calnobex.Exess.Services.GenerateReportParams generateReportParams);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEntityService/GenerateReport", ReplyAction="http://tempuri.org/IEntityService/GenerateReportResponse")]
    System.Threading.Tasks.Task<Calnobex.Exess.Services.Report> GenerateReportAsync(Calnobex.Exess.Services.GenerateReportParams generateReportParams);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEntityService/ExportToXml", ReplyAction="http://tempuri.org/IEntityService/ExportToXmlResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(www.microsoft.com.practices.EnterpriseLibrary._2007._01.wcf.validation.ValidationFault), Action="http://tempuri.org/IEntityService/ExportToXmlValidationFaultFault", Name="ValidationFault", Namespace="http://www.microsoft.com/practices/EnterpriseLibrary/2007/01/wcf/validation")]
    byte[] ExportToXml(Calnobex.Exess.Services.ExportToXmlParams exportToXmlParams);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEntityService/ExportToXml", ReplyAction="http://tempuri.org/IEntityService/ExportToXmlResponse")]
    System.Threading.Tasks.Task<byte[]> ExportToXmlAsync(Calnobex.Exess.Services.ExportToXmlParams exportToXmlParams);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEntityService/GetPossibleEntityTextFieldValues", ReplyAction="http://tempuri.org/IEntityService/GetPossibleEntityTextFieldValuesResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(www.microsoft.com.practices.EnterpriseLibrary._2007._01.wcf.validation.ValidationFault), Action="http://tempuri.org/IEntityService/GetPossibleEntityTextFieldValuesValidationFaultFault", Name="ValidationFault", Namespace="http://www.microsoft.com/practices/EnterpriseLibrary/2007/01/wcf/validation")]
    string[] GetPossibleEntityTextFieldValues(Calnobex.Exess.Services.GetPossibleEntityTextFieldValuesParams getPossibleEntityTextFieldValuesParams);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEntityService/GetPossibleEntityTextFieldValues", ReplyAction="http://tempuri.org/IEntityService/GetPossibleEntityTextFieldValuesResponse")]
    System.Threading.Tasks.Task<string[]> GetPossibleEntityTextFieldValuesAsync(Calnobex.Exess.Services.GetPossibleEntityTextFieldValuesParams getPossibleEntityTextFieldValuesParams);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEntityService/CanDeleteEntities", ReplyAction="http://tempuri.org/IEntityService/CanDeleteEntitiesResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(www.microsoft.com.practices.EnterpriseLibrary._2007._01.wcf.validation.ValidationFault), Action="http://tempuri.org/IEntityService/CanDeleteEntitiesValidationFaultFault", Name="ValidationFault", Namespace="http://www.microsoft.com/practices/EnterpriseLibrary/2007/01/wcf/validation")]
    Calnobex.Exess.Services.CanDeleteEntitiesResult CanDeleteEntities(Calnobex.Exess.Services.CanDeleteEntitiesParams canDeleteEntitiesParams);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEntityService/CanDeleteEntities", ReplyAction="http://tempuri.org/IEntityService/CanDeleteEntitiesResponse")]
    System.Threading.Tasks.Task<Calnobex.Exess.Services.CanDeleteEntitiesResult> CanDeleteEntitiesAsync(Calnobex.Exess.Services.CanDeleteEntitiesParams canDeleteEntitiesParams);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEntityService/DeleteEntities", ReplyAction="http://tempuri.org/IEntityService/DeleteEntitiesResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(www.microsoft.com.practices.EnterpriseLibrary._2007._01.wcf.validation.ValidationFault), Action="http://tempuri.org/IEntityService/DeleteEntitiesValidationFaultFault", Name="ValidationFault", Namespace="http://www.microsoft.com/practices/EnterpriseLibrary/2007/01/wcf/validation")]
    void DeleteEntities(Calnobex.Exess.Services.DeleteEntitiesParams deleteEntitiesParams);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEntityService/DeleteEntities", ReplyAction="http://tempuri.org/IEntityService/DeleteEntitiesResponse")]
    System.Threading.Tasks.Task DeleteEntitiesAsync(Calnobex.Exess.Services.DeleteEntitiesParams deleteEntitiesParams);
    
    [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IEntityService/GenerateReportSets")]
    void GenerateReportSets(Calnobex.Exess.Services.GenerateReportSetsParams generateReportSetsParams);
    
    [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IEntityService/GenerateReportSets")]
    System.Threading.Tasks.Task GenerateReportSetsAsync(Calnobex.Exess.Services.GenerateReportSetsParams generateReportSetsParams);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEntityService/GenerateReportSetsWithResponse", ReplyAction="http://tempuri.org/IEntityService/GenerateReportSetsWithResponseResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(www.microsoft.com.practices.EnterpriseLibrary._2007._01.wcf.validation.ValidationFault), Action="http://tempuri.org/IEntityService/GenerateReportSetsWithResponseValidationFaultFault", Name="ValidationFault", Namespace="http://www.microsoft.com/practices/EnterpriseLibrary/2007/01/wcf/validation")]
    Calnobex.Exess.Services.GenerateReportSetsResult GenerateReportSetsWithResponse(Calnobex.Exess.Services.GenerateReportSetsParams generateReportSetsParams);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEntityService/GenerateReportSetsWithResponse", ReplyAction="http://tempuri.org/IEntityService/GenerateReportSetsWithResponseResponse")]
    System.Threading.Tasks.Task<Calnobex.Exess.Services.GenerateReportSetsResult> GenerateReportSetsWithResponseAsync(Calnobex.Exess.Services.GenerateReportSetsParams generateReportSetsParams);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEntityService/IndexFields", ReplyAction="http://tempuri.org/IEntityService/IndexFieldsResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(www.microsoft.com.practices.EnterpriseLibrary._2007._01.wcf.validation.ValidationFault), Action="http://tempuri.org/IEntityService/IndexFieldsValidationFaultFault", Name="ValidationFault", Namespace="http://www.microsoft.com/practices/EnterpriseLibrary/2007/01/wcf/validation")]
    Calnobex.Exess.Services.IndexFieldsResult IndexFields(Calnobex.Exess.Services.IndexFieldsParams indexFieldParams);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEntityService/IndexFields", ReplyAction="http://tempuri.org/IEntityService/IndexFieldsResponse")]
    System.Threading.Tasks.Task<Calnobex.Exess.Services.IndexFieldsResult> IndexFieldsAsync(Calnobex.Exess.Services.IndexFieldsParams indexFieldParams);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEntityService/GetFields", ReplyAction="http://tempuri.org/IEntityService/GetFieldsResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(www.microsoft.com.practices.EnterpriseLibrary._2007._01.wcf.validation.ValidationFault), Action="http://tempuri.org/IEntityService/GetFieldsValidationFaultFault", Name="ValidationFault", Namespace="http://www.microsoft.com/practices/EnterpriseLibrary/2007/01/wcf/validation")]
    Calnobex.Exess.Services.GetFieldsResult GetFields(Calnobex.Exess.Services.GetFieldsParams getFieldsParams);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEntityService/GetFields", ReplyAction="http://tempuri.org/IEntityService/GetFieldsResponse")]
    System.Threading.Tasks.Task<Calnobex.Exess.Services.GetFieldsResult> GetFieldsAsync(Calnobex.Exess.Services.GetFieldsParams getFieldsParams);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEntityService/GetChangeLogEntries", ReplyAction="http://tempuri.org/IEntityService/GetChangeLogEntriesResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(www.microsoft.com.practices.EnterpriseLibrary._2007._01.wcf.validation.ValidationFault), Action="http://tempuri.org/IEntityService/GetChangeLogEntriesValidationFaultFault", Name="ValidationFault", Namespace="http://www.microsoft.com/practices/EnterpriseLibrary/2007/01/wcf/validation")]
    Calnobex.Exess.Services.GetEntityChangeLogResult GetChangeLogEntries(Calnobex.Exess.Services.GetEntityChangeLogParams getEntityChangeLogParams);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEntityService/GetChangeLogEntries", ReplyAction="http://tempuri.org/IEntityService/GetChangeLogEntriesResponse")]
    System.Threading.Tasks.Task<Calnobex.Exess.Services.GetEntityChangeLogResult> GetChangeLogEntriesAsync(Calnobex.Exess.Services.GetEntityChangeLogParams getEntityChangeLogParams);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEntityService/ImportExessEntityXml", ReplyAction="http://tempuri.org/IEntityService/ImportExessEntityXmlResponse")]
    Calnobex.Exess.Services.ImportExessXmlResult ImportExessEntityXml(Calnobex.Exess.Services.ImportExessXmlParams importExessXmlParams);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEntityService/ImportExessEntityXml", ReplyAction="http://tempuri.org/IEntityService/ImportExessEntityXmlResponse")]
    System.Threading.Tasks.Task<Calnobex.Exess.Services.ImportExessXmlResult> ImportExessEntityXmlAsync(Calnobex.Exess.Services.ImportExessXmlParams importExessXmlParams);
}
