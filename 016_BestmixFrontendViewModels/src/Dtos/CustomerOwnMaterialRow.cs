/*
 * Presents a ListIngredient as a bindable row that also fills the security item interfaces. Code,
 * folder, customer and status text and the permission flags are read through from the ingredient.
 * An optional overlay text, the only state the row holds, can replace the ingredient's own
 * description. The security members carry Newtonsoft.Json's JsonIgnore, and their setters accept
 * only the value already in place.
 */
using System;
using System.ComponentModel;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Frontend.ViewModels.Dtos;

public class CustomerOwnMaterialRow : ISecurityItem, ICanBeBlockedBySecurity, INotifyPropertyChanged
{
    public ListIngredient Ingredient { get; }

    public CustomerOwnMaterialRow(ListIngredient ingredient)
    {
        Ingredient = ingredient;
    }

    public string Code => Ingredient.Code;

    public string Description
    {
        get
        {
            // The overlay wins only when it holds non-whitespace text; null, empty or spaces fall
            // back to the ingredient, so an overlay of "  " shows the ingredient description.
            if (!string.IsNullOrWhiteSpace(IngredientOverlayDescription))
            {
                return IngredientOverlayDescription;
            }

            return Ingredient?.DescriptionText;
        }
    }

    private string _ingredientOverlayDescription;

    public string IngredientOverlayDescription
    {
        get => _ingredientOverlayDescription;
        set
        {
            // Ordinal comparison, so a change of case alone counts as a change; Description is
            // announced as well because its result depends on the overlay.
            if (string.Equals(_ingredientOverlayDescription, value, StringComparison.Ordinal))
            {
                return;
            }

            _ingredientOverlayDescription = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Description)));
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(IngredientOverlayDescription)));
        }
    }

    public string ExtendedDescription => Ingredient.ExtendedDescriptionText;
    public string Folder => Ingredient.Folder.DisplayValue;
    public string CustomerDescription => Ingredient.CustomerDescription;
    public string StatusDescription => Ingredient.StatusDescriptionOrNoDescription;

    [Newtonsoft.Json.JsonIgnore]
    public bool BlockedBySecurity
    {
        get => Ingredient.BlockedBySecurity;
        set
        {
            if (BlockedBySecurity == value)
            {
                return;
            }

            // Assigning the value already held does nothing; any different value throws
            // NotSupportedException, because the flag is only read from the ingredient and never
            // stored here.
            throw new NotSupportedException();
        }
    }

    [Newtonsoft.Json.JsonIgnore]
    public EntityPermission Permission
    {
        get => Ingredient.Permission;
        set
        {
            if (Permission == value)
            {
                return;
            }

            // Same rule as BlockedBySecurity: an equal value passes, a different one throws.
            throw new NotSupportedException();
        }
    }

    [Newtonsoft.Json.JsonIgnore]
    public bool HasReadPermission => Ingredient.HasReadPermission;

    [Newtonsoft.Json.JsonIgnore]
    public bool HasUpdatePermission => Ingredient.HasUpdatePermission;

    [Newtonsoft.Json.JsonIgnore]
    public bool HasDeletePermission => Ingredient.HasDeletePermission;

    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
    {
        PropertyChanged?.Invoke(this, eventArgs);
    }
}
