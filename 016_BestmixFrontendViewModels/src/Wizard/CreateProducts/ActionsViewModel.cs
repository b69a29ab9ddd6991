/*
 * Lists, for a recipe being post-processed, one row per product master linked to the recipe or to
 * a sub-recipe in its composition, and lets the user pick per row which actions to run: save
 * product, generate labels, generate reports, send, save as ingredient and save price.
 * OnInitialized fills the main-level and sub-level row lists in the shared state, builds one grid
 * context per level, and inserts the label, report and ingredient wizard pages that the
 * preselected actions need. Cell and header checkbox handlers keep each row's SaveProducts in line
 * with its other actions, mirror selections into the shared product master id sets, and add or
 * remove follow-up pages. The shared state is the only channel to the later wizard pages.
 * EvaluatePage requires at least one saving or reporting row and then locks most action editors.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Dialog;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Helpers;
using Bestmix.Domain;
using Bestmix.Domain.Dtos.PostProcessing;
using Bestmix.Domain.Dtos.ProductMasters;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common.Replace;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Frontend.ViewModels.Wizard.CreateMultipleSitesProducts;
using Bestmix.Frontend.ViewModels.Wizard.CreateProducts.ProductIngredients;

namespace Bestmix.Frontend.ViewModels.Wizard.CreateProducts;

public partial class ActionsViewModel : WizardExPageViewModelBase, ICanHaveMultipleViews
{
    /// <summary>
    /// Holds the row lists, the page flags (HasLabelStep, HasReportSteps, HasIngredientsStep) and
    /// the product master id sets, so every later page reads what this page writes here.
    /// </summary>
    private readonly ISharedCreateProducts _sharedState;
    /// <summary>
    /// Computed once in the constructor and used twice: to decide whether the send column is added
    /// at all and to clear SendProducts on every row built without this access.
    /// </summary>
    private readonly bool _hasAccessSendProducts;
    /// <summary>
    /// Like the send flag, this decides both whether the price column exists and whether
    /// SaveProductPrice is cleared when rows are built.
    /// </summary>
    private readonly bool _showProductPrices;
    /// <summary>
    /// Only false while OnActivated runs Wizard.SyncPages in the multiple-sites flow, so any
    /// EvaluatePage call made during that sync returns false.
    /// </summary>
    private bool _evaluate;
    /// <summary>
    /// Backing fields for the two grids; the sub-level context stays null unless the recipe is
    /// multi-level.
    /// </summary>
    private NorrorelGridContext<PostProcessingActionRow> _mainLevelGridContext;
    private NorrorelGridContext<PostProcessingActionRow> _subLevelGridContext;
    /// <summary>
    /// Backing field for CurrentView, which the constructor sets to either the multi or the single
    /// view name.
    /// </summary>
    private string _currentView;

    public ActionsViewModel(ISharedCreateProducts sharedState)
    {
        // A null shared state fails at once, before any other member reads it.
        _sharedState = sharedState ?? throw new ArgumentNullException();
        // Precondition for the whole page: only recipe post-processing with a Recipe entity is
        // supported, and the cast to Recipe later on relies on it.
        Ensure.That(_sharedState.IsRecipePostProcessing && _sharedState.Entity is Recipe, "The Perf PP flow only supports Recipe PostProcessing");
        _evaluate = true;
        // Sending needs both the product management feature and the send function permission.
        _hasAccessSendProducts = Permissions.HasFeature(BestmixFeature.ManageProducts) && Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductFunction_SendProducts);
        // ShowPrices comes from the base class; prices also need the show-prices function
        // permission.
        _showProductPrices = ShowPrices && Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductFunction_ShowPrices);

        // The header is the select-items label, filled with the lower-cased text of DisplayToken.
        Header = BestmixToken.UILabel_SelectTheItems.WithParamsToLower(DisplayToken);
        // A recipe is multi-level as soon as one composition line is a recipe base; this picks the
        // view and decides in OnInitialized whether a sub-level grid is created.
        IsMultiLevelRecipe = _sharedState.Entity.Composition.Any(c => c.IsRecipeBase);
        CurrentView = IsMultiLevelRecipe ? EProductsView.MultiView.ToString() : EProductsView.SingleView.ToString();
    }

    /// <summary>
    /// Also used in the header text that the constructor builds.
    /// </summary>
    public override NorrorelTranslateToken DisplayToken => NorrorelTranslateToken.Button_Actions;

    /// <summary>
    /// Setting the same context again raises no change notification; a different one makes the
    /// bound view pick up the new grid.
    /// </summary>
    public NorrorelGridContext<PostProcessingActionRow> MainLevelGridContext
    {
        get => _mainLevelGridContext;
        set
        {
            if (Equals(_mainLevelGridContext, value))
            {
                return;
            }

            _mainLevelGridContext = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Same change guard as the main-level context; only assigned for multi-level recipes.
    /// </summary>
    public NorrorelGridContext<PostProcessingActionRow> SubLevelGridContext
    {
        get => _subLevelGridContext;
        set
        {
            if (Equals(_subLevelGridContext, value))
            {
                return;
            }

            _subLevelGridContext = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Fixed at construction from the recipe composition; it is never recomputed when rows are
    /// rebuilt.
    /// </summary>
    public bool IsMultiLevelRecipe { get; }

    /// <summary>
    /// In the multiple-sites flow the wizard already holds PageCount extra pages in front, so every
    /// index this page registers at is shifted by that count; for example with PageCount 3 the
    /// label page goes to 5 instead of 2.
    /// </summary>
    private int PageIndexModifier => _sharedState.IsMultipleSitesPostProcessing ? ((ISharedCreateProductsMultipleSites)_sharedState).PageCount : 0;

    /// <summary>
    /// Rows are populated before anything else because the page-registration checks below scan both
    /// row lists.
    /// </summary>
    public override async Task OnInitialized()
    {
        await base.OnInitialized();
        await PopulatePostProcessingActionRows();
        // Grid contexts read the shared lists through DynamicItems, so they can be created after
        // population without copying rows.
        MainLevelGridContext = CreateMainLevelGridContext();
        if (IsMultiLevelRecipe)
        {
            SubLevelGridContext = CreateSubLevelGridContext();
        }

        // Each block is guarded by its step flag, so a page already added (also possibly during
        // row population through the Register helpers) is not added a second time.
        if (!_sharedState.HasLabelStep)
        {
            // The label step is needed when any row in either list has a label action other than
            // NoAction.
            var hasAnyLabelStep = _sharedState.MainLevelActionRows.Any(x => x.ProductLabelActionName != BestmixProductLabelAction.NoAction.Name) ||
                                  _sharedState.SubLevelActionRows.Any(x => x.ProductLabelActionName != BestmixProductLabelAction.NoAction.Name);
            if (hasAnyLabelStep)
            {
                var page = new ProductLabelPreviewViewModel(_sharedState);
                // The label preview page sits directly after the first pages, at index 2 plus the
                // multiple-sites shift.
                await Wizard.RegisterPage(page, 2 + PageIndexModifier);
                _sharedState.HasLabelStep = true;
            }
        }

        if (!_sharedState.HasReportSteps)
        {
            // The report steps are needed when any row in either list generates reports.
            var hasGenerateReports = _sharedState.MainLevelActionRows.Any(x => x.GenerateReports) ||
                                     _sharedState.SubLevelActionRows.Any(x => x.GenerateReports);
            if (hasGenerateReports)
            {
                // The configuration page takes index 2, or 3 when the label page already holds
                // index 2; the preview follows directly. Example: label step present and shift 0
                // gives configuration at 3 and preview at 4.
                var configPageIndex = _sharedState.HasLabelStep ? 3 : 2;
                configPageIndex += PageIndexModifier;
                var configurationsPage = new SelectReportConfigurationViewModel(_sharedState);
                await Wizard.RegisterPage(configurationsPage, configPageIndex);
                var reportPreviewPage = new ProductReportPreviewViewModel(_sharedState);
                await Wizard.RegisterPage(reportPreviewPage, configPageIndex + 1);
                _sharedState.HasReportSteps = true;
            }
        }

        // The ingredients step is needed when any row in either list is saved as an ingredient.
        if (!_sharedState.HasIngredientsStep)
        {
            var hasSaveAsIngredients = _sharedState.MainLevelActionRows.Any(x => x.SaveAsIngredient) ||
                                       _sharedState.SubLevelActionRows.Any(x => x.SaveAsIngredient);
            if (hasSaveAsIngredients)
            {
                // The index depends on the compliance, label and report steps, so it is computed
                // only after those flags were settled above.
                var indexForIngredients = GetIngredientsStepPageIndex();
                var page = new ProductIngredientsViewModel(_sharedState);
                await Wizard.RegisterPage(page, indexForIngredients);
                _sharedState.HasIngredientsStep = true;
            }
        }
    }

    /// <summary>
    /// Opens every node of the hierarchical sub-level grid once the view exists; the null check
    /// skips single-level recipes, which have no sub-level grid.
    /// </summary>
    public override async Task OnViewLoaded()
    {
        await base.OnViewLoaded();
        SubLevelGridContext?.ExpandAllNodes.Invoke();
    }

    /// <summary>
    /// In the multiple-sites flow this page may finish the wizard, and the page list is
    /// resynchronised on each activation.
    /// </summary>
    public override async Task OnActivated()
    {
        if (_sharedState.IsMultipleSitesPostProcessing)
        {
            Wizard.CanFinish = true;
            Wizard.IsFinishEnabled = true;
            // Turning _evaluate off around SyncPages makes any evaluation triggered by the sync
            // return false instead of validating and locking rows.
            _evaluate = false;
            await Wizard.SyncPages();
            _evaluate = true;
        }

        await base.OnActivated();
    }

    /// <summary>
    /// Rebuilds both row lists: one row per product master linked to each recipe taking part in the
    /// composition tree, main rows for the recipe itself and sub rows for its sub-recipes. The tree
    /// and the participating recipe nodes are kept in the shared state for the pages after this one.
    /// </summary>
    private async Task PopulatePostProcessingActionRows()
    {
        // Both lists are emptied first so a repeated population does not add the same rows twice.
        _sharedState.MainLevelActionRows.Clear();
        _sharedState.SubLevelActionRows.Clear();

        // Safe by the constructor precondition that the entity is a Recipe.
        var recipe = (Recipe)_sharedState.Entity;
        // Lets the participation helper resolve a typed id to a sub-recipe; ToDictionary throws if
        // two included sub-recipes share a typed id.
        var subRecipeByTypedId = recipe.IncludedSubRecipes.ToDictionary(x => x.GetTypedId());
        // Built only when missing, so the tree from the first population is reused on later ones
        // and by later pages.
        _sharedState.MaterialTree ??= Bestmix.Business.Helpers.Formulas.FormulaMaterialTreeHelper.BuildTreeFromComposition(recipe);
        // Every sub-recipe takes part, except those rejected on base in their parent's composition.
        _sharedState.ParticipatingRecipeNodeIds ??= RecipeSharedDomainPostProcessingHelper.DetermineParticipatingRecipeNodeIds(
            recipe, _sharedState.MaterialTree, typedId => subRecipeByTypedId.GetValueForKey(typedId), _ => true);

        // Clones (negative ids) get the rows of the recipe they were cloned from.
        var recipeIdByCloneId = recipe.IncludedSubRecipes.Where(x => x.Id < 0).ToDictionary(x => x.Id, x => x.CloneFromId);
        // Node 0 is the root, which stands for the recipe itself and uses its id; every other
        // participating node takes the id from its typed id in the tree.
        var recipeNodes = _sharedState.MaterialTree.TreeNodes
            .Where(x => _sharedState.ParticipatingRecipeNodeIds.Contains(x.NodeId))
            .Select(x => (Node: x, IdForTypedId: x.NodeId == 0 ? recipe.Id : _sharedState.MaterialTree.GetTypedIdForNodeId(x.NodeId).Id))
            .ToList();
        // Clone ids are mapped back to their source ids and duplicates removed, so each recipe is
        // asked for only once in the request.
        var recipeIds = recipeNodes.Select(x => RecipeSharedDomainPostProcessingHelper.EnsureOriginalFormulaId(x.IdForTypedId, recipeIdByCloneId)).Distinct().ToList();

        // One request returns both the product masters and the recipe-to-master links for all
        // these recipes.
        var response = (await ApiClient.ExecuteFunction(ApiFunction.GetListProductMastersByRecipeIds, new ProductMaster(),
                new FunctionArgument().WithIntList(recipeIds)))
            .Result.Json.FromJson<GetListProductMastersByRecipeIdsResponse>();
        // A missing master list counts as empty. In the link ordering below, with
        // ProductMastersSequence holding master 7 at 0 and master 3 at 1, links to masters 3, 7
        // and 9 come out as 7, 3, 9, because a master absent from the sequence sorts at
        // int.MaxValue.
        var productMasters = response.ListProductMasters ?? [];

        // Masters follow the sequence of the recipe's product masters screen when one is given,
        // else the link sequence.
        var recipeProductMasterLinks = (response.RecipeProductMasterLinks?.Values ?? Enumerable.Empty<Bestmix.Domain.Dtos.RecipeProductMaster>())
            .OrderBy(x => _sharedState.ProductMastersSequence.Any()
                ? _sharedState.ProductMastersSequence.ContainsKey(x.ProductMasterId) ? _sharedState.ProductMastersSequence[x.ProductMasterId] : int.MaxValue
                : x.Sequence)
            .ToList();

        // Only configurations the user may read are fetched; rows without one use the defaults.
        var configIds = productMasters.Where(x => x.ProductMasterConfigurationMainId.HasValue && x.ProductMasterConfigurationMain.HasReadPermission).Select(x => x.ProductMasterConfigurationMainId.Value)
            .Union(productMasters.Where(x => x.ProductMasterConfigurationSubId.HasValue && x.ProductMasterConfigurationSub.HasReadPermission).Select(x => x.ProductMasterConfigurationSubId.Value))
            .ToList();
        // The main and sub configuration ids are united, so an id used in both roles is fetched
        // once; with no ids no request is made and an empty list is stored.
        _sharedState.ProductMasterConfigurations = configIds.Any()
            ? (await ExecuteFunction(ApiFunction.GetConfigurationsById, new Configuration(), new FunctionArgument().WithIntList(configIds))).Result.Json.FromJson<List<Configuration>>()
            : [];

        // Recipe labels are fetched once and shared by all nodes; a master with a recipe label
        // starts with GenerateLabel.
        var recipeLabels = await GetRecipeLabels();
        // The same recipe id can come from several nodes, for example a clone and its source, and
        // each node produces its own rows with its own node id.
        foreach (var (node, idForTypedId) in recipeNodes)
        {
            // Clones resolve to the id whose links were loaded, while idForTypedId keeps the
            // clone's own id for the row.
            var recipeId = RecipeSharedDomainPostProcessingHelper.EnsureOriginalFormulaId(idForTypedId, recipeIdByCloneId);
            // First throws when a link points to a master missing from the returned list.
            var recipeProductMasters = recipeProductMasterLinks
                .Where(x => x.RecipeId == recipeId)
                .Select(x => productMasters.First(y => y.Id == x.ProductMasterId))
                .ToList();
            await AddRowsForRecipe(recipeId, idForTypedId, node, recipeProductMasters, recipeLabels);
        }

        // Aligns the sub-level rows with the main-level save choice and applies create-permission
        // checks to the rows just built.
        await SyncSaveSubProducts();
    }

    /// <summary>
    /// Builds one row per product master of one recipe node. The root node gives main-level rows
    /// and every other node gives sub-level rows; the row takes its configuration from the master's
    /// sub configuration id when it is a sub formula, otherwise from its main id.
    /// </summary>
    private async Task AddRowsForRecipe(int recipeId, int idForTypedId, NorrorelTreeNode rootTreeNode, List<ListProductMaster> productMasters, List<RecipeLabel> recipeLabels)
    {
        // Rows here are for recipe masters, not existing products, so the isProduct exceptions in
        // AddRowForProductMaster do not apply.
        var isProduct = false;
        var typeName = BestmixDomainType.Recipe.Name;
        foreach (var listProductMaster in productMasters)
        {
            // SaveProductsReadonly starts locked; only main-level rows are unlocked again below.
            var row = new PostProcessingActionRow(recipeId, typeName, listProductMaster, idForTypedId)
            {
                RecipeId = recipeId,
                PostProcessingRecipeId = idForTypedId,
                IsSubFormula = rootTreeNode.NodeId != 0,
                IsRejected = false,
                SaveProductsReadonly = true,
            };
            // No match, for example when the user may not read the configuration, leaves
            // configuration null, and every setting then falls back to its default.
            var configuration = _sharedState.ProductMasterConfigurations.FirstOrDefault(x => x.Id == (row.IsSubFormula ? listProductMaster?.ProductMasterConfigurationSubId : listProductMaster?.ProductMasterConfigurationMainId));
            // Defaults to false when there is no configuration or no settings.
            row.SetValidTillDateForPreviousProduct = configuration?.Settings?.SetValidTillDateForPreviousProductVersion ?? false;
            // No existing product is passed, so the SaveProducts default in AddRowForProductMaster
            // depends only on the configuration.
            await AddRowForProductMaster(row, rootTreeNode, isProduct, null, listProductMaster, configuration, recipeLabels);

            if (!row.IsSubFormula)
            {
                // Must run after AddRowForProductMaster, which may have locked SaveProducts
                // because another action forces it; ShouldDisableSaveProducts decides the final
                // state of the main-level editor.
                row.SaveProductsReadonly = row.ShouldDisableSaveProducts;
            }
        }
    }

    /// <summary>
    /// Sets a row's actions in a fixed order: configuration defaults, rejection, feature and
    /// permission overrides, sub-product clearing, then dependent actions that force saving, and
    /// finally adds the row to its list. A later step overrides an earlier one, so moving a block
    /// changes the result.
    /// </summary>
    private async Task AddRowForProductMaster(PostProcessingActionRow row, NorrorelTreeNode treeNode, bool isProduct, Product product, ListProductMaster listProductMaster, Configuration configuration, List<RecipeLabel> recipeLabels)
    {
        row.ConfigurationId = configuration?.Id;
        // Reports default to selected when there is no configuration or the action is missing from
        // it.
        row.GenerateReports = configuration?.Settings?.PostProcessingActions?.FirstOrDefault(x => x.ActionName == PostProcessingAction.GenerateReports.Name)?.IsSelected ?? true;
        row.ProductActivationTypeName = configuration?.Settings?.PostProcessingProductActivationTypeName;
        // With no product, SaveProducts follows the configuration's SaveProduct action, defaulting
        // to true; for example a configuration without that action still saves.
        row.SaveProducts = (product == null || (!_sharedState.IsRecipePostProcessing && !row.IsSubProduct)) && (configuration?.Settings?.PostProcessingActions?.FirstOrDefault(x => x.ActionName == PostProcessingAction.SaveProduct.Name)?.IsSelected ?? true);
        // A recipe label for this master selects GenerateLabel regardless of the configuration;
        // its choice list is built with the recipe post-processing flag.
        if (recipeLabels.Exists(l => l.ProductMasterId == listProductMaster?.Id))
        {
            row.ProductLabelActionName = BestmixProductLabelAction.GenerateLabel.Name;
            row.ProductLabelActions = BestmixProductLabelAction.GetProductLabelActions(_sharedState.IsRecipePostProcessing);
        }
        else if (configuration?.Settings?.PostProcessingActions?.FirstOrDefault(x => x.ActionName == PostProcessingAction.GenerateLabels.Name)?.IsSelected ?? true)
        {
            // Without a recipe label, the configuration's GenerateLabels action decides,
            // defaulting to selected.
            row.ProductLabelActionName = BestmixProductLabelAction.GenerateLabel.Name;
            row.ProductLabelActions = BestmixProductLabelAction.GetProductLabelActions();
        }
        else
        {
            row.ProductLabelActionName = BestmixProductLabelAction.NoAction.Name;
            row.ProductLabelActions = BestmixProductLabelAction.GetProductLabelActions();
        }

        // Unlike saving, reports and labels, these three actions default to off when the
        // configuration does not mention them.
        row.SendProducts = configuration?.Settings?.PostProcessingActions?.FirstOrDefault(x => x.ActionName == PostProcessingAction.SendProducts.Name)?.IsSelected ?? false;
        row.SaveAsIngredient = configuration?.Settings?.PostProcessingActions?.FirstOrDefault(x => x.ActionName == PostProcessingAction.SaveAsIngredient.Name)?.IsSelected ?? false;
        row.SaveProductPrice = configuration?.Settings?.PostProcessingActions?.FirstOrDefault(x => x.ActionName == PostProcessingAction.SaveProductPrice.Name)?.IsSelected ?? false;

        // A rejected row has every action cleared and locked, so nothing later in this method can
        // switch it back on except the dependent-action blocks, which only react to actions
        // already on.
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

        // Without the declaration feature no label can be made, whatever the configuration or
        // recipe label chose.
        if (!Permissions.HasFeature(BestmixFeature.CreateDeclaration))
        {
            row.ProductLabelActionName = BestmixProductLabelAction.NoAction.Name; // overruled properties, can't create declarations so no label is going to be created
        }
        // Price saving is cleared when prices may not be shown; the price column is then not added
        // either.
        if (!_showProductPrices)
        {
            row.SaveProductPrice = false;
        }
        // Sending is cleared without send access; the send column is then not added either.
        if (!_hasAccessSendProducts)
        {
            row.SendProducts = false;
        }

        // Sub product checks
        if (row.IsSubProduct)
        {
            // Sub products keep their SaveProducts value but lose every other action, and those
            // editors are locked.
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

        // Any label action forces the product to be saved and locks that choice, adds the label
        // page if needed and records the master with whether it uses the recipe label.
        if (row.ProductLabelActionName != BestmixProductLabelAction.NoAction.Name && !(_sharedState.IsRecipePostProcessing && isProduct))
        {
            row.SaveProducts = true;
            row.SaveProductsReadonly = true;
            await RegisterOrUnregisterProductLabelPreviewPage(true);
            _sharedState.LabelProductMasterInfos.Add(new LabelProductMasterInfo()
            {
                Id = listProductMaster.Id,
                UseRecipeLabel = row.ProductLabelActionName == BestmixProductLabelAction.UseRecipeLabel.Name,
            });
        }

        // Sending needs a saved product, so saving is forced and locked, and the master id is
        // recorded for the send step.
        if (row.SendProducts && !(_sharedState.IsRecipePostProcessing && isProduct))
        {
            row.SaveProducts = true;
            row.SaveProductsReadonly = true;
            _sharedState.SendProductProductMasterIds.Add(listProductMaster.Id);
        }

        // Saving as ingredient forces saving, adds the ingredients page if needed and records the
        // master id.
        if (row.SaveAsIngredient && !(_sharedState.IsRecipePostProcessing && isProduct))
        {
            row.SaveProducts = true;
            row.SaveProductsReadonly = true;
            await RegisterOrUnregisterIngredientsPage(true);
            _sharedState.SaveAsIngredientProductMasterIds.Add(listProductMaster.Id);
        }

        // Saving the price forces saving and records the master id.
        if (row.SaveProductPrice && !(_sharedState.IsRecipePostProcessing && isProduct))
        {
            row.SaveProducts = true;
            row.SaveProductsReadonly = true;
            _sharedState.SaveProductPriceProductMasterIds.Add(listProductMaster.Id);
        }

        // Rejected rows are not listed at all. Sub-level rows get their node id as key and the
        // parent node id as reference so the hierarchical grid can nest them.
        if (!row.IsRejected)
        {
            if (row.IsSubFormula)
            {
                row.HierarchicalKey = treeNode.NodeId.ToString();
                row.ParentKeyReference = treeNode.ParentNodeId.ToString;
                _sharedState.SubLevelActionRows.Add(row);
            }
            else
            {
                _sharedState.MainLevelActionRows.Add(row);
            }
        }
    }

    /// <summary>
    /// Asks for the labels of the current recipe, passing its dimension id when it has a formula
    /// dimension.
    /// </summary>
    private async Task<List<RecipeLabel>> GetRecipeLabels()
    {
        var args = new RecipeGetRecipeLabelsArg(_sharedState.Entity.Id, _sharedState.Entity.FormulaDimension?.DimensionId);
        var result = await ExecuteFunction(ApiFunction.RecipeGetRecipeLabels, new Recipe(), args);
        return result.Result.Json.FromJson<List<RecipeLabel>>();
    }

    /// <summary>
    /// Selecting any dependent action on a main-level row forces and locks saving, then re-syncs
    /// sub rows, since a main row now saves. Deselecting only recomputes the lock from
    /// ShouldDisableSaveProducts and leaves SaveProducts as it is.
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
    /// For sub-level rows: selecting an action forces saving unless the row is a sub product; in
    /// either branch the save editor ends locked.
    /// </summary>
    private static void SetSaveSubProducts(PostProcessingActionRow row, bool isSelected)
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
    /// Sub-level rows follow the main level: when any main row saves, every non-rejected
    /// sub-formula row that is not a sub product saves too, and when none does they stop saving.
    /// </summary>
    private async Task SyncSaveSubProducts()
    {
        var saveSubProducts = _sharedState.MainLevelActionRows.Any(x => x.SaveProducts);
        _sharedState.SubLevelActionRows.Where(x => x.IsSubFormula && !x.IsSubProduct && !x.IsRejected).ForEach(x => x.SaveProducts = saveSubProducts);
        // With nothing saved at main level, sub-formula rows also lose labels, sending, ingredient
        // and price, because those actions need a saved product.
        if (!saveSubProducts)
        {
            _sharedState.SubLevelActionRows.Where(x => x.IsSubFormula && !x.IsSubProduct).ForEach(x =>
            {
                x.ProductLabelActionName = BestmixProductLabelAction.NoAction.Name;
                x.SendProducts = x.SaveAsIngredient = x.SaveProductPrice = false;
            });
        }

        // Product folders are read with forceRefetch false, so a list fetched before may be
        // reused.
        var productFolders = await ApiClient.GetListObjects<ListFolder>(ApiFilter.ForField(nameof(Folder.DomainTypeName), BestmixDomainType.Product.Name), forceRefetch: false);
        // Maps folder code to id for the permission probe; ToDictionary throws on duplicate codes.
        var productFolderIdByCode = productFolders.ToDictionary(x => x.Code, k => k.Id);
        foreach (var postProcessingActionRow in _sharedState.MainLevelActionRows)
        {
            await CheckProductCreateAccessAsync(postProcessingActionRow, productFolderIdByCode);
        }

        // Sub products are not checked here; main rows are checked as main level and the rest as
        // sub level.
        foreach (var postProcessingActionRow in _sharedState.SubLevelActionRows.Where(r => !r.IsSubProduct))
        {
            await CheckProductCreateAccessAsync(postProcessingActionRow, productFolderIdByCode, true);
        }
    }

    /// <summary>
    /// Probes whether the user may create a product in the master's folder, site, customer and
    /// animal type, and clears and locks the row's actions when not. Label actions are cleared
    /// separately when label create or label definition read access is missing.
    /// </summary>
    private async Task CheckProductCreateAccessAsync(PostProcessingActionRow postProcessingActionRow, Dictionary<string, int> productFolderIdByCode, bool isSubLevelRow = false)
    {
        // The folder indexer throws KeyNotFoundException when the master's folder code is not
        // among the product folders. The animal type falls back to the recipe's when the master
        // has none.
        var productPermission = new Product
        {
            FolderId = productFolderIdByCode[postProcessingActionRow.ProductMaster.Folder.Code],
            SiteId = postProcessingActionRow.ProductMaster.SiteId,
            CustomerId = postProcessingActionRow.ProductMaster.CustomerId,
            AnimalTypeId = postProcessingActionRow.ProductMaster.AnimalTypeId ?? postProcessingActionRow.ProductMaster.Recipe.AnimalTypeId,
        };
        var hasPermissionProductGroup = Permissions.HasDataPermission(productPermission, EntityPermission.Create);
        // True only for sub-level rows while no main-level row saves products; such a row is then
        // locked the same way as a row without permission.
        var hasAtLeastOneSelectedProductMaster = isSubLevelRow && !_sharedState.MainLevelActionRows.Any(x => x.SaveProducts);
        if (!hasPermissionProductGroup || hasAtLeastOneSelectedProductMaster)
        {
            postProcessingActionRow.SaveProducts = false;
            postProcessingActionRow.SaveProductsReadonly = true;
            // Sub products keep their report setting; every other row loses reports along with the
            // other actions.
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

        // Labels need both create access on labels and read access on label definitions.
        var hasLabelCreateAccess = Permissions.HasPermissionForGivenDomainType(BestmixDomainType.Label, EntityPermission.Create);
        var hasLabelDefinitionReadAccess = Permissions.HasPermissionForGivenDomainType(BestmixDomainType.LabelDefinition, EntityPermission.Read);
        if (!hasLabelCreateAccess || !hasLabelDefinitionReadAccess)
        {
            postProcessingActionRow.ProductLabelActionName = BestmixProductLabelAction.NoAction.Name;
            postProcessingActionRow.GenerateLabelsReadOnly = true;
            // Removes the label page only if no row in either list keeps a label action.
            await RegisterOrUnregisterProductLabelPreviewPage(false);
        }
    }

    /// <summary>
    /// Builds the main-level grid. Optional columns follow the same conditions as the row
    /// overrides: statuses setting, declaration feature, send access and price access, so a hidden
    /// column's action is also cleared on the rows. Each action column has a cell handler and a
    /// header checkbox handler.
    /// </summary>
    private NorrorelGridContext<PostProcessingActionRow> CreateMainLevelGridContext()
    {
        var ctx = new NorrorelGridContext<PostProcessingActionRow>();
        var applicationSettings = new ApplicationSettings(ClientContext);
        ctx.AddFieldText(NorrorelTranslateToken.Field_Code, (Expression<Func<PostProcessingActionRow, object>>)(x => x.ProductMaster.Code));
        ctx.AddFieldText(NorrorelTranslateToken.Field_Description, (Expression<Func<PostProcessingActionRow, object>>)(x => x.ProductMaster.DescriptionText));
        ctx.AddFieldText(NorrorelTranslateToken.Field_ExtendedDescription, (Expression<Func<PostProcessingActionRow, object>>)(x => x.ProductMaster.DescriptionText)).WithIsVisible(false);
        ctx.AddFieldText(BestmixToken.Field_Site, (Expression<Func<PostProcessingActionRow, object>>)(x => x.ProductMaster.Site.DescriptionOrNoDescription)).WithIsOneWayBinding(true);
        ctx.AddFieldText(BestmixToken.Field_Customer, (Expression<Func<PostProcessingActionRow, object>>)(x => x.ProductMaster.Customer.DescriptionOrNoDescription)).WithIsOneWayBinding(true);
        if (applicationSettings.UseStatuses)
        {
            ctx.AddFieldText(BestmixToken.Field_Status, (Expression<Func<PostProcessingActionRow, object>>)(x => x.ProductMaster.Status.DescriptionOrNoDescription)).WithIsVisible(false);
        }

        ctx.AddFieldText(BestmixDomainType.Configuration.TranslateToken, (Expression<Func<PostProcessingActionRow, object>>)(x => x.Configuration)).WithIsOneWayBinding(true);
        // Changing a row's save cell re-syncs the sub-level rows; the header checkbox applies the
        // value to the listed rows whose save editor is not locked.
        ctx.AddFieldCheckBox(
            PostProcessingAction.SaveProduct.TranslateToken,
            (Expression<Func<PostProcessingActionRow, object>>)(x => x.SaveProducts),
            true,
            async _ => await SyncSaveSubProducts())
            .WithDynamicIsReadonly<PostProcessingActionRow>(x => x.SaveProductsReadonly)
            .WithShowHeaderCheckBox()
            .WithHeaderCheckboxChanged(SetMainLevelSaveProductSelected);

        if (Permissions.HasFeature(BestmixFeature.CreateDeclaration))
        {
            // The label column is a lookup over each row's own choice list; its column replace
            // action opens the replace dialog for the grid's selected items as main level.
            ctx.AddFieldEnumLookup(PostProcessingAction.GenerateLabels.TranslateToken,
                    (Expression<Func<PostProcessingActionRow, BestmixProductLabelAction>>)(x => x.ProductLabelAction),
                    (Expression<Func<PostProcessingActionRow, IEnumerable<BestmixProductLabelAction>>>)(x => x.ProductLabelActions),
                    null, null,
                    selectedItemChanged: MainProductLabelActionChanged)
                .WithDynamicIsReadonly<PostProcessingActionRow>(x => x.GenerateLabelsReadOnly)
                .OnColumnReplaceValues = x => ConstraintLabelActionReplace(x, ctx.SelectedItems, true);
        }
        // Only the page registration reacts here; the row value itself is bound through the
        // expression.
        ctx.AddFieldCheckBox(
                PostProcessingAction.GenerateReports.TranslateToken,
                (Expression<Func<PostProcessingActionRow, object>>)(x => x.GenerateReports),
                true,
                arg =>
                {
                    var selected = (bool)arg.CellValue;
                    return OnGenerateReportsSelected(selected);
                })
                .WithDynamicIsReadonly<PostProcessingActionRow>(x => x.GenerateReportsReadonly)
                .WithShowHeaderCheckBox()
                .WithHeaderCheckboxChanged(SetMainLevelGenerateReportsSelected);

        if (_hasAccessSendProducts)
        {
            // Selecting send forces saving first, then records or removes the master id.
            ctx.AddFieldCheckBox(PostProcessingAction.SendProducts.TranslateToken,
                    (Expression<Func<PostProcessingActionRow, object>>)(x => x.SendProducts),
                    true,
                    async arg =>
                    {
                        var isSelected = (bool)arg.CellValue;
                        var row = arg.CurrentRow as PostProcessingActionRow;
                        await SetSaveMainProducts(row, isSelected);
                        await OnSendProductsSelected(isSelected, arg);
                    })
                .WithDynamicIsReadonly<PostProcessingActionRow>(x => x.SendProductsReadOnly)
                .WithShowHeaderCheckBox()
                .WithHeaderCheckboxChanged(SetMainLevelSendProductsSelected);
        }

        // Saving as ingredient forces saving first, then records the master id and adds or removes
        // the ingredients page.
        ctx.AddFieldCheckBox(PostProcessingAction.SaveAsIngredient.TranslateToken,
                (Expression<Func<PostProcessingActionRow, object>>)(x => x.SaveAsIngredient),
                true,
                async arg =>
                {
                    var isSelected = (bool)arg.CellValue;
                    var row = arg.CurrentRow as PostProcessingActionRow;
                    await SetSaveMainProducts(row, isSelected);
                    await OnSaveAsIngredientSelected(isSelected, arg);
                })
            .WithDynamicIsReadonly<PostProcessingActionRow>(x => x.SaveAsIngredientReadOnly)
            .WithShowHeaderCheckBox()
            .WithHeaderCheckboxChanged(SetMainLevelSaveAsIngredientSelected);
        if (_showProductPrices)
        {
            // Same pattern as send: save is forced first, then the price id set is updated.
            ctx.AddFieldCheckBox(PostProcessingAction.SaveProductPrice.TranslateToken, (Expression<Func<PostProcessingActionRow, object>>)(x => x.SaveProductPrice), true, async arg =>
                {
                    var isSelected = (bool)arg.CellValue;
                    var row = arg.CurrentRow as PostProcessingActionRow;
                    await SetSaveMainProducts(row, isSelected);
                    await OnSaveProductPriceSelected(isSelected, arg);
                })
                .WithDynamicIsReadonly<PostProcessingActionRow>(x => x.SaveProductPriceReadOnly)
                .WithShowHeaderCheckBox()
                .WithHeaderCheckboxChanged(SetMainLevelSaveProductPriceSelected);
        }

        // The lambda reads the shared list on each call, so the grid always shows the current row
        // list.
        ctx.DynamicItems = () => _sharedState.MainLevelActionRows;
        // Main and sub grids use separate user setting keys, so their layouts are stored
        // separately.
        ctx.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Product_PostProcessing_MainLevelGrid);
        ctx.ShowAutoFilterRow = true;

        return ctx;
    }

    /// <summary>
    /// Any action but NoAction counts as selected: saving is forced and the label info and label
    /// page are updated.
    /// </summary>
    private async Task MainProductLabelActionChanged(PostProcessingActionRow row, BestmixProductLabelAction action)
    {
        var isSelected = action.Name != BestmixProductLabelAction.NoAction.Name;
        await SetSaveMainProducts(row, isSelected);
        await OnGenerateLabelsSelected(row, isSelected);
    }

    /// <summary>
    /// Builds the hierarchical sub-level grid with the same columns as the main one. Its save
    /// column has no header checkbox and unchecking a row locks its label, send and price editors;
    /// action changes use SetSaveSubProducts, which never unlocks saving. Header checkboxes are
    /// shown only for recipe post-processing, which the constructor requires.
    /// </summary>
    private NorrorelGridContext<PostProcessingActionRow> CreateSubLevelGridContext()
    {
        var ctx = new NorrorelGridContext<PostProcessingActionRow>();
        var applicationSettings = new ApplicationSettings(ClientContext);
        // The code cell shows the row's image as a decoration.
        ctx.AddFieldText(NorrorelTranslateToken.Field_Code, (Expression<Func<PostProcessingActionRow, object>>)(x => x.ProductMaster.Code))
            .WithDecorator(arg => new NorrorelGridCellDecoration((arg.CurrentRow as PostProcessingActionRow)?.Image));
        ctx.AddFieldText(NorrorelTranslateToken.Field_Description, (Expression<Func<PostProcessingActionRow, object>>)(x => x.ProductMaster.DescriptionText));
        ctx.AddFieldText(NorrorelTranslateToken.Field_ExtendedDescription, (Expression<Func<PostProcessingActionRow, object>>)(x => x.ProductMaster.DescriptionText)).WithIsVisible(false);
        ctx.AddFieldText(BestmixToken.Field_Site, (Expression<Func<PostProcessingActionRow, object>>)(x => x.ProductMaster.Site.DescriptionOrNoDescription)).WithIsOneWayBinding(true);
        ctx.AddFieldText(BestmixToken.Field_Customer, (Expression<Func<PostProcessingActionRow, object>>)(x => x.ProductMaster.Customer.DescriptionOrNoDescription)).WithIsOneWayBinding(true);
        if (applicationSettings.UseStatuses)
        {
            ctx.AddFieldText(BestmixToken.Field_Status, (Expression<Func<PostProcessingActionRow, object>>)(x => x.ProductMaster.Status.DescriptionOrNoDescription)).WithIsVisible(false);
        }

        ctx.AddFieldText(BestmixDomainType.Configuration.TranslateToken, (Expression<Func<PostProcessingActionRow, object>>)(x => x.Configuration)).WithIsOneWayBinding(true);
        ctx.AddFieldCheckBox(
                PostProcessingAction.SaveProduct.TranslateToken,
                (Expression<Func<PostProcessingActionRow, object>>)(x => x.SaveProducts),
                true,
                arg =>
                {
                    var isSelected = (bool)arg.CellValue;
                    var row = arg.CurrentRow as PostProcessingActionRow;
                    if (!isSelected)
                    {
                        row.GenerateLabelsReadOnly = true;
                        row.SendProductsReadOnly = true;
                        row.SaveProductPriceReadOnly = true;
                    }

                    // Only editor locks change here; no page or id set is updated when saving is
                    // toggled on a sub row.
                    return Task.CompletedTask;
                })
            .WithDynamicIsReadonly<PostProcessingActionRow>(x => x.SaveProductsReadonly);
        if (Permissions.HasFeature(BestmixFeature.CreateDeclaration))
        {
            // The replace action is opened as sub level, so replaced rows go through
            // SubProductLabelActionChanged.
            ctx.AddFieldEnumLookup(PostProcessingAction.GenerateLabels.TranslateToken,
                    (Expression<Func<PostProcessingActionRow, BestmixProductLabelAction>>)(x => x.ProductLabelAction),
                    (Expression<Func<PostProcessingActionRow, IEnumerable<BestmixProductLabelAction>>>)(x => x.ProductLabelActions),
                    null, null,
                    selectedItemChanged: SubProductLabelActionChanged)
                .WithDynamicIsReadonly<PostProcessingActionRow>(x => x.GenerateLabelsReadOnly)
                .OnColumnReplaceValues = x => ConstraintLabelActionReplace(x, ctx.SelectedItems, false);
        }
        ctx.AddFieldCheckBox(
                PostProcessingAction.GenerateReports.TranslateToken,
                (Expression<Func<PostProcessingActionRow, object>>)(x => x.GenerateReports),
                true,
                arg =>
                {
                    var selected = (bool)arg.CellValue;
                    return OnGenerateReportsSelected(selected);
                })
                .WithDynamicIsReadonly<PostProcessingActionRow>(x => x.GenerateReportsReadonly)
                .WithShowHeaderCheckBox(_sharedState.IsRecipePostProcessing)
                .WithHeaderCheckboxChanged(SetSubLevelGenerateReportsSelected);
        if (_hasAccessSendProducts)
        {
            ctx.AddFieldCheckBox(
                    PostProcessingAction.SendProducts.TranslateToken,
                    (Expression<Func<PostProcessingActionRow, object>>)(x => x.SendProducts),
                    true,
                    arg =>
                    {
                        var selected = (bool)arg.CellValue;
                        SetSaveSubProducts(arg.CurrentRow as PostProcessingActionRow, selected);
                        return OnSendProductsSelected(selected, arg);
                    })
                .WithDynamicIsReadonly<PostProcessingActionRow>(x => x.SendProductsReadOnly)
                .WithShowHeaderCheckBox(_sharedState.IsRecipePostProcessing)
                .WithHeaderCheckboxChanged(SetSubLevelSendProductsSelected);
        }

        ctx.AddFieldCheckBox(PostProcessingAction.SaveAsIngredient.TranslateToken,
                (Expression<Func<PostProcessingActionRow, object>>)(x => x.SaveAsIngredient),
                true,
                arg =>
                {
                    var selected = (bool)arg.CellValue;
                    SetSaveSubProducts(arg.CurrentRow as PostProcessingActionRow, selected);
                    return OnSaveAsIngredientSelected(selected, arg);
                })
            .WithDynamicIsReadonly<PostProcessingActionRow>(x => x.SaveAsIngredientReadOnly)
            .WithShowHeaderCheckBox(_sharedState.IsRecipePostProcessing)
            .WithHeaderCheckboxChanged(SetSubLevelSaveAsIngredientSelected);

        if (_showProductPrices)
        {
            ctx.AddFieldCheckBox(
                    PostProcessingAction.SaveProductPrice.TranslateToken,
                    (Expression<Func<PostProcessingActionRow, object>>)(x => x.SaveProductPrice),
                    true,
                    arg =>
                    {
                        var selected = (bool)arg.CellValue;
                        SetSaveSubProducts(arg.CurrentRow as PostProcessingActionRow, selected);
                        return OnSaveProductPriceSelected(selected, arg);
                    })
                .WithDynamicIsReadonly<PostProcessingActionRow>(x => x.SaveProductPriceReadOnly)
                .WithShowHeaderCheckBox(_sharedState.IsRecipePostProcessing)
                .WithHeaderCheckboxChanged(SetSubLevelSaveProductPriceSelected);
        }

        ctx.DynamicItems = () => _sharedState.SubLevelActionRows;
        // Rows nest by HierarchicalKey and ParentKeyReference, set when sub rows were added.
        ctx.IsHierarchical = true;
        ctx.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Product_PostProcessing_SubLevelGrid);
        ctx.ShowAutoFilterRow = true;
        // Gives the sub grid its own automation id, derived from the sub products token.
        ctx.AutomationId = AutomationIdHelper.GetCustomAutomationIdForNorrorelGridControl(BestmixToken.Field_SubProducts.TokenDefaultValue);

        return ctx;
    }

    /// <summary>
    /// Like the main-level handler, but forced saving is skipped for sub products and the save
    /// editor stays locked.
    /// </summary>
    private async Task SubProductLabelActionChanged(PostProcessingActionRow row, BestmixProductLabelAction action)
    {
        var isSelected = action.Name != BestmixProductLabelAction.NoAction.Name;
        SetSaveSubProducts(row, isSelected);
        await OnGenerateLabelsSelected(row, isSelected);
    }

    /// <summary>
    /// Header handlers are async void, so the grid does not wait for the awaited work to finish. A
    /// null row set from VisibleItems changes nothing.
    /// </summary>
    private async void SetMainLevelSaveProductSelected(bool selected)
    {
        var selectedRows = MainLevelGridContext.VisibleItems();
        if (selectedRows == null)
        {
            return;
        }

        // Only rows that are both returned by VisibleItems and have an unlocked save editor are
        // changed.
        _sharedState.MainLevelActionRows.Where(a => !a.SaveProductsReadonly && selectedRows.Contains(a)).ToList().ForEach(a => a.SaveProducts = selected);
        // Main-level saving decides sub-level saving, so sub rows are re-synced after the header
        // change.
        await SyncSaveSubProducts();
    }

    private async void SetMainLevelGenerateReportsSelected(bool selected)
    {
        var selectedRows = MainLevelGridContext.VisibleItems();
        if (selectedRows == null)
        {
            return;
        }

        // Rows with a locked report editor keep their value; the page registration follows the
        // header value.
        _sharedState.MainLevelActionRows.Where(a => !a.GenerateReportsReadonly && selectedRows.Contains(a)).ToList().ForEach(a => a.GenerateReports = selected);
        await OnGenerateReportsSelected(selected);
    }

    private async void SetSubLevelGenerateReportsSelected(bool selected)
    {
        var selectedRows = SubLevelGridContext.VisibleItems();
        if (selectedRows == null)
        {
            return;
        }

        // Same as the main-level header, applied to the sub-level list.
        _sharedState.SubLevelActionRows.Where(a => !a.GenerateReportsReadonly && selectedRows.Contains(a)).ToList().ForEach(a => a.GenerateReports = selected);
        await OnGenerateReportsSelected(selected);
    }

    /// <summary>
    /// Adds the report configuration and preview pages when reports are chosen and the pages are
    /// missing. In any other case with the pages present, they are removed only when no row in
    /// either list still generates reports.
    /// </summary>
    private async Task OnGenerateReportsSelected(bool isSelected)
    {
        if (isSelected && !_sharedState.HasReportSteps)
        {
            var configurationsPage = new SelectReportConfigurationViewModel(_sharedState);
            // The same indexing as in OnInitialized: after the label page when there is one,
            // shifted for multiple sites.
            var configPageIndex = _sharedState.HasLabelStep ? 3 : 2;
            configPageIndex += PageIndexModifier;
            await Wizard.RegisterPage(configurationsPage, configPageIndex);
            var reportPreviewPage = new ProductReportPreviewViewModel(_sharedState);
            await Wizard.RegisterPage(reportPreviewPage, configPageIndex + 1);
            _sharedState.HasReportSteps = true;
        }
        else if (_sharedState.HasReportSteps)
        {
            if (_sharedState.MainLevelActionRows.All(x => !x.GenerateReports) && _sharedState.SubLevelActionRows.All(x => !x.GenerateReports))
            {
                await Wizard.UnregisterPage<SelectReportConfigurationViewModel>();
                await Wizard.UnregisterPage<ProductReportPreviewViewModel>();
                _sharedState.HasReportSteps = false;
            }
        }
    }

    /// <summary>
    /// Sets SendProducts to the header value and ORs it into SaveProducts, so checking forces
    /// saving while unchecking leaves saving on; the lock is then recomputed from
    /// ShouldDisableSaveProducts.
    /// </summary>
    private async void SetMainLevelSendProductsSelected(bool selected)
    {
        var selectedRows = MainLevelGridContext.VisibleItems();
        if (selectedRows == null)
        {
            return;
        }

        _sharedState.MainLevelActionRows.Where(a => !a.SendProductsReadOnly && selectedRows.Contains(a)).ToList().ForEach(a => a.SaveProducts |= a.SendProducts = selected);
        _sharedState.MainLevelActionRows.Where(a => !a.SendProductsReadOnly && selectedRows.Contains(a)).ToList().ForEach(a => a.SaveProductsReadonly = a.ShouldDisableSaveProducts);
        await SyncSaveSubProducts();
        UpdateSendProductProductMasterIds(selected, true);
    }

    private void SetSubLevelSendProductsSelected(bool selected)
    {
        var selectedRows = SubLevelGridContext.VisibleItems();
        if (selectedRows == null)
        {
            return;
        }

        // A sub row only gets send when its save is editable or already on. Example: a row with
        // save locked and off stays unsent when the header is checked, and saving stays off.
        _sharedState.SubLevelActionRows.Where(a => !a.SendProductsReadOnly && selectedRows.Contains(a)).ToList().ForEach(a => a.SaveProducts |= a.SendProducts = selected && (a.SaveProductsReadonly == false || a.SaveProducts));
        // The id set is rebuilt for the whole sub level, not only the changed rows.
        UpdateSendProductProductMasterIds(selected, false);
    }

    private async void SetMainLevelSaveAsIngredientSelected(bool selected)
    {
        var selectedRows = MainLevelGridContext.VisibleItems();
        if (selectedRows == null)
        {
            return;
        }

        // Same pattern as send: ingredient is set, saving is forced when checked, and the save
        // lock is recomputed.
        _sharedState.MainLevelActionRows.Where(a => !a.SaveAsIngredientReadOnly && selectedRows.Contains(a)).ToList().ForEach(a => a.SaveProducts |= a.SaveAsIngredient = selected);
        _sharedState.MainLevelActionRows.Where(a => !a.SaveAsIngredientReadOnly && selectedRows.Contains(a)).ToList().ForEach(a => a.SaveProductsReadonly = a.ShouldDisableSaveProducts);
        await SyncSaveSubProducts();
        UpdateSaveAsIngredientProductMasterIds(selected, true);
        // Adds the ingredients page when checked; when unchecked it is removed only if no row
        // still saves as ingredient.
        await RegisterOrUnregisterIngredientsPage(selected);
    }

    private async void SetSubLevelSaveAsIngredientSelected(bool selected)
    {
        var selectedRows = SubLevelGridContext.VisibleItems();
        if (selectedRows == null)
        {
            return;
        }

        foreach (var selectedRow in _sharedState.SubLevelActionRows.Where(a => !a.SaveAsIngredientReadOnly && selectedRows.Contains(a)).ToList())
        {
            if (!selectedRow.IsSubProduct)
            {
                // Sub products get the ingredient flag without being saved; other rows are forced
                // to save when checked.
                selectedRow.SaveProducts |= selected;
            }
            selectedRow.SaveAsIngredient = selected;
        }

        UpdateSaveAsIngredientProductMasterIds(selected, false);
        await RegisterOrUnregisterIngredientsPage(selected);
    }

    private async void SetMainLevelSaveProductPriceSelected(bool selected)
    {
        var selectedRows = MainLevelGridContext.VisibleItems();
        if (selectedRows == null)
        {
            return;
        }

        // Same pattern as send, here for the price action.
        _sharedState.MainLevelActionRows.Where(a => !a.SaveProductPriceReadOnly && selectedRows.Contains(a)).ForEach(a => a.SaveProducts |= a.SaveProductPrice = selected);
        _sharedState.MainLevelActionRows.Where(a => !a.SaveProductPriceReadOnly && selectedRows.Contains(a)).ForEach(a => a.SaveProductsReadonly = a.ShouldDisableSaveProducts);
        await SyncSaveSubProducts();
        UpdateSaveProductPriceProductMasterIds(selected, true);
    }

    private void SetSubLevelSaveProductPriceSelected(bool selected)
    {
        var selectedRows = SubLevelGridContext.VisibleItems();
        if (selectedRows == null)
        {
            return;
        }

        // Sets price and forces saving when checked; unlike the send header, no save-editable
        // condition is checked here.
        _sharedState.SubLevelActionRows.Where(a => !a.SaveProductPriceReadOnly && selectedRows.Contains(a)).ForEach(a => a.SaveProducts |= a.SaveProductPrice = selected);
        UpdateSaveProductPriceProductMasterIds(selected, false);
    }

    /// <summary>
    /// Recomputes the send id set for every row of one level: when checked, rows with SendProducts
    /// are added and all others removed; when unchecked, every row's master id of that level is
    /// removed.
    /// </summary>
    private void UpdateSendProductProductMasterIds(bool isSelected, bool isMainLevel)
    {
        if (isMainLevel)
        {
            foreach (var mainLevelRow in _sharedState.MainLevelActionRows)
            {
                if (isSelected && mainLevelRow.SendProducts)
                {
                    _sharedState.SendProductProductMasterIds.Add(mainLevelRow.ProductMasterId);
                }
                else
                {
                    _sharedState.SendProductProductMasterIds.Remove(mainLevelRow.ProductMasterId);
                }
            }
        }
        else
        {
            foreach (var subLevelRow in _sharedState.SubLevelActionRows)
            {
                if (isSelected && subLevelRow.SendProducts)
                {
                    _sharedState.SendProductProductMasterIds.Add(subLevelRow.ProductMasterId);
                }
                else
                {
                    _sharedState.SendProductProductMasterIds.Remove(subLevelRow.ProductMasterId);
                }
            }
        }
    }

    /// <summary>
    /// At main level, membership follows only the header value for every main row. At sub level a
    /// row is added only when it is a recipe formula whose save is editable or already on, and is
    /// removed otherwise.
    /// </summary>
    private void UpdateSaveAsIngredientProductMasterIds(bool isSelected, bool isMainLevel)
    {
        if (isMainLevel)
        {
            foreach (var mainLevelRow in _sharedState.MainLevelActionRows)
            {
                if (isSelected)
                {
                    _sharedState.SaveAsIngredientProductMasterIds.Add(mainLevelRow.ProductMasterId);
                }
                else
                {
                    _sharedState.SaveAsIngredientProductMasterIds.Remove(mainLevelRow.ProductMasterId);
                }
            }
        }
        else
        {
            foreach (var subLevelRow in _sharedState.SubLevelActionRows)
            {
                if (isSelected && subLevelRow.FormulaTypeName == BestmixDomainType.Recipe.Name && (subLevelRow.SaveProductsReadonly == false || subLevelRow.SaveProducts))
                {
                    _sharedState.SaveAsIngredientProductMasterIds.Add(subLevelRow.ProductMasterId);
                }
                else
                {
                    _sharedState.SaveAsIngredientProductMasterIds.Remove(subLevelRow.ProductMasterId);
                }
            }
        }
    }

    /// <summary>
    /// Same rules as the ingredient id set, applied to the price id set.
    /// </summary>
    private void UpdateSaveProductPriceProductMasterIds(bool isSelected, bool isMainLevel)
    {
        if (isMainLevel)
        {
            foreach (var mainLevelRow in _sharedState.MainLevelActionRows)
            {
                if (isSelected)
                {
                    _sharedState.SaveProductPriceProductMasterIds.Add(mainLevelRow.ProductMasterId);
                }
                else
                {
                    _sharedState.SaveProductPriceProductMasterIds.Remove(mainLevelRow.ProductMasterId);
                }
            }
        }
        else
        {
            foreach (var subLevelRow in _sharedState.SubLevelActionRows)
            {
                if (isSelected && subLevelRow.FormulaTypeName == BestmixDomainType.Recipe.Name && (subLevelRow.SaveProductsReadonly == false || subLevelRow.SaveProducts))
                {
                    _sharedState.SaveProductPriceProductMasterIds.Add(subLevelRow.ProductMasterId);
                }
                else
                {
                    _sharedState.SaveProductPriceProductMasterIds.Remove(subLevelRow.ProductMasterId);
                }
            }
        }
    }

    /// <summary>
    /// The old entry for this master is removed first, so switching between label actions replaces
    /// it with the current UseRecipeLabel value instead of adding a second one.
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

        // The page is added when selected; otherwise it is removed only if no row has a label
        // action left.
        await RegisterOrUnregisterProductLabelPreviewPage(isSelected);
    }

    /// <summary>
    /// Only mirrors the cell value into the send id set; the awaited completed task keeps the async
    /// signature.
    /// </summary>
    private async Task OnSendProductsSelected(bool isSelected, RowCellValue row)
    {
        var rowValues = row.CurrentRow.Cast<PostProcessingActionRow>();
        if (isSelected)
        {
            _sharedState.SendProductProductMasterIds.Add(rowValues.ProductMasterId);
        }
        else
        {
            _sharedState.SendProductProductMasterIds.Remove(rowValues.ProductMasterId);
        }

        await Task.CompletedTask;
    }

    /// <summary>
    /// Mirrors the cell value into the ingredient id set and adds or removes the ingredients page.
    /// </summary>
    private async Task OnSaveAsIngredientSelected(bool isSelected, RowCellValue row)
    {
        var rowValues = row.CurrentRow.Cast<PostProcessingActionRow>();
        if (isSelected)
        {
            _sharedState.SaveAsIngredientProductMasterIds.Add(rowValues.ProductMasterId);
        }
        else
        {
            _sharedState.SaveAsIngredientProductMasterIds.Remove(rowValues.ProductMasterId);
        }

        await RegisterOrUnregisterIngredientsPage(isSelected);
    }

    /// <summary>
    /// Mirrors the cell value into the price id set.
    /// </summary>
    private async Task OnSaveProductPriceSelected(bool isSelected, RowCellValue row)
    {
        var rowValues = row.CurrentRow.Cast<PostProcessingActionRow>();
        if (isSelected)
        {
            _sharedState.SaveProductPriceProductMasterIds.Add(rowValues.ProductMasterId);
        }
        else
        {
            _sharedState.SaveProductPriceProductMasterIds.Remove(rowValues.ProductMasterId);
        }

        await Task.CompletedTask;
    }

    /// <summary>
    /// Adds the label preview page at index 2 plus the multiple-sites shift when selected and
    /// missing. Whenever the page flag is already set, even when called with true, the page is
    /// removed if no row in either list keeps a label action and the wizard has the page.
    /// </summary>
    private async Task RegisterOrUnregisterProductLabelPreviewPage(bool isSelected)
    {
        if (isSelected && !_sharedState.HasLabelStep)
        {
            var page = new ProductLabelPreviewViewModel(_sharedState);
            await Wizard.RegisterPage(page, 2 + PageIndexModifier);
            _sharedState.HasLabelStep = true;
        }
        else if (_sharedState.HasLabelStep)
        {
            if (_sharedState.MainLevelActionRows.All(x => x.ProductLabelActionName == BestmixProductLabelAction.NoAction.Name) &&
                _sharedState.SubLevelActionRows.All(x => x.ProductLabelActionName == BestmixProductLabelAction.NoAction.Name) && Wizard.HasPage<ProductLabelPreviewViewModel>())
            {
                await Wizard.UnregisterPage<ProductLabelPreviewViewModel>();
                _sharedState.HasLabelStep = false;
            }
        }
    }

    /// <summary>
    /// Adds the ingredients page when selected and missing. With the step present, the page is
    /// removed only when no row in either list saves as ingredient, so a true call keeps it.
    /// </summary>
    private async Task RegisterOrUnregisterIngredientsPage(bool isSelected)
    {
        if (isSelected && !_sharedState.HasIngredientsStep)
        {
            var ingredientsPage = new ProductIngredientsViewModel(_sharedState);
            await Wizard.RegisterPage(ingredientsPage, GetIngredientsStepPageIndex());
            _sharedState.HasIngredientsStep = true;
        }
        else if (_sharedState.HasIngredientsStep)
        {
            if (_sharedState.MainLevelActionRows.All(x => !x.SaveAsIngredient) && _sharedState.SubLevelActionRows.All(x => !x.SaveAsIngredient))
            {
                await Wizard.UnregisterPage<ProductIngredientsViewModel>();
                _sharedState.HasIngredientsStep = false;
            }
        }
    }

    /// <summary>
    /// Starts at 2 and counts the pages in front of the ingredients step: one for compliance, one
    /// for labels and two for reports, plus the multiple-sites shift. Example: compliance, labels
    /// and reports with shift 0 give 2 + 1 + 1 + 2 = 6.
    /// </summary>
    private int GetIngredientsStepPageIndex()
    {
        var ingredientsStepPageIndex = 2;
        if (_sharedState.HasComplianceStep)
        {
            ingredientsStepPageIndex++;
        }

        if (_sharedState.HasLabelStep)
        {
            ingredientsStepPageIndex++;
        }

        if (_sharedState.HasReportSteps)
        {
            ingredientsStepPageIndex += 2;
        }

        ingredientsStepPageIndex += PageIndexModifier;
        return ingredientsStepPageIndex;
    }

    /// <summary>
    /// The base check runs first and its failure returns false before errors are cleared.
    /// </summary>
    public override async Task<bool> EvaluatePage()
    {
        if (!await base.EvaluatePage())
        {
            return false;
        }

        Errors.Clear();
        if (!_evaluate)
        {
            return false;
        }
        // At least one row in either list must save a product or generate reports; otherwise the
        // no-action error is shown and the page stays.
        if (_sharedState.MainLevelActionRows.All(x => !x.GenerateReports && !x.SaveProducts) && _sharedState.SubLevelActionRows.All(x => !x.GenerateReports && !x.SaveProducts))
        {
            Errors.Add(BestmixToken.ErrMsg_CreateProductsNoActionSelected);
            return false;
        }

        // Once accepted, the report, save, label and price editors of every row are locked; send
        // and ingredient editors are not changed here.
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

    /// <summary>
    /// Compared ordinally, so only a real change raises the notification.
    /// </summary>
    public string CurrentView
    {
        get => _currentView;
        set
        {
            if (string.Equals(_currentView, value, StringComparison.Ordinal))
            {
                return;
            }

            _currentView = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Exposes the base views through the multiple-views interface.
    /// </summary>
    IDictionary<object, object> ICanHaveMultipleViews.Views => base.Views;

    /// <summary>
    /// Replaces the value for one of the <see cref="BestmixProductLabelAction"/> choice lists.
    /// </summary>
    /// <param name="rows">Rows that are being modified by the dialog </param>
    /// <param name="selectedRows">Rows selected in the grid </param>
    /// <param name="mainRows">Set to true if the constraint is for the MainLevelGridContext, otherwise it is for SubLevelGridContext</param>
    private async Task ConstraintLabelActionReplace(IList rows, NorrorelObservableCollection<PostProcessingActionRow> selectedRows, bool mainRows)
    {
        // Null or empty row lists open no dialog.
        if (rows is { Count: > 0 })
        {
            // The dialog offers the label action list built without the recipe post-processing
            // flag.
            var labelActions = BestmixProductLabelAction.GetProductLabelActions();

            NorrorelTranslateToken fieldname = PostProcessingAction.GenerateLabels.TranslateToken;
            // Picks the rows to change: rows whose action differs from the new one, or the grid
            // selection when the user chose selected rows; then only rows with an editable label
            // that save products; with ReplaceValueWith, only rows holding the old value. Example
            // with new action GenerateLabel: a saving row on NoAction changes, a locked row and a
            // row already on GenerateLabel do not.
            Func<ReplaceInputFields, Task> confirmCallback = async inputFields =>
            {
                var newLabelAction = inputFields.NewValue as BestmixProductLabelAction;
                IEnumerable<PostProcessingActionRow> allRowsForChange = rows.Cast<PostProcessingActionRow>().
                    Where(r => r.ProductLabelActionName != newLabelAction.Name);

                if (inputFields.NorrorelReplaceRowSelection == NorrorelReplaceRowSelection.SelectedRows)
                {
                    allRowsForChange = selectedRows;
                }

                allRowsForChange = allRowsForChange.Where(x => !x.GenerateLabelsReadOnly && x.SaveProducts);

                if (inputFields.SelectedReplaceOptionName == NorrorelReplaceDialogOption.ReplaceValueWith.Name)
                {
                    var oldConstraintType = inputFields.OldValue as BestmixProductLabelAction;
                    allRowsForChange = allRowsForChange.Where(
                    r => r.ProductLabelActionName == oldConstraintType.Name);
                }

                // Materialised before the loop, because each change alters ProductLabelActionName,
                // which the deferred filters read.
                var selectedRowsToModify = allRowsForChange.ToList();

                if (mainRows)
                {
                    // handle MainLevelActionRows Replace
                    foreach (var row in selectedRowsToModify)
                    {
                        // Each row runs the same handler as a cell change, so saving, the label
                        // infos and the label page stay consistent.
                        row.ProductLabelActionName = newLabelAction.Name;
                        await MainProductLabelActionChanged(row, newLabelAction);
                    }
                }
                else
                {
                    // handle SubLevelActionRows Replace
                    foreach (var row in selectedRowsToModify)
                    {
                        row.ProductLabelActionName = newLabelAction.Name;
                        await SubProductLabelActionChanged(row, newLabelAction);
                    }
                }
            };

            // The dialog gets the field name, the confirm callback, the action list, the recipe
            // post-processing flag, the level and the selected row count.
            var vm = new ReplaceLabelActionDialogViewModel<BestmixProductLabelAction>(
                fieldname, confirmCallback, labelActions, _sharedState.IsRecipePostProcessing, mainRows, false, selectedRows.Count, true);
            await DialogProvider.ShowDialog(vm);
        }
    }
}
