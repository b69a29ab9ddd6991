/*
 * Converts swing lower and upper bounds between stored values and the numbers shown on screen for
 * an animal type, and supplies the decimals and unit used to display them. Material bounds are
 * scaled by a fixed factor of 100. Nutrient bounds are either scaled by 100 for the
 * percentual-from-reference type or passed through the injected nutrient unit converter. Each pair
 * of To and From methods is meant to invert the other, so a value shown and then read back is
 * restored.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.UserSettings;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Helpers.Swing;

public class AnimalTypeSwingVisualValueHelper
{
	  private readonly IUserSettingsService _userSettingsService;
	  private readonly UnitConverterNutrient _unitSystemNutrientConverter;

	  public AnimalTypeSwingVisualValueHelper( IUserSettingsService userSettingsService, UnitConverterNutrient unitSystemNutrientConverter )
	  {
	      _userSettingsService = userSettingsService;
	      _unitSystemNutrientConverter = unitSystemNutrientConverter;
	  }

	  /// <summary>
	  /// Scales a stored fraction for display with the same factor for every deviation type, e.g.
	  /// 0.05 becomes 5; a null value stays null.
	  /// </summary>
	  public double? MapToMaterialVisualLowerUpper( string swingDeviationTypeName, double? value )
	  {
	      var materialDisplayFactor = 100d;

	      return value * materialDisplayFactor;
	  }

	  /// <summary>
	  /// Undoes the display scaling, e.g. 5 becomes 0.05.
	  /// </summary>
	  public double? MapFromMaterialVisualLowerUpper( string swingDeviationTypeName, double? visualValue )
	  {
	      var materialDisplayFactor = 100d;

	      return visualValue / materialDisplayFactor;
	  }

	  /// <summary>
	  /// Uses the recipe composition decimals setting; when the key has no stored value the default
	  /// is 4, otherwise the stored JSON text is parsed as an int.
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
	  /// A percentual bound is shown as a percentage (0.1 becomes 10); any other type is converted
	  /// from the base unit to the current unit system's weight-based unit for that nutrient.
	  /// </summary>
	  public double? MapToNutrientVisualUpperLower( string swingDeviationTypeName, double? value, int nutrientId )
	  {
	      return swingDeviationTypeName == BestmixSwingDeviationType.PercentualFromReference.Name
	          ? value * 100d
	          : _unitSystemNutrientConverter.ConvertValueFromBaseToUnitSystemWeightBase( value, nutrientId );
	  }

	  /// <summary>
	  /// Must mirror MapToNutrientVisualUpperLower with the same type name and nutrient id, or an
	  /// edited bound is stored in the wrong scale.
	  /// </summary>
	  public double? MapFromNutrientVisualLowerUpper( string swingDeviationTypeName, double? visualValue, int nutrientId )
	  {
	      return swingDeviationTypeName == BestmixSwingDeviationType.PercentualFromReference.Name
	          ? visualValue / 100d
	          : _unitSystemNutrientConverter.ConvertValueFromUnitSystemWeightBaseToBase( visualValue, nutrientId );
	  }

	  /// <summary>
	  /// Both values come from the unit system's formatter for the nutrient, so they match the
	  /// conversion used for non-percentual bounds.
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
