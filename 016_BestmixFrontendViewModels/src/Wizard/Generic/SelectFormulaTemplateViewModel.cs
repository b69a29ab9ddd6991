/*
 * Wizard page in which the user picks a formula's template, with the template property named by
 * the expression passed in. OnInitialized first builds the form context. That step loads the
 * template list objects, keeps the readable ones and clears a template id that is not among them.
 * It then narrows the choices by concentrate flag and, unless a recipe is being copied to a
 * ration, by sub type, and binds a foreign-key lookup. After that it creates the validator and
 * subscribes it to the formula. Choosing a template clears errors and signals the wizard,
 * EvaluatePage decides whether the page passes, and Cleanup disposes the validator.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Interfaces;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Validation;
using Bestmix.Business.Helpers;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Caliburn.Micro;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Wizard.Generic
{
    public class SelectFormulaTemplateViewModel<TFormula, TListFormulaTemplate> : WizardPageViewModelBase, IHasEntity<TFormula>
        where TFormula : Formula, new() where TListFormulaTemplate : class, IListFormulaTemplate
    {
        private IValidator _validator;
        private readonly Expression<Func<TFormula, TListFormulaTemplate>> _templatePath;
        protected readonly HashSet<string> _permissionVersionsForSecurityCheck;
        protected readonly bool _isCopyRecipeToRation;
        protected readonly TFormula Formula;

        public INorrorelFormContext FormContext { get; private set; }

        public override NorrorelTranslateToken DisplayToken { get => BestmixToken.Field_Template; }

        private bool _isNewlyCreatedEntity = true;


        public SelectFormulaTemplateViewModel(TFormula formula, Expression<Func<TFormula, TListFormulaTemplate>> templatePath, HashSet<string> permissionVersionsForSecurityCheck, bool isCopyRecipeToRation)
        {
            Formula = formula;
            _templatePath = templatePath;
            _permissionVersionsForSecurityCheck = permissionVersionsForSecurityCheck;
            _isCopyRecipeToRation = isCopyRecipeToRation;
            Header = BestmixToken.SelectTemplate;
        }

        /// <summary>
        /// The validator is assigned only here, after the form context exists, so EvaluatePage and
        /// Cleanup depend on this having run.
        /// </summary>
        public override async Task OnInitialized()
        {
            await base.OnInitialized();

            this.FormContext = await CreateFormContext();

            _validator = new Validator<TFormula>(this)
                .AddDefaultRules();
            _validator.Subscribe(Formula);
        }

        /// <summary>
        /// Virtual so a subclass can build another form; the base version prepares the choice list
        /// and may also change Formula.TemplateId as a side effect.
        /// </summary>
        protected virtual async Task<INorrorelFormContext> CreateFormContext()
        {
            var templates = await this.ApiClient.GetListObjects<TListFormulaTemplate>();

            templates = Permissions.FilterForGivenDomainTypeSecurityProperty(templates,
                            Formula.GetMappedDomainType(), nameof(Formula.TemplateId),
                              EntityPermission.Read, _permissionVersionsForSecurityCheck);

            // reset template id
            var templateIdSet = new HashSet<int>(templates.Select(t => t.Id)!);
            // The id check uses the permission-filtered list from before the concentrate and sub
            // type filter, so an id hidden only by that filter is kept; with readable ids {3, 5},
            // an id of 7 becomes 0 while 5 stays.
            if (!templateIdSet.Contains(Formula.TemplateId))
                Formula.TemplateId = 0;


            // filter ( boolean formulateConcentrate...)
            var filter = new NorrorelFilter<TListFormulaTemplate>();
            filter.AddFilterField(x => x.FormulateRationsAsConcentrates, NorrorelFilterOperator.Equals, Formula.FormulateAsConcentrate);
            // When copying a recipe to a ration the sub type condition is skipped, so any sub type
            // with a matching concentrate flag is offered.
            if (!_isCopyRecipeToRation)
                filter.AddFilterField(x => x.DomainSubTypeName, NorrorelFilterOperator.Equals, Formula.DomainSubTypeName);

            var form = new NorrorelFormContext<TFormula>();
            // The list is materialised and wrapped as an in-memory queryable so the dynamic LINQ
            // string built from the filter can be applied; the same filter is also handed to the
            // lookup.
            var templateToDisplay = templates.ToList().AsQueryable().Where(filter.ToDynamicLinqString()).ToList();
            form.AddFieldForeignKeyLookup(this, this,
                BestmixToken.Field_Template,
                _templatePath,
                templateToDisplay, filter, additionalOnSelectItemChanged: OnTemplateEdited);

            // Given as a delegate, so the form obtains the entity from this page on demand.
            form.DynamicEntity = () => Formula;

            return form;
        }


        /// <summary>
        /// here, make sure reset validation ui as the template has changed
        /// </summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        protected Task OnTemplateEdited(TListFormulaTemplate? arg)
        {
            // A cleared selection leaves existing errors in place, so the required-template
            // message stays visible.
            if (arg is not null)
                Errors.Clear();

            return Wizard.TriggerPendingChanges();
        }

        /// <summary>
        /// all mandatory field initalized
        /// </summary>
        /// <returns></returns>
        public override async Task<bool> EvaluatePage()
        {
            // Errors are rebuilt on each call; TemplateId validation runs only while the page is
            // active, but the template check below always runs.
            Errors.Clear();
            if (IsActive)
                await _validator.Validate(Formula, nameof(Formula.TemplateId));

            // A template that exists but is blocked by security or lacks read permission counts as
            // missing and gives the same required-template error.
            if (Formula.FormulaTemplate is null || Formula.FormulaTemplate.BlockedBySecurity || !Formula.FormulaTemplate.HasReadPermission)
                Errors.Add(BestmixToken.UILabel_TemplateIsRequired);

            return !Errors.Any();
        }

        public override Task Cleanup()
        {
            // Null-conditional because the validator exists only once OnInitialized has run.
            _validator?.Dispose();
            return base.Cleanup();
        }

        IDomainObject IHasEntity.Entity => Formula;

        TFormula IHasEntity<TFormula>.Entity => Formula;

        /// <summary>
        /// Raises PropertyChanged only when the value actually changes; it starts as true.
        /// </summary>
        public bool IsNewlyCreatedEntity
        {
            get => _isNewlyCreatedEntity;
            set
            {
                if (_isNewlyCreatedEntity == value)
                    return;

                _isNewlyCreatedEntity = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsNewlyCreatedEntity)));
            }
        }
    }
}
