/*
 * Carries one ingredient price line for a report, keyed by ingredient, price list and optional
 * site. Every price getter checks PermissionSet.Current.ShowPrices on each read. When that
 * permission is off, the getter hands back null or a fresh empty PriceVisualValue, while setters
 * always store what they receive. DisplayUnit and VisualTotalValue are computed from other
 * members, so the setters they read from also raise their notifications. The related units, site,
 * price list and ingredient are looked up from ids on demand and excluded from JSON.
 */
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.Security;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.DomainObjectInterfaces;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Report
{
   public class ReportIngredientPricesRow : BlobValue, IHasIngredientPricelistPrice
   {
      private int _ingredientId;
      private int _ingredientPricelistId;
      private int? _siteId;
      private int _currencyId;
      private int _priceWeightUnitId;
      private PriceVisualValue _visualValue;
      private double? _value;
      private double? _fixedCostValue;
      private bool? _isAvailable;

      #region Constructors
      /// <summary>
      /// Seeds VisualValue through the setter, because the field starts null and VisualTotalValue
      /// reads VisualValue.Value without a null check.
      /// </summary>
      public ReportIngredientPricesRow()
      {
         VisualValue = new PriceVisualValue();
      }
      #endregion

      #region Properties
      /// <summary>
      /// Three-part key in DomainKeyField order; SiteId may be null.
      /// </summary>
      public override string DomainKey
          => OverwritableObject.CreateDomainKey(IngredientId, IngredientPricelistId, SiteId);

      [DomainKeyField(1)]
      public int IngredientId
      {
         get => _ingredientId;
         set
         {
            // Also notifies DisplayUnit, whose text includes the ingredient's price base.
            if (_ingredientId != value)
            {
               _ingredientId = value;
               NotifyOfPropertyChange(nameof(DomainKey));
               NotifyOfPropertyChange(nameof(Ingredient));
               NotifyOfPropertyChange(nameof(DisplayUnit));
               NotifyOfPropertyChange(nameof(IngredientId));
            }
         }
      }
      [JsonIgnore]
      public ListIngredient Ingredient
      {
         get => GetListObject<ListIngredient>(IngredientId);
      }

      [DomainKeyField(2)]
      public int IngredientPricelistId
      {
         get => _ingredientPricelistId;
         set
         {
            if (_ingredientPricelistId != value)
            {
               _ingredientPricelistId = value;
               NotifyOfPropertyChange(nameof(DomainKey));
               NotifyOfPropertyChange(nameof(IngredientPricelist));
               NotifyOfPropertyChange(nameof(IngredientPricelistId));
            }
         }
      }
      [JsonIgnore]
      public ListIngredientPricelist IngredientPricelist
      {
         get => GetListObject<ListIngredientPricelist>(IngredientPricelistId);
      }

      [DomainKeyField(3)]
      public int? SiteId
      {
         get => _siteId;
         set
         {
            if (_siteId != value)
            {
               _siteId = value;
               NotifyOfPropertyChange(nameof(DomainKey));
               NotifyOfPropertyChange(nameof(Site));
               NotifyOfPropertyChange(nameof(SiteId));
            }
         }
      }
      [JsonIgnore]
      public ListSite Site
      {
         get => GetListObject<ListSite>(SiteId);
      }

      public int CurrencyId
      {
         get => _currencyId;
         set
         {
            // The currency and weight unit ids both feed DisplayUnit, so each setter announces it
            // as well as its own unit object.
            if (_currencyId != value)
            {
               _currencyId = value;
               NotifyOfPropertyChange(nameof(CurrencyUnit));
               NotifyOfPropertyChange(nameof(DisplayUnit));
               NotifyOfPropertyChange(nameof(CurrencyId));
            }
         }
      }

      public int PriceWeightUnitId
      {
         get => _priceWeightUnitId;
         set
         {
            if (_priceWeightUnitId != value)
            {
               _priceWeightUnitId = value;
               NotifyOfPropertyChange(nameof(PriceWeightUnit));
               NotifyOfPropertyChange(nameof(DisplayUnit));
               NotifyOfPropertyChange(nameof(PriceWeightUnitId));
            }
         }
      }

      public PriceVisualValue VisualValue
      {
         get
         {
            // With prices hidden, each read builds a new empty object. The stored object stays
            // unseen, and changes made to the returned instance are lost.
            if (!PermissionSet.Current.ShowPrices)
            {
               return new PriceVisualValue();
            }
            else
            {
               return _visualValue;
            }
         }
         set
         {
            // Uses object.Equals, so null replacing null stays silent. VisualTotalValue is
            // notified because it sums this object's parts.
            if (!Equals(_visualValue, value))
            {
               _visualValue = value;
               NotifyOfPropertyChange(nameof(VisualTotalValue));
               NotifyOfPropertyChange(nameof(VisualValue));
            }
         }
      }
      
      /// <summary>
      /// The ShowPrices check also runs when JSON serialization reads this property. Serializing
      /// without that permission therefore writes null even when a value is stored.
      /// </summary>
      public double? Value
      {
         get
         {
            if (!PermissionSet.Current.ShowPrices)
            {
               return null;
            }
            else
            {
               return _value;
            }
         }
         set
         {
            if (_value != value)
            {
               _value = value;
               NotifyOfPropertyChange(nameof(Value));
            }
         }
      }

      public double? FixedCostValue
      {
         get
         {
            // Gated the same way as Value.
            if (!PermissionSet.Current.ShowPrices)
            {
               return null;
            }
            else
            {
               return _fixedCostValue;
            }
         }
         set
         {
            if (_fixedCostValue != value)
            {
               _fixedCostValue = value;
               NotifyOfPropertyChange(nameof(FixedCostValue));
            }
         }
      }

      [JsonIgnore]
      public double? VisualTotalValue
      {
         get 
         {
            if (!PermissionSet.Current.ShowPrices)
            {
               return null;
            }
            else
            {
               // Missing parts count as zero: Value 10 with FixedCostValue null gives 10, and both
               // null gives 0. The total is therefore null only while prices are hidden.
               return (VisualValue.Value ?? 0) + (VisualValue.FixedCostValue ?? 0);
            }
         }
      }

      /// <summary>
      /// Not gated by ShowPrices, so availability stays readable without price permission.
      /// </summary>
      public bool? IsAvailable
      {
         get => _isAvailable;
         set
         {
            if (_isAvailable != value)
            {
               _isAvailable = value;
               NotifyOfPropertyChange(nameof(IsAvailable));
            }
         }
      }

      [JsonIgnore]
      public ListUnit CurrencyUnit
      {
         get => GetListObject<ListUnit>(CurrencyId);
      }

      [JsonIgnore]
      public ListUnit PriceWeightUnit
      {
         get => GetListObject<ListUnit>(PriceWeightUnitId);
      }

      [JsonIgnore]
      public string DisplayUnit
      {
         // Joins the currency description, a slash, the weight unit description and the price base
         // translation. Each null step yields empty text, so with nothing resolved only the slash
         // and spaces remain.
         get => $"{CurrencyUnit?.DescriptionOrNoDescription} / {PriceWeightUnit?.DescriptionOrNoDescription} {Ingredient?.PriceBase?.TranslateToken?.TokenTranslatedValue}";
      }
      #endregion
   }
}
