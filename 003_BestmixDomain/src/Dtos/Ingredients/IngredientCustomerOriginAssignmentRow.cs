/*
 * Wraps one customer ingredient origin for an editable row and tracks edits by comparing JSON.
 * SetSnapshot records the current serialized form, and HasPendingChanges stays true while the
 * present form differs from that record. Call SetSnapshot after loading, because until then the
 * snapshot is null.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects.Ingredients;
using Newtonsoft.Json;
using static Norrorel.Framework.Extensions.JsonExtensions;

namespace Bestmix.Domain.Dtos.Ingredients;

using Norrorel.Framework.DomainObjectInterfaces;

public class IngredientCustomerOriginAssignmentRow : OverwritableObject, IMetaModelObject
{
    private string _originalSnapshot;
    private bool isReadOnly;
    private IngredientCustomerOrigin ingredientOrigin;

    public IngredientCustomerOriginAssignmentRow() { }

    public IngredientCustomerOriginAssignmentRow(IngredientCustomerOrigin ingredientOrigin)
    {
        IngredientOrigin = ingredientOrigin;
    }

    public void SetSnapshot()
    {
        _originalSnapshot = this.ToJson();
    }

    /// <summary>
    /// Kept out of the JSON so that the comparison does not include this flag itself.
    /// </summary>
    [JsonIgnore]
    public bool HasPendingChanges => _originalSnapshot != (this.ToJson());

    [JsonProperty("IR")]
    public bool IsReadOnly
    {
        get => isReadOnly;
        set
        {
            if (isReadOnly == value)
                return;
            isReadOnly = value;
            NotifyOfPropertyChange(nameof(IsReadOnly));
        }
    }

    [JsonProperty("IO")]
    public IngredientCustomerOrigin IngredientOrigin
    {
        get => ingredientOrigin;
        set
        {
            if (Equals(ingredientOrigin, value))
                return;
            ingredientOrigin = value;
            NotifyOfPropertyChange(nameof(IngredientOrigin));
        }
    }

    /// <summary>
    /// Needs IngredientOrigin to be set; after the parameterless constructor it is null until
    /// assigned.
    /// </summary>
    public void UpdateDisplayValue()
    {
        IngredientOrigin.NotifyOfPropertyChange(nameof(IngredientOrigin.DisplayValue));
    }
}
