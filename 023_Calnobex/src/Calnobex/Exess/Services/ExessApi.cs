namespace Calnobex.Exess.Services {
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="CalculateIfraMaxLevelParams", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public class CalculateIfraMaxLevelParams : Params {
        
        private int[] ProductIdsField;
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public int[] ProductIds {
            get {
                return this.ProductIdsField;
            }
            set {
                this.ProductIdsField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="GetProductUfiParams", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public class GetProductUfiParams : Params {
        
        private int ProductIdField;
        
        private UfiInfo[] UfiInfosField;
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public int ProductId {
            get {
                return this.ProductIdField;
            }
            set {
                this.ProductIdField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public UfiInfo[] UfiInfos {
            get {
                return this.UfiInfosField;
            }
            set {
                this.UfiInfosField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="SearchListItemsParams", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public class SearchListItemsParams : Params {
        
        private string EntityTypeIdentifierField;
        
        private string FieldIdentifierField;
        
        private string FilterField;
        
        private bool IncludeHiddenListItemsField;
        
        private bool IncludeImageBlackWhiteField;
        
        private bool IncludeImageColorField;
        
        private string LanguageIdentifierField;
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string EntityTypeIdentifier {
            get {
                return this.EntityTypeIdentifierField;
            }
            set {
                this.EntityTypeIdentifierField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string FieldIdentifier {
            get {
                return this.FieldIdentifierField;
            }
            set {
                this.FieldIdentifierField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Filter {
            get {
                return this.FilterField;
            }
            set {
                this.FilterField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IncludeHiddenListItems {
            get {
                return this.IncludeHiddenListItemsField;
            }
            set {
                this.IncludeHiddenListItemsField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IncludeImageBlackWhite {
            get {
                return this.IncludeImageBlackWhiteField;
            }
            set {
                this.IncludeImageBlackWhiteField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IncludeImageColor {
            get {
                return this.IncludeImageColorField;
            }
            set {
                this.IncludeImageColorField = value;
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
    }
    
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="GetFileByPathParams", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public class GetFileByPathParams : Params {
        
        private string PathField;
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string Path {
            get {
                return this.PathField;
            }
            set {
                this.PathField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="GetFileByAttachmentIdParams", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public class GetFileByAttachmentIdParams : Params {
        
        private int AttachmentIdField;
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public int AttachmentId {
            get {
                return this.AttachmentIdField;
            }
            set {
                this.AttachmentIdField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="GetTranslationsParams", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public class GetTranslationsParams : Params {
        
        private string[] LanguageIdentifiersField;
        
        private TranslatableItem[] TranslatableItemsField;
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string[] LanguageIdentifiers {
            get {
                return this.LanguageIdentifiersField;
            }
            set {
                this.LanguageIdentifiersField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public TranslatableItem[] TranslatableItems {
            get {
                return this.TranslatableItemsField;
            }
            set {
                this.TranslatableItemsField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="GetLanguagesParams", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public class GetLanguagesParams : Params {
        
        private string FilterField;
        
        private string LanguageIdentifierField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Filter {
            get {
                return this.FilterField;
            }
            set {
                this.FilterField = value;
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
    }
    
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="GetReportTemplatesParams", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public class GetReportTemplatesParams : Params {
        
        private string EntityTypeIdentifierField;
        
        private string FilterField;
        
        private string LanguageIdentifierField;
        
        private ReportTemplateType TypeField;
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string EntityTypeIdentifier {
            get {
                return this.EntityTypeIdentifierField;
            }
            set {
                this.EntityTypeIdentifierField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Filter {
            get {
                return this.FilterField;
            }
            set {
                this.FilterField = value;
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
    
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="GetReportPresetsParams", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public class GetReportPresetsParams : Params {
        
        private string EntityTypeIdentifierField;
        
        private string FilterField;
        
        private string LanguageIdentifierField;
        
        private ReportTemplateType ReportTemplateTypeField;
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string EntityTypeIdentifier {
            get {
                return this.EntityTypeIdentifierField;
            }
            set {
                this.EntityTypeIdentifierField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Filter {
            get {
                return this.FilterField;
            }
            set {
                this.FilterField = value;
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
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ReportTemplateType ReportTemplateType {
            get {
                return this.ReportTemplateTypeField;
            }
            set {
                this.ReportTemplateTypeField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="GetUnitsParams", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public class GetUnitsParams : Params {
        
        private string FilterField;
        
        private string LanguageIdentifierField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Filter {
            get {
                return this.FilterField;
            }
            set {
                this.FilterField = value;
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
    }
    
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ConvertToParams", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public class ConvertToParams : Params {
        
        private decimal AmountField;
        
        private Unit SourceUnitField;
        
        private Unit TargetUnitField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal Amount {
            get {
                return this.AmountField;
            }
            set {
                this.AmountField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public Unit SourceUnit {
            get {
                return this.SourceUnitField;
            }
            set {
                this.SourceUnitField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public Unit TargetUnit {
            get {
                return this.TargetUnitField;
            }
            set {
                this.TargetUnitField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="GetSequenceNextValueParams", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public class GetSequenceNextValueParams : Params {
        
        private bool SequenceMustExistField;
        
        private string SequenceNameField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool SequenceMustExist {
            get {
                return this.SequenceMustExistField;
            }
            set {
                this.SequenceMustExistField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string SequenceName {
            get {
                return this.SequenceNameField;
            }
            set {
                this.SequenceNameField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="SendMailParams", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public class SendMailParams : Params {
        
        private string BodyField;
        
        private System.Text.Encoding BodyEncodingField;
        
        private string CcField;
        
        private System.Nullable<bool> EnableSslField;
        
        private string FromField;
        
        private bool IsBodyHtmlField;
        
        private System.Net.Mail.MailPriority PriorityField;
        
        private string SmtpServerField;
        
        private string SmtpServerLoginField;
        
        private string SmtpServerPasswordField;
        
        private string SubjectField;
        
        private string ToField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Body {
            get {
                return this.BodyField;
            }
            set {
                this.BodyField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Text.Encoding BodyEncoding {
            get {
                return this.BodyEncodingField;
            }
            set {
                this.BodyEncodingField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Cc {
            get {
                return this.CcField;
            }
            set {
                this.CcField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<bool> EnableSsl {
            get {
                return this.EnableSslField;
            }
            set {
                this.EnableSslField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string From {
            get {
                return this.FromField;
            }
            set {
                this.FromField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsBodyHtml {
            get {
                return this.IsBodyHtmlField;
            }
            set {
                this.IsBodyHtmlField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Net.Mail.MailPriority Priority {
            get {
                return this.PriorityField;
            }
            set {
                this.PriorityField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string SmtpServer {
            get {
                return this.SmtpServerField;
            }
            set {
                this.SmtpServerField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string SmtpServerLogin {
            get {
                return this.SmtpServerLoginField;
            }
            set {
                this.SmtpServerLoginField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string SmtpServerPassword {
            get {
                return this.SmtpServerPasswordField;
            }
            set {
                this.SmtpServerPasswordField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Subject {
            get {
                return this.SubjectField;
            }
            set {
                this.SubjectField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string To {
            get {
                return this.ToField;
            }
            set {
                this.ToField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="GetGhsClassificationsParams", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public class GetGhsClassificationsParams : Params {
        
        private string FilterField;
        
        private GhsVersion GhsVersionField;
        
        private string LanguageIdentifierField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Filter {
            get {
                return this.FilterField;
            }
            set {
                this.FilterField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public GhsVersion GhsVersion {
            get {
                return this.GhsVersionField;
            }
            set {
                this.GhsVersionField = value;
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
    }
    
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ExecuteWorkflowParams", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public class ExecuteWorkflowParams : Params {
        
        private System.Nullable<int> TargetEntityIdField;
        
        private string WorkflowIdentifierField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<int> TargetEntityId {
            get {
                return this.TargetEntityIdField;
            }
            set {
                this.TargetEntityIdField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string WorkflowIdentifier {
            get {
                return this.WorkflowIdentifierField;
            }
            set {
                this.WorkflowIdentifierField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="SearchEntitiesParams", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public class SearchEntitiesParams : Params {
        
        private bool DoNotFetchEntityDescriptionField;
        
        private FilterItem[] EntityFilterField;
        
        private string EntityTypeIdentifierField;
        
        private bool IncludeMultipleFieldValuesField;
        
        private bool IsArchivedField;
        
        private int MaxResultsField;
        
        private RelatedEntityFilterItem[] RelatedEntityFilterField;
        
        private RelationshipFilterItem[] RelationshipFilterField;
        
        private EntityDataItem[] RequestedEntityDataField;
        
        private RelatedEntityDataItem[] RequestedRelatedEntityDataField;
        
        private RelationshipDataItem[] RequestedRelationshipDataField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool DoNotFetchEntityDescription {
            get {
                return this.DoNotFetchEntityDescriptionField;
            }
            set {
                this.DoNotFetchEntityDescriptionField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public FilterItem[] EntityFilter {
            get {
                return this.EntityFilterField;
            }
            set {
                this.EntityFilterField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string EntityTypeIdentifier {
            get {
                return this.EntityTypeIdentifierField;
            }
            set {
                this.EntityTypeIdentifierField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IncludeMultipleFieldValues {
            get {
                return this.IncludeMultipleFieldValuesField;
            }
            set {
                this.IncludeMultipleFieldValuesField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsArchived {
            get {
                return this.IsArchivedField;
            }
            set {
                this.IsArchivedField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int MaxResults {
            get {
                return this.MaxResultsField;
            }
            set {
                this.MaxResultsField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public RelatedEntityFilterItem[] RelatedEntityFilter {
            get {
                return this.RelatedEntityFilterField;
            }
            set {
                this.RelatedEntityFilterField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public RelationshipFilterItem[] RelationshipFilter {
            get {
                return this.RelationshipFilterField;
            }
            set {
                this.RelationshipFilterField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public EntityDataItem[] RequestedEntityData {
            get {
                return this.RequestedEntityDataField;
            }
            set {
                this.RequestedEntityDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public RelatedEntityDataItem[] RequestedRelatedEntityData {
            get {
                return this.RequestedRelatedEntityDataField;
            }
            set {
                this.RequestedRelatedEntityDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public RelationshipDataItem[] RequestedRelationshipData {
            get {
                return this.RequestedRelationshipDataField;
            }
            set {
                this.RequestedRelationshipDataField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="FilterItem", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Calnobex.Exess.Services.RelatedEntityFilterItem))]
    public class FilterItem : ItemBase {
        
        private FilterItem[] ChildrenField;
        
        private EntityProperty EntityPropertyField;
        
        private string FieldIdentifierField;
        
        private FilterCondition FilterConditionField;
        
        private bool InverseConditionField;
        
        private ValueType TypeField;
        
        private bool UseDbViewForFieldField;
        
        private Value ValueField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public FilterItem[] Children {
            get {
                return this.ChildrenField;
            }
            set {
                this.ChildrenField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public EntityProperty EntityProperty {
            get {
                return this.EntityPropertyField;
            }
            set {
                this.EntityPropertyField = value;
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
        public FilterCondition FilterCondition {
            get {
                return this.FilterConditionField;
            }
            set {
                this.FilterConditionField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool InverseCondition {
            get {
                return this.InverseConditionField;
            }
            set {
                this.InverseConditionField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ValueType Type {
            get {
                return this.TypeField;
            }
            set {
                this.TypeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool UseDbViewForField {
            get {
                return this.UseDbViewForFieldField;
            }
            set {
                this.UseDbViewForFieldField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public Value Value {
            get {
                return this.ValueField;
            }
            set {
                this.ValueField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="RelatedEntityFilterItem", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public class RelatedEntityFilterItem : FilterItem {
        
        private string RelationshipIdentifierField;
        
        private int RelationshipSideField;
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string RelationshipIdentifier {
            get {
                return this.RelationshipIdentifierField;
            }
            set {
                this.RelationshipIdentifierField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int RelationshipSide {
            get {
                return this.RelationshipSideField;
            }
            set {
                this.RelationshipSideField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="RelationshipFilterItem", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public class RelationshipFilterItem : ItemBase {
        
        private Entity[] EntitiesField;
        
        private FilterCondition FilterConditionField;
        
        private bool InverseConditionField;
        
        private string RelationshipIdentifierField;
        
        private int RelationshipSideField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public Entity[] Entities {
            get {
                return this.EntitiesField;
            }
            set {
                this.EntitiesField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public FilterCondition FilterCondition {
            get {
                return this.FilterConditionField;
            }
            set {
                this.FilterConditionField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool InverseCondition {
            get {
                return this.InverseConditionField;
            }
            set {
                this.InverseConditionField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string RelationshipIdentifier {
            get {
                return this.RelationshipIdentifierField;
            }
            set {
                this.RelationshipIdentifierField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int RelationshipSide {
            get {
                return this.RelationshipSideField;
            }
            set {
                this.RelationshipSideField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="EntityDataItem", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Calnobex.Exess.Services.RelatedEntityDataItem))]
    public class EntityDataItem : ItemBase {
        
        private string CompositionCodeField;
        
        private EntityProperty EntityPropertyField;
        
        private string FieldIdentifierField;
        
        private bool IncludeListItemImageBlackWhiteField;
        
        private bool IncludeListItemImageColorField;
        
        private System.Nullable<bool> IsFrozenField;
        
        private string LanguageIdentifierField;
        
        private string RegionField;
        
        private string ScriptFunctionIdentifierField;
        
        private KeyValuePair[] ScriptFunctionParametersField;
        
        private ValueType TypeField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string CompositionCode {
            get {
                return this.CompositionCodeField;
            }
            set {
                this.CompositionCodeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public EntityProperty EntityProperty {
            get {
                return this.EntityPropertyField;
            }
            set {
                this.EntityPropertyField = value;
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
        public bool IncludeListItemImageBlackWhite {
            get {
                return this.IncludeListItemImageBlackWhiteField;
            }
            set {
                this.IncludeListItemImageBlackWhiteField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IncludeListItemImageColor {
            get {
                return this.IncludeListItemImageColorField;
            }
            set {
                this.IncludeListItemImageColorField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<bool> IsFrozen {
            get {
                return this.IsFrozenField;
            }
            set {
                this.IsFrozenField = value;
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
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Region {
            get {
                return this.RegionField;
            }
            set {
                this.RegionField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ScriptFunctionIdentifier {
            get {
                return this.ScriptFunctionIdentifierField;
            }
            set {
                this.ScriptFunctionIdentifierField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public KeyValuePair[] ScriptFunctionParameters {
            get {
                return this.ScriptFunctionParametersField;
            }
            set {
                this.ScriptFunctionParametersField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ValueType Type {
            get {
                return this.TypeField;
            }
            set {
                this.TypeField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="RelatedEntityDataItem", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public class RelatedEntityDataItem : EntityDataItem {
        
        private string RelationshipIdentifierField;
        
        private int RelationshipSideField;
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string RelationshipIdentifier {
            get {
                return this.RelationshipIdentifierField;
            }
            set {
                this.RelationshipIdentifierField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int RelationshipSide {
            get {
                return this.RelationshipSideField;
            }
            set {
                this.RelationshipSideField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="RelationshipDataItem", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public class RelationshipDataItem : ItemBase {
        
        private bool DoNotFetchEntityDescriptionField;
        
        private string LanguageIdentifierField;
        
        private string RelationshipIdentifierField;
        
        private int RelationshipSideField;
        
        private EntityDataItem[] RequestedEntityDataField;
        
        private RelatedEntityDataItem[] RequestedRelatedEntityDataField;
        
        private RelationshipDataItem[] RequestedRelationshipDataField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool DoNotFetchEntityDescription {
            get {
                return this.DoNotFetchEntityDescriptionField;
            }
            set {
                this.DoNotFetchEntityDescriptionField = value;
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
        public string RelationshipIdentifier {
            get {
                return this.RelationshipIdentifierField;
            }
            set {
                this.RelationshipIdentifierField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int RelationshipSide {
            get {
                return this.RelationshipSideField;
            }
            set {
                this.RelationshipSideField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public EntityDataItem[] RequestedEntityData {
            get {
                return this.RequestedEntityDataField;
            }
            set {
                this.RequestedEntityDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public RelatedEntityDataItem[] RequestedRelatedEntityData {
            get {
                return this.RequestedRelatedEntityDataField;
            }
            set {
                this.RequestedRelatedEntityDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public RelationshipDataItem[] RequestedRelationshipData {
            get {
                return this.RequestedRelationshipDataField;
            }
            set {
                this.RequestedRelationshipDataField = value;
            }
        }
    }
}
