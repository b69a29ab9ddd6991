using Norrorel.Framework.Frontend.Classes.Grid;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Business;
using Bestmix.Frontend.ViewModels.Main.Multiblend.MaterialsDetailPerSite;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Materials.Market;

/// <summary>
/// Per-site detail for market materials, built on the shared per-site base with market row types.
/// </summary>
public interface IMultiblendMaterialsMarketDetailPerSiteControlViewModel : IMultiblendMaterialsDetailPerSiteViewModelBase<RecipeMultiblendMaterialMarketDetailPerSiteRow, RecipeMultiblendMaterialMarketDetailPerSiteRowCollection>
{
    bool IsVisible { get; }
    
    /// <summary>
    /// Settable so the owning screen can retitle the pane when the selected material changes.
    /// </summary>
    Norrorel.Framework.NorrorelEnums.NorrorelTranslateToken MaterialDetailHeader { get; set; }

    Task SolutionAvailabilityChanged(bool available);

    /// <summary>
    /// Lets a price edit made elsewhere be shown in the per-site rows.
    /// </summary>
    void OnMaterialsMarketPriceValueChanged(GlobalMaterialMarketPriceValueEditedEventArgs eventArgs);   
       
    void SetTabVisibility();
}
