namespace Calnobex.Exess.Services
{
    using System;
    using System.Runtime.Serialization;
    using System.ServiceModel;
    

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="AddInheritanceValues", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public enum AddInheritanceValues
    {
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        All = 0,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AllExceptStatusFields = 1,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NonBlank = 2,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Specific = 3,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AllExceptSpecific = 4,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="AddProductLibraryInheritanceValues", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public enum AddProductLibraryInheritanceValues
    {
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        All = 0,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AllExceptSpecific = 1,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Specific = 2,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="ApplyBlocksOption", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public enum ApplyBlocksOption
    {
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        RemoveSequenceData = 0,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        RemoveAllSequencesData = 1,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DoNotRemove = 2,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="BaseComponentIgnoreCutOff", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public enum BaseComponentIgnoreCutOff
    {
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        None = 0,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Yes = 1,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        No = 2,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="ComponentBreakdown", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public enum ComponentBreakdown
    {
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Default = 0,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ContinueBreakdown = 1,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        IncludeAndContinueBreakdown = 2,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        StopBreakdown = 3,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ExcludeComponent = 4,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="EntityProperty", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public enum EntityProperty
    {
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        None = 0,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Id = 1,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Identifier = 2,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ClpClassification = 3,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        GhsJpClassification = 4,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        GhsTwClassification = 5,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        GhsKrClassification = 6,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        GhsBrClassification = 7,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        GhsCnClassification = 8,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        GhsUsClassification = 9,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        GhsUnClassification = 10,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        GhsThClassification = 11,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        GhsSgClassification = 12,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        GhsMxClassification = 13,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        GhsAuClassification = 14,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        GhsCaClassification = 15,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        GhsMyClassification = 16,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        GhsNzClassification = 17,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        GhsUkClassification = 18,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DefaultComposition = 19,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CompositionCollection = 20,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Composition = 21,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CreationDate = 22,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ModificationDate = 23,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        IsArchived = 24,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ProductDsdDpdConcentrationLimits = 25,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ProductClpConcentrationLimits = 26,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="FieldType", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public enum FieldType
    {
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Text = 0,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Date = 1,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Number = 2,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Boolean = 3,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        List = 4,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Image = 5,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DocumentLink = 6,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CalculatedText = 7,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CalculatedDate = 8,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CalculatedBoolean = 9,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CalculatedNumeric = 10,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CalculatedImage = 11,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CalculatedTable = 12,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Language = 13,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CalculatedList = 14,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DsdDpdClassification = 15,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        GhsClassification = 16,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="FilterCondition", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public enum FilterCondition
    {
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        None = 0,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        EqualsCondition = 1,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        BeginsWithCondition = 2,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        EndsWithCondition = 3,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ContainsCondition = 4,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        IsEmptyCondition = 5,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        IsNotEmptyCondition = 6,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ContainsAllCondition = 7,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ContainsAnyOfCondition = 8,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        IsAnyOfCondition = 9,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        BetweenCondition = 10,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SinceCondition = 11,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        UntilCondition = 12,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AllCondition = 13,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AnyCondition = 14,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="GhsVersion", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public enum GhsVersion
    {
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        None = 0,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Clp = 1,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Japan = 2,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Taiwan = 3,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Korea = 4,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Brazil = 5,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        China = 6,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Un = 7,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Us = 8,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Mexico = 9,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Singapore = 10,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Thailand = 11,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Australia = 12,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Canada = 13,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Malaysia = 14,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NewZealand = 15,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Turkey = 16,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Indonesia = 17,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Argentina = 18,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Vietnam = 19,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SouthAfrica = 20,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Chile = 21,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Russia = 22,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Philippines = 23,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        UnitedKingdom = 24,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="ImportExessXmlStatus", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public enum ImportExessXmlStatus
    {
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        None = 0,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Imported = 1,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ErrorWhileReadingXmlFileData = 2,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ErrorWhileImportingXmlFileData = 3,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="ListShowOption", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public enum ListShowOption
    {
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        FavorCodeOverDescription = 0,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        FavorDescriptionOverCode = 1,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CodeAndDescription = 2,
    }
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.ServiceContractAttribute(ConfigurationName="IProductService")]
public interface IProductService
{
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IProductService/SetTransportData", ReplyAction="http://tempuri.org/IProductService/SetTransportDataResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(www.microsoft.com.practices.EnterpriseLibrary._2007._01.wcf.validation.ValidationFault), Action="http://tempuri.org/IProductService/SetTransportDataValidationFaultFault", Name="ValidationFault", Namespace="http://www.microsoft.com/practices/EnterpriseLibrary/2007/01/wcf/validati" +
        "on")]
    void SetTransportData(Calnobex.Exess.Services.SetTransportDataParams setTransportDataParams);

    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IProductService/SetTransportData", ReplyAction="http://tempuri.org/IProductService/SetTransportDataResponse")]
    System.Threading.Tasks.Task SetTransportDataAsync(Calnobex.Exess.Services.SetTransportDataParams setTransportDataParams);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IProductService/ApplyBlocks", ReplyAction="http://tempuri.org/IProductService/ApplyBlocksResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(www.microsoft.com.practices.EnterpriseLibrary._2007._01.wcf.validation.ValidationFault), Action="http://tempuri.org/IProductService/ApplyBlocksValidationFaultFault", Name="ValidationFault", Namespace="http://www.microsoft.com/practices/EnterpriseLibrary/2007/01/wcf/validati" +
        "on")]
    Calnobex.Exess.Services.ApplyBlocksResult ApplyBlocks(Calnobex.Exess.Services.ApplyBlocksParams applyBlocksParams);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IProductService/ApplyBlocks", ReplyAction="http://tempuri.org/IProductService/ApplyBlocksResponse")]
    System.Threading.Tasks.Task<Calnobex.Exess.Services.ApplyBlocksResult> ApplyBlocksAsync(Calnobex.Exess.Services.ApplyBlocksParams applyBlocksParams);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IProductService/CalculateGhsClassification", ReplyAction="http://tempuri.org/IProductService/CalculateGhsClassificationResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(www.microsoft.com.practices.EnterpriseLibrary._2007._01.wcf.validation.ValidationFault), Action="http://tempuri.org/IProductService/CalculateGhsClassificationValidationFaultFault", Name="ValidationFault", Namespace="http://www.microsoft.com/practices/EnterpriseLibrary/2007/01/wcf/validati" +
        "on")]
    Calnobex.Exess.Services.CalculateGhsClassificationResult CalculateGhsClassification(Calnobex.Exess.Services.CalculateGhsClassificationParams calculateGhsClassificationParams);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IProductService/CalculateGhsClassification", ReplyAction="http://tempuri.org/IProductService/CalculateGhsClassificationResponse")]
    System.Threading.Tasks.Task<Calnobex.Exess.Services.CalculateGhsClassificationResult> CalculateGhsClassificationAsync(Calnobex.Exess.Services.CalculateGhsClassificationParams calculateGhsClassificationParams);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IProductService/GenerateGhsCalculationReport", ReplyAction="http://tempuri.org/IProductService/GenerateGhsCalculationReportResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(www.microsoft.com.practices.EnterpriseLibrary._2007._01.wcf.validation.ValidationFault), Action="http://tempuri.org/IProductService/GenerateGhsCalculationReportValidationFaultFault" +
        "", Name="ValidationFault", Namespace="http://www.microsoft.com/practices/EnterpriseLibrary/2007/01/wcf/validati" +
        "on")]
    Calnobex.Exess.Services.GenerateGhsCalculationReportResult GenerateGhsCalculationReport(Calnobex.Exess.Services.GenerateGhsCalculationReportParams generateGhsCalculationReportParams);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IProductService/GenerateGhsCalculationReport", ReplyAction="http://tempuri.org/IProductService/GenerateGhsCalculationReportResponse")]
    System.Threading.Tasks.Task<Calnobex.Exess.Services.GenerateGhsCalculationReportResult> GenerateGhsCalculationReportAsync(Calnobex.Exess.Services.GenerateGhsCalculationReportParams generateGhsCalculationReportParams);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IProductService/GetInheritFrom", ReplyAction="http://tempuri.org/IProductService/GetInheritFromResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(www.microsoft.com.practices.EnterpriseLibrary._2007._01.wcf.validation.ValidationFault), Action="http://tempuri.org/IProductService/GetInheritFromValidationFaultFault", Name="ValidationFault", Namespace="http://www.microsoft.com/practices/EnterpriseLibrary/2007/01/wcf/validati" +
        "on")]
    Calnobex.Exess.Services.GetInheritFromResult GetInheritFrom(Calnobex.Exess.Services.GetInheritFromParams getInheritFromParams);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IProductService/GetInheritFrom", ReplyAction="http://tempuri.org/IProductService/GetInheritFromResponse")]
    System.Threading.Tasks.Task<Calnobex.Exess.Services.GetInheritFromResult> GetInheritFromAsync(Calnobex.Exess.Services.GetInheritFromParams getInheritFromParams);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IProductService/UpdateInheritance", ReplyAction="http://tempuri.org/IProductService/UpdateInheritanceResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(www.microsoft.com.practices.EnterpriseLibrary._2007._01.wcf.validation.ValidationFault), Action="http://tempuri.org/IProductService/UpdateInheritanceValidationFaultFault", Name="ValidationFault", Namespace="http://www.microsoft.com/practices/EnterpriseLibrary/2007/01/wcf/validati" +
        "on")]
    Calnobex.Exess.Services.UpdateInheritanceResult UpdateInheritance(Calnobex.Exess.Services.UpdateInheritanceParams updateInheritanceParams);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IProductService/UpdateInheritance", ReplyAction="http://tempuri.org/IProductService/UpdateInheritanceResponse")]
    System.Threading.Tasks.Task<Calnobex.Exess.Services.UpdateInheritanceResult> UpdateInheritanceAsync(Calnobex.Exess.Services.UpdateInheritanceParams updateInheritanceParams);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IProductService/SearchProductLibraryMatch", ReplyAction="http://tempuri.org/IProductService/SearchProductLibraryMatchResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(www.microsoft.com.practices.EnterpriseLibrary._2007._01.wcf.validation.ValidationFault), Action="http://tempuri.org/IProductService/SearchProductLibraryMatchValidationFaultFault" +
        "", Name="ValidationFault", Namespace="http://www.microsoft.com/practices/EnterpriseLibrary/2007/01/wcf/validati" +
        "on")]
    Calnobex.Exess.Services.SearchProductLibraryMatchResult SearchProductLibraryMatch(Calnobex.Exess.Services.SearchProductLibraryMatchParams searchProductLibraryMatchParams);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IProductService/SearchProductLibraryMatch", ReplyAction="http://tempuri.org/IProductService/SearchProductLibraryMatchResponse")]
    System.Threading.Tasks.Task<Calnobex.Exess.Services.SearchProductLibraryMatchResult> SearchProductLibraryMatchAsync(Calnobex.Exess.Services.SearchProductLibraryMatchParams searchProductLibraryMatchParams);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IProductService/InheritFromProductLibrary", ReplyAction="http://tempuri.org/IProductService/InheritFromProductLibraryResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(www.microsoft.com.practices.EnterpriseLibrary._2007._01.wcf.validation.ValidationFault), Action="http://tempuri.org/IProductService/InheritFromProductLibraryValidationFaultFa" +
        "ult", Name="ValidationFault", Namespace="http://www.microsoft.com/practices/EnterpriseLibrary/2007/01/wcf/validati" +
        "on")]
    Calnobex.Exess.Services.InheritFromProductLibraryResult InheritFromProductLibrary(Calnobex.Exess.Services.InheritFromProductLibraryParams inheritFromProductLibraryParams);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IProductService/InheritFromProductLibrary", ReplyAction="http://tempuri.org/IProductService/InheritFromProductLibraryResponse")]
    System.Threading.Tasks.Task<Calnobex.Exess.Services.InheritFromProductLibraryResult> InheritFromProductLibraryAsync(Calnobex.Exess.Services.InheritFromProductLibraryParams inheritFromProductLibraryParams);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IProductService/ImportXmlInterfaceFile", ReplyAction="http://tempuri.org/IProductService/ImportXmlInterfaceFileResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(www.microsoft.com.practices.EnterpriseLibrary._2007._01.wcf.validation.ValidationFault), Action="http://tempuri.org/IProductService/ImportXmlInterfaceFileValidationFaultFa" +
        "ult", Name="ValidationFault", Namespace="http://www.microsoft.com/practices/EnterpriseLibrary/2007/01/wcf/validati" +
        "on")]
    Calnobex.Exess.Services.ImportXmlInterfaceResult ImportXmlInterfaceFile(Calnobex.Exess.Services.ImportXmlInterfaceParams importXmlInterfaceParams);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IProductService/ImportXmlInterfaceFile", ReplyAction="http://tempuri.org/IProductService/ImportXmlInterfaceFileResponse")]
    System.Threading.Tasks.Task<Calnobex.Exess.Services.ImportXmlInterfaceResult> ImportXmlInterfaceFileAsync(Calnobex.Exess.Services.ImportXmlInterfaceParams importXmlInterfaceParams);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IProductService/ExportXmlInterfaceFile", ReplyAction="http://tempuri.org/IProductService/ExportXmlInterfaceFileResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(www.microsoft.com.practices.EnterpriseLibrary._2007._01.wcf.validation.ValidationFault), Action="http://tempuri.org/IProductService/ExportXmlInterfaceFileValidationFaultFa" +
        "ult", Name="ValidationFault", Namespace="http://www.microsoft.com/practices/EnterpriseLibrary/2007/01/wcf/validati" +
        "on")]
    Calnobex.Exess.Services.ExportXmlInterfaceResult ExportXmlInterfaceFile(Calnobex.Exess.Services.ExportXmlInterfaceParams exportXmlInterfaceParams);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IProductService/ExportXmlInterfaceFile", ReplyAction="http://tempuri.org/IProductService/ExportXmlInterfaceFileResponse")]
    System.Threading.Tasks.Task<Calnobex.Exess.Services.ExportXmlInterfaceResult> ExportXmlInterfaceFileAsync(Calnobex.Exess.Services.ExportXmlInterfaceParams exportXmlInterfaceParams);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IProductService/GetDocumentFromSdsCom", ReplyAction="http://tempuri.org/IProductService/GetDocumentFromSdsComResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(www.microsoft.com.practices.EnterpriseLibrary._2007._01.wcf.validation.ValidationFault), Action="http://tempuri.org/IProductService/GetDocumentFromSdsComValidationFaultFa" +
        "ult", Name="ValidationFault", Namespace="http://www.microsoft.com/practices/EnterpriseLibrary/2007/01/wcf/validati" +
        "on")]
    Calnobex.Exess.Services.GetDocumentFromSdsComResult GetDocumentFromSdsCom(Calnobex.Exess.Services.GetDocumentFromSdsComParams getDocumentFromSdsComParams);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IProductService/GetDocumentFromSdsCom", ReplyAction="http://tempuri.org/IProductService/GetDocumentFromSdsComResponse")]
    System.Threading.Tasks.Task<Calnobex.Exess.Services.GetDocumentFromSdsComResult> GetDocumentFromSdsComAsync(Calnobex.Exess.Services.GetDocumentFromSdsComParams getDocumentFromSdsComParams);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IProductService/CalculateRsa", ReplyAction="http://tempuri.org/IProductService/CalculateRsaResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(www.microsoft.com.practices.EnterpriseLibrary._2007._01.wcf.validation.ValidationFault), Action="http://tempuri.org/IProductService/CalculateRsaValidationFaultFault", Name="ValidationFault", Namespace="http://www.microsoft.com/practices/EnterpriseLibrary/2007/01/wcf/validati" +
        "on")]
    Calnobex.Exess.Services.CalculateRsaResult CalculateRsa(Calnobex.Exess.Services.CalculateRsaParams calculateRsaParams);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IProductService/CalculateRsa", ReplyAction="http://tempuri.org/IProductService/CalculateRsaResponse")]
    System.Threading.Tasks.Task<Calnobex.Exess.Services.CalculateRsaResult> CalculateRsaAsync(Calnobex.Exess.Services.CalculateRsaParams calculateRsaParams);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IProductService/CalculateIfraMaxLevel", ReplyAction="http://tempuri.org/IProductService/CalculateIfraMaxLevelResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(www.microsoft.com.practices.EnterpriseLibrary._2007._01.wcf.validation.ValidationFault), Action="http://tempuri.org/IProductService/CalculateIfraMaxLevelValidationFaultFau" +
        "lt", Name="ValidationFault", Namespace="http://www.microsoft.com/practices/EnterpriseLibrary/2007/01/wcf/validati" +
        "on")]
    Calnobex.Exess.Services.CalculateIfraMaxLevelResult CalculateIfraMaxLevel(Calnobex.Exess.Services.CalculateIfraMaxLevelParams calculateIfraMaxLevelParams);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IProductService/CalculateIfraMaxLevel", ReplyAction="http://tempuri.org/IProductService/CalculateIfraMaxLevelResponse")]
    System.Threading.Tasks.Task<Calnobex.Exess.Services.CalculateIfraMaxLevelResult> CalculateIfraMaxLevelAsync(Calnobex.Exess.Services.CalculateIfraMaxLevelParams calculateIfraMaxLevelParams);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IProductService/GetProductUfi", ReplyAction="http://tempuri.org/IProductService/GetProductUfiResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(www.microsoft.com.practices.EnterpriseLibrary._2007._01.wcf.validation.ValidationFault), Action="http://tempuri.org/IProductService/GetProductUfiValidationFaultFault", Name="ValidationFault", Namespace="http://www.microsoft.com/practices/EnterpriseLibrary/2007/01/wcf/validati" +
        "on")]
    Calnobex.Exess.Services.GetProductUfiResult GetProductUfi(Calnobex.Exess.Services.GetProductUfiParams getProductUfiParams);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IProductService/GetProductUfi", ReplyAction="http://tempuri.org/IProductService/GetProductUfiResponse")]
    System.Threading.Tasks.Task<Calnobex.Exess.Services.GetProductUfiResult> GetProductUfiAsync(Calnobex.Exess.Services.GetProductUfiParams getProductUfiParams);
}
