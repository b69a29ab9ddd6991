/*
 * Holds the combination-layout state of the layout component editor and builds its claim preview
 * settings form. InitForCombinationLayout drives the setup: it sets the combination flag, picks
 * the starting tab, copies the entity's combination settings into bindable properties, and loads
 * language, declaration set and serving lists. It then builds the combination grid and
 * preview-settings form, fills LayoutSettingCombinationValues, and attaches a button bar to the
 * grid. Finally it selects the first row and fills the versions lookup. Each bindable property
 * raises change notification only when its value actually changes.
 */
using System.Runtime.CompilerServices;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Dtos;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.Helpers;
using Norrorel.Framework.ListObjects;
using AutoMapper;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Enums;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrders;
using DevExpress.Data;
using DevExpress.Xpf.Grid;
using System.Collections.Concurrent;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;

namespace Bestmix.Frontend.ViewModels.Management.Labels
{
  public partial class LayoutComponentEditViewModel : EditViewModelBase<LayoutComponent>, IHasTabIndexValidation, IHasVersionLinkedToProduct, IHasIncludedProductionOrders
  {
    #region Preview Settings control

    /// <summary>
    /// Builds the claim preview form bound to Entity.PreviewSettingsClaim: claim set, product and
    /// version, main language, extra languages, separator and missing-translation marking. Each
    /// selection callback receives PreviewSettingsClaim, so edits land on the claim preview
    /// settings.
    /// </summary>
    private async Task<INorrorelFormContext> BuildClaimPreviewSettingsFormContext()
    {
      var claimPreviewSettingsFormContext = new NorrorelFormContext2<LayoutComponentEditViewModel>(this);

      // Both the lookup's select-from-list button and the field's own selection callback route to
      // ClaimSetSelected, so either way of picking a claim set updates ClaimSetId.
      var claimSetLookupContext = GridContextBuilder
        .CreateLookupEditContext<ListClaimSet>(() => AllClaimSets)
        .WithSelectFromListButton(ClaimSetSelected);

      claimPreviewSettingsFormContext.AddFieldLookupedit(BestmixToken.Field_ClaimSet, x => x.Entity.PreviewSettingsClaim.ClaimSet, claimSetLookupContext, DisplayWidth.w300, true, ClaimSetSelected);

      (await claimPreviewSettingsFormContext.AddGenericProductSelectionFields<LayoutComponentEditViewModel, LayoutComponent>(this, x => x.Entity.PreviewSettingsClaim.ProductMaster, x => ProductMasterSelected(x, PreviewSettingsClaim), x => VersionSelected(x, PreviewSettingsClaim))).Item1.DisplayWidth = DisplayWidth.w600;

      // The lookup reads AllDataLanguages through a lambda, so it uses whatever list the property
      // holds when the lookup queries it.
      var mainLanguageLookupContext = GridContextBuilder
        .CreateLookupEditContext(() => AllDataLanguages);

      claimPreviewSettingsFormContext.AddFieldLookupedit(BestmixToken.Field_MainLanguage, x => x.Entity.PreviewSettingsClaim.Language1, mainLanguageLookupContext, DisplayWidth.w300, true, x => Language1Selected(x, PreviewSettingsClaim));

      // Extra languages are shown by DescriptionOrNoDescription, the same key used to sort
      // AllDataLanguages in InitForCombinationLayout.
      claimPreviewSettingsFormContext.AddFieldTokenCheckedComboBox(BestmixToken.Field_ExtraLanguages, x => x.Entity.PreviewSettingsClaim.ExtraLanguages, DisplayWidth.w600, () => AllDataLanguages, x => ExtraLanguagesSelected(x, PreviewSettingsClaim))
        .WithDisplayMember("DescriptionOrNoDescription");

      claimPreviewSettingsFormContext.AddFieldText(BestmixToken.Field_LanguageSeparator, x => x.PreviewSettingsClaim.LanguageSeparator, DisplayWidth.w300);
      claimPreviewSettingsFormContext.AddFieldCheckBox(BestmixToken.Field_MarkMissingTranslations, x => x.PreviewSettingsClaim.MarkMissingTranslations);
      return claimPreviewSettingsFormContext;
    }

    /// <summary>
    /// Clearing the selection passes null, which stores 0 as ClaimSetId. For example, arg with Id 7
    /// stores 7, and null stores 0.
    /// </summary>
    private Task ClaimSetSelected(ListClaimSet? arg)
    {
      PreviewSettingsClaim.ClaimSetId = arg?.Id ?? 0;
      return Task.CompletedTask;
    }

    #endregion Preview Settings control

    #region Combination property
    private bool _isCombinationLayoutComponent;
    public bool IsCombinationLayoutComponent
    {
      get => _isCombinationLayoutComponent;
      set
      {
        // Returning early on an unchanged value avoids raising two change notifications for
        // nothing.
        if (_isCombinationLayoutComponent == value)
        {
          return;
        }
        _isCombinationLayoutComponent = value;
        // IsCombinationTabVisible has no setter and derives from this flag, so bindings to it are
        // refreshed here, before the flag's own notification.
        OnPropertyChanged(nameof(IsCombinationTabVisible));
        OnPropertyChanged(nameof(IsCombinationLayoutComponent));
      }
    }

    /// <summary>
    /// Both conditions must hold. A combination component whose user lacks the
    /// LayoutComponent_Tab_Combination permission keeps the tab hidden.
    /// </summary>
    public bool IsCombinationTabVisible => IsCombinationLayoutComponent && Permissions.HasFunctionPermission(BestmixFunctionPermission.LayoutComponent_Tab_Combination);
    #endregion

    #region CombinationPreviewSettings control
    private INorrorelFormContext _combinationPreviewSettingsFormContext;
    public INorrorelFormContext CombinationPreviewSettingsFormContext
    {
        get => _combinationPreviewSettingsFormContext;
        // Only code inside this view model replaces the form context. The Equals guard skips
        // notification when the same instance is assigned again.
        private set
        {
            if (Equals(_combinationPreviewSettingsFormContext, value))
            {
                return;
            }
            _combinationPreviewSettingsFormContext = value;
            OnPropertyChanged(nameof(CombinationPreviewSettingsFormContext));
        }
    }
    #endregion

    #region CombinationButtonBar
    private NorrorelMenuItemCollection _combinationButtonBar;
    public NorrorelMenuItemCollection CombinationButtonBar
    {
      get => _combinationButtonBar;
      // Assigned from within this class only, so the button bar cannot be swapped from outside.
      private set
      {
        if (Equals(_combinationButtonBar, value))
        {
          return;
        }
        _combinationButtonBar = value;
        OnPropertyChanged(nameof(CombinationButtonBar));
      }
    }
    #endregion CombinationButtonBar

    #region LayoutSettingCombinationValues Grid control
    private NorrorelGridContext<LayoutSettingCombinationValue> _combinationGridContext;
    public NorrorelGridContext<LayoutSettingCombinationValue> CombinationGridContext
    {
      get => _combinationGridContext;
      // Set once in InitForCombinationLayout. Later code reads SelectedItem from this instance.
      private set
      {
        if (Equals(_combinationGridContext, value))
        {
          return;
        }
        _combinationGridContext = value;
        OnPropertyChanged(nameof(CombinationGridContext));
      }
    }
    #endregion

    #region LayoutSettingsCombination Control
    private LayoutSettingsCombination _layoutSettingsCombination;
    public LayoutSettingsCombination LayoutSettingsCombination
    {
      get => _layoutSettingsCombination;
      set
      {
        if (Equals(_layoutSettingsCombination, value))
        {
          return;
        }
        _layoutSettingsCombination = value;
        OnPropertyChanged(nameof(LayoutSettingsCombination));
      }
    }
    #endregion

    #region PreviewSettingsCombination Control 
    private PreviewSettingsCombination _previewSettingsCombination;
    public PreviewSettingsCombination PreviewSettingsCombination
    {
      get => _previewSettingsCombination;
      set
      {
        if (Equals(_previewSettingsCombination, value))
        {
          return;
        }
        _previewSettingsCombination = value;
        OnPropertyChanged(nameof(PreviewSettingsCombination));
      }
    }
    #endregion

    #region LayoutSettingCombinationValues control
    private NorrorelObservableCollection<LayoutSettingCombinationValue> _layoutSettingCombinationValues;
    public NorrorelObservableCollection<LayoutSettingCombinationValue> LayoutSettingCombinationValues
    {
      get => _layoutSettingCombinationValues;
      set
      {
        if (Equals(_layoutSettingCombinationValues, value))
        {
          return;
        }
        _layoutSettingCombinationValues = value;
        OnPropertyChanged(nameof(LayoutSettingCombinationValues));
      }
    }
    #endregion

    private async Task InitForCombinationLayout()
    {
      IsCombinationLayoutComponent = true;

      // New entities, or users who cannot see the combination tab, start on tab 0. An existing
      // entity with the tab visible starts on tab 11.
      SelectedTabIndex = Entity.IsNew || !IsCombinationTabVisible ? 0 : 11;
      // The view model takes the entity's own combination settings objects, so the grid and form
      // edit those objects.
      LayoutSettingsCombination = Entity.LayoutSettingsCombination;
      PreviewSettingsCombination = Entity.PreviewSettingsCombination;
      // Languages are sorted by DescriptionOrNoDescription so the language lookups list them in
      // that order.
      AllDataLanguages = (await ApiClient.GetListObjects<ListDataLanguage>()).OrderBy(x => x.DescriptionOrNoDescription).ToList();
      AllDeclarationSets = await ApiClient.GetListObjects<ListDeclarationSet>();
      AllServings = await ApiClient.GetListObjects<ListServing>();

      await FillCombinationAlternativeSets();
      // The grid context must exist before CreateCombinationButtonBar, which receives it as an
      // argument.
      CombinationGridContext = await BuildCombinationGridContext();
      CombinationPreviewSettingsFormContext = await BuildCombinationPreviewSettingsFormContext();

      PopulateLayoutSettingCombinationValues();
      CreateCombinationButtonBar(CombinationGridContext);

      // If the collection is empty, FirstOrDefault yields null and no row is selected.
      CombinationGridContext.SelectedItem = LayoutSettingCombinationValues.FirstOrDefault();
      await FillVersionsLookup(PreviewSettingsCombination);
    }

  }
}
