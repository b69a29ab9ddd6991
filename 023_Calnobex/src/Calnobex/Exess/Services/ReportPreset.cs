namespace Calnobex.Exess.Services;

[System.Diagnostics.DebuggerStepThrough]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
[System.Runtime.Serialization.DataContractAttribute(Name="ReportPreset", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
public class ReportPreset : object, System.Runtime.Serialization.IExtensibleDataObject {
    
    private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
    
    private string AdditionalLanguageIdentifiersField;
    
    private bool ApplyReportFlagsField;
    
    private string BartenderFormatFileNameField;
    
    private System.Nullable<int> BartenderNumberOfCopiesField;
    
    private string CountryCodeField;
    
    private string CultureNameField;
    
    private string DestinationFolderField;
    
    private bool ExcludeCorporateBannersField;
    
    private ReportFormat FormatField;
    
    private string IdentifierField;
    
    private bool IncludeExposureScenariosField;
    
    private bool IndicateMissingTranslationsField;
    
    private string LanguageIdentifierField;
    
    private string NameField;
    
    private EntityDataItemValue[] PromptedEntityValuesField;
    
    private RelationshipDataItemValue[] PromptedRelationshipValuesField;
    
    private string ReportFlagsField;
    
    private string ReportTemplateIdentifierField;
    
    public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
        get {
            return this.extensionDataField;
        }
        set {
            this.extensionDataField = value;
        }
    }
    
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
    public string BartenderFormatFileName {
        get {
            return this.BartenderFormatFileNameField;
        }
        set {
            this.BartenderFormatFileNameField = value;
        }
    }
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public System.Nullable<int> BartenderNumberOfCopies {
        get {
            return this.BartenderNumberOfCopiesField;
        }
        set {
            this.BartenderNumberOfCopiesField = value;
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
    public string CultureName {
        get {
            return this.CultureNameField;
        }
        set {
            this.CultureNameField = value;
        }
    }
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public string DestinationFolder {
        get {
            return this.DestinationFolderField;
        }
        set {
            this.DestinationFolderField = value;
        }
    }
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public bool ExcludeCorporateBanners {
        get {
            return this.ExcludeCorporateBannersField;
        }
        set {
            this.ExcludeCorporateBannersField = value;
        }
    }
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public ReportFormat Format {
        get {
            return this.FormatField;
        }
        set {
            this.FormatField = value;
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
    public string Name {
        get {
            return this.NameField;
        }
        set {
            this.NameField = value;
        }
    }
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public EntityDataItemValue[] PromptedEntityValues {
        get {
            return this.PromptedEntityValuesField;
        }
        set {
            this.PromptedEntityValuesField = value;
        }
    }
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public RelationshipDataItemValue[] PromptedRelationshipValues {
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
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public string ReportTemplateIdentifier {
        get {
            return this.ReportTemplateIdentifierField;
        }
        set {
            this.ReportTemplateIdentifierField = value;
        }
    }
}
