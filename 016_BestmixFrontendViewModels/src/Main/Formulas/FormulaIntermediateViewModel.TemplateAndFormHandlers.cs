/*
 * Provides the template handling and form-field change handlers for the intermediate formula
 * screen. Most handlers pass the new value to a shared function that runs against Entity, often
 * with the automatic evaluation and financial equation flags. RefreshTemplate reloads
 * FormulaTemplate, applies it to the form context and the parameter grid, then replaces the
 * validator so validation follows the new template. The reference-nutrient handlers keep the value
 * field's unit token and decimals in line with the selected nutrient. All of these methods share
 * Entity, FormulaTemplate and _validator.
 */
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Norrorel.Framework.Tracking;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ListObjects;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Bestmix.Domain.Blobs.Customer;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.FunctionArguments;
using Bestmix.Domain.FunctionArguments.EntityLocks;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Frontend.ViewModels.Builders;
using Formula = Bestmix.Domain.DomainObjects.Formulas.Formula;
using Bestmix.Domain.NorrorelEnums.FormFieldKeys;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.ApiFunctions;
using Recipe = Bestmix.Domain.DomainObjects.Formulas.Recipe;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Frontend.ViewModels.Common;
using Bestmix.Frontend.ViewModels.Helpers;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Helpers;
using Bestmix.Domain;
using Norrorel.Framework.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

public partial class FormulaIntermediateViewModel<TFormula> : ViewModelBase, IHasEntity<TFormula>, IHasEntityWithPermissionVersion where TFormula : Formula
{
    private void SetVisualValues()
    {
        // Only recipes carry the visual fields; all other formula types are left unchanged.
        if (Entity is Recipe recipe)
        {
            // Rates are stored as fractions and shown as percentages, so 0.125 is shown as 12.5.
            recipe.VisualInclusionRate = recipe.InclusionRate * 100;
            recipe.VisualInclusionRateDM = recipe.InclusionRateDM * 100;
            // When the entity has no swing period, the default from _wds is shown.
            recipe.VisualSwingPeriod = Entity.SwingPeriod ?? _wds.SwingPeriod;
        }
    }

    public async Task RefreshTemplate()
    {
        // The template has to load first, because both apply steps below read FormulaTemplate.
        await LoadTemplate();
        ApplyTemplateToFormContext(FormContext!);
        // An InvalidOperationException from the grid is tracked and swallowed, so the validator is
        // still rebuilt after the form has been updated.
        try
        {
            IntermediateParameterGridViewModel!.ApplyTemplateToGridContext(FormulaTemplate);
        } catch(InvalidOperationException ex)
        {
            NorrorelTracker.TrackException(ex);
        }
        // The old validator is disposed before a new one subscribes, and field errors are cleared
        // so errors from the old template's rules do not stay behind.
        _validator!.Dispose();
        Entity.FieldErrors.Clear();
        _validator = CreateValidator();
        _validator.Subscribe(Entity);
    }

    private async Task LoadTemplate()
    {
        var obj = Entity.GetTemplateTypedId();
        // The API result is cast directly, so any object that is not a FormulaTemplate throws
        // here.
        FormulaTemplate = (FormulaTemplate)await ViewModel.ApiClient.Get(obj.DomainType.DomainObjectType, obj.Id);
    }

    public Task Validate()
    {
        // Requires a validator, which RefreshTemplate replaces; the returned task is the
        // validator's own.
        return _validator!.Validate(Entity);
    }

    private void SetSwingPeriod(int? swingPeriodInDays, RecipeBase recipeBase)
    {
        recipeBase.SwingPeriod = swingPeriodInDays;
        // A cleared swing period is stored as null, but the visible value falls back to the
        // default from _wds.
        if (swingPeriodInDays == null)
        {
            recipeBase.VisualSwingPeriod = _wds.SwingPeriod;
        }
    }
    
    private NorrorelFilter<ListRecipe> FilterCompoundRecipes(Formula recipe)
    {
        // Matches recipes for the base or the formula's specific customer; the AND below limits
        // them to the percentual recipe subtype.
        var customOrSpecific = CommonFilters.CreateBaseAndSpecificCustomerFilter<ListRecipe>(recipe, true);
        var percentage =
            new NorrorelFilter<Recipe>(x => x.DomainSubTypeName, NorrorelFilterOperator.Equals,
                BestmixRecipeSubType.PercentualRecipe.Name);

        return new(NorrorelBooleanOperator.And, customOrSpecific, percentage);
    }
    

    private Task SetCompositionStateInc(BestmixFormulaCompositionState compositionState)
    {
        // The entity's own typed id is passed as a one-element list together with the new state.
        return ExecuteSharedFunction<TFormula>(SharedFunction.FormulaSetCompositionStateInc, Entity, new FunctionArgument().WithTypedIdList([Entity.GetTypedId()]).WithEnum(compositionState));
    }
    
    private Task SetWhenUsedInMultiblend(BestmixMultiblendOptimizationType optimizationType)
    {
        return ExecuteSharedFunction<TFormula>(SharedFunction.RecipeSetWhenUsedInMultiblend, Entity, new FunctionArgument().WithEnum(optimizationType));
    }

    private Task SetInclusionRate(double? arg)
    {
        return ExecuteSharedFunction<TFormula>(SharedFunction.FormulaSetInclusionRate, Entity, new FunctionArgument().WithDouble(arg).WithBool(false));
    }

    private Task SetVisualFeedingRate(BestmixFormulaFeedingRateType type, double? value)
    {
        return ExecuteSharedFunction<TFormula>(SharedFunction.FormulaSetFeedingRate, Entity,
            new FormulaSetFeedingRateArgs(type, value));
    }

    private async Task LocationChanged(string location)
    {
        // Nothing is sent when there is no entity or the location has not changed, which avoids a
        // needless shared-function call.
        if (Entity is null || Entity.LocationCode == location) return;
        await ViewModel.ExecuteSharedFunction<TFormula>(SharedFunction.SetLocation, Entity,
            new FunctionArgument().WithString(location));
    }

    private async Task AnimalGroupChanged(string animalGroup)
    {
        // Same guard as the location change: an unchanged animal group triggers no call.
        if (Entity is null || Entity.AnimalGroupCode == animalGroup) return;

        await ViewModel.ExecuteSharedFunction<TFormula>(SharedFunction.SetAnimalGroup, Entity,
            new FunctionArgument().WithString(animalGroup));
    }
    
    private Task AnimalTypeChanged(ListAnimalType animalType)
    {
        // A cleared selection passes a null id, which clears the animal type.
        return ExecuteSharedFunction<TFormula>(SharedFunction.SetForeignKey, Entity,
            new FunctionArgument().WithString(nameof(Formula.AnimalTypeId)).WithInt(animalType?.Id));
    }

    private void SetReferenceNutrientValueFormatting(INorrorelFormContext<TFormula> context)
    {
        var refNutrField = context.GetField(x => x.ReferenceNutrient);
        var refNutVal = context.GetField(x => x.VisualReferenceNutrientValue);
        // If the form lacks either field, no formatting is applied.
        if (refNutrField == null || refNutVal == null)
        {
            return;
        }

        // Clearing the nutrient while a value remains also clears the value, so no value is left
        // without a nutrient.
        if (refNutrField.FieldValue == null && refNutVal.FieldValue != null)
        {
            ((Formula) Entity).VisualReferenceNutrientValue = null;
        }

        // The unit token and decimals come from the nutrient's formatter; without a formatter both
        // become null.
        refNutVal.PostfixToken = ((Formula) Entity).ReferenceNutrientDisplayFormatter?.WeightBaseUnit?.DescriptionOrNoDescription.AsToken();
        refNutVal.NumberOfDecimals = ((Formula) Entity).ReferenceNutrientDisplayFormatter?.WeightBaseNumberOfDecimals;
        
        // An invalid nutrient/value combination switches off optimizing the minimum price per
        // reference nutrient.
        if (((Formula) Entity).HasInvalidReferenceNutrientAndValue)
        {
            ((Formula) Entity).OptimizeMinPricePerRefNutr = false;
        }
    }

    private Task SetProductionCost(double? arg)
    {
        // Each financial setter passes AutomaticRunFinancialEquation with the value, so the same
        // flag applies to production cost, margin and both added costs.
        return ViewModel.ExecuteSharedFunction<TFormula>(SharedFunction.FormulaSetProductionCost, Entity,
            new FunctionArgument().WithDouble(arg).WithBool(AutomaticRunFinancialEquation));
    }

    private Task SetMargin(double? arg)
    {
        return ViewModel.ExecuteSharedFunction<TFormula>(SharedFunction.FormulaSetMargin, Entity,
            new FunctionArgument().WithDouble(arg).WithBool(AutomaticRunFinancialEquation));
    }

    private Task SetAddedCost(double? arg)
    {
        return ViewModel.ExecuteSharedFunction<TFormula>(SharedFunction.FormulaSetAddedCost, Entity,
            new FunctionArgument().WithDouble(arg).WithBool(AutomaticRunFinancialEquation));
    }

    private Task SetAddedCostConcentrate(double? arg)
    {
        return ViewModel.ExecuteSharedFunction<TFormula>(SharedFunction.FormulaSetAddedCostConcentrate, Entity,
            new FunctionArgument().WithDouble(arg).WithBool(AutomaticRunFinancialEquation));
    }

    private NorrorelFormContext<TFormula> ApplyTemplateToFormContext(NorrorelFormContext<TFormula> formContext)
    {
        // Builds the settings for a new entity from the template's intermediate screen settings
        // and the template's domain type.
        List<NorrorelFormTemplateSetting> formSettings = TemplateSettingsHelper.GetFormTemplateSettingsForNew<FormulaFormFieldKey>(FormulaTemplate.TemplateSettings.IntermediateScreenSettings, FormulaTemplate.ForDomainType)!;

        // For customer-specific formulas, the customer field is forced to be available and
        // mandatory; First throws if the settings have no customer entry.
        if (_isCustomerSpecific)
        {
            formSettings.First(x => x.FieldKeyName == FormulaFormFieldKey.Customer.Name).IsAvailable = true;
            formSettings.First(x => x.FieldKeyName == FormulaFormFieldKey.Customer.Name).IsMandatory = true;
        }

        // True only when a version-information setting exists and is mandatory; a missing setting
        // counts as not required.
        IsVersionInformationRequiredByTemplate = formSettings.FirstOrDefault(x => x.FieldKeyName == FormulaFormFieldKey.VersionInformation.Name)?.IsMandatory == true;

        // With a null context the settings and the version flag are still computed, and null is
        // returned.
        formContext?.ApplyTemplateSettings(formSettings);
        return formContext!;
    }

    private Task SetEvaporationMethod(BestmixFormulaEvaporationMethod evaporationMethod)
    {
        // The evaporation setters pass the method name or value together with both automatic-run
        // flags and _isCalledFromCopy.
        return ExecuteSharedFunction<TFormula>(SharedFunction.FormulaSetEvaporationMethod, Entity,
            new FormulaSetEvaporationMethodArg(((NorrorelEnum)evaporationMethod).Name, AutomaticRunEvaluationEquation, AutomaticRunFinancialEquation, _isCalledFromCopy));
    }

    private Task SetEvaporation(double? arg)
    {
        return ExecuteSharedFunction<TFormula>(SharedFunction.FormulaSetEvaporation, Entity,
            new FormulaSetEvaporationArg(arg, AutomaticRunEvaluationEquation, AutomaticRunFinancialEquation, _isCalledFromCopy));
    }
    private Task SetEvaporationTill(double? arg)
    {
        return ExecuteSharedFunction<TFormula>(SharedFunction.FormulaSetEvaporationTill, Entity,
            new FormulaSetEvaporationArg(arg, AutomaticRunEvaluationEquation, AutomaticRunFinancialEquation, _isCalledFromCopy));
    }

    private async Task FetchAllowedLivestockStages()
    {
        // A CustomerId of -1 loads every livestock stage the user may read, 0 returns without
        // changing AllowedLivestockStages, and any other id uses that customer's selection.
        if (((Formula)Entity).CustomerId != -1)
        {
            if (((Formula)Entity).CustomerId == 0)
            {
                return;
            }

            var result = await ExecuteFunction(ApiFunction.GetCustomer, new Customer(), new FunctionArgument().WithInt(((Formula)Entity).CustomerId))!;
            var customer = result.Result.Json.FromJson<Customer>()!;
            // Only stages in the customer's livestock selection that the user may read are kept.
            AllowedLivestockStages = customer.LivestockData.LivestockStageSelection
                .Select(ls => ls.LivestockStage).Where(lls => lls.HasReadPermission).ToList();
        }
        else
        {
            // Without a specific customer, the API filter on HasReadPermission limits the list to
            // readable stages.
            var stages = await ApiClient.GetListObjects<ListLivestockStage>(ApiFilter.ForField(nameof(ListLivestockStage.HasReadPermission), true));
            AllowedLivestockStages = stages.ToList();
        }
    }

    private async Task SetReferenceNutrientAndApplyFormatting(int? refNutrientId, INorrorelFormContext<TFormula> ctx)
    {
        // The nutrient is set first, so the formatting below reads the formatter of the new
        // nutrient.
        await ViewModel.ExecuteSharedFunction<TFormula>(SharedFunction.SetReferenceNutrient, Entity,
            new FunctionArgument().WithInt(refNutrientId));
        SetReferenceNutrientValueFormatting(ctx);
    }

    protected override async Task OnCleanup()
    {
        // Base cleanup runs first, and then the validator is disposed.
        await base.OnCleanup();
        _validator!.Dispose();
    }
}
