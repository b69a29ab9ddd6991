namespace Calnobex.Exess.Services;

[System.Diagnostics.DebuggerStepThrough]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
[System.Runtime.Serialization.DataContractAttribute(Name="TranslatableItem", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
public class TranslatableItem : object, System.Runtime.Serialization.IExtensibleDataObject {
    
    private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
    
    private string EntityTypeIdentifierField;
    
    private string FieldIdentifierField;
    
    private string LanguageIdentifierField;
    
    private string NameField;
    
    private string TextSnippetIdentifierField;
    
    public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
        get {
            return this.extensionDataField;
        }
        set {
            this.extensionDataField = value;
        }
    }
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public string EntityTypeIdentifier {
        get {
            return this.EntityTypeIdentifierField;
        }
        set {
            this.EntityTypeIdentifierField = value;
        }
    }
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public string FieldIdentifier {
        get {
            return this.FieldIdentifierField;
        }
        set {
            this.FieldIdentifierField = value;
        }
    }
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public string LanguageIdentifier {
        get {
            return this.LanguageIdentifierField;
        }
        set {
            this.LanguageIdentifierField = value;
        }
    }
    
    [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
    public string Name {
        get {
            return this.NameField;
        }
        set {
            this.NameField = value;
        }
    }
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public string TextSnippetIdentifier {
        get {
            return this.TextSnippetIdentifierField;
        }
        set {
            this.TextSnippetIdentifierField = value;
        }
    }
}
