namespace Calnobex.Exess.Services {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="CreateOrUpdateEntitiesResult", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public class CreateOrUpdateEntitiesResult : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private int[] CreatedEntityIdsField;
        
        private int[] UpdatedEntityIdsField;
        
        private EntityValidationMessages[] ValidationMessagesField;
        
        /// <summary>
        /// Provides access to additional data fields not specified in the service contract.
        /// </summary>
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int[] CreatedEntityIds {
            get {
                return this.CreatedEntityIdsField;
            }
            set {
                this.CreatedEntityIdsField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int[] UpdatedEntityIds {
            get {
                return this.UpdatedEntityIdsField;
            }
            set {
                this.UpdatedEntityIdsField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public EntityValidationMessages[] ValidationMessages {
            get {
                return this.ValidationMessagesField;
            }
            set {
                this.ValidationMessagesField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="Report", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public class Report : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private byte[] DataField;
        
        private string NameField;
        
        private EntityValidationMessages[] WarningsField;
        
        /// <summary>
        /// Provides access to additional data fields not specified in the service contract.
        /// </summary>
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public byte[] Data {
            get {
                return this.DataField;
            }
            set {
                this.DataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Name {
            get {
                return this.NameField;
            }
            set {
                this.NameField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public EntityValidationMessages[] Warnings {
            get {
                return this.WarningsField;
            }
            set {
                this.WarningsField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="CanDeleteEntitiesResultItem", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public class CanDeleteEntitiesResultItem : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private bool CanBeDeletedField;
        
        private int EntityIdField;
        
        private string MessageField;
        
        /// <summary>
        /// Provides access to additional data fields not specified in the service contract.
        /// </summary>
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool CanBeDeleted {
            get {
                return this.CanBeDeletedField;
            }
            set {
                this.CanBeDeletedField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int EntityId {
            get {
                return this.EntityIdField;
            }
            set {
                this.EntityIdField = value;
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
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="GenerateReportSetsResult", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public class GenerateReportSetsResult : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private string[] ErrorMessagesField;
        
        private bool FailureField;
        
        private string[] InfoMessagesField;
        
        private string[] PublichemExportInfoMessagesField;
        
        private string[] WarningMessagesField;
        
        /// <summary>
        /// Provides access to additional data fields not specified in the service contract.
        /// </summary>
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string[] ErrorMessages {
            get {
                return this.ErrorMessagesField;
            }
            set {
                this.ErrorMessagesField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool Failure {
            get {
                return this.FailureField;
            }
            set {
                this.FailureField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string[] InfoMessages {
            get {
                return this.InfoMessagesField;
            }
            set {
                this.InfoMessagesField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string[] PublichemExportInfoMessages {
            get {
                return this.PublichemExportInfoMessagesField;
            }
            set {
                this.PublichemExportInfoMessagesField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string[] WarningMessages {
            get {
                return this.WarningMessagesField;
            }
            set {
                this.WarningMessagesField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="IndexFieldResult", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public class IndexFieldResult : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private string FailureReasonField;
        
        private string FieldIdentifierField;
        
        private bool SuccessField;
        
        /// <summary>
        /// Provides access to additional data fields not specified in the service contract.
        /// </summary>
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string FailureReason {
            get {
                return this.FailureReasonField;
            }
            set {
                this.FailureReasonField = value;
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
        public bool Success {
            get {
                return this.SuccessField;
            }
            set {
                this.SuccessField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="ServiceField", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public class ServiceField : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private bool AllowEditWhenUsedInAPredefinedListField;

        private bool AllowRichTextInputField;

        private bool ApplyCustomSortingToValueField;
        
        private bool CanBeOverriddenField;
        
        private string DescriptionField;

        private bool DetectHyperlinksField;

        private bool DisableAddingAFileField;

        private bool DisableAddingALinkField;

        private bool DisableChangeLoggingField;

        private bool DisableInheritanceField;

        private bool DisableListItemCreationField;

        private bool DisableRegionHandlingField;
        
        private string EntityTypeIdentifierField;
        
        private bool ExcludeFromBlockLogicField;

        private bool ExcludeFromCopyField;
        
        private Calnobex.Exess.Services.FieldType? FieldTypeField;
        
        private GhsVersion? GhsVersionField;
        
        private string GuidField;

        private bool HasAdditionalTextField;

        private bool HasCodeField;

        private bool HasCommentField;

        private bool HasDescriptionField;

        private bool HasImageField;

        private bool HasOperatorField;

        private bool HasRangeField;

        private bool HasTimePortionField;
        
        private string IdentifierField;
        
        private string InputMaskField;

        private bool IsMandatoryField;

        private bool IsMultiLingualField;

        private bool IsMultiSelectField;

        private bool IsObsoleteField;

        private bool IsPredefinedField;

        private bool IsTypeIndicatorFieldField;

        private bool IsUniqueField;
        
        private Calnobex.Exess.Services.ListShowOption? ListShowOptionField;
        
        private Calnobex.Exess.Services.TranslationValue NameField;
        
        private int? NumericScaleField;

        private bool PromptableForReportsField;
        
        private string ReportFlagsField;
        
        private string SdsEuSectionsField;

        private bool ShowAllDecimalDigitsField;

        private bool ShowAsGridField;

        private bool ShowThousandsSeparatorField;

        private bool ShowValuesExactlyAsEnteredField;
        
        private Calnobex.Exess.Services.Unit[] UnitsField;

        private bool UseCustomSortingField;
        
        /// <summary>
        /// Provides access to additional data fields not specified in the service contract.
        /// </summary>
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool AllowEditWhenUsedInAPredefinedList {
            get {
                return this.AllowEditWhenUsedInAPredefinedListField;
            }
            set {
                this.AllowEditWhenUsedInAPredefinedListField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool AllowRichTextInput {
            get {
                return this.AllowRichTextInputField;
            }
            set {
                this.AllowRichTextInputField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool ApplyCustomSortingToValue {
            get {
                return this.ApplyCustomSortingToValueField;
            }
            set {
                this.ApplyCustomSortingToValueField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool CanBeOverridden {
            get {
                return this.CanBeOverriddenField;
            }
            set {
                this.CanBeOverriddenField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Description {
            get {
                return this.DescriptionField;
            }
            set {
                this.DescriptionField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool DetectHyperlinks {
            get {
                return this.DetectHyperlinksField;
            }
            set {
                this.DetectHyperlinksField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool DisableAddingAFile {
            get {
                return this.DisableAddingAFileField;
            }
            set {
                this.DisableAddingAFileField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool DisableAddingALink {
            get {
                return this.DisableAddingALinkField;
            }
            set {
                this.DisableAddingALinkField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool DisableChangeLogging {
            get {
                return this.DisableChangeLoggingField;
            }
            set {
                this.DisableChangeLoggingField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool DisableInheritance {
            get {
                return this.DisableInheritanceField;
            }
            set {
                this.DisableInheritanceField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool DisableListItemCreation {
            get {
                return this.DisableListItemCreationField;
            }
            set {
                this.DisableListItemCreationField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool DisableRegionHandling {
            get {
                return this.DisableRegionHandlingField;
            }
            set {
                this.DisableRegionHandlingField = value;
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
        public bool ExcludeFromBlockLogic {
            get {
                return this.ExcludeFromBlockLogicField;
            }
            set {
                this.ExcludeFromBlockLogicField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool ExcludeFromCopy {
            get {
                return this.ExcludeFromCopyField;
            }
            set {
                this.ExcludeFromCopyField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public Calnobex.Exess.Services.FieldType? FieldType {
            get {
                return this.FieldTypeField;
            }
            set {
                this.FieldTypeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public GhsVersion? GhsVersion {
            get {
                return this.GhsVersionField;
            }
            set {
                this.GhsVersionField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Guid {
            get {
                return this.GuidField;
            }
            set {
                this.GuidField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool HasAdditionalText {
            get {
                return this.HasAdditionalTextField;
            }
            set {
                this.HasAdditionalTextField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool HasCode {
            get {
                return this.HasCodeField;
            }
            set {
                this.HasCodeField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool HasComment {
            get {
                return this.HasCommentField;
            }
            set {
                this.HasCommentField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool HasDescription {
            get {
                return this.HasDescriptionField;
            }
            set {
                this.HasDescriptionField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool HasImage {
            get {
                return this.HasImageField;
            }
            set {
                this.HasImageField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool HasOperator {
            get {
                return this.HasOperatorField;
            }
            set {
                this.HasOperatorField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool HasRange {
            get {
                return this.HasRangeField;
            }
            set {
                this.HasRangeField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool HasTimePortion {
            get {
                return this.HasTimePortionField;
            }
            set {
                this.HasTimePortionField = value;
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
        public string InputMask {
            get {
                return this.InputMaskField;
            }
            set {
                this.InputMaskField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsMandatory {
            get {
                return this.IsMandatoryField;
            }
            set {
                this.IsMandatoryField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsMultiLingual {
            get {
                return this.IsMultiLingualField;
            }
            set {
                this.IsMultiLingualField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsMultiSelect {
            get {
                return this.IsMultiSelectField;
            }
            set {
                this.IsMultiSelectField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsObsolete {
            get {
                return this.IsObsoleteField;
            }
            set {
                this.IsObsoleteField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsPredefined {
            get {
                return this.IsPredefinedField;
            }
            set {
                this.IsPredefinedField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsTypeIndicatorField {
            get {
                return this.IsTypeIndicatorFieldField;
            }
            set {
                this.IsTypeIndicatorFieldField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsUnique {
            get {
                return this.IsUniqueField;
            }
            set {
                this.IsUniqueField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public Calnobex.Exess.Services.ListShowOption? ListShowOption {
            get {
                return this.ListShowOptionField;
            }
            set {
                this.ListShowOptionField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public Calnobex.Exess.Services.TranslationValue Name {
            get {
                return this.NameField;
            }
            set {
                this.NameField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int? NumericScale {
            get {
                return this.NumericScaleField;
            }
            set {
                this.NumericScaleField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool PromptableForReports {
            get {
                return this.PromptableForReportsField;
            }
            set {
                this.PromptableForReportsField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ReportFlags {
            get {
                return this.ReportFlagsField;
            }
            set {
                this.ReportFlagsField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string SdsEuSections {
            get {
                return this.SdsEuSectionsField;
            }
            set {
                this.SdsEuSectionsField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool ShowAllDecimalDigits {
            get {
                return this.ShowAllDecimalDigitsField;
            }
            set {
                this.ShowAllDecimalDigitsField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool ShowAsGrid {
            get {
                return this.ShowAsGridField;
            }
            set {
                this.ShowAsGridField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool ShowThousandsSeparator {
            get {
                return this.ShowThousandsSeparatorField;
            }
            set {
                this.ShowThousandsSeparatorField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool ShowValuesExactlyAsEntered {
            get {
                return this.ShowValuesExactlyAsEnteredField;
            }
            set {
                this.ShowValuesExactlyAsEnteredField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public Calnobex.Exess.Services.Unit[] Units {
            get {
                return this.UnitsField;
            }
            set {
                this.UnitsField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool UseCustomSorting {
            get {
                return this.UseCustomSortingField;
            }
            set {
                this.UseCustomSortingField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="GetEntityChangeLogResult", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public class GetEntityChangeLogResult : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private string ErrorMessageField;
        
        private Calnobex.Exess.Services.DataContracts.LogEntry[] ResultField;
        
        /// <summary>
        /// Provides access to additional data fields not specified in the service contract.
        /// </summary>
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ErrorMessage {
            get {
                return this.ErrorMessageField;
            }
            set {
                this.ErrorMessageField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute( )]
        public Calnobex.Exess.Services.DataContracts.LogEntry[] Result {
            get {
                return this.ResultField;
            }
            set {
                this.ResultField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="ApplyBlockLog", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public class ApplyBlockLog : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private string ActionField;
        
        private int AlternateIndexField;
        
        private string BlockIdentifierField;
        
        private string BlockNameField;
        
        private string FldIdentifierField;
        
        private string FldNameField;
        
        private string ProductField;
        
        private string RemarkField;
        
        /// <summary>
        /// Provides access to additional data fields not specified in the service contract.
        /// </summary>
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Action {
            get {
                return this.ActionField;
            }
            set {
                this.ActionField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int AlternateIndex {
            get {
                return this.AlternateIndexField;
            }
            set {
                this.AlternateIndexField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string BlockIdentifier {
            get {
                return this.BlockIdentifierField;
            }
            set {
                this.BlockIdentifierField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string BlockName {
            get {
                return this.BlockNameField;
            }
            set {
                this.BlockNameField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string FldIdentifier {
            get {
                return this.FldIdentifierField;
            }
            set {
                this.FldIdentifierField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string FldName {
            get {
                return this.FldNameField;
            }
            set {
                this.FldNameField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Product {
            get {
                return this.ProductField;
            }
            set {
                this.ProductField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Remark {
            get {
                return this.RemarkField;
            }
            set {
                this.RemarkField = value;
            }
        }
    }
}
