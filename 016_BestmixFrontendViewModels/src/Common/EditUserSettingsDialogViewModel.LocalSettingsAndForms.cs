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
        /// The settings object the dialog was opened with; edits go to LocalSettingsEdit, so this
        /// one stays unchanged until the dialog decides what to keep.
        /// </summary>
        public LocalSettings LocalSettings
        {
            get => dnir;
            set
            {
                if (object.Equals(dnir, value)) return;
                dnir = value;
                OnPropertyChanged(nameof(LocalSettings));
            }
        }

        /// <summary>
        /// The working copy that the dialog's controls edit. Replacing it raises CanConfirm before
        /// the property itself, so the confirm button re-evaluates against the new instance.
        /// </summary>
        public LocalSettings LocalSettingsEdit
        {
            get => dnis;
            set
            {
                if (object.Equals(dnis, value)) return;
                dnis = value;
                // CanConfirm depends on this instance. Without this notification the confirm
                // button would keep the state it had for the previous copy.
                OnPropertyChanged(nameof(CanConfirm));
                OnPropertyChanged(nameof(LocalSettingsEdit));
            }
        }

        /// <summary>
        /// Static, so every instance of the dialog shares one list. Assigning it from one dialog
        /// replaces it for all of them, and no change notification is raised.
        /// </summary>
        public static IList<UiLanguage> AllLanguages { get; set; }

        public UiLanguage CurrentUiLanguage
        {
            get => dnit;
            set
            {
                if (object.Equals(dnit, value)) return;
                dnit = value;
                OnPropertyChanged(nameof(CurrentUiLanguage));
            }
        }

        public ListDataLanguage CurrentDataLanguage
        {
            get => dniu;
            set
            {
                if (object.Equals(dniu, value)) return;
                dniu = value;
                OnPropertyChanged(nameof(CurrentDataLanguage));
            }
        }

        /// <summary>
        /// Several computed flags read this value, so the setter has to notify each of them. A new
        /// property derived from this flag must also be added to the list below, or its binding
        /// will go stale.
        /// </summary>
        public bool AreDetailsScreenOpen
        {
            get => dniv;
            set
            {
                if (dniv == value) return;
                dniv = value;
                // These three names have no backing field of their own and are computed from this
                // flag, so nothing else raises their change events.
                OnPropertyChanged(nameof(AreDetailScreensClosed));
                OnPropertyChanged(nameof(AreDetailScreensOrIngredientOverviewOpen));
                // AlwaysSetPreviousSolutionReadonly also depends on AlwaysSavePreviousSolution,
                // whose setter notifies it too. Both sources have to keep raising it.
                OnPropertyChanged(nameof(AlwaysSetPreviousSolutionReadonly));
                OnPropertyChanged(nameof(AreDetailsScreenOpen));
            }
        }

        /// <summary>
        /// The inverse of AreDetailsScreenOpen, for bindings that need the opposite value without a
        /// converter.
        /// </summary>
        public bool AreDetailScreensClosed => !AreDetailsScreenOpen;

        /// <summary>
        /// This feeds AreDetailScreensOrIngredientOverviewOpen, so changing it notifies that
        /// combined flag as well.
        /// </summary>
        public bool AreIngredientOverviewActive
        {
            get => dniw;
            set
            {
                if (dniw == value) return;
                dniw = value;
                OnPropertyChanged(nameof(AreDetailScreensOrIngredientOverviewOpen));
                OnPropertyChanged(nameof(AreIngredientOverviewActive));
            }
        }

        /// <summary>
        /// True when either detail screens are open or the ingredient overview is active. It has no
        /// setter, so it only changes through the two source setters.
        /// </summary>
        public bool AreDetailScreensOrIngredientOverviewOpen => AreDetailsScreenOpen || AreIngredientOverviewActive;

        public bool CloseEntityAfterPP
        {
            get => dnix;
            set
            {
                if (dnix == value) return;
                dnix = value;
                OnPropertyChanged(nameof(CloseEntityAfterPP));
            }
        }

        public INorrorelFormContext UiLanguageFormContext
        {
            get => dniy;
            set
            {
                if (object.Equals(dniy, value)) return;
                dniy = value;
                OnPropertyChanged(nameof(UiLanguageFormContext));
            }
        }

        public INorrorelFormContext LanguageFormContext
        {
            get => dniz;
            set
            {
                if (object.Equals(dniz, value)) return;
                dniz = value;
                OnPropertyChanged(nameof(LanguageFormContext));
            }
        }

        public INorrorelFormContext WorkingDatasetForm
        {
            get => dnja;
            set
            {
                if (object.Equals(dnja, value)) return;
                dnja = value;
                OnPropertyChanged(nameof(WorkingDatasetForm));
            }
        }

        public INorrorelFormContext DecimalSettingsFormContext
        {
            get => dnjb;
            set
            {
                if (object.Equals(dnjb, value)) return;
                dnjb = value;
                OnPropertyChanged(nameof(DecimalSettingsFormContext));
            }
        }

        /// <summary>
        /// The decimal counts here are plain ints with no range check. The setter accepts any
        /// value, including zero and negatives, so limits have to be enforced by the bound form or
        /// by the code that stores them.
        /// </summary>
        public int RecipeCompositionDecimals
        {
            get => dnjc;
            set
            {
                if (dnjc == value) return;
                dnjc = value;
                OnPropertyChanged(nameof(RecipeCompositionDecimals));
            }
        }

        public int RationCompositionDecimals
        {
            get => dnjd;
            set
            {
                if (dnjd == value) return;
                dnjd = value;
                OnPropertyChanged(nameof(RationCompositionDecimals));
            }
        }

        public int MultiblendConsumptionDecimals
        {
            get => dnje;
            set
            {
                if (dnje == value) return;
                dnje = value;
                OnPropertyChanged(nameof(MultiblendConsumptionDecimals));
            }
        }

        public int ProductionOrderCompositionDecimals
        {
            get => dnjf;
            set
            {
                if (dnjf == value) return;
                dnjf = value;
                OnPropertyChanged(nameof(ProductionOrderCompositionDecimals));
            }
        }

        public int PricesDecimals
        {
            get => dnjg;
            set
            {
                if (dnjg == value) return;
                dnjg = value;
                OnPropertyChanged(nameof(PricesDecimals));
            }
        }

        public int CoefficientValuesDecimals
        {
            get => dnjh;
            set
            {
                if (dnjh == value) return;
                dnjh = value;
                OnPropertyChanged(nameof(CoefficientValuesDecimals));
            }
        }

        public INorrorelFormContext OptionsForIngredientPriceListsContext
        {
            get => dnji;
            set
            {
                if (object.Equals(dnji, value)) return;
                dnji = value;
                OnPropertyChanged(nameof(OptionsForIngredientPriceListsContext));
            }
        }

        public INorrorelFormContext OptionsForConstraintsContext
        {
            get => dnjj;
            set
            {
                if (object.Equals(dnjj, value)) return;
                dnjj = value;
                OnPropertyChanged(nameof(OptionsForConstraintsContext));
            }
        }

        public INorrorelFormContext DefaultCompositionToggleContext
        {
            get => dnjk;
            set
            {
                if (object.Equals(dnjk, value)) return;
                dnjk = value;
                OnPropertyChanged(nameof(DefaultCompositionToggleContext));
            }
        }

        /// <summary>
        /// Display captions for the four price-saving choices. Each is read from the enum token on
        /// every get, so it follows whatever translation is active at the moment of binding.
        /// </summary>
        public string PriceSavingAlways => BestmixPriceSaving.Always.TranslateToken.TokenTranslatedValue;
        public string PriceSavingOnRequestDefaultYes => BestmixPriceSaving.OnRequestDefaultYes.TranslateToken.TokenTranslatedValue;
        public string PriceSavingOnRequestDefaultNo => BestmixPriceSaving.OnRequestDefaultNo.TranslateToken.TokenTranslatedValue;
        public string PriceSavingNever => BestmixPriceSaving.Never.TranslateToken.TokenTranslatedValue;

        /// <summary>
        /// The selected price-saving mode. Equality goes through object.Equals, so assigning the
        /// same value again raises no change event.
        /// </summary>
        public BestmixPriceSaving PriceSaving
        {
            get => dnjl;
            set
            {
                if (object.Equals(dnjl, value)) return;
                dnjl = value;
                OnPropertyChanged(nameof(PriceSaving));
            }
        }

        public string ConstraintSavingAlways => BestmixConstraintSaving.Always.TranslateToken.TokenTranslatedValue;
        public string ConstraintSavingOnRequestDefaultYes => BestmixConstraintSaving.OnRequestDefaultYes.TranslateToken.TokenTranslatedValue;
        public string ConstraintSavingOnRequestDefaultNo => BestmixConstraintSaving.OnRequestDefaultNo.TranslateToken.TokenTranslatedValue;
        public string ConstraintSavingNever => BestmixConstraintSaving.Never.TranslateToken.TokenTranslatedValue;

        public BestmixConstraintSaving ConstraintSaving
        {
            get => dnjm;
            set
            {
                if (object.Equals(dnjm, value)) return;
                dnjm = value;
                OnPropertyChanged(nameof(ConstraintSaving));
            }
        }

        /// <summary>
        /// The first swing option is called UseConstraintSettings, which makes the effective swing
        /// behaviour depend on ConstraintSaving when that option is chosen.
        /// </summary>
        public string SwingSavingUseConstraintSettings => BestmixSwingSaving.UseConstraintSettings.TranslateToken.TokenTranslatedValue;
        public string SwingSavingAskDefaultYes => BestmixSwingSaving.AskDefaultYes.TranslateToken.TokenTranslatedValue;
        public string SwingSavingAskDefaultNo => BestmixSwingSaving.AskDefaultNo.TranslateToken.TokenTranslatedValue;
        public string SwingSavingNever => BestmixSwingSaving.Never.TranslateToken.TokenTranslatedValue;

        public BestmixSwingSaving SwingSaving
        {
            get => dnjn;
            set
            {
                if (object.Equals(dnjn, value)) return;
                dnjn = value;
                OnPropertyChanged(nameof(SwingSaving));
            }
        }

        public bool AlwaysSetPreviousSolution
        {
            get => dnjo;
            set
            {
                if (dnjo == value) return;
                dnjo = value;
                OnPropertyChanged(nameof(AlwaysSetPreviousSolution));
            }
        }

        /// <summary>
        /// Turning this on makes AlwaysSetPreviousSolution read-only. That is why the setter also
        /// notifies AlwaysSetPreviousSolutionReadonly.
        /// </summary>
        public bool AlwaysSavePreviousSolution
        {
            get => dnjp;
            set
            {
                if (dnjp == value) return;
                dnjp = value;
                OnPropertyChanged(nameof(AlwaysSetPreviousSolutionReadonly));
                OnPropertyChanged(nameof(AlwaysSavePreviousSolution));
            }
        }

        /// <summary>
        /// Read-only while detail screens are open or while saving the previous solution is forced.
        /// Either condition alone is enough.
        /// </summary>
        public bool AlwaysSetPreviousSolutionReadonly => AreDetailsScreenOpen || AlwaysSavePreviousSolution;

        public bool ItemsPerLevel
        {
            get => dnjq;
            set
            {
                if (dnjq == value) return;
                dnjq = value;
                OnPropertyChanged(nameof(ItemsPerLevel));
            }
        }

        public NorrorelFormContext<EditUserSettingsDialogViewModel> ColorSettingsFormContext
        {
            get => dnjr;
            set
            {
                if (object.Equals(dnjr, value)) return;
                dnjr = value;
                OnPropertyChanged(nameof(ColorSettingsFormContext));
            }
        }

        /// <summary>
        /// Highlight colours for constraint cells in the grids. Each is compared with
        /// object.Equals, so a colour instance that compares equal to the current one is ignored.
        /// </summary>
        public NorrorelColor GridColorConstraintsValueEqual
        {
            get => dnjs;
            set
            {
                if (object.Equals(dnjs, value)) return;
                dnjs = value;
                OnPropertyChanged(nameof(GridColorConstraintsValueEqual));
            }
        }

        public NorrorelColor GridColorMinConstraintsValueEqual
        {
            get => dnjt;
            set
            {
                if (object.Equals(dnjt, value)) return;
                dnjt = value;
                OnPropertyChanged(nameof(GridColorMinConstraintsValueEqual));
            }
        }

        public NorrorelColor GridColorMaxConstraintsValueEqual
        {
            get => dnju;
            set
            {
                if (object.Equals(dnju, value)) return;
                dnju = value;
                OnPropertyChanged(nameof(GridColorMaxConstraintsValueEqual));
            }
        }

        /// <summary>
        /// Even and alternate rows carry separate colours, so level highlighting can stripe the
        /// tree grid.
        /// </summary>
        public NorrorelColor TreeGridColorLevelHighlightEvenRow
        {
            get => dnjv;
            set
            {
                if (object.Equals(dnjv, value)) return;
                dnjv = value;
                OnPropertyChanged(nameof(TreeGridColorLevelHighlightEvenRow));
            }
        }

        public NorrorelColor TreeGridColorLevelHighlightAlternateRow
        {
            get => dnjw;
            set
            {
                if (object.Equals(dnjw, value)) return;
                dnjw = value;
                OnPropertyChanged(nameof(TreeGridColorLevelHighlightAlternateRow));
            }
        }

        public NorrorelColor GridColorHighLightedValue
        {
            get => dnjx;
            set
            {
                if (object.Equals(dnjx, value)) return;
                dnjx = value;
                OnPropertyChanged(nameof(GridColorHighLightedValue));
            }
        }

        /// <summary>
        /// The grid context and the HiddenMessages collection are set independently. Replacing the
        /// collection does not rebind the grid context, so both need to stay consistent.
        /// </summary>
        public NorrorelGridContext<HiddenMessageRow> HiddenMessagesSettingsGridContext
        {
            get => dnjy;
            set
            {
                if (object.Equals(dnjy, value)) return;
                dnjy = value;
                OnPropertyChanged(nameof(HiddenMessagesSettingsGridContext));
            }
        }

        /// <summary>
        /// Replacing the whole collection raises a change event. Adding or removing rows in the
        /// current collection depends on the collection's own notifications instead.
        /// </summary>
        public NorrorelObservableCollection<HiddenMessageRow> HiddenMessages
        {
            get => dnjz;
            set
            {
                if (object.Equals(dnjz, value)) return;
                dnjz = value;
                OnPropertyChanged(nameof(HiddenMessages));
            }
        }

        public NorrorelFormContext<EditUserSettingsDialogViewModel> GeneralFormContext
        {
            get => dnka;
            set
            {
                if (object.Equals(dnka, value)) return;
                dnka = value;
                OnPropertyChanged(nameof(GeneralFormContext));
            }
        }

        /// <summary>
        /// The seven image properties map one to one onto the composition view choices, so the
        /// toggle buttons can show the matching icon.
        /// </summary>
        public NorrorelImage ViewCompositionOneImage => BestmixImage.ViewCompositionOne;
        public NorrorelImage ViewCompositionTwoImage => BestmixImage.ViewCompositionTwo;
        public NorrorelImage ViewCompositionThreeImage => BestmixImage.ViewCompositionThree;
        public NorrorelImage ViewCompositionFourImage => BestmixImage.ViewCompositionFour;
        public NorrorelImage ViewCompositionFiveImage => BestmixImage.ViewCompositionFive;
        public NorrorelImage ViewCompositionSixImage => BestmixImage.ViewCompositionSix;
        public NorrorelImage ViewCompositionSevenImage => BestmixImage.ViewCompositionSeven;

        /// <summary>
        /// The default composition view for recipes. Rations and products keep their own values, so
        /// the three toggles can differ.
        /// </summary>
        public HasCompositionToggleView RecipeCompositionToggleView
        {
            get => dnkb;
            set
            {
                // The comparison uses ==, unlike the object.Equals used for reference-typed
                // properties, so assigning an equal value raises nothing.
                if (dnkb == value) return;
                dnkb = value;
                OnPropertyChanged(nameof(RecipeCompositionToggleView));
            }
        }

        public NorrorelFormContext<EditUserSettingsDialogViewModel> RecipeDefaultConstraintTypeForm
        {
            get => dnkc;
            set
            {
                if (object.Equals(dnkc, value)) return;
                dnkc = value;
                OnPropertyChanged(nameof(RecipeDefaultConstraintTypeForm));
            }
        }

        public NorrorelFormContext<EditUserSettingsDialogViewModel> RecipeEquationsForm
        {
            get => dnkd;
            set
            {
                if (object.Equals(dnkd, value)) return;
                dnkd = value;
                OnPropertyChanged(nameof(RecipeEquationsForm));
            }
        }

        public NorrorelFormContext<EditUserSettingsDialogViewModel> RecipePushPullFrameworkForm
        {
            get => dnke;
            set
            {
                if (object.Equals(dnke, value)) return;
                dnke = value;
                OnPropertyChanged(nameof(RecipePushPullFrameworkForm));
            }
        }

        /// <summary>
        /// Unlike its neighbours, this form is typed on WorkingDataSet rather than on this view
        /// model, so its fields bind to a working dataset and not to dialog properties.
        /// </summary>
        public NorrorelFormContext<WorkingDataSet> RecipeSwingSettingsForm
        {
            get => dnkf;
            set
            {
                if (object.Equals(dnkf, value)) return;
                dnkf = value;
                OnPropertyChanged(nameof(RecipeSwingSettingsForm));
            }
        }

        public NorrorelFormContext<EditUserSettingsDialogViewModel> RecipeTakeSnapshotAutomaticallyForm
        {
            get => dnkg;
            set
            {
                if (object.Equals(dnkg, value)) return;
                dnkg = value;
                OnPropertyChanged(nameof(RecipeTakeSnapshotAutomaticallyForm));
            }
        }

        public NorrorelFormContext<EditUserSettingsDialogViewModel> RationTakeSnapshotAutomaticallyForm
        {
            get => dnkh;
            set
            {
                if (object.Equals(dnkh, value)) return;
                dnkh = value;
                OnPropertyChanged(nameof(RationTakeSnapshotAutomaticallyForm));
            }
        }

        public NorrorelFormContext<EditUserSettingsDialogViewModel> RationCNCPSForm
        {
            get => dnki;
            set
            {
                if (object.Equals(dnki, value)) return;
                dnki = value;
                OnPropertyChanged(nameof(RationCNCPSForm));
            }
        }

        public HasCompositionToggleView RationCompositionToggleView
        {
            get => dnkj;
            set
            {
                if (dnkj == value) return;
                dnkj = value;
                OnPropertyChanged(nameof(RationCompositionToggleView));
            }
        }

        public NorrorelFormContext<EditUserSettingsDialogViewModel> RationDefaultConstraintTypeForm
        {
            get => dnkk;
            set
            {
                if (object.Equals(dnkk, value)) return;
                dnkk = value;
                OnPropertyChanged(nameof(RationDefaultConstraintTypeForm));
            }
        }

        public NorrorelFormContext<EditUserSettingsDialogViewModel> RationEquationsForm
        {
            get => dnkl;
            set
            {
                if (object.Equals(dnkl, value)) return;
                dnkl = value;
                OnPropertyChanged(nameof(RationEquationsForm));
            }
        }

        public HasCompositionToggleView ProductCompositionToggleView
        {
            get => dnkm;
            set
            {
                if (dnkm == value) return;
                dnkm = value;
                OnPropertyChanged(nameof(ProductCompositionToggleView));
            }
        }

        /// <summary>
        /// Command target for the product view toggle. It goes through the property setter so the
        /// change notification is raised, and picking the view already selected does nothing.
        /// </summary>
        public void SwitchProductCompositionToggleView(HasCompositionToggleView view)
        {
            ProductCompositionToggleView = view;
        }

        public NorrorelFormContext<EditUserSettingsDialogViewModel> ProductTagFormContext
        {
            get => dnkn;
            set
            {
                if (object.Equals(dnkn, value)) return;
                dnkn = value;
                OnPropertyChanged(nameof(ProductTagFormContext));
            }
        }

        public NorrorelFormContext<EditUserSettingsDialogViewModel> IngredientShowAnalysisValueForm
        {
            get => dnko;
            set
            {
                if (object.Equals(dnko, value)) return;
                dnko = value;
                OnPropertyChanged(nameof(IngredientShowAnalysisValueForm));
            }
        }

        public NorrorelFormContext<EditUserSettingsDialogViewModel> IngredientSaveAsIngredientForm
        {
            get => dnkp;
            set
            {
                if (object.Equals(dnkp, value)) return;
                dnkp = value;
                OnPropertyChanged(nameof(IngredientSaveAsIngredientForm));
            }
        }
    }
}
