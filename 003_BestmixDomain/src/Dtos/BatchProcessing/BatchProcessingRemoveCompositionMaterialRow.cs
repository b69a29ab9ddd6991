/*
 * Names one material to remove from a composition by its id and type name, the only two values
 * that are serialized. MaterialType is looked up from the name, and Material is fetched as the
 * list object of that type and id. Customer, Status, Site and Version are read from the material
 * only when it implements the matching interface, otherwise they are null. DomainKey and
 * MaterialTypedId combine the same two stored values into a key and a typed id.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.BatchProcessing;

public class BatchProcessingRemoveCompositionMaterialRow : OverwritableObjectWithListObjects
{
    [DomainKeyField(1)]
    public int MaterialId { get; set; }

    [EnumNameField("MaterialType")]
    public string MaterialTypeName { get; set; }

    [JsonIgnore]
    public NorrorelDomainType MaterialType => NorrorelDomainType.GetByName(MaterialTypeName);

    /// <summary>
    /// This is null when the object found is not an IMaterial, and then Customer, Status, Site and
    /// Version are null too.
    /// </summary>
    [JsonIgnore]
    public IMaterial Material => GetListObject(MaterialType, MaterialId) as IMaterial;

    [JsonIgnore]
    public NorrorelImage Image => FormulaMaterialImageHelper.GetFormulaChangeCompositionProcessingRowImage(Material);

    [JsonIgnore]
    public string DomainKey => CreateDomainKey(MaterialId, MaterialTypeName);

    [JsonIgnore]
    public NorrorelTypedId MaterialTypedId => NorrorelTypedId.Create(MaterialTypeName, MaterialId);

    [JsonIgnore]
    public ListCustomer Customer => (Material as IHasCustomer)?.Customer;

    [JsonIgnore]
    public ListStatus Status => (Material as IHasStatus)?.Status;

    [JsonIgnore]
    public ListSite Site => (Material as IHasSite)?.Site;

    [JsonIgnore]
    public int? Version => (Material as IHasVersion)?.DisplayVersion;

}
