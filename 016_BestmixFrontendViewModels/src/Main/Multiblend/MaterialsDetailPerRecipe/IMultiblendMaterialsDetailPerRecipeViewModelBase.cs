/*
 * Declares the generic view-model contract for a per-recipe material detail grid. It covers
 * initialisation from a row collection, an Initialized flag, the grid context, filter and
 * setting-change hooks, and clearing.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Classes.Grid;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Business;
using System.Threading.Tasks;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.MaterialsDetailPerRecipe;

/// <summary>
/// Uses the same three type constraints as the generic per-recipe controller, so one row,
/// collection and enum triple can serve both.
/// </summary>
public interface IMultiblendMaterialsDetailPerRecipeViewModelBase<TRow, TCollection, TEnum>
    where TRow : class, IMaterialsDetailPerRecipeRow<TEnum>, new()
    where TCollection : NorrorelObservableCollection<TRow>
    where TEnum : Norrorel.Framework.NorrorelEnums.NorrorelEnum, IHasTranslateToken, IHasFilterCharacters
{
    bool Initialized { get; }

    void Clear();
    Task InitializeDetail(TCollection detailRows);

    INorrorelGridContext MaterialsDetailContext { get; }

    Task OnAfterSiteFilterSelected(int selectedSiteId);

    Task OnAfterDimensionFilterSelected(int dimensionId);

    void OnMaterialConstraintTypeChanged(MaterialConstraintTypeChangedEventArgs eventArgs);

    void OnAfterApplySwingConstraintsSettingChanged(string applySwingConstraintsSettingName);

    void ClearAllSensitivity();
    void ClearPreviousSolution();
}
