/*
 * Lets a wizard page pick the project template for a recipe multiblend, offering only templates
 * the user may update that match the project's type name. The caller supplies the entity and an
 * expression that names the template navigation the lookup binds to. OnInitialized builds the form
 * context first, because it may reset the template key, and then creates and subscribes a
 * validator from the project template fetched by ProjectTemplateId. EvaluatePage combines that
 * validator's result with a check that a readable, unblocked recipe project template is set.
 * Cleanup disposes the validator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Validation;
using Bestmix.Business.Validators;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;

namespace Bestmix.Frontend.ViewModels.Wizard.Generic
{
    /// <summary>
    /// The attribute makes this page reuse the view of the formula project template page rather
    /// than having its own view.
    /// </summary>
    [UseViewFrom(typeof(SelectFormulaProjectTemplateViewModel<,>))]
    public class SelectRecipeMultiBlendTemplateViewModel<TFormulaProject, TListFormulaProjectTemplate> : WizardPageViewModelBase, IHasEntity<TFormulaProject>
        where TFormulaProject : RecipeMultiblend, new()
        where TListFormulaProjectTemplate : class, IListObject, IHasDomainSubType<BestmixFormulaProjectType>, IHasProjectType
    {
        private IValidator _validator;
        private readonly TFormulaProject _formulaProject;
        /// <summary>
        /// Names the navigation property on the entity that the template lookup reads and writes.
        /// </summary>
        private readonly Expression<Func<TFormulaProject, TListFormulaProjectTemplate>> _templatePath;
        private readonly HashSet<string> _permissionVersionsForSecurityCheck;
        private INorrorelFormContext _formContext;

        public INorrorelFormContext FormContext
        {
            get => _formContext;
            private set
            {
                if (Equals(_formContext, value)) return;
                _formContext = value;
                OnPropertyChanged(nameof(FormContext));
            }
        }

        public override NorrorelTranslateToken DisplayToken => BestmixToken.Field_Template;
        /// <summary>
        /// Starts as true, so the page treats its entity as new unless told otherwise.
        /// </summary>
        private bool _isNewlyCreatedEntity = true;

        public SelectRecipeMultiBlendTemplateViewModel(TFormulaProject formulaProject, Expression<Func<TFormulaProject, TListFormulaProjectTemplate>> templatePath, HashSet<string> permissionVersionsForSecurityCheck)
        {
            _formulaProject = formulaProject;
            _templatePath = templatePath;
            _permissionVersionsForSecurityCheck = permissionVersionsForSecurityCheck;
            Header = BestmixToken.SelectTemplate;
        }

        /// <summary>
        /// The form context has to come first, since CreateFormContext may run SetForeignKey on
        /// ProjectTemplateId before the template is fetched.
        /// </summary>
        public override async Task OnInitialized()
        {
            await base.OnInitialized();
            FormContext = await CreateFormContext();

            ICanExecuteApiFunction apiCall = this;
            var formulaProjectTemplate = await ((ViewModelBase)this).ApiClient.Get<RecipeProjectTemplate>(_formulaProject.ProjectTemplateId);
            _validator = new RecipeMultiblendValidator(apiCall, formulaProjectTemplate, new WorkingDataSet(ClientContext).DataLanguageId);
            _validator.Subscribe(_formulaProject);
        }


        public async Task<INorrorelFormContext> CreateFormContext()
        {
            var templates = await ((ViewModelBase)this).ApiClient.GetListObjects<TListFormulaProjectTemplate>();
            // The Update permission check runs against the ProjectTemplateId security property of
            // the RecipeMultiblend domain type.
            templates = ((ViewModelBase)this).Permissions.FilterForGivenDomainTypeSecurityProperty(templates, BestmixDomainType.RecipeMultiblend, "ProjectTemplateId", EntityPermission.Update, _permissionVersionsForSecurityCheck);
            var allowedTemplateIds = new HashSet<int>(templates.Select(t => t.Id));
            // If the entity's TemplateId is not in the allowed set, SetForeignKey is run for
            // ProjectTemplateId. For example, with allowed ids {2, 4} and TemplateId 9, the
            // function runs.
            if (!allowedTemplateIds.Contains(_formulaProject.TemplateId))
            {
                await ExecuteFunction(NorrorelApiFunction.SetForeignKey, _formulaProject, new FunctionArgument { String = "ProjectTemplateId" });
            }
            IEnumerable<TListFormulaProjectTemplate> list = templates;
            // Narrows the lookup to templates whose ProjectTypeName equals the project's own. A
            // template of another project type stays hidden even when the user may update it.
            var filter = new NorrorelFilter<TListFormulaProjectTemplate>(x => x.ProjectTypeName, _formulaProject.ProjectTypeName);
            var formContext = new NorrorelFormContext<TFormulaProject>();
            // The lookup writes through the caller-supplied _templatePath and passes null where
            // the product master page passes a set-template function. So a selection here triggers
            // no extra API function, only OnTemplateEdited.
            formContext.AddFieldForeignKeyLookup(
                    this,
                    this,
                    BestmixToken.Field_Template,
                    _templatePath,
                    list,
                    filter,
                    null,
                    OnTemplateEdited,
                    false,
                    false,
                    null,
                    true,
                    false,
                    null,
                    false);
            // Reads the entity lazily, so the form always works on this page's instance.
            formContext.DynamicEntity = () => _formulaProject;
            return formContext;
        }

        private Task OnTemplateEdited(TListFormulaProjectTemplate arg)
        {
            // Errors are cleared only when a template was picked. The wizard's pending-change
            // trigger runs either way.
            if (arg != null)
            {
                Errors.Clear();
            }
            return Wizard.TriggerPendingChanges();
        }
        public override async Task<bool> EvaluatePage()
        {
            // Clearing first means the returned result reflects only this evaluation.
            Errors.Clear();
            if (IsActive)
            {
                // Validation runs only while the page is active and targets the ProjectTemplateId
                // property by name.
                await _validator.Validate(_formulaProject, "ProjectTemplateId");
            }
            // A null template, a template blocked by security, or one the user cannot read all
            // yield the required-template error. The page passes only when no error remains.
            if (_formulaProject.RecipeProjectTemplate == null || _formulaProject.RecipeProjectTemplate.BlockedBySecurity || !_formulaProject.RecipeProjectTemplate.HasReadPermission)
            {
                Errors.Add(BestmixToken.UILabel_TemplateIsRequired);
            }
            return !Errors.Any();
        }


        /// <summary>
        /// Both interface views expose the same formula project instance.
        /// </summary>
        IDomainObject IHasEntity.Entity => _formulaProject;
        TFormulaProject IHasEntity<TFormulaProject>.Entity => _formulaProject;

        public bool IsNewlyCreatedEntity
        {
            get => _isNewlyCreatedEntity;
            set
            {
                // Raises the change notice only on a real change of value.
                if (_isNewlyCreatedEntity == value) return;
                _isNewlyCreatedEntity = value;
                OnPropertyChanged(nameof(IsNewlyCreatedEntity));
            }
        }

        public override Task Cleanup()
        {
            // The validator is null if OnInitialized never ran, hence the null-conditional call.
            _validator?.Dispose();
            return base.Cleanup();
        }
    }
}
