namespace Calnobex.Exess.Services;

[System.Diagnostics.DebuggerStepThrough]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
[System.Runtime.Serialization.DataContractAttribute(Name="GetGhsClassificationsResult", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
public class GetGhsClassificationsResult : object, System.Runtime.Serialization.IExtensibleDataObject {
    
    private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
    
    private GhsClassification[] ClassificationsField;
    
    public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
        get {
            return this.extensionDataField;
        }
        set {
            this.extensionDataField = value;
        }
    }
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public GhsClassification[] Classifications {
        get {
            return this.ClassificationsField;
        }
        set {
            this.ClassificationsField = value;
        }
    }
}
