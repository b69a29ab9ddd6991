/*
 * Describes one row of a snapshot comparison grid: a material row unless flagged as a price row or
 * an optimization status row, with its per-snapshot cells in ConsolidatedCompositionValues. Most
 * display text is derived rather than stored. Ingredient is looked up by MaterialId only when
 * MaterialTypeName names an ingredient, and Code and the description properties read from that
 * lookup. Because of this, the setters of MaterialId, MaterialTypeName, the row flags and the
 * overlay text notify every derived property that depends on them, besides their own. Properties
 * marked JsonIgnore are left out when Json.NET writes the row.
 */
using System;
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.HasSnapshots
{
   public class SnapshotConsolidatedCompositionRow : OverwritableObjectWithListObjects, IHasDisplaySequence
   {
      public SnapshotConsolidatedCompositionRow()
      {
      }

      /// <summary>
      /// Stores the material identity only; the row flags and the cell list stay at their defaults
      /// until set.
      /// </summary>
      public SnapshotConsolidatedCompositionRow(string materialTypeName, int materialId, bool isConcentrate)
      {
         MaterialTypeName = materialTypeName;
         MaterialId = materialId;
         IsConcentrate = isConcentrate;
      }

      #region IngredientProperties

      /// <summary>
      /// Changing the id changes which ingredient the lookup returns, so every property derived
      /// from Ingredient is notified as well.
      /// </summary>
      public int MaterialId
      {
         get => _materialId;
         set
         {
            if (_materialId == value)
            {
               return;
            }

            _materialId = value;
            NotifyOfPropertyChange(nameof(Ingredient));
            NotifyOfPropertyChange(nameof(Code));
            NotifyOfPropertyChange(nameof(MaterialDescription));
            NotifyOfPropertyChange(nameof(Description));
            NotifyOfPropertyChange(nameof(ExtendedDescription));
            NotifyOfPropertyChange(nameof(CustomerDescription));
            NotifyOfPropertyChange(nameof(StatusDescription));
            NotifyOfPropertyChange();
         }
      }

      /// <summary>
      /// Also notifies IsIngredient, since the type name alone decides whether Ingredient is looked
      /// up at all.
      /// </summary>
      public string MaterialTypeName
      {
         get => _materialTypeName;
         set
         {
            if (string.Equals(_materialTypeName, value, StringComparison.Ordinal))
            {
               return;
            }

            _materialTypeName = value;
            NotifyOfPropertyChange(nameof(IsIngredient));
            NotifyOfPropertyChange(nameof(Ingredient));
            NotifyOfPropertyChange(nameof(Code));
            NotifyOfPropertyChange(nameof(MaterialDescription));
            NotifyOfPropertyChange(nameof(Description));
            NotifyOfPropertyChange(nameof(ExtendedDescription));
            NotifyOfPropertyChange(nameof(CustomerDescription));
            NotifyOfPropertyChange(nameof(StatusDescription));
            NotifyOfPropertyChange();
         }
      }

      /// <summary>
      /// Case-sensitive string comparison against the ingredient domain type name; any other type
      /// makes Ingredient null, so Code, ExtendedDescription, CustomerDescription and
      /// StatusDescription are null too.
      /// </summary>
      public bool IsIngredient => MaterialTypeName == BestmixDomainType.Ingredient.Name;

      [JsonIgnore]
      public ListIngredient Ingredient
      {
         get
         {
            if (IsIngredient == false)
            {
               return null;
            }

            // Looked up on every read rather than cached, so a changed MaterialId shows on the
            // next get.
            return GetListObject<ListIngredient>(MaterialId);
         }
      }

      public int? NrOfDecimals
      {
         get => _nrOfDecimals;
         set
         {
            if (Equals(_nrOfDecimals, value))
            {
               return;
            }

            _nrOfDecimals = value;
            NotifyOfPropertyChange();
         }
      }

      public bool ToggleDecoration
      {
         get => _toggleDecoration;
         set
         {
            if (_toggleDecoration == value)
            {
               return;
            }

            _toggleDecoration = value;
            NotifyOfPropertyChange();
         }
      }

      /// <summary>
      /// Derived from the two top-row flags; each of their setters notifies this property.
      /// </summary>
      public bool IsTopRow => IsPriceRow || IsOptimizationStatusRow;

      public bool IsPriceRow
      {
         get => _isPriceRow;
         set
         {
            if (_isPriceRow == value)
            {
               return;
            }

            _isPriceRow = value;
            NotifyOfPropertyChange(nameof(IsTopRow));
            NotifyOfPropertyChange(nameof(Description));
            NotifyOfPropertyChange();
         }
      }

      public bool IsConcentrate
      {
         get => _isConcentrate;
         set
         {
            if (_isConcentrate == value)
            {
               return;
            }

            _isConcentrate = value;
            NotifyOfPropertyChange();
         }
      }

      public bool IsConcentrateTotalRow
      {
         get => _isConcentrateTotalRow;
         set
         {
            if (_isConcentrateTotalRow == value)
            {
               return;
            }

            _isConcentrateTotalRow = value;
            NotifyOfPropertyChange(nameof(Description));
            NotifyOfPropertyChange();
         }
      }

      public bool IsOptimizationStatusRow
      {
         get => _isOptimizationStatusRow;
         set
         {
            if (_isOptimizationStatusRow == value)
            {
               return;
            }

            _isOptimizationStatusRow = value;
            NotifyOfPropertyChange(nameof(IsTopRow));
            NotifyOfPropertyChange(nameof(DataType));
            NotifyOfPropertyChange(nameof(Description));
            NotifyOfPropertyChange();
         }
      }

      /// <summary>
      /// The optimization status row holds text cells; every other row is numeric.
      /// </summary>
      [JsonIgnore]
      public NorrorelDataType DataType => IsOptimizationStatusRow ? NorrorelDataType.Text : NorrorelDataType.Numeric;

      public bool HasAbsoluteComposition
      {
         get => _hasAbsoluteComposition;
         set
         {
            if (_hasAbsoluteComposition == value)
            {
               return;
            }

            _hasAbsoluteComposition = value;
            NotifyOfPropertyChange(nameof(Description));
            NotifyOfPropertyChange();
         }
      }

      /// <summary>
      /// Starts as an empty list. List equality here is by reference, so assigning a new list
      /// notifies even when it holds the same items, while adding to the current list raises
      /// nothing from this setter.
      /// </summary>
      public List<SnapshotConsolidatedCompositionValue> ConsolidatedCompositionValues
      {
         get => _consolidatedCompositionValues;
         set
         {
            if (Equals(_consolidatedCompositionValues, value))
            {
               return;
            }

            _consolidatedCompositionValues = value;
            NotifyOfPropertyChange();
         }
      }

      [JsonIgnore]
      public string Code => Ingredient?.Code;

      [JsonIgnore]
      public string Description
      {
         // Price is checked before the status flag, so a row with both flags set shows a price
         // caption. Within price rows HasAbsoluteComposition picks the total caption and
         // IsConcentrateTotalRow the concentrate one. For example, both true gives
         // Field_TotalPriceConcentrate, and only the second true gives Field_PriceConcentrate.
         get
         {
            if (IsPriceRow)
            {
               if (HasAbsoluteComposition)
               {
                  return IsConcentrateTotalRow ? BestmixToken.Field_TotalPriceConcentrate.TokenTranslatedValue : BestmixToken.Field_TotalPrice.TokenTranslatedValue;
               }

               return IsConcentrateTotalRow ? BestmixToken.Field_PriceConcentrate.TokenTranslatedValue : BestmixToken.Field_Price.TokenTranslatedValue;
            }

            if (IsOptimizationStatusRow)
            {
               return BestmixToken.Field_OptimizationStatus;
            }
            
            // Material rows fall back to MaterialDescription, which is null when no ingredient is
            // found and no overlay is set.
            return MaterialDescription;
         }
      }

      public string IngredientOverlayDescription
      {
         get => _ingredientOverlayDescription;
         set
         {
            if (string.Equals(_ingredientOverlayDescription, value, StringComparison.Ordinal))
            {
               return;
            }

            _ingredientOverlayDescription = value;
            NotifyOfPropertyChange(nameof(MaterialDescription));
            NotifyOfPropertyChange(nameof(Description));
            NotifyOfPropertyChange();
         }
      }

      /// <summary>
      /// A null, empty or whitespace-only overlay, such as "  ", falls back to the ingredient's
      /// description text; any other overlay replaces it.
      /// </summary>
      [JsonIgnore]
      public string MaterialDescription => string.IsNullOrWhiteSpace(IngredientOverlayDescription) ? Ingredient?.DescriptionText : IngredientOverlayDescription;

      [JsonIgnore]
      public string ExtendedDescription => Ingredient?.ExtendedDescriptionText;

      /// <summary>
      /// The ingredient is cast to IHasCustomer; the result is null when it does not implement that
      /// interface or has no customer.
      /// </summary>
      [JsonIgnore]
      public string CustomerDescription => (Ingredient as IHasCustomer)?.Customer?.DescriptionOrNoDescription;

      /// <summary>
      /// Same pattern through IHasStatus; unlike the other ingredient-derived strings it has no
      /// JsonIgnore, so Json.NET includes it when writing.
      /// </summary>
      public string StatusDescription => (Ingredient as IHasStatus)?.Status?.DescriptionOrNoDescription;

      public double? DisplaySequence
      {
         get => _displaySequence;
         set
         {
            if (Equals(_displaySequence, value))
            {
               return;
            }

            _displaySequence = value;
            NotifyOfPropertyChange();
         }
      }

      #endregion

      #region Fields

      private int _materialId;

      private string _materialTypeName;

      private int? _nrOfDecimals;

      private bool _toggleDecoration;

      private bool _isPriceRow;

      private bool _isConcentrate;

      private bool _isConcentrateTotalRow;

      private bool _isOptimizationStatusRow;

      private bool _hasAbsoluteComposition;

      private List<SnapshotConsolidatedCompositionValue> _consolidatedCompositionValues = new List<SnapshotConsolidatedCompositionValue>();

      private string _ingredientOverlayDescription;

      private double? _displaySequence;

      #endregion
   }
}
