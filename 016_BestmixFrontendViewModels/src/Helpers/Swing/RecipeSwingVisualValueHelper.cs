/*
 * Converts swing bounds between stored values and on-screen numbers for a recipe, and supplies
 * display decimals and units. Non-percentual material bounds and absolute material values use a
 * composition display factor computed from the recipe currently held by the injected entity
 * holder, so the scale follows whichever recipe is loaded at call time. Percentual bounds use a
 * factor of 100. Nutrient values go through the injected unit converter or the same factor of 100.
 * The Absolute methods map single values without regard to the deviation type.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.UserSettings;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Formulas;

namespace Bestmix.Frontend.ViewModels.Helpers.Swing;

public class RecipeSwingVisualValueHelper
{
	  private readonly IHasEntity<Recipe> _hasMainRecipe;
	  private readonly IUserSettingsService _userSettingsService;
	  private readonly UnitConverterNutrient _unitSystemNutrientConverter;

	  public RecipeSwingVisualValueHelper( IHasEntity<Recipe> hasMainRecipe, IUserSettingsService userSettingsService, UnitConverterNutrient unitSystemNutrientConverter )
	  {
	      _hasMainRecipe = hasMainRecipe;
	      _userSettingsService = userSettingsService;
	      _unitSystemNutrientConverter = unitSystemNutrientConverter;
	  }

	  /// <summary>
	  /// Read on every call, so factors are computed from the current entity rather than from the
	  /// one present at construction.
	  /// </summary>
	  private Recipe MainRecipe => _hasMainRecipe.Entity;

	  /// <summary>
	  /// For the percentual type 0.05 becomes 5; for other types the stored value is multiplied by
	  /// the recipe's composition display factor.
	  /// </summary>
	  public double? MapToMaterialVisualLowerUpper( string swingDeviationTypeName, double? value )
	  {
	      var materialDisplayFactor = swingDeviationTypeName == BestmixSwingDeviationType.PercentualFromReference.Name
	          ? 100d
	          : FormulaCompositionDisplayHelper.ApplyCompositionDisplayFactor( MainRecipe, MainRecipe );

	      return value * materialDisplayFactor;
	  }

	  /// <summary>
	  /// Recomputes the same factor as MapToMaterialVisualLowerUpper and divides by it, so a round
	  /// trip restores the stored value as long as the recipe did not change in between.
	  /// </summary>
	  public double? MapFromMaterialVisualLowerUpper( string swingDeviationTypeName, double? visualValue )
	  {
	      var materialDisplayFactor = swingDeviationTypeName == BestmixSwingDeviationType.PercentualFromReference.Name
	          ? 100d
	          : FormulaCompositionDisplayHelper.ApplyCompositionDisplayFactor( MainRecipe, MainRecipe );

	      return visualValue / materialDisplayFactor;
	  }

	  /// <summary>
	  /// Always applies the composition display factor, even where a bound would be shown as a
	  /// percentage.
	  /// </summary>
	  public double? MapToMaterialVisualAbsolute( double? value )
	  {
	      var materialDisplayFactor = FormulaCompositionDisplayHelper.ApplyCompositionDisplayFactor( MainRecipe, MainRecipe );

	      return value * materialDisplayFactor;
	  }

	  /// <summary>
	  /// Falls back to 4 decimals when the recipe composition decimals setting has no stored value;
	  /// otherwise the JSON text is parsed as an int.
	  /// </summary>
	  public int GetMaterialDecimals()
	  {
	      var decimalsSetting = _userSettingsService.Data.GetValueForKey( UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name );

	      if ( decimalsSetting == null )
	      {
	          return 4;
	      }

	      return decimalsSetting.FromJson<int>();
	  }

	  /// <summary>
	  /// A percentual bound 0.1 is shown as 10; other types are converted from base to the unit
	  /// system's weight-based unit for the nutrient.
	  /// </summary>
	  public double? MapToNutrientVisualUpperLower( string swingDeviationTypeName, double? value, int nutrientId )
	  {
	      return swingDeviationTypeName == BestmixSwingDeviationType.PercentualFromReference.Name
	          ? value * 100d
	          : _unitSystemNutrientConverter.ConvertValueFromBaseToUnitSystemWeightBase( value, nutrientId );
	  }

	  /// <summary>
	  /// Inverse of MapToNutrientVisualUpperLower; it must receive the same type name and nutrient
	  /// id.
	  /// </summary>
	  public double? MapFromNutrientVisualLowerUpper( string swingDeviationTypeName, double? visualValue, int nutrientId )
	  {
	      return swingDeviationTypeName == BestmixSwingDeviationType.PercentualFromReference.Name
	          ? visualValue / 100d
	          : _unitSystemNutrientConverter.ConvertValueFromUnitSystemWeightBaseToBase( visualValue, nutrientId );
	  }

	  /// <summary>
	  /// Uses the same conversion as non-percentual bounds, so absolute values and those bounds
	  /// share a unit.
	  /// </summary>
	  public double? MapToNutrientVisualAbsolute( double? value, int nutrientId )
	  {
	      return _unitSystemNutrientConverter.ConvertValueFromBaseToUnitSystemWeightBase( value, nutrientId );
	  }

	  /// <summary>
	  /// Decimals and unit come from the nutrient's formatter in the converter's unit system.
	  /// </summary>
	  public ( int NumberOfDecimals, Bestmix.Domain.ListObjects.ListUnit Unit ) GetNutrientDecimalsAndUnit( int nutrientId )
	  {
	      var formatter = GetNutrientDisplayFormatter( nutrientId );

	      return ( formatter.WeightBaseNumberOfDecimals, formatter.WeightBaseUnit );
	  }

	  private Bestmix.Domain.Blobs.NutrientDisplayFormatter GetNutrientDisplayFormatter( int nutrientId )
	  {
	      return _unitSystemNutrientConverter.UnitSystem.GetFormatter( nutrientId );
	  }
}
