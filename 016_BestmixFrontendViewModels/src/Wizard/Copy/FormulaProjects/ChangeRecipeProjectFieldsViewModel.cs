/*
 * Provides two wizard pages for editing the target project's fields during a copy: one for formula
 * projects and one for recipe multiblends. Each page builds an intermediate view model around the
 * copy context's target entity and shows the parameter grid only when that view model reports it
 * visible. On activation it rebuilds the view model if the target entity has changed. If there are
 * pending changes, it then reapplies the template through API functions and refreshes. The formula
 * project page writes customer and parameter-change flags back to the shared copy context on
 * leave, while the multiblend page validates and runs the copy itself on finish.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.Helpers;
using Bestmix.Domain;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Main.Formulas;
using Bestmix.Frontend.ViewModels.Main.Multiblend;
using Bestmix.Frontend.ViewModels.Wizard.Generic;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Wizard.Copy.FormulaProjects;

/// <summary>
/// Formula project page; later steps see its results only through CopyContext, where OnLeave stores
/// CustomerHasChanged and ParameterValueChanged.
/// </summary>
public class ChangeFormulaProjectFieldsViewModel<TFormulaProject, TFormula> : WizardPageViewModelBase
    where TFormulaProject : FormulaProject, new()
    where TFormula : Formula, new()
{
    /// <summary>
    /// Handed unchanged to every intermediate view model this page creates.
    /// </summary>
    private readonly NorrorelFilter<ListCustomer> _customerFilter;
    private bool _isCustomerSpecific;
    public FormulaProjectCopyContext<TFormulaProject, TFormula> CopyContext { get; }

    private FormulaProjectIntermediateViewModel<TFormulaProject> _formulaProjectIntermediate;
    public FormulaProjectIntermediateViewModel<TFormulaProject> FormulaProjectIntermediate
    {
        get => _formulaProjectIntermediate;
        set
        {
            if (Equals(_formulaProjectIntermediate, value))
            {
                return;
            }

            _formulaProjectIntermediate = value;
            OnPropertyChanged();
        }
    }
    
    private bool _isParametersVisible;
    public bool IsParametersVisible
    {
        get => _isParametersVisible;
        private set
        {
            if (_isParametersVisible == value)
            {
                return;
            }

            _isParametersVisible = value;
            OnPropertyChanged();
        }
    }
    public override NorrorelTranslateToken DisplayToken { get; }

    public ChangeFormulaProjectFieldsViewModel(
        FormulaProjectCopyContext<TFormulaProject, TFormula> copyContext,
        NorrorelFilter<ListCustomer> customerFilter)
    {
        DisplayToken = NorrorelDomainType.GetByType<TFormulaProject>().TranslateToken;
        _customerFilter = customerFilter;
        // Only CopyToNew and CopyToExisting get a header; any other copy method, such as
        // CopyToNewCustomerSpecific, leaves Header null.
        Header = copyContext.CopyMethod switch
        {
            CopyMethod.CopyToNew => BestmixToken.UILabel_NewEntity.WithParamsToLower(DisplayToken),
            CopyMethod.CopyToExisting => BestmixToken.UILabel_ExistingEntity.WithParamsToLower(DisplayToken),
            _ => null
        };

        CopyContext = copyContext;
    }

    public override async Task OnInitialized()
    {
        // Hidden until initialization finishes, so the grid never shows before the intermediate
        // view model knows whether it has parameters.
        IsParametersVisible = false;
        await base.OnInitialized();
        await InitializeIntermediateViewModel();
    }

    private async Task InitializeIntermediateViewModel()
    {
        _isCustomerSpecific = CopyContext.IsCustomerSpecific;
        // The customer is locked when copying to new, or when the copy is customer-specific and
        // the working data set has a customer id above -1. Example: CopyToExisting,
        // customer-specific, CustomerId 5 gives read-only; CustomerId -1 leaves it editable.
        var isCustomerReadonly = CopyContext.CopyMethod == CopyMethod.CopyToNew ||
                                 (_isCustomerSpecific && new WorkingDataSet(ClientContext).CustomerId > -1);
        FormulaProjectIntermediate = new FormulaProjectIntermediateViewModel<TFormulaProject>(CopyContext.TargetEntity, _isCustomerSpecific, isCustomerReadonly, _customerFilter);
        // Initialize must finish before ParameterGridVisible is read on the next line.
        await FormulaProjectIntermediate.Initialize();
        IsParametersVisible = FormulaProjectIntermediate.IntermediateParameterGridViewModel.ParameterGridVisible;
    }

    public override async Task OnActivated()
    {
        // Precondition: an earlier page must assign the template; the intermediate view model
        // cannot be built without it.
        if (CopyContext.TargetEntity.FormulaProjectTemplate == null)
        {
            throw new InvalidOperationException(
                "FormulaProjectTemplate should be set before FormulaProjectIntermediate can be shown");
        }

        // Rebuilds when no intermediate view model exists yet or when it wraps a different entity
        // than the current target, e.g. after going back and choosing another target.
        if (FormulaProjectIntermediate?.Entity?.Id != CopyContext.TargetEntity.Id )
        {
            await InitializeIntermediateViewModel();
        }

        if (HasPendingChanges && FormulaProjectIntermediate != null)
        {
            // Reapplies the chosen template to the target entity, passing its TemplateId and a
            // true flag, before the view model refreshes from it.
            var response = await ExecuteFunction(ApiFunction.ProjectSetTemplate, CopyContext.TargetEntity,
                new FunctionArgument().WithInt(CopyContext.TargetEntity.TemplateId).WithBool(true));

            await FormulaProjectIntermediate.RefreshTemplate();
            IsParametersVisible = FormulaProjectIntermediate.IntermediateParameterGridViewModel.ParameterGridVisible;
        }
        // Cleared even when nothing was reapplied, because EvaluatePage rejects the page while
        // this flag is set.
        HasPendingChanges = false;
    }

    public override async Task<bool> OnLeave(WizardPageDirection direction)
    {
        // Validation runs before the flags below are derived. This method returns true at its end,
        // so leaving the page is not blocked here.
        await base.OnLeave(direction);
        
        if (FormulaProjectIntermediate != null)
        {
            await FormulaProjectIntermediate.Validate();
        }

        // Compares the edited target's customer with the source project's customer.
        CopyContext.CustomerHasChanged =
            CopyContext.TargetEntity.CustomerId !=
            (CopyContext.SourceEntity as IListFormulaProject).CustomerId;
        
        if (FormulaProjectIntermediate != null)
        {
            CopyContext.ParameterValueChanged = FormulaProjectIntermediate.IntermediateParameterGridViewModel.ParameterValueChanged;
        }

        // Only for CopyToNewCustomerSpecific with a changed customer: each formula in
        // CopyContext.Formulas is given the new customer id, one awaited shared-function call per
        // formula.
        if (CopyContext.CopyMethod == CopyMethod.CopyToNewCustomerSpecific && CopyContext.CustomerHasChanged)
        {
            foreach (var formula in CopyContext.Formulas.Values)
            {
                await ExecuteSharedFunction(SharedFunction.FormulaSetCustomer, formula,
                    new FunctionArgument().WithInt(CopyContext.TargetEntity.CustomerId));
            }
        }
        
        return true;
    }

    public override Task<bool> EvaluatePage()
    {
        Errors.Clear();
        // A page with pending changes (template not yet reapplied in OnActivated) or without an
        // intermediate view model is invalid, and no message is added in that case.
        if (HasPendingChanges || FormulaProjectIntermediate == null)
        {
            return Task.FromResult(false);
        }
        
        // One generic required-fields message, however many field errors the target entity has.
        if (CopyContext.TargetEntity.FieldErrors.HasErrors())
        {
            Errors.Add(BestmixToken.UILabel_FillInRequiredFields);
        }

        return Task.FromResult(!Errors.Any());
    }
}

/// <summary>
/// Multiblend page that is marked to use the formula project page's view. Its
/// FormulaProjectIntermediate and IsParametersVisible properties mirror that page's members of the
/// same names.
/// </summary>
[UseViewFrom(typeof(ChangeFormulaProjectFieldsViewModel<,>))]
public class ChangeRecipeMultiblendFieldsViewModel<TFormulaProject, TFormula> :
    CopyWizardFinisherPageViewModelBase<TFormulaProject>
    where TFormulaProject : RecipeMultiblend, new()
    where TFormula : Formula, new()
{
    private readonly NorrorelFilter<ListCustomer> _customerFilter;
    private readonly WorkingDataSet _wds;
    private bool _isCustomerSpecific;

    /// <summary>
    /// Typed view of the base CopyContext, set in OnInitialized by an as-cast. It stays null when
    /// the context is not a FormulaProjectCopyContext of these type arguments.
    /// </summary>
    private FormulaProjectCopyContext<TFormulaProject, TFormula> _formulaProjectCopyContext;

    public FormulaProjectCopyContext<TFormulaProject, TFormula> FormulaProjectCopyContext
    {
        get => _formulaProjectCopyContext;
        set
        {
            if (Equals(_formulaProjectCopyContext, value))
            {
                return;
            }

            _formulaProjectCopyContext = value;
            OnPropertyChanged();
        }
    }
    private RecipeMultiblendIntermediateViewModel _formulaProjectIntermediate;

    public RecipeMultiblendIntermediateViewModel FormulaProjectIntermediate
    {
        get => _formulaProjectIntermediate;
        set
        {
            if (Equals(_formulaProjectIntermediate, value))
            {
                return;
            }

            _formulaProjectIntermediate = value;
            OnPropertyChanged();
        }
    }
    
    private bool _isParametersVisible;
    public bool IsParametersVisible
    {
        get => _isParametersVisible;
        private set
        {
            if (_isParametersVisible == value)
            {
                return;
            }

            _isParametersVisible = value;
            OnPropertyChanged();
        }
    }

    public override NorrorelTranslateToken DisplayToken { get; }
    
    public ChangeRecipeMultiblendFieldsViewModel(CopyContext<TFormulaProject> copyContext,
        NorrorelFilter<ListCustomer> customerFilter)
        : base(copyContext)
    {
        DisplayToken = NorrorelDomainType.GetByType<TFormulaProject>().TranslateToken;
        _customerFilter = customerFilter;
        _wds = new WorkingDataSet(ClientContext);
        Header = copyContext.CopyMethod switch
        {
            CopyMethod.CopyToNew => BestmixToken.UILabel_NewEntity.WithParamsToLower(DisplayToken),
            CopyMethod.CopyToExisting => BestmixToken.UILabel_ExistingEntity.WithParamsToLower(DisplayToken),
            _ => null
        };
    }

    public override async Task OnInitialized()
    {
        IsParametersVisible = false;
        await base.OnInitialized();

        // Must run after base.OnInitialized.
        FormulaProjectCopyContext = CopyContext as FormulaProjectCopyContext<TFormulaProject, TFormula>;
        await InitializeIntermediateViewModel();
    }

    private async Task InitializeIntermediateViewModel()
    {
        _isCustomerSpecific = CopyContext.IsCustomerSpecific;
        // Unlike the formula project page, the customer is locked regardless of copy method.
        var isCustomerReadonly = true;
        // The template is fetched again on every reinitialization, so a changed ProjectTemplateId
        // is picked up.
        var template = await ApiClient.Get<RecipeProjectTemplate>(CopyContext.TargetEntity.ProjectTemplateId);
        FormulaProjectIntermediate = new RecipeMultiblendIntermediateViewModel(CopyContext.TargetEntity,
            template, _isCustomerSpecific, isCustomerReadonly, _customerFilter);
        
        await FormulaProjectIntermediate.Initialize();

        IsParametersVisible = FormulaProjectIntermediate.IntermediateParameterGridViewModel.ParameterGridVisible;
    }

    public override async Task OnActivated()
    {
        // Precondition: an earlier page must assign the recipe project template.
        if (CopyContext.TargetEntity.RecipeProjectTemplate == null)
        {
            throw new InvalidOperationException(
                "RecipeProjectTemplate should be set before FormulaProjectIntermediate can be shown");
        }

        // Same rebuild rule as the formula project page: a missing view model or a different
        // target entity triggers reinitialization.
        if (FormulaProjectIntermediate?.Entity?.Id != CopyContext.TargetEntity.Id)
        {
            await InitializeIntermediateViewModel();
        }

        if (HasPendingChanges && FormulaProjectIntermediate != null)
        {
            // Points the ProjectTemplateId foreign key at TemplateId. Then, in order, copies the
            // template data into the multiblend (true flag) and arranges its parameter values by
            // that template, both executed on the target entity before refreshing.
            var response = await ExecuteFunction(NorrorelApiFunction.SetForeignKey, CopyContext.TargetEntity, new FunctionArgument { String = "ProjectTemplateId", Int = CopyContext.TargetEntity.TemplateId });

            await this.ChainFunction(ApiFunction.CopyTemplateDataInNewMultiblend, new FunctionArgument().WithBool(true))
                .ChainFunction(ApiFunction.ArrangeParameterValuesByTemplate)
                .Execute(CopyContext.TargetEntity);
            
            await FormulaProjectIntermediate.RefreshTemplate();
            IsParametersVisible = FormulaProjectIntermediate.IntermediateParameterGridViewModel.ParameterGridVisible;
        }
        HasPendingChanges = false;
    }


    /// <summary>
    /// Finishes the wizard. Field errors stop it before any copy is made and are listed through
    /// FieldErrorWizardHelper. A failed copy adds its ReasonFailure, cast to a translate token, and
    /// returns false.
    /// </summary>
    public override async Task<bool> OnFinish()
    {
        Errors.Clear();
        // Validation runs first so that FieldErrors reflects the current edits when checked below.
        await FormulaProjectIntermediate.Validate();
        if (CopyContext.TargetEntity.FieldErrors.HasErrors())
        {
            var errors = FieldErrorWizardHelper.GetErrorsToDisplay(CopyContext.TargetEntity);
            Errors.AddRange(errors);
            
            return false;
        }

        var response = await ExecuteCopy();
        if (!response.Success)
        {
            Errors.Add((NorrorelTranslateToken)response.ReasonFailure);
            return false;
        }
        
        return true;
    }
}
