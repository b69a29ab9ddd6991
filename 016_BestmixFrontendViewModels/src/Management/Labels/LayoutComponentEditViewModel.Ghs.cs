/*
 * Builds the editor pieces for conditional-text preview settings and for GHS layout components,
 * and keeps the GHS visibility flags in step with the loaded settings. InitForGhsLayout drives the
 * GHS path in a fixed order. It marks the component as GHS and copies the entity's stored layout
 * and preview settings into notifying properties. It then loads the language list and builds each
 * form context, the column-order grid and the versions lookup. The conditions query control writes
 * its JSON back into the conditional-text layout settings. Selecting tab 10 rebuilds the
 * used-entities grid from that JSON.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.Helpers.Factories;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrders;
using Newtonsoft.Json.Linq;
using System.Linq.Expressions;

namespace Bestmix.Frontend.ViewModels.Management.Labels
{
  public partial class LayoutComponentEditViewModel : EditViewModelBase<LayoutComponent>, IHasTabIndexValidation, IHasVersionLinkedToProduct, IHasIncludedProductionOrders
  {
    /// <summary>
    /// Builds the preview form for conditional text, bound to this view model. Product and version
    /// picks are routed into ProductMasterSelected and VersionSelected together with
    /// PreviewSettingsConditionalText. The first element of the tuple returned by the product
    /// selection helper is narrowed to DisplayWidth._1.
    /// </summary>
    private async Task<INorrorelFormContext> BuildConditionalTextPreviewSettingsFormContext()
    {
      NorrorelFormContext2<LayoutComponentEditViewModel> ctx = new(this);

      (await ctx.AddGenericProductSelectionFields<LayoutComponentEditViewModel, LayoutComponent>(this,
        x => x.Entity.PreviewSettingsConditionalText.ProductMaster,
        x => ProductMasterSelected(x, PreviewSettingsConditionalText),
        x => VersionSelected(x, PreviewSettingsConditionalText))).Item1.DisplayWidth = DisplayWidth._1;

      // ------------------------------------------------------
      // Common text settings (LanguageSeparator, etc.)
      // ------------------------------------------------------
      NorrorelGridContext<ListDataLanguage> lk_lang = GridContextBuilder.CreateLookupEditContext(() => AllDataLanguages);

      // The lookup grid reads AllDataLanguages through a lambda, so it sees the list as it is when
      // evaluated rather than when this method runs. The main language is required, and user edits
      // go to Language1Selected.
      ctx.AddFieldLookupedit(BestmixToken.Field_MainLanguage,
        x => x.Entity.PreviewSettingsConditionalText.Language1,
        lk_lang,
        displayWidth: DisplayWidth._2,
        isRequired: true,
        onFieldUserEdited: x => Language1Selected(x, PreviewSettingsConditionalText));

      // Extra languages are offered from the same language list and shown by
      // DescriptionOrNoDescription. Changes are passed to ExtraLanguagesSelected with the
      // conditional-text preview settings.
      ctx.AddFieldTokenCheckedComboBox(BestmixToken.Field_ExtraLanguages,
        x => x.Entity.PreviewSettingsConditionalText.ExtraLanguages,
        DisplayWidth._1,
        () => AllDataLanguages,
        x => ExtraLanguagesSelected(x, PreviewSettingsConditionalText))
        .WithDisplayMember(nameof(ListDataLanguage.DescriptionOrNoDescription));

      ctx.AddFieldText(BestmixToken.Field_LanguageSeparator,
        x => x.Entity.PreviewSettingsConditionalText.LanguageSeparator,
        DisplayWidth._2);

      ctx.AddFieldCheckBox(BestmixToken.Field_MarkMissingTranslations,
        x => x.Entity.PreviewSettingsConditionalText.MarkMissingTranslations);

      // The date format list excludes the XML format. Each enum lookup here is marked as not
      // one-way, so the selected value is written back to the preview settings.
      ctx.AddFieldEnumLookup(BestmixToken.Field_DateFormat,
        x => x.Entity.PreviewSettingsConditionalText.DateFormat,
        BestmixDateFormat.GetAllExceptXmlFormat(), null, DisplayWidth.Auto)
        .WithIsOneWayBinding(false);

      // The decimal sign offers only decimal signs, while the thousand separator below offers the
      // full BestmixDecimalSign list.
      ctx.AddFieldEnumLookup(BestmixToken.Field_DecimalSign,
        x => x.Entity.PreviewSettingsConditionalText.DecimalSign,
        BestmixDecimalSign.GetOnlyDecimalSigns(), null, DisplayWidth.Auto)
        .WithIsOneWayBinding(false);

      ctx.AddFieldEnumLookup(BestmixToken.Field_ThousandSeparator,
        x => x.Entity.PreviewSettingsConditionalText.ThousandSeparator,
        BestmixDecimalSign.GetAll(), null, DisplayWidth.Auto)
        .WithIsOneWayBinding(false);

      return ctx;
    }

    /// <summary>
    /// Only tab index 10 triggers work here. The used-entities grid is rebuilt each time that tab
    /// is selected, so it reflects the current conditions filter JSON.
    /// </summary>
    public void TabChanged()
    {
      if (SelectedTabIndex == 10)
      {
        SetUsedEntitiesAndCreateGridContext();
      }
    }

    /// <summary>
    /// Reads the entities referenced by the conditions filter JSON, interpreted as a product query
    /// definition. It stores them on the conditional-text layout settings and builds the grid
    /// context from that stored collection.
    /// </summary>
    private void SetUsedEntitiesAndCreateGridContext()
    {
      NorrorelObservableCollection<UsedEntity> usedEntities = FilterReferenceHelper.GetUsedEntities(LayoutSettingsConditionalText.ConditionsFilterJson, BestmixQueryDefinitionType.ProductQueryDefinition.Name);
      LayoutSettingsConditionalText.UsedEntities = new NorrorelObservableCollection<UsedEntity>(usedEntities);

      UsedEntitiesGridContext = LayoutSettingsConditionalText.UsedEntities.CreateUsedEntitiesGridContext();
    }

    /// <summary>
    /// Reports unsaved query edits only when the user may update and the view is not in view mode.
    /// Otherwise it delegates to the query control, and a control that has not been created yet
    /// counts as no changes.
    /// </summary>
    private bool HasChangesInQuery()
    {
      if (!HasAccessUpdate || IsViewMode)
      {
        return false;
      }

      return ConditionsQueryDefinitionControlViewModel?.HasChanges ?? false;
    }

    /// <summary>
    /// Creates a product query definition control. When the control hands back JSON, the callback
    /// stores it in the layout settings and reloads the control from the parsed ConditionsFilter,
    /// so the control shows what was actually stored.
    /// </summary>
    private async Task LoadConditionsQueryDefinitionControl()
    {
      var viewModelFactory = await QueryViewModelFactory.CreateInstance(this, () => false, BestmixQueryDefinitionType.ProductQueryDefinition, false, false);
      var dtoToViewModelMapper = viewModelFactory.CreateViewModelToDtoMapper();

      ConditionsQueryDefinitionControlViewModel = new QueryDefinitionControlViewModel(this, viewModelFactory, dtoToViewModelMapper, BestmixQueryDefinitionType.ProductQueryDefinition,
        async (string json) =>
        {
          LayoutSettingsConditionalText.SetConditionsFilterJson(json);
          // The callback reads the property at run time, so it uses the control assigned just
          // above.
          await ConditionsQueryDefinitionControlViewModel.LoadFilter(LayoutSettingsConditionalText.ConditionsFilter);
        });

      await ConditionsQueryDefinitionControlViewModel.LoadFilter(LayoutSettingsConditionalText.ConditionsFilter);
      // Resetting the state after the initial load keeps that load from counting as a change in
      // HasChangesInQuery.
      ConditionsQueryDefinitionControlViewModel.SetStateToNoChanges();
    }

    #region GHS Type Field

    private bool _isGhsLayoutComponent;
    /// <summary>
    /// The setter notifies every flag that depends on the GHS state, because those flags are
    /// computed and are only re-read on these events.
    /// </summary>
    public bool IsGhsLayoutComponent
    {
      get => _isGhsLayoutComponent;
      set
      {
        if (_isGhsLayoutComponent == value)
        {
          return;
        }

        _isGhsLayoutComponent = value;

        OnPropertyChanged(nameof(IsGhsParametersTabVisible));
        OnPropertyChanged(nameof(IsGhsColumnOrderGridVisible));
        OnPropertyChanged(nameof(IsGhsFontTabVisible));
        OnPropertyChanged(nameof(IsGhsLayoutComponent));
      }
    }

    /// <summary>
    /// Both tab flags need the component to be GHS and the matching function permission. A GHS
    /// component without the Parameters permission keeps this false.
    /// </summary>
    public bool IsGhsParametersTabVisible => IsGhsLayoutComponent && Permissions.HasFunctionPermission(BestmixFunctionPermission.LayoutComponent_Tab_Parameters);

    public bool IsGhsFontTabVisible => IsGhsLayoutComponent && Permissions.HasFunctionPermission(BestmixFunctionPermission.LayoutComponent_Tab_Font);

    /// <summary>
    /// These option flags compare the settings' GHS type name. The null-conditional access avoids a
    /// throw while LayoutSettingsGhs is not yet set.
    /// </summary>
    public bool LabelStatementOptionsVisible => LayoutSettingsGhs?.GhsLayoutComponentTypeName == BestmixGhsLayoutComponentType.LabelStatement.Name;
    public bool LabelStatementsPerIngredientOptionsVisible => LayoutSettingsGhs?.GhsLayoutComponentTypeName == BestmixGhsLayoutComponentType.LabelStatementsIngredient.Name;
    public bool SignalWordsOptionsVisible => LayoutSettingsGhs?.GhsLayoutComponentTypeName == BestmixGhsLayoutComponentType.SignalWords.Name;

    public bool IsGhsContinuousFormat => LayoutSettingsGhs?.Format == LayoutComponentFormat.Continuous.Name;

    public bool IsGhsColumnsFormat => LayoutSettingsGhs?.Format == LayoutComponentFormat.Columns.Name;

    /// <summary>
    /// Requires the Parameters tab to be visible and the per-ingredient type. For example, a
    /// permitted GHS component of type LabelStatement yields false.
    /// </summary>
    public bool IsGhsColumnOrderGridVisible => IsGhsParametersTabVisible && LabelStatementsPerIngredientOptionsVisible;

    /// <summary>
    /// True only for the per-ingredient type when ShowHeader is set on the entity's GHS layout
    /// settings. A null Entity gives false.
    /// </summary>
    public bool IsHeaderFontFormContextVisible => !LabelStatementsPerIngredientOptionsVisible ? false : Entity?.LayoutSettingsGhs.ShowHeader ?? false;

    #endregion

    private LayoutSettingsGhs _layoutSettingsGhs;
    /// <summary>
    /// Returns what has been stored in database (not changed by view)
    /// </summary>
    public LayoutSettingsGhs LayoutSettingsGhs
    {
      get => _layoutSettingsGhs;
      set
      {
        // Only reassigning the object raises these notifications. Edits to its fields, such as the
        // type name or format, do not pass through this setter.
        if (Equals(_layoutSettingsGhs, value))
        {
          return;
        }

        _layoutSettingsGhs = value;

        OnPropertyChanged(nameof(LabelStatementOptionsVisible));
        OnPropertyChanged(nameof(LabelStatementsPerIngredientOptionsVisible));
        OnPropertyChanged(nameof(IsGhsColumnOrderGridVisible));
        OnPropertyChanged(nameof(IsHeaderFontFormContextVisible));
        OnPropertyChanged(nameof(SignalWordsOptionsVisible));
        OnPropertyChanged(nameof(IsGhsContinuousFormat));
        OnPropertyChanged(nameof(IsGhsColumnsFormat));
        OnPropertyChanged(nameof(LayoutSettingsGhs));
      }
    }

    private PreviewSettingsGhs _previewSettingsGhs;
    /// <summary>
    /// Returns what has been stored in database (not changed by view)
    /// </summary>
    public PreviewSettingsGhs PreviewSettingsGhs
    {
      get => _previewSettingsGhs;
      set
      {
        if (Equals(_previewSettingsGhs, value))
        {
          return;
        }

        _previewSettingsGhs = value;

        OnPropertyChanged(nameof(PreviewSettingsGhs));
      }
    }

    /// <summary>
    /// The form context setters are private and are assigned in InitForGhsLayout. Each setter
    /// raises its notification only when a different instance is assigned.
    /// </summary>
    private INorrorelFormContext _ghsTypeFormContext;
    /// <summary>
    /// Values can be changed by view (so MUST NOT be used for current state of database!)
    /// </summary>
    public INorrorelFormContext GhsTypeFormContext
    {
      get => _ghsTypeFormContext;
      private set
      {
        if (Equals(_ghsTypeFormContext, value))
        {
          return;
        }

        _ghsTypeFormContext = value;
        OnPropertyChanged(nameof(GhsTypeFormContext));
      }
    }

    private INorrorelFormContext _ghsParametersFormContext;
    /// <summary>
    /// Values can be changed by view (so MUST NOT be used for current state of database!)
    /// </summary>
    public INorrorelFormContext GhsParametersFormContext
    {
      get => _ghsParametersFormContext;
      private set
      {
        if (Equals(_ghsParametersFormContext, value))
        {
          return;
        }

        _ghsParametersFormContext = value;
        OnPropertyChanged(nameof(GhsParametersFormContext));
      }
    }

    /// <summary>
    /// Unlike the form contexts, this grid context has a public setter.
    /// </summary>
    private NorrorelGridContext<LayoutComponentColumnOrder> _ghsColumnOrderGridContext;
    /// <summary>
    /// Values can be changed by view (so MUST NOT be used for current state of database!)
    /// </summary>
    public NorrorelGridContext<LayoutComponentColumnOrder> GhsColumnOrderGridContext
    {
      get => _ghsColumnOrderGridContext;
      set
      {
        if (Equals(_ghsColumnOrderGridContext, value))
        {
          return;
        }

        _ghsColumnOrderGridContext = value;
        OnPropertyChanged(nameof(GhsColumnOrderGridContext));
      }
    }

    private INorrorelFormContext _ghsFontFormContext;
    /// <summary>
    /// Values can be changed by view (so MUST NOT be used for current state of database!)
    /// </summary>
    public INorrorelFormContext GhsFontFormContext
    {
      get => _ghsFontFormContext;
      private set
      {
        if (Equals(_ghsFontFormContext, value))
        {
          return;
        }

        _ghsFontFormContext = value;
        OnPropertyChanged(nameof(GhsFontFormContext));
      }
    }

    private INorrorelFormContext _ghsHeaderFontFormContext;
    /// <summary>
    /// Values can be changed by view (so MUST NOT be used for current state of database!)
    /// </summary>
    public INorrorelFormContext GhsHeaderFontFormContext
    {
      get => _ghsHeaderFontFormContext;
      private set
      {
        if (Equals(_ghsHeaderFontFormContext, value))
        {
          return;
        }

        _ghsHeaderFontFormContext = value;
        OnPropertyChanged(nameof(GhsHeaderFontFormContext));
      }
    }

    private INorrorelFormContext _ghsPreviewSettingsFormContext;
    /// <summary>
    /// Values can be changed by view (so MUST NOT be used for current state of database!)
    /// </summary>
    public INorrorelFormContext GhsPreviewSettingsFormContext
    {
      get => _ghsPreviewSettingsFormContext;
      private set
      {
        if (Equals(_ghsPreviewSettingsFormContext, value))
        {
          return;
        }

        _ghsPreviewSettingsFormContext = value;
        OnPropertyChanged(nameof(GhsPreviewSettingsFormContext));
      }
    }

    /// <summary>
    /// The order matters here. The GHS flag and the settings must be set before the tab index and
    /// the contexts are computed, because the visibility flags and the font contexts read them.
    /// </summary>
    private async Task InitForGhsLayout()
    {
      IsGhsLayoutComponent = true;

      LayoutSettingsGhs = Entity.LayoutSettingsGhs;
      PreviewSettingsGhs = Entity.PreviewSettingsGhs;

      if (IsNewlyCreatedEntity)
      {
        // Culture-dependent defaults are loaded only for a newly created entity.
        await LoadCurrentCultureProperties();
      }

      // A new entity, or a user without the Parameters permission, starts on tab 0. Otherwise the
      // view opens tab 12.
      SelectedTabIndex = Entity.IsNew || !IsGhsParametersTabVisible ? 0 : 12;

      // Languages are sorted by description and loaded before the preview settings form is built.
      var allLanguages = await ApiClient.GetListObjects<ListDataLanguage>();
      AllDataLanguages = allLanguages.OrderBy(x => x.DescriptionOrNoDescription).ToList();

      GhsTypeFormContext = BuildGhsTypeFormContext();
      GhsParametersFormContext = BuildGhsParametersFormContext();
      GhsHeaderFontFormContext = BuildHeaderFontFormContext();
      GhsFontFormContext = BuildBodyFontFormContext();
      GhsPreviewSettingsFormContext = await BuildGhsPreviewSettingsFormContext();

      ColumnOrders.Clear();
      // Assigning null first makes the setter raise a notification for the cleared state before
      // the new grid is assigned.
      GhsColumnOrderGridContext = null;
      GhsColumnOrderGridContext = BuildGhsColumnOrderGridContext();

      // Column orders are populated before the buttons are attached to the grid that was just
      // built.
      PopulateColumnOrdersGhs();
      CreateColumnOrderButtons(GhsColumnOrderGridContext);

      // populate versions drop down list
      await FillVersionsLookup(PreviewSettingsGhs);
    }

    /// <summary>
    /// Builds the header font form, bound to LayoutSettingsGhs as it is at call time. If that
    /// property is later reassigned, this context keeps the old object until it is rebuilt. All
    /// fields except UseFontFrom show only while IsHeaderFontFormContextVisible holds, and that is
    /// re-evaluated dynamically. Font sizes are limited to 6 through 72.
    /// </summary>
    private INorrorelFormContext BuildHeaderFontFormContext()
    {
      const int fsMin = 6;
      const int fsMax = 72;

      NorrorelFormContext<LayoutSettingsGhs> ctx = new();

      // The UseFontFrom lookup is always visible and offers an information dialog that explains
      // the option.
      ctx.AddFieldEnumLookup(BestmixToken.Field_UseFontFrom,
        x => x.UseFontFrom,
        NorrorelEnum.GetAll<LayoutComponentUseFontFrom>(), null, DisplayWidth.Auto)
        .WithIsOneWayBinding(false)
        .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(BestmixImage.LayoutComponent, BestmixToken.Field_UseFontFromInformation, BestmixToken.Field_UseFontFromInfo, this));

      // The header fields below are indented by 25 under this label.
      ctx.AddFieldLabel(BestmixToken.Field_HeaderFont)
        .WithDynamicIsVisible(() => IsHeaderFontFormContextVisible);

      ctx.AddFieldFontEdit(BestmixToken.Field_Font,
        x => x.HeaderFont, Norrorel.Framework.Enums.DisplayWidth.Large)
        .WithIndentation(25)
        .WithDynamicIsVisible(() => IsHeaderFontFormContextVisible);

      ctx.AddFieldNumericSpin(BestmixToken.Field_FontSize,
        x => x.HeaderFontSize,
        DisplayWidth._4,
        fsMin,
        fsMax,
        2)
        .WithIndentation(25)
        .WithDynamicIsVisible(() => IsHeaderFontFormContextVisible);

      ctx.AddFieldColorEdit(BestmixToken.Field_FontColor,
        x => x.HeaderFontColor)
        .WithIndentation(25)
        .WithDynamicIsVisible(() => IsHeaderFontFormContextVisible);

      ctx.AddFieldCheckBox(BestmixToken.Field_Bold,
        x => x.HeaderIsBold)
        .WithIndentation(25)
        .WithDynamicIsVisible(() => IsHeaderFontFormContextVisible);

      ctx.AddFieldCheckBox(BestmixToken.Field_Underline,
        x => x.HeaderIsUnderline)
        .WithIndentation(25)
        .WithDynamicIsVisible(() => IsHeaderFontFormContextVisible);

      ctx.AddFieldCheckBox(BestmixToken.Field_Italic,
        x => x.HeaderIsItalic)
        .WithIndentation(25)
        .WithDynamicIsVisible(() => IsHeaderFontFormContextVisible);

      ctx.Entity = LayoutSettingsGhs;

      return ctx;
    }

    /// <summary>
    /// Builds the body font form with the same 6 to 72 size range as the header. It has no
    /// visibility conditions and no UseFontFrom field, and binds Font, FontSize, FontColor and the
    /// style flags. It is bound to the LayoutSettingsGhs instance current at call time.
    /// </summary>
    private INorrorelFormContext BuildBodyFontFormContext()
    {
      const int fsMin = 6;
      const int fsMax = 72;

      NorrorelFormContext<LayoutSettingsGhs> ctx = new();

      ctx.AddFieldLabel(BestmixToken.Field_BodyFont);

      ctx.AddFieldFontEdit(BestmixToken.Field_Font,
        x => x.Font, Norrorel.Framework.Enums.DisplayWidth.Large)
        .WithIndentation(25);

      ctx.AddFieldNumericSpin(BestmixToken.Field_FontSize,
        x => x.FontSize,
        DisplayWidth._4,
        fsMin,
        fsMax,
        2)
        .WithIndentation(25);

      ctx.AddFieldColorEdit(BestmixToken.Field_FontColor,
        x => x.FontColor)
        .WithIndentation(25);

      ctx.AddFieldCheckBox(BestmixToken.Field_Bold,
        x => x.IsBold)
        .WithIndentation(25);

      ctx.AddFieldCheckBox(BestmixToken.Field_Underline,
        x => x.IsUnderline)
        .WithIndentation(25);

      ctx.AddFieldCheckBox(BestmixToken.Field_Italic,
        x => x.IsItalic)
        .WithIndentation(25);

      ctx.Entity = LayoutSettingsGhs;

      return ctx;
    }
  }
}
