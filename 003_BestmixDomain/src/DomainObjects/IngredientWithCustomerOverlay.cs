/*
 * Presents one ingredient as a list row with an optional overlay description layered on top of the
 * ingredient's own text. Nearly every property reads through the cached Ingredient list object
 * found by Id. The setters for security, folder and customer fields accept only the value the
 * ingredient already holds and throw on any other value. The only state kept locally is Id, the
 * overlay description and the unblocked key and code. Changing the overlay raises change
 * notifications for every display string built from it.
 */
using System.ComponentModel;
using Norrorel.Framework;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Domain.DomainObjects;

public class IngredientWithCustomerOverlay : DomainObject, IListObject, IHasId, IHasAuditFields, IHasImage,
    ISecurityItem, ICanBeBlockedBySecurity, IOverwritable, IHasDomainKey, IMapsToDomainType,
    IHasDisplayValue, IHasDisplayToken, IHasListViewDisplayValue, IHasSecurityKey, IHasUnblockedDomainKeyAndCode,
    IHasIngredientOverlayDescription, IHasCustomer, IHasCustomerId, IHasFolderId, IHasCustomerIdDescription,
    IHasSiteAvailabilityFlag, IHasAssignedToSiteFlag, ISupportPreviousSelection
{
    public IngredientWithCustomerOverlay()
    {
    }

    /// <summary>
    /// Id doubles as the ingredient id, so IngredientId, DomainKey and the Ingredient lookup all
    /// key on it; a null overlay makes the descriptions fall back to the ingredient's own text.
    /// </summary>
    public IngredientWithCustomerOverlay(int ingredientId, string overlayDescription)
    {
        Id = ingredientId;
        IngredientOverlayDescription = overlayDescription;
    }


    [JsonIgnore]
    [DomainKeyField(1)]
    public int IngredientId => Id;

    /// <summary>
    /// Filled on first access to Ingredient and never reset, so later changes to Id do not reach
    /// it.
    /// </summary>
    private ListIngredient? _listIngredient;

    /// <summary>
    /// When the lookup returns null, an empty ListIngredient is cached instead, so reads never see
    /// null and the lookup is not retried.
    /// </summary>
    [JsonIgnore]
    public ListIngredient Ingredient => _listIngredient ??=
        GetListObject<ListIngredient>(IngredientId) ?? new ListIngredient();

    [JsonIgnore]
    public override string DomainKey
    {
        // Built from the ingredient id alone, so two overlays of the same ingredient with
        // different descriptions share one domain key.
        get { return CreateDomainKey(IngredientId); }
    }

    private string? unblockedDomainKey;

    public string? UnblockedDomainKey
    {
        get => unblockedDomainKey;
        set
        {
            // The comparison ignores case, so a change that differs only in case is dropped and
            // raises no notification.
            if (string.Equals(unblockedDomainKey, value, StringComparison.OrdinalIgnoreCase)) return;
            unblockedDomainKey = value;
            NotifyOfPropertyChange(nameof(UnblockedDomainKey));
        }
    }

    private string? unblockedCode;

    public string UnblockedCode
    {
        // The null-forgiving read returns null until a value has been set.
        get => unblockedCode!;
        set
        {
            if (string.Equals(unblockedCode, value, StringComparison.OrdinalIgnoreCase)) return;
            unblockedCode = value;
            NotifyOfPropertyChange(nameof(UnblockedCode));
        }
    }

    [JsonIgnore]
    public override string SecurityKey
    {
        get
        {
            {
                // Always the same constant, whatever the ingredient's own security key is.
                return Constants.SECURITYKEYNONE;
            }
        }
    }

    [JsonIgnore]
    public bool BlockedBySecurity
    {
        get => Ingredient.BlockedBySecurity;
        set
        {
            // Only the ingredient's current value is accepted; any other value throws
            // NotSupportedException.
            if (BlockedBySecurity == value) return;
            throw new NotSupportedException();
        }
    }
    [JsonIgnore] public bool HasReadPermission => Ingredient.HasReadPermission;
    [JsonIgnore] public bool HasUpdatePermission => Ingredient.HasUpdatePermission;
    [JsonIgnore] public bool HasDeletePermission => Ingredient.HasDeletePermission;

    [JsonIgnore]
    public EntityPermission Permission
    {
        get => Ingredient.Permission;
        set
        {
            // As with BlockedBySecurity, only the current value passes; any other value throws
            // InvalidOperationException.
            if (Permission == value) return;
            throw new InvalidOperationException();
        }
    }


    [JsonIgnore]
    [OverviewField(1)]
    [LookupEditField(1)]
    [FieldToken(nameof(BestmixToken.Field_Code))]
    public string Code => Ingredient.Code!;

    [JsonIgnore]
    [OverviewField(2)]
    [LookupEditField(2)]
    [FieldToken(nameof(BestmixToken.Field_Description))]
    public string Description => IngredientOverlayDescription ?? Ingredient.DescriptionText!;

    private string? ingredientOverlayDescription;

    public string? IngredientOverlayDescription
    {
        get => ingredientOverlayDescription;
        set
        {
            // A case-only change is ignored here, so the stored overlay keeps its old casing.
            if (string.Equals(ingredientOverlayDescription, value, StringComparison.OrdinalIgnoreCase)) return;
            ingredientOverlayDescription = value;
            // These properties all read the overlay, so bound views must hear about each of them.
            NotifyOfPropertyChange(nameof(Description));
            NotifyOfPropertyChange(nameof(DisplayValue));
            NotifyOfPropertyChange(nameof(DisplayValueAsRelation));
            NotifyOfPropertyChange(nameof(ListViewDisplayValue));
            NotifyOfPropertyChange(nameof(IngredientOverlayDescription));
        }
    }

    /// <summary>
    /// Reads the ingredient's own description and ignores the overlay, which is why
    /// ListViewDisplayValue can show both.
    /// </summary>
    [JsonIgnore] public virtual string DescriptionOrNoDescription => Ingredient.DescriptionText.DescriptionOrNoDescription();

    [JsonIgnore]
    [OverviewField(3)]
    [LookupEditField(3)]
    [FieldToken(nameof(BestmixToken.Field_ExtendedDescription))]
    public string? ExtendedDescription => Ingredient.ExtendedDescriptionText;

    [JsonIgnore]
    [FieldToken(nameof(BestmixToken.Field_Folder))]
    public int FolderId
    {
        get
        {
            return Ingredient.FolderId;
        }
        set
        {
            // Same pattern as the other pass-through setters: only the current value passes, and
            // any other value throws.
            if (FolderId == value) return;
            throw new InvalidOperationException();
        }
    }

    [JsonIgnore]
    [OverviewField(4, nameof(ListObject.DisplayValue))]
    [FieldToken(nameof(BestmixToken.Field_Folder))]
    public ListFolder? Folder => GetListObject<ListFolder>(FolderId);


    [JsonIgnore]
    public int CustomerId
    {
        get
        {
            return Ingredient.CustomerId;
        }
        set
        {
            if (CustomerId == value) return;
            throw new NotSupportedException();
        }
    }

    [JsonIgnore]
    [OverviewField(11, nameof(DescriptionOrNoDescription))]
    [LookupEditField(11, nameof(DescriptionOrNoDescription))]
    [FieldToken(nameof(BestmixToken.Field_Customer))]
    public ListCustomer? Customer => Ingredient.Customer;

    [JsonIgnore]
    [OverviewField(12)]
    [LookupEditField(12)]
    [FieldToken(nameof(BestmixToken.Field_Status))]
    public string? Status => Ingredient.Status?.DescriptionOrNoDescription;

    /// <summary>
    /// Empty for the system customer or when no customer resolves.
    /// </summary>
    [JsonIgnore]
    public string CustomerDescription => CustomerId == Constants.SYSTEM_ID ? "" : Customer?.DescriptionOrNoDescription ?? "";

    [JsonIgnore]
    public string? EnzymeTypeName => Ingredient.EnzymeTypeName;
    
    [JsonIgnore]
    [OverviewField(96)]
    [LookupEditField(96)]
    [FieldToken(nameof(BestmixToken.Field_ModifiedBy))]
    public override string ModifiedByUserName => Ingredient.ModifiedByUserName;
    
    [JsonIgnore]
    [FieldToken(nameof(BestmixToken.Field_ModifiedOn))]
    [OverviewField(97)]
    [LookupEditField(97)]
    public override DateTime ModifiedOnLocalTime => Ingredient.ModifiedOnLocalTime;
    
    [JsonIgnore]
    [OverviewField(98)]
    [LookupEditField(98)]
    [FieldToken(nameof(BestmixToken.Field_CreatedBy))]
    public override string CreatedByUserName => Ingredient.CreatedByUserName;
    
    [JsonIgnore]
    [FieldToken(nameof(BestmixToken.Field_CreatedOn))]
    [OverviewField(99)]
    [LookupEditField(99)]
    public override DateTime CreatedOnLocalTime => Ingredient.CreatedOnLocalTime;

    [JsonIgnore]
    public override string DisplayValue
    {
        get
        {
            // Parts are joined with no delimiter because each later part carries its own " - "
            // prefix.
            string delimiter = string.Empty;
            // With code "A1", overlay "Wheat" and a non-system customer described "Mill", this
            // gives "A1 - Wheat - " plus the translated customer label, a space and "Mill".
            // Without the overlay, the middle part is the ingredient description. For the system
            // customer, the result ends after the description. A null Customer leaves the label
            // followed by a trailing space.
            ReadOnlySpan<string> tokens =
            [
                Code,
                IngredientOverlayDescription != null ? " - " + IngredientOverlayDescription : " - " + DescriptionOrNoDescription,
                CustomerId is not Constants.SYSTEM_ID ? " - " + BestmixToken.Field_Customer.TokenTranslatedValue + " " + Customer?.DescriptionOrNoDescription : string.Empty,
            ];
            return string.Join(delimiter, tokens);
        }
    }

    [JsonIgnore]
    public string ListViewDisplayValue
    {
        get
        {
            string delimiter = string.Empty;
            // Unlike DisplayValue, both texts appear. With code "A1", ingredient description
            // "Flour" and overlay "Wheat", this gives "A1 - Flour - Wheat", followed by the
            // customer part when the customer is not the system customer.
            ReadOnlySpan<string> tokens =
            [
                Code,
                " - " + DescriptionOrNoDescription,
                IngredientOverlayDescription != null ? " - " + IngredientOverlayDescription : string.Empty,
                CustomerId is not Constants.SYSTEM_ID ? " - " + BestmixToken.Field_Customer.TokenTranslatedValue + " " + Customer?.DescriptionOrNoDescription : string.Empty,
            ];
            return string.Join(delimiter, tokens);
        }
    }
    [JsonIgnore]
    public string DisplayValueAsRelation => DisplayValue;

    [JsonIgnore]
    public bool IsAvailableForSelectedSite => Ingredient.IsAvailableForSelectedSite;

    [JsonIgnore]
    public bool IsAssignedToSelectedSite => Ingredient.IsAssignedToSelectedSite;

    // Explicit implementation to disambiguate the overload
    NorrorelImage IListObject.OverrideImage
    {
        get => base.OverrideImage;
        set => base.OverrideImage = value;
    }

    /// <summary>
    /// Blanks the row for a user without access: it is marked blocked with no permission, and its
    /// domain key and code are kept in the Unblocked properties (not for a row made up only to
    /// answer a retrieval by id).
    /// </summary>
    void IListObject.ConvertToObjectWithoutPermissions(bool forRetrievalById)
    {
        if (!forRetrievalById)
        {
            // The key and code are read before permission and blocking are changed. This preserves
            // the values the user could still identify the row by.
            UnblockedDomainKey = DomainKey;
            UnblockedCode = Code;
        }

        Permission = Norrorel.Framework.Enums.EntityPermission.None;
        BlockedBySecurity = true;
    }
}
