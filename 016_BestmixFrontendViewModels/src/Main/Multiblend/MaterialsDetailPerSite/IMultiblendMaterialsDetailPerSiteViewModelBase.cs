/*
 * Declares the generic view-model contract for a per-site material detail grid. It has the same
 * initialise, filter and clear shape as the per-recipe base, plus a translate token for the
 * per-site label and a global constraint-change hook.
 */
using Norrorel.Framework.NorrorelEnums;
using System.Threading.Tasks;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Classes.Grid;
using Bestmix.Domain.Dtos.Multiblend.Rows;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.MaterialsDetailPerSite;

/// <summary>
/// TRow must be a reference type with a parameterless constructor implementing
/// IMaterialsDetailPerSiteRow, and TCollection an observable collection of that row.
/// </summary>
public interface IMultiblendMaterialsDetailPerSiteViewModelBase<TRow, TCollection>
    where TRow : class, IMaterialsDetailPerSiteRow, new()
    where TCollection : NorrorelObservableCollection<TRow>
{
    bool Initialized { get; }

    NorrorelTranslateToken PerSiteToken { get; }

    void Clear();
    Task InitializeDetail(TCollection detailRows);

    INorrorelGridContext MaterialsDetailContext { get; }

    Task OnAfterSiteFilterSelected(int selectedSiteId);

    Task OnAfterDimensionFilterSelected(int dimensionId);

    void OnGlobalMaterialConstraintValueChanged(string eventSourceName, string globalConstraintDomainKey);

    void ClearAllSensitivity();
    void ClearPreviousSolution();
}
