/*
 * Shows the library values of a product master as one part of its edit screen, reusing the view of
 * the formula library values screen. The part wraps a LibraryValuesViewModel, creating it, its
 * grid-splitter user setting and its data only on the first OnInitialized call. The grid settings
 * key and origin passed to the constructor are handed straight to that inner view model.
 */
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Frontend.ViewModels.Main.Formulas;

namespace Bestmix.Frontend.ViewModels.Main.ProductMasters;

/// <summary>
/// No view of its own exists; the framework renders the formula library values view, so the
/// property names here have to match what that view binds to.
/// </summary>
[UseViewFrom(typeof(FormulaLibraryValuesViewModel<>))]
public class ProductMasterLibraryValuesViewModel
  : EditViewModelPartBase<ProductMaster>,
    IProductMasterLibraryViewModel
{
    /// <summary>
    /// Passed unchanged to the inner LibraryValuesViewModel when it is created.
    /// </summary>
    private readonly LibraryValuesViewModel.ViewModelOrigin _viewModelOrigin;
    
    public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Library;
    
    private LibraryValuesViewModel? libraryValuesViewModel;
    public LibraryValuesViewModel? LibraryValuesViewModel
    {
        get => this.libraryValuesViewModel;
        set
        {
            if (Equals(this.libraryValuesViewModel, value))
            {
                return;
            }

            this.libraryValuesViewModel = value;
            OnPropertyChanged(nameof(LibraryValuesViewModel));
        }
    }
    
    /// <summary>
    /// User-setting key for the library values grid; set once in the constructor and passed to the
    /// inner view model.
    /// </summary>
    private NorrorelUserSettingKey libraryValuesGridCtxKey;
    public NorrorelUserSettingKey LibraryValuesGridCtxKey
    {
        get => this.libraryValuesGridCtxKey;
        set
        {
            if (Equals(this.libraryValuesGridCtxKey, value))
            {
                return;
            }

            this.libraryValuesGridCtxKey = value;
            OnPropertyChanged(nameof(LibraryValuesGridCtxKey));
        }
    }
    
    /// <summary>
    /// Splitter layout setting, fetched or created under the product master key in OnInitialized.
    /// </summary>
    private IControlUserSetting? formulaLibraryValuesContentGridSplitter;
    public IControlUserSetting? FormulaLibraryValuesContentGridSplitter
    {
        get => this.formulaLibraryValuesContentGridSplitter;
        set
        {
            if (Equals(this.formulaLibraryValuesContentGridSplitter, value))
            {
                return;
            }

            this.formulaLibraryValuesContentGridSplitter = value;
            OnPropertyChanged(nameof(FormulaLibraryValuesContentGridSplitter));
        }
    }

    public ProductMasterLibraryValuesViewModel(
        NorrorelUserSettingKey libraryValuesGridCtxKey,
        LibraryValuesViewModel.ViewModelOrigin viewModelOrigin)
    {
        LibraryValuesGridCtxKey = libraryValuesGridCtxKey;
        _viewModelOrigin = viewModelOrigin;
    }

    /// <summary>
    /// The null check makes this one-time: later calls keep the existing inner view model and do
    /// not reload it. Entity comes from the base part class and must be set by the time this runs.
    /// </summary>
    public override async Task OnInitialized()
    {
        if (LibraryValuesViewModel is null)
        {
            LibraryValuesViewModel =
                new LibraryValuesViewModel(this.Entity, LibraryValuesGridCtxKey, _viewModelOrigin);
            FormulaLibraryValuesContentGridSplitter = UserSettingsService.Controls
                .GetOrCreateUserSetting(UserSettingKey.ProductMaster_ProductMasterLibraryValuesContentGridSplitter);
            // Loading the inner view model's data is awaited last, after the splitter setting
            // exists for the view to bind to.
            await LibraryValuesViewModel.Initialize();
        }
    }
}
