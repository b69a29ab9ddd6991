/*
 * Hosts the materials part of a production order project editor as a container of two children, a
 * materials control and a lots control. Both children share one materials controller, built here
 * from the helper and the configured reference external constraint id. The materials control is
 * added first and made active. Sync-state and solution changes are forwarded to both children in
 * turn, materials before lots.
 */
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrderProjects.SharedState;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrderProjects.Materials;

public class ProductionOrderProjectMaterialsViewModel : EditViewModelPartBase<ProductionOrderProject>
{
  private const int TabMaterials = 0;
  private const int TabLots = 1;
  private int _selectedMaterialsTab;

  public ProductionOrderProjectMaterialsViewModel(ProductionOrderProjectViewModelHelper viewModelHelper)
  {

    // The reference external constraint id is read from the application settings of the current
    // client context and may be null.
    var applicationSettings = new ApplicationSettings(ClientContext);
    int? referenceExternalConstraintId = applicationSettings.ReferenceExternalConstraintId;

    this.MaterialsController = new ProductionOrderProjectMaterialsController(this, viewModelHelper, referenceExternalConstraintId);

    var mc = new ProductionOrderProjectMaterialsControlViewModel(viewModelHelper, this.MaterialsController);
    var lc = new ProductionOrderProjectLotsControlViewModel(viewModelHelper, this.MaterialsController);
    
    Items.Add(mc);
    Items.Add(lc);
    ActiveItem = mc;

    MaterialsControl = mc;
    LotsControl = lc;

    // Since the field starts at 0 and TabMaterials is 0, the setter returns early here and raises
    // no change notification.
    SelectedMaterialsTab = TabMaterials;
  }
  public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Materials;
  public ProductionOrderProjectMaterialsController MaterialsController { get; }
  

  public IProductionOrderProjectMaterialsControlViewModel MaterialsControl { get; }
  public IProductionOrderProjectLotsControlViewModel LotsControl { get; }

  public int SelectedMaterialsTab //Es muss nicht immer die 1. Tab aktiviert werden.
  {
    get => _selectedMaterialsTab;
    set
    {
      // When the value is unchanged, the setter returns early so bindings get no PropertyChanged.
      if (_selectedMaterialsTab == value)
      {
        return;
      }

      _selectedMaterialsTab = value;

      OnPropertyChanged(nameof(SelectedMaterialsTab));
    }
  }

  /// <summary>
  /// The lots control is updated only after the materials control's update has completed.
  /// </summary>
  public async Task SyncStateChanged(bool synced)
  {
    await MaterialsControl.SyncStateChanged(synced);
    await LotsControl.SyncStateChanged(synced);   
  }

  public async Task OnAfterSolutionChanged()
  {
    // While IsInitialized is false, the solution change is not forwarded to either child.
    if (IsInitialized)
    {
      await MaterialsControl.OnAfterSolutionChanged();
      await LotsControl.OnAfterSolutionChanged();
    }
  }
}
