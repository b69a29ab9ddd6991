/*
 * Supports editing layout components of the compendium and composition kinds.
 * InitForCompendiumLayout copies the entity's compendium layout and preview settings into
 * view-model properties, loads the data languages, builds the parameters, font and
 * preview-settings forms, and then fills the versions lookup. The form callbacks write user edits
 * back into Entity.LayoutSettingsCompendium and raise change notifications, so the view re-reads
 * the visibility flags that depend on those edits. The composition part holds change-notifying
 * properties whose setters do nothing when the value is equal. Many computed flags derive tab and
 * field visibility from LayoutSettingsComposition and from function permissions, and assigning
 * LayoutSettingsComposition re-raises the flags that read it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Linq.Dynamic.Core;
using System.Threading.Tasks;
using Autofac;
using AutoMapper;
using Caliburn.Micro;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Bestmix.Business;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.Exceptions;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrders;
using Bestmix.Frontend.ViewModels.Reporting;
using Jaldatia.Shared.Environment;
using Bestmix.Domain.TranslateTokens;
using Microsoft.ApplicationInsights.DataContracts;

namespace Bestmix.Frontend.ViewModels.Management.Labels;

public partial class LayoutComponentEditViewModel : EditViewModelBase<LayoutComponent>, IHasTabIndexValidation, IHasVersionLinkedToProduct, IHasIncludedProductionOrders
{
    #region Compendium properties

    #region Private methods

    /// <summary>
    /// Must run in this order: the two settings properties are assigned first because the font form
    /// context and the versions lookup are built from them further down.
    /// </summary>
    private async Task InitForCompendiumLayout()
    {
        IsCompendiumLayoutComponent = true;
        // The view model keeps the entity's compendium layout and preview settings in its own
        // properties; later steps and bindings read these properties rather than going through
        // Entity.
        LayoutSettingsCompendium = Entity.LayoutSettingsCompendium;
        PreviewSettingsCompendium = Entity.PreviewSettingsCompendium;

        // Current culture properties are loaded only for a newly created entity; an existing
        // entity keeps the values it already holds.
        if (IsNewlyCreatedEntity)
        {
            await LoadCurrentCultureProperties();
        }

        // Index 14 is selected only when the entity is already stored and the compendium
        // parameters tab is visible. A new entity, or one whose parameters tab is hidden by
        // permissions, opens on index 0.
        SelectedTabIndex = Entity.IsNew || !IsCompendiumParametersTabVisible ? 0 : 14;

        #region Data sources

        // The languages are fetched without a filter and sorted by DescriptionOrNoDescription. The
        // main-language lookup and the extra-languages combo box read AllDataLanguages through
        // delegates, so both show this sorted list.
        IList<ListDataLanguage> dataLanguages = await ApiClient.GetListObjects<ListDataLanguage>(filter: null);
        AllDataLanguages = dataLanguages.OrderBy(x => x.DescriptionOrNoDescription).ToList();

        #endregion

        #region Parameters

        // Field visibility on this form is evaluated through delegates, so it follows format
        // changes without the form being rebuilt.
        CompendiumParametersFormContext = BuildCompendiumParametersFormContext();

        #endregion

        #region Font

        CompendiumFontFormContext = BuildBodyFontFormContext();

        // This context is built from the LayoutSettingsCompendium value assigned at the start of
        // this method, and it is the one the CompendiumFontFormContext property keeps.
        CompendiumFontFormContext = this.BuildFontFormContext(LayoutSettingsCompendium);

        #endregion

        #region Preview settings

        // The preview form is awaited before the versions lookup is filled; both work on
        // PreviewSettingsCompendium.
        CompendiumPreviewSettingsFormContext = await BuildCompendiumPreviewSettingsFormContext();

        await FillVersionsLookup(PreviewSettingsCompendium);

        #endregion
    }

    /// <summary>
    /// Builds a form bound to LayoutComponent, with no validation listener. Every field reads
    /// through entity.LayoutSettingsCompendium. The fields that are indented by 25 are shown or
    /// hidden by flags, and those flags are re-raised by the edit callbacks below.
    /// </summary>
    private INorrorelFormContext BuildCompendiumParametersFormContext()
    {
        NorrorelFormContext<LayoutComponent> ctx = new(validationListener: null);

        // Type edits go through CompendiumTypeChanged, which stores the value without raising any
        // notification.
        ctx.AddFieldEnumLookup(BestmixToken.Field_CompendiumType,
                               entity => entity.LayoutSettingsCompendium.CompendiumTypeName,
                               BestmixCompendiumType.GetAll(),
                               CompendiumTypeChanged,
                               displayWidth: DisplayWidth.Cm3);

        // Format edits go through SetCompendiumFormat, which re-raises the continuous and columns
        // flags that the delimiter and separate-columns fields use for their visibility.
        ctx.AddFieldEnumLookup(BestmixToken.Field_Format,
                               entity => entity.LayoutSettingsCompendium.Format,
                               LayoutComponentFormat.GetAll(),
                               SetCompendiumFormat,
                               displayWidth: DisplayWidth.Cm3);

        // The delimiter is shown only while the compendium format is continuous.
        ctx.AddFieldText(BestmixToken.Field_Delimiter,
                         entity => entity.LayoutSettingsCompendium.Delimiter,
                         displayWidth: DisplayWidth.Cm3)
            .WithIndentation(25d)
            .WithDynamicIsVisible(() => IsCompendiumContinuousFormat);

        // This check box is shown only in columns format. Toggling it calls
        // SetSeparateLanguageColumns, which re-raises ShowExtraColumnFields for the alignment and
        // width fields.
        ctx.AddFieldCheckBox(BestmixToken.Field_SeparateLanguageColumns,
                             entity => entity.LayoutSettingsCompendium.SeparateLanguageColumns,
                             onFieldUserEdited: SetSeparateLanguageColumns)
            .WithIndentation(25d)
            .WithDynamicIsVisible(() => IsCompendiumColumnsFormat);

        // Alignment choices are limited to the grid field alignments and are shown only while
        // ShowExtraColumnFields is true.
        ctx.AddFieldEnumLookup(BestmixToken.Field_Alignment,
                               entity => entity.LayoutSettingsCompendium.Alignment,
                               NorrorelAlignment.GetGridFieldAlignments(),
                               SetAlignment,
                               displayWidth: DisplayWidth.Cm1_5)
            .WithIndentation(25d)
            .WithDynamicIsVisible(() => ShowExtraColumnFields);

        // The width is an integer, labelled with a pixels postfix, and it shares the visibility
        // rule of the alignment field.
        ctx.AddFieldNumericInt(BestmixToken.Field_Width,
                               entity => entity.LayoutSettingsCompendium.Width,
                               width: DisplayWidth.Cm1_5)
            .WithPostfixToken(BestmixToken.Field_Pixels)
            .WithIndentation(25d)
            .WithDynamicIsVisible(() => ShowExtraColumnFields);

        // The delegate returns the current Entity each time it is called, instead of capturing the
        // instance that exists when the form is built.
        ctx.DynamicEntity = () => Entity;

        return ctx;
    }

    /// <summary>
    /// Used as the form's Task-returning edit callback. It stores the flag and raises the three
    /// format-dependent visibility flags so the form can re-evaluate its WithDynamicIsVisible
    /// delegates.
    /// </summary>
    private Task SetSeparateLanguageColumns(bool arg)
    {
        Entity.LayoutSettingsCompendium.SeparateLanguageColumns = arg;
        NotifyOfPropertyChange(() => IsCompendiumContinuousFormat);
        NotifyOfPropertyChange(() => IsCompendiumColumnsFormat);
        NotifyOfPropertyChange(() => ShowExtraColumnFields);
        
        return Task.CompletedTask;
    }

    /// <summary>
    /// Same pattern as SetSeparateLanguageColumns, applied to the format value; the continuous and
    /// columns flags are the ones that change the delimiter and check box visibility.
    /// </summary>
    private Task SetCompendiumFormat(string arg)
    {
        Entity.LayoutSettingsCompendium.Format = arg;
        NotifyOfPropertyChange(() => IsCompendiumContinuousFormat);
        NotifyOfPropertyChange(() => IsCompendiumColumnsFormat);
        NotifyOfPropertyChange(() => ShowExtraColumnFields);

        return Task.CompletedTask;
    }

    /// <summary>
    /// Stores the alignment and raises the same three visibility flags as the other compendium
    /// setters.
    /// </summary>
    private Task SetAlignment(string arg)
    {
        Entity.LayoutSettingsCompendium.Alignment = arg;
        NotifyOfPropertyChange(() => IsCompendiumContinuousFormat);
        NotifyOfPropertyChange(() => IsCompendiumColumnsFormat);
        NotifyOfPropertyChange(() => ShowExtraColumnFields);

        return Task.CompletedTask;
    }

    /// <summary>
    /// Only stores the type name; no visibility flag is raised for it.
    /// </summary>
    private Task CompendiumTypeChanged(string compendiumType)
    {
        Entity.LayoutSettingsCompendium.CompendiumTypeName = compendiumType;
        return Task.CompletedTask;
    }

    /// <summary>
    /// This form is bound to the view model itself rather than to the entity, so each binding goes
    /// through x.Entity. Every callback passes PreviewSettingsCompendium, so the shared selection
    /// handlers update the compendium preview settings.
    /// </summary>
    private async Task<INorrorelFormContext> BuildCompendiumPreviewSettingsFormContext()
    {
        NorrorelFormContext2<LayoutComponentEditViewModel> ctx = new(this);

        (await ctx.AddGenericProductSelectionFields<LayoutComponentEditViewModel, LayoutComponent>(this,
                                                    x => x.Entity.PreviewSettingsCompendium.ProductMaster,
                                                    x => ProductMasterSelected(x, PreviewSettingsCompendium),
                                                    x => VersionSelected(x, PreviewSettingsCompendium))).Item1.DisplayWidth = DisplayWidth.Cm6;

        // The lookup grid reads AllDataLanguages through a delegate, so it uses whatever list is
        // current when it is shown.
        NorrorelGridContext<ListDataLanguage> listLanguagesContext = GridContextBuilder.CreateLookupEditContext(() => AllDataLanguages);

        // The main language is required. A selection is passed to Language1Selected together with
        // the compendium preview settings.
        ctx.AddFieldLookupedit(BestmixToken.Field_MainLanguage,
                              x => x.Entity.PreviewSettingsCompendium.Language1,
                              listLanguagesContext,
                              displayWidth: DisplayWidth.Cm3,
                              isRequired: true,
                              x => Language1Selected(x,PreviewSettingsCompendium));

        // Languages are shown by DescriptionOrNoDescription, the same property used to sort
        // AllDataLanguages. Edits go to ExtraLanguagesSelected while the user is still editing.
        ctx.AddFieldTokenCheckedComboBox(BestmixToken.Field_ExtraLanguages,
                                        entity => entity.Entity.PreviewSettingsCompendium.ExtraLanguages,
                                        displayWidth: DisplayWidth.Cm6,
                                        itemsSource: () => AllDataLanguages,
                                        onFieldUserEditing: x => ExtraLanguagesSelected(x,PreviewSettingsCompendium))
            .WithDisplayMember("DescriptionOrNoDescription");

        ctx.AddFieldText(BestmixToken.Field_LanguageSeparator,
            x => x.Entity.PreviewSettingsCompendium.LanguageSeparator,
             displayWidth: DisplayWidth.Cm3);

        ctx.AddFieldCheckBox(BestmixToken.Field_MarkMissingTranslations,
            x => x.Entity.PreviewSettingsCompendium.MarkMissingTranslations);

        // Only decimal signs are offered, and there is no edit callback.
        // WithIsOneWayBinding(false) lets the field write the selection back to DecimalSign. The
        // field is visible only while LabelStatementsPerIngredientOptionsVisible is true.
        ctx.AddFieldEnumLookup(BestmixToken.Field_DecimalSign,
            x => x.Entity.PreviewSettingsCompendium.DecimalSign,
            BestmixDecimalSign.GetOnlyDecimalSigns(),
            null, displayWidth: DisplayWidth.Cm3)
        .WithIsOneWayBinding(false)
        .WithDynamicIsVisible(() => LabelStatementsPerIngredientOptionsVisible);

        return ctx;
    }

    #endregion

    #endregion

    /// <summary>
    /// The setter re-raises the three tab flags and the column-order flag, because each of them
    /// starts from this value.
    /// </summary>
    private bool _isCompositionLayoutComponent;
    public bool IsCompositionLayoutComponent
    {
        get => _isCompositionLayoutComponent;
        set
        {
            if (_isCompositionLayoutComponent == value) return;

            _isCompositionLayoutComponent = value;
            NotifyOfPropertyChange(() => IsCompositionParametersTabVisible);
            NotifyOfPropertyChange(() => IsCompositionColumnOrderGridVisible);
            NotifyOfPropertyChange(() => IsCompositionValueSettingsTabVisible);
            NotifyOfPropertyChange(() => IsCompositionFontTabVisible);
            NotifyOfPropertyChange(() => IsCompositionLayoutComponent);
        }
    }

    /// <summary>
    /// The setter re-raises every computed flag in this file that reads LayoutSettingsComposition,
    /// so the bindings refresh when a different settings object is assigned.
    /// </summary>
    private LayoutSettingsComposition _layoutSettingsComposition;
    public LayoutSettingsComposition LayoutSettingsComposition
    {
        get => _layoutSettingsComposition;
        set
        {
            if (Equals(_layoutSettingsComposition, value)) return;
            _layoutSettingsComposition = value;
            NotifyOfPropertyChange(() => IsCompositionContinuousFormat);
            NotifyOfPropertyChange(() => IsCompositionColumnsFormat);
            NotifyOfPropertyChange(() => IsCompositionColumnOrderGridVisible);
            NotifyOfPropertyChange(() => IsDeclarationIngredientsAndCategoriesFormatEnabled);
            NotifyOfPropertyChange(() => IsAllergensOriginsAndParametersFormatFieldReadOnly);
            NotifyOfPropertyChange(() => IsParametersColumnsFormat);
            NotifyOfPropertyChange(() => IsFormatAllergensVisible);
            NotifyOfPropertyChange(() => IsFormatOriginsVisible);
            NotifyOfPropertyChange(() => IsFormatParametersVisible);
            NotifyOfPropertyChange(() => IsCompositionSplitCategoryVisible);
            NotifyOfPropertyChange(() => IsIngoingOverTotalWeight);
            NotifyOfPropertyChange(() => IsPrintAllergensEnabled);
            NotifyOfPropertyChange(() => IsAllergensStartAndEndCharacterVisible);
            NotifyOfPropertyChange(() => IsPrintOriginsEnabled);
            NotifyOfPropertyChange(() => IsOriginsStartAndEndCharacterVisible);
            NotifyOfPropertyChange(() => IsPrintParametersEnabled);
            NotifyOfPropertyChange(() => IsParametersStartAndEndCharacterVisible);
            NotifyOfPropertyChange(() => IsAllergensInCompositionContinuousFormat);
            NotifyOfPropertyChange(() => IsOriginsContinuousFormat);
            NotifyOfPropertyChange(() => IsParametersContinuousFormat);
            NotifyOfPropertyChange(() => ArePreviewDeclarationFieldsReadOnly);
            NotifyOfPropertyChange(() => LayoutSettingsComposition);
        }
    }

    private PreviewSettingsComposition _previewSettingsComposition;
    public PreviewSettingsComposition PreviewSettingsComposition
    {
        get => _previewSettingsComposition;
        set
        {
            if (Equals(_previewSettingsComposition, value)) return;
            _previewSettingsComposition = value;
            NotifyOfPropertyChange(() => PreviewSettingsComposition);
        }
    }
    /// <summary>
    /// Both conditions must hold: the component is of the composition kind, and the user has the
    /// parameters-tab permission. With throwExceptionIfNoPermission false, a missing permission
    /// hides the tab instead of throwing.
    /// </summary>
    public bool IsCompositionParametersTabVisible
    {
        get
        {
            return IsCompositionLayoutComponent
                   && Permissions.HasFunctionPermission(BestmixFunctionPermission.LayoutComponent_Tab_Parameters, throwExceptionIfNoPermission: false);
        }
    }

    public bool IsCompositionValueSettingsTabVisible
    {
        get
        {
            return IsCompositionLayoutComponent
                   && Permissions.HasFunctionPermission(BestmixFunctionPermission.LayoutComponent_Tab_ValueSettings, throwExceptionIfNoPermission: false);
        }
    }

    public bool IsCompositionFontTabVisible
    {
        get
        {
            return IsCompositionLayoutComponent 
                   && Permissions.HasFunctionPermission(BestmixFunctionPermission.LayoutComponent_Tab_Font, throwExceptionIfNoPermission: false);
        }
    }

    /// <summary>
    /// Example: a composition component in continuous format keeps the grid hidden even when the
    /// parameters tab is visible.
    /// </summary>
    public bool IsCompositionColumnOrderGridVisible
    {
        get
        {
            return IsCompositionParametersTabVisible && IsCompositionColumnsFormat;
        }
    }

    private INorrorelFormContext _compositionParametersFormContext;
    public INorrorelFormContext CompositionParametersFormContext
    {
        get => _compositionParametersFormContext;
        private set
        {
            if (Equals(_compositionParametersFormContext, value)) return;

            _compositionParametersFormContext = value;
            NotifyOfPropertyChange(() => CompositionParametersFormContext);
        }
    }
    private INorrorelFormContext _compositionValueSettingsFormContext;
    public INorrorelFormContext CompositionValueSettingsFormContext
    {
        get => _compositionValueSettingsFormContext;
        private set
        {
            if (Equals(_compositionValueSettingsFormContext, value)) return;

            _compositionValueSettingsFormContext = value;
            NotifyOfPropertyChange(() => CompositionValueSettingsFormContext);
        }
    }

    private INorrorelFormContext _compositionFontFormContext;
    public INorrorelFormContext CompositionFontFormContext
    {
        get => _compositionFontFormContext;
        private set
        {
            if (Equals(_compositionFontFormContext, value)) return;

            _compositionFontFormContext = value;
            NotifyOfPropertyChange(() => CompositionFontFormContext);
        }
    }

    /// <summary>
    /// Nullable list; the setter raises no notification when Equals reports the value unchanged.
    /// </summary>
    private List<ListParameter>? _parameters;
    public List<ListParameter>? Parameters
    {
        get => _parameters;
        set
        {
            if (Equals(_parameters, value)) return;

            _parameters = value;
            NotifyOfPropertyChange(() => Parameters);
        }
    }

    private INorrorelFormContext _compositionPreviewSettingsFormContext;
    public INorrorelFormContext CompositionPreviewSettingsFormContext
    {
        get => _compositionPreviewSettingsFormContext;
        private set
        {
            if (Equals(_compositionPreviewSettingsFormContext, value)) return;

            _compositionPreviewSettingsFormContext = value;
            NotifyOfPropertyChange(() => CompositionPreviewSettingsFormContext);
        }
    }

    private NorrorelGridContext<LayoutComponentColumnOrder> _compositionColumnOrderGridContext;
    public NorrorelGridContext<LayoutComponentColumnOrder> CompositionColumnOrderGridContext
    {
        get => _compositionColumnOrderGridContext;
        private set
        {
            if (Equals(_compositionColumnOrderGridContext, value)) return;

            _compositionColumnOrderGridContext = value;
            NotifyOfPropertyChange(() => CompositionColumnOrderGridContext);
        }
    }

    private NorrorelGridContext<CompositionLayoutRoundingFactor> _compositionRoundingFactorGridContext;
    public NorrorelGridContext<CompositionLayoutRoundingFactor> CompositionRoundingFactorGridContext
    {
        get => _compositionRoundingFactorGridContext;
        private set
        {
            if (Equals(_compositionRoundingFactorGridContext, value)) return;

            _compositionRoundingFactorGridContext = value;
            NotifyOfPropertyChange(() => CompositionRoundingFactorGridContext);
        }
    }

    private IList<ListDeclarationSet> _allDeclarationSets;
    public IList<ListDeclarationSet> AllDeclarationSets
    {
        get => _allDeclarationSets;
        private set
        {
            if (Equals(_allDeclarationSets, value))
            {
                return;
            }
            _allDeclarationSets = value;
            NotifyOfPropertyChange(() => AllDeclarationSets);
        }
    }

    private IList<ListAlternativeSet> _availableAlternativeSets;
    public IList<ListAlternativeSet> AvailableAlternativeSets
    {
        get => _availableAlternativeSets;
        private set
        {
            if (Equals(_availableAlternativeSets, value))
            {
                return;
            }
            _availableAlternativeSets = value;
            NotifyOfPropertyChange(() => AvailableAlternativeSets);
        }
    }

    /// <summary>
    /// A null LayoutSettingsComposition gives null on the left side of the comparison, so both this
    /// flag and IsCompositionColumnsFormat are false until settings are assigned.
    /// </summary>
    public bool IsCompositionContinuousFormat
    {
        get
        {
            return LayoutSettingsComposition?.Format == LayoutComponentFormat.Continuous.Name;
        }
    }

    public bool IsCompositionColumnsFormat
    {
        get
        {
            return LayoutSettingsComposition?.Format == LayoutComponentFormat.Columns.Name;
        }
    }

    /// <summary>
    /// Compares DeclareAs with the DeclarationIngredientsAndCategories name; it is false when no
    /// settings are assigned.
    /// </summary>
    public bool IsCompositionSplitCategoryVisible
    {
        get
        {
            return LayoutSettingsComposition?.DeclareAs == LayoutComponentDeclareAs.DeclarationIngredientsAndCategories.Name;
        }
    }

    public bool IsIngoingOverTotalWeight
    {
        get
        {
            return LayoutSettingsComposition?.QuidRule == BestmixQuidRule.IngoingWeightOverTotalWeight.Name;
        }
    }

    /// <summary>
    /// The null-coalescing fallback makes this flag, and the two print flags that follow, false
    /// when no settings are assigned.
    /// </summary>
    public bool IsPrintAllergensEnabled
    {
        get
        {
            return LayoutSettingsComposition?.PrintAllergens ?? false;
        }
    }

    public bool IsPrintOriginsEnabled
    {
        get
        {
            return LayoutSettingsComposition?.PrintOrigins ?? false;
        }
    }

    public bool IsPrintParametersEnabled
    {
        get
        {
            return LayoutSettingsComposition?.PrintParameters ?? false;
        }
    }

    /// <summary>
    /// Needs columns format as well as DeclareAs set to DeclarationIngredientsAndCategories.
    /// Example: DeclareAs matches but the format is continuous, so the result is false.
    /// </summary>
    public bool IsDeclarationIngredientsAndCategoriesFormatEnabled
    {
        get
        {
            if (!IsCompositionColumnsFormat)
            {
                return false;
            }

            return LayoutSettingsComposition?.DeclareAs == LayoutComponentDeclareAs.DeclarationIngredientsAndCategories.Name;
        }
    }

    /// <summary>
    /// Returns true when the ingredients-and-categories format applies and is
    /// BetweenStartAndEndCharacter. Otherwise the result is SeparateLanguageColumns. This last
    /// check reads LayoutSettingsComposition directly, so the settings must already be assigned.
    /// </summary>
    public bool IsAllergensOriginsAndParametersFormatFieldReadOnly
    {
        get
        {
            if (IsDeclarationIngredientsAndCategoriesFormatEnabled
                && LayoutSettingsComposition?.DeclarationIngredientsAndCategoriesFormat ==
                LayoutComponentDeclarationIngredientsAndCategoriesFormat.BetweenStartAndEndCharacter.Name)
            {
                return true;
            }

            return LayoutSettingsComposition.SeparateLanguageColumns;
        }
    }

    /// <summary>
    /// Reads LayoutSettingsComposition without a null check, so it relies on the settings being set
    /// before the view reads this flag.
    /// </summary>
    public bool IsAllergensInCompositionContinuousFormat
    {
        get
        {
            return LayoutSettingsComposition.FormatAllergensName == LayoutComponentFormat.Continuous.Name;
        }
    }

    /// <summary>
    /// Example: allergens in continuous format with PrintAllergens false keeps the start and end
    /// character fields hidden.
    /// </summary>
    public bool IsAllergensStartAndEndCharacterVisible
    {
        get
        {
            return IsAllergensInCompositionContinuousFormat && IsPrintAllergensEnabled;
        }
    }

    /// <summary>
    /// Like the allergens flag, this reads the settings without a null check.
    /// </summary>
    public bool IsOriginsContinuousFormat
    {
        get
        {
            return LayoutSettingsComposition.FormatOriginsName == LayoutComponentFormat.Continuous.Name;
        }
    }

    /// <summary>
    /// Needs both the continuous origins format and PrintOrigins to be true.
    /// </summary>
    public bool IsOriginsStartAndEndCharacterVisible
    {
        get
        {
            return IsOriginsContinuousFormat && IsPrintOriginsEnabled;
        }
    }

    /// <summary>
    /// Reads the settings directly and compares FormatParametersName with the continuous format
    /// name.
    /// </summary>
    public bool IsParametersContinuousFormat
    {
        get
        {
            return LayoutSettingsComposition.FormatParametersName == LayoutComponentFormat.Continuous.Name;
        }
    }

    /// <summary>
    /// Needs both the continuous parameters format and PrintParameters to be true.
    /// </summary>
    public bool IsParametersStartAndEndCharacterVisible
    {
        get
        {
            return IsParametersContinuousFormat && IsPrintParametersEnabled;
        }
    }

    /// <summary>
    /// Example: parameters printed in columns format with a non-continuous parameters format gives
    /// true; switching the parameters format to continuous gives false.
    /// </summary>
    public bool IsParametersColumnsFormat
    {
        get
        {
            return !IsParametersContinuousFormat &&
                IsPrintParametersEnabled && IsCompositionColumnsFormat;

        }
    }

    /// <summary>
    /// The allergens format field appears only when allergens are printed and the composition uses
    /// columns format; the origins and parameters flags below follow the same rule.
    /// </summary>
    public bool IsFormatAllergensVisible
    {
        get
        {
            return IsPrintAllergensEnabled && IsCompositionColumnsFormat;
        }
    }

    public bool IsFormatOriginsVisible
    {
        get
        {
            return IsPrintOriginsEnabled && IsCompositionColumnsFormat;
        }
    }

    public bool IsFormatParametersVisible
    {
        get
        {
            return IsPrintParametersEnabled && IsCompositionColumnsFormat;
        }
    }

    /// <summary>
    /// The preview declaration fields are read-only once an overwrite declaration set id is
    /// present. When no settings are assigned, the flag is false.
    /// </summary>
    public bool ArePreviewDeclarationFieldsReadOnly
    {
        get
        {
            return LayoutSettingsComposition?.OverwriteDeclarationSetId.HasValue ?? false;
        }
    }
}
