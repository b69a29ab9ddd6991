/*
 * Drives the save dialog for a formula project and reuses the view of the formula save dialog. The
 * constructor takes its start state from a FormulaProjectSaveDialogArg, which holds the project
 * and the user's saving preferences for constraints and prices. From these it sets the initial
 * checkbox values and whether the user may change them, depending on whether those parts of the
 * project have unsaved changes. On Confirm, the chosen flags are written back into the same arg
 * object, so the caller reads the result from the instance it passed in.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Projects.Dialogs;
using Bestmix.Domain.Enums;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Domain.DomainTypes;
using Bestmix.Frontend.ViewModels.Main.Formulas;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace Bestmix.Frontend.ViewModels.Main.FormulaProjects
{
    [UseViewFrom(typeof(FormulaSaveDialogViewModel))]
    internal class FormulaProjectSaveDialogViewModel : DialogViewModelBase, IHasWindowUserSetting
    {
        private FormulaProjectSaveDialogArg _formulaProjectSaveDialogArg;
        private bool _saveConstraints;
        private bool _savePrices;
        private bool _showPrices;
        private FormulaProject _formulaProject;

        public FormulaProjectSaveDialogArg FormulaProjectSaveDialogArg
        {
            get => _formulaProjectSaveDialogArg;
            private set
            {
                if (Equals(_formulaProjectSaveDialogArg, value)) return;
                _formulaProjectSaveDialogArg = value;
                NotifyOfPropertyChange(() => FormulaProjectSaveDialogArg);
            }
        }

        /// <summary>
        /// FormulaProject must be set before this is read; the title combines the domain type's
        /// name with the project's display token.
        /// </summary>
        public override NorrorelTranslateToken DisplayToken => BestmixToken.UILabel_SaveFormulaDialogTitle.WithParams(FormulaProject.GetMappedDomainType().Name,
            FormulaProject.DisplayToken);

        public bool SaveConstraints
        {
            get => _saveConstraints;
            set
            {
                if (_saveConstraints == value) return;
                _saveConstraints = value;
                NotifyOfPropertyChange(() => SaveConstraints);
            }
        }

        public bool SavePrices
        {
            get => _savePrices;
            set
            {
                if (_savePrices == value) return;
                _savePrices = value;
                NotifyOfPropertyChange(() => SavePrices);
            }
        }

        public bool ShowPrices
        {
            get => _showPrices;
            set
            {
                if (_showPrices == value) return;
                _showPrices = value;
                NotifyOfPropertyChange(() => ShowPrices);
            }
        }

        public bool CanChangePriceSaving { get; }
        public bool CanChangeConstraintSaving { get; }
        public bool ShowSubRecipesPart { get; }
        public bool ShowConstraints { get; }
        public bool AllowSaveAsFixedSubRecipes { get; }
        
        /// <summary>
        /// The setter also raises DisplayToken, since the title depends on the project.
        /// </summary>
        public FormulaProject FormulaProject
        {
            get => _formulaProject;
            set
            {
                if (Equals(_formulaProject, value)) return;
                _formulaProject = value;
                NotifyOfPropertyChange(() => DisplayToken);
                NotifyOfPropertyChange(() => FormulaProject);
            }
        }

        /// <summary>
        /// Fixed at false, so the reason-for-change field in the shared view stays hidden for
        /// project saves.
        /// </summary>
        public bool ReasonForChangeVisible => false;

        public FormulaProjectSaveDialogViewModel(FormulaProjectSaveDialogArg formulaSaveDialogArg) 
            
        {
            FormulaProject = formulaSaveDialogArg.FormulaProject;
            WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.FormulaProject_SaveDialog
              , defaultwidth: 800, defaultheight: 600);
            UseModernStyle = false;
            FormulaProjectSaveDialogArg = formulaSaveDialogArg;
            // The box starts checked only for the settings Always and OnRequestDefaultYes; every
            // other setting starts it unchecked.
            SaveConstraints = (formulaSaveDialogArg.ConstraintSavingUserSetting == BestmixConstraintSaving.OnRequestDefaultYes || formulaSaveDialogArg.ConstraintSavingUserSetting == BestmixConstraintSaving.Always);
            // By De Morgan this equals "constraints are dirty and the setting is neither Always
            // nor Never". For example, with dirty constraints and OnRequestDefaultYes the box is
            // editable; with clean constraints, or with Always or Never, it is locked at its
            // initial value.
            CanChangeConstraintSaving = !(!FormulaProject.ChangeManagement.FormulaProjectChanges.IsDirty(FormulaProjectChanges.Constraints) || formulaSaveDialogArg.ConstraintSavingUserSetting == BestmixConstraintSaving.Always || formulaSaveDialogArg.ConstraintSavingUserSetting == BestmixConstraintSaving.Never);
            ShowConstraints = true;

            SavePrices = (formulaSaveDialogArg.PriceSavingUserSetting == BestmixPriceSaving.OnRequestDefaultYes || formulaSaveDialogArg.PriceSavingUserSetting == BestmixPriceSaving.Always);
            // Uses the same rule as constraints, but based on the Prices change flag and the
            // price-saving setting.
            CanChangePriceSaving = !(!FormulaProject.ChangeManagement.FormulaProjectChanges.IsDirty(FormulaProjectChanges.Prices) || formulaSaveDialogArg.PriceSavingUserSetting == BestmixPriceSaving.Always || formulaSaveDialogArg.PriceSavingUserSetting == BestmixPriceSaving.Never);
            ShowPrices = true;
        }

        /// <summary>
        /// The user's choices are copied into the shared arg before base.Confirm runs, so the
        /// caller sees them once the dialog reports success.
        /// </summary>
        public override async Task<bool> Confirm()
        {
            FormulaProjectSaveDialogArg.SaveConstraints = SaveConstraints;
            FormulaProjectSaveDialogArg.SavePrices = SavePrices;
            return await base.Confirm();
        }
    }
}
