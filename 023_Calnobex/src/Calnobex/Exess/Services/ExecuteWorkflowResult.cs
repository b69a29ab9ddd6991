namespace Calnobex.Exess.Services;

[System.Diagnostics.DebuggerStepThrough]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
[System.Runtime.Serialization.DataContractAttribute(Name="ExecuteWorkflowResult", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
public class ExecuteWorkflowResult : object, System.Runtime.Serialization.IExtensibleDataObject {
    
    private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
    
    private bool HasErrorsField;
    
    private bool HasWarningsField;
    
    private string[] LogsField;
    
    public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
        get {
            return this.extensionDataField;
        }
        set {
            this.extensionDataField = value;
        }
    }
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public bool HasErrors {
        get {
            return this.HasErrorsField;
        }
        set {
            this.HasErrorsField = value;
        }
    }
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public bool HasWarnings {
        get {
            return this.HasWarningsField;
        }
        set {
            this.HasWarningsField = value;
        }
    }
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public string[] Logs {
        get {
            return this.LogsField;
        }
        set {
            this.LogsField = value;
        }
    }
}
