/*
 * Holds the bindable state of a user-settings dialog: the local settings and a separate edit copy,
 * the chosen interface and data languages, flags about open detail screens, form and grid contexts
 * for each settings section, decimal counts, saving policies with their translated labels, grid
 * colors, hidden messages and composition toggle views. Every setter compares the new value with
 * the stored one and returns early when they match, so a change notification is raised only on a
 * real change. Some setters also raise notifications for derived read-only properties, which have
 * no backing field and are recomputed from the flags they combine on every read.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Business.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Enums;

namespace Bestmix.Frontend.ViewModels.Common
{
    public partial class EditUserSettingsDialogViewModel : DialogViewModelBase, ICanConfirm, ICanCancel
    {
        /// <summary>
        /// Compared with the static object.Equals, which handles null on either side and otherwise
        /// uses the type's own Equals, so assigning an equal instance raises no PropertyChanged.
        /// </summary>
        public LocalSettings LocalSettings
        {
            get => _localSettings;
            set
            {
                if (object.Equals(_localSettings, value)) return;
                _localSettings = value;
                OnPropertyChanged(nameof(LocalSettings));
            }
        }

        /// <summary>
        /// Working copy the dialog edits. CanConfirm is announced before the property itself, so
        /// the confirm state is re-read whenever the copy is replaced; changing members inside the
        /// same instance goes through no setter here and raises neither notification.
        /// </summary>
        public LocalSettings LocalSettingsEdit
        {
            get => _localSettingsEdit;
            set
            {
                if (object.Equals(_localSettingsEdit, value)) return;
                _localSettingsEdit = value;
                OnPropertyChanged(nameof(CanConfirm));
                OnPropertyChanged(nameof(LocalSettingsEdit));
            }
        }

        /// <summary>
        /// Static, so one list is shared by every instance of the dialog; as an auto-property,
        /// assigning it raises no PropertyChanged and bound views are not told about a new list.
        /// </summary>
        public static IList<UiLanguage> AllLanguages { get; set; }

        /// <summary>
        /// Selected interface language; assigning the same instance again is ignored by the
        /// equality check.
        /// </summary>
        public UiLanguage CurrentUiLanguage
        {
            get => _currentUiLanguage;
            set
            {
                if (object.Equals(_currentUiLanguage, value)) return;
                _currentUiLanguage = value;
                OnPropertyChanged(nameof(CurrentUiLanguage));
            }
        }

        /// <summary>
        /// Selected data language, typed as a list object rather than the interface language type
        /// above.
        /// </summary>
        public ListDataLanguage CurrentDataLanguage
        {
            get => _currentDataLanguage;
            set
            {
                if (object.Equals(_currentDataLanguage, value)) return;
                _currentDataLanguage = value;
                OnPropertyChanged(nameof(CurrentDataLanguage));
            }
        }

        /// <summary>
        /// Three derived properties read this flag, so each is announced here. Example: setting it
        /// from false to true makes AreDetailScreensClosed false,
        /// AreDetailScreensOrIngredientOverviewOpen true and AlwaysSetPreviousSolutionReadonly
        /// true, whatever the other flags hold.
        /// </summary>
        public bool AreDetailsScreenOpen
        {
            get => _areDetailsScreenOpen;
            set
            {
                if (_areDetailsScreenOpen == value) return;
                _areDetailsScreenOpen = value;
                OnPropertyChanged(nameof(AreDetailScreensClosed));
                OnPropertyChanged(nameof(AreDetailScreensOrIngredientOverviewOpen));
                OnPropertyChanged(nameof(AlwaysSetPreviousSolutionReadonly));
                OnPropertyChanged(nameof(AreDetailsScreenOpen));
            }
        }

        /// <summary>
        /// Inverse of AreDetailsScreenOpen with no backing field; its only notification comes from
        /// that setter, so any new dependency must be announced there as well.
        /// </summary>
        public bool AreDetailScreensClosed => !AreDetailsScreenOpen;

        /// <summary>
        /// Raises AreDetailScreensOrIngredientOverviewOpen too, because that combined flag reads
        /// this value.
        /// </summary>
        public bool AreIngredientOverviewActive
        {
            get => _areIngredientOverviewActive;
            set
            {
                if (_areIngredientOverviewActive == value) return;
                _areIngredientOverviewActive = value;
                OnPropertyChanged(nameof(AreDetailScreensOrIngredientOverviewOpen));
                OnPropertyChanged(nameof(AreIngredientOverviewActive));
            }
        }

        /// <summary>
        /// True when either flag is set. Example: details closed and overview active gives false ||
        /// true = true; both false gives false. Notified by both source setters.
        /// </summary>
        public bool AreDetailScreensOrIngredientOverviewOpen => AreDetailsScreenOpen || AreIngredientOverviewActive;

        /// <summary>
        /// Plain boolean option; the equality check skips the notification when the value is
        /// unchanged.
        /// </summary>
        public bool CloseEntityAfterPP
        {
            get => _closeEntityAfterPP;
            set
            {
                if (_closeEntityAfterPP == value) return;
                _closeEntityAfterPP = value;
                OnPropertyChanged(nameof(CloseEntityAfterPP));
            }
        }

        /// <summary>
        /// Form context for the interface language section; replacing it notifies the view so it
        /// binds to the new context.
        /// </summary>
        public INorrorelFormContext UiLanguageFormContext
        {
            get => _uiLanguageFormContext;
            set
            {
                if (object.Equals(_uiLanguageFormContext, value)) return;
                _uiLanguageFormContext = value;
                OnPropertyChanged(nameof(UiLanguageFormContext));
            }
        }

        /// <summary>
        /// Form context for the data language section, handled the same way as the interface
        /// language one.
        /// </summary>
        public INorrorelFormContext LanguageFormContext
        {
            get => _languageFormContext;
            set
            {
                if (object.Equals(_languageFormContext, value)) return;
                _languageFormContext = value;
                OnPropertyChanged(nameof(LanguageFormContext));
            }
        }

        /// <summary>
        /// Form context bound to the working dataset section of the dialog.
        /// </summary>
        public INorrorelFormContext WorkingDatasetForm
        {
            get => _workingDatasetForm;
            set
            {
                if (object.Equals(_workingDatasetForm, value)) return;
                _workingDatasetForm = value;
                OnPropertyChanged(nameof(WorkingDatasetForm));
            }
        }

        /// <summary>
        /// Form context that hosts the decimal count properties below.
        /// </summary>
        public INorrorelFormContext DecimalSettingsFormContext
        {
            get => _decimalSettingsFormContext;
            set
            {
                if (object.Equals(_decimalSettingsFormContext, value)) return;
                _decimalSettingsFormContext = value;
                OnPropertyChanged(nameof(DecimalSettingsFormContext));
            }
        }

        /// <summary>
        /// Number of decimals for recipe compositions. The setter only checks for equality, so any
        /// int, including zero or a negative number, is stored and announced.
        /// </summary>
        public int RecipeCompositionDecimals
        {
            get => _recipeCompositionDecimals;
            set
            {
                if (_recipeCompositionDecimals == value) return;
                _recipeCompositionDecimals = value;
                OnPropertyChanged(nameof(RecipeCompositionDecimals));
            }
        }

        /// <summary>
        /// Decimal count for ration compositions, with the same unchecked int range as the recipe
        /// setting.
        /// </summary>
        public int RationCompositionDecimals
        {
            get => _rationCompositionDecimals;
            set
            {
                if (_rationCompositionDecimals == value) return;
                _rationCompositionDecimals = value;
                OnPropertyChanged(nameof(RationCompositionDecimals));
            }
        }

        /// <summary>
        /// Decimal count for the named consumption values, with no range check.
        /// </summary>
        public int MultiblendConsumptionDecimals
        {
            get => _multiblendConsumptionDecimals;
            set
            {
                if (_multiblendConsumptionDecimals == value) return;
                _multiblendConsumptionDecimals = value;
                OnPropertyChanged(nameof(MultiblendConsumptionDecimals));
            }
        }

        /// <summary>
        /// Decimal count for production order compositions, with no range check.
        /// </summary>
        public int ProductionOrderCompositionDecimals
        {
            get => _productionOrderCompositionDecimals;
            set
            {
                if (_productionOrderCompositionDecimals == value) return;
                _productionOrderCompositionDecimals = value;
                OnPropertyChanged(nameof(ProductionOrderCompositionDecimals));
            }
        }

        /// <summary>
        /// Decimal count for prices, with no range check.
        /// </summary>
        public int PricesDecimals
        {
            get => _pricesDecimals;
            set
            {
                if (_pricesDecimals == value) return;
                _pricesDecimals = value;
                OnPropertyChanged(nameof(PricesDecimals));
            }
        }

        /// <summary>
        /// Decimal count for coefficient values, with no range check.
        /// </summary>
        public int CoefficientValuesDecimals
        {
            get => _coefficientValuesDecimals;
            set
            {
                if (_coefficientValuesDecimals == value) return;
                _coefficientValuesDecimals = value;
                OnPropertyChanged(nameof(CoefficientValuesDecimals));
            }
        }

        /// <summary>
        /// Form context for the ingredient price list options section.
        /// </summary>
        public INorrorelFormContext OptionsForIngredientPriceListsContext
        {
            get => _optionsForIngredientPriceListsContext;
            set
            {
                if (object.Equals(_optionsForIngredientPriceListsContext, value)) return;
                _optionsForIngredientPriceListsContext = value;
                OnPropertyChanged(nameof(OptionsForIngredientPriceListsContext));
            }
        }

        /// <summary>
        /// Form context for the constraint options section.
        /// </summary>
        public INorrorelFormContext OptionsForConstraintsContext
        {
            get => _optionsForConstraintsContext;
            set
            {
                if (object.Equals(_optionsForConstraintsContext, value)) return;
                _optionsForConstraintsContext = value;
                OnPropertyChanged(nameof(OptionsForConstraintsContext));
            }
        }

        /// <summary>
        /// Form context for choosing the default composition toggle view.
        /// </summary>
        public INorrorelFormContext DefaultCompositionToggleContext
        {
            get => _defaultCompositionToggleContext;
            set
            {
                if (object.Equals(_defaultCompositionToggleContext, value)) return;
                _defaultCompositionToggleContext = value;
                OnPropertyChanged(nameof(DefaultCompositionToggleContext));
            }
        }

        /// <summary>
        /// Each label is read from the matching static saving option's translation token on every
        /// get. No setter or PropertyChanged exists for these labels, so a view that already read
        /// them keeps its text until it reads them again.
        /// </summary>
        public string PriceSavingAlways => BestmixPriceSaving.Always.TranslateToken.TokenTranslatedValue;
        public string PriceSavingOnRequestDefaultYes => BestmixPriceSaving.OnRequestDefaultYes.TranslateToken.TokenTranslatedValue;
        public string PriceSavingOnRequestDefaultNo => BestmixPriceSaving.OnRequestDefaultNo.TranslateToken.TokenTranslatedValue;
        public string PriceSavingNever => BestmixPriceSaving.Never.TranslateToken.TokenTranslatedValue;

        /// <summary>
        /// Selected price saving policy, one of the four options whose labels appear above;
        /// compared with object.Equals.
        /// </summary>
        public BestmixPriceSaving PriceSaving
        {
            get => _priceSaving;
            set
            {
                if (object.Equals(_priceSaving, value)) return;
                _priceSaving = value;
                OnPropertyChanged(nameof(PriceSaving));
            }
        }

        /// <summary>
        /// Translated labels for the four constraint saving options, resolved on each read in the
        /// same way as the price labels.
        /// </summary>
        public string ConstraintSavingAlways => BestmixConstraintSaving.Always.TranslateToken.TokenTranslatedValue;
        public string ConstraintSavingOnRequestDefaultYes => BestmixConstraintSaving.OnRequestDefaultYes.TranslateToken.TokenTranslatedValue;
        public string ConstraintSavingOnRequestDefaultNo => BestmixConstraintSaving.OnRequestDefaultNo.TranslateToken.TokenTranslatedValue;
        public string ConstraintSavingNever => BestmixConstraintSaving.Never.TranslateToken.TokenTranslatedValue;

        /// <summary>
        /// Selected constraint saving policy; an equal value raises no notification.
        /// </summary>
        public BestmixConstraintSaving ConstraintSaving
        {
            get => _constraintSaving;
            set
            {
                if (object.Equals(_constraintSaving, value)) return;
                _constraintSaving = value;
                OnPropertyChanged(nameof(ConstraintSaving));
            }
        }

        /// <summary>
        /// Translated labels for the swing saving options, one of which defers to the constraint
        /// saving setting.
        /// </summary>
        public string SwingSavingUseConstraintSettings => BestmixSwingSaving.UseConstraintSettings.TranslateToken.TokenTranslatedValue;
        public string SwingSavingAskDefaultYes => BestmixSwingSaving.AskDefaultYes.TranslateToken.TokenTranslatedValue;
        public string SwingSavingAskDefaultNo => BestmixSwingSaving.AskDefaultNo.TranslateToken.TokenTranslatedValue;
        public string SwingSavingNever => BestmixSwingSaving.Never.TranslateToken.TokenTranslatedValue;

        /// <summary>
        /// Selected swing saving policy, compared with object.Equals before storing.
        /// </summary>
        public BestmixSwingSaving SwingSaving
        {
            get => _swingSaving;
            set
            {
                if (object.Equals(_swingSaving, value)) return;
                _swingSaving = value;
                OnPropertyChanged(nameof(SwingSaving));
            }
        }

        /// <summary>
        /// Its editability comes from AlwaysSetPreviousSolutionReadonly, which this setter does not
        /// affect.
        /// </summary>
        public bool AlwaysSetPreviousSolution
        {
            get => _alwaysSetPreviousSolution;
            set
            {
                if (_alwaysSetPreviousSolution == value) return;
                _alwaysSetPreviousSolution = value;
                OnPropertyChanged(nameof(AlwaysSetPreviousSolution));
            }
        }

        /// <summary>
        /// Raises AlwaysSetPreviousSolutionReadonly first, because turning this on makes the
        /// related option read-only.
        /// </summary>
        public bool AlwaysSavePreviousSolution
        {
            get => _alwaysSavePreviousSolution;
            set
            {
                if (_alwaysSavePreviousSolution == value) return;
                _alwaysSavePreviousSolution = value;
                OnPropertyChanged(nameof(AlwaysSetPreviousSolutionReadonly));
                OnPropertyChanged(nameof(AlwaysSavePreviousSolution));
            }
        }

        /// <summary>
        /// Read-only when a detail screen is open or when previous solutions are always saved.
        /// Example: details closed and save on gives false || true = true; both off gives false.
        /// Notified by the AreDetailsScreenOpen and AlwaysSavePreviousSolution setters.
        /// </summary>
        public bool AlwaysSetPreviousSolutionReadonly => AreDetailsScreenOpen || AlwaysSavePreviousSolution;

        /// <summary>
        /// Plain boolean option with the usual skip when the value is unchanged.
        /// </summary>
        public bool ItemsPerLevel
        {
            get => _itemsPerLevel;
            set
            {
                if (_itemsPerLevel == value) return;
                _itemsPerLevel = value;
                OnPropertyChanged(nameof(ItemsPerLevel));
            }
        }

        /// <summary>
        /// Form context typed over this view model, so its fields bind straight to the color
        /// properties below.
        /// </summary>
        public NorrorelFormContext<EditUserSettingsDialogViewModel> ColorSettingsFormContext
        {
            get => _colorSettingsFormContext;
            set
            {
                if (object.Equals(_colorSettingsFormContext, value)) return;
                _colorSettingsFormContext = value;
                OnPropertyChanged(nameof(ColorSettingsFormContext));
            }
        }

        /// <summary>
        /// Grid color for the case where a constraint value is equal; compared with object.Equals,
        /// so an equal color instance is not stored again.
        /// </summary>
        public NorrorelColor GridColorConstraintsValueEqual
        {
            get => _gridColorConstraintsValueEqual;
            set
            {
                if (object.Equals(_gridColorConstraintsValueEqual, value)) return;
                _gridColorConstraintsValueEqual = value;
                OnPropertyChanged(nameof(GridColorConstraintsValueEqual));
            }
        }

        /// <summary>
        /// Grid color for the case where a value equals its minimum constraint.
        /// </summary>
        public NorrorelColor GridColorMinConstraintsValueEqual
        {
            get => _gridColorMinConstraintsValueEqual;
            set
            {
                if (object.Equals(_gridColorMinConstraintsValueEqual, value)) return;
                _gridColorMinConstraintsValueEqual = value;
                OnPropertyChanged(nameof(GridColorMinConstraintsValueEqual));
            }
        }

        /// <summary>
        /// Grid color for the case where a value equals its maximum constraint.
        /// </summary>
        public NorrorelColor GridColorMaxConstraintsValueEqual
        {
            get => _gridColorMaxConstraintsValueEqual;
            set
            {
                if (object.Equals(_gridColorMaxConstraintsValueEqual, value)) return;
                _gridColorMaxConstraintsValueEqual = value;
                OnPropertyChanged(nameof(GridColorMaxConstraintsValueEqual));
            }
        }

        /// <summary>
        /// Tree grid highlight color for even rows of a level.
        /// </summary>
        public NorrorelColor TreeGridColorLevelHighlightEvenRow
        {
            get => _treeGridColorLevelHighlightEvenRow;
            set
            {
                if (object.Equals(_treeGridColorLevelHighlightEvenRow, value)) return;
                _treeGridColorLevelHighlightEvenRow = value;
                OnPropertyChanged(nameof(TreeGridColorLevelHighlightEvenRow));
            }
        }

        /// <summary>
        /// Tree grid highlight color for alternate rows, paired with the even row color above.
        /// </summary>
        public NorrorelColor TreeGridColorLevelHighlightAlternateRow
        {
            get => _treeGridColorLevelHighlightAlternateRow;
            set
            {
                if (object.Equals(_treeGridColorLevelHighlightAlternateRow, value)) return;
                _treeGridColorLevelHighlightAlternateRow = value;
                OnPropertyChanged(nameof(TreeGridColorLevelHighlightAlternateRow));
            }
        }

        /// <summary>
        /// Grid color used for highlighted values.
        /// </summary>
        public NorrorelColor GridColorHighLightedValue
        {
            get => _gridColorHighLightedValue;
            set
            {
                if (object.Equals(_gridColorHighLightedValue, value)) return;
                _gridColorHighLightedValue = value;
                OnPropertyChanged(nameof(GridColorHighLightedValue));
            }
        }

        /// <summary>
        /// Grid context that shows hidden message rows. Assigning it or the HiddenMessages
        /// collection raises only that property's own notification; neither setter touches the
        /// other.
        /// </summary>
        public NorrorelGridContext<HiddenMessageRow> HiddenMessagesSettingsGridContext
        {
            get => _hiddenMessagesSettingsGridContext;
            set
            {
                if (object.Equals(_hiddenMessagesSettingsGridContext, value)) return;
                _hiddenMessagesSettingsGridContext = value;
                OnPropertyChanged(nameof(HiddenMessagesSettingsGridContext));
            }
        }

        /// <summary>
        /// Observable collection of hidden message rows; adding or removing items goes through the
        /// collection, not this setter.
        /// </summary>
        public NorrorelObservableCollection<HiddenMessageRow> HiddenMessages
        {
            get => _hiddenMessages;
            set
            {
                if (object.Equals(_hiddenMessages, value)) return;
                _hiddenMessages = value;
                OnPropertyChanged(nameof(HiddenMessages));
            }
        }

        /// <summary>
        /// Form context for the general settings section, typed over this view model.
        /// </summary>
        public NorrorelFormContext<EditUserSettingsDialogViewModel> GeneralFormContext
        {
            get => _generalFormContext;
            set
            {
                if (object.Equals(_generalFormContext, value)) return;
                _generalFormContext = value;
                OnPropertyChanged(nameof(GeneralFormContext));
            }
        }

        /// <summary>
        /// Images for the seven composition view choices, read from the static image set on every
        /// get; they have no setter and raise no notification.
        /// </summary>
        public NorrorelImage ViewCompositionOneImage => BestmixImage.ViewCompositionOne;
        public NorrorelImage ViewCompositionTwoImage => BestmixImage.ViewCompositionTwo;
        public NorrorelImage ViewCompositionThreeImage => BestmixImage.ViewCompositionThree;
        public NorrorelImage ViewCompositionFourImage => BestmixImage.ViewCompositionFour;
        public NorrorelImage ViewCompositionFiveImage => BestmixImage.ViewCompositionFive;
        public NorrorelImage ViewCompositionSixImage => BestmixImage.ViewCompositionSix;
        public NorrorelImage ViewCompositionSevenImage => BestmixImage.ViewCompositionSeven;

        /// <summary>
        /// Compared with the == operator instead of object.Equals, unlike the reference-typed
        /// properties in this class.
        /// </summary>
        public HasCompositionToggleView RecipeCompositionToggleView
        {
            get => _recipeCompositionToggleView;
            set
            {
                if (_recipeCompositionToggleView == value) return;
                _recipeCompositionToggleView = value;
                OnPropertyChanged(nameof(RecipeCompositionToggleView));
            }
        }

        /// <summary>
        /// Form for the default constraint type of recipes.
        /// </summary>
        public NorrorelFormContext<EditUserSettingsDialogViewModel> RecipeDefaultConstraintTypeForm
        {
            get => _recipeDefaultConstraintTypeForm;
            set
            {
                if (object.Equals(_recipeDefaultConstraintTypeForm, value)) return;
                _recipeDefaultConstraintTypeForm = value;
                OnPropertyChanged(nameof(RecipeDefaultConstraintTypeForm));
            }
        }

        /// <summary>
        /// Form for the recipe equations settings.
        /// </summary>
        public NorrorelFormContext<EditUserSettingsDialogViewModel> RecipeEquationsForm
        {
            get => _recipeEquationsForm;
            set
            {
                if (object.Equals(_recipeEquationsForm, value)) return;
                _recipeEquationsForm = value;
                OnPropertyChanged(nameof(RecipeEquationsForm));
            }
        }

        /// <summary>
        /// Form for the recipe push-pull framework settings.
        /// </summary>
        public NorrorelFormContext<EditUserSettingsDialogViewModel> RecipePushPullFrameworkForm
        {
            get => _recipePushPullFrameworkForm;
            set
            {
                if (object.Equals(_recipePushPullFrameworkForm, value)) return;
                _recipePushPullFrameworkForm = value;
                OnPropertyChanged(nameof(RecipePushPullFrameworkForm));
            }
        }

        /// <summary>
        /// Typed over WorkingDataSet instead of this view model, so the fields of this form bind to
        /// a WorkingDataSet object.
        /// </summary>
        public NorrorelFormContext<WorkingDataSet> RecipeSwingSettingsForm
        {
            get => _recipeSwingSettingsForm;
            set
            {
                if (object.Equals(_recipeSwingSettingsForm, value)) return;
                _recipeSwingSettingsForm = value;
                OnPropertyChanged(nameof(RecipeSwingSettingsForm));
            }
        }

        /// <summary>
        /// Form for the option to take recipe snapshots automatically.
        /// </summary>
        public NorrorelFormContext<EditUserSettingsDialogViewModel> RecipeTakeSnapshotAutomaticallyForm
        {
            get => _recipeTakeSnapshotAutomaticallyForm;
            set
            {
                if (object.Equals(_recipeTakeSnapshotAutomaticallyForm, value)) return;
                _recipeTakeSnapshotAutomaticallyForm = value;
                OnPropertyChanged(nameof(RecipeTakeSnapshotAutomaticallyForm));
            }
        }

        /// <summary>
        /// Form for the option to take ration snapshots automatically.
        /// </summary>
        public NorrorelFormContext<EditUserSettingsDialogViewModel> RationTakeSnapshotAutomaticallyForm
        {
            get => _rationTakeSnapshotAutomaticallyForm;
            set
            {
                if (object.Equals(_rationTakeSnapshotAutomaticallyForm, value)) return;
                _rationTakeSnapshotAutomaticallyForm = value;
                OnPropertyChanged(nameof(RationTakeSnapshotAutomaticallyForm));
            }
        }

        /// <summary>
        /// Form for the ration setting named CNCPS.
        /// </summary>
        public NorrorelFormContext<EditUserSettingsDialogViewModel> RationCNCPSForm
        {
            get => _rationCNCPSForm;
            set
            {
                if (object.Equals(_rationCNCPSForm, value)) return;
                _rationCNCPSForm = value;
                OnPropertyChanged(nameof(RationCNCPSForm));
            }
        }

        /// <summary>
        /// Ration toggle view, compared with == like the recipe one.
        /// </summary>
        public HasCompositionToggleView RationCompositionToggleView
        {
            get => _rationCompositionToggleView;
            set
            {
                if (_rationCompositionToggleView == value) return;
                _rationCompositionToggleView = value;
                OnPropertyChanged(nameof(RationCompositionToggleView));
            }
        }

        /// <summary>
        /// Form for the default constraint type of rations.
        /// </summary>
        public NorrorelFormContext<EditUserSettingsDialogViewModel> RationDefaultConstraintTypeForm
        {
            get => _rationDefaultConstraintTypeForm;
            set
            {
                if (object.Equals(_rationDefaultConstraintTypeForm, value)) return;
                _rationDefaultConstraintTypeForm = value;
                OnPropertyChanged(nameof(RationDefaultConstraintTypeForm));
            }
        }

        /// <summary>
        /// Form for the ration equations settings.
        /// </summary>
        public NorrorelFormContext<EditUserSettingsDialogViewModel> RationEquationsForm
        {
            get => _rationEquationsForm;
            set
            {
                if (object.Equals(_rationEquationsForm, value)) return;
                _rationEquationsForm = value;
                OnPropertyChanged(nameof(RationEquationsForm));
            }
        }

        /// <summary>
        /// Product toggle view, compared with == and also set through the method below.
        /// </summary>
        public HasCompositionToggleView ProductCompositionToggleView
        {
            get => _productCompositionToggleView;
            set
            {
                if (_productCompositionToggleView == value) return;
                _productCompositionToggleView = value;
                OnPropertyChanged(nameof(ProductCompositionToggleView));
            }
        }

        /// <summary>
        /// Assigns through the property setter, so the equality skip and the PropertyChanged
        /// notification both apply; passing the current view changes nothing.
        /// </summary>
        public void SwitchProductCompositionToggleView(HasCompositionToggleView view)
        {
            ProductCompositionToggleView = view;
        }

        /// <summary>
        /// Form context for the product tag settings.
        /// </summary>
        public NorrorelFormContext<EditUserSettingsDialogViewModel> ProductTagFormContext
        {
            get => _productTagFormContext;
            set
            {
                if (object.Equals(_productTagFormContext, value)) return;
                _productTagFormContext = value;
                OnPropertyChanged(nameof(ProductTagFormContext));
            }
        }

        /// <summary>
        /// Form for the option to show ingredient analysis values.
        /// </summary>
        public NorrorelFormContext<EditUserSettingsDialogViewModel> IngredientShowAnalysisValueForm
        {
            get => _ingredientShowAnalysisValueForm;
            set
            {
                if (object.Equals(_ingredientShowAnalysisValueForm, value)) return;
                _ingredientShowAnalysisValueForm = value;
                OnPropertyChanged(nameof(IngredientShowAnalysisValueForm));
            }
        }

        /// <summary>
        /// Form for the option to save as ingredient.
        /// </summary>
        public NorrorelFormContext<EditUserSettingsDialogViewModel> IngredientSaveAsIngredientForm
        {
            get => _ingredientSaveAsIngredientForm;
            set
            {
                if (object.Equals(_ingredientSaveAsIngredientForm, value)) return;
                _ingredientSaveAsIngredientForm = value;
                OnPropertyChanged(nameof(IngredientSaveAsIngredientForm));
            }
        }
    }
}
