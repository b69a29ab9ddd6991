/*
 * Hosts the materials detail area of the consolidated materials view, with one per-recipe tab
 * whose child view model it creates in the constructor and forwards most events to. Solution
 * availability and the site and dimension filters are stored here and passed on to the child, and
 * detail is loaded only when a solution exists and a dimension filter is set. Selecting a material
 * or switching tabs asks the controller to build the per-recipe rows and hands them to the child
 * to initialize. UpdateTabVisibility runs after each availability or filter change so the selected
 * tab index is restored from the remembered one.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Business;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.ConsolidatedMaterials;

public class MultiblendConsolidatedMaterialsDetailControlViewModel : ViewModelBase, IMultiblendConsolidatedMaterialsDetailControlViewModel, ICanHaveMultipleViews
{
    /// <summary>
    /// Index of the per-recipe tab. The tab switches below also treat -1 as no tab selected and
    /// throw NotImplementedException for any other index.
    /// </summary>
    private const int TabPerRecipe = 0;
    
    private readonly IMultiblendConsolidatedMaterialsController _controller;
    private bool _solutionAvailable;
    private NorrorelTypedId _selectedConsolidatedMaterialTypedId;
    private NorrorelTranslateToken _materialDetailHeader;
    /// <summary>
    /// Both filter ids start at -1, meaning no filter chosen yet. Only the dimension id takes part
    /// in DetailAvailable; the site id does not.
    /// </summary>
    private int _formulaSiteIdForFilter;
    private int _dimensionIdForFilter;
    private RecipeMultiblendConsolidatedMaterialDetailPerRecipeRowCollection? _formulaMultiblendMaterialsDetailPerRecipeRowCollection;
    private int _selectedDetailTab;
    /// <summary>
    /// Holds the last real tab index so UpdateTabVisibility can restore it after the selection has
    /// dropped to -1.
    /// </summary>
    private int _lastSelectedDetailTab;
    
    public MultiblendConsolidatedMaterialsDetailControlViewModel(IMultiblendConsolidatedMaterialsController consolidatedMaterialsController
        , NorrorelUserSettingKey materialsDetailPerRecipeGridSettingKey
        , bool showCompareWithProductionColumns
        , bool showCompareWithPreviousSolutionColumns
        , bool showRootMinMaxColumns
        , bool rootMinMaxEditable)
    {
        _controller = consolidatedMaterialsController;

        CurrentView = MultiblendConsolidatedMaterialsDetailView.TabControl.Name;
        FormulaSiteIdForFilter = -1;
        DimensionIdForFilter = -1;

        // The child is added to Items and made ActiveItem for the base view model. The same
        // instance is kept in MaterialsDetailPerRecipeControl for direct calls.
        var materialsDetailPerRecipeControl = new MultiblendConsolidatedMaterialsDetailPerRecipeControlViewModel(consolidatedMaterialsController, materialsDetailPerRecipeGridSettingKey
            , showCompareWithProductionColumns, showCompareWithPreviousSolutionColumns, showRootMinMaxColumns, rootMinMaxEditable );
        Items.Add(materialsDetailPerRecipeControl);
        MaterialsDetailPerRecipeControl = materialsDetailPerRecipeControl;
 
        
        ActiveItem = materialsDetailPerRecipeControl;
    }
    
    public bool SolutionAvailable
    {
        get => _solutionAvailable;
        private set
        {
            if (_solutionAvailable == value) return;
            _solutionAvailable = value;
            // DetailAvailable is derived from this property, so its change is raised too.
            OnPropertyChanged(nameof(DetailAvailable));
            OnPropertyChanged(nameof(SolutionAvailable));
        }
    }
    
    /// <summary>
    /// True only with a solution and a chosen dimension. For example, SolutionAvailable true with
    /// DimensionIdForFilter still at -1 gives false, so no header or rows are loaded for a selected
    /// material.
    /// </summary>
    public bool DetailAvailable => SolutionAvailable && DimensionIdForFilter != -1;

    public NorrorelTypedId SelectedConsolidatedMaterialTypedId
    {
        get => _selectedConsolidatedMaterialTypedId;
        private set
        {
            if (_selectedConsolidatedMaterialTypedId == value) return;
            _selectedConsolidatedMaterialTypedId = value;
            OnPropertyChanged(nameof(SelectedConsolidatedMaterialTypedId));
        }
    }
    
    public NorrorelTranslateToken MaterialDetailHeader
    {
        get => _materialDetailHeader;
        private set
        {
            if (Equals(_materialDetailHeader, value)) return;
            _materialDetailHeader = value;
            OnPropertyChanged(nameof(MaterialDetailHeader));
        }
    }

    public int FormulaSiteIdForFilter
    {
        get => _formulaSiteIdForFilter;
        set
        {
            if (_formulaSiteIdForFilter == value) return;
            _formulaSiteIdForFilter = value;
            OnPropertyChanged(nameof(FormulaSiteIdForFilter));
        }
    }

    public int DimensionIdForFilter
    {
        get => _dimensionIdForFilter;
        set
        {
            if (_dimensionIdForFilter == value) return;
            _dimensionIdForFilter = value;
            // Raised because DetailAvailable depends on the dimension id.
            OnPropertyChanged(nameof(DetailAvailable));
            OnPropertyChanged(nameof(DimensionIdForFilter));
        }
    }

    public IMultiblendConsolidatedMaterialsDetailPerRecipeControlViewModel MaterialsDetailPerRecipeControl { get; }

    public RecipeMultiblendConsolidatedMaterialDetailPerRecipeRowCollection FormulaMultiblendMaterialsDetailPerRecipeRowCollection
    {
        get => _formulaMultiblendMaterialsDetailPerRecipeRowCollection;
        private set
        {
            if (Equals(_formulaMultiblendMaterialsDetailPerRecipeRowCollection, value)) return;
            _formulaMultiblendMaterialsDetailPerRecipeRowCollection = value;
            OnPropertyChanged(nameof(FormulaMultiblendMaterialsDetailPerRecipeRowCollection));
        }
    }

    public int SelectedDetailTab
    {
        get => _selectedDetailTab;
        set
        {
            if (_selectedDetailTab == value) return;
            _selectedDetailTab = value;
            OnPropertyChanged(nameof(SelectedDetailTab));
        }
    }

    public int LastSelectedDetailTab
    {
        get => _lastSelectedDetailTab;
        set
        {
            if (_lastSelectedDetailTab == value) return;
            _lastSelectedDetailTab = value;
            OnPropertyChanged(nameof(LastSelectedDetailTab));
        }
    }

    /// <summary>
    /// Loads the per-recipe rows lazily. Rows are built only when the child is not initialized yet
    /// and a material has been selected, so returning to an already filled tab makes no controller
    /// call. Unlike SelectedMaterialChanged, this checks only SolutionAvailable and not the
    /// dimension filter.
    /// </summary>
    public async Task SelectedTabChanged()
    {
        if (!SolutionAvailable) return;

        switch (SelectedDetailTab)
        {
            case -1:
                break;

            case TabPerRecipe:
            {
                if (!MaterialsDetailPerRecipeControl.Initialized)
                {
                    if (SelectedConsolidatedMaterialTypedId != null!)
                    {
                        FormulaMultiblendMaterialsDetailPerRecipeRowCollection = await _controller.BuildMaterialDetailPerRecipeRows(SelectedConsolidatedMaterialTypedId);
                        await MaterialsDetailPerRecipeControl.InitializeDetail(FormulaMultiblendMaterialsDetailPerRecipeRowCollection);
                    }
                }

                break;
            }

            default:
                throw new NotImplementedException("SelectedDetailTab");
            }
    }

    /// <summary>
    /// Resets the child and the header, then records the new material. When DetailAvailable, it
    /// fetches the header and rebuilds the rows for the selected tab on every call, whether or not
    /// the child is initialized. A null row clears the display but leaves
    /// SelectedConsolidatedMaterialTypedId at its previous value. The busy indicator is disposed
    /// when the block ends, also when a call throws.
    /// </summary>
    public async Task SelectedMaterialChanged(RecipeMultiblendConsolidatedMaterialOverviewRow? row)
    {
        using (new BusyIndicator(this, MaterialsDetailPerRecipeControl.MaterialsDetailContext))
        {
            // Cleared first so the previous material's rows are gone before the new ones load.
            // Before initialization this does nothing.
            Clear();
            MaterialDetailHeader = NorrorelTranslateToken.NullToken;

            if (row != null)
            {
                SelectedConsolidatedMaterialTypedId = row.MaterialTypedId;
                if (DetailAvailable)
                {
                    MaterialDetailHeader = _controller.GetProjectMaterialHeader(SelectedConsolidatedMaterialTypedId, false, DimensionIdForFilter);
                
                    switch (SelectedDetailTab)
                    {
                        case -1:
                            break;

                        case TabPerRecipe:
                        {
                            FormulaMultiblendMaterialsDetailPerRecipeRowCollection = await _controller.BuildMaterialDetailPerRecipeRows(SelectedConsolidatedMaterialTypedId);
                            await MaterialsDetailPerRecipeControl.InitializeDetail(FormulaMultiblendMaterialsDetailPerRecipeRowCollection);
                            break;
                        }

                        default:
                            throw new NotImplementedException("SelectedDetailTab");
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Runs synchronously and returns a completed task. The per-recipe tab is selected before
    /// UpdateTabVisibility runs, so it becomes the remembered tab.
    /// </summary>
    public Task SolutionAvailabilityChanged(bool available)
    {
        SolutionAvailable = available;
        SelectedDetailTab = TabPerRecipe;
        UpdateTabVisibility();
        return Task.CompletedTask;
    }

    public async Task OnAfterSiteFilterSelected(int selectedSiteId)
    {
        FormulaSiteIdForFilter = selectedSiteId;
        // The child is told about the new site before tab visibility is recomputed.
        await MaterialsDetailPerRecipeControl.OnAfterSiteFilterSelected(selectedSiteId);
        UpdateTabVisibility();
    }

    public async Task OnAfterDimensionFilterSelected(int selectedDimensionId)
    {
        DimensionIdForFilter = selectedDimensionId;
        // Setting the dimension first lets DetailAvailable reflect the new filter before the child
        // and the tabs react.
        await MaterialsDetailPerRecipeControl.OnAfterDimensionFilterSelected(selectedDimensionId);
        UpdateTabVisibility();
    }

    /// <summary>
    /// Example: with SelectedDetailTab at -1 and LastSelectedDetailTab at 0, the remembered value
    /// stays 0, the child is marked visible, and the selection is set back to 0. Any remembered
    /// index other than the per-recipe one matches no case and leaves the selection untouched.
    /// </summary>
    public void UpdateTabVisibility()
    {
        if (SelectedDetailTab != -1)
            LastSelectedDetailTab = SelectedDetailTab;

        var lastSelectedDetailTab = LastSelectedDetailTab;
      
        MaterialsDetailPerRecipeControl.SetTabVisibility();

        switch (lastSelectedDetailTab)
        {
            case TabPerRecipe:
                if (MaterialsDetailPerRecipeControl.IsVisible)
                {
                    SelectedDetailTab = TabPerRecipe;
                    return;
                }

                // Reached only when the child is not visible. The selection is kept on the
                // remembered tab index.
                SelectedDetailTab = lastSelectedDetailTab;

                break;
        }
    }

    public void OnMaterialConstraintTypeChanged(MaterialConstraintTypeChangedEventArgs eventArgs)
    {
        // Forwarded only for the material currently shown, so constraint changes on other
        // materials leave the detail rows alone.
        if (IsInitialized && SelectedConsolidatedMaterialTypedId == eventArgs.MaterialTypedId)
        {
            MaterialsDetailPerRecipeControl.OnMaterialConstraintTypeChanged(eventArgs);
        }
    }
 
    /// <summary>
    /// This method and the two after it forward to the child only once this view model is
    /// initialized. Calls made before that are ignored.
    /// </summary>
    public void Clear()
    {
        if (IsInitialized)
            MaterialsDetailPerRecipeControl.Clear();
    }
    
    public void ClearAllSensitivity()
    {
        if (IsInitialized)
            MaterialsDetailPerRecipeControl.ClearAllSensitivity();
    }
    
    public void ClearPreviousSolution()
    {
        if (IsInitialized)
            MaterialsDetailPerRecipeControl.ClearPreviousSolution();
    }
    
    #region ICanHaveMultipleViews implementation

    private string _currentView;
 
    public string CurrentView
    {
        get => _currentView;
        set
        {
            // Ordinal comparison, so view names that differ only in case count as different views.
            if (string.Equals(_currentView, value, StringComparison.Ordinal))
                return;
            _currentView = value;
            OnPropertyChanged(nameof(CurrentView));
        }
    }
    
    /// <summary>
    /// Exposes the base class's view dictionary through the interface.
    /// </summary>
    IDictionary<object, object> ICanHaveMultipleViews.Views => base.Views;

    #endregion
}
