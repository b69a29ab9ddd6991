/*
 * A wizard page where the user picks a template for a formula project. OnInitialized first builds
 * the form context, which fetches template list objects, keeps those that pass a permission check,
 * and binds a foreign-key lookup to the project. It then picks a validator by project kind and
 * subscribes it to the project. EvaluatePage uses that validator, so it depends on OnInitialized
 * having run first. Cleanup disposes the validator.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Validation;
using Bestmix.Business.Validators;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;

namespace Bestmix.Frontend.ViewModels.Wizard.Generic;

/// <summary>
/// The template list type must expose a domain subtype, because the lookup filter matches on its
/// subtype name.
/// </summary>
public class SelectFormulaProjectTemplateViewModel<TFormulaProject, TListFormulaProjectTemplate> 
    : WizardPageViewModelBase, IHasEntity<TFormulaProject>, IHasEntity 
    where TFormulaProject : FormulaProject, new()
    where TListFormulaProjectTemplate : class, IListObject, IHasDomainSubType<BestmixFormulaProjectType>
{
    /// <summary>
    /// Assigned only in OnInitialized. EvaluatePage calls it without a null check when the page is
    /// active, while Cleanup tolerates null.
    /// </summary>
    private IValidator _validator;
    private readonly TFormulaProject _formulaProject;
    /// <summary>
    /// Passed to the lookup field as the project member the selection binds to.
    /// </summary>
    private readonly Expression<Func<TFormulaProject, TListFormulaProjectTemplate>> _templatePath;
    /// <summary>
    /// Passed unchanged to the permission filter in CreateFormContext.
    /// </summary>
    private readonly HashSet<string> _permissionVersionsForSecurityCheck;
    private INorrorelFormContext _formContext;
    public INorrorelFormContext FormContext
    {
        get => _formContext;
        private set
        {
            // Returns early on an equal value, so PropertyChanged fires only on a real change.
            if (Equals(_formContext, value))
            {
                return;
            }
            _formContext = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(FormContext)));
        }
    }

    public override NorrorelTranslateToken DisplayToken => BestmixToken.Field_Template;

    private bool _isNewlyCreatedEntity = true;

    public SelectFormulaProjectTemplateViewModel(TFormulaProject formulaProject, 
        Expression<Func<TFormulaProject, TListFormulaProjectTemplate>> templatePath,
        HashSet<string> permissionVersionsForSecurityCheck)
    {
       _formulaProject = formulaProject;
       _templatePath = templatePath;
       _permissionVersionsForSecurityCheck = permissionVersionsForSecurityCheck;
        Header = BestmixToken.SelectTemplate;

    }

    public override async Task OnInitialized()
    {
        await base.OnInitialized();
        FormContext = await CreateFormContext();
        // A RecipeProject gets a recipe validator, and any other project falls through to the
        // ration validator. Both receive the template fetched by ProjectTemplateId and the data
        // language id.
        _validator = _formulaProject switch
        {
            RecipeProject =>
                new RecipeProjectValidator(this, await ApiClient.Get<RecipeProjectTemplate>(_formulaProject.ProjectTemplateId),
                    new WorkingDataSet(ClientContext).DataLanguageId),
            _ =>
                new RationProjectValidator(this, await ApiClient.Get<RationProjectTemplate>(_formulaProject.ProjectTemplateId),
                    new WorkingDataSet(ClientContext).DataLanguageId)
        };
        _validator.Subscribe(_formulaProject);
    }

    public async Task<INorrorelFormContext> CreateFormContext()
    {
        var filteredTemplateList = await ApiClient.GetListObjects<TListFormulaProjectTemplate>();
        // Templates are checked for Delete permission on ProjectTemplateId. The domain type used
        // for the check is chosen by the same recipe-or-ration test as the validator.
        filteredTemplateList = Permissions.FilterForGivenDomainTypeSecurityProperty(filteredTemplateList,
            _formulaProject is RecipeProject ? 
                BestmixDomainType.RecipeProject : BestmixDomainType.RationProject,
            nameof(FormulaProject.ProjectTemplateId), 
            Norrorel.Framework.Enums.EntityPermission.Delete,
            _permissionVersionsForSecurityCheck);
        // If the project's current TemplateId is not among the permitted ids, the SetForeignKey
        // API function is run on TemplateId before the lookup is built.
        if (!filteredTemplateList.Select(t => t.Id).Contains(_formulaProject.TemplateId))
        {
            await ExecuteFunction(NorrorelApiFunction.SetForeignKey, _formulaProject,
                new FunctionArgument{ String = nameof(FormulaProject.TemplateId) });
        }
        var formContext = new NorrorelFormContext<TFormulaProject>();
        // The lookup only offers entries whose DomainSubTypeName equals the BatchProject name.
        // OnTemplateEdited runs after each selection change.
        formContext.AddFieldForeignKeyLookup(this, this, BestmixToken.Field_Template,
                _templatePath,
                filteredTemplateList,
                new NorrorelFilter<TListFormulaProjectTemplate>(
                    x => x.DomainSubTypeName, BestmixFormulaProjectType.BatchProject.Name),
                additionalOnSelectItemChanged: OnTemplateEdited);
        // A delegate is used, so the form reads the project held by this page each time.
        formContext.DynamicEntity = () => _formulaProject;
        return formContext;
    }

    private Task OnTemplateEdited(TListFormulaProjectTemplate arg)
    {
        // Errors are cleared only when a template was picked. Clearing the selection keeps
        // existing errors, but pending changes are triggered in both cases.
        if (arg != null)
        {
            Errors.Clear();
        }
        return Wizard.TriggerPendingChanges();
    }

    public override async Task<bool> EvaluatePage()
    {
        // Errors from an earlier evaluation are discarded before rechecking.
        Errors.Clear();
        if (IsActive)
        {
           await _validator.Validate(_formulaProject, nameof(_formulaProject.ProjectTemplateId));
        }
        // This check runs even when the page is inactive. A missing template, a template blocked
        // by security, or one without read permission adds the required error. The page passes
        // only if no errors remain.
        if (_formulaProject.FormulaProjectTemplate == null || _formulaProject.FormulaProjectTemplate.BlockedBySecurity 
                                                           || !_formulaProject.FormulaProjectTemplate.HasReadPermission)
        {
            Errors.Add(BestmixToken.UILabel_TemplateIsRequired);
        }
        return !Errors.Any();
    }

    public override Task Cleanup()
    {
        _validator?.Dispose();
        return base.Cleanup();
    }

    /// <summary>
    /// Both explicit interface implementations return the same project instance.
    /// </summary>
    IDomainObject IHasEntity.Entity => _formulaProject;
    TFormulaProject IHasEntity<TFormulaProject>.Entity => _formulaProject;

    public bool IsNewlyCreatedEntity
    {
        get => _isNewlyCreatedEntity;
        set
        {
            if (_isNewlyCreatedEntity == value)
            {
                return;
            }
            _isNewlyCreatedEntity = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsNewlyCreatedEntity)));
        }
    }
}
