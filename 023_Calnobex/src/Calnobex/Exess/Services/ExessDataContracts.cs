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

        /// <summary>
        /// On deserialization DataContractSerializer stores here any element this contract does not
        /// declare and writes it back on serialization, so content round-trips even without a
        /// property; for this class that is all content, since it declares no members.
        /// </summary>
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

        /// <summary>
        /// With no data members declared, received table content is reachable only through this
        /// ExtensionDataObject, which offers no typed access.
        /// </summary>
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="Entity", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public partial class Entity : object, System.Runtime.Serialization.IExtensibleDataObject {

        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

        /// <summary>
        /// No Order is given, so the serializer writes base-class members first and then these four
        /// alphabetically: EntityData, EntityTypeIdentifier, Id, RelationshipData. Renaming a
        /// property changes both its element name and its position.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string EntityTypeIdentifier { get; set; }

        /// <summary>
        /// DataContractSerializer does not run constructors, so if the element is absent Id stays 0
        /// and the arrays below stay null rather than empty.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int Id { get; set; }

        /// <summary>
        /// Each item's Value is declared as the base Value contract; the xsi:type in the XML picks
        /// the concrete subtype from the known types listed on Value.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public EntityDataItemValue[] EntityData { get; set; }

        /// <summary>
        /// Entities nest through this member: each RelationshipDataItemValue holds RelatedEntities,
        /// which are Entity instances with their own RelationshipData, so the graph is read to
        /// whatever depth the service sends.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public RelationshipDataItemValue[] RelationshipData { get; set; }
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="EntityDataItemValue", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public partial class EntityDataItemValue : EntityDataItem {

        /// <summary>
        /// Null when the element is missing; otherwise a StringValue, IntValue, ListItemListValue,
        /// TranslationValue, CompositionValue or the base Value itself, so readers test the runtime
        /// type before casting.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public Value Value { get; set; }
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="EntityValidationMessages", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public partial class EntityValidationMessages : object, System.Runtime.Serialization.IExtensibleDataObject {

        /// <summary>
        /// Declares no members, so validation content cannot be read from it in typed form;
        /// whatever the service sends is held only in ExtensionData.
        /// </summary>
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="ExportXmlInterfaceResult", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public partial class ExportXmlInterfaceResult : object, System.Runtime.Serialization.IExtensibleDataObject {

        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="FieldsFilter", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public partial class FieldsFilter : object, System.Runtime.Serialization.IExtensibleDataObject {

        /// <summary>
        /// When an instance is serialized, the only content written is whatever an earlier
        /// deserialization stored here, because the class declares no members of its own.
        /// </summary>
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

        /// <summary>
        /// An array, so the serializer expects one UfiResult child element per entry; an empty
        /// element gives an empty array, while a missing one leaves null.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public UfiResult[] UfiResults { get; set; }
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

        /// <summary>
        /// The only declared member here; a type deriving from this contract would have Name
        /// written before its own members, because base members come first.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Name { get; set; }
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="Language", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public partial class Language : object, System.Runtime.Serialization.IExtensibleDataObject {

        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

        /// <summary>
        /// A plain string with no format set by the contract, so any value the service sends,
        /// including null, is kept as is.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Identifier { get; set; }
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="ListItem", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public partial class ListItem : object, System.Runtime.Serialization.IExtensibleDataObject {

        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

        /// <summary>
        /// Written in the alphabetical order Code, Description, Id, Identifier, so Id is third on
        /// the wire although it is declared first here.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int Id { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Code { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Description { get; set; }

        /// <summary>
        /// Code, Description and Identifier are free strings; nothing in this contract ties them to
        /// Id or to each other.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Identifier { get; set; }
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
    public partial class RelationshipDataItemValue : RelationshipDataItem {

        /// <summary>
        /// Each entry is a full Entity, so a relationship carries its targets' data and their own
        /// relationships, not only their ids.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public Entity[] RelatedEntities { get; set; }
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="RsaCalculationLog", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public partial class RsaCalculationLog : object, System.Runtime.Serialization.IExtensibleDataObject {

        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="SearchEntitiesResult", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public partial class SearchEntitiesResult : object, System.Runtime.Serialization.IExtensibleDataObject {

        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

        /// <summary>
        /// Holds the matched entities; a missing element leaves null, so code that enumerates it
        /// needs a null check.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public Entity[] Entities { get; set; }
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
    public partial class TranslationValue : Value {

        /// <summary>
        /// KeyValuePair here binds to the non-generic contract class in this namespace, not to a
        /// framework pair, so each entry serializes as Key and Value elements in this service's
        /// namespace.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public KeyValuePair[] Value { get; set; }
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="UfiInfo", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public partial class UfiInfo : object, System.Runtime.Serialization.IExtensibleDataObject {

        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

        /// <summary>
        /// FormulationNb is written before OrganisationId by alphabetical order; both are
        /// non-nullable ints, so an omitted element reads as 0 and cannot be told apart from a real
        /// 0.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int FormulationNb { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public int OrganisationId { get; set; }
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="UfiResult", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public partial class UfiResult : object, System.Runtime.Serialization.IExtensibleDataObject {

        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

        /// <summary>
        /// Members go on the wire as ErrorMessage, HasError, UfiCode; the contract links none of
        /// them, so a false HasError with a null UfiCode deserializes without complaint.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool HasError { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ErrorMessage { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string UfiCode { get; set; }
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="UpdateInheritanceResult", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public partial class UpdateInheritanceResult : object, System.Runtime.Serialization.IExtensibleDataObject {

        /// <summary>
        /// Declares no typed members, so a caller can only test the result for null; any content it
        /// carries stays in ExtensionData.
        /// </summary>
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="KeyValuePair", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public partial class KeyValuePair : object, System.Runtime.Serialization.IExtensibleDataObject {

        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

        /// <summary>
        /// Key and Value are both strings and may be null; nothing here checks that keys are unique
        /// within one array.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Key { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Value { get; set; }
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="Value", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(StringValue))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(IntValue))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ListItemListValue))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(TranslationValue))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(CompositionValue))]
    public partial class Value : object, System.Runtime.Serialization.IExtensibleDataObject {

        /// <summary>
        /// The base declares no members of its own; the KnownType list above is what lets a
        /// property typed as Value carry the five subtypes, and a subtype missing from that list
        /// makes the serializer throw a SerializationException.
        /// </summary>
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }
    }


    [System.Runtime.Serialization.DataContractAttribute(Name="StringValue", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public partial class StringValue : Value {

        /// <summary>
        /// In the XML this subtype is marked by an xsi:type naming the StringValue contract, and
        /// its payload is a child element named Value.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Value { get; set; }
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="IntValue", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public partial class IntValue : Value {

        /// <summary>
        /// Non-nullable, so a missing element reads as 0; EmitDefaultValue keeps its default of
        /// true, so a 0 is still written out.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int Value { get; set; }
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="ListItemListValue", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public partial class ListItemListValue : Value {

        /// <summary>
        /// Null and empty stay distinct: an absent element leaves null, and an empty one gives a
        /// zero-length array.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ListItem[] Value { get; set; }
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="CompositionValue", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public partial class CompositionValue : Value {

        /// <summary>
        /// These members go out in the order Code, Components, IsBom, IsDefault.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Code { get; set; }

        /// <summary>
        /// Null when absent; array items are read in document order, so the received order is kept.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public Component[] Components { get; set; }

        /// <summary>
        /// Both flags are non-nullable, so a received composition with neither element reads as
        /// IsBom false and IsDefault false.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsBom { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsDefault { get; set; }
    }

    /// <summary>
    /// Side of a relationship as the service numbers it (the proxy carries it as an int).
    /// </summary>
    public static class RelationshipSide {

        /// <summary>
        /// A const int rather than an enum member, so its value is copied into callers at compile
        /// time and a change needs them rebuilt; only the outgoing side is named here.
        /// </summary>
        public const int Outgoing = 0;
    }

}
