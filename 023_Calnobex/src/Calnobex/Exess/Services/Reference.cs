namespace Calnobex.Exess.Services {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Runtime.Serialization.DataContractAttribute(Name="UserContext", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public partial class UserContext : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool EnforceRestrictionsField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool LoadPreAssignedRolesField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string LoginNameField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string[] RuntimeRolesField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool EnforceRestrictions {
            get {
                return this.EnforceRestrictionsField;
            }
            set {
                this.EnforceRestrictionsField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool LoadPreAssignedRoles {
            get {
                return this.LoadPreAssignedRolesField;
            }
            set {
                this.LoadPreAssignedRolesField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string LoginName {
            get {
                return this.LoginNameField;
            }
            set {
                this.LoginNameField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string[] RuntimeRoles {
            get {
                return this.RuntimeRolesField;
            }
            set {
                this.RuntimeRolesField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Runtime.Serialization.DataContractAttribute(Name="CreateOrUpdateEntitiesParams", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public partial class CreateOrUpdateEntitiesParams : Params {
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private Entity[] EntitiesField;
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public Entity[] Entities {
            get {
                return this.EntitiesField;
            }
            set {
                this.EntitiesField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Runtime.Serialization.DataContractAttribute(Name="GenerateReportParams", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public partial class GenerateReportParams : Params {
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string AdditionalLanguageIdentifiersField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool ApplyReportFlagsField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int BartenderNumberOfCopiesField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string BartenderPrinterNameField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string BartenderTemplateFilePathField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string CountryCodeField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string CultureInfoField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int DirectPrintingNumberOfCopiesField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string DirectPrintingPrinterField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int EntityIdField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int[] EntityIdsField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private Calnobex.Exess.Services.ReportFormat FormatField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool GetReportDataIfSaveFileField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool IncludeExposureScenariosField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool IndicateMissingTranslationsField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string LanguageIdentifierField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private Calnobex.Exess.Services.EntityDataItemValue[] PromptedEntityValuesField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private Calnobex.Exess.Services.RelationshipDataItemValue[] PromptedRelationshipValuesField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ReportFlagsField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ReportTemplateIdentifierField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool SaveFileField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string SaveFilePathField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string AdditionalLanguageIdentifiers {
            get {
                return this.AdditionalLanguageIdentifiersField;
            }
            set {
                this.AdditionalLanguageIdentifiersField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool ApplyReportFlags {
            get {
                return this.ApplyReportFlagsField;
            }
            set {
                this.ApplyReportFlagsField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int BartenderNumberOfCopies {
            get {
                return this.BartenderNumberOfCopiesField;
            }
            set {
                this.BartenderNumberOfCopiesField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string BartenderPrinterName {
            get {
                return this.BartenderPrinterNameField;
            }
            set {
                this.BartenderPrinterNameField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string BartenderTemplateFilePath {
            get {
                return this.BartenderTemplateFilePathField;
            }
            set {
                this.BartenderTemplateFilePathField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string CountryCode {
            get {
                return this.CountryCodeField;
            }
            set {
                this.CountryCodeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string CultureInfo {
            get {
                return this.CultureInfoField;
            }
            set {
                this.CultureInfoField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int DirectPrintingNumberOfCopies {
            get {
                return this.DirectPrintingNumberOfCopiesField;
            }
            set {
                this.DirectPrintingNumberOfCopiesField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string DirectPrintingPrinter {
            get {
                return this.DirectPrintingPrinterField;
            }
            set {
                this.DirectPrintingPrinterField = value;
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
        public int[] EntityIds {
            get {
                return this.EntityIdsField;
            }
            set {
                this.EntityIdsField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public Calnobex.Exess.Services.ReportFormat Format {
            get {
                return this.FormatField;
            }
            set {
                this.FormatField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool GetReportDataIfSaveFile {
            get {
                return this.GetReportDataIfSaveFileField;
            }
            set {
                this.GetReportDataIfSaveFileField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IncludeExposureScenarios {
            get {
                return this.IncludeExposureScenariosField;
            }
            set {
                this.IncludeExposureScenariosField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IndicateMissingTranslations {
            get {
                return this.IndicateMissingTranslationsField;
            }
            set {
                this.IndicateMissingTranslationsField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string LanguageIdentifier {
            get {
                return this.LanguageIdentifierField;
            }
            set {
                this.LanguageIdentifierField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public Calnobex.Exess.Services.EntityDataItemValue[] PromptedEntityValues {
            get {
                return this.PromptedEntityValuesField;
            }
            set {
                this.PromptedEntityValuesField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public Calnobex.Exess.Services.RelationshipDataItemValue[] PromptedRelationshipValues {
            get {
                return this.PromptedRelationshipValuesField;
            }
            set {
                this.PromptedRelationshipValuesField = value;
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
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string ReportTemplateIdentifier {
            get {
                return this.ReportTemplateIdentifierField;
            }
            set {
                this.ReportTemplateIdentifierField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool SaveFile {
            get {
                return this.SaveFileField;
            }
            set {
                this.SaveFileField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string SaveFilePath {
            get {
                return this.SaveFilePathField;
            }
            set {
                this.SaveFilePathField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ExportToXmlParams", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public partial class ExportToXmlParams : Params {
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool DoNotExportEmptyFieldValuesField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool DoNotExportEmptyTranslationsField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int EntityIdField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool ExportRelatedListItemsTextSnippetsAndUnitsField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string[] FieldIdentifiersField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string[] LanguageIdentifiersField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string[] PropertiesField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool DoNotExportEmptyFieldValues {
            get {
                return this.DoNotExportEmptyFieldValuesField;
            }
            set {
                this.DoNotExportEmptyFieldValuesField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool DoNotExportEmptyTranslations {
            get {
                return this.DoNotExportEmptyTranslationsField;
            }
            set {
                this.DoNotExportEmptyTranslationsField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public int EntityId {
            get {
                return this.EntityIdField;
            }
            set {
                this.EntityIdField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool ExportRelatedListItemsTextSnippetsAndUnits {
            get {
                return this.ExportRelatedListItemsTextSnippetsAndUnitsField;
            }
            set {
                this.ExportRelatedListItemsTextSnippetsAndUnitsField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string[] FieldIdentifiers {
            get {
                return this.FieldIdentifiersField;
            }
            set {
                this.FieldIdentifiersField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string[] LanguageIdentifiers {
            get {
                return this.LanguageIdentifiersField;
            }
            set {
                this.LanguageIdentifiersField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string[] Properties {
            get {
                return this.PropertiesField;
            }
            set {
                this.PropertiesField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Runtime.Serialization.DataContractAttribute(Name="GetPossibleEntityTextFieldValuesParams", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public partial class GetPossibleEntityTextFieldValuesParams : Params {
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string EntityTypeIdentifierField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string FieldIdentifierField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int FirstResultField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int MaxResultsField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string StartsWithField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool UseIndexField;
        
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
        public int FirstResult {
            get {
                return this.FirstResultField;
            }
            set {
                this.FirstResultField = value;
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
        public string StartsWith {
            get {
                return this.StartsWithField;
            }
            set {
                this.StartsWithField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool UseIndex {
            get {
                return this.UseIndexField;
            }
            set {
                this.UseIndexField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Runtime.Serialization.DataContractAttribute(Name="CanDeleteEntitiesParams", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public partial class CanDeleteEntitiesParams : Params {
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int[] EntityIdsField;
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public int[] EntityIds {
            get {
                return this.EntityIdsField;
            }
            set {
                this.EntityIdsField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Runtime.Serialization.DataContractAttribute(Name="DeleteEntitiesParams", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public partial class DeleteEntitiesParams : Params {
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool CancelDeleteIfWarningsField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int[] EntityIdsField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool CancelDeleteIfWarnings {
            get {
                return this.CancelDeleteIfWarningsField;
            }
            set {
                this.CancelDeleteIfWarningsField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public int[] EntityIds {
            get {
                return this.EntityIdsField;
            }
            set {
                this.EntityIdsField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Runtime.Serialization.DataContractAttribute(Name="GenerateReportSetsParams", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public partial class GenerateReportSetsParams : Params {
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int DirectPrintingNumberOfCopiesField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string DirectPrintingPrinterField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool IsPublichemExportField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private Calnobex.Exess.Services.EntityDataItemValue[] PromptedEntityValuesField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private Calnobex.Exess.Services.RelationshipDataItemValue[] PromptedRelationshipValuesField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private Calnobex.Exess.Services.ServiceReportSetGenerationItem[] ReportSetGenerationItemsField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int DirectPrintingNumberOfCopies {
            get {
                return this.DirectPrintingNumberOfCopiesField;
            }
            set {
                this.DirectPrintingNumberOfCopiesField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string DirectPrintingPrinter {
            get {
                return this.DirectPrintingPrinterField;
            }
            set {
                this.DirectPrintingPrinterField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsPublichemExport {
            get {
                return this.IsPublichemExportField;
            }
            set {
                this.IsPublichemExportField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public Calnobex.Exess.Services.EntityDataItemValue[] PromptedEntityValues {
            get {
                return this.PromptedEntityValuesField;
            }
            set {
                this.PromptedEntityValuesField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public Calnobex.Exess.Services.RelationshipDataItemValue[] PromptedRelationshipValues {
            get {
                return this.PromptedRelationshipValuesField;
            }
            set {
                this.PromptedRelationshipValuesField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public Calnobex.Exess.Services.ServiceReportSetGenerationItem[] ReportSetGenerationItems {
            get {
                return this.ReportSetGenerationItemsField;
            }
            set {
                this.ReportSetGenerationItemsField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Runtime.Serialization.DataContractAttribute(Name="IndexFieldsParams", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public partial class IndexFieldsParams : Params {
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string EntityTypeIdentifierField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string[] FieldIdentifiersField;
        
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
        public string[] FieldIdentifiers {
            get {
                return this.FieldIdentifiersField;
            }
            set {
                this.FieldIdentifiersField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Runtime.Serialization.DataContractAttribute(Name="GetFieldsParams", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public partial class GetFieldsParams : Params {
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string EntityTypeIdentifierField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private FieldsFilter FilterField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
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
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public FieldsFilter Filter {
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ImportExessXmlParams", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public partial class ImportExessXmlParams : Params {
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private byte[] XmlFileField;
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public byte[] XmlFile {
            get {
                return this.XmlFileField;
            }
            set {
                this.XmlFileField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Runtime.Serialization.DataContractAttribute(Name="SetTransportDataParams", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public partial class SetTransportDataParams : Params {
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string KeyField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int ProductIdField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private Calnobex.Exess.Services.TransportRegulation TransportRegulationField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Key {
            get {
                return this.KeyField;
            }
            set {
                this.KeyField = value;
            }
        }
        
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
        public Calnobex.Exess.Services.TransportRegulation TransportRegulation {
            get {
                return this.TransportRegulationField;
            }
            set {
                this.TransportRegulationField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ApplyBlocksParams", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public partial class ApplyBlocksParams : Params {
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private ApplyBlocksOption ApplyBlocksOptionField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ClearDataSequenceIdentifiersField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int ProductIdField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string SequenceIdentifierField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ApplyBlocksOption ApplyBlocksOption {
            get {
                return this.ApplyBlocksOptionField;
            }
            set {
                this.ApplyBlocksOptionField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ClearDataSequenceIdentifiers {
            get {
                return this.ClearDataSequenceIdentifiersField;
            }
            set {
                this.ClearDataSequenceIdentifiersField = value;
            }
        }
        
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
        public string SequenceIdentifier {
            get {
                return this.SequenceIdentifierField;
            }
            set {
                this.SequenceIdentifierField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Runtime.Serialization.DataContractAttribute(Name="CalculateGhsClassificationParams", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public partial class CalculateGhsClassificationParams : Params {
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool AllowSwitchOffInheritanceField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private GhsVersion GhsVersionField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int ProductIdField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool RecalculateComponentsField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool AllowSwitchOffInheritance {
            get {
                return this.AllowSwitchOffInheritanceField;
            }
            set {
                this.AllowSwitchOffInheritanceField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public GhsVersion GhsVersion {
            get {
                return this.GhsVersionField;
            }
            set {
                this.GhsVersionField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public int ProductId {
            get {
                return this.ProductIdField;
            }
            set {
                this.ProductIdField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool RecalculateComponents {
            get {
                return this.RecalculateComponentsField;
            }
            set {
                this.RecalculateComponentsField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Runtime.Serialization.DataContractAttribute(Name="GenerateGhsCalculationReportParams", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public partial class GenerateGhsCalculationReportParams : Params {
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Nullable<bool> AcuteToxHideNegligibleValuesField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Nullable<bool> EnviAcuteHideNegligibleIngredientsField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Nullable<bool> EnviChronicHideNegligibleIngredientsField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private GhsVersion GhsVersionField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Nullable<bool> HealthAddHideIngredientsWithoutClassifField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Nullable<bool> HealthAddHideNegligibleIngredientsField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Nullable<int> NumberOfDecimalsField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Nullable<bool> OnlyShowPPhrasesForLabelField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Nullable<bool> PhysChemHideMismatchPhysicalStateDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Nullable<bool> PhysChemHideNegligibleIngredientsField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int ProductIdField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<bool> AcuteToxHideNegligibleValues {
            get {
                return this.AcuteToxHideNegligibleValuesField;
            }
            set {
                this.AcuteToxHideNegligibleValuesField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<bool> EnviAcuteHideNegligibleIngredients {
            get {
                return this.EnviAcuteHideNegligibleIngredientsField;
            }
            set {
                this.EnviAcuteHideNegligibleIngredientsField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<bool> EnviChronicHideNegligibleIngredients {
            get {
                return this.EnviChronicHideNegligibleIngredientsField;
            }
            set {
                this.EnviChronicHideNegligibleIngredientsField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public GhsVersion GhsVersion {
            get {
                return this.GhsVersionField;
            }
            set {
                this.GhsVersionField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<bool> HealthAddHideIngredientsWithoutClassif {
            get {
                return this.HealthAddHideIngredientsWithoutClassifField;
            }
            set {
                this.HealthAddHideIngredientsWithoutClassifField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<bool> HealthAddHideNegligibleIngredients {
            get {
                return this.HealthAddHideNegligibleIngredientsField;
            }
            set {
                this.HealthAddHideNegligibleIngredientsField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<int> NumberOfDecimals {
            get {
                return this.NumberOfDecimalsField;
            }
            set {
                this.NumberOfDecimalsField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<bool> OnlyShowPPhrasesForLabel {
            get {
                return this.OnlyShowPPhrasesForLabelField;
            }
            set {
                this.OnlyShowPPhrasesForLabelField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<bool> PhysChemHideMismatchPhysicalStateData {
            get {
                return this.PhysChemHideMismatchPhysicalStateDataField;
            }
            set {
                this.PhysChemHideMismatchPhysicalStateDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<bool> PhysChemHideNegligibleIngredients {
            get {
                return this.PhysChemHideNegligibleIngredientsField;
            }
            set {
                this.PhysChemHideNegligibleIngredientsField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public int ProductId {
            get {
                return this.ProductIdField;
            }
            set {
                this.ProductIdField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Runtime.Serialization.DataContractAttribute(Name="GetInheritFromParams", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public partial class GetInheritFromParams : Params {
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool AreInheritorsRequestedField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int ProductIdField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool AreInheritorsRequested {
            get {
                return this.AreInheritorsRequestedField;
            }
            set {
                this.AreInheritorsRequestedField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public int ProductId {
            get {
                return this.ProductIdField;
            }
            set {
                this.ProductIdField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Runtime.Serialization.DataContractAttribute(Name="UpdateInheritanceParams", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public partial class UpdateInheritanceParams : Params {
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private InheritanceAction[] InheritanceActionsField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int ProductIdField;
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public InheritanceAction[] InheritanceActions {
            get {
                return this.InheritanceActionsField;
            }
            set {
                this.InheritanceActionsField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public int ProductId {
            get {
                return this.ProductIdField;
            }
            set {
                this.ProductIdField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Runtime.Serialization.DataContractAttribute(Name="SearchProductLibraryMatchParams", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public partial class SearchProductLibraryMatchParams : Params {
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int ProductIdField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private ProductLibrary[] ProductLibrariesField;
        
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
        public ProductLibrary[] ProductLibraries {
            get {
                return this.ProductLibrariesField;
            }
            set {
                this.ProductLibrariesField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Runtime.Serialization.DataContractAttribute(Name="InheritFromProductLibraryParams", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public partial class InheritFromProductLibraryParams : Params {
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private AddProductLibraryInheritanceAction[] ActionsField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int ProductIdField;
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public AddProductLibraryInheritanceAction[] Actions {
            get {
                return this.ActionsField;
            }
            set {
                this.ActionsField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public int ProductId {
            get {
                return this.ProductIdField;
            }
            set {
                this.ProductIdField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Runtime.Serialization.DataContractAttribute(Name="CalculateRsaParams", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public partial class CalculateRsaParams : Params {
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int[] ProductIdsField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string[] RsaEntityIdentifiersToCalculateField;
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public int[] ProductIds {
            get {
                return this.ProductIdsField;
            }
            set {
                this.ProductIdsField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string[] RsaEntityIdentifiersToCalculate {
            get {
                return this.RsaEntityIdentifiersToCalculateField;
            }
            set {
                this.RsaEntityIdentifiersToCalculateField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Runtime.Serialization.DataContractAttribute(Name="CalculateRsaResult", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public partial class CalculateRsaResult : Params {
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private RsaCalculationLog[] LogsField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public RsaCalculationLog[] Logs {
            get {
                return this.LogsField;
            }
            set {
                this.LogsField = value;
            }
        }
    }
}
