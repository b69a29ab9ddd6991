/*
 * Drives the settings page of a batch-processing wizard for one formula type. On activation it
 * completes the selection items in the shared configuration, sequences them, and builds a tree
 * grid from them. It also builds a copy-to-sites form and sets the sub-recipe switch from the
 * settings. On evaluation it requires at least one selected item, and a customer when a customer
 * change is requested. State lives in the shared configuration, which the helpers read and change.
 * Until OnActivated has run, the grid and form contexts stay null.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.Dtos.Copy;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Enums;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessing
{
    /// <summary>
    /// TFormula fixes the domain type shown by the page and is the type argument of the selective
    /// copy helper.
    /// </summary>
    public class SelectionsViewModel<TFormula> : WizardPageViewModelBase, IHasSelection, IHasInfoMessage
        where TFormula : Formula, IDomainObject
    {
        private readonly ISharedConfiguration _sharedConfiguration;

        private Norrorel.Framework.Frontend.Classes.Form.INorrorelFormContext copyToSitesTypeFormContext;
        private Norrorel.Framework.Frontend.Classes.Grid.INorrorelGridContext gridContext;
        private bool isUpdateExistingSubRecipesEnabled;
        private bool infoMessageCompositionConstraintsIsVisible;
        private bool infoMessageNutrientConstraintsIsVisible;
        private bool infoMessageDeclarationSettingsIsVisible;
        private bool infoMessageListOfIngredientSettingsIsVisible;
        private bool codeGenerationSwitchVisible;

        public Norrorel.Framework.Frontend.Classes.Form.INorrorelFormContext CopyToSitesTypeFormContext
        {
            get { return copyToSitesTypeFormContext; }
            private set
            {
                if (Equals(copyToSitesTypeFormContext, value)) return;
                copyToSitesTypeFormContext = value;
                OnPropertyChanged(nameof(CopyToSitesTypeFormContext));
            }
        }

        public Norrorel.Framework.Frontend.Classes.Grid.INorrorelGridContext GridContext
        {
            get { return gridContext; }
            private set
            {
                if (Equals(gridContext, value)) return;
                gridContext = value;
                OnPropertyChanged(nameof(GridContext));
            }
        }

        /// <summary>
        /// Always Custom; nothing in this page changes it.
        /// </summary>
        public ConfigurationObjectIndex ObjectIndex
        {
            get { return ConfigurationObjectIndex.Custom; }
        }

        public override NorrorelTranslateToken DisplayToken
        {
            get { return BestmixToken.UiLabel_Settings; }
        }

        public NorrorelDomainType DomainType
        {
            // Looked up from the generic argument on every read rather than stored.
            get { return NorrorelDomainType.GetByType(typeof(TFormula)); }
        }

        public NorrorelTranslateToken SelectionGridHeader
        {
            get { return BestmixToken.UILabel_ItemSelection; }
        }

        public bool IsUpdateExistingSubRecipesEnabled
        {
            get { return isUpdateExistingSubRecipesEnabled; }
            set
            {
                if (isUpdateExistingSubRecipesEnabled == value) return;
                isUpdateExistingSubRecipesEnabled = value;
                OnPropertyChanged(nameof(IsUpdateExistingSubRecipesEnabled));
            }
        }

        public bool InfoMessageCompositionConstraintsIsVisible
        {
            get { return infoMessageCompositionConstraintsIsVisible; }
            set
            {
                // Each of the four info-message setters also raises MessagePanelIsVisible, because
                // that property is computed from the flags and has no setter to raise its own
                // event.
                if (infoMessageCompositionConstraintsIsVisible == value) return;
                infoMessageCompositionConstraintsIsVisible = value;
                OnPropertyChanged(nameof(MessagePanelIsVisible));
                OnPropertyChanged(nameof(InfoMessageCompositionConstraintsIsVisible));
            }
        }

        public bool InfoMessageNutrientConstraintsIsVisible
        {
            get { return infoMessageNutrientConstraintsIsVisible; }
            set
            {
                if (infoMessageNutrientConstraintsIsVisible == value) return;
                infoMessageNutrientConstraintsIsVisible = value;
                OnPropertyChanged(nameof(MessagePanelIsVisible));
                OnPropertyChanged(nameof(InfoMessageNutrientConstraintsIsVisible));
            }
        }

        public bool InfoMessageDeclarationSettingsIsVisible
        {
            get { return infoMessageDeclarationSettingsIsVisible; }
            set
            {
                if (infoMessageDeclarationSettingsIsVisible == value) return;
                infoMessageDeclarationSettingsIsVisible = value;
                OnPropertyChanged(nameof(MessagePanelIsVisible));
                OnPropertyChanged(nameof(InfoMessageDeclarationSettingsIsVisible));
            }
        }

        public bool InfoMessageListOfIngredientSettingsIsVisible
        {
            get { return infoMessageListOfIngredientSettingsIsVisible; }
            set
            {
                if (infoMessageListOfIngredientSettingsIsVisible == value) return;
                infoMessageListOfIngredientSettingsIsVisible = value;
                OnPropertyChanged(nameof(MessagePanelIsVisible));
                OnPropertyChanged(nameof(InfoMessageListOfIngredientSettingsIsVisible));
            }
        }

        public bool MessagePanelIsVisible
        {
            get
            {
                // True when any info flag is set; for example, only the nutrient flag on still
                // shows the panel.
                return InfoMessageCompositionConstraintsIsVisible || InfoMessageNutrientConstraintsIsVisible 
                    || InfoMessageDeclarationSettingsIsVisible || InfoMessageListOfIngredientSettingsIsVisible;
            }
        }

        public bool CodeGenerationSwitchVisible
        {
            get { return codeGenerationSwitchVisible; }
            set
            {
                if (codeGenerationSwitchVisible == value) return;
                codeGenerationSwitchVisible = value;
                OnPropertyChanged(nameof(CodeGenerationSwitchVisible));
            }
        }

        public SelectionsViewModel(ISharedConfiguration sharedConfiguration)
        {
            _sharedConfiguration = sharedConfiguration;
            Header = BestmixToken.UiLabel_Settings;
        }

        public override async Task OnActivated()
        {
            await base.OnActivated();
            // The helper is given this page. The next steps depend on their order: missing items
            // are added first, then sequenced, and only then is the tree built from items sorted
            // by DisplaySequence.
            var selectHelper = new SelectiveFormulaCopyHelper<TFormula>(this);
            selectHelper.AddMissingSelectionItems(_sharedConfiguration.Configuration);
            selectHelper.SetSequence(_sharedConfiguration.Configuration.Selections.FormulaSelectionItems);
            GridContext = selectHelper.CreateTreeViewContext(_sharedConfiguration.Configuration.Selections.FormulaSelectionItems.OrderBy(x=>x.DisplaySequence));
            // Runs after the grid is built, over the same item collection.
            selectHelper.SetInfoTokenVisibility(_sharedConfiguration.Configuration.Selections.FormulaSelectionItems);

            // Awaited, so the form context is set only after the helper has finished building it
            // from the configuration.
            CopyToSitesTypeFormContext = await new BatchProcessingCopyToSitesViewModelHelper(_sharedConfiguration.Configuration, this)
                .CreateCopyToSitesTypeFormContext(true,_sharedConfiguration);

            // Updating existing sub-recipes is offered only when sub-recipes are not copied to a
            // new version; CopySubRecipesToNewVersion true gives false.
            IsUpdateExistingSubRecipesEnabled = !_sharedConfiguration.Configuration.Settings.CopySubRecipesToNewVersion;
        }

        public override async Task<bool> EvaluatePage()
        {
            // The base result is discarded and its errors are cleared, so only the checks below
            // decide validity.
            await base.EvaluatePage();

            Errors.Clear();

            // IsSelected is nullable and null counts as unselected, so an empty list or a list of
            // all-null flags fails here.
            if (!_sharedConfiguration.Configuration.Selections.FormulaSelectionItems.Any(x=>x.IsSelected.GetValueOrDefault()))
            {
                Errors.Add(BestmixToken.ErrMsg_YouNeedToSelectAtLeastOneItem);
                return false;
            }

            // A customer id is needed only when a customer change is requested; without that
            // setting, a missing id is accepted.
            if (_sharedConfiguration.Configuration.Settings.DoChangeCustomer)
            {
                if (!_sharedConfiguration.Configuration.Settings.ChangeCustomerId.HasValue)
                {
                    Errors.Add(BestmixToken.ErrMsg_YouNeedToSelectACustomer);
                    return false;
                }
            }

            // Errors was cleared above and each failing check returns early, so reaching this line
            // yields true.
            return !Errors.Any();
        }
    }
}
