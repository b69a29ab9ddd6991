/*
 * Declares the nutrient-detail grid contract: an Initialized flag, header-plus-rows updates,
 * filter and setting hooks, and clearing at material or whole-grid level.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using System.Threading.Tasks;
using Bestmix.Domain.Dtos.Multiblend.Rows;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.NutrientDetail;

public interface IMultiblendMaterialsDetailControlViewModel
{
    bool Initialized { get; }

    void Clear();
    Task UpdateDetail(NorrorelTranslateToken materialDetailHeader, RecipeMultiblendNutrientDetailRowCollection detailRows);

    /// <summary>
    /// Synchronous and given a ready NorrorelFilter over nutrient detail rows, unlike the site-id
    /// hooks elsewhere.
    /// </summary>
    void OnAfterSiteFilterChanged(NorrorelFilter<RecipeMultiblendNutrientDetailRow> formulaSiteFilter);

    Task OnAfterDimensionFilterSelected(int dimensionId);

    void OnAfterApplySwingConstraintsSettingChanged(string applySwingConstraintsSettingName);
        
    /// <summary>
    /// Clears sensitivity for the one formula identified by formulaTypedId, whereas
    /// ClearAllSensitivity takes no argument.
    /// </summary>
    void ClearMaterialSensitivity(NorrorelTypedId formulaTypedId);

    void ClearAllSensitivity();
    void ClearPreviousSolution();
}
