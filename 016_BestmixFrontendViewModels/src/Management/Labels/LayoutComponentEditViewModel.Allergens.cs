/*
 * Handles the allergen side of the layout component editor and checks, for every layout component
 * subtype, whether its preview can be built. InitForAllergensLayout copies the entity's allergen
 * layout and preview settings into bindable properties. It then loads the allergen sets the user
 * may read, builds the form and grid contexts, loads the data languages and fills the column
 * orders and versions lookup. Many getters are computed from IsAllergensLayoutComponent or
 * LayoutSettingsAllergens and have no backing field. The setters of those two properties therefore
 * raise change notifications for each dependent getter so bound views refresh. ValidatePreview and
 * SetPreviewText both write PreviewText.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrders;
using Bestmix.Reporting.Labeling.Builders.Html;
using Bestmix.Domain.ListObjects;
using Microsoft.Extensions.Logging;
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.DataContracts;

namespace Bestmix.Frontend.ViewModels.Management.Labels
{
  public partial class LayoutComponentEditViewModel
      : EditViewModelBase<LayoutComponent>,
        IHasTabIndexValidation,
        IHasVersionLinkedToProduct,
        IHasIncludedProductionOrders
  {
    /// <summary>
    /// Picks the preview settings object that matches the entity's subtype name and requires each
    /// of its identifiers to be non-zero, zero meaning not chosen. For example, an analysis preview
    /// with NutrientSetId 0 returns false whatever the product and language values are.
    /// </summary>
    private bool ValidatePreview()
    {
      // Only the default branch leaves this initial true in place, so an unrecognised subtype
      // counts as valid while its message stands in PreviewText.
      var retVal = true;

      switch (Entity.DomainSubTypeName)
      {
        case "LayoutComponentComposition":
        {
          var composition = Entity.PreviewSettingsComposition;
          retVal = (composition.DeclarationSetId != 0)
                   && (composition.ProductMasterId != 0)
                   && (composition.ProductId != 0)
                   && (composition.Language1Id != 0);
        }
          break;
        case "LayoutComponentAnalysis":
        {
          var analysis = Entity.PreviewSettingsAnalysis;
          retVal = (analysis.NutrientSetId != 0)
                   && (analysis.ProductMasterId != 0)
                   && (analysis.ProductId != 0)
                   && (analysis.Language1Id != 0);
        }
          break;
        case "LayoutComponentConditionalText":
        {
          var conditionalText = Entity.PreviewSettingsConditionalText;
          retVal = (conditionalText.ProductMasterId != 0)
                   && (conditionalText.ProductId != 0)
                   && (conditionalText.Language1Id != 0);
        }
          break;
        case "LayoutComponentCombination":
        {
          var combination = Entity.PreviewSettingsCombination;
          retVal = (combination.ProductMasterId != 0)
                   && (combination.ProductId != 0)
                   && (combination.Language1Id != 0);
        }
          break;
        case "LayoutComponentText":
        {
          // A plain text component needs only a first language, with no product or set.
          retVal = Entity.PreviewSettingsText.Language1Id != 0;
        }
          break;
        case "LayoutComponentGhs":
        {
          var ghs = Entity.PreviewSettingsGhs;
          retVal = (ghs.ProductMasterId != 0)
                   && (ghs.ProductId != 0)
                   && (ghs.Language1Id != 0);
        }
          break;
        case "LayoutComponentCompendium":
        {
          var compendium = Entity.PreviewSettingsCompendium;
          retVal = (compendium.ProductMasterId != 0)
                   && (compendium.ProductId != 0)
                   && (compendium.Language1Id != 0);
        }
          break;
        case "LayoutComponentAllergens":
        {
          var allergens = Entity.PreviewSettingsAllergens;
          // The && chain short-circuits, so AllergenSet.HasReadPermission is read only once
          // AllergenSetId is non-zero. A missing set therefore yields false before AllergenSet is
          // touched.
          retVal = (allergens.ProductMasterId != 0)
                   && (allergens.ProductId != 0)
                   && (allergens.Language1Id != 0)
                   && (allergens.AllergenSetId != 0)
                   && (allergens.AllergenSet.HasReadPermission);
        }
          break;
        case "LayoutComponentServing":
        {
          var serving = Entity.PreviewSettingsServing;
          // A serving preview also needs at least one serving in the list; an empty Servings
          // collection makes it invalid even with every id set.
          retVal = (serving.NutrientSetId != 0)
                   && (serving.ProductMasterId != 0)
                   && (serving.ProductId != 0)
                   && (serving.Language1Id != 0)
                   && serving.Servings.Any();
        }
          break;
        case "LayoutComponentClaim":
        {
          var claim = Entity.PreviewSettingsClaim;
          // Same pattern as allergens: ClaimSet is read only after ClaimSetId proves non-zero, and
          // the user must be able to read the set.
          retVal = (claim.ProductMasterId != 0)
                   && (claim.ProductId != 0)
                   && (claim.Language1Id != 0)
                   && (claim.ClaimSetId != 0)
                   && (claim.ClaimSet.HasReadPermission);
        }
          break;
        case "LayoutComponentPackaging":
        {
          var packaging = Entity.PreviewSettingsPackaging;
          retVal = (packaging.ProductMasterId != 0)
                   && (packaging.ProductId != 0)
                   && (packaging.Language1Id != 0);
        }
          break;
        default:
          // Writes a styled message naming the unhandled subtype and leaves retVal unchanged.
          PreviewText = $"Not yet supported LayoutComponentType '{Entity.DomainSubTypeName}' for creating preview".ApplyStyle(LabelStyle.DefaultStyle);
          break;
      }

      return retVal;
    }

    /// <summary>
    /// Replaces empty preview output with a translated, styled message that includes the subtype's
    /// translated name. In XML view an empty result passes through unchanged, because the ShowAsXml
    /// check skips the replacement.
    /// </summary>
    public void SetPreviewText(string previewText)
    {
      if (HtmlHelper.IsEmptyText(previewText) && !ShowAsXml)
      {
        PreviewText = Bestmix.Domain.TranslateTokens.BestmixToken.UiLabel_NoResultingDataToPreviewForThisLayout.WithParamsToLower(Entity.DomainSubType.TranslateToken.TokenTranslatedValue).TokenTranslatedValue.ApplyStyle(LabelStyle.DefaultStyle);
        return;
      }

      PreviewText = previewText;
    }

    private bool _isAllergensLayoutComponent;
    /// <summary>
    /// The equality check stops repeated notifications. A change refreshes the tab and grid
    /// visibility getters, which read this flag.
    /// </summary>
    public bool IsAllergensLayoutComponent
    {
      get => _isAllergensLayoutComponent;
      set
      {
        if (_isAllergensLayoutComponent == value)
          return;

        _isAllergensLayoutComponent = value;

        OnPropertyChanged(nameof(IsAllergensParametersTabVisible));
        OnPropertyChanged(nameof(IsAllergensColumnOrderGridVisible));
        OnPropertyChanged(nameof(IsAllergensValueSettingsTabVisible));
        OnPropertyChanged(nameof(IsAllergensFontTabVisible));
        OnPropertyChanged(nameof(IsAllergensLayoutComponent));
      }
    }

    private LayoutSettingsAllergens _layoutSettingsAllergens;
    public LayoutSettingsAllergens LayoutSettingsAllergens
    {
      get => _layoutSettingsAllergens;
      // Format, PrintAllergenStatus and the four status-required getters all read this object.
      // Each of them is notified here so the UI re-evaluates them when a different settings object
      // is assigned.
      set
      {
        if (Equals(_layoutSettingsAllergens, value))
          return;

        _layoutSettingsAllergens = value;

        OnPropertyChanged(nameof(IsAllergensContinuousFormat));
        OnPropertyChanged(nameof(IsAllergensColumnsFormat));
        OnPropertyChanged(nameof(IsAllergensColumnOrderGridVisible));
        OnPropertyChanged(nameof(PrintAllergenStatus));
        OnPropertyChanged(nameof(IsPresentStatusRequired));
        OnPropertyChanged(nameof(IsCrossContaminationStatusRequired));
        OnPropertyChanged(nameof(IsAbsentStatusRequired));
        OnPropertyChanged(nameof(IsUnknownStatusRequired));
        OnPropertyChanged(nameof(LayoutSettingsAllergens));
      }
    }

    private PreviewSettingsAllergens _previewSettingsAllergens;
    public PreviewSettingsAllergens PreviewSettingsAllergens
    {
      // Only this property is notified; no computed getter depends on it.
      get => _previewSettingsAllergens;
      set
      {
        if (Equals(_previewSettingsAllergens, value))
          return;
        _previewSettingsAllergens = value;
        OnPropertyChanged(nameof(PreviewSettingsAllergens));
      }
    }

    /// <summary>
    /// throwExceptionIfNoPermission is false, so a missing function permission hides the tab
    /// instead of throwing. Both the allergen flag and the permission must hold.
    /// </summary>
    public bool IsAllergensParametersTabVisible => IsAllergensLayoutComponent && Permissions.HasFunctionPermission(BestmixFunctionPermission.LayoutComponent_Tab_Parameters, throwExceptionIfNoPermission: false);
    public bool IsAllergensValueSettingsTabVisible => IsAllergensLayoutComponent && Permissions.HasFunctionPermission(BestmixFunctionPermission.LayoutComponent_Tab_ValueSettings, throwExceptionIfNoPermission: false);
    public bool IsAllergensFontTabVisible => IsAllergensLayoutComponent && Permissions.HasFunctionPermission(BestmixFunctionPermission.LayoutComponent_Tab_Font, throwExceptionIfNoPermission: false);
    /// <summary>
    /// The grid needs the parameters tab and the Columns format. With Format set to Continuous, or
    /// with no parameters permission, it stays hidden.
    /// </summary>
    public bool IsAllergensColumnOrderGridVisible => IsAllergensParametersTabVisible && IsAllergensColumnsFormat;

    /// <summary>
    /// The context setters are private; in this code they are assigned only during
    /// InitForAllergensLayout.
    /// </summary>
    private INorrorelFormContext _allergensParametersFormContext;
    public INorrorelFormContext AllergensParametersFormContext
    {
      get => _allergensParametersFormContext;
      private set
      {
        if (Equals(_allergensParametersFormContext, value))
          return;

        _allergensParametersFormContext = value;
        OnPropertyChanged(nameof(AllergensParametersFormContext));
      }
    }
    private INorrorelFormContext _allergensValueSettingsFormContext;
    public INorrorelFormContext AllergensValueSettingsFormContext
    {
      get => _allergensValueSettingsFormContext;
      private set
      {
        if (Equals(_allergensValueSettingsFormContext, value))
          return;

        _allergensValueSettingsFormContext = value;
        OnPropertyChanged(nameof(AllergensValueSettingsFormContext));
      }
    }
    private INorrorelFormContext _allergensFontFormContext;
    public INorrorelFormContext AllergensFontFormContext
    {
      get => _allergensFontFormContext;
      private set
      {
        if (Equals(_allergensFontFormContext, value))
          return;

        _allergensFontFormContext = value;
        OnPropertyChanged(nameof(AllergensFontFormContext));
      }
    }
    private NorrorelGridContext<LayoutComponentColumnOrder> _allergensColumnOrderGridContext;
    public NorrorelGridContext<LayoutComponentColumnOrder> AllergensColumnOrderGridContext
    {
      get => _allergensColumnOrderGridContext;
      private set
      {
        if (Equals(_allergensColumnOrderGridContext, value))
          return;

        _allergensColumnOrderGridContext = value;
        OnPropertyChanged(nameof(AllergensColumnOrderGridContext));
      }
    }
    private INorrorelFormContext _allergensPreviewSettingsFormContext;
    public INorrorelFormContext AllergensPreviewSettingsFormContext
    {
      get => _allergensPreviewSettingsFormContext;
      private set
      {
        if (Equals(_allergensPreviewSettingsFormContext, value))
          return;

        _allergensPreviewSettingsFormContext = value;
        OnPropertyChanged(nameof(AllergensPreviewSettingsFormContext));
      }
    }

    /// <summary>
    /// Compares the stored format string with the format's Name. When LayoutSettingsAllergens is
    /// null the left side is null, so both format checks give false.
    /// </summary>
    public bool IsAllergensContinuousFormat => LayoutSettingsAllergens?.Format == LayoutComponentFormat.Continuous.Name;
    public bool IsAllergensColumnsFormat => LayoutSettingsAllergens?.Format == LayoutComponentFormat.Columns.Name;
    public bool PrintAllergenStatus => LayoutSettingsAllergens?.PrintAllergenStatus ?? false;
    /// <summary>
    /// Each status is required only when status printing is on and its own flag is set. If
    /// PrintAllergenStatus is false, all four give false whatever the flags say.
    /// </summary>
    public bool IsPresentStatusRequired => PrintAllergenStatus && (LayoutSettingsAllergens?.PrintAllergenWhenPresent ?? false);
    public bool IsCrossContaminationStatusRequired => PrintAllergenStatus && (LayoutSettingsAllergens?.PrintAllergenWhenCrossContamination ?? false);
    public bool IsAbsentStatusRequired => PrintAllergenStatus && (LayoutSettingsAllergens?.PrintAllergenWhenAbsent ?? false);
    public bool IsUnknownStatusRequired => PrintAllergenStatus && (LayoutSettingsAllergens?.PrintAllergenWhenUnknown ?? false);

    /// <summary>
    /// Holds a deferred Where query over the fetched list, so each enumeration reapplies the
    /// read-permission filter.
    /// </summary>
    private IEnumerable<ListAllergenSet> _allAllergenSets;
    public IEnumerable<ListAllergenSet> AllAllergenSets
    {
      get => _allAllergenSets;
      private set
      {
        if (Equals(_allAllergenSets, value))
          return;

        _allAllergenSets = value;
        OnPropertyChanged(nameof(AllAllergenSets));
      }
    }

    /// <summary>
    /// The order matters. The flag and settings are set first because the tab index and context
    /// builders read them, and the grid context must exist before column orders and buttons are
    /// added to it.
    /// </summary>
    private async Task InitForAllergensLayout()
    {
      // Set before the tab index is chosen, since IsAllergensParametersTabVisible is false while
      // this flag is false.
      IsAllergensLayoutComponent = true;
      LayoutSettingsAllergens = Entity.LayoutSettingsAllergens;
      PreviewSettingsAllergens = Entity.PreviewSettingsAllergens;

      // A new entity, or a user without the parameters tab, starts at index 0; an existing entity
      // with the tab visible opens at index 16.
      SelectedTabIndex = (Entity.IsNew || !IsAllergensParametersTabVisible) ? 0 : 16;

      var allergenSets = await ApiClient.GetListObjects<ListAllergenSet>();
      // Keeps only sets the user can read, matching the HasReadPermission check that
      // ValidatePreview applies to the chosen set.
      AllAllergenSets = allergenSets.Where(x => x.HasReadPermission);

      AllergensParametersFormContext = BuildAllergensParametersFormContext();
      AllergensColumnOrderGridContext = BuildAllergensColumnOrderGridContext();
      AllergensValueSettingsFormContext = BuildAllergensValueSettingsFormContext();
      // The font form is built from the shared builder with the allergen layout settings assigned
      // just above.
      AllergensFontFormContext = BuildFontFormContext(LayoutSettingsAllergens);
      if (IsNewlyCreatedEntity)
      {
        // Runs only for an entity created in this session, after the allergen contexts exist.
        await LoadCurrentCultureProperties();
      }

      // Load missing ListObjects for preview settings form
      var allDataLanguages = await ApiClient.GetListObjects<ListDataLanguage>();
      // Sorted by description text so the preview settings form built next lists languages in that
      // order.
      AllDataLanguages = allDataLanguages.OrderBy(x => x.DescriptionOrNoDescription).ToList();

      AllergensPreviewSettingsFormContext = await BuildAllergensPreviewSettingsFormContext();

      // Fills the column order grid created earlier and then adds its buttons. Both need
      // AllergensColumnOrderGridContext to be non-null, so they come after it is built.
      PopulateColumnOrdersAllergens();
      CreateColumnOrderButtons(AllergensColumnOrderGridContext);
      // Runs last and fills the versions lookup from the allergen preview settings, whose product
      // selection it uses.
      await FillVersionsLookup(PreviewSettingsAllergens);
    }
  }
}
