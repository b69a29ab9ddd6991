namespace Calnobex.Exess.Services {
    using System.Runtime.Serialization;

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="CalculateGhsClassificationResult", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public partial class CalculateGhsClassificationResult : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private GhsClassification[] CalculatedClassificationsField;
        
        private string[] ErrorsField;
        
        private string[] WarningsField;
        
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public GhsClassification[] CalculatedClassifications {
            get {
                return this.CalculatedClassificationsField;
            }
            set {
                this.CalculatedClassificationsField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string[] Errors {
            get {
                return this.ErrorsField;
            }
            set {
                this.ErrorsField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string[] Warnings {
            get {
                return this.WarningsField;
            }
            set {
                this.WarningsField = value;
            }
        }
    }
}

namespace Calnobex.Exess.Services {
    using System.Runtime.Serialization;

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ProductInheritance", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public partial class ProductInheritance : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private int ChildProductIdField;
        
        private EntityProperty[] InheritedEntityPropertiesField;
        
        private string[] InheritedFieldIdentifiersField;
        
        private string[] InheritedRelationshipIdentifiersField;
        
        private int ParentProductIdField;
        
        private ProductLibrary ProductLibraryField;
        
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int ChildProductId {
            get {
                return this.ChildProductIdField;
            }
            set {
                this.ChildProductIdField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public EntityProperty[] InheritedEntityProperties {
            get {
                return this.InheritedEntityPropertiesField;
            }
            set {
                this.InheritedEntityPropertiesField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string[] InheritedFieldIdentifiers {
            get {
                return this.InheritedFieldIdentifiersField;
            }
            set {
                this.InheritedFieldIdentifiersField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string[] InheritedRelationshipIdentifiers {
            get {
                return this.InheritedRelationshipIdentifiersField;
            }
            set {
                this.InheritedRelationshipIdentifiersField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int ParentProductId {
            get {
                return this.ParentProductIdField;
            }
            set {
                this.ParentProductIdField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ProductLibrary ProductLibrary {
            get {
                return this.ProductLibraryField;
            }
            set {
                this.ProductLibraryField = value;
            }
        }
    }
}

namespace Calnobex.Exess.Services {
    using System.Runtime.Serialization;

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="AddInheritanceAction", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public partial class AddInheritanceAction : InheritanceAction {
        
        private EntityProperty[] EntityPropertiesField;
        
        private string[] FieldIdentifiersField;
        
        private bool OverwriteExistingValuesField;
        
        private int ParentProductIdField;
        
        private string[] RelationshipIdentifiersField;
        
        private AddInheritanceValues ValuesField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public EntityProperty[] EntityProperties {
            get {
                return this.EntityPropertiesField;
            }
            set {
                this.EntityPropertiesField = value;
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
        public bool OverwriteExistingValues {
            get {
                return this.OverwriteExistingValuesField;
            }
            set {
                this.OverwriteExistingValuesField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int ParentProductId {
            get {
                return this.ParentProductIdField;
            }
            set {
                this.ParentProductIdField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string[] RelationshipIdentifiers {
            get {
                return this.RelationshipIdentifiersField;
            }
            set {
                this.RelationshipIdentifiersField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public AddInheritanceValues Values {
            get {
                return this.ValuesField;
            }
            set {
                this.ValuesField = value;
            }
        }
    }
}

namespace Calnobex.Exess.Services {
    using System.Runtime.Serialization;

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="RemoveInheritanceAction", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public partial class RemoveInheritanceAction : InheritanceAction {
        
        private bool ClearValueField;
        
        private EntityProperty[] EntityPropertiesField;
        
        private string[] FieldIdentifiersField;
        
        private int ParentProductIdField;
        
        private string[] RelationshipIdentifiersField;
        
        private RemoveInheritanceValues ValuesField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool ClearValue {
            get {
                return this.ClearValueField;
            }
            set {
                this.ClearValueField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public EntityProperty[] EntityProperties {
            get {
                return this.EntityPropertiesField;
            }
            set {
                this.EntityPropertiesField = value;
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
        public int ParentProductId {
            get {
                return this.ParentProductIdField;
            }
            set {
                this.ParentProductIdField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string[] RelationshipIdentifiers {
            get {
                return this.RelationshipIdentifiersField;
            }
            set {
                this.RelationshipIdentifiersField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public RemoveInheritanceValues Values {
            get {
                return this.ValuesField;
            }
            set {
                this.ValuesField = value;
            }
        }
    }
}

namespace Calnobex.Exess.Services {
    using System.Runtime.Serialization;

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="AddInheritanceForChildrenAction", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public partial class AddInheritanceForChildrenAction : InheritanceAction {
        
        private EntityProperty[] EntityPropertiesField;
        
        private string[] FieldIdentifiersField;
        
        private bool OverwriteExistingValuesField;
        
        private string[] RelationshipIdentifiersField;
        
        private AddInheritanceValues ValuesField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public EntityProperty[] EntityProperties {
            get {
                return this.EntityPropertiesField;
            }
            set {
                this.EntityPropertiesField = value;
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
        public bool OverwriteExistingValues {
            get {
                return this.OverwriteExistingValuesField;
            }
            set {
                this.OverwriteExistingValuesField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string[] RelationshipIdentifiers {
            get {
                return this.RelationshipIdentifiersField;
            }
            set {
                this.RelationshipIdentifiersField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public AddInheritanceValues Values {
            get {
                return this.ValuesField;
            }
            set {
                this.ValuesField = value;
            }
        }
    }
}

namespace Calnobex.Exess.Services {
    using System.Runtime.Serialization;

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="RemoveInheritanceForChildrenAction", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public partial class RemoveInheritanceForChildrenAction : InheritanceAction {
        
        private bool ClearValueField;
        
        private EntityProperty[] EntityPropertiesField;
        
        private string[] FieldIdentifiersField;
        
        private string[] RelationshipIdentifiersField;
        
        private RemoveInheritanceValues ValuesField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool ClearValue {
            get {
                return this.ClearValueField;
            }
            set {
                this.ClearValueField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public EntityProperty[] EntityProperties {
            get {
                return this.EntityPropertiesField;
            }
            set {
                this.EntityPropertiesField = value;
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
        public string[] RelationshipIdentifiers {
            get {
                return this.RelationshipIdentifiersField;
            }
            set {
                this.RelationshipIdentifiersField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public RemoveInheritanceValues Values {
            get {
                return this.ValuesField;
            }
            set {
                this.ValuesField = value;
            }
        }
    }
}

namespace Calnobex.Exess.Services {
    using System.Runtime.Serialization;

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="AddProductLibraryInheritanceAction", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public partial class AddProductLibraryInheritanceAction : InheritanceAction {
        
        private EntityProperty[] EntityPropertiesField;
        
        private string[] FieldIdentifiersField;
        
        private string[] KeysField;
        
        private bool OverwriteExistingValuesField;
        
        private ProductLibrary ProductLibraryField;
        
        private AddProductLibraryInheritanceValues ValuesField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public EntityProperty[] EntityProperties {
            get {
                return this.EntityPropertiesField;
            }
            set {
                this.EntityPropertiesField = value;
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
        public string[] Keys {
            get {
                return this.KeysField;
            }
            set {
                this.KeysField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool OverwriteExistingValues {
            get {
                return this.OverwriteExistingValuesField;
            }
            set {
                this.OverwriteExistingValuesField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ProductLibrary ProductLibrary {
            get {
                return this.ProductLibraryField;
            }
            set {
                this.ProductLibraryField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public AddProductLibraryInheritanceValues Values {
            get {
                return this.ValuesField;
            }
            set {
                this.ValuesField = value;
            }
        }
    }
}

namespace Calnobex.Exess.Services {
    using System.Runtime.Serialization;

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="UpdateInheritanceLog", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public partial class UpdateInheritanceLog : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private int InheritanceActionNumberField;
        
        private bool InheritanceUpdatedField;
        
        private string LogField;
        
        private int ParentIdField;
        
        private int ProductIdField;
        
        private bool ProductLibraryMatchFoundField;
        
        private bool ProductLibraryMultipleMatchFoundField;
        
        private bool ProductLibraryNoMatchFoundField;
        
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int InheritanceActionNumber {
            get {
                return this.InheritanceActionNumberField;
            }
            set {
                this.InheritanceActionNumberField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool InheritanceUpdated {
            get {
                return this.InheritanceUpdatedField;
            }
            set {
                this.InheritanceUpdatedField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Log {
            get {
                return this.LogField;
            }
            set {
                this.LogField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int ParentId {
            get {
                return this.ParentIdField;
            }
            set {
                this.ParentIdField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int ProductId {
            get {
                return this.ProductIdField;
            }
            set {
                this.ProductIdField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool ProductLibraryMatchFound {
            get {
                return this.ProductLibraryMatchFoundField;
            }
            set {
                this.ProductLibraryMatchFoundField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool ProductLibraryMultipleMatchFound {
            get {
                return this.ProductLibraryMultipleMatchFoundField;
            }
            set {
                this.ProductLibraryMultipleMatchFoundField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool ProductLibraryNoMatchFound {
            get {
                return this.ProductLibraryNoMatchFoundField;
            }
            set {
                this.ProductLibraryNoMatchFoundField = value;
            }
        }
    }
}

namespace Calnobex.Exess.Services {
    using System.Runtime.Serialization;

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="MatchDetail", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(BigMatchDetail))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(LimitValuesMatchDetail))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ProductLibraryEntityTypeMatchDetail))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(LoliMatchDetail))]
    public partial class MatchDetail : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private int IdField;
        
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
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
    }
}

namespace Calnobex.Exess.Services {
    using System.Runtime.Serialization;

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="BigMatchDetail", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public partial class BigMatchDetail : MatchDetail {
        
        private string BigNumberField;
        
        private string CasNumberField;
        
        private string EcCategoryField;
        
        private string EcIndexNumberField;
        
        private string EcNumberField;
        
        private string NameDutchField;
        
        private string NameEnglishField;
        
        private string NameFrenchField;
        
        private string NameGermanField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string BigNumber {
            get {
                return this.BigNumberField;
            }
            set {
                this.BigNumberField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string CasNumber {
            get {
                return this.CasNumberField;
            }
            set {
                this.CasNumberField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string EcCategory {
            get {
                return this.EcCategoryField;
            }
            set {
                this.EcCategoryField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string EcIndexNumber {
            get {
                return this.EcIndexNumberField;
            }
            set {
                this.EcIndexNumberField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string EcNumber {
            get {
                return this.EcNumberField;
            }
            set {
                this.EcNumberField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string NameDutch {
            get {
                return this.NameDutchField;
            }
            set {
                this.NameDutchField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string NameEnglish {
            get {
                return this.NameEnglishField;
            }
            set {
                this.NameEnglishField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string NameFrench {
            get {
                return this.NameFrenchField;
            }
            set {
                this.NameFrenchField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string NameGerman {
            get {
                return this.NameGermanField;
            }
            set {
                this.NameGermanField = value;
            }
        }
    }
}

namespace Calnobex.Exess.Services {
    using System.Runtime.Serialization;

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="LimitValuesMatchDetail", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public partial class LimitValuesMatchDetail : MatchDetail {
        
        private string CasNumberField;
        
        private string CdpKeyField;
        
        private int CdpViewIdField;
        
        private string CdpViewNameField;
        
        private string CommentField;
        
        private string EcNumberField;
        
        private string IdentificationField;
        
        private string LocalNameField;
        
        private string LocalNameFieldIdentifierField;
        
        private string UnitIdentifierField;
        
        private string ValueFieldIdentifierField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string CasNumber {
            get {
                return this.CasNumberField;
            }
            set {
                this.CasNumberField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string CdpKey {
            get {
                return this.CdpKeyField;
            }
            set {
                this.CdpKeyField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int CdpViewId {
            get {
                return this.CdpViewIdField;
            }
            set {
                this.CdpViewIdField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string CdpViewName {
            get {
                return this.CdpViewNameField;
            }
            set {
                this.CdpViewNameField = value;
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
        public string EcNumber {
            get {
                return this.EcNumberField;
            }
            set {
                this.EcNumberField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Identification {
            get {
                return this.IdentificationField;
            }
            set {
                this.IdentificationField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string LocalName {
            get {
                return this.LocalNameField;
            }
            set {
                this.LocalNameField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string LocalNameFieldIdentifier {
            get {
                return this.LocalNameFieldIdentifierField;
            }
            set {
                this.LocalNameFieldIdentifierField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string UnitIdentifier {
            get {
                return this.UnitIdentifierField;
            }
            set {
                this.UnitIdentifierField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ValueFieldIdentifier {
            get {
                return this.ValueFieldIdentifierField;
            }
            set {
                this.ValueFieldIdentifierField = value;
            }
        }
    }
}

namespace Calnobex.Exess.Services {
    using System.Runtime.Serialization;

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ProductLibraryEntityTypeMatchDetail", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public partial class ProductLibraryEntityTypeMatchDetail : MatchDetail {
        
        private string IdentifierField;
        
        private EntityDataItemValue[] ValuesField;
        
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
        public EntityDataItemValue[] Values {
            get {
                return this.ValuesField;
            }
            set {
                this.ValuesField = value;
            }
        }
    }
}
