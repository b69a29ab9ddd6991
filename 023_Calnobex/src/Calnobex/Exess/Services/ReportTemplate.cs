namespace Calnobex.Exess.Services;

[System.Diagnostics.DebuggerStepThrough]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
[System.Runtime.Serialization.DataContractAttribute(Name="ReportTemplate", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
public class ReportTemplate : object, System.Runtime.Serialization.IExtensibleDataObject {
    
    private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
    
    private int AdditionalLanguagesCountField;
    
    private string DisplayTextField;
    
    private string IdentifierField;
    
    private ReportTemplateType TypeField;
    
    public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
        get {
            return this.extensionDataField;
        }
        set {
            this.extensionDataField = value;
        }
    }
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public int AdditionalLanguagesCount {
        get {
            return this.AdditionalLanguagesCountField;
        }
        set {
            this.AdditionalLanguagesCountField = value;
        }
    }
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public string DisplayText {
        get {
            return this.DisplayTextField;
        }
        set {
            this.DisplayTextField = value;
        }
    }
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public string Identifier {
        get {
            return this.IdentifierField;
        }
        set {
            this.IdentifierField = value;
        }
    }
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public ReportTemplateType Type {
        get {
            return this.TypeField;
        }
        set {
            this.TypeField = value;
        }
    }
}
