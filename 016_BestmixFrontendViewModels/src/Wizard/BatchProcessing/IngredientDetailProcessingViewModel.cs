/*
 * Sets up a batch-processing wizard step for ingredient detail rows. It supplies the
 * ingredient-detail server functions to the base class, turns off the navigation grid and builds
 * the processing grid lazily, caching it until a refresh is asked for. The grid shows read-only
 * ingredient columns. Editable lookups for template, analysis base, price base and equation appear
 * only when the matching configuration setting is on. Each lookup edit sends an argument that
 * fills only its own field through SetValueBatchProcessing. Save runs the base save inside an
 * audit session opened for the ingredients of the current rows.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.FunctionArguments.BatchProcessing;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Helpers.AuditTrail;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessing;

[UseViewFrom(typeof(BatchProcessingBaseViewModel<>))]
public class IngredientDetailProcessingViewModel
    : BatchProcessingBaseViewModel<BatchProcessingIngredientDetailRow>
{
    /// <summary>
    /// Cached processing grid; null means the next SetProcessingGridContext call builds it again.
    /// </summary>
    private INorrorelGridContext _ingredientProcessingGridContext;
    /// <summary>
    /// Created once in the constructor and shared by every Save call.
    /// </summary>
    private readonly AuditSessionHelper _auditSessionHelper;

    /// <summary>
    /// These overrides give the base class the ingredient-detail functions for calculating rows,
    /// executing the batch and setting single values.
    /// </summary>
    protected override NorrorelApiFunction CalculateBatchProcessingRows => ApiFunction.CalculateBatchProcessingIngredientDetailRows;
    protected override NorrorelApiFunction ExecuteBatchProcessing => ApiFunction.ExecuteBatchProcessingIngredientDetail;
    protected override NorrorelApiFunction SetBatchProcessingValue => ApiFunction.SetIngredientDetailValueBatchProcessing;

    public IngredientDetailProcessingViewModel(
        ISharedConfiguration sharedState,
        NorrorelUserSettingKey processingUserSettingKey)
        : base(sharedState)
    {
        ProcessingUserSettingKey = processingUserSettingKey;
        // Matches SetNavigationGridContext returning null, since this step has no navigation grid.
        HasNavigationGrid = false;
        // Builds the helper from the base's ApiClient and ClientContext, so both must already be
        // set when the base constructor finishes.
        _auditSessionHelper = new AuditSessionHelper(ApiClient, new ApplicationSettings(ClientContext));
    }

    protected override INorrorelGridContext SetNavigationGridContext(bool refreshData)
    {
        return null;
    }

    protected override async Task<INorrorelGridContext> SetProcessingGridContext(bool refreshData)
    {
        await Task.FromResult(true);

        // A refresh discards the cache, so the whole grid is rebuilt, including the template and
        // equation lists fetched from the API.
        if (refreshData)
        {
            _ingredientProcessingGridContext = null;
        }

        if (_ingredientProcessingGridContext == null)
        {
            await CreateIngredientProcessingGridContext();
        }

        return _ingredientProcessingGridContext;
    }

    public override async Task<bool> Save()
    {
        // Opens the session with the IngredientId of every processing row before the base save, so
        // the changes it writes fall inside this session.
        await _auditSessionHelper.StartIngredientSession(BaseProcessingRows.Select(x => x.IngredientId));
        var saveResult = await base.Save();
        // Closes the session once the base save has returned, then passes its result through
        // unchanged.
        await _auditSessionHelper.StopSession();
        return saveResult;
    }

    private async Task CreateIngredientProcessingGridContext()
    {
        var gridContext = new NorrorelGridContext<BatchProcessingIngredientDetailRow>();
        // The first column shows no text, only the row's status image and token as a cell
        // decoration. The second decorator lambda also takes the row's NoUpdateRights.
        gridContext
            .AddFieldCalculated(NorrorelTranslateToken.Field_Result, x => x, x => string.Empty)
            .WithWidthInPixels(60)
            .WithDecorator<BatchProcessingIngredientDetailRow>(x => new NorrorelGridCellDecoration(x.CurrentRow.StatusImage, x.CurrentRow.StatusToken), x => x.NoUpdateRights);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => x.Ingredient.Folder.DisplayValue);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Ingredient.Code);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Ingredient.DescriptionText);
        // The column exists but is hidden until the user shows it.
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Ingredient.ExtendedDescriptionText).WithIsVisible(false);
        gridContext.AddFieldLabel(BestmixToken.Field_Customer, x => x.Ingredient.Customer.DescriptionOrNoDescription);
        gridContext.AddFieldLabel(BestmixToken.Field_Status, x => x.Ingredient.Status.DescriptionOrNoDescription);

        // When template changes are allowed, an editable lookup over all fetched templates
        // replaces the read-only template description label.
        if (Configuration.Settings.DoChangeTemplate)
        {
            var ingredientTemplates = await ApiClient.GetListObjects<ListIngredientTemplate>();
            gridContext.AddFieldForeignKeyLookup(this, BestmixToken.Field_Template, x => x.TemplateId, ingredientTemplates, null, _ => null, IngredientTemplateChanged);
        }
        else
        {
            gridContext.AddFieldLabel(BestmixToken.Field_Template, x => x.IngredientTemplate.DescriptionOrNoDescription);
        }

        if (Configuration.Settings.DoChangeAnalysisBase)
        {
            gridContext.AddFieldEnumLookup(BestmixToken.Field_AnalysisBase, x => x.IngredientDetailAnalysisBase, BestmixAnalysisBase.GetAll(), IngredientAnalysisBaseChanged);
        }

        if (Configuration.Settings.DoChangePriceBase)
        {
            gridContext.AddFieldEnumLookup(BestmixToken.Field_PriceBase, x => x.IngredientDetailPriceBase, BestmixPriceBase.GetAll(), IngredientPriceBaseChanged);
        }

        if (Configuration.Settings.DoChangeEquation)
        {
            // Offers only equations the user can read whose type name matches the ingredient
            // equation type.
            var equations = (await ApiClient.GetListObjects<ListEquation>())
                .Where(x => x.HasReadPermission && x.EquationTypeName == BestmixEquationType.IngredientEquation.Name)
                .ToList();
            gridContext.AddFieldForeignKeyLookup(this, BestmixToken.Field_Equation, x => x.EquationId, equations, null, _ => null, EquationChanged);
        }

        // The delegate reads BaseProcessingRows each time it runs, so the grid follows the current
        // rows rather than a copy taken at build time.
        gridContext.DynamicItems = () => BaseProcessingRows;
        // Assigned only after every column is added, so the cache never holds a half-built grid.
        _ingredientProcessingGridContext = gridContext;
    }

    /// <summary>
    /// The counter indexes the row's DisplayValues to pick the nutrient. For example, counter 2
    /// sends DisplayValues[2].NutrientId together with the analysis base name and the new value,
    /// which may be null. The third argument is always 0.
    /// </summary>
    private async Task IngredientProcessingValueEdited(RowCellValue rowcell, string analysisBaseName, int counter)
    {
        var currentRow = (BatchProcessingIngredientBaseAnalysisPerIngredientRow)rowcell.CurrentRow;
        var newValue = (double?)rowcell.CellValue;

        var setValueArg = new SetIngredientAnalysisValueBatchProcessingArg(
            currentRow.IngredientId,
            currentRow.DisplayValues[counter].NutrientId,
            0,
            analysisBaseName,
            newValue);

        await SetValueBatchProcessing(setValueArg);
    }

    /// <summary>
    /// Each change handler sends only its own field and leaves the others null, so one edit changes
    /// one property of the ingredient.
    /// </summary>
    private async Task IngredientTemplateChanged(BatchProcessingIngredientDetailRow row, ListIngredientTemplate ingredientTemplate)
    {
        var setValueArg = new SetIngredientDetailValueBatchProcessingArg(
            row.IngredientId,
            templateId: ingredientTemplate.Id,
            analysisBaseName: null,
            ingredientDetailPriceBaseName: null,
            equationId: null);

        await SetValueBatchProcessing(setValueArg);
    }

    /// <summary>
    /// Sends the analysis base by its Name rather than as the enum object.
    /// </summary>
    private async Task IngredientAnalysisBaseChanged(BatchProcessingIngredientDetailRow row, BestmixAnalysisBase analysisBaseType)
    {
        var setValueArg = new SetIngredientDetailValueBatchProcessingArg(
            row.IngredientId,
            templateId: null,
            analysisBaseName: analysisBaseType.Name,
            ingredientDetailPriceBaseName: null,
            equationId: null);

        await SetValueBatchProcessing(setValueArg);
    }

    /// <summary>
    /// For example, picking a price base sends its Name as ingredientDetailPriceBaseName, with
    /// template, analysis base and equation all null.
    /// </summary>
    private async Task IngredientPriceBaseChanged(BatchProcessingIngredientDetailRow row, BestmixPriceBase priceBaseType)
    {
        var setValueArg = new SetIngredientDetailValueBatchProcessingArg(
            row.IngredientId,
            templateId: null,
            analysisBaseName: null,
            ingredientDetailPriceBaseName: priceBaseType.Name,
            equationId: null);

        await SetValueBatchProcessing(setValueArg);
    }

    /// <summary>
    /// Sends the chosen equation's Id, the same key the lookup binds through EquationId.
    /// </summary>
    private async Task EquationChanged(BatchProcessingIngredientDetailRow row, ListEquation equation)
    {
        var setValueArg = new SetIngredientDetailValueBatchProcessingArg(
            row.IngredientId,
            templateId: null,
            analysisBaseName: null,
            ingredientDetailPriceBaseName: null,
            equationId: equation.Id);

        await SetValueBatchProcessing(setValueArg);
    }
}
