#nullable enable
using System;
using System.Linq;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums.PermissionVersions;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;

namespace Bestmix.Domain.DomainObjects;

/// <summary>
/// This class is used to hold a list recipe related to a recipe which is part of a Recipe Blend object
/// </summary>
public class RecipeMultiblendListRecipeWrapper : DomainObject, IListObject, IHasId, IHasAuditFields, IHasImage, ISecurityItem, ICanBeBlockedBySecurity, IOverwritable, IHasDomainKey, IMapsToDomainType, IHasDisplayValue, IHasDisplayToken, IHasListViewDisplayValue, IHasSecurityKey, IHasUnblockedDomainKeyAndCode, IHasCustomer, IHasCustomerId, IHasFolderId, IHasPermissionVersion, IHasAutomationId, ICanHaveOverviewObject, ISupportPreviousSelection
{
    /// <summary>
    /// Stays 0 when the parameterless constructor is used, so a forecast value is then shown with
    /// no decimals.
    /// </summary>
    private readonly int _forecastValueDecimals;
    private ListRecipe _recipe;

    public RecipeMultiblendListRecipeWrapper()
    {

    }

    /// <summary>
    /// Id holds the recipe id, and DomainKey and the lookup of Recipe are built from it.
    /// forecastValueDecimals sets the number of decimals DisplayForecastValue shows and cannot be
    /// changed after construction.
    /// </summary>
    public RecipeMultiblendListRecipeWrapper(int recipeId, double? forecastValue, int forecastValueDecimals)
    {
        this.Id = recipeId;
        this.ForecastValue = forecastValue;
        _forecastValueDecimals = forecastValueDecimals;
    }

    [JsonIgnore]
    [DomainKeyField(1)]
    public int RecipeId => this.Id;

    [JsonIgnore]
    public ListRecipe Recipe
    {
        get
        {
            // The recipe is looked up once by RecipeId and cached; when the lookup finds nothing
            // an empty ListRecipe is cached instead, so the other members can read from Recipe
            // without null checks. A later change to Id does not reset the cache.
            return _recipe ??= GetListObject<ListRecipe>(RecipeId) ?? new ListRecipe();
        }
    }

    #region Interface IHasDomainKey

    /// <summary>
    ///   Returns the domain key
    /// </summary>
    [JsonIgnore]
    public override string DomainKey => CreateDomainKey(RecipeId);

    #region Interface IHasUnblockedDomainKeyAndCode

    private string? _unblockedDomainKey;
    /// <summary>
    /// Holds the UnblockedDomainKey for the object when the security state is changed
    /// </summary>
    public string? UnblockedDomainKey
    {
        get => _unblockedDomainKey;
        set 
        {
            // Equal values return early, so no change notification is raised.
            if (string.Equals(_unblockedDomainKey, value))
                return;
            _unblockedDomainKey = value;
            NotifyOfPropertyChange();
        }
    }

    private string? _unblockedCode;
    /// <summary>
    /// Holds the UnblockedCode for the object when the security state is changed
    /// </summary>
    public string? UnblockedCode
    {
        get => _unblockedCode;
        set
        {
            if (string.Equals(_unblockedCode, value))
                return;
            _unblockedCode = value;
            NotifyOfPropertyChange();
        }
    }
    #endregion

    #endregion

    #region Interface ICanBeBlockedBySecurity

    /// <summary>
    /// Returns the security key
    /// </summary>
    [JsonIgnore]
    public override string SecurityKey => Constants.SECURITYKEYNONE;

    /// <summary>
    ///   Gets the value that indicates if the entity is blocked by the security or not
    /// </summary>
    [JsonIgnore]
    public bool BlockedBySecurity
    {
        get => Recipe.BlockedBySecurity;
        set
        {
            if (BlockedBySecurity == value)
                return;

            // Blocking state comes from the wrapped recipe, so setting it to its current value
            // does nothing and any other value throws.
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Returns / holds the permission for the object 
    /// </summary>
    [JsonIgnore]
    public Norrorel.Framework.Enums.EntityPermission Permission 
    {
        get => Recipe.Permission;
        set
        {
            if (Permission == value)
                return;

            // The permission cannot be set here because the getter always reads it from the
            // recipe. The change notification is still raised so bound views read it again.
            NotifyOfPropertyChange();
        }
    }

    /// <summary>
    /// Returns the value that indicates of the entity has read permission or not
    /// </summary>
    [JsonIgnore]
    public bool HasReadPermission => Recipe.HasReadPermission;

    /// <summary>
    /// Returns the value that indicates of the entity has update permission or not
    /// </summary>
    [JsonIgnore]
    public bool HasUpdatePermission => Recipe.HasUpdatePermission;

    /// <summary>
    /// Returns the value that indicates of the entity has delete permission or not
    /// </summary>
    [JsonIgnore]
    public bool HasDeletePermission => Recipe.HasDeletePermission;
    #endregion

    #region Interface IHasDisplayValue

    /// <summary>
    ///   Returns the default visualisation for value for a list object
    /// </summary>
    /// <returns>The default visualisation for value for a list object</returns>
    [JsonIgnore]
    public string DisplayValueAsRelation => Recipe.DisplayValueAsRelation;

    
    /// <summary>
    /// Returns the display value when the object is used as a single object
    /// </summary>
    [JsonIgnore]
    public override string DisplayValue => Recipe.DisplayValue;
    #endregion

    #region Interface IHasListViewDisplayValue 

    /// <summary>
    /// Returns the value that is used when the object is used in a single object listview
    /// </summary>
    [JsonIgnore]
    public string ListViewDisplayValue
    {
        get
        {
            // The parts are joined with no separator because each part after the first carries its
            // own leading " - ", " | " or " (". For example, code "R1", description "Pig", version
            // 2, site "North", forecast "1.50" and a customer give "R1 - Pig - <abbr>2 | North |
            // 1.50 (Cust)". A CustomerId of -1 means there is no customer, and no customer part is
            // added.
            var separator = string.Empty;
            return string.Join(separator, Code + " - " + DescriptionOrNoDescription, 
                DisplayVersion.HasValue ?  $" - {BestmixToken.Field_VersionAbbreviation.TokenTranslatedValue}{DisplayVersion}" : string.Empty, 
                " | " + Site?.DescriptionOrNoDescription, 
                string.IsNullOrEmpty(DisplayForecastValue) ? string.Empty : " | " + DisplayForecastValue,
                CustomerId == -1 ? "" : " (" + Customer?.DescriptionOrNoDescription + ")");
        }
    }
    #endregion
    
    #region DomainProperty Code

    /// <summary>
    ///   Gets the Code for the Domain Object
    /// </summary>
    [JsonIgnore]
    [OverviewField(1), LookupEditField(1), ListviewField(1)] 
    [FieldToken(nameof(BestmixToken.Field_Code))]
    public string Code => Recipe.Code;
    #endregion

    #region DomainProperty Description

    /// <summary>
    ///   Gets the Description for the Domain Object
    /// </summary>
    [JsonIgnore]
    [OverviewField(2), LookupEditField(2)]
    [FieldToken(nameof(BestmixToken.Field_Description))]
    public string Description => Recipe.DescriptionText;

    /// <summary>
    /// Returns the description or no description depending on whether the description field is null or not
    /// </summary>
    [JsonIgnore]
    public virtual string DescriptionOrNoDescription => Description.DescriptionOrNoDescription();

    #endregion

    #region DomainProperty ExtendedDescription

    /// <summary>
    /// Gets the ExtendedDescription for the Domain Object
    /// </summary>
    [JsonIgnore]
    [OverviewField(3), LookupEditField(3)]
    [FieldToken(nameof(BestmixToken.Field_ExtendedDescription))]
    public string ExtendedDescription => Recipe.ExtendedDescriptionText;
    #endregion

    #region DomainProperty FolderId
    /// <summary>
    ///   Gets or sets the FolderId for the Domain Object
    /// </summary>
    [JsonIgnore]
    [FieldToken(nameof(BestmixToken.Field_Folder))]
    public int FolderId
    {
        get => Recipe.FolderId;
        set
        {
            if (FolderId == value) 
                return;

            // FolderId cannot be stored here because it always reads from the recipe. The
            // notifications let views re-read both FolderId and Folder.
            NotifyOfPropertyChange("Folder");
            NotifyOfPropertyChange();
        }
    }
    #endregion

    #region DomainProperty Folder
    /// <summary>
    ///   Gets the Folder for the Domain Object 
    /// </summary>
    [JsonIgnore]
    [OverviewField(4, new[] {nameof(ListFolder.DisplayValue)})]
    [FieldToken(nameof(BestmixToken.Field_Folder))]
    public ListFolder Folder => GetListObject<ListFolder>(FolderId);
    #endregion

    #region DomainProperty SiteId

    /// <summary>
    ///   Gets the SiteId for the Domain Object
    /// </summary>
    [JsonIgnore]
    public int SiteId => Recipe.SiteId;
    #endregion

    #region DomainProperty Site
    /// <summary>
    ///   Gets the Site for the Domain Object
    /// </summary>
    [JsonIgnore]
    [OverviewField(11, new[] { nameof(ListSite.DescriptionOrNoDescription) }), LookupEditField(11, new[] { nameof(ListSite.DescriptionOrNoDescription) })]
    [FieldToken(nameof(BestmixToken.Field_Site))]  
    public ListSite Site => Recipe.Site;

    /// <summary>
    /// This is the list view column for the site. Site itself appears only in the overview and
    /// lookup fields.
    /// </summary>
    [JsonIgnore] 
    [ListviewField(11, Norrorel.Framework.Enums.ListViewFormatSetting.Auto)] 
    public string? SiteDescription => Site?.DescriptionOrNoDescription;
    #endregion

    #region DomainProperty ForecastValue

    /// <summary>
    /// Returns the ForecastValue for the Domain Object as a display value
    /// </summary>
    [JsonIgnore]
    [FieldToken(nameof(BestmixToken.Field_Forecast))]
    [LookupEditField(17)]
    [OverviewField(17)]
    public string DisplayForecastValue => ForecastValue.HasValue ? ForecastValue.Value.ToString($"N{_forecastValueDecimals}", System.Globalization.CultureInfo.CurrentCulture) : string.Empty;

    private double? _forecastValue;
    public double? ForecastValue
    {
        get => _forecastValue;
        set
        {
            // Nullable.Equals treats two nulls as equal, so setting null again raises no
            // notifications.
            if (Nullable.Equals(_forecastValue, value))
                return;
            _forecastValue = value;
            // The dependent display values are refreshed before the property itself, so listeners
            // reading them already see the new value.
            NotifyOfPropertyChange(nameof(DisplayForecastValue));
            NotifyOfPropertyChange(nameof(ListViewDisplayValue));

            NotifyOfPropertyChange();
        }
    }
    #endregion

    #region DomainProperty CustomerId
    /// <summary>
    ///    Gets or sets the CustomerId for the Domain Object
    /// </summary>
    [JsonIgnore]
    public int CustomerId
    {
        get => Recipe.CustomerId;
        set
        {
            if (CustomerId == value)
                return;

            // The customer comes from the wrapped recipe, so only the current value is accepted
            // and any other value throws.
            throw new NotSupportedException();
        }
    }
    #endregion

    #region DomainProperty Customer

    /// <summary>
    ///    Gets the Customer for the domain object 
    /// </summary>
    [JsonIgnore]
    [OverviewField(13, new[] { nameof(ListCustomer.DescriptionOrNoDescription) }), LookupEditField(13, new[] { nameof(ListCustomer.DescriptionOrNoDescription) })]
    [FieldToken(nameof(BestmixToken.Field_Customer))] 
    public ListCustomer Customer => Recipe.Customer;

    /// <summary>
    /// Gives an empty string when CustomerId is -1 (no customer) and also when the customer lookup
    /// returns null.
    /// </summary>
    [JsonIgnore] 
    public string CustomerDescription => CustomerId != -1 ? Customer?.DescriptionOrNoDescription ?? "" : "";
    #endregion

    #region DomainProperty AnimalType 

    /// <summary>
    ///   Gets the AnimalType for the Domain Object
    /// </summary>
    [JsonIgnore]
    [OverviewField(14, new[] { nameof(ListAnimalType.DescriptionOrNoDescription) }), LookupEditField(14, new[] { nameof(ListAnimalType.DescriptionOrNoDescription) })]
    [FieldToken(nameof(BestmixToken.Field_AnimalType))] 
    public ListAnimalType AnimalType => Recipe.AnimalType;
    #endregion
   
    #region DomainProperty Status

    /// <summary>
    ///   Gets the Status for the Domain Object 
    /// </summary>
    [JsonIgnore]
    [OverviewField(14.1, new[] { nameof(ListStatus.DescriptionOrNoDescription) }), LookupEditField(14.1, new[] { nameof(ListStatus.DescriptionOrNoDescription) })]
    [FieldToken(nameof(BestmixToken.Field_Status))] 
    public ListStatus Status => Recipe.Status;

    /// <summary>
    /// Null when the recipe has no status.
    /// </summary>
    [JsonIgnore] 
    public string? StatusDesciption => Status?.DescriptionOrNoDescription;
    #endregion


    #region DomainProperty Sequence

    /// <summary>
    ///   Gets the Sequence for the Domain Object 
    /// </summary>
    [JsonIgnore]
    [FieldToken(nameof(BestmixToken.Field_Sequence))]
    [LookupEditField(15), OverviewField(15)]
    public int? Sequence => Recipe.Sequence;
    #endregion

    #region DomainProperty ArticleCode

    /// <summary>
    ///   Gets the ArticleCode for the Domain Object
    /// </summary>
    [JsonIgnore]
    [LookupEditField(16), OverviewField(16)]
    [FieldToken(nameof(BestmixToken.Field_ArticleCode))]
    public string? ArticleCode => Recipe?.ArticleCode;
    #endregion
    
    #region DomainProperty ArticleDescription

    /// <summary>
    ///   Gets the ArticleDescription for the Domain Object
    /// </summary>
    [JsonIgnore]
    [LookupEditField(17), OverviewField(17)]
    [FieldToken(nameof(BestmixToken.Field_ArticleDescription))]
    public string? ArticleDescription => Recipe?.ArticleDescription;
    #endregion

    #region DomainProperty ModifiedBy

    /// <summary>
    ///   Gets the ModifiedBy User for the Domain Object 
    /// </summary>
    [JsonIgnore]
    [OverviewField(96), LookupEditField(96)]
    [FieldToken(nameof(BestmixToken.Field_ModifiedBy))]
    public override string? ModifiedByUserName => Recipe.ModifiedByUserName;
    #endregion
    #region DomainProperty ModifiedOn

    /// <summary>
    ///   Gets the ModifiedOn for the Domain Object 
    /// </summary>
    [JsonIgnore]
    [FieldToken(nameof(BestmixToken.Field_ModifiedOn))]
    [OverviewField(97), LookupEditField(97)]
    public override DateTime ModifiedOnLocalTime => Recipe.ModifiedOnLocalTime;
    #endregion

    #region DomainProperty CreatedBy

    /// <summary>
    ///   Gets the CreatedBy User for the Domain Object 
    /// </summary>
    [JsonIgnore]
    [OverviewField(98), LookupEditField(98)]
    [FieldToken(nameof(BestmixToken.Field_CreatedBy))]
    public override string? CreatedByUserName => Recipe.CreatedByUserName;

    #endregion

    #region DomainProperty CreatedOn

    /// <summary>
    ///   Gets the CreatedOn for the Domain Object 
    /// </summary>
    [JsonIgnore]
    [FieldToken(nameof(BestmixToken.Field_CreatedOn))]
    [OverviewField(99), LookupEditField(99)]
    public override DateTime CreatedOnLocalTime => Recipe.CreatedOnLocalTime;
    #endregion

    #region DomainProperty Version
    [JsonIgnore]
    [OverviewField(13.5), LookupEditField(13.5)]
    [FieldToken(nameof(BestmixToken.Field_Version))]
    public int? Version => Recipe.Version;

    /// <summary>
    /// DisplayVersion is used for text and Version for the overview field. When DisplayVersion is
    /// null, no version abbreviation is shown.
    /// </summary>
    [JsonIgnore] 
    public int? DisplayVersion => Recipe.DisplayVersion;

    [JsonIgnore] 
    public string VersionAbbreviation => DisplayVersion.HasValue ? $"{BestmixToken.Field_VersionAbbreviation.TokenTranslatedValue}{DisplayVersion}" : string.Empty;
    #endregion

    #region DomainProperty ActiveVersion
    /// <summary>
    ///   Gets whether the version is the active version or not
    /// </summary>
    [JsonIgnore]
    public bool ActiveVersion => Recipe.ActiveVersion;

    #endregion

    #region DomainProperty DebugValue
    /// <summary>
    ///   Gets a value used during debugging
    /// </summary>
    [JsonIgnore]
    public string? DebugValue => Recipe.DebugValue;
    #endregion

    #region DomainProperty CustomerPermissionVersion

    /// <summary>
    /// Gets the CustomerPermissionVersionName
    /// </summary>
    [JsonIgnore]
    public string CustomerPermissionVersionName => CustomerId != -1 ? HasCustomerPermissionVersion.Customer.Name : HasCustomerPermissionVersion.General.Name;

    /// <summary>
    /// Gets the CustomerPermissionVersion
    /// </summary>
    [JsonIgnore]
    public HasCustomerPermissionVersion CustomerPermissionVersion => HasCustomerPermissionVersion.GetByName(CustomerPermissionVersionName);

    /// <summary>
    /// Gets the PermissionVersionName
    /// </summary>
    [JsonIgnore]
    public string PermissionVersionName => CustomerPermissionVersion.Name;

    #endregion

    #region DomainProperty AutomationId

    /// <summary>
    ///   Gets the AutomationId for the Domain Object
    /// </summary>
    [JsonIgnore]
    public string AutomationId => AutomationIdHelper.GetAutomationIdForDataRow(BestmixDomainType.Recipe.Name, Recipe.DomainKey);

    #endregion


    /// <summary>
    /// Routes the IListObject member to the base class's OverrideImage property.
    /// </summary>
    NorrorelImage? IListObject.OverrideImage { get => base.OverrideImage; set => base.OverrideImage = value; }

    /// <summary>
    /// Blanks the row for a user without access: it is marked blocked with no permission, and its
    /// domain key and code are kept in the Unblocked properties (not for a row made up only to
    /// answer a retrieval by id).
    /// </summary>
    void IListObject.ConvertToObjectWithoutPermissions(bool forRetrievalById)
    {
        if (!forRetrievalById)
        {
            UnblockedDomainKey = DomainKey;
            UnblockedCode = Code;
        }

        Permission = Norrorel.Framework.Enums.EntityPermission.None;
        BlockedBySecurity = true;
    }
}
