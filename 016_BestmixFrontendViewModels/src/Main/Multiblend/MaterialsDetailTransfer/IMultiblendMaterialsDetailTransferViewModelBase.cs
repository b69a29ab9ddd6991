/*
 * Declares the generic view-model contract for a transfer material detail grid. It gives a
 * transfer translate token, initialisation from a row collection, the grid context and filter and
 * constraint-change hooks.
 */
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using System.Threading.Tasks;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Classes.Grid;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.MaterialsDetailTransfer;

/// <summary>
/// Rows need only implement IMaterialsDetailBaseTransferRow here; the derived transfer interface
/// tightens that requirement.
/// </summary>
public interface IMultiblendMaterialsDetailTransferViewModelBase<TRow, TCollection>
    where TRow : class, IMaterialsDetailBaseTransferRow, new()
    where TCollection : NorrorelObservableCollection<TRow>
{
    bool Initialized { get; }
    
    NorrorelTranslateToken TransferToken { get; }

    void Clear();
    Task InitializeDetail(TCollection detailRows);

    INorrorelGridContext MaterialsDetailContext { get; }

    Task OnAfterSiteFilterSelected(int selectedSiteId);

    Task OnAfterDimensionFilterSelected(int dimensionId);

    void OnGlobalMaterialConstraintValueChanged(string eventSourceName, string globalConstraintDomainKey);
}
