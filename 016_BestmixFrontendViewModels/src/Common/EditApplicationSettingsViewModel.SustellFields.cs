/*
 * Builds the Sustell part of the application settings form and switches field groups between
 * editable and read-only. AddSustellBaseFields adds an environment lookup, a customer id text box
 * and five lookups. AddSustellLCIAFields adds a label and two parameter lookups. Each lookup is
 * filled from a list fetched through ApiClient, and every edit is written into WorkingCopy. When
 * the environment changes, its handler calls SetSustellFieldsReadOnly, which finds fields through
 * ctx.GetField, so both Add methods must have run before the user can change the environment. The
 * UpHPrediction and MyFeedPrint methods apply the same lock-and-clear pattern to their own fields.
 */
using System.Threading.Tasks;
using Norrorel.Framework;
using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;

namespace Bestmix.Frontend.ViewModels.Common;

public sealed partial class EditApplicationSettingsViewModel : DialogViewModelBase, ICanConfirm, ICanCancel
{
  /// <summary>
  /// Adds the fields in display order and awaits five API calls one after another. Every field
  /// after the environment starts read-only when WorkingCopy.SustellEnvironment is null or empty at
  /// build time. After that, only the environment handler changes their state.
  /// </summary>
  public async Task AddSustellBaseFields(NorrorelFormContext<ApplicationSettings> ctx)
  {
    // The options come from BestmixSustellEnvironment.GetAll(). Picking a value stores it on
    // WorkingCopy before the dependent fields are updated, so the working copy and the lock state
    // stay in step.
    ctx.AddFieldEnumLookup(
      BestmixApplicationSettingKey.SustellEnvironment.TranslateToken,
      x => x.SustellEnvironment,
      BestmixSustellEnvironment.GetAll(),
      selectedItemChanged: arg =>
      {
        WorkingCopy.SustellEnvironment = arg;
        // An empty or null choice passes true, which locks the eight dependent fields and nulls
        // seven stored ids. A non-empty choice passes false, which unlocks the fields but leaves
        // any earlier cleared ids null until the user picks again.
        SetSustellFieldsReadOnly(ctx, arg.IsNullOrEmpty());
        return Task.FromResult(true);
      },
      displayWidth: DisplayWidth.Width300);

    // Edits go straight to WorkingCopy.SustellCustomerId, and input is capped at 256 characters.
    // The read-only flag here is read once from the current environment; later toggles come from
    // SetSustellFieldsReadOnly.
    ctx.AddFieldText(BestmixToken.Field_Sustell_CustomerId, x => x.SustellCustomerId, DisplayWidth.Width600, async x =>
      {
        WorkingCopy.SustellCustomerId = x;
        await Task.FromResult(true);
      })
      .WithIsReadOnly(WorkingCopy.SustellEnvironment.IsNullOrEmpty())
      .WithMaxLength(256);

    // Loads only the cross-reference tables whose DomainSubTypeName equals the ingredient table
    // type. The fetched list becomes the row source of the lookup edit context built on the next
    // line.
    var ingredientCrossReferences = await ApiClient.GetListObjects<ListCrossReferenceTable>(ApiFilter.ForField(nameof(ListCrossReferenceTable.DomainSubTypeName), BestmixCrossReferenceTableType.IngredientCrossReferenceTable));
    var ingredientCrossReferenceContext = GridContextBuilder.CreateLookupEditContext(ingredientCrossReferences);
    ctx.AddFieldLookupedit(BestmixToken.Field_Sustell_IngredientCrossReference, x => x.SustellIngredientCrossReference, ingredientCrossReferenceContext, DisplayWidth.Width300, async x =>
    {
      // The field is bound to the SustellIngredientCrossReference object, but the handler stores
      // only its Id. Clearing the selection gives a null x, so the id becomes null instead of
      // throwing.
      WorkingCopy.SustellIngredientCrossReferenceId = x?.Id;
    }).WithIsReadOnly(WorkingCopy.SustellEnvironment.IsNullOrEmpty())
      .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(BestmixImage.Connectors, BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.Field_Sustell_IngredientCrossReference), BestmixToken.UiLabel_Sustell_IngredientCrossReference, this));

    // Uses the same fetch-build-bind pattern as the ingredient lookup, filtered to the nutrient
    // table type. Each call is a separate request, so the four cross-reference lookups cost four
    // API round trips.
    var nutrientCrossReferences = await ApiClient.GetListObjects<ListCrossReferenceTable>(ApiFilter.ForField(nameof(ListCrossReferenceTable.DomainSubTypeName), BestmixCrossReferenceTableType.NutrientCrossReferenceTable));
    var nutrientCrossReferenceContext = GridContextBuilder.CreateLookupEditContext(nutrientCrossReferences);
    ctx.AddFieldLookupedit(BestmixToken.Field_Sustell_NutrientCrossReference, x => x.SustellNutrientCrossReference, nutrientCrossReferenceContext, DisplayWidth.Width300, async x =>
    {
      WorkingCopy.SustellNutrientCrossReferenceId = x?.Id;
    }).WithIsReadOnly(WorkingCopy.SustellEnvironment.IsNullOrEmpty())
      .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(BestmixImage.Connectors, BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.Field_Sustell_NutrientCrossReference), BestmixToken.UiLabel_Sustell_NutrientCrossReference, this));

    // Filtered to the origin table type. The selected item's Id goes to
    // SustellOriginCrossReferenceId.
    var originCrossReferences = await ApiClient.GetListObjects<ListCrossReferenceTable>(ApiFilter.ForField(nameof(ListCrossReferenceTable.DomainSubTypeName), BestmixCrossReferenceTableType.OriginCrossReferenceTable));
    var originCrossReferenceContext = GridContextBuilder.CreateLookupEditContext(originCrossReferences);
    ctx.AddFieldLookupedit(BestmixToken.Field_Sustell_OriginCrossReference, x => x.SustellOriginCrossReference, originCrossReferenceContext, DisplayWidth.Width300, async x =>
    {
      WorkingCopy.SustellOriginCrossReferenceId = x?.Id;
    }).WithIsReadOnly(WorkingCopy.SustellEnvironment.IsNullOrEmpty())
      .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(BestmixImage.Connectors, BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.Field_Sustell_OriginCrossReference), BestmixToken.UiLabel_Sustell_OriginCrossReference, this));

    // Filtered to the animal type table type. A null selection clears
    // SustellAnimalTypeCrossReferenceId.
    var animalTypeCrossReferences = await ApiClient.GetListObjects<ListCrossReferenceTable>(ApiFilter.ForField(nameof(ListCrossReferenceTable.DomainSubTypeName), BestmixCrossReferenceTableType.AnimalTypeCrossReferenceTable));
    var animalTypeCrossReferenceContext = GridContextBuilder.CreateLookupEditContext(animalTypeCrossReferences);
    ctx.AddFieldLookupedit(BestmixToken.Field_Sustell_AnimalTypeCrossReference, x => x.SustellAnimalTypeCrossReference, animalTypeCrossReferenceContext, DisplayWidth.Width300, async x =>
    {
      WorkingCopy.SustellAnimalTypeCrossReferenceId = x?.Id;
    }).WithIsReadOnly(WorkingCopy.SustellEnvironment.IsNullOrEmpty())
      .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(BestmixImage.Connectors, BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.Field_Sustell_AnimalTypeCrossReference), BestmixToken.UiLabel_Sustell_AnimalTypeCrossReference, this));

    // Unit systems are fetched without a filter, so the lookup offers every ListUnitSystem the API
    // returns.
    var unitSystems = await ApiClient.GetListObjects<ListUnitSystem>();
    var unitSystemContext = GridContextBuilder.CreateLookupEditContext(unitSystems);
    ctx.AddFieldLookupedit(BestmixToken.Field_Sustell_UnitSystem, x => x.SustellUnitSystem, unitSystemContext, DisplayWidth.Width300, async x =>
    {
      WorkingCopy.SustellUnitSystemId = x?.Id;
    }).WithIsReadOnly(WorkingCopy.SustellEnvironment.IsNullOrEmpty())
      .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(BestmixImage.Connectors, BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.Field_Sustell_UnitSystem), BestmixToken.UiLabel_Sustell_UnitSystem, this));
  }

  /// <summary>
  /// Adds the LCIA calculation section under a label. Its two lookups use a 25-unit indentation,
  /// which sets them visually under that label.
  /// </summary>
  public async Task AddSustellLCIAFields(NorrorelFormContext<ApplicationSettings> ctx)
  {
    ctx.AddFieldLabel(BestmixToken.Field_LCIACalculation);

    // Fetches the parameter cross-reference tables once, and both lookups below share the
    // resulting context. A single list therefore feeds both the input and the result parameter
    // choices.
    var parameterCrossReferences = await ApiClient.GetListObjects<ListCrossReferenceTable>(ApiFilter.ForField(nameof(ListCrossReferenceTable.DomainSubTypeName), BestmixCrossReferenceTableType.ParameterCrossReferenceTable));
    var parameterCrossReferenceContext = GridContextBuilder.CreateLookupEditContext(parameterCrossReferences);
    ctx.AddFieldLookupedit(BestmixToken.Field_InputParameterCrossReference, x => x.SustellInputParameterCrossReference, parameterCrossReferenceContext, DisplayWidth.Width300, async x =>
    {
      WorkingCopy.SustellInputParameterCrossReferenceId = x?.Id;
    }).WithIsReadOnly(WorkingCopy.SustellEnvironment.IsNullOrEmpty())
      .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(BestmixImage.Connectors, BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.Field_InputParameterCrossReference), BestmixToken.UiLabel_Sustell_InputParameterCrossReference, this)).WithIndentation(25);

    // Reuses parameterCrossReferenceContext from the input lookup, but writes to a separate id,
    // SustellResultParameterCrossReferenceId.
    ctx.AddFieldLookupedit(BestmixToken.Field_ResultParameterCrossReference, x => x.SustellResultParameterCrossReference, parameterCrossReferenceContext, DisplayWidth.Width300, async x =>
    {
      WorkingCopy.SustellResultParameterCrossReferenceId = x?.Id;
    }).WithIsReadOnly(WorkingCopy.SustellEnvironment.IsNullOrEmpty())
      .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(BestmixImage.Connectors, BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.Field_ResultParameterCrossReference), BestmixToken.UiLabel_Sustell_ResultParameterCrossReference, this)).WithIndentation(25);
  }

  /// <summary>
  /// Sets IsReadOnly on all eight dependent fields, including the two LCIA lookups. Every one of
  /// them must already exist in ctx.
  /// </summary>
  public void SetSustellFieldsReadOnly(NorrorelFormContext<ApplicationSettings> ctx, bool readOnly)
  {
    ctx.GetField(fieldname => fieldname.SustellIngredientCrossReference).IsReadOnly = readOnly;
    ctx.GetField(fieldname => fieldname.SustellOriginCrossReference).IsReadOnly = readOnly;
    ctx.GetField(fieldname => fieldname.SustellAnimalTypeCrossReference).IsReadOnly = readOnly;
    ctx.GetField(fieldname => fieldname.SustellUnitSystem).IsReadOnly = readOnly;
    ctx.GetField(fieldname => fieldname.SustellInputParameterCrossReference).IsReadOnly = readOnly;
    ctx.GetField(fieldname => fieldname.SustellResultParameterCrossReference).IsReadOnly = readOnly;
    ctx.GetField(fieldname => fieldname.SustellNutrientCrossReference).IsReadOnly = readOnly;
    ctx.GetField(fieldname => fieldname.SustellCustomerId).IsReadOnly = readOnly;

    // The ids are cleared only when locking. The customer id text is locked above but is not
    // cleared here, so it keeps its value. For example, emptying the environment nulls all seven
    // ids while SustellCustomerId stays unchanged.
    if (readOnly)
    {
      WorkingCopy.SustellIngredientCrossReferenceId = null;
      WorkingCopy.SustellOriginCrossReferenceId = null;
      WorkingCopy.SustellAnimalTypeCrossReferenceId = null;
      WorkingCopy.SustellUnitSystemId = null;
      WorkingCopy.SustellInputParameterCrossReferenceId = null;
      WorkingCopy.SustellResultParameterCrossReferenceId = null;
      WorkingCopy.SustellNutrientCrossReferenceId = null;
    }
  }

  /// <summary>
  /// Locks or unlocks the three UpHPrediction fields. Locking also nulls their three stored ids;
  /// unlocking leaves the values as they are.
  /// </summary>
  public void SetUpHPredictionFieldsReadOnly(NorrorelFormContext<ApplicationSettings> ctx, bool readOnly)
  {
    ctx.GetField(fieldname => fieldname.UpHPredictionNutrientCrossReference).IsReadOnly = readOnly;
    ctx.GetField(fieldname => fieldname.UpHPredictionLibraryItem).IsReadOnly = readOnly;
    ctx.GetField(fieldname => fieldname.UpHPredictionUnitSystem).IsReadOnly = readOnly;

    if (readOnly)
    {
      WorkingCopy.UpHPredictionNutrientCrossReferenceId = null;
      WorkingCopy.UpHPredictionLibraryItemId = null;
      WorkingCopy.UpHPredictionUnitSystemId = null;
    }
  }

  /// <summary>
  /// Toggles the seven MyFeedPrint fields. Unlike the Sustell customer id, the connector API key
  /// text is cleared along with the six ids when locking.
  /// </summary>
  public void SetMyFeedPrintFieldsReadOnly(NorrorelFormContext<ApplicationSettings> ctx, bool readOnly)
  {
    ctx.GetField(fieldname => fieldname.MyFeedPrintConnectorApiKey).IsReadOnly = readOnly;
    ctx.GetField(fieldname => fieldname.MyFeedPrintIngredientCrossReference).IsReadOnly = readOnly;
    ctx.GetField(fieldname => fieldname.MyFeedPrintOriginCrossReference).IsReadOnly = readOnly;
    ctx.GetField(fieldname => fieldname.MyFeedPrintSiteCrossReference).IsReadOnly = readOnly;
    ctx.GetField(fieldname => fieldname.MyFeedPrintUnitSystem).IsReadOnly = readOnly;
    ctx.GetField(fieldname => fieldname.MyFeedPrintInputNutrientCrossReference).IsReadOnly = readOnly;
    ctx.GetField(fieldname => fieldname.MyFeedPrintResultNutrientCrossReference).IsReadOnly = readOnly;

    if (readOnly)
    {
      WorkingCopy.MyFeedPrintConnectorApiKey = null;
      WorkingCopy.MyFeedPrintIngredientCrossReferenceId = null;
      WorkingCopy.MyFeedPrintOriginCrossReferenceId = null;
      WorkingCopy.MyFeedPrintSiteCrossReferenceId = null;
      WorkingCopy.MyFeedPrintUnitSystemId = null;
      WorkingCopy.MyFeedPrintInputNutrientCrossReferenceId = null;
      WorkingCopy.MyFeedPrintResultNutrientCrossReferenceId = null;
    }
  }
}
