/*
 * Identifies a message and the place it appears by a pair of small integer ids, plus an optional
 * saved result, and serializes only those three values under short JSON names. Readable text is
 * produced on demand: each id is mapped to a translate-token name through a static table, and that
 * name is resolved to its translated value through NorrorelTranslateToken.GetByName. The static
 * constructor fills both tables once, before any instance is created or any static member is used,
 * so Message and Location can be read on any instance. DomainKey combines the two ids into one
 * key.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.Dtos;

public class HiddenMessage
{
    /// <summary>
    /// Id-to-token-name table for messages, filled by the static constructor with ids 1 to 44.
    /// </summary>
    public static FrozenBidirectionalDictionary<int, string> MessageTokenNameById;
    /// <summary>
    /// Id-to-token-name table for locations, filled with ids 1 to 11 and 13 to 56.
    /// </summary>
    public static FrozenBidirectionalDictionary<int, string> LocationTokenNameById;

    /// <summary>
    /// Only the id is serialized, under the name MTId, and the text is looked up again each time
    /// Message is read. Example: MTId 1 maps to the name of MsgBox_MigrationCompleted, and Message
    /// returns that token's translated value.
    /// </summary>
    [JsonProperty("MTId")]
    public int MessageTokenId { get; set; }    [JsonIgnore]
    public string Message => NorrorelTranslateToken.GetByName(MessageTokenNameById[MessageTokenId]).TokenTranslatedValue;

    /// <summary>
    /// Same scheme as the message id: LTId holds the location id, and Location resolves it through
    /// LocationTokenNameById. Example: LTId 2 maps to the Customer domain type's plural token, and
    /// Location returns its translated value.
    /// </summary>
    [JsonProperty("LTId")]
    public int LocationTokenId { get; set; }    [JsonIgnore]
    public string Location => NorrorelTranslateToken.GetByName(LocationTokenNameById[LocationTokenId]).TokenTranslatedValue;

    /// <summary>
    /// Optional stored outcome, serialized as SR. It is null when the constructor gets no value,
    /// because null is the default.
    /// </summary>
    [JsonProperty("SR")]
    public bool? SavedResult { get; set; }

    /// <summary>
    /// Built only from the two ids, so SavedResult plays no part in the key.
    /// </summary>
    [JsonIgnore]
    public string DomainKey => OverwritableObject.CreateDomainKey(MessageTokenId, LocationTokenId);

    /// <summary>
    /// The ids are stored as given and are not checked against the tables here. They are looked up
    /// only when Message or Location is read.
    /// </summary>
    public HiddenMessage(int messageTokenId, int locationTokenId, bool? savedResult = null)
    {
        MessageTokenId = messageTokenId;
        LocationTokenId = locationTokenId;
        SavedResult = savedResult;
    }

    /// <summary>
    /// Each table is filled in a builder and then converted with ToFrozenBidirectionalDictionary.
    /// Only the converted form is assigned to the public fields.
    /// </summary>
    static HiddenMessage()
    {
        // These numbers are what instances store as MTId, so an existing number must keep its
        // token. A new message takes a number after 44.
        var mestokenPairs = new BidirectionalDictionary<int, string>();
        mestokenPairs.Add(1, BestmixToken.MsgBox_MigrationCompleted.Name);
        mestokenPairs.Add(2, BestmixToken.MsgBox_AlreadyMigrated.Name);
        mestokenPairs.Add(3, BestmixToken.MsgBox_CustomerIsSuccessfullyShared.Name);
        mestokenPairs.Add(4, BestmixToken.MsgBox_SecurityRoleChangesAppliedAfterRefresh.Name);
        mestokenPairs.Add(5, BestmixToken.MsgBox_SubscriptionChangesAppliedAfterRefresh.Name);
        mestokenPairs.Add(6, BestmixToken.MsgBox_AddCalveTixUser_Success.Name);
        mestokenPairs.Add(7, BestmixToken.MsgBox_WidgetSuccessfullyExecuted.Name);
        mestokenPairs.Add(8, BestmixToken.MsgBox_VerifyBackendNotificationsSuccess.Name);
        mestokenPairs.Add(9, BestmixToken.MsgBox_VerifyQueuedBackendNotificationsSuccess.Name);
        mestokenPairs.Add(10, BestmixToken.MsgBox_ResetOverlaysFinished.Name);
        mestokenPairs.Add(11, BestmixToken.MsgBox_SavePriceAsNutrient_Succes.Name);
        mestokenPairs.Add(12, BestmixToken.MsgBox_ReportSuccessfullyGenerated.Name);
        mestokenPairs.Add(13, BestmixToken.MsgBox_StepAlreadyApproved.Name);
        mestokenPairs.Add(14, BestmixToken.UiLabel_PushFrameworkValuesMessage.Name);
        mestokenPairs.Add(15, BestmixToken.UiLabel_MultiblendProjectSuccessfullyExported.Name);
        mestokenPairs.Add(16, BestmixToken.UILabel_CopyToSitesComplete.Name);
        mestokenPairs.Add(17, BestmixToken.UILabel_BatchProcessingOfFormulasEquationCompleted.Name);
        mestokenPairs.Add(18, BestmixToken.UILabel_UpdatePremixIngredientsSucceededTitle.Name);
        mestokenPairs.Add(19, BestmixToken.Msg_LoadConstraintsSuccesfullyExecuted.Name);
        mestokenPairs.Add(20, BestmixToken.MsBox_SuccesfullyCopied.Name);
        mestokenPairs.Add(21, BestmixToken.MsgBox_NoEquationRun.Name);
        mestokenPairs.Add(22, BestmixToken.MsgBox_UpdateCalveTixUser_Success.Name);
        mestokenPairs.Add(23, BestmixToken.MsgBox_AddAndUpdateCalveTixUsers_Success.Name);
        mestokenPairs.Add(24, BestmixToken.MsgBox_CalveTixUsersUpToDate_Success.Name);
        mestokenPairs.Add(25, BestmixToken.MsgBox_PermissionsRefreshed.Name);
        mestokenPairs.Add(26, BestmixToken.UILabel_ClearAndUpdateReadDataComplete.Name);
        mestokenPairs.Add(27, BestmixToken.UILabel_CopyDimensionsComplete.Name);
        mestokenPairs.Add(28, BestmixToken.UiLabel_ImportSucceeded.Name);
        mestokenPairs.Add(29, BestmixToken.UILabel_PostProcessingComplete.Name);
        mestokenPairs.Add(30, BestmixToken.UILabel_ReactivateComplete.Name);
        mestokenPairs.Add(31, BestmixToken.UILabel_RecursiveUpdateSucceededTitle.Name);
        mestokenPairs.Add(32, BestmixToken.UiLabel_AnimalsAreSuccessfullyImported.Name);
        mestokenPairs.Add(33, BestmixToken.UiLabel_ProductionOrdersAreSuccessfullyExported.Name);
        mestokenPairs.Add(34, BestmixToken.UILabel_RefreshProductsSucceededTitle.Name);
        mestokenPairs.Add(35, BestmixToken.UILabel_SubstitutionSucceededTitle.Name);
        mestokenPairs.Add(36, BestmixToken.MsgBox_TaskDefinitionTitle.Name);
        mestokenPairs.Add(37, BestmixToken.MsgBox_MultiblendCannotSaveConsolidatedForecastValues.Name);
        mestokenPairs.Add(38, BestmixToken.UiLabel_PushFrameworkValuesSucceeded.Name);
        mestokenPairs.Add(39, BestmixToken.MsgBox_MultiblendCannotSaveConsolidatedForecastValues.Name);
        // Ids 40, 42 and 43 take their names from the framework's NorrorelTranslateToken instead
        // of BestmixToken. Only the name is kept, and Message resolves every name through
        // NorrorelTranslateToken.GetByName, so both sources are read the same way.
        mestokenPairs.Add(40, NorrorelTranslateToken.MsgBox_DeleteMultiConfirmation.Name);
        mestokenPairs.Add(41, BestmixToken.MsgBox_DeleteProductsConfirmation.Name);
        mestokenPairs.Add(42, NorrorelTranslateToken.MsgBox_DeleteMultiConfirmationApprovalRoles.Name);
        mestokenPairs.Add(43, NorrorelTranslateToken.MsgBox_DeleteRecipesWithSubrecipes.Name);
        mestokenPairs.Add(44, BestmixToken.MsgBox_NotAllSelectedRecipesCouldBeBatchProcessed.Name);

        MessageTokenNameById = mestokenPairs.ToFrozenBidirectionalDictionary();

        // Location numbers are stored as LTId, so the same rule holds: keep existing numbers and
        // add new ones after 56.
        var locationTokenName = new BidirectionalDictionary<int, string>();
        locationTokenName.Add(1, BestmixToken.UiLabel_WizardMigration.Name);
        // Domain-type locations use either the singular TranslateToken or the plural
        // TranslateTokenPlural, so one type can appear twice. Customer, for example, is 2 in the
        // plural and 11 in the singular.
        locationTokenName.Add(2, BestmixDomainType.Customer.TranslateTokenPlural.Name);
        locationTokenName.Add(3, BestmixDomainType.SecurityRole.TranslateToken.Name);
        locationTokenName.Add(4, BestmixDomainType.User.TranslateToken.Name);
        locationTokenName.Add(5, BestmixDomainType.Ration.TranslateToken.Name);
        locationTokenName.Add(6, BestmixDomainType.Recipe.TranslateToken.Name);
        locationTokenName.Add(7, BestmixDomainType.Product.TranslateToken.Name);
        locationTokenName.Add(8, BestmixDomainType.User.TranslateTokenPlural.Name);
        locationTokenName.Add(9, BestmixToken.UiLabel_Home.Name);
        locationTokenName.Add(10, BestmixDomainType.ApplicationSetting.TranslateToken.Name);
        locationTokenName.Add(11, BestmixDomainType.Customer.TranslateToken.Name);
        locationTokenName.Add(13, BestmixDomainType.Lot.TranslateToken.Name);
        locationTokenName.Add(14, BestmixDomainType.Site.TranslateTokenPlural.Name);
        locationTokenName.Add(15, BestmixDomainType.IngredientPricelist.TranslateToken.Name);
        // The report location comes from TaskDefinitionType rather than from BestmixDomainType.
        locationTokenName.Add(16, TaskDefinitionType.Report.TranslateToken.Name);
        locationTokenName.Add(17, BestmixToken.UiLabel_PushFramework.Name);
        locationTokenName.Add(18, BestmixToken.UiLabel_ExportMultiblendProject.Name);
        locationTokenName.Add(19, BestmixDomainType.Ration.TranslateTokenPlural.Name);
        locationTokenName.Add(20, BestmixDomainType.Recipe.TranslateTokenPlural.Name);
        locationTokenName.Add(21, BestmixDomainType.Product.TranslateTokenPlural.Name);
        locationTokenName.Add(22, BestmixDomainType.Ingredient.TranslateToken.Name);
        locationTokenName.Add(23, BestmixDomainType.RecipeMultiblend.TranslateToken.Name);
        locationTokenName.Add(24, BestmixDomainType.ApplicationSetting.TranslateTokenPlural.Name);
        locationTokenName.Add(25, BestmixDomainType.Origin.TranslateToken.Name);
        locationTokenName.Add(26, BestmixDomainType.ProductCommunication.TranslateToken.Name);
        locationTokenName.Add(27, BestmixDomainType.ProductionOrder.TranslateToken.Name);
        locationTokenName.Add(28, BestmixDomainType.TaskDefinition.TranslateToken.Name);
        locationTokenName.Add(29, BestmixDomainType.ApprovalRole.TranslateToken.Name);
        locationTokenName.Add(30, BestmixDomainType.Ingredient.TranslateTokenPlural.Name);
        // From 31 to 56 the locations are configuration composed types. The cast to
        // IHasTranslateToken is how their TranslateToken is reached here.
        locationTokenName.Add(31, ((IHasTranslateToken)BestmixConfigurationComposedType.ItemReportIngredients).TranslateToken.Name);
        locationTokenName.Add(32, ((IHasTranslateToken)BestmixConfigurationComposedType.ItemReportRecipes).TranslateToken.Name);
        locationTokenName.Add(33, ((IHasTranslateToken)BestmixConfigurationComposedType.ItemReportRations).TranslateToken.Name);
        locationTokenName.Add(34, ((IHasTranslateToken)BestmixConfigurationComposedType.ItemReportRecipeProjects).TranslateToken.Name);
        locationTokenName.Add(35, ((IHasTranslateToken)BestmixConfigurationComposedType.ItemReportRationProjects).TranslateToken.Name);
        locationTokenName.Add(36, ((IHasTranslateToken)BestmixConfigurationComposedType.ItemReportProducts).TranslateToken.Name);
        locationTokenName.Add(37, ((IHasTranslateToken)BestmixConfigurationComposedType.ItemReportProductionOrders).TranslateToken.Name);
        locationTokenName.Add(38, ((IHasTranslateToken)BestmixConfigurationComposedType.ListReportProductionOrderProjects).TranslateToken.Name);
        locationTokenName.Add(39, ((IHasTranslateToken)BestmixConfigurationComposedType.OverviewReportIngredients).TranslateToken.Name);
        locationTokenName.Add(40, ((IHasTranslateToken)BestmixConfigurationComposedType.OverviewReportRecipes).TranslateToken.Name);
        locationTokenName.Add(41, ((IHasTranslateToken)BestmixConfigurationComposedType.OverviewReportRations).TranslateToken.Name);
        locationTokenName.Add(42, ((IHasTranslateToken)BestmixConfigurationComposedType.ListReportRecipeMaterialConsumption).TranslateToken.Name);
        locationTokenName.Add(43, ((IHasTranslateToken)BestmixConfigurationComposedType.ListReportIngredientAnalysisValues).TranslateToken.Name);
        locationTokenName.Add(44, ((IHasTranslateToken)BestmixConfigurationComposedType.ListReportProductCompare).TranslateToken.Name);
        locationTokenName.Add(45, ((IHasTranslateToken)BestmixConfigurationComposedType.ListReportRecipeCompare).TranslateToken.Name);
        locationTokenName.Add(46, ((IHasTranslateToken)BestmixConfigurationComposedType.MultiblendProjectMaterialConsumptionReport).TranslateToken.Name);
        locationTokenName.Add(47, ((IHasTranslateToken)BestmixConfigurationComposedType.ListReportRationCompare).TranslateToken.Name);
        locationTokenName.Add(48, ((IHasTranslateToken)BestmixConfigurationComposedType.ListReportRecipePrices).TranslateToken.Name);
        locationTokenName.Add(49, ((IHasTranslateToken)BestmixConfigurationComposedType.ListReportProductPrices).TranslateToken.Name);
        locationTokenName.Add(50, ((IHasTranslateToken)BestmixConfigurationComposedType.LotAnalysis).TranslateToken.Name);
        locationTokenName.Add(51, ((IHasTranslateToken)BestmixConfigurationComposedType.ListReportIngredientPrices).TranslateToken.Name);
        locationTokenName.Add(52, ((IHasTranslateToken)BestmixConfigurationComposedType.ListReportForecastListCompare).TranslateToken.Name);
        locationTokenName.Add(53, ((IHasTranslateToken)BestmixConfigurationComposedType.ListReportIngredientDeclaration).TranslateToken.Name);
        locationTokenName.Add(54, ((IHasTranslateToken)BestmixConfigurationComposedType.ListReportIngredientAllergensAndClaims).TranslateToken.Name);
        locationTokenName.Add(55, ((IHasTranslateToken)BestmixConfigurationComposedType.ListReportRecipeNutrientDeviation).TranslateToken.Name);
        locationTokenName.Add(56, ((IHasTranslateToken)BestmixConfigurationComposedType.FlashReportRecipes).TranslateToken.Name);

        LocationTokenNameById = locationTokenName.ToFrozenBidirectionalDictionary();
    }
}
