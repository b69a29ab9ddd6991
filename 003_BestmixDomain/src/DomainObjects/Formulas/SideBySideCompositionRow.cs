/*
 * Represents one material line in a side-by-side composition, identified by material id, domain
 * type name and a concentrate flag. What is shown about the material (image, description,
 * customer, status, site, version) is looked up on each read through GetListObject rather than
 * stored. Setters skip unchanged values and otherwise notify every derived property, which is why
 * the id and type-name setters list so many names. The row also carries its per-column composition
 * values, filter flags, id sets, an ingredient description overlay and row colours that are not
 * written to JSON.
 */
using System;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Bestmix.Domain.DomainObjects.Formulas
{
  public class SideBySideCompositionRow : BlobValue, IHasCustomRowColor
  {
    public SideBySideCompositionRow()
    {

    }

    #region DomainKey


    /// <summary>
    /// The concentrate flag is part of the key, so the same material id and type can appear twice
    /// without the rows colliding: once as a concentrate and once not.
    /// </summary>
    [JsonIgnore]
    public override string DomainKey => OverwritableObject.CreateDomainKey(MaterialId, MaterialTypeName, IsConcentrate);

    [DomainKeyField(1)]
    [ProtectedField]
    [JsonProperty(PropertyName = "Id")]
    public int MaterialId
    {
      get => _materialId;
      set
      {
        if (_materialId == value)
          return;

        _materialId = value;

        // Material and each property read through it (Image, Customer, Status, Site, Version,
        // MaterialDescription) depend on the id, so each is notified here. A derived property left
        // out would show stale data in bindings.
        NotifyOfPropertyChange(() => DomainKey);
        NotifyOfPropertyChange(() => Material);
        NotifyOfPropertyChange(() => Image);
        NotifyOfPropertyChange(() => Customer);
        NotifyOfPropertyChange(() => Status);
        NotifyOfPropertyChange(() => Site);
        NotifyOfPropertyChange(() => Version);
        NotifyOfPropertyChange(() => MaterialDescription);

        // compatibility with previous version
        NotifyOfPropertyChange(() => MaterialTypedId);
        NotifyOfPropertyChange(() => MaterialId);
      }
    }
    private int _materialId;

    [DomainKeyField(2)]
    [EnumNameField(nameof(MaterialType))]
    [JsonProperty(PropertyName = "T")]
    public string MaterialTypeName
    {
      get => _materialTypeName;
      set
      {
        if (string.Equals(_materialTypeName, value, StringComparison.Ordinal))
          return;

        _materialTypeName = value;

        // Beyond the Material-derived properties, the type name also drives MaterialType and the
        // IsIngredient, IsRecipeBase and IsProduct checks. Those are notified here but not in the
        // MaterialId setter.
        NotifyOfPropertyChange(() => DomainKey);
        NotifyOfPropertyChange(() => MaterialType);
        NotifyOfPropertyChange(() => Material);
        NotifyOfPropertyChange(() => Image);
        NotifyOfPropertyChange(() => Customer);
        NotifyOfPropertyChange(() => Status);
        NotifyOfPropertyChange(() => Site);
        NotifyOfPropertyChange(() => Version);
        NotifyOfPropertyChange(() => MaterialDescription);
        NotifyOfPropertyChange(() => IsIngredient);
        NotifyOfPropertyChange(() => IsRecipeBase);
        NotifyOfPropertyChange(() => IsProduct);

        // compatibility with previous version
        NotifyOfPropertyChange(() => MaterialTypedId);
        NotifyOfPropertyChange(() => MaterialTypeName);
      }
    }
    private string _materialTypeName;

    [DomainKeyField(3)]
    [JsonProperty(PropertyName = "IC")]
    public bool IsConcentrate
    {
      get => _isConcentrate;
      set
      {
        if (_isConcentrate == value)
          return;

        _isConcentrate = value;

        NotifyOfPropertyChange(() => DomainKey);
        NotifyOfPropertyChange(() => IsConcentrate);
      }
    }
    private bool _isConcentrate;

    #endregion

    [JsonIgnore]
    public NorrorelDomainType MaterialType => NorrorelDomainType.GetByName(MaterialTypeName);

    /// <summary>
    /// Resolved afresh on every read from MaterialType and MaterialId. The as-cast yields null when
    /// the looked-up object is not an IMaterial, and the dependent properties below all tolerate
    /// that null.
    /// </summary>
    [JsonIgnore]
    public IMaterial Material => GetListObject(MaterialType, MaterialId) as IMaterial;

    [JsonIgnore]
    public bool IsIngredient => DomainTypeHelper.IsIngredient(MaterialTypeName);

    [JsonIgnore]
    public bool IsRecipeBase => DomainTypeHelper.IsRecipeBase(MaterialTypeName);
    [JsonIgnore]
    public bool IsProduct => DomainTypeHelper.IsProduct(MaterialTypeName);

    [JsonIgnore]
    public NorrorelImage Image
    {
      // Each mention of Material repeats the GetListObject lookup. For recipes, blocked takes
      // precedence over fixed, and fixed over manual, so a recipe that is both blocked and fixed
      // shows BlockedRecipe. A recipe with none of these flags, or a product that is not blocked,
      // falls through to the material's own image.
      get
      {
        // Recepirt setzen wenn nötig

        if (Material is ListRecipe lRec)
        {
          if (lRec.BlockedRecipe)
            return NorrorelEnums.BestmixImage.BlockedRecipe;
          else if (lRec.IsFixedInc)
            return NorrorelEnums.BestmixImage.FixedRecipe;
          else if (lRec.IsManualInc)
            return NorrorelEnums.BestmixImage.RecipeManual;
        }
        else if (Material is ListProduct lPro)
        {
          if (lPro.BlockedRecipe)
            return NorrorelEnums.BestmixImage.BlockedProduct;
        }

        // Yields null when Material is null, for example when MaterialTypeName is unset.
        return Material?.Image;
      }
    }

    #region Compatiblity with previous version

    /// <summary>
    /// Combined trace for material id and material type name
    /// </summary>
    [JsonIgnore]
    public NorrorelTypedId MaterialTypedId =>
        NorrorelTypedId.Create(MaterialTypeName, MaterialId);

    #endregion

    #region General properties of ListObject

    /// <summary>
    /// Customer, Status, Site and Version return null when the material is missing or does not
    /// implement the matching interface; Version reports the material's DisplayVersion.
    /// </summary>
    [JsonIgnore]
    public ListCustomer Customer => (Material as IHasCustomer)?.Customer;

    [JsonIgnore]
    public ListStatus Status => (Material as IHasStatus)?.Status;

    [JsonIgnore]
    public ListSite Site => (Material as IHasSite)?.Site;

    [JsonIgnore]
    public int? Version => (Material as IHasVersion)?.DisplayVersion;

    #endregion

    #region Composition

    /// <summary>
    /// Contains values, which are bound on displayed columns (amount, order anount or ...)
    /// </summary>
    [JsonProperty(PropertyName = "Values")]
    public OverwritableCollection<SideBySideCompositionValue> Values
    {
      get => _values;
      set
      {
        if (Equals(_values, value))
          return;

        _values = value;

        NotifyOfPropertyChange(() => Values);
      }
    }
    /// <summary>
    /// Starts as an empty collection so SideBySide.SetSideBySideReference can iterate a new row.
    /// Assigning null through the setter would make that loop throw.
    /// </summary>
    private OverwritableCollection<SideBySideCompositionValue> _values = [];

    #endregion

    #region Filtering

    [JsonProperty(PropertyName = "HFFSF")]
    public bool HasFormulasForSiteFilter
    {
      get => _hasFormulasForSiteFilter;
      set
      {
        if (_hasFormulasForSiteFilter == value)
          return;

        _hasFormulasForSiteFilter = value;

        NotifyOfPropertyChange(() => HasFormulasForSiteFilter);
      }
    }
    private bool _hasFormulasForSiteFilter;

    [JsonProperty(PropertyName = "InC")]
    public bool InComposition
    {
      get => _inComposition;
      set
      {
        if (_inComposition == value)
          return;

        _inComposition = value;

        NotifyOfPropertyChange(() => InComposition);
      }
    }
    private bool _inComposition;

    #endregion

    #region Security

    [JsonProperty(PropertyName = "InIds")]
    public HashSet<int> OfferedIds
    {
      get => _offeredIds;
      set
      {
        // Equals compares HashSets by reference, so adding or removing ids in place raises no
        // notification; only assigning a different set instance does. The same holds for the other
        // id sets, and all of them start null.
        if (Equals(_offeredIds, value))
          return;

        _offeredIds = value;

        NotifyOfPropertyChange(() => OfferedIds);
      }
    }
    private HashSet<int> _offeredIds;

    [JsonProperty(PropertyName = "InCIds")]
    public HashSet<int> InCompositionIds
    {
      get => _inCompositionIds;
      set
      {
        if (Equals(_inCompositionIds, value))
          return;

        _inCompositionIds = value;

        NotifyOfPropertyChange(() => InCompositionIds);
      }
    }
    private HashSet<int> _inCompositionIds;

    [JsonProperty(PropertyName = "Rej")]
    public bool Rejected
    {
      get => _rejected;
      set
      {
        if (_rejected == value)
          return;

        _rejected = value;

        NotifyOfPropertyChange(() => Rejected);
      }
    }
    private bool _rejected;

    [JsonProperty(PropertyName = "RejIds")]
    public HashSet<int> RejectedIds
    {
      get => _rejectedIds;
      set
      {
        if (Equals(_rejectedIds, value))
          return;

        _rejectedIds = value;

        NotifyOfPropertyChange(() => RejectedIds);
      }
    }
    private HashSet<int> _rejectedIds;

    public bool Available
    {
      get => _available;
      set
      {
        if (_available == value)
          return;

        _available = value;

        NotifyOfPropertyChange(() => Available);
      }
    }
    private bool _available;

    [JsonProperty(PropertyName = "AvIds")]
    public HashSet<int> AvailableIds
    {
      get => _availableIds;
      set
      {
        if (Equals(_availableIds, value))
          return;

        _availableIds = value;

        NotifyOfPropertyChange(() => AvailableIds);
      }
    }
    private HashSet<int> _availableIds;

    #endregion

    #region Ingredient Overlay

    [JsonProperty(PropertyName = "OvlDesc")]
    public string IngredientOverlayDescription
    {
      get => _ingredientOverlayDescription;
      set
      {
        if (string.Equals(_ingredientOverlayDescription, value, StringComparison.Ordinal))
          return;

        _ingredientOverlayDescription = value;

        // MaterialDescription prefers this overlay for ingredients, so it is notified too.
        NotifyOfPropertyChange(() => MaterialDescription);
        NotifyOfPropertyChange(() => IngredientOverlayDescription);
      }
    }
    private string _ingredientOverlayDescription;

    #endregion

    [JsonIgnore]
    public string MaterialDescription
    {
      get
      {
        // The overlay wins only for ingredient rows and only when it has non-whitespace text. An
        // ingredient with an overlay of "  ", or any non-ingredient row, shows the material's
        // DescriptionText instead. That is null if the material is missing or lacks
        // IHasDescription.
        if (MaterialTypeName == BestmixDomainType.Ingredient.Name && !string.IsNullOrWhiteSpace(IngredientOverlayDescription))
          return IngredientOverlayDescription;
        else
          return (Material as IHasDescription)?.DescriptionText;
      }
    }

    [JsonIgnore]
    public NorrorelColor RowColor
    {
      get => _rowColor;
      set
      {
        if (Equals(_rowColor, value))
          return;

        _rowColor = value;

        NotifyOfPropertyChange(() => RowColor);
      }
    }
    private NorrorelColor _rowColor;

    [JsonIgnore]
    public NorrorelColor AlternateRowColor
    {
      get => _alternateRowColor;
      set
      {
        if (Equals(_alternateRowColor, value))
          return;

        _alternateRowColor = value;

        NotifyOfPropertyChange(() => AlternateRowColor);
      }
    }
    private NorrorelColor _alternateRowColor;
  }
}
