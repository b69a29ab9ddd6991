namespace Calnobex.Exess.Services.DataContracts;

[System.Diagnostics.DebuggerStepThrough]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
[System.Runtime.Serialization.DataContractAttribute(Name="LogEntry", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services.DataContracts")]
public class LogEntry : object, System.Runtime.Serialization.IExtensibleDataObject {
    
    private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
    
    private string CommentsField;
    
    private System.DateTime CreationDateField;
    
    private bool EntityHiddenField;
    
    private System.Nullable<int> EntityIdField;
    
    private string EntityNameField;
    
    private string EntityTypeIdentifierField;
    
    private string FieldIdentifierField;
    
    private string FieldNameField;
    
    private string NewValueField;
    
    private string OldValueField;
    
    private string UserNameField;
    
    public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
        get {
            return this.extensionDataField;
        }
        set {
            this.extensionDataField = value;
        }
    }
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public string Comments {
        get {
            return this.CommentsField;
        }
        set {
            this.CommentsField = value;
        }
    }
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public System.DateTime CreationDate {
        get {
            return this.CreationDateField;
        }
        set {
            this.CreationDateField = value;
        }
    }
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public bool EntityHidden {
        get {
            return this.EntityHiddenField;
        }
        set {
            this.EntityHiddenField = value;
        }
    }
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public System.Nullable<int> EntityId {
        get {
            return this.EntityIdField;
        }
        set {
            this.EntityIdField = value;
        }
    }
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public string EntityName {
        get {
            return this.EntityNameField;
        }
        set {
            this.EntityNameField = value;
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
    public string FieldName {
        get {
            return this.FieldNameField;
        }
        set {
            this.FieldNameField = value;
        }
    }
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public string NewValue {
        get {
            return this.NewValueField;
        }
        set {
            this.NewValueField = value;
        }
    }
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public string OldValue {
        get {
            return this.OldValueField;
        }
        set {
            this.OldValueField = value;
        }
    }
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public string UserName {
        get {
            return this.UserNameField;
        }
        set {
            this.UserNameField = value;
        }
    }
}
