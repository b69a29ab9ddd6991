/*
 * Builds the wizard step where the user picks post-processing actions (save, labels, reports,
 * send, save as ingredient, save price) for each product master of the formula being processed and
 * of its nested sub-formulas. On initialization it walks the formula tree and pairs tree entries
 * with product masters. It loads their configurations from the API, seeds each row's flags from
 * those settings, and then applies rejection, permission and sub-product restrictions. Rows,
 * product master id collections and the page flags live in the shared state, so later wizard pages
 * read what this page leaves there. Cell edits and header checkboxes update the row, the matching
 * id collection and which follow-up pages (label preview, report configuration and preview,
 * ingredients) are registered; SyncSaveSubProducts then pushes the main-level save choice to sub
 * rows and re-applies create permissions.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Dialog;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Notifications.Interfaces;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.PostProcessing;
using Bestmix.Domain.Dtos.ProductMasters;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common.Replace;
using Bestmix.Frontend.ViewModels.Wizard.CreateProducts.ProductIngredients;
using Newtonsoft.Json;
using System.Collections;

namespace Bestmix.Frontend.ViewModels.Wizard.CreateProducts.Legacy;

/// <summary>
/// Uses the view declared for ActionsViewModel instead of a view of its own.
/// </summary>
[UseViewFrom(typeof(ActionsViewModel))]
public class ActionsLegacyViewModel : WizardExPageViewModelBase, ICanHaveMultipleViews
{
    #region Public Members

    public override NorrorelTranslateToken DisplayToken => NorrorelTranslateToken.Button_Actions;

    /// <summary>
    /// Grid over the main-level rows; assigned in OnInitialized after the rows are built, and the
    /// setter raises a change only when a different instance is assigned.
    /// </summary>
    public NorrorelGridContext<PostProcessingActionRow>? MainLevelGridContext
    {
        get;
        set
        {
            if (Equals(field, value)) return;
            field = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Grid over the sub-formula rows; only created when the formula is multi-level, so it stays
    /// null for single-level formulas.
    /// </summary>
    public NorrorelGridContext<PostProcessingActionRow>? SubLevelGridContext
    {
        get;
        set
        {
            if (Equals(field, value)) return;
            field = value;
            OnPropertyChanged();
        }
    }

    #endregion

    #region Private Members

    /// <summary>
    /// Holds the entity, the row lists, the product master id collections and the flags that record
    /// which optional wizard pages are registered; the entity is read as a Formula throughout, and
    /// as a Product in the non-recipe branch.
    /// </summary>
    private readonly ISharedCreateLegacyProducts _sharedState;

    /// <summary>
    /// Needs both the product management feature and the send function permission; when false, the
    /// send column is not created and every row's SendProducts is forced off.
    /// </summary>
    private bool _hasAccessSendProducts => Permissions.HasFeature(BestmixFeature.ManageProducts) &&
                                           Permissions.HasFunctionPermission(
                                               BestmixFunctionPermission.ProductFunction_SendProducts);

    /// <summary>
    /// Combines the base ShowPrices flag with the show-prices function permission; it gates the
    /// price column and clears SaveProductPrice on every row.
    /// </summary>
    private bool _showProductPrices => ShowPrices &&
                                       Permissions.HasFunctionPermission(BestmixFunctionPermission
                                           .ProductFunction_ShowPrices);

    #endregion
    #region Construction

    /// <summary>
    /// Throws ArgumentNullException when no shared state is given, before any other member is
    /// touched.
    /// </summary>
    public ActionsLegacyViewModel(ISharedCreateLegacyProducts sharedState)
    {
        _sharedState = sharedState ?? throw new ArgumentNullException();
        Header = BestmixToken.UILabel_SelectTheItems.WithParamsToLower(DisplayToken);

        // The formula counts as multi-level when at least one line of its top-level composition is
        // itself a recipe base; this decides both the view and whether the sub grid exists.
        IsMultiLevelRecipe = ((Formula)_sharedState.Entity).Composition.Any(c => c.IsRecipeBase);

        // Stores the view name as the enum member's string; the CurrentView setter compares
        // ordinally, so the text must match exactly.
        CurrentView = IsMultiLevelRecipe ? EProductsView.MultiView.ToString() : EProductsView.SingleView.ToString();
    }

    #endregion

    #region Overrides

    /// <inheritdoc />
    public override async Task OnInitialized()
    {
        // The base initialization runs first, then the rows are built, because every
        // page-injection check below reads the row lists filled by
        // PopulatePostProcessingActionRows.
        await base.OnInitialized();
        await PopulatePostProcessingActionRows();
        MainLevelGridContext = CreateMainLevelGridContext();
        if (IsMultiLevelRecipe)
            SubLevelGridContext = CreateSubLevelGridContext();

        //inject steps after OnInitialized, because other functions check current index of ProductLabelPreviewViewModel to determine the logic
        if (!_sharedState.HasLabelStep && (
                _sharedState.MainLevelActionRows.Any(x =>
                    x.ProductLabelActionName != BestmixProductLabelAction.NoAction.Name) ||
                _sharedState.SubLevelActionRows.Any(x =>
                    x.ProductLabelActionName != BestmixProductLabelAction.NoAction.Name)))
        {
            // Populating rows may already have registered the label page, so the HasLabelStep flag
            // keeps this from registering it twice; the label preview always goes in at index 2.
            var viewModel = new ProductLabelPreviewViewModel(_sharedState);
            await Wizard.RegisterPage(viewModel, 2);
            _sharedState.HasLabelStep = true;
        }

        if (!_sharedState.HasReportSteps && (_sharedState.MainLevelActionRows.Any(x => x.GenerateReports) ||
                                             _sharedState.SubLevelActionRows.Any(x => x.GenerateReports)))
        {
            // Report pages follow the label page: index 2 without a label step, 3 with one, and
            // the preview takes the next index after the configuration page.
            var index = _sharedState.HasLabelStep ? 3 : 2;

            var viewModel = new SelectReportConfigurationLegacyViewModel(_sharedState);
            await Wizard.RegisterPage(viewModel, index);

            var viewModel2 = new ProductReportPreviewLegacyViewModel(_sharedState);
            await Wizard.RegisterPage(viewModel2, index + 1);

            _sharedState.HasReportSteps = true;
        }

        if (!_sharedState.HasIngredientsStep && (_sharedState.MainLevelActionRows.Any(x => x.SaveAsIngredient) ||
                                                 _sharedState.SubLevelActionRows.Any(x => x.SaveAsIngredient)))
        {
            // The index counts the optional steps already present; for example, with a label step
            // and report steps but no compliance step it is 2 + 1 + 2 = 5.
            var index = GetIngredientsStepPageIndex();
            var viewModel = new ProductIngredientsViewModel(_sharedState);
            await Wizard.RegisterPage(viewModel, index);

            _sharedState.HasIngredientsStep = true;
        }
    }

    public override async Task OnViewLoaded()
    {
        await base.OnViewLoaded();

        // Sub rows are hierarchical, so all nodes are expanded once the view exists; for
        // single-level formulas the sub grid is null and nothing happens.
        SubLevelGridContext?.ExpandAllNodes();
    }

    #endregion

    #region Actions

    /// <summary>
    /// Rebuilds both row lists from scratch. It maps the formula tree to parents and pairs tree
    /// entries with product masters, by recipe in recipe post-processing and by product otherwise.
    /// It then drops mismatched duplicate pairings, loads configurations and recipe labels, and
    /// turns each remaining pair into a row whose flags come from configuration and then from
    /// rejection and permission restrictions.
    /// </summary>
    private async Task PopulatePostProcessingActionRows()
    {
        // Both lists are cleared so a second run does not append to rows from the first run.
        _sharedState.MainLevelActionRows.Clear();
        _sharedState.SubLevelActionRows.Clear();

        var allProductMasters = new List<ListProductMaster>();

        //get the recipe ProductMastersequence by recipeId
        var teRecipeProductMasterLinks = new List<RecipeProductMaster>();
        // Each entry pairs a tree item (its typed id and its parent's typed id, null for the root)
        // with the product master chosen for it; the master is null for product entries in recipe
        // post-processing.
        var formulaTypedIdWithProductMasters = new List<(KeyValuePair<NorrorelTypedId, NorrorelTypedId>, ListProductMaster)>();

        // Maps every formula in the tree, plus clone-source ids, to its parent typed id; the top
        // formula maps to null, which later marks it as the root.
        var formulaTypedIdsWithParentTypedId = GetFormulaTypedIdsWithParentTypedId();

        //add the prouduct from the result
        var products = formulaTypedIdsWithParentTypedId.Keys.Join(((Formula)_sharedState.Entity).IncludedSubProducts,
                x => x,
                x => x.GetTypedId(),
                (_, product) => product)
            .ToList();

        // Recipe post-processing asks the API for product masters by recipe id; otherwise masters
        // come from the included sub-products and the entity itself.
        if (_sharedState.IsRecipePostProcessing)
        {
            //post processing recipe
            var recipeIds = formulaTypedIdsWithParentTypedId.Keys.Where(x => x.IsRecipe()).Select(x => x.Id).ToList();
            // The response carries both the product masters and the recipe-to-product-master links
            // that tie a recipe to its masters.
            var response =
                (await ApiClient.ExecuteFunction(ApiFunction.GetListProductMastersByRecipeIds, new ProductMaster(),
                    new FunctionArgument().WithIntList(recipeIds)))
                .Result.Json.FromJson<GetListProductMastersByRecipeIdsResponse>();

            // When a sequence has been stored in the shared state, links follow it and masters not
            // in it sort last through int.MaxValue; with sequence {7: 0, 3: 1} and masters 3, 7
            // and 9 the order is 7, 3, 9.
            if (_sharedState.ProductMastersSequence.Any())
                teRecipeProductMasterLinks = response.RecipeProductMasterLinks.Values.OrderBy(x =>
                    _sharedState.ProductMastersSequence.ContainsKey(x.ProductMasterId)
                        ? _sharedState.ProductMastersSequence[x.ProductMasterId]
                        : int.MaxValue).ToList();

            else
                teRecipeProductMasterLinks = response.RecipeProductMasterLinks.Values.OrderBy(x => x.Sequence).ToList();

            allProductMasters = response.ListProductMasters;

            // Recipe entries join on their id against each link's recipe id, so a recipe with two
            // product masters yields two entries; non-recipe entries use key 0. First throws if a
            // link names a master that is not in the returned list.
            formulaTypedIdWithProductMasters = formulaTypedIdsWithParentTypedId
                .Join(teRecipeProductMasterLinks,
                    x => x.Key.IsRecipe() ? x.Key.Id : 0,
                    x => x?.RecipeId ?? 0,
                    (formulaTypedId, recipeProductMaster) => (formulaTypedId,
                        allProductMasters.First(x => x.Id == recipeProductMaster.ProductMasterId)))
                .ToList();

            // Product entries get no master here; their row takes the master from the product
            // itself further down.
            foreach (var formulaTypedId in formulaTypedIdsWithParentTypedId.Where(x => x.Key.IsProduct()))
            {
                formulaTypedIdWithProductMasters.Add((formulaTypedId, null));
            }
        }
        else
        {
            //get the product productMaster
            products.Add(_sharedState.Entity as Product);

            // Distinct master ids of every included sub-product and of the entity.
            var productMasterIds = products.Select(p => p.ProductMasterId).Distinct();

            // The cache is filled first so the synchronous Get on the next line finds every id.
            await ApiClient.ListObjectCache.CacheListObjects<ListProductMaster>(productMasterIds);

            allProductMasters = ApiClient.ListObjectCache.Get<ListProductMaster>(productMasterIds).ToList();

            // Product entries join on their product's master id; recipe entries get key 0 and so
            // normally find no master and get no row in this branch.
            formulaTypedIdWithProductMasters = formulaTypedIdsWithParentTypedId
                .Join(allProductMasters,
                    x => x.Key.IsProduct() ? products.FirstOrDefault(y => y.Id == x.Key.Id)?.ProductMasterId ?? 0 : 0,
                    x => x.Id,
                    (formulaTypedId, listProductMaster) => (formulaTypedId, listProductMaster))
                .ToList();
        }

        // Iterates over a copy because mismatched entries are removed from the list inside the
        // loop.
        foreach (var formulaTypedIdWithProductMaster in formulaTypedIdWithProductMasters.ToList())
        {
            // Null when the entry has no master, which also makes isSubFormula false.
            var recipeId = formulaTypedIdWithProductMaster.Item2?.RecipeId.Value;
            var isSubFormula = recipeId.HasValue && DetermineIsSubFormula(recipeId.Value);
            // Counts tree entries whose id equals this master's recipe id, ignoring the domain
            // type; more than one means the same recipe id appears more than once among the
            // pairings.
            var hasDuplicateRecipeIds =
                formulaTypedIdWithProductMasters.Count(x => x.Item1.Key.Id == recipeId) > 1;

            if (isSubFormula && hasDuplicateRecipeIds)
            {
                var subFormula =
                    ((Formula)_sharedState.Entity).GetSubFormula(formulaTypedIdWithProductMaster.Item1.Key);

                // For a repeated sub-formula recipe, keeps only the pairing whose master matches
                // the sub-formula's code, site and customer. For example, if sub-formula X (code
                // A) is paired with masters coded A and B, the pairing with B is removed.
                if (subFormula.Code != formulaTypedIdWithProductMaster.Item2.Code ||
                    subFormula.SiteId != formulaTypedIdWithProductMaster.Item2.SiteId ||
                    subFormula.CustomerId != formulaTypedIdWithProductMaster.Item2.CustomerId)
                {
                    formulaTypedIdWithProductMasters.Remove(formulaTypedIdWithProductMaster);
                }
            }
        }

        // Configuration ids are taken only where the master has one and the user may read that
        // configuration; main and sub ids are collected separately.
        var formulaTypedIdWithProductMastersMainConfigIds = formulaTypedIdWithProductMasters.Where(x => x.Item2?.ProductMasterConfigurationMainId.HasValue == true && x.Item2.ProductMasterConfigurationMain.HasReadPermission).Select(x => x.Item2.ProductMasterConfigurationMainId.Value).Distinct();
        
        var formulaTypedIdWithProductMastersSubConfigIds = formulaTypedIdWithProductMasters.Where(x => x.Item2?.ProductMasterConfigurationSubId.HasValue == true && x.Item2.ProductMasterConfigurationSub.HasReadPermission).Select(x => x.Item2.ProductMasterConfigurationSubId.Value).Distinct();

        // Union also removes ids shared between the main and sub sets.
        var configIds = formulaTypedIdWithProductMastersMainConfigIds.Union(formulaTypedIdWithProductMastersSubConfigIds);
        
        var getConfigurationsByIdarg = new FunctionArgument().WithIntList(configIds);

        // The API is only called when there is at least one id; otherwise an empty list makes
        // every configuration lookup below return null, so the defaults apply.
        if (getConfigurationsByIdarg.IntList.Any())
        {
            var response = await ExecuteFunction(ApiFunction.GetConfigurationsById,
                new Configuration(), getConfigurationsByIdarg);

            _sharedState.ProductMasterConfigurations =
                response.Result.Json.FromJson<List<Configuration>>();
        }
        else
        {
            _sharedState.ProductMasterConfigurations = [];
        }

        // Labels are requested for the top formula and its dimension, if any; a master with a
        // recipe label starts with a label action selected.
        var recipeLabels = await GetRecipeLabels();

        foreach (var formulaTypedIdWithProductMaster in formulaTypedIdWithProductMasters)
        {
            var isProduct = formulaTypedIdWithProductMaster.Item1.Key.IsProduct();

            // Only product entries look up their included product; recipe entries keep product
            // null.
            var product = isProduct
                ? products.FirstOrDefault(x => x.GetTypedId() == formulaTypedIdWithProductMaster.Item1.Key)
                : null;

            // Product rows use the product id, recipe rows the recipe id of the first link whose
            // master matches; that First throws if no link has this master.
            var recipeId = product != null
                ? product.Id
                : teRecipeProductMasterLinks.First(x =>
                        x.ProductMasterId == formulaTypedIdWithProductMaster.Item2.Id)
                    .RecipeId;

            var actionType = isProduct
                ? BestmixDomainType.Product.Name
                : BestmixDomainType.Recipe.Name;
            var postProcessingRecipeId = DeterminePostProcessingRecipeId(recipeId);

            // The constructor receives the entry's id, but RecipeId is then set to the product's
            // own recipe id when there is a product. SaveProductsReadonly is true for every row
            // except the one whose id equals the top formula's id.
            var row = new PostProcessingActionRow(recipeId, actionType,
                product?.ProductMaster ?? formulaTypedIdWithProductMaster.Item2, postProcessingRecipeId)
            {
                RecipeId = product?.RecipeId ?? recipeId,
                PostProcessingRecipeId = DeterminePostProcessingRecipeId(product?.RecipeId ?? recipeId),
                IsSubFormula = DetermineIsSubFormula(recipeId),
                SaveProductsReadonly = recipeId != ((Formula)_sharedState.Entity).Id
            };

            // Sub-formula rows use the master's sub configuration, all others the main one; null
            // when the master has none or it was not readable.
            var configuration = _sharedState.ProductMasterConfigurations
                .FirstOrDefault(x => x.Id == (row.IsSubFormula
                    ? formulaTypedIdWithProductMaster.Item2?.ProductMasterConfigurationSubId
                    : formulaTypedIdWithProductMaster.Item2?.ProductMasterConfigurationMainId));

            row.SetValidTillDateForPreviousProduct = configuration?.Settings?.SetValidTillDateForPreviousProductVersion ?? false;

            // Resolves the formula behind this tree entry, which is either the top formula or one
            // of its sub-formulas.
            var currentFormula = GetCurrentFormula(formulaTypedIdWithProductMaster);
            // Collects every included sub-formula sharing code, site, customer and version with
            // the current one; more than one means the same formula is used in several places of
            // the tree.
            var threeFormulasWithDuplicateNames = ((Formula)_sharedState.Entity).IncludedSubFormulas.Where(x =>
                x.Code == currentFormula.Code && x.SiteId == currentFormula.SiteId &&
                x.CustomerId == currentFormula.CustomerId && x.Version == currentFormula.Version);
            // Starts as rejected; each switch branch below decides the final value.
            row.IsRejected = true;

            switch (threeFormulasWithDuplicateNames.Count())
            {
                // Duplicates: the row is kept when at least one occurrence is neither rejected on
                // its parent's composition line nor under a rejected ancestor. With occurrences A
                // (rejected) and B (not), the row is not rejected.
                case > 1:
                    {
                        var duplicateFormulasAreRejected = false;
                        foreach (var duplicateFormula in threeFormulasWithDuplicateNames)
                        {
                            var parentFormula =
                                ((Formula)_sharedState.Entity).GetSelfOrSubFormula(
                                    formulaTypedIdsWithParentTypedId.GetValueForKey(
                                        duplicateFormula.GetTypedId()));

                            var compositionValue =
                                parentFormula.Composition.FirstOrDefault(x =>
                                    x.MaterialTypedId == duplicateFormula.GetTypedId());

                            var isParentDuplicateRejected =
                                CheckParentDuplicateRejectionRecursive(formulaTypedIdsWithParentTypedId,
                                    parentFormula);

                            if (!compositionValue.RejectedOnBase && !isParentDuplicateRejected)
                                duplicateFormulasAreRejected = true;
                        }

                        row.IsRejected = !duplicateFormulasAreRejected;
                        break;
                    }
                // Reached by the top formula and by clone-source entries, which map to a null
                // parent and are never rejected.
                case <= 1 when formulaTypedIdWithProductMaster.Item1.Value == null:
                    row.IsRejected = false;
                    break;
                // A single occurrence with a parent: rejected when its own line in the parent's
                // composition is rejected, and then any rejected line further up also rejects it.
                default:
                    {
                        //recursive check on duplicate materialTypedIds
                        var parentFormula =
                            ((Formula)_sharedState.Entity).GetSelfOrSubFormula(formulaTypedIdWithProductMaster.Item1
                                .Value);

                        var compositionValue =
                            parentFormula.Composition.FirstOrDefault(x =>
                                x.MaterialTypedId == currentFormula.GetTypedId());

                        row.IsRejected = compositionValue.RejectedOnBase;

                        // Can only turn IsRejected on, never off.
                        CheckParentRejectionRecursive(formulaTypedIdWithProductMasters, row, parentFormula);
                        break;
                    }
            }

            row.ConfigurationId = configuration?.Id;
            // Missing configuration or action entry leaves report generation on, since the
            // fallback is true.
            row.GenerateReports =
                configuration?.Settings?.PostProcessingActions
                    ?.FirstOrDefault(x => x.ActionName == PostProcessingAction.GenerateReports.Name)?.IsSelected ??
                true;
            row.ProductActivationTypeName = configuration?.Settings?.PostProcessingProductActivationTypeName;
            // Because ?: binds looser than ||, the condition is (product == null || (not recipe
            // post-processing and not a sub-product)). Recipe rows and non-sub products outside
            // recipe post-processing take the configured SaveProduct (default true); other product
            // rows get false.
            row.SaveProducts = product == null ||
                               (!_sharedState.IsRecipePostProcessing && !row.IsSubProduct)
                                   ? configuration?.Settings?.PostProcessingActions?.FirstOrDefault(x =>
                                       x.ActionName == PostProcessingAction.SaveProduct.Name)?.IsSelected ?? true
                                   : false;

            // A recipe label for this master selects GenerateLabel with the option list that
            // depends on recipe post-processing; otherwise the configured GenerateLabels action
            // decides, defaulting to on.
            if (recipeLabels.Exists(x =>
                    x.ProductMasterId == formulaTypedIdWithProductMaster.Item2?.Id))
            {
                row.ProductLabelActionName = BestmixProductLabelAction.GenerateLabel.Name;
                row.ProductLabelActions =
                    BestmixProductLabelAction.GetProductLabelActions(_sharedState.IsRecipePostProcessing);
            }
            else if (configuration?.Settings?.PostProcessingActions?.FirstOrDefault(x =>
                         x.ActionName == PostProcessingAction.GenerateLabels.Name)?.IsSelected ?? true)
            {
                row.ProductLabelActionName = BestmixProductLabelAction.GenerateLabel.Name;
                row.ProductLabelActions = BestmixProductLabelAction.GetProductLabelActions();
            }
            else
            {
                row.ProductLabelActionName = BestmixProductLabelAction.NoAction.Name;
                row.ProductLabelActions = BestmixProductLabelAction.GetProductLabelActions();
            }

            // Send, save as ingredient and save price default to off when not configured.
            row.SendProducts =
                configuration?.Settings?.PostProcessingActions?.FirstOrDefault(x =>
                    x.ActionName == PostProcessingAction.SendProducts.Name)?.IsSelected ?? false;

            row.SaveAsIngredient =
                configuration?.Settings?.PostProcessingActions?.FirstOrDefault(x =>
                    x.ActionName == PostProcessingAction.SaveAsIngredient.Name)?.IsSelected ?? false;

            row.SaveProductPrice =
                configuration?.Settings?.PostProcessingActions?.FirstOrDefault(x =>
                    x.ActionName == PostProcessingAction.SaveProductPrice.Name)?.IsSelected ?? false;

            // Rejected rows are cleared and locked before the dependent-action steps below, so
            // they add nothing to the id collections and register no pages; they are also left out
            // of both lists.
            if (row.IsRejected)
            {
                row.SaveProducts = false;
                row.SaveProductsReadonly = true;
                row.GenerateReports = false;
                row.GenerateReportsReadonly = true;
                row.ProductLabelActionName = BestmixProductLabelAction.NoAction.Name;
                row.GenerateLabelsReadOnly = true;
                row.SendProducts = false;
                row.SendProductsReadOnly = true;
                row.SaveAsIngredient = false;
                row.SaveAsIngredientReadOnly = true;
                row.SaveProductPrice = false;
                row.SaveProductPriceReadOnly = true;
            }

            // Without the declaration feature there is no label column, so the label action is
            // always NoAction.
            if (!Permissions.HasFeature(BestmixFeature.CreateDeclaration))
            {
                row.ProductLabelActionName = BestmixProductLabelAction.NoAction.Name;
            }

            if (!_showProductPrices)
            {
                //general restriction
                row.SaveProductPrice = false;
            }

            if (!_hasAccessSendProducts)
            {
                //general restriction
                row.SendProducts = false;
            }

            // Sub-products keep only the save choice; every other action is cleared and locked.
            if (row.IsSubProduct)
            {
                //general restriction
                row.ProductLabelActionName = BestmixProductLabelAction.NoAction.Name;
                row.GenerateLabelsReadOnly = true;
                row.GenerateReports = false;
                row.GenerateReportsReadonly = true;
                row.SendProducts = false;
                row.SendProductsReadOnly = true;
                row.SaveAsIngredient = false;
                row.SaveAsIngredientReadOnly = true;
                row.SaveProductPrice = false;
                row.SaveProductPriceReadOnly = true;
            }

            // A label action forces and locks SaveProducts, except for product rows in recipe
            // post-processing. It registers the label page and records the master with whether it
            // uses the recipe label.
            if (row.ProductLabelActionName != BestmixProductLabelAction.NoAction.Name &&
                !(_sharedState.IsRecipePostProcessing && isProduct))
            {
                row.SaveProducts = true;
                row.SaveProductsReadonly = true;
                await RegisterOrUnregisterProductLabelPreviewPage(true);
                _sharedState.LabelProductMasterInfos.Add(new LabelProductMasterInfo()
                {
                    Id = formulaTypedIdWithProductMaster.Item2.Id,
                    UseRecipeLabel = row.ProductLabelActionName == BestmixProductLabelAction.UseRecipeLabel.Name,
                });
            }

            // Sending implies saving, except for product rows in recipe post-processing, which
            // stay out of the send list.
            if (row.SendProducts)
            {
                //main configuration
                if (!_sharedState.IsRecipePostProcessing || !isProduct)
                {
                    row.SaveProducts = true;
                    row.SaveProductsReadonly = true;
                    _sharedState.SendProductProductMasterIds.Add(formulaTypedIdWithProductMaster.Item2.Id);
                }
            }

            // Same rule for save as ingredient, which also registers the ingredients page.
            if (row.SaveAsIngredient && (!_sharedState.IsRecipePostProcessing || !isProduct))
            {
                row.SaveProducts = true;
                row.SaveProductsReadonly = true;
                await RegisterOrUnregisterIngredientsPage(true);
                _sharedState.SaveAsIngredientProductMasterIds.Add(formulaTypedIdWithProductMaster.Item2.Id);
            }

            // Same rule for save price; only the master id is recorded, and no page is involved.
            if (row.SaveProductPrice && (!_sharedState.IsRecipePostProcessing || !isProduct))
            {
                row.SaveProducts = true;
                row.SaveProductsReadonly = true;
                _sharedState.SaveProductPriceProductMasterIds.Add(formulaTypedIdWithProductMaster.Item2.Id);
            }

            if (!row.IsRejected)
            {
                // Sub-formula rows get a key built from their own typed id, their parent's typed
                // id and their master id, for example "X_Y_12".
                if (row.IsSubFormula)
                {
                    row.HierarchicalKey =
                        $"{formulaTypedIdWithProductMaster.Item1.Key}_{formulaTypedIdWithProductMaster.Item1.Value}_{row.ProductMasterId}";
                    // The parent key is resolved lazily, when the grid asks for it, from the first
                    // sub row whose typed id equals this row's parent. The order in which rows are
                    // added therefore does not matter, and a parent that is a main row resolves to
                    // null.
                    row.ParentKeyReference = () => _sharedState.SubLevelActionRows
                        .FirstOrDefault(r => r.TypedId == formulaTypedIdWithProductMaster.Item1.Value)
                        ?.HierarchicalKey;

                    //sub
                    _sharedState.SubLevelActionRows.Add(row);
                }
                else
                {
                    //main
                    _sharedState.MainLevelActionRows.Add(row);
                }
            }
        }

        // Runs once all rows exist, so sub rows follow the main rows' save choice and every row
        // passes the create-permission check.
        await SyncSaveSubProducts();
    }

    /// <summary>
    /// True for anything but the top formula's id.
    /// </summary>
    private bool DetermineIsSubFormula(int formulaId)
    {
        return !(formulaId == ((Formula)_sharedState.Entity).Id);
    }

    /// <summary>
    /// Returns the given id unchanged, so a row's post-processing recipe id equals the id passed
    /// in.
    /// </summary>
    private int DeterminePostProcessingRecipeId(int formulaId)
    {
        return formulaId;
    }

    /// <summary>
    /// Looks up the formula for the entry's own typed id, resolving to the top formula or one of
    /// its sub-formulas.
    /// </summary>
    private Formula GetCurrentFormula(
        (KeyValuePair<NorrorelTypedId, NorrorelTypedId>, ListProductMaster) productMaster)
    {
        var currentFormula = ((Formula)_sharedState.Entity).GetSelfOrSubFormula(productMaster.Item1.Key);

        return currentFormula;
    }

    /// <summary>
    /// Fetches the recipe labels for the top formula and its dimension id, which is null when the
    /// formula has no dimension.
    /// </summary>
    private async Task<List<RecipeLabel>> GetRecipeLabels()
    {
        var response = await ExecuteFunction(ApiFunction.RecipeGetRecipeLabels,
            new Recipe(), new RecipeGetRecipeLabelsArg(((Formula)_sharedState.Entity).Id,
                ((Formula)_sharedState.Entity).FormulaDimension?.DimensionId));

        return response.Result.Json.FromJson<List<RecipeLabel>>();
    }

    /// <summary>
    /// Walks upward from parentFormula. It finds that formula's entry, loads the formula above it
    /// and checks that formula's composition line for parentFormula; a rejected line marks the row,
    /// and the walk repeats one level higher. It stops at the root, whose parent is null, or when
    /// the entry, formula or line is missing; with no entry the default tuple has a null parent.
    /// </summary>
    private void CheckParentRejectionRecursive(
        List<(KeyValuePair<NorrorelTypedId, NorrorelTypedId>, ListProductMaster)> productMasters,
        PostProcessingActionRow row,
        Formula parentFormula)
    {
        var productMaster =
            productMasters.FirstOrDefault(x =>
                x.Item1.Key == parentFormula.GetTypedId());
        if (productMaster.Item1.Value != null)
        {
            //check if formula exists in the product
            var materialFormula = ((Formula)_sharedState.Entity).GetSelfOrSubFormula(productMaster.Item1.Value);
            if (materialFormula != null)
            {
                var compositionValue =
                    materialFormula.Composition.FirstOrDefault(x =>
                        x.MaterialTypedId == parentFormula.GetTypedId());

                if (compositionValue != null)
                {
                    if (compositionValue.RejectedOnBase)
                        row.IsRejected = true;

                    CheckParentRejectionRecursive(productMasters, row, materialFormula);
                }
            }
        }
    }

    /// <summary>
    /// Same upward walk driven by the parent map alone; it returns true at the first rejected
    /// composition line above parentFormula and false once it reaches the root or a missing link.
    /// </summary>
    private bool CheckParentDuplicateRejectionRecursive(
        Dictionary<NorrorelTypedId, NorrorelTypedId> formulaTypedIdsWithParentTypedId,
        Formula parentFormula)
    {
        if (formulaTypedIdsWithParentTypedId.GetValueForKey(parentFormula.GetTypedId()) != null)
        {
            var currentMaterialFormula =
                ((Formula)_sharedState.Entity).GetSelfOrSubFormula(
                    formulaTypedIdsWithParentTypedId.GetValueForKey(parentFormula.GetTypedId()));

            if (currentMaterialFormula != null)
            {
                var compositionValue =
                    currentMaterialFormula.Composition.FirstOrDefault(x =>
                        x.MaterialTypedId == parentFormula.GetTypedId());

                if (compositionValue != null)
                {
                    if (compositionValue.RejectedOnBase)
                        return true;

                    return CheckParentDuplicateRejectionRecursive(formulaTypedIdsWithParentTypedId,
                        currentMaterialFormula);
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Locks the row's product actions when the user may not create a product like the one this
    /// master would produce, and locks labels when label permissions are missing. It is called from
    /// SyncSaveSubProducts for each row in turn.
    /// </summary>
    private async Task CheckProductCreateAccessAsync(PostProcessingActionRow postProcessingActionRow,
        bool isSubLevelRow = false)
    {
        // Product folders are fetched per call and keyed by code, so the master's folder code must
        // match one of them for the indexer on the next line.
        var folderObjects = (await ApiClient.GetListObjects<ListFolder>(
                ApiFilter.ForField(nameof(Folder.DomainTypeName), BestmixDomainType.Product.Name)))
            .ToDictionary(x => x.Code, x => x.Id);

        // A template product carrying the master's folder, site, customer and animal type (falling
        // back to the recipe's) is built only so that the data permission check can run against
        // it.
        var product = new Product
        {
            FolderId = folderObjects[postProcessingActionRow.ProductMaster.Folder.Code],
            SiteId = postProcessingActionRow.ProductMaster.SiteId,
            CustomerId = postProcessingActionRow.ProductMaster.CustomerId,
            AnimalTypeId = postProcessingActionRow.ProductMaster.AnimalTypeId ?? postProcessingActionRow.ProductMaster.Recipe.AnimalTypeId
        };

        var hasCreateProductProductMasterPermission =
            Permissions.HasDataPermission(product, EntityPermission.Create);

        // Sub-level rows also lose their save action when no main-level row is being saved.
        var hasSaveAsProductAlreadyProductMasterActionInSubLevel = isSubLevelRow &&
                                                         !_sharedState.MainLevelActionRows.Any(x => x.SaveProducts);

        if (!hasCreateProductProductMasterPermission || hasSaveAsProductAlreadyProductMasterActionInSubLevel)
        {
            postProcessingActionRow.SaveProducts = false;
            postProcessingActionRow.SaveProductsReadonly = true;

            // Sub-product rows keep their report flag; all other rows lose report generation as
            // well.
            if (!postProcessingActionRow.IsSubProduct)
            {
                postProcessingActionRow.GenerateReports = false;
                postProcessingActionRow.GenerateReportsReadonly = true;
            }

            postProcessingActionRow.ProductLabelActionName = BestmixProductLabelAction.NoAction.Name;
            postProcessingActionRow.GenerateLabelsReadOnly = true;
            postProcessingActionRow.SendProducts = false;
            postProcessingActionRow.SendProductsReadOnly = true;
            postProcessingActionRow.SaveAsIngredient = false;
            postProcessingActionRow.SaveAsIngredientReadOnly = true;
            postProcessingActionRow.SaveProductPrice = false;
            postProcessingActionRow.SaveProductPriceReadOnly = true;
        }

        // Labels need both Label create and LabelDefinition update rights.
        var hasCreateLabelPermission = Permissions.HasPermissionForGivenDomainType(BestmixDomainType.Label, EntityPermission.Create);

        var hasUpdateLabelDefinitionPermission = Permissions.HasPermissionForGivenDomainType(BestmixDomainType.LabelDefinition, EntityPermission.Update);

        if (!hasCreateLabelPermission || !hasUpdateLabelDefinitionPermission)
        {
            postProcessingActionRow.ProductLabelActionName = BestmixProductLabelAction.NoAction.Name;
            postProcessingActionRow.GenerateLabelsReadOnly = true;
            // Unregisters the label page only once every row in both lists has NoAction.
            await RegisterOrUnregisterProductLabelPreviewPage(false);
        }
    }

    /// <summary>
    /// Used by main-grid edits of dependent actions: selecting one forces and locks the save choice
    /// and re-syncs sub rows. Deselecting leaves SaveProducts as it is and only unlocks it when the
    /// row's ShouldDisableSaveProducts is false.
    /// </summary>
    private async Task SetSaveMainProducts(PostProcessingActionRow row, bool isSelected)
    {
        if (isSelected)
        {
            row.SaveProducts = true;
            row.SaveProductsReadonly = true;
            await SyncSaveSubProducts();
        }
        else
        {
            row.SaveProductsReadonly = row.ShouldDisableSaveProducts;
        }
    }

    /// <summary>
    /// Sub-grid variant: the save checkbox is always locked afterwards, and SaveProducts is only
    /// forced on for selections on rows that are not sub-products.
    /// </summary>
    private void SetSaveSubProducts(PostProcessingActionRow row, bool isSelected)
    {
        if (isSelected && !row.IsSubProduct)
        {
            row.SaveProducts = true;
            row.SaveProductsReadonly = true;
        }
        else
        {
            row.SaveProductsReadonly = true;
        }
    }

    /// <summary>
    /// Copies "any main row saves" into every non-rejected sub-formula row that is not a
    /// sub-product. When nothing at main level saves, those rows' labels, send, ingredient and
    /// price actions are switched off. Permission checks then run for every main row and for every
    /// sub row except sub-products.
    /// </summary>
    private async Task SyncSaveSubProducts()
    {
        var saveSubProducts = _sharedState.MainLevelActionRows.Any(x => x.SaveProducts);

        _sharedState.SubLevelActionRows.Where(x => x.IsSubFormula && !x.IsSubProduct && !x.IsRejected).ForEach(x => x.SaveProducts = saveSubProducts);

        if (!saveSubProducts)
            _sharedState.SubLevelActionRows
                .Where(x => x.IsSubFormula && !x.IsSubProduct)
                .ForEach(x =>
                {
                    x.ProductLabelActionName = BestmixProductLabelAction.NoAction.Name;
                    x.SendProducts = x.SaveAsIngredient = x.SaveProductPrice = false;
                });

        foreach (var mainLevelActionRow in _sharedState.MainLevelActionRows)
        {
            await CheckProductCreateAccessAsync(mainLevelActionRow);
        }

        foreach (var subLevelActionRow in _sharedState.SubLevelActionRows.Where(r => !r.IsSubProduct))
        {
            await CheckProductCreateAccessAsync(subLevelActionRow, true);
        }
    }

    /// <summary>
    /// Fills the map depth first from the entity, then adds the root with a null parent; the root
    /// is added last so that the recursion cannot assign it a parent.
    /// </summary>
    private Dictionary<NorrorelTypedId, NorrorelTypedId> GetFormulaTypedIdsWithParentTypedId()
    {

        var formulaTypedIdsWithParentTypedId = new Dictionary<NorrorelTypedId, NorrorelTypedId>();

        GetFormulaTypedIdsWithParentTypedId(formulaTypedIdsWithParentTypedId, _sharedState.Entity);

        formulaTypedIdsWithParentTypedId.Add(_sharedState.Entity.GetTypedId(), null);

        return formulaTypedIdsWithParentTypedId;
    }

    /// <summary>
    /// Recurses into child sub-formulas before recording each child's parent, so deeper levels are
    /// mapped first. A formula used under several parents ends up mapped to the last parent
    /// visited, because later visits overwrite the entry.
    /// </summary>
    private void GetFormulaTypedIdsWithParentTypedId(Dictionary<NorrorelTypedId, NorrorelTypedId> formulaTypedIdsWithParentTypedId,
        RecipeBase formula)
    {
        //get the complete tree to determine rejections, duplicate formulas, etc
        foreach (var compositionValue in ((Formula)formula).Composition.Where(x => x.IsRecipeBase))
        {
            var currentMaterialFormula =
                ((Formula)_sharedState.Entity).GetSubFormula(compositionValue.MaterialTypedId);

            GetFormulaTypedIdsWithParentTypedId(formulaTypedIdsWithParentTypedId, currentMaterialFormula);

            //add the formula with the parent containing this formula (used to determine if the composition is rejected)
            if (!formulaTypedIdsWithParentTypedId.ContainsKey(compositionValue.MaterialTypedId))
            {
                formulaTypedIdsWithParentTypedId.Add(compositionValue.MaterialTypedId, formula.GetTypedId());
            }
            else
            {
                formulaTypedIdsWithParentTypedId[compositionValue.MaterialTypedId] = formula.GetTypedId();
            }

            //add the formula sourced from (only adding the formulaId (TypedId.Id) can make the typedId key collide with
            //the typedId of materials. This is no problem (I think), because the composition itself is checked for duplicates,
            //the formulaTypedIdsWithParentTypedId Typed id is of the current template and the TypedId.Id of 
            //the user is only used to find the parent formula of the duplicate materials.
            var currentFormulaTypedId = new NorrorelTypedId()
            {
                Id = currentMaterialFormula.CloneFromId, DomainTypeName = compositionValue.MaterialTypeName
            };

            // Clone-source ids are only added when present (non-zero) and not already mapped,
            // always with a null parent.
            if (currentMaterialFormula.CloneFromId != 0 &&
                !formulaTypedIdsWithParentTypedId.ContainsKey(currentFormulaTypedId))
            {
                formulaTypedIdsWithParentTypedId.Add(currentFormulaTypedId, null);
            }
        }
    }

    /// <summary>
    /// Builds the main grid columns, where action columns depend on features and permissions; every
    /// dependent action routes through SetSaveMainProducts and its own handler, and header
    /// checkboxes apply a value to the visible editable rows.
    /// </summary>
    private NorrorelGridContext<PostProcessingActionRow> CreateMainLevelGridContext()
    {
        var ctx = new NorrorelGridContext<PostProcessingActionRow>();

        var applicationSettings = new ApplicationSettings(ClientContext);

        ctx.AddFieldText(NorrorelTranslateToken.Field_Code, x => x.ProductMaster.Code);

        ctx.AddFieldText(NorrorelTranslateToken.Field_Description, x => x.ProductMaster.DescriptionText);

        ctx.AddFieldText(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ProductMaster.DescriptionText)
            .WithIsVisible(false);

        ctx.AddFieldText(BestmixToken.Field_Site, x => x.ProductMaster.Site.DescriptionOrNoDescription)
            .WithIsOneWayBinding(true);

        ctx.AddFieldText(BestmixToken.Field_Customer, x => x.ProductMaster.Customer.DescriptionOrNoDescription)
            .WithIsOneWayBinding(true);

        if (applicationSettings.UseStatuses)
        {
            ctx.AddFieldText(BestmixToken.Field_Status, x => x.ProductMaster.Status.DescriptionOrNoDescription)
                .WithIsVisible(false);
        }

        ctx.AddFieldText(BestmixDomainType.Configuration.TranslateToken, x => x.Configuration)
            .WithIsOneWayBinding(true);

        // Any edit of the save cell re-syncs sub rows, since their save state mirrors whether any
        // main row saves.
        ctx.AddFieldCheckBox(PostProcessingAction.SaveProduct.TranslateToken, x => x.SaveProducts, true,
            async arg =>
            {
                await SyncSaveSubProducts();
            })
            .WithDynamicIsReadonly<PostProcessingActionRow>(x => x.SaveProductsReadonly)
            .WithShowHeaderCheckBox(true)
            .WithHeaderCheckboxChanged(SetMainLevelSaveProductSelected);

        if (Permissions.HasFeature(BestmixFeature.CreateDeclaration))
        {
            // The label column is a lookup over each row's own option list, and its replace
            // command opens the bulk replace dialog for main rows.
            ctx.AddFieldEnumLookup(PostProcessingAction.GenerateLabels.TranslateToken,
                    x => x.ProductLabelAction,
                    x => x.ProductLabelActions, null, null, selectedItemChanged: MainProductLabelActionChanged)
                .WithDynamicIsReadonly<PostProcessingActionRow>(x => x.GenerateLabelsReadOnly)
                .OnColumnReplaceValues = x =>
                ConstraintLabelActionReplace(x, ctx.SelectedItems, true);

        }

        // The report handler receives only the new value; it registers or unregisters the report
        // pages for the whole wizard.
        ctx.AddFieldCheckBox(PostProcessingAction.GenerateReports.TranslateToken, x => x.GenerateReports, true,
                onGridCellUserEdited: arg =>
                {
                    var selected = (bool)arg.CellValue;
                    return OnGenerateReportsSelected(selected);
                })
            .WithDynamicIsReadonly<PostProcessingActionRow>(x => x.GenerateReportsReadonly)
            .WithShowHeaderCheckBox(true)
            .WithHeaderCheckboxChanged(SetMainLevelGenerateReportsSelected);

        if (_hasAccessSendProducts)
        {
            ctx.AddFieldCheckBox(PostProcessingAction.SendProducts.TranslateToken, x => x.SendProducts, true,
                    onGridCellUserEdited: async arg =>
                    {
                        var isSelected = (bool)arg.CellValue;

                        var row = arg.CurrentRow as PostProcessingActionRow;

                        await SetSaveMainProducts(row, isSelected);

                        await OnSendProductsSelected(isSelected, arg);
                    })
                .WithDynamicIsReadonly<PostProcessingActionRow>(x => x.SendProductsReadOnly)
                .WithShowHeaderCheckBox(true)
                .WithHeaderCheckboxChanged(SetMainLevelSendProductsSelected);
        }

        ctx.AddFieldCheckBox(PostProcessingAction.SaveAsIngredient.TranslateToken, x => x.SaveAsIngredient, true,
                onGridCellUserEdited: async arg =>
                {
                    var isSelected = (bool)arg.CellValue;

                    var row = arg.CurrentRow as PostProcessingActionRow;

                    await SetSaveMainProducts(row, isSelected);

                    await OnSaveAsIngredientSelected(isSelected, arg);
                })
            .WithDynamicIsReadonly<PostProcessingActionRow>(x => x.SaveAsIngredientReadOnly)
            .WithShowHeaderCheckBox(true)
            .WithHeaderCheckboxChanged(SetMainLevelSaveAsIngredientSelected);

        if (_showProductPrices)
        {
            ctx.AddFieldCheckBox(PostProcessingAction.SaveProductPrice.TranslateToken, x => x.SaveProductPrice, true,
                    onGridCellUserEdited: async arg =>
                    {
                        var isSelected = (bool)arg.CellValue;

                        var row = arg.CurrentRow as PostProcessingActionRow;

                        await SetSaveMainProducts(row, isSelected);

                        await OnSaveProductPriceSelected(isSelected, arg);
                    })
                .WithDynamicIsReadonly<PostProcessingActionRow>(x => x.SaveProductPriceReadOnly)
                .WithShowHeaderCheckBox(true)
                .WithHeaderCheckboxChanged(SetMainLevelSaveProductPriceSelected);
        }

        // Items are read through a delegate each time, so rows rebuilt in the shared state show up
        // without replacing the context.
        ctx.DynamicItems = () => _sharedState.MainLevelActionRows;

        ctx.UserSettings =
            UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Product_PostProcessing_MainLevelGrid);
        ctx.ShowAutoFilterRow = true;

        return ctx;
    }

    /// <summary>
    /// A label action other than NoAction counts as selected and forces the save choice, in the
    /// same way as the other dependent actions.
    /// </summary>
    private async Task MainProductLabelActionChanged(PostProcessingActionRow row,
        BestmixProductLabelAction action)
    {
        var isSelected = action.Name != BestmixProductLabelAction.NoAction.Name;

        await SetSaveMainProducts(row, isSelected);

        await OnGenerateLabelsSelected(row, isSelected);
    }

    /// <summary>
    /// Builds the hierarchical sub grid; its header checkboxes are only shown in recipe
    /// post-processing, and dependent edits use SetSaveSubProducts instead of the main-level
    /// variant.
    /// </summary>
    private NorrorelGridContext<PostProcessingActionRow> CreateSubLevelGridContext()
    {
        var ctx = new NorrorelGridContext<PostProcessingActionRow>();

        var applicationSettings = new ApplicationSettings(ClientContext);

        // The code cell is decorated with the row's image, if it has one.
        ctx.AddFieldText(NorrorelTranslateToken.Field_Code, x => x.ProductMaster.Code)
            .WithDecorator(arg =>
                new NorrorelGridCellDecoration((arg.CurrentRow as PostProcessingActionRow)?.Image));

        ctx.AddFieldText(NorrorelTranslateToken.Field_Description, x => x.ProductMaster.DescriptionText);

        ctx.AddFieldText(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ProductMaster.DescriptionText)
            .WithIsVisible(false);

        ctx.AddFieldText(BestmixToken.Field_Site, x => x.ProductMaster.Site.DescriptionOrNoDescription)
            .WithIsOneWayBinding(true);

        ctx.AddFieldText(BestmixToken.Field_Customer, x => x.ProductMaster.Customer.DescriptionOrNoDescription)
            .WithIsOneWayBinding(true);

        if (applicationSettings.UseStatuses)
        {
            ctx.AddFieldText(BestmixToken.Field_Status, x => x.ProductMaster.Status.DescriptionOrNoDescription)
                .WithIsVisible(false);
        }

        ctx.AddFieldText(BestmixDomainType.Configuration.TranslateToken, x => x.Configuration)
            .WithIsOneWayBinding(true);

        ctx.AddFieldCheckBox(PostProcessingAction.SaveProduct.TranslateToken, x => x.SaveProducts, true,
                onGridCellUserEdited: arg =>
                {
                    var selected = (bool)arg.CellValue;
                    var row = arg.CurrentRow as PostProcessingActionRow;

                    // Unchecking save locks the label, send and price cells without clearing their
                    // values; save as ingredient stays editable.
                    if (selected is false)
                    {
                        row.GenerateLabelsReadOnly = true;
                        row.SendProductsReadOnly = true;
                        row.SaveProductPriceReadOnly = true;
                    }

                    return Task.CompletedTask;
                })
            .WithDynamicIsReadonly<PostProcessingActionRow>(x => x.SaveProductsReadonly);

        if (Permissions.HasFeature(BestmixFeature.CreateDeclaration))
        {
            ctx.AddFieldEnumLookup(PostProcessingAction.GenerateLabels.TranslateToken,
                    x => x.ProductLabelAction,
                    x => x.ProductLabelActions, null, null, selectedItemChanged: SubProductLabelActionChanged)
                .WithDynamicIsReadonly<PostProcessingActionRow>(x => x.GenerateLabelsReadOnly)
                .OnColumnReplaceValues = x =>
                ConstraintLabelActionReplace(x, ctx.SelectedItems, false);
        }

        ctx.AddFieldCheckBox(PostProcessingAction.GenerateReports.TranslateToken, x => x.GenerateReports, true,
                onGridCellUserEdited: arg =>
                {
                    var selected = (bool)arg.CellValue;
                    return OnGenerateReportsSelected(selected);
                })
            .WithDynamicIsReadonly<PostProcessingActionRow>(x => x.GenerateReportsReadonly)
            .WithShowHeaderCheckBox(_sharedState.IsRecipePostProcessing)
            .WithHeaderCheckboxChanged(SetSubLevelGenerateReportsSelected);

        if (_hasAccessSendProducts)
        {
            ctx.AddFieldCheckBox(PostProcessingAction.SendProducts.TranslateToken, x => x.SendProducts, true,
                    onGridCellUserEdited: arg =>
                    {
                        var selected = (bool)arg.CellValue;

                        var row = arg.CurrentRow as PostProcessingActionRow;

                        SetSaveSubProducts(row, selected);

                        return OnSendProductsSelected(selected, arg);
                    })
                .WithDynamicIsReadonly<PostProcessingActionRow>(x => x.SendProductsReadOnly)
                .WithShowHeaderCheckBox(_sharedState.IsRecipePostProcessing)
                .WithHeaderCheckboxChanged(SetSubLevelSendProductsSelected);
        }

        ctx.AddFieldCheckBox(PostProcessingAction.SaveAsIngredient.TranslateToken, x => x.SaveAsIngredient, true,
                onGridCellUserEdited: arg =>
                {
                    var selected = (bool)arg.CellValue;

                    var row = arg.CurrentRow as PostProcessingActionRow;

                    SetSaveSubProducts(row, selected);

                    return OnSaveAsIngredientSelected(selected, arg);
                })
            .WithDynamicIsReadonly<PostProcessingActionRow>(x => x.SaveAsIngredientReadOnly)
            .WithShowHeaderCheckBox(_sharedState.IsRecipePostProcessing)
            .WithHeaderCheckboxChanged(SetSubLevelSaveAsIngredientSelected);

        if (_showProductPrices)
        {
            ctx.AddFieldCheckBox(PostProcessingAction.SaveProductPrice.TranslateToken, x => x.SaveProductPrice, true,
                    onGridCellUserEdited: arg =>
                    {
                        var selected = (bool)arg.CellValue;

                        var row = arg.CurrentRow as PostProcessingActionRow;

                        SetSaveSubProducts(row, selected);

                        return OnSaveProductPriceSelected(selected, arg);
                    })
                .WithDynamicIsReadonly<PostProcessingActionRow>(x => x.SaveProductPriceReadOnly)
                .WithShowHeaderCheckBox(_sharedState.IsRecipePostProcessing)
                .WithHeaderCheckboxChanged(SetSubLevelSaveProductPriceSelected);
        }

        // Rows are hierarchical through each row's HierarchicalKey and ParentKeyReference, set
        // while the rows are built.
        ctx.DynamicItems = () => _sharedState.SubLevelActionRows;
        ctx.IsHierarchical = true;
        ctx.ShowAutoFilterRow = true;
        ctx.UserSettings =
            UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Product_PostProcessing_SubLevelGrid);

        ctx.AutomationId = AutomationIdHelper.GetCustomAutomationIdForNorrorelGridControl(BestmixToken.Field_SubProducts
            .TokenDefaultValue);

        return ctx;
    }

    /// <summary>
    /// Sub-level counterpart of MainProductLabelActionChanged; it does not re-sync sub rows,
    /// because that only reads main rows.
    /// </summary>
    private async Task SubProductLabelActionChanged(
        PostProcessingActionRow row, BestmixProductLabelAction action)
    {
        var isSelected = action.Name != BestmixProductLabelAction.NoAction.Name;
        SetSaveSubProducts(row, isSelected);
        await OnGenerateLabelsSelected(row, isSelected);
    }

    /// <summary>
    /// Header checkbox handler: only rows that are both editable and currently visible through the
    /// grid's filter change; a null visible list leaves everything as it was.
    /// </summary>
    private async void SetMainLevelSaveProductSelected(bool selected)
    {
        var visibleItems = MainLevelGridContext.VisibleItems();

        if (visibleItems is null)
            return;

        _sharedState.MainLevelActionRows.Where(a => a.SaveProductsReadonly is false &&
                                                    visibleItems.Contains(a))
            .ToList()
            .ForEach(a =>
            {
                a.SaveProducts = selected;
            });

        await SyncSaveSubProducts();
    }

    /// <summary>
    /// Sets reports on visible editable main rows, then lets OnGenerateReportsSelected add or drop
    /// the report pages.
    /// </summary>
    private async void SetMainLevelGenerateReportsSelected(bool selected)
    {
        var visibleItems = MainLevelGridContext.VisibleItems();

        if (visibleItems is null)
            return;

        _sharedState.MainLevelActionRows
            .Where(a => a.GenerateReportsReadonly is false &&
                        visibleItems.Contains(a))
            .ToList()
            .ForEach(a =>
            {
                a.GenerateReports = selected;
            });

        await OnGenerateReportsSelected(selected);
    }

    private async void SetSubLevelGenerateReportsSelected(bool selected)
    {
        var visibleItems = SubLevelGridContext.VisibleItems();

        if (visibleItems is null)
            return;

        _sharedState.SubLevelActionRows
            .Where(a => a.GenerateReportsReadonly is false &&
                        visibleItems.Contains(a))
            .ToList()
            .ForEach(a =>
            {
                a.GenerateReports = selected;
            });

        await OnGenerateReportsSelected(selected);
    }

    /// <summary>
    /// Registers both report pages at index 2, or 3 after a label step, when reports are turned on
    /// for the first time. Otherwise, when the pages exist, they are removed only if no row in
    /// either list still generates reports.
    /// </summary>
    private async Task OnGenerateReportsSelected(bool isSelected)
    {
        if (isSelected && !_sharedState.HasReportSteps)
        {
            var viewModel = new SelectReportConfigurationLegacyViewModel(_sharedState);
            var index = _sharedState.HasLabelStep ? 3 : 2;
            await Wizard.RegisterPage(viewModel, index);

            var viewModel2 = new ProductReportPreviewLegacyViewModel(_sharedState);
            await Wizard.RegisterPage(viewModel2, index + 1);

            _sharedState.HasReportSteps = true;
        }
        else if (_sharedState.HasReportSteps)
        {
            if (_sharedState.MainLevelActionRows.All(x => x.GenerateReports == false))
            {
                if (_sharedState.SubLevelActionRows.All(x => x.GenerateReports == false))
                {
                    await Wizard.UnregisterPage<SelectReportConfigurationLegacyViewModel>();
                    await Wizard.UnregisterPage<ProductReportPreviewLegacyViewModel>();

                    _sharedState.HasReportSteps = false;
                }
            }
        }
    }

    /// <summary>
    /// Sets send on visible editable main rows and ORs it into SaveProducts, so unselecting never
    /// clears a save. The save lock is then re-evaluated per row and the sub rows re-synced.
    /// </summary>
    private async void SetMainLevelSendProductsSelected(bool selected)
    {
        var visibleItems = MainLevelGridContext.VisibleItems();

        if (visibleItems is null)
            return;

        _sharedState.MainLevelActionRows
            .Where(a => a.SendProductsReadOnly is false && visibleItems.Contains(a))
            .ToList()
            .ForEach(a =>
            {
                // The assignment yields selected, so a row already saving keeps SaveProducts true
                // when send is turned off.
                a.SaveProducts |= a.SendProducts = selected;
            });

        _sharedState.MainLevelActionRows
            .Where(a => a.SendProductsReadOnly is false && visibleItems.Contains(a))
            .ToList()
            .ForEach(a => a.SaveProductsReadonly = a.ShouldDisableSaveProducts);

        await SyncSaveSubProducts();

        // Main row master ids are added only for rows that now send, and removed for the others.
        UpdateSendProductProductMasterIds(selected, true);
    }

    private void SetSubLevelSendProductsSelected(bool selected)
    {
        var visibleItems = SubLevelGridContext.VisibleItems();

        if (visibleItems is null)
            return;

        //changing SendProducts to true the SaveProducts is changed automatically by the UpdateSendProducts method... this is dont on purpose
        _sharedState.SubLevelActionRows
            .Where(a => a.SendProductsReadOnly is false && visibleItems.Contains(a))
            .ToList()
            .ForEach(a =>
            {
                // A sub row only starts sending when its save cell is editable or it already
                // saves; for example, a locked row that does not save stays unsent.
                a.SaveProducts |= a.SendProducts = selected && (a.SaveProductsReadonly is false || a.SaveProducts);
            });

        // Re-derives the sub-level ids from the rows' SendProducts values, not from visibility.
        UpdateSendProductProductMasterIds(selected, false);
    }

    /// <summary>
    /// Like the send header, but for save as ingredient, and it also adds or drops the ingredients
    /// page.
    /// </summary>
    private async void SetMainLevelSaveAsIngredientSelected(bool selected)
    {
        var visibleItems = MainLevelGridContext.VisibleItems();

        if (visibleItems is null)
            return;

        _sharedState.MainLevelActionRows
            .Where(a => a.SaveAsIngredientReadOnly is false && visibleItems.Contains(a))
            .ToList()
            .ForEach(a =>
            {
                a.SaveProducts |= a.SaveAsIngredient = selected;
            });

        _sharedState.MainLevelActionRows
            .Where(a => a.SaveAsIngredientReadOnly is false && visibleItems.Contains(a))
            .ToList()
            .ForEach(a => a.SaveProductsReadonly = a.ShouldDisableSaveProducts);

        await SyncSaveSubProducts();

        UpdateSaveAsIngredientProductMasterIds(selected, true);
        await RegisterOrUnregisterIngredientsPage(selected);
    }

    private async void SetSubLevelSaveAsIngredientSelected(bool selected)
    {
        var visibleItems = SubLevelGridContext.VisibleItems();

        if (visibleItems is null)
            return;

        //changing SaveAsIngredient to true the SaveProducts is changed automatically by the UpdateSaveAsIngredient method...
        //only for non-subproducts this is done on purpose (The checkbox is not readonly for subproducts and we only want to handle this when we want to)
        foreach (var row in _sharedState.SubLevelActionRows.Where(a =>
                         a.SaveAsIngredientReadOnly is false && visibleItems.Contains(a)).ToList())
        {
            if (!row.IsSubProduct)
            {
                // Only non-sub-product rows are forced to save; sub-products just get the
                // ingredient flag.
                row.SaveProducts |= selected;
            }

            row.SaveAsIngredient = selected;
        }

        UpdateSaveAsIngredientProductMasterIds(selected, false);

        // Unregistering happens only when no row in either list still saves as an ingredient.
        await RegisterOrUnregisterIngredientsPage(selected);
    }

    private async void SetMainLevelSaveProductPriceSelected(bool selected)
    {
        var visibleItems = MainLevelGridContext.VisibleItems();

        if (visibleItems is null)
            return;

        //changing SaveProductPrice to true the SaveProducts is changed automatically by the UpdateSaveProduct method...
        //only for non-subproducts this is done on purpose (The checkbox is not readonly for subproducts and we only want to handle this when we want to)
        _sharedState.MainLevelActionRows.Where(a => a.SaveProductPriceReadOnly is false && visibleItems.Contains(a))
            .ForEach(a =>
            {
                // Same OR pattern as the send header: a price selection forces SaveProducts on but
                // never clears it.
                a.SaveProducts |= a.SaveProductPrice = selected;
            });

        _sharedState.MainLevelActionRows.Where(a => a.SaveProductPriceReadOnly is false && visibleItems.Contains(a))
            .ForEach(a => a.SaveProductsReadonly = a.ShouldDisableSaveProducts);

        await SyncSaveSubProducts();

        UpdateSaveProductPriceProductMasterIds(selected, true);
    }

    private void SetSubLevelSaveProductPriceSelected(bool selected)
    {
        var visibleItems = SubLevelGridContext.VisibleItems();

        if (visibleItems is null)
            return;

        //changing SaveProductPrice to true the SaveProducts is changed automatically by the UpdateSaveProduct method...
        //only for non-subproducts this is done on purpose (The checkbox is not readonly for subproducts and we only want to handle this when we want to)
        _sharedState.SubLevelActionRows.Where(a => a.SaveProductPriceReadOnly is false && visibleItems.Contains(a))
            .ForEach(a => { a.SaveProducts |= a.SaveProductPrice = selected; });

        // Sub rows only record ids for recipe rows that save or can save, see
        // UpdateSaveProductPriceProductMasterIds.
        UpdateSaveProductPriceProductMasterIds(selected, false);
    }

    /// <summary>
    /// Walks every row of the level, not only the visible ones. With isSelected true it adds the
    /// ids of rows whose SendProducts is true and removes the rest; with false it removes every
    /// row's id.
    /// </summary>
    private void UpdateSendProductProductMasterIds(bool isSelected, bool isMainLevel)
    {
        if (isMainLevel)
        {
            foreach (var mainLevelActionRow in _sharedState.MainLevelActionRows)
            {
                if (isSelected && mainLevelActionRow.SendProducts)
                {
                    _sharedState.SendProductProductMasterIds.Add(mainLevelActionRow.ProductMasterId);
                }
                else
                {
                    _sharedState.SendProductProductMasterIds.Remove(mainLevelActionRow.ProductMasterId);
                }
            }
        }
        else
        {
            foreach (var subLevelActionRow in _sharedState.SubLevelActionRows)
            {
                if (isSelected && subLevelActionRow.SendProducts)
                {
                    _sharedState.SendProductProductMasterIds.Add(subLevelActionRow.ProductMasterId);
                }
                else
                {
                    _sharedState.SendProductProductMasterIds.Remove(subLevelActionRow.ProductMasterId);
                }
            }
        }
    }

    private void UpdateSaveAsIngredientProductMasterIds(bool isSelected, bool isMainLevel)
    {
        if (isMainLevel)
        {
            // At main level every main row's id is added or removed according to isSelected alone,
            // whatever the row's own flag.
            foreach (var mainLevelActionRow in _sharedState.MainLevelActionRows)
            {
                if (isSelected)
                {
                    _sharedState.SaveAsIngredientProductMasterIds.Add(mainLevelActionRow.ProductMasterId);
                }
                else
                {
                    _sharedState.SaveAsIngredientProductMasterIds.Remove(mainLevelActionRow.ProductMasterId);
                }
            }
        }
        else
        {
            foreach (var subLevelActionRow in _sharedState.SubLevelActionRows)
            {
                // At sub level an id is added only for recipe rows whose save cell is editable or
                // which already save; all other sub rows' ids are removed.
                if (isSelected &&
                    subLevelActionRow.FormulaTypeName == BestmixDomainType.Recipe.Name &&
                    (!subLevelActionRow.SaveProductsReadonly || subLevelActionRow.SaveProducts))
                {
                    _sharedState.SaveAsIngredientProductMasterIds.Add(subLevelActionRow.ProductMasterId);

                }
                else
                {
                    _sharedState.SaveAsIngredientProductMasterIds.Remove(subLevelActionRow.ProductMasterId);
                }
            }
        }
    }

    /// <summary>
    /// Same pattern as the ingredient ids, applied to the price id collection.
    /// </summary>
    private void UpdateSaveProductPriceProductMasterIds(bool isSelected, bool isMainLevel)
    {
        if (isMainLevel)
        {
            foreach (var mainLevelActionRow in _sharedState.MainLevelActionRows)
            {
                if (isSelected)
                {
                    _sharedState.SaveProductPriceProductMasterIds.Add(mainLevelActionRow.ProductMasterId);
                }
                else
                {
                    _sharedState.SaveProductPriceProductMasterIds.Remove(mainLevelActionRow.ProductMasterId);
                }
            }
        }
        else
        {
            foreach (var subLevelActionRow in _sharedState.SubLevelActionRows)
            {
                if (isSelected && subLevelActionRow.FormulaTypeName == BestmixDomainType.Recipe.Name &&
                    (!subLevelActionRow.SaveProductsReadonly || subLevelActionRow.SaveProducts))
                {
                    _sharedState.SaveProductPriceProductMasterIds.Add(subLevelActionRow.ProductMasterId);
                }
                else
                {
                    _sharedState.SaveProductPriceProductMasterIds.Remove(subLevelActionRow.ProductMasterId);
                }
            }
        }
    }

    /// <summary>
    /// The old entry for this master is removed first so that switching between label actions
    /// refreshes UseRecipeLabel instead of leaving a stale entry.
    /// </summary>
    private async Task OnGenerateLabelsSelected(PostProcessingActionRow row, bool isSelected)
    {
        _sharedState.LabelProductMasterInfos.RemoveWhere(x => x.Id == row.ProductMasterId);

        if (isSelected)
        {
            _sharedState.LabelProductMasterInfos.Add(new LabelProductMasterInfo()
            {
                Id = row.ProductMasterId,
                UseRecipeLabel = row.ProductLabelActionName == BestmixProductLabelAction.UseRecipeLabel.Name,
            });
        }

        await RegisterOrUnregisterProductLabelPreviewPage(isSelected);
    }

    /// <summary>
    /// Adds or removes the edited row's master id; the task completes synchronously.
    /// </summary>
    private async Task OnSendProductsSelected(bool isSelected, RowCellValue row)
    {
        var item = row.CurrentRow.Cast<PostProcessingActionRow>();

        if (isSelected)
        {
            _sharedState.SendProductProductMasterIds.Add(item.ProductMasterId);
        }
        else
        {
            _sharedState.SendProductProductMasterIds.Remove(item.ProductMasterId);
        }

        await Task.CompletedTask;
    }

    /// <summary>
    /// Besides updating the id collection, this can add or drop the ingredients page.
    /// </summary>
    private async Task OnSaveAsIngredientSelected(bool isSelected, RowCellValue row)
    {
        var item = row.CurrentRow.Cast<PostProcessingActionRow>();

        if (isSelected)
        {
            _sharedState.SaveAsIngredientProductMasterIds.Add(item.ProductMasterId);
        }
        else
        {
            _sharedState.SaveAsIngredientProductMasterIds.Remove(item.ProductMasterId);
        }

        await RegisterOrUnregisterIngredientsPage(isSelected);
    }

    private async Task OnSaveProductPriceSelected(bool isSelected, RowCellValue row)
    {
        var item = row.CurrentRow.Cast<PostProcessingActionRow>();

        if (isSelected)
        {
            _sharedState.SaveProductPriceProductMasterIds.Add(item.ProductMasterId);
        }
        else
        {
            _sharedState.SaveProductPriceProductMasterIds.Remove(item.ProductMasterId);
        }

        await Task.CompletedTask;
    }

    /// <summary>
    /// Registers the label preview at index 2 on the first selection. Otherwise it removes the page
    /// only when every row in both lists has NoAction and the wizard still has the page, then
    /// clears HasLabelStep.
    /// </summary>
    private async Task RegisterOrUnregisterProductLabelPreviewPage(bool isSelected)
    {
        if (isSelected && !_sharedState.HasLabelStep)
        {
            var viewModel = new ProductLabelPreviewViewModel(_sharedState);
            await Wizard.RegisterPage(viewModel, 2);
            _sharedState.HasLabelStep = true;
        }
        else if (_sharedState.HasLabelStep)
        {
            if (_sharedState.MainLevelActionRows.All(x =>
                    x.ProductLabelActionName == BestmixProductLabelAction.NoAction.Name))
            {
                if (_sharedState.SubLevelActionRows.All(x =>
                        x.ProductLabelActionName == BestmixProductLabelAction.NoAction.Name))
                {
                    if (Wizard.HasPage<ProductLabelPreviewViewModel>())
                    {
                        await Wizard.UnregisterPage<ProductLabelPreviewViewModel>();
                        _sharedState.HasLabelStep = false;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Registers the ingredients page at the index computed from the other optional steps; it is
    /// removed only when no row in either list saves as an ingredient.
    /// </summary>
    private async Task RegisterOrUnregisterIngredientsPage(bool isSelected)
    {
        if (isSelected && !_sharedState.HasIngredientsStep)
        {
            var viewModel = new ProductIngredientsViewModel(_sharedState);
            await Wizard.RegisterPage(viewModel, GetIngredientsStepPageIndex());
            _sharedState.HasIngredientsStep = true;
        }
        else if (_sharedState.HasIngredientsStep)
        {
            if (_sharedState.MainLevelActionRows.All(x =>
                    x.SaveAsIngredient == false))
            {
                if (_sharedState.SubLevelActionRows.All(x =>
                        x.SaveAsIngredient == false))
                {
                    await Wizard.UnregisterPage<ProductIngredientsViewModel>();
                    _sharedState.HasIngredientsStep = false;
                }
            }
        }
    }

    /// <summary>
    /// Starts after the two fixed steps and skips the compliance step (one page), the label step
    /// (one page) and the report steps (two pages); for example, compliance and reports without
    /// labels give 2 + 1 + 2 = 5.
    /// </summary>
    private int GetIngredientsStepPageIndex()
    {
        int index = 2;

        if (_sharedState.HasComplianceStep)
            index++;

        if (_sharedState.HasLabelStep)
            index++;

        if (_sharedState.HasReportSteps)
            index += 2;

        return index;
    }

    /// <inheritdoc />
    public override async Task<bool> EvaluatePage()
    {
        // A failing base evaluation ends here and leaves this page's errors untouched.
        var result = await base.EvaluatePage();

        if (!result)
            return false;

        Errors.Clear();
        // While this flag is false the page never passes evaluation.
        if (!_evaluate)
            return false;

        // Fails only when every row in both lists has neither reports nor save selected; a single
        // sub row that saves is enough to pass.
        if (_sharedState.MainLevelActionRows.All(x => x.GenerateReports is false && x.SaveProducts is false))
        {
            if (_sharedState.SubLevelActionRows.All(x => x.GenerateReports is false && x.SaveProducts is false))
            {
                Errors.Add(BestmixToken.ErrMsg_CreateProductsNoActionSelected);
                return false;
            }
        }

        // After passing, the report, save, label and price cells of every row are locked so the
        // choices can no longer change.
        _sharedState.MainLevelActionRows.ForEach(x => x.GenerateReportsReadonly = true);
        _sharedState.MainLevelActionRows.ForEach(x => x.SaveProductsReadonly = true);
        _sharedState.MainLevelActionRows.ForEach(x => x.GenerateLabelsReadOnly = true);
        _sharedState.MainLevelActionRows.ForEach(x => x.SaveProductPriceReadOnly = true);

        _sharedState.SubLevelActionRows.ForEach(x => x.GenerateReportsReadonly = true);
        _sharedState.SubLevelActionRows.ForEach(x => x.SaveProductsReadonly = true);
        _sharedState.SubLevelActionRows.ForEach(x => x.GenerateLabelsReadOnly = true);
        _sharedState.SubLevelActionRows.ForEach(x => x.SaveProductPriceReadOnly = true);

        return true;
    }


    #endregion

    #region Public members

    /// <summary>
    /// Fixed in the constructor; decides the view name and whether the sub grid is built.
    /// </summary>
    public bool IsMultiLevelRecipe { get; }


    #endregion

    /// <summary>
    /// Read by EvaluatePage, which returns false while it is false.
    /// </summary>
    private bool _evaluate = true;

    /// <summary>
    /// Holds the name of the active view; an ordinal comparison skips the change notification when
    /// the same name is set again.
    /// </summary>
    public string? CurrentView
    {
        get;
        set
        {
            if (String.Equals(field, value, StringComparison.Ordinal))
            {
                return;
            }

            field = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Exposes the base Views collection through the multiple-views interface.
    /// </summary>
    IDictionary<object, object> ICanHaveMultipleViews.Views => Views;

    /// <summary>
    /// Opens the bulk replace dialog for the label column. The replace callback picks rows, then
    /// sets each one's label action and runs the same change handler as a single cell edit, so
    /// pages and label infos stay in sync. An empty or null row list opens nothing.
    /// </summary>
    private async Task ConstraintLabelActionReplace(IList rows,
        NorrorelObservableCollection<PostProcessingActionRow> selectedRows, bool mainRows)
    {
        if (rows is { Count: > 0 })
        {
            // The option list passed to the dialog is the one built with false.
            var labelActions = BestmixProductLabelAction.GetProductLabelActions(false);

            NorrorelTranslateToken columnHeader = PostProcessingAction.GenerateLabels.TranslateToken;

            async Task ReplaceValue(ReplaceInputFields inputFields)
            {
                var newLabelAction = inputFields.NewValue as BestmixProductLabelAction;

                // Either the grid's selected rows, or those given rows whose action differs from
                // the new one; in both cases only rows whose label cell is editable and which are
                // being saved.
                var validRows = (inputFields.NorrorelReplaceRowSelection == NorrorelReplaceRowSelection.SelectedRows
                        ? selectedRows
                        : rows.Cast<PostProcessingActionRow>()
                            .Where(r => r.ProductLabelActionName != newLabelAction.Name))
                    .Where(x => x.GenerateLabelsReadOnly is false && x.SaveProducts);

                // Replacing a specific old value further limits the rows to those currently
                // holding it.
                if (inputFields.SelectedReplaceOptionName
                    == NorrorelReplaceDialogOption.ReplaceValueWith.Name)
                {
                    var oldConstraintType = inputFields.OldValue as BestmixProductLabelAction;
                    validRows = validRows.Where(r => r.ProductLabelActionName == oldConstraintType.Name);
                }

                // The filter reads ProductLabelActionName, which the loop changes, so the rows are
                // fixed in a list before any is changed.
                var validRowsList = validRows.ToList();

                if (mainRows)
                {
                    foreach (var row in validRowsList)
                    {
                        row.ProductLabelActionName = newLabelAction.Name;
                        await MainProductLabelActionChanged(row, newLabelAction);
                    }
                }
                else
                {
                    foreach (var row in validRowsList)
                    {
                        row.ProductLabelActionName = newLabelAction.Name;
                        await SubProductLabelActionChanged(row, newLabelAction);
                    }
                }
            }

            // The dialog gets the column header, the callback, the options, the post-processing
            // mode, the grid level and the selected row count; null values are not allowed and the
            // all-rows choice is enabled.
            var vm = new ReplaceLabelActionDialogViewModel<BestmixProductLabelAction>(
                columnHeader, ReplaceValue, labelActions,
                _sharedState.IsRecipePostProcessing, mainRows,
                allowNull: false, selectedRows.Count, isAllRowsEnabled: true);

            await DialogProvider.ShowDialog(vm);
        }
    }
}
