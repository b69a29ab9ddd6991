/*
 * Narrows the transfer-detail base contract to rows implementing IMaterialsDetailTransferRow and
 * adds one clearing call.
 */
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Norrorel.Framework.Core;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.MaterialsDetailTransfer;

public interface IMultiblendMaterialsDetailTransferViewModel<TRow, TCollection> :IMultiblendMaterialsDetailTransferViewModelBase<TRow, TCollection>
    where TRow : class, IMaterialsDetailTransferRow, new()
    where TCollection : NorrorelObservableCollection<TRow>
{ 

    /// <summary>
    /// ClearAllSensitivity is declared only at this level; the transfer base interface has no
    /// clearing of sensitivity.
    /// </summary>
    void ClearAllSensitivity();
}
