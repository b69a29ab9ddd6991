/*
 * Recipe-specific GHS tab: it supplies the physical-state header form, the recipe classify
 * permission, the grid user settings and a classify command. OnInitialized must run before
 * classifying, because it builds both the command and the FormulaClassifier that GhsClassify uses.
 * Classifying fetches the consolidated composition through a shared function and keeps only rows
 * with a positive visual percentage. It passes them to the classifier, then either logs the errors
 * or fills the classification and ingredient grids. The command cannot execute when the formula
 * was opened as a Multiblend main or sub recipe.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Exess;
using Bestmix.Business.Helpers.Exess.Dto;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Helpers;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

[UseViewFrom(typeof(FormulaGhsViewModel<>))]
public class RecipeGhsViewModel : FormulaGhsViewModel<Recipe>
{
    #region Private members
    private FormulaClassifier _formulaClassifier;
    private readonly FormulaOpenedFrom _formulaOpenedFrom;
    private readonly bool _isEnabled;
    #endregion Private members

    #region Constructors
    public RecipeGhsViewModel(FormulaOpenedFrom formulaOpenedFrom)
    {
        _formulaOpenedFrom = formulaOpenedFrom;
        // Computed once here and never changed, so opening from Multiblend_SubRecipe leaves the
        // classify command permanently disabled for this instance.
        _isEnabled = _formulaOpenedFrom.IsNoneOf(FormulaOpenedFrom.Multiblend_MainRecipe, FormulaOpenedFrom.Multiblend_SubRecipe);
    }
    #endregion
    #region Public Properties
    public override bool HasClassifyPermission => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_Ghs_Classify, false);
    public override IControlUserSetting ClassificationGridUserSetting => UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Recipe_Edit_GhsClassificationGrid);
    public override IControlUserSetting IngredientsGridUserSetting => UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Recipe_Edit_GhsIngredientsGrid);
    #endregion Public Properties

    #region Overrides
    public override async Task OnInitialized()
    {
        await base.OnInitialized();

        // The base initialization runs first; the command's can-execute check only reads
        // _isEnabled.
        GhsClassifyCommand = CommandBuilder.CreateAsync(_ => GhsClassify(), _ => _isEnabled);

        // GhsClassify dereferences this field, so the command must not run before initialization
        // reaches this line.
        _formulaClassifier = new(this, ClientContext);
    }

    public override INorrorelFormContext CreateGhsHeader()
    {
        NorrorelFormContext<Recipe> formContext = new();

        // The lookup displays the entity's stored name and routes user choices through
        // SetGhsPhysicalStateName.
        formContext.AddFieldEnumLookup(BestmixToken.Field_PhysicalState, x => x.GhsPhysicalStateName, BestmixGhsPhysicalState.GetAll(), SetGhsPhysicalStateName, displayWidth: Norrorel.Framework.Enums.DisplayWidth.Quarter0_3);

        // A lambda rather than a value, so the form always reads the current Entity even if it is
        // replaced later.
        formContext.DynamicEntity = () => Entity;

        return formContext;
    }
    #endregion Overrides

    #region Private implementations
    /// <summary>
    /// The raw name is stored on the entity before the lookup; the matching enum value is returned
    /// as an already completed task.
    /// </summary>
    private Task<BestmixGhsPhysicalState> SetGhsPhysicalStateName(string arg)
    {
        Entity.GhsPhysicalStateName = arg;
        return Task.FromResult(BestmixGhsPhysicalState.GetByName(arg));
    }

    private async Task GhsClassify()
    {
        // The busy indicator covers both grids and is disposed when the method ends, including on
        // an exception.
        using var b = new BusyIndicator(this, GhsClassificationContext, GhsIngredientsContext);

        var compositionResponse = await ExecuteSharedFunction<Recipe>(SharedFunction.FormulaConsolidatedComposition, Entity);

        var compositionRowsCollection = compositionResponse.Result.Json.FromJson<ConsolidatedCompositionRowCollection>();

        // A null percentage fails the > 0 test, so the later .Value cannot throw; zero and
        // negative rows are dropped too, and ingredients without a customer get a null customer
        // code.
        var compositionValues = compositionRowsCollection.Where(x => x.VisualAmountPercentage > 0).Select(x => new ClassifyFormulaArg.CompositionValue
        {
            IngredientId = x.Ingredient.Id,
            IngredientCode = x.Ingredient.BaseCode,
            IngredientCustomerCode = x.Ingredient.HasCustomer ? x.Ingredient.Customer.Code : null,
            Percentage = x.VisualAmountPercentage!.Value
        });

        var classifyArg = new ClassifyFormulaArg(Entity, compositionValues, new ApplicationSettings(ClientContext));

        var result = await _formulaClassifier.Classify(classifyArg);

        var errors = result.ClassifyErrors.GetErrors();
        // With any error the grids and the entity are left unchanged and only the log and dialog
        // appear.
        if (errors.Any()) {
            ClassificationErrorFrontendLogHelper.WriteToLogFileAndShowOpenLogFileDialog(this, "ClassifyRecipeErrors", errors);
        }
        else
        {
            var formulaLibraryClassifications = ClassificationHelper.MapToGhsClassifications(result.FormulaLibraryIds);

            var ingredientLibraryClassifications = ClassificationHelper.MapToGhsClassificationsPerIngredient(result.IngredientLibraryIds);

            GhsClassificationRows = MapToGhsClassificationRows(formulaLibraryClassifications.EntityIds);

            GhsIngredientRows = MapToGhsIngredientRows(ingredientLibraryClassifications);

            // With a dimension selected the grids show the new result, but the entity keeps its
            // previous classifications.
            if (!WorkingDataSet.DimensionId.HasValue)
            {
                Entity.GhsClassifications = formulaLibraryClassifications;
                Entity.GhsClassificationsPerIngredient = ingredientLibraryClassifications;
            }
            
            // Warnings go silently to a log file named with the local time; unlike errors, no
            // dialog is shown.
            if(result.ClassifyErrors.ExessWarnings is not null)
                File.WriteAllLines(LogFileHelper.GetLogFilePath("ClassifyRecipeWarnings", NorrorelDateTime.UtcNow.ToLocalTime()), result.ClassifyErrors.ExessWarnings);
        }
    }

    #endregion
}
