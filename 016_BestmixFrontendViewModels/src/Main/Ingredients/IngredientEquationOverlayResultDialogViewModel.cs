/*
 * Adds an optional overlay tab to the equation result dialog, showing a second equation result
 * next to the general one, both on product and on dry matter. Only the constructor that takes a
 * list object and an overlay result wrapper turns this on. SetTabsVisibility then sets
 * OverlayTabVisible, and SetContexts builds two more grids whose rows come from the overlay
 * result. Folder navigation is rebuilt so that one folder choice filters the overlay grid and the
 * general grid of the same basis together.
 */
using System.Collections.Generic;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Dtos.Equations;
using Bestmix.Domain.ListObjects;
using NorrorelEnums = Norrorel.Framework.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Main.Ingredients;

public class IngredientEquationOverlayResultDialogViewModel : IngredientEquationResultDialogViewModel {
    private int _selectedOnProductTabIndex;
    private int _selectedOnDMTabIndex;
    private bool _overlayTabVisible;
    private NorrorelGridContext<EquationResultAnalysis> _overlayAnalysisOnProductContext;
    private NorrorelGridContext<EquationResultAnalysis> _overlayAnalysisOnDryMatterContext;
    /// <summary>
    /// Only the third constructor sets this. When it is null, the overlay tab stays hidden and
    /// OverlayTabDisplayToken yields null.
    /// </summary>
    private IListObjectWithCodeDesc _listObject;
    /// <summary>
    /// Supplies the overlay grids' rows. Those grids are built only while _listObject is set, and
    /// the same constructor sets both fields.
    /// </summary>
    private IngredientEquationResultWrapper _equationOverlayResultWrapper;

    /// <summary>
    /// With this constructor and the next, _listObject stays null, so the dialog behaves like its
    /// base class with no overlay tab.
    /// </summary>
    public IngredientEquationOverlayResultDialogViewModel(IHasAnalysis hasAnalysis,
        IngredientEquationResultWrapper equationResultWrapper,
        ListNutrientSelectionTable nutrientSelectionTable, string nutrientViewName, bool withCancelButton,
        NorrorelEnums.NorrorelTranslateToken overrideDisplayToken) : base(hasAnalysis, equationResultWrapper,
        nutrientSelectionTable, nutrientViewName, withCancelButton, overrideDisplayToken) {
    }

    public IngredientEquationOverlayResultDialogViewModel(IHasAnalysis hasAnalysis,
        IngredientEquationResultWrapper equationResultWrapper,
        ListNutrientSelectionTable nutrientSelectionTable, string nutrientViewName, bool withCancelButton,
        NorrorelEnums.NorrorelTranslateToken overrideDisplayToken, bool overrideShowParameters) : base(hasAnalysis,
        equationResultWrapper, nutrientSelectionTable, nutrientViewName, withCancelButton, overrideDisplayToken,
        overrideShowParameters) {
    }

    /// <summary>
    /// Only this constructor enables the overlay. The general wrapper feeds the base grids and the
    /// overlay wrapper feeds the overlay grids.
    /// </summary>
    public IngredientEquationOverlayResultDialogViewModel(IHasAnalysis hasAnalysis,
        IListObjectWithCodeDesc listObject,
        IngredientEquationResultWrapper equationGeneralResultWrapper,
        IngredientEquationResultWrapper equationOverlayResultWrapper,
        ListNutrientSelectionTable nutrientSelectionTable, string nutrientViewName, bool withCancelButton,
        NorrorelEnums.NorrorelTranslateToken overrideDisplayToken) : base(hasAnalysis, equationGeneralResultWrapper,
        nutrientSelectionTable, nutrientViewName, withCancelButton, overrideDisplayToken) {
        _listObject = listObject;
        _equationOverlayResultWrapper = equationOverlayResultWrapper;
    }

    public int SelectedOnProductTabIndex {
        get => _selectedOnProductTabIndex;
        set {
            // Change notification fires only on a real change, so setting the same index again
            // causes no extra UI update. The other setters here follow the same pattern.
            if (_selectedOnProductTabIndex == value) {
                return;
            }

            _selectedOnProductTabIndex = value;
            OnPropertyChanged(nameof(SelectedOnProductTabIndex));
        }
    }

    public int SelectedOnDMTabIndex {
        get => _selectedOnDMTabIndex;
        set {
            if (_selectedOnDMTabIndex == value) {
                return;
            }

            _selectedOnDMTabIndex = value;
            OnPropertyChanged(nameof(SelectedOnDMTabIndex));
        }
    }

    public bool OverlayTabVisible {
        get => _overlayTabVisible;
        set {
            if (_overlayTabVisible == value) {
                return;
            }

            _overlayTabVisible = value;
            OnPropertyChanged(nameof(OverlayTabVisible));
        }
    }

    public NorrorelGridContext<EquationResultAnalysis> OverlayAnalysisOnProductContext {
        get => _overlayAnalysisOnProductContext;
        set {
            // object.Equals handles null on either side before it calls the context's own Equals.
            if (Equals(_overlayAnalysisOnProductContext, value)) {
                return;
            }

            _overlayAnalysisOnProductContext = value;
            OnPropertyChanged(nameof(OverlayAnalysisOnProductContext));
        }
    }

    public NorrorelGridContext<EquationResultAnalysis> OverlayAnalysisOnDryMatterContext {
        get => _overlayAnalysisOnDryMatterContext;
        set {
            if (Equals(_overlayAnalysisOnDryMatterContext, value)) {
                return;
            }

            _overlayAnalysisOnDryMatterContext = value;
            OnPropertyChanged(nameof(OverlayAnalysisOnDryMatterContext));
        }
    }

    /// <summary>
    /// The null-conditional operator gives null when the dialog was built without a list object.
    /// </summary>
    public NorrorelEnums.NorrorelTranslateToken OverlayTabDisplayToken => _listObject?.DisplayToken;

    protected override void SetTabsVisibility() {
        base.SetTabsVisibility();
        // This must run before SetContexts can build the overlay grids, because SetContexts checks
        // this flag.
        OverlayTabVisible = _listObject != null;
    }

    protected override void SetContexts(IList<ListNutrient> nutrients) {
        base.SetContexts(nutrients);
        // If OverlayTabVisible is still false at this point, no overlay contexts are created and
        // the overlay properties stay null.
        if (OverlayTabVisible) {
            OverlayAnalysisOnProductContext = CreateAnalysisContext();
            // The lambda reads the wrapper each time the grid asks for items, so it always sees
            // the wrapper's current AnalysisOnProduct list.
            OverlayAnalysisOnProductContext.DynamicItems = () => _equationOverlayResultWrapper.AnalysisOnProduct;
            // A separate settings key keeps the overlay grid's layout apart from the general
            // on-product grid's layout.
            OverlayAnalysisOnProductContext.UserSettings =
                UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey
                    .Ingredient_EquationResult_SiteAnalysisOnProductGridControl);
            // This assignment comes after base.SetContexts, so it overwrites any navigation the
            // base set. Its callback then drives both on-product grids.
            NutrientFolderOnProductNavigation = new FolderNavigationViewModel<ListNutrient>(nutrients,
                OverlayOnProductNutrientFolderChanged);

            OverlayAnalysisOnDryMatterContext = CreateAnalysisContext();
            OverlayAnalysisOnDryMatterContext.DynamicItems = () => _equationOverlayResultWrapper.AnalysisOnDryMatter;
            OverlayAnalysisOnDryMatterContext.UserSettings =
                UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey
                    .Ingredient_EquationResult_SiteAnalysisOnDryMatterGridControl);
            NutrientFolderOnDryMatterNavigation = new FolderNavigationViewModel<ListNutrient>(nutrients,
                OverlayOnDryMatterNutrientFolderChanged);
        }
    }

    private void OverlayOnProductNutrientFolderChanged(NorrorelEnums.NorrorelTranslateToken token, IFolder folder,
        IEnumerable<int> allFoldersIds) {
        // One folder change filters the overlay grid and the general grid alike, so both
        // on-product tabs show the same nutrient folder.
        NutrientFolderChanged(OverlayAnalysisOnProductContext, token, folder, allFoldersIds);
        NutrientFolderChanged(AnalysisOnProductContext, token, folder, allFoldersIds);
    }

    private void OverlayOnDryMatterNutrientFolderChanged(NorrorelEnums.NorrorelTranslateToken token, IFolder folder,
        IEnumerable<int> allFoldersIds) {
        // Applies the same pairing to the dry matter grids, filtering the overlay grid and then
        // the general one.
        NutrientFolderChanged(OverlayAnalysisOnDryMatterContext, token, folder, allFoldersIds);
        NutrientFolderChanged(AnalysisOnDryMatterContext, token, folder, allFoldersIds);
    }
}
