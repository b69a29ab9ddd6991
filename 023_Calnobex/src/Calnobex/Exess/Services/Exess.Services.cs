namespace Calnobex.Exess.Services {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="Document", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public partial class Document : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private KeyValuePair[] AdditionalValuesField;
        private int AttachmentIdField;
        private string CommentField;
        private System.Nullable<System.DateTime> DateField;
        private string DocumentTypeField;
        private string DocumentTypeIdentifierField;
        private string ExtensionField;
        private string FileNameField;
        private string LanguageField;
        private string LanguageIdentifierField;
        private string PathField;
        private string VersionField;
        
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public KeyValuePair[] AdditionalValues {
            get {
                return this.AdditionalValuesField;
            }
            set {
                this.AdditionalValuesField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int AttachmentId {
            get {
                return this.AttachmentIdField;
            }
            set {
                this.AttachmentIdField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Comment {
            get {
                return this.CommentField;
            }
            set {
                this.CommentField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<System.DateTime> Date {
            get {
                return this.DateField;
            }
            set {
                this.DateField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string DocumentType {
            get {
                return this.DocumentTypeField;
            }
            set {
                this.DocumentTypeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string DocumentTypeIdentifier {
            get {
                return this.DocumentTypeIdentifierField;
            }
            set {
                this.DocumentTypeIdentifierField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Extension {
            get {
                return this.ExtensionField;
            }
            set {
                this.ExtensionField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string FileName {
            get {
                return this.FileNameField;
            }
            set {
                this.FileNameField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Language {
            get {
                return this.LanguageField;
            }
            set {
                this.LanguageField = value;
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
        public string Path {
            get {
                return this.PathField;
            }
            set {
                this.PathField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Version {
            get {
                return this.VersionField;
            }
            set {
                this.VersionField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="Unit", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public partial class Unit : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private TranslationValue CodeField;
        private string IdentifierField;
        private TranslationValue NameField;
        
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public TranslationValue Code {
            get {
                return this.CodeField;
            }
            set {
                this.CodeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string Identifier {
            get {
                return this.IdentifierField;
            }
            set {
                this.IdentifierField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public TranslationValue Name {
            get {
                return this.NameField;
            }
            set {
                this.NameField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="GhsClassification", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public partial class GhsClassification : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private string CategoryField;
        private string CodeField;
        private string DescriptionField;
        private string HStatementField;
        private bool IsForcedField;
        
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Category {
            get {
                return this.CategoryField;
            }
            set {
                this.CategoryField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Code {
            get {
                return this.CodeField;
            }
            set {
                this.CodeField = value;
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
        public string HStatement {
            get {
                return this.HStatementField;
            }
            set {
                this.HStatementField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsForced {
            get {
                return this.IsForcedField;
            }
            set {
                this.IsForcedField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="BaseComponent", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public partial class BaseComponent : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private System.Nullable<decimal> AllReportsExactConcentrationField;
        private System.Nullable<decimal> AllReportsMaximumConcentrationField;
        private string AllReportsMaximumSignField;
        private System.Nullable<decimal> AllReportsMinimumConcentrationField;
        private string AllReportsMinimumSignField;
        private string AllReportsOverrideField;
        private ListItem[] AnnexVINotesField;
        private GhsSettingValue[] CalculationExcludedField;
        private ListItem ColorantField;
        private Unit ConcentrationUnitField;
        private GhsSettingValue[] ContributingImpurityStabilizerAdditiveField;
        private System.Nullable<decimal> CsclRawImportedField;
        private System.Nullable<decimal> CsclRawSelfProducedField;
        private System.Nullable<decimal> CsclStockImportedField;
        private System.Nullable<decimal> CsclStockSelfProducedField;
        private bool DsdDpdCalculationExcludedField;
        private bool DsdDpdHazardousField;
        private System.Nullable<decimal> ExactConcentrationField;
        private System.Nullable<decimal> ExactWeightField;
        private int[] ExposureScenarioIdsField;
        private bool GhsJpDisableRegulatoryCheckS15Field;
        private GhsSettingValue[] HazardousField;
        private BaseComponentIgnoreCutOff IgnoreClpCutOffField;
        private BaseComponentIgnoreCutOff IgnoreGhsUkCutOffField;
        private ListItem IncludesSDSField;
        private ListItem IngredientClassField;
        private bool IsActiveComponentField;
        private bool IsCsclExemptedField;
        private System.Nullable<int> KitQuantityField;
        private Unit KitUnitField;
        private bool LeadingEsField;
        private System.Nullable<decimal> MaximumConcentrationField;
        private string MaximumConcentrationOperatorField;
        private System.Nullable<decimal> MaximumWeightField;
        private string MaximumWeightOperatorField;
        private System.Nullable<decimal> MinimumConcentrationField;
        private string MinimumConcentrationOperatorField;
        private System.Nullable<decimal> MinimumWeightField;
        private string MinimumWeightOperatorField;
        private string NonSDSReportOverrideField;
        private Unit OverrideConcentrationUnitField;
        private string OverwriteReportNameField;
        private ListItem PreservativeField;
        private Entity ProductField;
        private SdsRegionReportOverride[] SdsRegionReportOverridesField;
        private bool ShowExactField;
        private GhsShowStatusValue[] ShowStatusField;
        private ListItem UvfilterField;
        private Unit WeightUnitField;
        
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<decimal> AllReportsExactConcentration {
            get {
                return this.AllReportsExactConcentrationField;
            }
            set {
                this.AllReportsExactConcentrationField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<decimal> AllReportsMaximumConcentration {
            get {
                return this.AllReportsMaximumConcentrationField;
            }
            set {
                this.AllReportsMaximumConcentrationField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string AllReportsMaximumSign {
            get {
                return this.AllReportsMaximumSignField;
            }
            set {
                this.AllReportsMaximumSignField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<decimal> AllReportsMinimumConcentration {
            get {
                return this.AllReportsMinimumConcentrationField;
            }
            set {
                this.AllReportsMinimumConcentrationField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string AllReportsMinimumSign {
            get {
                return this.AllReportsMinimumSignField;
            }
            set {
                this.AllReportsMinimumSignField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string AllReportsOverride {
            get {
                return this.AllReportsOverrideField;
            }
            set {
                this.AllReportsOverrideField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ListItem[] AnnexVINotes {
            get {
                return this.AnnexVINotesField;
            }
            set {
                this.AnnexVINotesField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public GhsSettingValue[] CalculationExcluded {
            get {
                return this.CalculationExcludedField;
            }
            set {
                this.CalculationExcludedField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ListItem Colorant {
            get {
                return this.ColorantField;
            }
            set {
                this.ColorantField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public Unit ConcentrationUnit {
            get {
                return this.ConcentrationUnitField;
            }
            set {
                this.ConcentrationUnitField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public GhsSettingValue[] ContributingImpurityStabilizerAdditive {
            get {
                return this.ContributingImpurityStabilizerAdditiveField;
            }
            set {
                this.ContributingImpurityStabilizerAdditiveField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<decimal> CsclRawImported {
            get {
                return this.CsclRawImportedField;
            }
            set {
                this.CsclRawImportedField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<decimal> CsclRawSelfProduced {
            get {
                return this.CsclRawSelfProducedField;
            }
            set {
                this.CsclRawSelfProducedField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<decimal> CsclStockImported {
            get {
                return this.CsclStockImportedField;
            }
            set {
                this.CsclStockImportedField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<decimal> CsclStockSelfProduced {
            get {
                return this.CsclStockSelfProducedField;
            }
            set {
                this.CsclStockSelfProducedField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool DsdDpdCalculationExcluded {
            get {
                return this.DsdDpdCalculationExcludedField;
            }
            set {
                this.DsdDpdCalculationExcludedField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool DsdDpdHazardous {
            get {
                return this.DsdDpdHazardousField;
            }
            set {
                this.DsdDpdHazardousField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<decimal> ExactConcentration {
            get {
                return this.ExactConcentrationField;
            }
            set {
                this.ExactConcentrationField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<decimal> ExactWeight {
            get {
                return this.ExactWeightField;
            }
            set {
                this.ExactWeightField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int[] ExposureScenarioIds {
            get {
                return this.ExposureScenarioIdsField;
            }
            set {
                this.ExposureScenarioIdsField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool GhsJpDisableRegulatoryCheckS15 {
            get {
                return this.GhsJpDisableRegulatoryCheckS15Field;
            }
            set {
                this.GhsJpDisableRegulatoryCheckS15Field = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public GhsSettingValue[] Hazardous {
            get {
                return this.HazardousField;
            }
            set {
                this.HazardousField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public BaseComponentIgnoreCutOff IgnoreClpCutOff {
            get {
                return this.IgnoreClpCutOffField;
            }
            set {
                this.IgnoreClpCutOffField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public BaseComponentIgnoreCutOff IgnoreGhsUkCutOff {
            get {
                return this.IgnoreGhsUkCutOffField;
            }
            set {
                this.IgnoreGhsUkCutOffField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ListItem IncludesSDS {
            get {
                return this.IncludesSDSField;
            }
            set {
                this.IncludesSDSField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ListItem IngredientClass {
            get {
                return this.IngredientClassField;
            }
            set {
                this.IngredientClassField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsActiveComponent {
            get {
                return this.IsActiveComponentField;
            }
            set {
                this.IsActiveComponentField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsCsclExempted {
            get {
                return this.IsCsclExemptedField;
            }
            set {
                this.IsCsclExemptedField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<int> KitQuantity {
            get {
                return this.KitQuantityField;
            }
            set {
                this.KitQuantityField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public Unit KitUnit {
            get {
                return this.KitUnitField;
            }
            set {
                this.KitUnitField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool LeadingEs {
            get {
                return this.LeadingEsField;
            }
            set {
                this.LeadingEsField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<decimal> MaximumConcentration {
            get {
                return this.MaximumConcentrationField;
            }
            set {
                this.MaximumConcentrationField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string MaximumConcentrationOperator {
            get {
                return this.MaximumConcentrationOperatorField;
            }
            set {
                this.MaximumConcentrationOperatorField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<decimal> MaximumWeight {
            get {
                return this.MaximumWeightField;
            }
            set {
                this.MaximumWeightField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string MaximumWeightOperator {
            get {
                return this.MaximumWeightOperatorField;
            }
            set {
                this.MaximumWeightOperatorField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<decimal> MinimumConcentration {
            get {
                return this.MinimumConcentrationField;
            }
            set {
                this.MinimumConcentrationField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string MinimumConcentrationOperator {
            get {
                return this.MinimumConcentrationOperatorField;
            }
            set {
                this.MinimumConcentrationOperatorField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<decimal> MinimumWeight {
            get {
                return this.MinimumWeightField;
            }
            set {
                this.MinimumWeightField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string MinimumWeightOperator {
            get {
                return this.MinimumWeightOperatorField;
            }
            set {
                this.MinimumWeightOperatorField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string NonSDSReportOverride {
            get {
                return this.NonSDSReportOverrideField;
            }
            set {
                this.NonSDSReportOverrideField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public Unit OverrideConcentrationUnit {
            get {
                return this.OverrideConcentrationUnitField;
            }
            set {
                this.OverrideConcentrationUnitField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string OverwriteReportName {
            get {
                return this.OverwriteReportNameField;
            }
            set {
                this.OverwriteReportNameField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ListItem Preservative {
            get {
                return this.PreservativeField;
            }
            set {
                this.PreservativeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public Entity Product {
            get {
                return this.ProductField;
            }
            set {
                this.ProductField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public SdsRegionReportOverride[] SdsRegionReportOverrides {
            get {
                return this.SdsRegionReportOverridesField;
            }
            set {
                this.SdsRegionReportOverridesField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool ShowExact {
            get {
                return this.ShowExactField;
            }
            set {
                this.ShowExactField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public GhsShowStatusValue[] ShowStatus {
            get {
                return this.ShowStatusField;
            }
            set {
                this.ShowStatusField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ListItem Uvfilter {
            get {
                return this.UvfilterField;
            }
            set {
                this.UvfilterField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public Unit WeightUnit {
            get {
                return this.WeightUnitField;
            }
            set {
                this.WeightUnitField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="Component", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public partial class Component : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private Unit ConcentrationUnitField;
        private System.Nullable<decimal> ExactConcentrationField;
        private System.Nullable<decimal> ExactWeightField;
        private int IdField;
        private System.Nullable<int> KitQuantityField;
        private Unit KitUnitField;
        private System.Nullable<decimal> MaximumConcentrationField;
        private string MaximumConcentrationOperatorField;
        private System.Nullable<decimal> MaximumWeightField;
        private string MaximumWeightOperatorField;
        private System.Nullable<decimal> MinimumConcentrationField;
        private string MinimumConcentrationOperatorField;
        private System.Nullable<decimal> MinimumWeightField;
        private string MinimumWeightOperatorField;
        private Entity ProductField;
        private System.Nullable<decimal> QuantityField;
        private Unit WeightUnitField;
        
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public Unit ConcentrationUnit {
            get {
                return this.ConcentrationUnitField;
            }
            set {
                this.ConcentrationUnitField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<decimal> ExactConcentration {
            get {
                return this.ExactConcentrationField;
            }
            set {
                this.ExactConcentrationField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<decimal> ExactWeight {
            get {
                return this.ExactWeightField;
            }
            set {
                this.ExactWeightField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int Id {
            get {
                return this.IdField;
            }
            set {
                this.IdField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<int> KitQuantity {
            get {
                return this.KitQuantityField;
            }
            set {
                this.KitQuantityField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public Unit KitUnit {
            get {
                return this.KitUnitField;
            }
            set {
                this.KitUnitField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<decimal> MaximumConcentration {
            get {
                return this.MaximumConcentrationField;
            }
            set {
                this.MaximumConcentrationField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string MaximumConcentrationOperator {
            get {
                return this.MaximumConcentrationOperatorField;
            }
            set {
                this.MaximumConcentrationOperatorField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<decimal> MaximumWeight {
            get {
                return this.MaximumWeightField;
            }
            set {
                this.MaximumWeightField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string MaximumWeightOperator {
            get {
                return this.MaximumWeightOperatorField;
            }
            set {
                this.MaximumWeightOperatorField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<decimal> MinimumConcentration {
            get {
                return this.MinimumConcentrationField;
            }
            set {
                this.MinimumConcentrationField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string MinimumConcentrationOperator {
            get {
                return this.MinimumConcentrationOperatorField;
            }
            set {
                this.MinimumConcentrationOperatorField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<decimal> MinimumWeight {
            get {
                return this.MinimumWeightField;
            }
            set {
                this.MinimumWeightField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string MinimumWeightOperator {
            get {
                return this.MinimumWeightOperatorField;
            }
            set {
                this.MinimumWeightOperatorField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public Entity Product {
            get {
                return this.ProductField;
            }
            set {
                this.ProductField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<decimal> Quantity {
            get {
                return this.QuantityField;
            }
            set {
                this.QuantityField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public Unit WeightUnit {
            get {
                return this.WeightUnitField;
            }
            set {
                this.WeightUnitField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="CompositionContext", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public partial class CompositionContext : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private string CodeField;
        private string DescriptionField;
        private PredefinedCompositionContext PredefinedContextField;
        
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Code {
            get {
                return this.CodeField;
            }
            set {
                this.CodeField = value;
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
        public PredefinedCompositionContext PredefinedContext {
            get {
                return this.PredefinedContextField;
            }
            set {
                this.PredefinedContextField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="SdsRegionReportOverride", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public partial class SdsRegionReportOverride : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private SdsRegion RegionField;
        private string ValueField;
        
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public SdsRegion Region {
            get {
                return this.RegionField;
            }
            set {
                this.RegionField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string Value {
            get {
                return this.ValueField;
            }
            set {
                this.ValueField = value;
            }
        }
    }
}
