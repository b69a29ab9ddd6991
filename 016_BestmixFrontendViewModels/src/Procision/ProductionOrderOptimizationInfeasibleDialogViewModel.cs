/*
 * Drives a form dialog shown when an optimization is infeasible, letting the user choose how to
 * retry: optimize orders one by one, ignore selected production rules, relax nutrient constraints,
 * or ignore extra combination constraints. The constructor wraps each production rule of the line
 * in a SelectionValue and records which optional sections apply. OnInitialized then picks the
 * window setting and builds the form, so FormContext stays null until it has run. The setters keep
 * one-by-one apart from the relaxation options: turning OneByOne on clears SubOptimal and
 * IgnoreCombinationConstraints and selects every rule, while turning either of those on clears
 * OneByOne.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Selection;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.TranslateTokens;
using System.Linq;

namespace Bestmix.Frontend.ViewModels.Procision
{
    public class ProductionOrderOptimizationInfeasibleDialogViewModel : DialogViewModelBase, ICanConfirm, ICanCancel
    {
        private NorrorelFormContext2<ProductionOrderOptimizationInfeasibleDialogViewModel> _formContext;
        private List<SelectionValue<ProductionRule>> _ignoredProductionRules;
        private bool _ignoreCombinationConstraints;
        private bool _oneByOne;
        private bool _subOptimal;
        /// <summary>
        /// Permission copied from the line settings; it reaches the form only through
        /// AllowConstraintRelaxation, combined with NotOneByOne.
        /// </summary>
        private readonly bool _allowConstraintRelaxation;

        public ProductionOrderOptimizationInfeasibleDialogViewModel(RulesAndSettingsForProductionLine productionRulesAndSettings, bool hasExtraConstraints = false)
        {
            // An empty rule collection leaves HasProductionRules false and the wrapped list empty,
            // and the rules section is then left out of the form.
            HasProductionRules = !productionRulesAndSettings.ProductionRules.IsNullOrEmpty();
            IgnoredProductionRules = new List<SelectionValue<ProductionRule>>();
            _allowConstraintRelaxation = productionRulesAndSettings.AllowConstraintRelaxation;
            // Both fields already default to false, so these assignments hit the setters' early
            // return and raise no notifications or side effects.
            OneByOne = false;
            SubOptimal = false;
            if (HasProductionRules)
            {
                IgnoredProductionRules.AddRange(productionRulesAndSettings.ProductionRules.Select(x => new SelectionValue<ProductionRule>(x)));
            }
            HasExtraConstraints = hasExtraConstraints;
        }

        public override Task OnInitialized()
        {
            // Each combination of the two optional sections has its own setting key, so each
            // layout keeps its own stored window setting; both-sections is tested first, then
            // rules only, then extra constraints only, else the plain key.
            WindowUserSetting = HasProductionRules && HasExtraConstraints ? UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.Dratavik_OptimizationInfeasible_Dialog_WithRules_And_WithExtraConstraints, 600, 220) :
                                HasProductionRules ? UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.Dratavik_OptimizationInfeasible_Dialog_WithRules, 600, 180) :
                                HasExtraConstraints ? UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.Dratavik_OptimizationInfeasible_Dialog_WithExtraConstraints, 600, 130) : UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.Dratavik_OptimizationInfeasible_Dialog, 600, 90);
            FormContext = CreateFormContext();

            return Task.CompletedTask;
        }


        public override NorrorelTranslateToken DisplayToken => BestmixToken.ErrMsg_OptimizeInfeasibleCannotSatisfyConstraints;

        public override NorrorelImage Image => NorrorelImage.Close;

        public NorrorelFormContext2<ProductionOrderOptimizationInfeasibleDialogViewModel> FormContext
        {
            get => _formContext;
            private set
            {
                if (Equals(_formContext, value))
                    return;

                _formContext = value;
                OnPropertyChanged(() => FormContext);
            }
        }

        public List<SelectionValue<ProductionRule>> IgnoredProductionRules
        {
            get => _ignoredProductionRules;
            set
            {
                if (Equals(_ignoredProductionRules, value))
                    return;

                _ignoredProductionRules = value;
                OnPropertyChanged(() => IgnoredProductionRules);
            }
        }

        public bool IgnoreCombinationConstraints
        {
            get => _ignoreCombinationConstraints;
            set
            {
                if (_ignoreCombinationConstraints == value)
                    return;

                _ignoreCombinationConstraints = value;
                OnPropertyChanged(() => IgnoreCombinationConstraints);

                // Only turning this on clears OneByOne; turning it off changes nothing else, so
                // OneByOne's own reset of this property cannot cascade back.
                if (_ignoreCombinationConstraints)
                    OneByOne = false;
            }
        }

        public bool NotOneByOne => !OneByOne;

        public bool OneByOne
        {
            get => _oneByOne;
            set
            {
                if (_oneByOne == value)
                    return;

                _oneByOne = value;
                // NotOneByOne and AllowConstraintRelaxation are computed from OneByOne, so they
                // are raised here to refresh the dynamic enabled state of the rule, nutrient and
                // combination checkboxes.
                OnPropertyChanged(() => NotOneByOne);
                OnPropertyChanged(() => AllowConstraintRelaxation);
                OnPropertyChanged(() => OneByOne);
                if (_oneByOne)
                {
                    // The chained assignment sets both to false; their setters only act on true,
                    // so nothing calls back into OneByOne. Example: with SubOptimal true, checking
                    // one-by-one clears SubOptimal, disables the nutrient checkbox through
                    // AllowConstraintRelaxation, and marks every rule selected.
                    IgnoreCombinationConstraints = SubOptimal = false;
                    IgnoredProductionRules.ForEach(x => x.IsSelected = true);
                }
            }
        }

        public bool SubOptimal
        {
            get => _subOptimal;
            set
            {
                if (_subOptimal == value)
                    return;

                _subOptimal = value;
                OnPropertyChanged(() => SubOptimal);

                // Turning relaxation on clears OneByOne, whose setter then raises NotOneByOne and
                // AllowConstraintRelaxation so the rule and combination checkboxes become enabled
                // again.
                if (_subOptimal)
                    OneByOne = false;
            }
        }

        public bool HasProductionRules { get; }

        /// <summary>
        /// True only when the line settings permit relaxation and one-by-one is off; for example, a
        /// permitting line with OneByOne checked gives false.
        /// </summary>
        public bool AllowConstraintRelaxation => _allowConstraintRelaxation && NotOneByOne;
        public bool HasExtraConstraints { get; }

        /// <summary>
        /// Fields are added in display order: the one-by-one checkbox, the rules section if there
        /// are rules, the nutrient checkbox, then the extra-constraints section if requested.
        /// </summary>
        private NorrorelFormContext2<ProductionOrderOptimizationInfeasibleDialogViewModel> CreateFormContext()
        {
            var ctx = new NorrorelFormContext2<ProductionOrderOptimizationInfeasibleDialogViewModel>(this);

            ctx
                .AddFieldCheckBox(BestmixToken.ErrMsg_OptimizePoOneByOne, x => x.OneByOne)
                .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(BestmixDomainType.ProductionOrder.Image, BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.ErrMsg_OptimizePoOneByOne), BestmixToken.ErrMsg_OptimizePoOneByOne_Info, this))
                .TriggersOnPropertyChanged = true;

            if (HasProductionRules)
            {

                ctx.AddVerticalSpacer(10);
                ctx.AddFieldLabel(BestmixToken.ErrMsg_OptimizeInfeasibleIgnoreProductionRules);

                // One indented checkbox per rule, labelled with the rule's description or its
                // no-description text, and disabled while one-by-one is on.
                for (var i = 0; i < IgnoredProductionRules.Count; i++)
                {
                    var pr = IgnoredProductionRules[i];
                    ctx
                        .AddFieldCheckBox(pr.Value.DescriptionOrNoDescription.AsToken(), x => x.IgnoredProductionRules[i].IsSelected)
                        .WithDynamicIsEnabled(() => NotOneByOne)
                        .WithIndentation(25);
                }

            }

            ctx.AddVerticalSpacer(10);
            // Enabled only while AllowConstraintRelaxation is true, so on a line whose settings
            // forbid relaxation this checkbox stays disabled whatever else is checked.
            ctx
                .AddFieldCheckBox(BestmixToken.ErrMsg_OptimizeInfeasibleRelaxNutrientConstraints, x => x.SubOptimal)
                .WithDynamicIsEnabled(() => AllowConstraintRelaxation)
                .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(BestmixDomainType.ProductionOrder.Image, BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.ErrMsg_OptimizeInfeasibleRelaxNutrientConstraints), BestmixToken.UiLabel_RelaxNutrientConstraints_Info, this))
                .TriggersOnPropertyChanged = true;


            if(HasExtraConstraints)
            {
                // The extra-constraints block is added only when the constructor was told there
                // are extra constraints, matching the window setting key chosen in OnInitialized.
                ctx.AddVerticalSpacer(10);
                ctx.AddFieldLabel(BestmixToken.ErrMsg_OptimizeInfeasibleIgnoreExtraConstraints);
                ctx
                .AddFieldCheckBox(BestmixToken.ErrMsg_OptimizeInfeasibleIgnoreExtraCombinationConstraints, x => x.IgnoreCombinationConstraints)
                .WithDynamicIsEnabled(() => NotOneByOne)
                .WithIndentation(25).TriggersOnPropertyChanged = true;
            }
            
            return ctx;
        }
    }
}
