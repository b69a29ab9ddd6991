// Data contracts of the Exess services that the generated proxy names but no file declares,
// written from their callers in this folder.
#pragma warning disable 1591

namespace Calnobex.Exess.Services {

    [System.Runtime.Serialization.DataContractAttribute(Name="ExportXmlInterfaceParams", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public partial class ExportXmlInterfaceParams : Params {
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="GetDocumentFromSdsComParams", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public partial class GetDocumentFromSdsComParams : Params {
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="GetEntityChangeLogParams", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public partial class GetEntityChangeLogParams : Params {
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="ImportXmlInterfaceParams", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public partial class ImportXmlInterfaceParams : Params {
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="ApplyBlocksResult", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public partial class ApplyBlocksResult : object, System.Runtime.Serialization.IExtensibleDataObject {

        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="CalculateIfraMaxLevelResult", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public partial class CalculateIfraMaxLevelResult : object, System.Runtime.Serialization.IExtensibleDataObject {

        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="CanDeleteEntitiesResult", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public partial class CanDeleteEntitiesResult : object, System.Runtime.Serialization.IExtensibleDataObject {

        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="CrossReferenceTable", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public partial class CrossReferenceTable : object, System.Runtime.Serialization.IExtensibleDataObject {

        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="Entity", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public partial class Entity : object, System.Runtime.Serialization.IExtensibleDataObject {

        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="EntityDataItemValue", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public partial class EntityDataItemValue : object, System.Runtime.Serialization.IExtensibleDataObject {

        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="EntityValidationMessages", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public partial class EntityValidationMessages : object, System.Runtime.Serialization.IExtensibleDataObject {

        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="ExportXmlInterfaceResult", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public partial class ExportXmlInterfaceResult : object, System.Runtime.Serialization.IExtensibleDataObject {

        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="FieldsFilter", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public partial class FieldsFilter : object, System.Runtime.Serialization.IExtensibleDataObject {

        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="GenerateGhsCalculationReportResult", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public partial class GenerateGhsCalculationReportResult : object, System.Runtime.Serialization.IExtensibleDataObject {

        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="GetDocumentFromSdsComResult", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public partial class GetDocumentFromSdsComResult : object, System.Runtime.Serialization.IExtensibleDataObject {

        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="GetFieldsResult", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public partial class GetFieldsResult : object, System.Runtime.Serialization.IExtensibleDataObject {

        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="GetInheritFromResult", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public partial class GetInheritFromResult : object, System.Runtime.Serialization.IExtensibleDataObject {

        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="GetProductUfiResult", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public partial class GetProductUfiResult : object, System.Runtime.Serialization.IExtensibleDataObject {

        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="GhsSettingValue", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public partial class GhsSettingValue : object, System.Runtime.Serialization.IExtensibleDataObject {

        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="GhsShowStatusValue", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public partial class GhsShowStatusValue : object, System.Runtime.Serialization.IExtensibleDataObject {

        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="ImportExessXmlResult", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public partial class ImportExessXmlResult : object, System.Runtime.Serialization.IExtensibleDataObject {

        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="ImportXmlInterfaceResult", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public partial class ImportXmlInterfaceResult : object, System.Runtime.Serialization.IExtensibleDataObject {

        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="IndexFieldsResult", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public partial class IndexFieldsResult : object, System.Runtime.Serialization.IExtensibleDataObject {

        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="InheritFromProductLibraryResult", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public partial class InheritFromProductLibraryResult : object, System.Runtime.Serialization.IExtensibleDataObject {

        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="InheritanceAction", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public partial class InheritanceAction : object, System.Runtime.Serialization.IExtensibleDataObject {

        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="ItemBase", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public partial class ItemBase : object, System.Runtime.Serialization.IExtensibleDataObject {

        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="Language", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public partial class Language : object, System.Runtime.Serialization.IExtensibleDataObject {

        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="ListItem", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public partial class ListItem : object, System.Runtime.Serialization.IExtensibleDataObject {

        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="LoliMatchDetail", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public partial class LoliMatchDetail : object, System.Runtime.Serialization.IExtensibleDataObject {

        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="ProductLibrary", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public partial class ProductLibrary : object, System.Runtime.Serialization.IExtensibleDataObject {

        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="RelationshipDataItemValue", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public partial class RelationshipDataItemValue : object, System.Runtime.Serialization.IExtensibleDataObject {

        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="RsaCalculationLog", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public partial class RsaCalculationLog : object, System.Runtime.Serialization.IExtensibleDataObject {

        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="SearchEntitiesResult", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public partial class SearchEntitiesResult : object, System.Runtime.Serialization.IExtensibleDataObject {

        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="SearchProductLibraryMatchResult", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public partial class SearchProductLibraryMatchResult : object, System.Runtime.Serialization.IExtensibleDataObject {

        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="ServiceReportSetGenerationItem", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public partial class ServiceReportSetGenerationItem : object, System.Runtime.Serialization.IExtensibleDataObject {

        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="TranslationValue", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public partial class TranslationValue : object, System.Runtime.Serialization.IExtensibleDataObject {

        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="UfiInfo", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public partial class UfiInfo : object, System.Runtime.Serialization.IExtensibleDataObject {

        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="UfiResult", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public partial class UfiResult : object, System.Runtime.Serialization.IExtensibleDataObject {

        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="UpdateInheritanceResult", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public partial class UpdateInheritanceResult : object, System.Runtime.Serialization.IExtensibleDataObject {

        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="KeyValuePair", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public partial class KeyValuePair : object, System.Runtime.Serialization.IExtensibleDataObject {

        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="Value", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public partial class Value : object, System.Runtime.Serialization.IExtensibleDataObject {

        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }
    }

}
