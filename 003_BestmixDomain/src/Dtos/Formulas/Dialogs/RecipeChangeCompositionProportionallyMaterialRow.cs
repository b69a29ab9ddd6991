/*
 * A bindable row that pairs a material, given by type name and id, with a result choice, a value
 * type picked from a fixed list and an optional number. Material, Image, Customer, Site and
 * MaterialTypedId hold no stored value; they are computed from MaterialTypeName and MaterialId, so
 * the setters of those two raise notifications for every dependent property. Enum-like choices are
 * stored as name strings and resolved on read, and the resolved properties are JsonIgnore, so JSON
 * carries the names. Each setter returns early when the value is unchanged, so no notification
 * fires in that case.
 */
#nullable enable
namespace Bestmix.Domain.Dtos.Formulas.Dialogs;

using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Newtonsoft.Json;

public class RecipeChangeCompositionProportionallyMaterialRow : OverwritableObjectWithListObjects
{
    /// <summary>
    /// These are the allowed value types; ChangeCompositionValueType resolves its stored name
    /// against them.
    /// </summary>
    private readonly IReadOnlyCollection<BestmixChangeCompositionProportionallyValueType>
        _changeCompositionValueTypes;

    public RecipeChangeCompositionProportionallyMaterialRow(
        int materialId,
        string materialTypeName,
        string changeCompositionResultName,
        IReadOnlyCollection<BestmixChangeCompositionProportionallyValueType> changeCompositionValueTypes)
    {
        MaterialId = materialId;
        MaterialTypeName = materialTypeName;
        ChangeCompositionResultName = changeCompositionResultName;
        // First() throws on an empty collection, so at least one value type must be supplied. The
        // first one becomes the initial selection.
        ChangeCompositionValueTypeName = changeCompositionValueTypes.First().Name;
        _changeCompositionValueTypes = changeCompositionValueTypes;
    }

    public int MaterialId
    {
        get => field;
        set
        {
            if (field == value) return;

            field = value;

            // Each of these computed properties reads this id, so each needs its own notification.
            NotifyOfPropertyChange(nameof(Material));
            NotifyOfPropertyChange(nameof(Image));
            NotifyOfPropertyChange(nameof(Customer));
            NotifyOfPropertyChange(nameof(Site));
            NotifyOfPropertyChange(nameof(MaterialTypedId));
            NotifyOfPropertyChange(nameof(MaterialId));
        }
    }

    [EnumNameField(nameof(MaterialType))]
    public string MaterialTypeName
    {
        get => field;
        set
        {
            // The comparison is ordinal, so names that differ only in case count as a change.
            if (string.Equals(field, value, StringComparison.Ordinal)) return;

            field = value;

            NotifyOfPropertyChange(nameof(MaterialType));
            NotifyOfPropertyChange(nameof(Material));
            NotifyOfPropertyChange(nameof(Image));
            NotifyOfPropertyChange(nameof(Customer));
            NotifyOfPropertyChange(nameof(Site));
            NotifyOfPropertyChange(nameof(MaterialTypedId));
            NotifyOfPropertyChange(nameof(MaterialTypeName));
        }
    }

    [JsonIgnore]
    public NorrorelDomainType MaterialType => NorrorelDomainType.GetByName(MaterialTypeName);

    [JsonIgnore]
    public IMaterial? Material => GetListObject(MaterialType, MaterialId) as IMaterial;

    [JsonIgnore]
    public NorrorelImage? Image
    {
        get
        {
            // The checks run in a fixed order. A non-Phytase enzyme ingredient comes first. For
            // recipes the order is blocked, then fixed, then manual. For products it is blocked,
            // then active, then the plain product image.
            if (Material is ListIngredient listIngredient &&
                listIngredient.EnzymeType is not null &&
                listIngredient.EnzymeTypeName != BestmixEnzymeType.Phytase.Name) return BestmixImage.Enzyme;

            if (Material is ListRecipe listRecipe)
            {
                if (listRecipe.BlockedRecipe)
                    return BestmixImage.BlockedRecipe;

                if (listRecipe.IsFixedInc)
                    return BestmixImage.FixedRecipe;

                if (listRecipe.IsManualInc)
                    return BestmixImage.RecipeManual;
            }
            else if (Material is ListProduct listProduct)
            {
                if (listProduct.BlockedRecipe)
                    return BestmixImage.BlockedProduct;

                if (listProduct.ActiveVersion)
                    return BestmixImage.ActiveProduct;

                return BestmixImage.Product;
            }

            // Plain materials land here, and so do recipes with none of the three flags set.
            // Material must resolve, because it is dereferenced without a check.
            return Material!.Image;
        }
    }

    [JsonIgnore]
    public NorrorelTypedId MaterialTypedId => NorrorelTypedId.Create(MaterialTypeName, MaterialId);

    [JsonIgnore]
    public ListCustomer? Customer => (Material as IHasCustomer)?.Customer;

    [JsonIgnore]
    public ListSite? Site => (Material as IHasSite)?.Site;

    [EnumNameField(nameof(ChangeCompositionResult))]
    public string ChangeCompositionResultName
    {
        get => field;
        set
        {
            if (string.Equals(field, value, StringComparison.Ordinal)) return;

            field = value;

            NotifyOfPropertyChange(nameof(ChangeCompositionResult));
            NotifyOfPropertyChange(nameof(ChangeCompositionResultName));
        }
    }

    [JsonIgnore]
    public BestmixChangeCompositionResult ChangeCompositionResult =>
        NorrorelEnum.GetByName<BestmixChangeCompositionResult>(ChangeCompositionResultName);

    [EnumNameField(nameof(ChangeCompositionValueType))]
    public string ChangeCompositionValueTypeName
    {
        get => field;
        set
        {
            if (string.Equals(field, value, StringComparison.Ordinal)) return;

            field = value;

            NotifyOfPropertyChange(nameof(ChangeCompositionValueType));
            NotifyOfPropertyChange(nameof(ChangeCompositionValueTypeName));
        }
    }

    [JsonIgnore]
    public BestmixChangeCompositionProportionallyValueType ChangeCompositionValueType
    {
        // Looks up the stored name in the list given to the constructor. A name that is not in
        // that list yields null despite the null-forgiving operator.
        get => _changeCompositionValueTypes.FirstOrDefault(t => t.Name == ChangeCompositionValueTypeName)!;
        set
        {
            if (Equals(ChangeCompositionValueType, value))
                return;

            // Assigning the name raises the name notifications through that property's own setter.
            // A null value stores a null name.
            ChangeCompositionValueTypeName = value?.Name;

            NotifyOfPropertyChange(nameof(ChangeCompositionValueType));
        }
    }

    public double? Value
    {
        get => field;
        set
        {
            // Nullable.Equals treats two nulls as equal, so clearing an already empty value raises
            // nothing.
            if (Nullable.Equals(field, value))
                return;

            field = value;

            NotifyOfPropertyChange(nameof(Value));
        }
    }

    [JsonIgnore]
    public bool HasError
    {
        get => field;
        set
        {
            if (field == value)
                return;

            field = value;

            NotifyOfPropertyChange(nameof(HasError));
        }
    }
}
