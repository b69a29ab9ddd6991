/*
 * Wizard finishing page listing the formulas included in a formula project being copied, one grid
 * row per formula, with a checkbox deciding whether they are copied too. OnInitialized turns the
 * checkbox off and locks it when the copy context has no formulas. OnActivated rebuilds rows, the
 * checkbox form, one validator per row and the grid, in that order. OnFinish checks row validity
 * and domain-key uniqueness, runs the equation for ration projects when allowed, and sends the
 * copy to one of two API functions chosen by copy method and customer change. Cleanup disposes the
 * validators.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Validation;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Dtos.Copy;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.FunctionArguments.FormulaProjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Helpers;
using System.Linq.Expressions;
using Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Wizard.Copy.FormulaProjects;

public class UpdateFormulaProjectFormulasViewModel<TFormulaProject, TFormula, TListFormulaTemplate> : WizardPageViewModelBase, IWizardFinisher
    where TFormulaProject : FormulaProject, new()
    where TFormula : Formula, new()
    where TListFormulaTemplate : class, IListFormulaTemplate
{
    /// <summary>
    /// One validator per copied row, in row order; recreated on every activation and disposed in
    /// Cleanup.
    /// </summary>
    private List<IValidator<TFormula>> _validators;

    /// <summary>
    /// Expression from a row to its list formula template, passed to the grid helper on every grid
    /// rebuild.
    /// </summary>
    private readonly Expression<Func<CopyMultipleRow<TFormula>, TListFormulaTemplate>> _templatePath;
    private readonly NorrorelFilter<ListCustomer> _customerFilter;

    private FormulaProjectCopyContext<TFormulaProject, TFormula> _copyContext;

    public FormulaProjectCopyContext<TFormulaProject, TFormula> CopyContext
    {
        get => _copyContext;
        set
        {
            if (Equals(_copyContext, value))
                return;

            _copyContext = value;

            // ReSharper disable once ExplicitCallerInfoArgument
            OnPropertyChanged(nameof(FinishButtonText));
            OnPropertyChanged(nameof(CopyContext));
        }
    }
    
    /// <summary>
    /// Resolved from TFormula, so the page title and checkbox label follow the formula type, not
    /// the project type.
    /// </summary>
    public NorrorelDomainType DomainType => NorrorelDomainType.GetByType<TFormula>();

    public override NorrorelTranslateToken DisplayToken => DomainType.TranslateTokenPlural;
    
    private CopyMultipleHelper _copyMultipleHelper;
    public CopyMultipleHelper CopyMultipleHelper
    {
        get => _copyMultipleHelper;
        set
        {
            if (Equals(_copyMultipleHelper, value))
                return;

            _copyMultipleHelper = value;
            OnPropertyChanged();
        }
    }
    
    private NorrorelFormContext<UpdateFormulaProjectFormulasViewModel<TFormulaProject, TFormula, TListFormulaTemplate>> _formContext;
    public NorrorelFormContext<UpdateFormulaProjectFormulasViewModel<TFormulaProject, TFormula, TListFormulaTemplate>> FormContext
    {
        get => _formContext;
        set
        {
            if (Equals(_formContext, value))
                return;

            _formContext = value;
            OnPropertyChanged();
        }
    }
    
    private NorrorelGridContext<CopyMultipleRow<TFormula>> _gridContext;
    public NorrorelGridContext<CopyMultipleRow<TFormula>> GridContext
    {
        get => _gridContext;
        set
        {
            if (Equals(_gridContext, value))
                return;

            _gridContext = value;
            OnPropertyChanged();
        }
    }

    private List<CopyMultipleRow<TFormula>> _copiedEntities;

    public List<CopyMultipleRow<TFormula>> CopiedEntities
    {
        get => _copiedEntities;
        set
        {
            if (Equals(_copiedEntities, value))
                return;

            _copiedEntities = value;
            OnPropertyChanged();
        }
    }
    
    private List<string> _domainKeys = [];
    public List<string> DomainKeys
    {
        get => _domainKeys;
        set
        {
            if (Equals(_domainKeys, value))
                return;

            _domainKeys = value;
            OnPropertyChanged();
        }
    }
    
    /// <summary>
    /// Defaults to copying; OnInitialized switches it off when there are no formulas.
    /// </summary>
    private bool _copyFormulas = true;
    public bool CopyFormulas
    {
        get => _copyFormulas;
        set
        {
            if (_copyFormulas == value)
                return;

            _copyFormulas = value;
            OnPropertyChanged();
        }
    }
    
    /// <summary>
    /// Read by the checkbox through the dynamic read-only binding set in CreateFormContext.
    /// </summary>
    private bool _copyFormulasIsReadOnly;
    public bool CopyFormulasIsReadOnly
    {
        get => _copyFormulasIsReadOnly;
        set
        {
            if (_copyFormulasIsReadOnly == value)
                return;

            _copyFormulasIsReadOnly = value;
            OnPropertyChanged();
        }
    }

    public UpdateFormulaProjectFormulasViewModel(
        FormulaProjectCopyContext<TFormulaProject, TFormula> copyContext, 
        Expression<Func<CopyMultipleRow<TFormula>, TListFormulaTemplate>> templatePath,
        NorrorelFilter<ListCustomer> customerFilter)
    {
        // Set through the property so change notifications fire; the header uses DisplayToken,
        // which depends only on TFormula.
        CopyContext = copyContext;
        Header = BestmixToken.UiLabel_Included.WithParamsToLower(DisplayToken);

        _templatePath = templatePath;
        _customerFilter = customerFilter;
    }
    
    public override async Task OnInitialized()
    {
        await base.OnInitialized();

        // With a null or empty formula set, copying is disabled and the checkbox locked so it
        // cannot be turned back on.
        if (CopyContext.Formulas.IsNullOrEmpty())
        {
            CopyFormulas = false;
            CopyFormulasIsReadOnly = true;
        }

        // Created once per initialization and reused by every later grid rebuild.
        CopyMultipleHelper = new CopyMultipleHelper(this);
    }
    
    public override async Task OnActivated()
    {
        await base.OnActivated();

        // Order matters: validators subscribe to the rows' entities, so rows must exist first, and
        // validation runs before the grid is created so each row's validity is already updated.
        await CreateRows();
        FormContext = CreateFormContext(); // Context of form fields outside of grid.
        _validators = CreateValidators(CopiedEntities);
        await ValidateFormulas();
        GridContext = await CreateGridContext();
    }
    
    private NorrorelFormContext<UpdateFormulaProjectFormulasViewModel<TFormulaProject, TFormula, TListFormulaTemplate>> CreateFormContext()
    {
        var formContext = new NorrorelFormContext<UpdateFormulaProjectFormulasViewModel<TFormulaProject, TFormula, TListFormulaTemplate>>();
            
        // Bound to CopyFormulas; toggling it calls OnCopyRecipesEdited, which also rebuilds the
        // grid.
        var checkboxCopyFormulas = formContext.AddFieldCheckBox(
            BestmixToken.Field_CopyFormulas.WithParamsToLower(DomainType.TranslateTokenPlural),
            x => x.CopyFormulas,
            OnCopyRecipesEdited);
        checkboxCopyFormulas.WithDynamicIsReadOnly(() => CopyFormulasIsReadOnly);

        // The form's entity is this page, so the field expression reads CopyFormulas from this
        // instance.
        formContext.Entity = this;

        return formContext;
    }

    public async Task<NorrorelGridContext<CopyMultipleRow<TFormula>>> CreateGridContext()
    {
        // When copying is off the grid gets an empty list and shows no rows. The customer column
        // is editable only when the method is not CopyToNew and the context doesn't lock the
        // customer; for example CopyToNewCustomerSpecific with CustomerIsReadOnly false gives an
        // editable customer.
        if (CopyFormulas)
        {
            return await CopyMultipleHelper.CreateFormulaGridContext<TFormula, TListFormulaTemplate>(
                () => CopiedEntities,
                _templatePath, _customerFilter,
                customerIsEditable: CopyContext.CopyMethod != CopyMethod.CopyToNew && !CopyContext.CustomerIsReadOnly, copyMethod: CopyContext.CopyMethod, isAutoGenerateCodeSet: false);
        }
        
        return await CopyMultipleHelper.CreateFormulaGridContext<TFormula, TListFormulaTemplate>(
            () => new List<CopyMultipleRow<TFormula>>(), 
            _templatePath, _customerFilter,
            customerIsEditable: CopyContext.CopyMethod != CopyMethod.CopyToNew && !CopyContext.CustomerIsReadOnly, copyMethod: CopyContext.CopyMethod, isAutoGenerateCodeSet: false);
    }
    
    private Task CreateRows()
    {
        // A fresh list on each activation keeps rows from being added twice; each entry of
        // Formulas becomes one row whose key is also stored as SourceEntityId.
        CopiedEntities = [];
        
        foreach (var formula in CopyContext.Formulas)
        {
            var row = new CopyMultipleRow<TFormula>(Permissions, formula.Value, formula.Key)
            {
                SourceEntityId = formula.Key
            };

            CopiedEntities.Add(row);
        }

        // The work is synchronous, so a completed task is returned.
        return Task.CompletedTask;
    }

    protected List<IValidator<TFormula>> CreateValidators(IList<CopyMultipleRow<TFormula>> rows)
    {
        var validators = new List<IValidator<TFormula>>();
        foreach (var row in rows)
        {
            // Each validator gets the default rules and subscribes to its own row's entity; the
            // handler captures that iteration's row, so after each validation only that row
            // refreshes its validity.
            var validator = new Validator<TFormula>(this)
                .AddDefaultRules();
            validators.Add(validator);

            validator.Subscribe(row.Entity);
            
            validator.EntityValidated += (_, _, _) => { row.UpdateValidity(); };
        }
        return validators;
    }
    
    private async Task OnCopyRecipesEdited(bool canCopyRecipes)
    {
        CopyFormulas = canCopyRecipes;
        
        if (canCopyRecipes)
        {
            // Every column except the customer column follows the checkbox; the customer column
            // keeps the editability chosen in CreateGridContext.
            foreach (var gridField in GridContext.GridFields.Where(x => x.HeaderTokenName != BestmixToken.Field_Customer.Name))
            {
                gridField.IsEditable = true;
            }
            
            // Turning copying back on revalidates, replacing the forced validity set when it was
            // turned off.
            await ValidateFormulas();
        }
        else
        {
            foreach (var gridField in GridContext.GridFields.Where(x => x.HeaderTokenName != BestmixToken.Field_Customer.Name))
            {
                gridField.IsEditable = false;
            }

            // With copying off every row is forced valid, so OnFinish's validity gate lets them
            // through.
            foreach (var copiedEntity in CopiedEntities)
            {
                copiedEntity.IsValid = true; // Override this, since copied entities stand alone without the formulaproject.
            }
        }
        
        // Rebuilt so the grid shows the rows or an empty list to match the new setting.
        GridContext = await CreateGridContext();
    }
    
    public async Task<bool> OnFinish()
    {
        Errors.Clear();
        // Without copying, no validation runs and the forced validity from OnCopyRecipesEdited
        // stays.
        if (CopyFormulas)
            await ValidateFormulas();
        
        if (CopiedEntities.Any(x => !x.IsValid))
        {
            // Once any row is invalid, every row is checked and the first failing one ends the
            // finish.
            foreach (var copiedEntity in CopiedEntities)
            {
                // A row passes only if its errors, if any, are all uniqueness errors and the user
                // may update it, and, when copying, it has no uniqueness error at all. For
                // example, a row whose only error is CombinationNotUnique passes with copying off
                // but fails with it on; a row with any other error always fails.
                if (!copiedEntity.Entity.FieldErrors.Any(x => x.ErrorTokenName != NorrorelTranslateToken.CombinationNotUnique.Name) && Permissions.HasDataPermission(copiedEntity.Entity, EntityPermission.Update, false))
                {
                    if (!CopyFormulas || !copiedEntity.Entity.FieldErrors.Any(x => x.ErrorTokenName == NorrorelTranslateToken.CombinationNotUnique.Name))
                        continue;
                }
                
                Errors.Add(BestmixToken.UILabel_FillInRequiredFields);
                return false;
            }
        }
        
        // Duplicate domain keys among the rows are looked for here; the check below rejects rows
        // whose IsDomainKeyValid is false, but only when formulas are copied.
        CopiedEntities.FindDomainKeyDuplicates();

        if (CopyFormulas)
        {
            if (CopiedEntities.Any(x => !x.IsDomainKeyValid))
            {
                Errors.Add(NorrorelTranslateToken.CombinationNotUnique);
                return false;
            }
        }
        
        // Only ration projects consider the equation; a missing or null user setting counts as
        // false.
        if (typeof(TFormulaProject) == typeof(RationProject))
        {
            string settingKey = UserSettingKey.UserSettingsRationProject_AutomaticEquation.Name;
            bool canAutomaticRunEquation = await CanAutomaticRunEquation<RationProjectTemplate>(settingKey, false, CopyContext.TargetEntity);
            // Runs on the target entity with its template's equation id, before the copy is
            // executed.
            if (canAutomaticRunEquation)
                await ExecuteFunction(ApiFunction.ExecuteEquation, CopyContext.TargetEntity, new FunctionArgument().WithInt(CopyContext.TargetEntity.FormulaProjectTemplate.EquationId));
        }
        
        // OnFinish reports success once the copy call has returned, whatever its response.
        await ExecuteCopy();
        return true;
    }
    
    private async Task<FunctionResponse> ExecuteCopy()
    {
        // The argument carries all rows, the source project's id and the CopyFormulas flag, so
        // rows are sent even when copying is off.
        var copyCopiedEntities = new FormulaProjectCopyArg<TFormula>(CopiedEntities, CopyContext.SourceEntity.Id, CopyFormulas);

        // CopyToNew, or customer-specific with an unchanged customer, goes to the ToNew function;
        // customer-specific with a changed customer goes to the ToSpecific function; any other
        // method, such as SaveAs, reaches the throw. The bool tells whether the target is a recipe
        // project.
        if (CopyContext.CopyMethod == CopyMethod.CopyToNew || (CopyContext.CopyMethod == CopyMethod.CopyToNewCustomerSpecific && !CopyContext.CustomerHasChanged))
        {
            return await ExecuteFunction(ApiFunction.ProjectCopyIncludedFormulasToNew, CopyContext.TargetEntity,
                new FunctionArgument()
                    .WithBool(CopyContext.TargetEntity is RecipeProject)
                    .WithJsonObject(copyCopiedEntities));
        }
        
        if (CopyContext.CopyMethod == CopyMethod.CopyToNewCustomerSpecific && CopyContext.CustomerHasChanged)
        {
            return await ExecuteFunction(ApiFunction.ProjectCopyIncludedFormulasToSpecific, CopyContext.TargetEntity,
                new FunctionArgument()
                    .WithBool(CopyContext.TargetEntity is RecipeProject)
                    .WithJsonObject(copyCopiedEntities));
        }
        
        throw new NotImplementedException($"{nameof(CopyContext.CopyMethod)} - {nameof(CopyContext.CustomerHasChanged)}: {CopyContext.CustomerHasChanged}.");
    }
    
    private async Task ValidateFormulas()
    {
        // Validates each validator's subscribed entity in turn; results reach the rows through
        // their EntityValidated handlers.
        foreach (var validator in _validators)
        {
            await validator.Validate(validator.SubscriptionEntity);
        }
    }

    private async Task<bool> CanRunEquation<TFormulaProjectTemplate>(TFormulaProject entity)
        where TFormulaProjectTemplate : FormulaProjectTemplate
    {
        // Requires read permission on the project, an equation id on its template, and an equation
        // on the fetched template that is not blocked by security. A missing template or equation
        // counts as not blocked.
        bool hasAccessRead = Permissions.HasDataPermission(entity, EntityPermission.Read, false);
        var formulaProjectTemplate = await ApiClient.Get<TFormulaProjectTemplate>(entity.FormulaProjectTemplate.Id);
        bool canRunEquation = hasAccessRead && formulaProjectTemplate?.Equation?.BlockedBySecurity != true;
        
        return entity.FormulaProjectTemplate is { EquationId: not null } && canRunEquation;
    }

    private async Task<bool> CanAutomaticRunEquation<TFormulaProjectTemplate>(string settingKey, bool defaultSettingValue, TFormulaProject entity)
        where TFormulaProjectTemplate : FormulaProjectTemplate
    {
        // The setting is stored as a JSON bool. The more costly permission and template check runs
        // only when a parameter value changed in the copy context and the setting allows
        // auto-running.
        bool shouldAutoRunEquation = UserSettingsService.Data.GetValueForKey(settingKey)
            .FromJson<bool?>() ?? defaultSettingValue;

        bool canAutoRunEquation = CopyContext.ParameterValueChanged && shouldAutoRunEquation;
        if (canAutoRunEquation)
            canAutoRunEquation = await CanRunEquation<TFormulaProjectTemplate>(entity);
        

        return canAutoRunEquation;
    }
    
    public override Task Cleanup()
    {
        _validators.ForEach(x => x.Dispose());
        return base.Cleanup();
    }

    #region IWizardFinisher

    public NorrorelTranslateToken GoToFinishButtonText => DisplayToken;
    
    /// <summary>
    /// SaveAs and SaveAsCustomerSpecific show Save; every other method shows Copy.
    /// </summary>
    public NorrorelTranslateToken FinishButtonText => CopyContext.CopyMethod.IsIn(CopyMethod.SaveAs, CopyMethod.SaveAsCustomerSpecific) ? NorrorelTranslateToken.Button_Save : BestmixToken.UiLabel_Copy;

    public bool FinishFast => false;

    #endregion
}
