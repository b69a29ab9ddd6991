#pragma warning disable 1591

namespace Microsoft.Practices.EnterpriseLibrary.Validation.Integration.WCF {
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ValidationDetail", Namespace="http://schemas.datacontract.org/2004/07/Microsoft.Practices.Ente" +
        "rpriseLibrary.Validation.Integration.WCF")]
    public class ValidationDetail : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private string KeyField;
        
        private string MessageField;
        
        private string TagField;
        
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Key {
            get {
                return this.KeyField;
            }
            set {
                this.KeyField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Message {
            get {
                return this.MessageField;
            }
            set {
                this.MessageField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Tag {
            get {
                return this.TagField;
            }
            set {
                this.TagField = value;
            }
        }
    }
}

namespace Calnobex.Exess.Services {
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="Params", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Calnobex.Exess.Services.CreateOrUpdateEntitiesParams))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Calnobex.Exess.Services.GenerateReportParams))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Calnobex.Exess.Services.ExportToXmlParams))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Calnobex.Exess.Services.GetPossibleEntityTextFieldValuesParams))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Calnobex.Exess.Services.CanDeleteEntitiesParams))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Calnobex.Exess.Services.DeleteEntitiesParams))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Calnobex.Exess.Services.GenerateReportSetsParams))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Calnobex.Exess.Services.IndexFieldsParams))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Calnobex.Exess.Services.GetFieldsParams))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Calnobex.Exess.Services.GetEntityChangeLogParams))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Calnobex.Exess.Services.ImportExessXmlParams))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Calnobex.Exess.Services.SetTransportDataParams))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Calnobex.Exess.Services.ApplyBlocksParams))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Calnobex.Exess.Services.CalculateGhsClassificationParams))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Calnobex.Exess.Services.GenerateGhsCalculationReportParams))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Calnobex.Exess.Services.GetInheritFromParams))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Calnobex.Exess.Services.UpdateInheritanceParams))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Calnobex.Exess.Services.SearchProductLibraryMatchParams))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Calnobex.Exess.Services.InheritFromProductLibraryParams))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Calnobex.Exess.Services.CalculateRsaParams))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Calnobex.Exess.Services.CalculateRsaResult))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Calnobex.Exess.Services.CalculateIfraMaxLevelParams))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Calnobex.Exess.Services.GetProductUfiParams))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Calnobex.Exess.Services.SearchListItemsParams))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Calnobex.Exess.Services.GetFileByPathParams))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Calnobex.Exess.Services.GetFileByAttachmentIdParams))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Calnobex.Exess.Services.GetTranslationsParams))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Calnobex.Exess.Services.GetLanguagesParams))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Calnobex.Exess.Services.GetReportTemplatesParams))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Calnobex.Exess.Services.GetReportPresetsParams))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Calnobex.Exess.Services.GetUnitsParams))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Calnobex.Exess.Services.ConvertToParams))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Calnobex.Exess.Services.GetSequenceNextValueParams))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Calnobex.Exess.Services.SendMailParams))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Calnobex.Exess.Services.GetGhsClassificationsParams))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Calnobex.Exess.Services.ExecuteWorkflowParams))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Calnobex.Exess.Services.SearchEntitiesParams))]
    public class Params : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private Calnobex.Exess.Services.UserContext UserContextField;
        
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public Calnobex.Exess.Services.UserContext UserContext {
            get {
                return this.UserContextField;
            }
            set {
                this.UserContextField = value;
            }
        }
    }
}

#pragma warning restore 1591
