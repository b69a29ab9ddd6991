/*
 * Prepares loaded recipes, rations and linked active products for editing on the client by filling
 * each main formula with the sub formulas, material data and settings it needs before calculation.
 * HydrateMainRecipe and HydrateMainRation each take an initialization data bundle and follow the
 * same path: clear stale customer codes, apply a dimension when the user may update it, normalise
 * language fields and sub formula amounts, and copy material data onto the main formula. They then
 * mirror settings onto the linked active product when permitted, rebuild included sub products
 * from the configuration, and hand off to InitializeFormulaOnClient. HydrateLinkedActiveProduct
 * runs a narrower version of that path for an active product alone through
 * InitializeLinkedActiveProductOnClient. The main formula's FormulaCache object is assigned to the
 * active product by reference, so both formulas read and fill one cache.
 */
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Business.Helpers.IngredientOverlays;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using GridFieldKeys = Bestmix.Domain.NorrorelEnums.GridFieldKeys;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.DomainInterfaces;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Business.Helpers;

/// <summary>
/// Holds no state beyond the injected business services, which it passes to every helper it
/// creates, so one instance can serve several hydrations.
/// </summary>
public class FormulaInitializeOnClientHelper(
    IBestmixSharedBusinessServices businessServices
)
{
    /// <summary>
    /// Mutates and returns the same MainRecipe instance it receives. The Recipes list is expected
    /// to contain the main recipe too, since sub recipes are found by excluding its Id. The whole
    /// call fails with a security exception if any recipe has a reference nutrient the user cannot
    /// update.
    /// </summary>
    public async Task<Recipe> HydrateMainRecipe(RecipeInitializationData recipeInitializationData)
    {
        Recipe mainRecipe = recipeInitializationData.MainRecipe;
        Product? linkedActiveProduct = recipeInitializationData.LinkedActiveProduct;
        List<Recipe> recipes = recipeInitializationData.Recipes;
        List<Product> products = recipeInitializationData.Products;
        // Captured before the active product is given this same cache object, so both later steps
        // work on one shared instance.
        FormulaCache formulaCache = mainRecipe.FormulaRelatedData.FormulaCache;

        Dimension? dimension = recipeInitializationData.Dimension;
        // Dimensions are applied only when a dimension was loaded and the user holds Update
        // permission on it; otherwise recipe dimensions are left untouched.
        bool applyDimension = dimension is not null && await businessServices.SecurityManager.HasEntityPermission(dimension.Id, BestmixDomainType.Dimension, Norrorel.Framework.Enums.EntityPermission.Update);

        List<Formula> mainFormulaWithActiveProduct = [mainRecipe];
        List<Formula>? activeProductFormulas = null;
        List<Product>? activeProducts = null;

        // Customers are fetched once for the distinct customer ids of all recipes and are used
        // only for the location and animal group cleanup.
        List<ListCustomer> customers = businessServices.ListObjectCache.Get<ListCustomer>(recipes.Select(f => f.CustomerId).Distinct());

        // Description hash codes are recorded here, before the multi-language check and the other
        // steps below can touch the descriptions.
        SetOriginalDescriptionHashCodes(recipes);
        CleanupRemovedLocationsAndAnimalGroups(recipes, customers);

        foreach (Recipe recipe in recipes)
        {
            if (applyDimension)
            {
                // The lookup is rebuilt on each pass of the loop; ToDictionary throws if two
                // recipe dimensions share a FormulaId.
                Dictionary<int, RecipeDimension> recipeDimensionsByRecipeId = recipeInitializationData.RecipeDimensions.ToDictionary(x => x.FormulaId);
                ApplyFormulaDimension(recipe, dimension!, recipeDimensionsByRecipeId);
            }

            // Throws and aborts the hydration as soon as one recipe references a nutrient the user
            // may not update.
            await CheckReferenceNutrientAccess(recipe, businessServices.SecurityManager);
        }

        recipes.ForEach(recipe => recipe.RecurseCheckMultiLanguageFields());
        products.ForEach(product => product.RecurseCheckMultiLanguageFields());

        // Sub recipes are every recipe except the main one, and sub products are every product
        // except the linked active product, so neither is listed as its own sub formula.
        List<Recipe> subRecipes = recipes.Where(recipe => recipe.Id != mainRecipe.Id).ToList();
        List<Product> subProducts = products.Where(product => linkedActiveProduct == null || product.Id != linkedActiveProduct.Id).ToList();

        // The amount conversion is applied only to sub formulas; the main recipe and the linked
        // active product keep their amounts as loaded.
        subRecipes.ForEach(SharedFormulaHelper.ConvertAmount2AmountRecipe);
        subProducts.ForEach(SharedFormulaHelper.ConvertAmount2AmountRecipe);

        // Replaces the main recipe's prices and appends the sub formulas and material data; it
        // must run before the overlay step so the overlay descriptions written from material data
        // can be overridden per customer.
        InitializeFormulaMaterialData(recipeInitializationData, mainRecipe, subRecipes, subProducts);

        SetIngredientOverlayDescriptionsForCustomer(recipes.Concat<RecipeBase>(products), recipeInitializationData.CustomerOverlayDescriptions);

        // A zero evaporation factor is treated as unset and replaced by 1.0, so the main recipe
        // never carries zero into the calculations that follow.
        if (mainRecipe.EvaporationFactor == 0.0)
        {
            mainRecipe.EvaporationFactor = 1.0;
        }

        // True only when a linked active product exists and the main recipe allows product use
        // under the current user's permissions.
        bool canUseProduct = linkedActiveProduct is not null
            && mainRecipe.CanUseProduct(businessServices.Context.Permissions);

        if (canUseProduct)
        {
            // The active product takes batch weight, pricelist, reference nutrient and the cache
            // from the main recipe. The cache is assigned by reference, while the four price
            // collections go through Clone instead of being assigned directly.
            linkedActiveProduct!.BatchWeight = mainRecipe.BatchWeight;
            linkedActiveProduct.IngredientPricelistIdOverride = linkedActiveProduct.FormulaIngredientPricelistId = mainRecipe.IngredientPricelistId;
            linkedActiveProduct.ReferenceNutrientId = mainRecipe.ReferenceNutrientId;
            linkedActiveProduct.ReferenceNutrientValue = mainRecipe.ReferenceNutrientValue;
            linkedActiveProduct.FormulaRelatedData.FormulaCache = mainRecipe.FormulaRelatedData.FormulaCache;
            linkedActiveProduct.Prices = mainRecipe.Prices.Clone();
            linkedActiveProduct.RemovedPrices = mainRecipe.RemovedPrices.Clone()!;
            linkedActiveProduct.PricesToRevert = mainRecipe.PricesToRevert.Clone();
            linkedActiveProduct.RemovedPricesToRevert = mainRecipe.RemovedPricesToRevert.Clone();

            // When no product can be used, both lists stay null, and InitializeFormulaOnClient
            // then skips batch weight and feeding rate handling.
            activeProductFormulas = [mainRecipe];
            activeProducts = [linkedActiveProduct];

            // The list now holds the main recipe first and the product second;
            // InitializeFormulaOnClient relies on Count == 2 and this First/Last order.
            mainFormulaWithActiveProduct.Add(linkedActiveProduct);
        }

        // For non-percentual recipes, material quantities are calculated only when the Quantity
        // column is visible and either QuantityUnit or Measure is visible. Example: Quantity
        // visible, QuantityUnit hidden, Measure visible gives true; Quantity hidden gives false
        // whatever the others show. A missing column setting counts as hidden.
        if (!mainRecipe.IsPercentual)
        {
            IFormulaTemplate template = mainRecipe.FormulaRelatedData.Template;
            var compositionQuantityColumnSetting = template.CompositionGridSettings.FirstOrDefault(x => x.ColumnName == GridFieldKeys.FormulaCompositionGridFieldKey.Quantity.Name);
            var compositionQuantityUnitColumnSetting = template.CompositionGridSettings.FirstOrDefault(x => x.ColumnName == GridFieldKeys.FormulaCompositionGridFieldKey.QuantityUnit.Name);
            var compositionMeasureColumnSetting = template.CompositionGridSettings.FirstOrDefault(x => x.ColumnName == GridFieldKeys.FormulaCompositionGridFieldKey.Measure.Name);
            mainRecipe.CalculateMaterialsQuantity = compositionQuantityColumnSetting?.IsVisible == true && (compositionQuantityUnitColumnSetting?.IsVisible == true || compositionMeasureColumnSetting?.IsVisible == true);
        }

        // Product masters among the included sub products are swapped for active products across
        // all sub recipes and the main recipe before the list is cleared and rebuilt below.
        var updateIncludedSubRecipesHelper = new FormulaUpdateIncludedSubRecipesHelper(businessServices);

        // set the include (sub) formulas on the Formula in the WPF the same as on the web and that happens via: (and with both active product and product masters)
        updateIncludedSubRecipesHelper.ReplaceProductMastersWithActiveProducts([.. mainRecipe.IncludedSubRecipes, mainRecipe], mainRecipe.IncludedSubProducts);

        // the replaced products are updated now clear on website they are removed and the active product is added in this step
        mainRecipe.IncludedSubProducts.Clear();

        // For the main recipe and, when present, the active product, included sub products are
        // rebuilt by walking their configuration. Copies of the recipe and product lists are
        // passed so the walk works on snapshots.
        foreach (Formula formula in mainFormulaWithActiveProduct)
        {
            formula.IncludedSubProducts.AddRange(GetSubProductsForFormula(formula, [.. recipes], [.. products]));

        }

        // Runs after sub products are rebuilt, because the client initialization reorders and
        // swaps the shared sub products of both formulas.
        await InitializeFormulaOnClient(mainRecipe, formulaCache, mainFormulaWithActiveProduct, activeProductFormulas, activeProducts, recipes);

        // Visual amount percentages are computed only after the client initialization has
        // calculated amounts, and only when the product may be used.
        if (canUseProduct)
        {
            var visualAmountPercentageHelper = new ProductVisualAmountPercentageHelper(businessServices);
            await visualAmountPercentageHelper.CalculateVisualAmountPercentage(mainRecipe, linkedActiveProduct!);
        }
        return mainRecipe;
    }

    /// <summary>
    /// Follows the recipe path with these differences: the ration is not among Recipes, the
    /// ration's own customer is always loaded, and both the ration and each recipe get a dimension.
    /// It records no description hash codes and checks no reference nutrients. The active product
    /// mirrors the concentrate recipe, and concentrate production properties are filled after
    /// initialization.
    /// </summary>
    public async Task<Ration> HydrateMainRation(RationInitializationData rationInitializationData)
    {
        FormulaHelper formulaHelper = new(businessServices);

        Ration mainRation = rationInitializationData.MainRation;
        Product? linkedActiveProduct = rationInitializationData.LinkedActiveProduct;
        List<Recipe> recipes = rationInitializationData.Recipes;
        List<Product> products = rationInitializationData.Products;
        FormulaCache formulaCache = mainRation.FormulaRelatedData.FormulaCache;

        Dimension? dimension = rationInitializationData.Dimension;
        bool applyDimension = dimension is not null && await businessServices.SecurityManager.HasEntityPermission(dimension.Id, BestmixDomainType.Dimension, Norrorel.Framework.Enums.EntityPermission.Update);

        List<Formula> mainFormulaWithActiveProduct = [mainRation];
        List<Formula>? activeProductFormulas = null;
        List<Product>? activeProducts = null;

        // The ration's customer id is added so it is loaded even when no recipe uses it, though
        // the cleanup below touches only the recipes.
        var customersIds = recipes.Select(f => f.CustomerId).ToHashSet();
        customersIds.Add(mainRation.CustomerId);

        List<ListCustomer> customers = businessServices.ListObjectCache.Get<ListCustomer>(customersIds);
        CleanupRemovedLocationsAndAnimalGroups(recipes, customers);

        if (applyDimension)
        {
            // Holds at most one entry, keyed by the ration's Id; without loaded ration dimension
            // data, ApplyFormulaDimension creates a new one with Id 0.
            Dictionary<int, RationDimension> rationDimensionsByFormulaId = [];
            if (rationInitializationData.RationDimension is not null)
            {
                rationDimensionsByFormulaId[mainRation.Id] = rationInitializationData.RationDimension;
            }
            ApplyFormulaDimension(mainRation, dimension!, rationDimensionsByFormulaId);

            Dictionary<int, RecipeDimension> recipeDimensionsByRecipeId = rationInitializationData.RecipeDimensions.ToDictionary(x => x.FormulaId);
            foreach (Recipe recipe in recipes)
            {
                ApplyFormulaDimension(recipe, dimension!, recipeDimensionsByRecipeId);
            }
        }

        mainRation.RecurseCheckMultiLanguageFields();
        recipes.ForEach(recipe => recipe.RecurseCheckMultiLanguageFields());
        products.ForEach(product => product.RecurseCheckMultiLanguageFields());

        // Every recipe except the concentrate recipe becomes a sub recipe; when the ration has no
        // concentrate, all recipes do. The full list still reaches InitializeFormulaOnClient for
        // concentrate conversion.
        List<Recipe> subRecipes = recipes.Where(recipe => mainRation.ConcentrateRecipeId == null || recipe.Id != mainRation.ConcentrateRecipeId).ToList();
        List<Product> subProducts = products.Where(product => linkedActiveProduct == null || product.Id != linkedActiveProduct.Id).ToList();

        subRecipes.ForEach(SharedFormulaHelper.ConvertAmount2AmountRecipe);
        subProducts.ForEach(SharedFormulaHelper.ConvertAmount2AmountRecipe);

        InitializeFormulaMaterialData(rationInitializationData, mainRation, subRecipes, subProducts);

        // Unlike the recipe path, the ration itself also receives customer overlay descriptions,
        // next to its recipes and products.
        SetIngredientOverlayDescriptionsForCustomer(recipes.OfType<Formula>().Concat(products).Append(mainRation), rationInitializationData.CustomerOverlayDescriptions);

        if (mainRation.EvaporationFactor == 0.0)
        {
            mainRation.EvaporationFactor = 1.0;
        }

        bool canUseProduct = linkedActiveProduct is not null
            && mainRation.CanUseProduct(businessServices.Context.Permissions);

        if (canUseProduct)
        {
            // Single throws unless exactly one recipe has the concentrate id, and the
            // null-forgiving Value throws without one. So using a product requires a loaded
            // concentrate recipe, whose settings, prices and cache the product then takes.
            Recipe recipe = recipes.Single(x => x.Id == mainRation.ConcentrateRecipeId!.Value);

            linkedActiveProduct!.BatchWeight = recipe.BatchWeight;
            linkedActiveProduct.IngredientPricelistIdOverride = linkedActiveProduct.FormulaIngredientPricelistId = recipe.IngredientPricelistId;
            linkedActiveProduct.ReferenceNutrientId = recipe.ReferenceNutrientId;
            linkedActiveProduct.ReferenceNutrientValue = recipe.ReferenceNutrientValue;
            linkedActiveProduct.FormulaRelatedData.FormulaCache = recipe.FormulaRelatedData.FormulaCache;
            linkedActiveProduct.Prices = recipe.Prices.Clone();
            linkedActiveProduct.RemovedPrices = recipe.RemovedPrices.Clone()!;
            linkedActiveProduct.PricesToRevert = recipe.PricesToRevert.Clone();
            linkedActiveProduct.RemovedPricesToRevert = recipe.RemovedPricesToRevert.Clone();

            activeProductFormulas = [mainRation];
            activeProducts = [linkedActiveProduct];

            mainFormulaWithActiveProduct.Add(linkedActiveProduct);
        }

        var updateIncludedSubRecipesHelper = new FormulaUpdateIncludedSubRecipesHelper(businessServices);

        // set the include (sub) formulas on the Formula in the WPF the same as on the web and that happens via: (and with both active product and product masters)

        updateIncludedSubRecipesHelper.ReplaceProductMastersWithActiveProducts([.. mainRation.IncludedSubRecipes, mainRation], mainRation.IncludedSubProducts);

        // the replaced products are updated now clear on website they are removed and the active product is added in this step
        mainRation.IncludedSubProducts.Clear(); 
        
        foreach (Formula formula in mainFormulaWithActiveProduct)
        {
            formula.IncludedSubProducts.AddRange(GetSubProductsForFormula(formula, [.. recipes], [.. products]));

        }

        await InitializeFormulaOnClient(mainRation, formulaCache, mainFormulaWithActiveProduct, activeProductFormulas, activeProducts, recipes);

        // The concentrate is looked up only after initialization has turned it into an included
        // sub recipe; SingleOrDefault throws if more than one is marked as concentrate.
        var concentrate = mainRation.IncludedSubRecipes.SingleOrDefault(recipe => recipe.IsConcentrate);

        if (concentrate is not null)
        {
            // The concentrate must carry this typed id, which Ensure.That checks before its string
            // form is used as a lookup key.
            NorrorelTypedId concentrateTypedId = NorrorelTypedId.Create(BestmixDomainType.Recipe.Name, -1); // use -1 (virtual master name) here because this is related to the master Recipe

            Ensure.That(concentrate.GetTypedId() == concentrateTypedId, "");

            // Site properties are found by the concentrate's site id, ingredient and customer
            // properties by the typed id string; a null lookup result becomes an empty list.
            concentrate.FormulaRelatedData.RecipeProductionPropertiesForFormulaSite = rationInitializationData.RecipeProductionPropertiesPerRecipePerSite.GetValueForKey(concentrate.SiteId) ?? [];
            concentrate.FormulaRelatedData.IngredientProductionPropertiesForFormulaSite = rationInitializationData.IngredientProductionPropertiesPerIngIdPerFormula.GetValueForKey(concentrateTypedId.ToString()) ?? [];
            concentrate.FormulaRelatedData.CustomerProductionProperties = rationInitializationData.CustomerProductionPropertiesPerDomainKeyPerRecipe.GetValueForKey(concentrateTypedId.ToString()) ?? [];
            
            if (canUseProduct)
            {
                // The active product is refreshed only after the concentrate's production
                // properties are in place.
                await formulaHelper.RefreshActiveProduct(mainRation);
            }
        }
        return mainRation;
    }

    /// <summary>
    /// Fills an already loaded active product in place. The mainFormula == recipe reference check
    /// decides whether the recipe joins the recipe list and whether visual amount percentages are
    /// computed.
    /// </summary>
    public async Task HydrateLinkedActiveProduct(Formula mainFormula, Recipe recipe, LinkedActiveProductInitializationData linkedActiveProductInitializationData)
    {
        bool isMainRecipe = mainFormula == recipe;

        Product linkedActiveProduct = linkedActiveProductInitializationData.LinkedActiveProduct;

        // Example: for a sub recipe with two included sub recipes, the list holds those two; for
        // the main recipe, it holds them plus the recipe itself.
        List<Recipe> recipes = (!isMainRecipe) ? [.. recipe.IncludedSubRecipes] : [.. recipe.IncludedSubRecipes, recipe];

        List<Product> products = linkedActiveProductInitializationData.Products;
        List<Ingredient> ingredients = linkedActiveProductInitializationData.Ingredients;

        FormulaCache formulaCache = mainFormula.FormulaRelatedData.FormulaCache;

        // TryAdd keeps any ingredient already cached under the same Id, so repeated ingredients
        // are ignored.
        ingredients.ForEach(ingredient => formulaCache.IngredientsById.TryAdd(ingredient.Id, ingredient));

        products.ForEach(product => product.RecurseCheckMultiLanguageFields());
        // As in the main paths, every product except the active one gets its amounts converted.
        products.Where(product => product.Id != linkedActiveProduct.Id).ToList().ForEach(SharedFormulaHelper.ConvertAmount2AmountRecipe);

        // Batch weight, pricelist and reference nutrient come from the recipe, while cache and
        // prices come from mainFormula. The two sources differ when the recipe is not the main
        // formula.
        linkedActiveProduct.BatchWeight = recipe.BatchWeight;
        linkedActiveProduct.IngredientPricelistIdOverride = linkedActiveProduct.FormulaIngredientPricelistId = recipe.IngredientPricelistId;
        linkedActiveProduct.ReferenceNutrientId = recipe.ReferenceNutrientId;
        linkedActiveProduct.ReferenceNutrientValue = recipe.ReferenceNutrientValue;
        linkedActiveProduct.FormulaRelatedData.FormulaCache = mainFormula.FormulaRelatedData.FormulaCache;
        linkedActiveProduct.Prices = mainFormula.Prices.Clone();
        linkedActiveProduct.RemovedPrices = mainFormula.RemovedPrices.Clone()!;
        linkedActiveProduct.PricesToRevert = mainFormula.PricesToRevert.Clone();
        linkedActiveProduct.RemovedPricesToRevert = mainFormula.RemovedPricesToRevert.Clone();

        // Sub products are searched only among the products, without stepping through recipes as
        // the formula variant does.
        linkedActiveProduct.IncludedSubProducts.AddRange(GetSubProductsForProduct(linkedActiveProduct, products));

        await InitializeLinkedActiveProductOnClient(mainFormula, formulaCache, linkedActiveProduct, recipes);

        // Visual amount percentages are computed only when the recipe is the main formula.
        if (isMainRecipe)
        {
            var visualAmountPercentageHelper = new ProductVisualAmountPercentageHelper(businessServices);
            await visualAmountPercentageHelper.CalculateVisualAmountPercentage(recipe, linkedActiveProduct);
        }
    }

    /// <summary>
    /// Prices are replaced outright, while sub recipes and sub products are appended to whatever
    /// lists the formula already holds.
    /// </summary>
    private static void InitializeFormulaMaterialData(IHasFormulaMaterialInitializationData formulaInitializationData, Formula mainFormula, List<Recipe> subRecipes, List<Product> subProducts)
    {
        mainFormula.Prices = new OverwritableCollection<PriceData>(formulaInitializationData.Prices);

        mainFormula.IncludedSubRecipes.AddRange(subRecipes);
        mainFormula.IncludedSubProducts.AddRange(subProducts);

        // Constraints without matching material data stay unchanged, and data without a constraint
        // is ignored. If several data rows share a DomainKey, the pairs are applied in order and
        // the last row wins.
        mainFormula.MaterialConstraints
            .Join(formulaInitializationData.MaterialsData, x => x.DomainKey, x => x.DomainKey, (materialConstraint, materialData) => (materialConstraint, materialData))
            .ForEach(x =>
            {
                x.materialConstraint.IngredientOverlayDescription = x.materialData.IngredientOverlayDescription;
                x.materialConstraint.EnzymeModel = x.materialData.EnzymeModel;
                x.materialConstraint.EnzymeTypeName = x.materialData.EnzymeType?.Name;
                x.materialConstraint.ConstraintTypeName = x.materialData.ConstraintTypeName;
                x.materialConstraint.Minimum = x.materialData.Minimum;
                x.materialConstraint.Maximum = x.materialData.Maximum;
                x.materialConstraint.RootMinimum = x.materialData.RootMinimum;
                x.materialConstraint.RootMaximum = x.materialData.RootMaximum;
                // Limits are never copied from the data; they are only cleared to null when the
                // data marks them empty and otherwise keep their loaded values.
                if (x.materialData.LimitsEmpty)
                {
                    x.materialConstraint.LowerLimit = x.materialConstraint.UpperLimit = null;
                }
            });

        // Unlike ordinary constraints, main material constraints are rebuilt entirely from the
        // data, limits included.
        mainFormula.MainMaterialConstraints.Clear();
        mainFormula.MainMaterialConstraints.AddRange(
            formulaInitializationData.MainMaterialsData.Select(x => new MainMaterialConstraint(x.MaterialTypeName, x.Id, x.IsConcentrate, x.FormulaTypeName, x.FormulaId)
            {
                ConstraintTypeName = x.ConstraintTypeName,
                Minimum = x.Minimum,
                Maximum = x.Maximum,
                LowerLimit = x.LowerLimit,
                UpperLimit = x.UpperLimit,
                RootMinimum = x.RootMinimum,
                RootMaximum = x.RootMaximum
            })
        );

        // Composition rows receive only the overlay description from the matching material data.
        mainFormula.Composition
            .Join(formulaInitializationData.MaterialsData, x => x.DomainKey, x => x.DomainKey, (compositionValue, materialRow) => (compositionValue, materialRow))
            .ForEach(x => x.compositionValue.IngredientOverlayDescription = x.materialRow.IngredientOverlayDescription);
    }

    /// <summary>
    /// Collects the typed ids of recipe-based material constraints, plus recipe-based composition
    /// rows that lack a constraint with the same domain key. A product match is collected and
    /// walked into; a recipe match is walked into but not collected. Example: the main formula
    /// constrains recipe R1 and has an unconstrained composition row for product P1, and R1 uses
    /// product P2; the result holds P1 and P2. Distinct drops products reached more than once, and
    /// ToDictionary throws on duplicate typed ids.
    /// </summary>
    private static List<Product> GetSubProductsForFormula(Formula formula, List<Recipe> recipes, List<Product> products)
    {
        var productsByTypedId = products.ToDictionary(x => NorrorelTypedId.Create(x.MaterialTypeName, x.Id));
        var recipesByTypedId = recipes.ToDictionary(x => NorrorelTypedId.Create(x.MaterialTypeName, x.Id));

        List<Product> mainRecipeProducts = [];

        CollectSubProducts(formula);
        return mainRecipeProducts.Distinct().ToList();

        void CollectSubProducts(Formula formula)
        {
            var configurationChosenSubProductsTypedIds = formula.MaterialConstraints
                .Where(x => x.IsRecipeBase)
                .Select(x => x.MaterialTypedId)
                .Concat(
                    formula.Composition
                        .Where(x => x.IsRecipeBase && formula.MaterialConstraints.GetByDomainKey(x.DomainKey) is null)
                        .Select(x => x.MaterialTypedId))
                .ToHashSet();

            foreach (NorrorelTypedId configurationChosenSubProductsTypedId in configurationChosenSubProductsTypedIds)
            {
                if (productsByTypedId.TryGetValue(configurationChosenSubProductsTypedId, out var mainRecipeProduct))
                {
                    mainRecipeProducts.Add(mainRecipeProduct);
                    CollectSubProducts(mainRecipeProduct);
                }
                if (recipesByTypedId.TryGetValue(configurationChosenSubProductsTypedId, out var subRecipe))
                {
                    CollectSubProducts(subRecipe);
                }
            }
        }
    }

    /// <summary>
    /// Same walk as GetSubProductsForFormula, but only products are looked up, so products reached
    /// only through a recipe are not found.
    /// </summary>
    private static List<Product> GetSubProductsForProduct(Formula formula, List<Product> products)
    {
        var productsByTypedId = products.ToDictionary(x => NorrorelTypedId.Create(x.MaterialTypeName, x.Id));

        List<Product> mainRecipeProducts = [];

        CollectSubProducts(formula);
        return mainRecipeProducts.Distinct().ToList();

        void CollectSubProducts(Formula formula)
        {
            var configurationChosenSubProductsTypedIds = formula.MaterialConstraints
                .Where(x => x.IsRecipeBase)
                .Select(x => x.MaterialTypedId)
                .Concat(
                    formula.Composition
                        .Where(x => x.IsRecipeBase && formula.MaterialConstraints.GetByDomainKey(x.DomainKey) is null)
                        .Select(x => x.MaterialTypedId))
                .ToHashSet();

            foreach (NorrorelTypedId configurationChosenSubProductsTypedId in configurationChosenSubProductsTypedIds)
            {
                if (productsByTypedId.TryGetValue(configurationChosenSubProductsTypedId, out var mainRecipeProduct))
                {
                    mainRecipeProducts.Add(mainRecipeProduct);
                    CollectSubProducts(mainRecipeProduct);
                }
            }
        }
    }

    /// <summary>
    /// Runs the client-side calculation pipeline for the main formula and, when present, its active
    /// product. Pre-initialization comes first, then concentrate conversion, sub product separation
    /// and include reset. After that come used constraint restoration, absolute amounts, enzymes,
    /// batch weight and feeding rate. Active product data is set last.
    /// </summary>
    private async Task InitializeFormulaOnClient(Formula mainFormula, FormulaCache formulaCache, List<Formula> mainFormulaWithActiveProduct, List<Formula>? activeProductFormulas, List<Product>? activeProducts, List<Recipe> allRecipes)
    {
        FormulaHelper formulaHelper = new(businessServices);

        formulaHelper.PreInitializeFormulas(mainFormulaWithActiveProduct, null, null, null, null, false);
        // The returned map of concentrate recipes is kept until the last step, where
        // SetActiveProductsData receives it.
        Dictionary<int, Recipe> concentrateRecipesById = await formulaHelper.ConvertConcentrate2SubRecipe(mainFormula, allRecipes);

        // has to be ordered before putting used main material constraints to prevent that the previous applied used material constraints will be lost when the order will be changed.
        if (mainFormulaWithActiveProduct.Count == 2)
        {
            var masterSubProducts = mainFormulaWithActiveProduct.First().IncludedSubProducts;
            var activeProductSubProducts = mainFormulaWithActiveProduct.Last().IncludedSubProducts;

            var common = masterSubProducts.Intersect(activeProductSubProducts).ToList();
            
            var moveOutdated = NorrorelCloner.Clone(common);
            
            activeProductSubProducts.RemoveRange(common);
            activeProductSubProducts.AddRange(moveOutdated);
        }

        // Each formula is passed as both source and target with empty lists, which resets its
        // included formulas as the existing comment describes.
        foreach (Formula formula in mainFormulaWithActiveProduct)
        {
            // reset the include (sub) formulas on the main formula and the active product in the WPF. If not cleared it contains unnecessary main materials and double calculation of the amounts of the main material will occur
            RelatedFormulasHelper.CloneSameIncludes(formula, formula, [], []);
        }

        var usedMainMaterialConstraintsHelper = FormulaUsedMainMaterialConstraintsHelper.CreateInstance(businessServices.ApplicationSettings);
        // Used main material constraints are restored only when the application setting is
        // enabled, and only for the main formula and its sub recipes.
        if (usedMainMaterialConstraintsHelper.SaveMainConstraintsWithSubrecipe)
        {
            // to solve the issue with the subrecipes used main material constraints when different/moved the top level (web) solved this way:
            usedMainMaterialConstraintsHelper.ResurrectUsedMainMaterialConstraints(mainFormula, mainFormula.IncludedSubRecipes);
        }

        FormulaCalculateCompositionAmountsHelper formulaCalculateCompositionAmountsHelper = new(businessServices, formulaHelper);
        // Absolute amounts must be calculated before enzymes are applied and before feeding rates
        // read calculated values.
        await formulaCalculateCompositionAmountsHelper.CalculateAmountsAbsolute(mainFormulaWithActiveProduct);

        await formulaHelper.ApplyEnzymes(mainFormulaWithActiveProduct, formulaCache, true);

        // Batch weights and feeding rates are handled only when an active product was allowed;
        // SetActiveProductsData below still runs, receiving null lists in that case.
        if (activeProducts != null && activeProducts.Any())
        {
            BatchWeightHelper batchWeightHelper = new(businessServices);
            await batchWeightHelper.VisualizeBatchWeight(activeProducts.Cast<IHasBatchWeight>().ToList());

            // Feeding rates apply only to a recipe main formula, so ration hydration skips this
            // block. The product must be the active version linked to the main recipe's Id. It
            // takes FeedingRateValue, or, for a DM feeding rate type, FeedingRate read after
            // visual amounts are recalculated.
            if (mainFormula is Recipe mainRecipe)
            {
                var linkedActiveProduct = activeProducts.FirstOrDefault(x => x.ActiveVersion && x.RecipeId == mainFormula.Id);

                if (linkedActiveProduct is not null)
                {
                    linkedActiveProduct.FeedingRate = mainRecipe.FeedingRateValue;
                    if (mainRecipe.FeedingRateTypeName == BestmixFormulaFeedingRateType.DM.Name)
                    {
                        FormulaCalculateCompositionAmountsHelper calculateHelper = new(businessServices, formulaHelper);
                        calculateHelper.CalculateVisualAmountsFormulaAbsolutePercentage(mainFormula, mainFormula, (UnitConverterComposition?)null);
                        await calculateHelper.CalculateVisualAmountsMain(mainFormula, mainFormula.FormulaRelatedData.FormulaCache, true);

                        linkedActiveProduct.FeedingRate = mainRecipe.FeedingRate;
                    }
                }
            }
        }

        // set active product data on the even if there is no permission. The rights are checked on user interface level.
        await formulaHelper.SetActiveProductsData(activeProductFormulas, activeProducts, formulaCache, concentrateRecipesById);
    }

    /// <summary>
    /// Single-product variant of InitializeFormulaOnClient. It always separates shared sub
    /// products, has no used constraint restoration, and skips the visual amount recalculation for
    /// DM feeding rates. It also recalculates the product's prices before setting active product
    /// data.
    /// </summary>
    private async Task InitializeLinkedActiveProductOnClient(Formula mainFormula, FormulaCache formulaCache, Product linkedActiveProduct, List<Recipe> allRecipes)
    {
        FormulaHelper formulaHelper = new(businessServices);

        formulaHelper.PreInitializeFormulas([linkedActiveProduct], null, null, null, null, false);
        Dictionary<int, Recipe> concentrateRecipesById = await formulaHelper.ConvertConcentrate2SubRecipe(mainFormula, allRecipes);

        // has to be ordered before putting used main material constraints to prevent that the previous applied used material constraints will be lost when the order will be changed.
        var masterSubProducts = mainFormula.IncludedSubProducts;
        // The active product's list is always compared with the main formula's, because this path
        // has no master and product pair to count.
        var activeProductSubProducts = linkedActiveProduct.IncludedSubProducts;

        var common = masterSubProducts.Intersect(activeProductSubProducts).ToList();
        
        var moveOutdated = NorrorelCloner.Clone(common);
        
        activeProductSubProducts.RemoveRange(common);
        activeProductSubProducts.AddRange(moveOutdated);

        // reset the include (sub) formulas on the main formula and the active product in the WPF. If not cleared it contains unnecessary main materials and double calculation of the amounts of the main material will occur
        RelatedFormulasHelper.CloneSameIncludes(linkedActiveProduct, linkedActiveProduct, [], []);

        // Amounts and enzymes are computed for the active product only; the main formula is not
        // recalculated here.
        FormulaCalculateCompositionAmountsHelper formulaCalculateCompositionAmountsHelper = new(businessServices, formulaHelper);
        await formulaCalculateCompositionAmountsHelper.CalculateAmountsAbsolute(linkedActiveProduct);

        await formulaHelper.ApplyEnzymes(linkedActiveProduct, formulaCache, true);

        BatchWeightHelper batchWeightHelper = new(businessServices);
        await batchWeightHelper.VisualizeBatchWeight(linkedActiveProduct);


        // For a recipe main formula the product takes FeedingRateValue, or FeedingRate when the
        // feeding rate type is DM; for any other formula type its feeding rate is left as loaded.
        if (mainFormula is Recipe mainRecipe && linkedActiveProduct is not null)
        {
            linkedActiveProduct.FeedingRate = mainRecipe.FeedingRateValue;
            if (mainRecipe.FeedingRateTypeName == BestmixFormulaFeedingRateType.DM.Name)
            {
                linkedActiveProduct.FeedingRate = mainRecipe.FeedingRate;
            }
        }

        // Prices are updated after amounts, batch weight and feeding rate are set, and before the
        // active product data is written.
        FormulaCalculatePricesHelper formulaCalculatePricesHelper = new(businessServices);
        await formulaCalculatePricesHelper.UpdatePriceData([linkedActiveProduct], true, true);

        // set active product data on the even if there is no permission. The rights are checked on user interface level.
        await formulaHelper.SetActiveProductsData([mainFormula], [linkedActiveProduct], formulaCache, concentrateRecipesById);
    }

    /// <summary>
    /// One overlay helper is created and reused for every formula in the sequence.
    /// </summary>
    private void SetIngredientOverlayDescriptionsForCustomer(IEnumerable<Formula> formulas, Dictionary<int, string> overlayDescriptions)
    {
        OverlaysHelper ingredientOverlaysHelper = new(businessServices);
        foreach (Formula formula in formulas)
        {
            SetIngredientOverlayDescriptionsForCustomer(formula, overlayDescriptions, ingredientOverlaysHelper);
        }
    }

    /// <summary>
    /// Ingredient rows of the composition and of the material constraints are handled separately,
    /// both under the formula's own customer id.
    /// </summary>
    private static void SetIngredientOverlayDescriptionsForCustomer(Formula formula, Dictionary<int, string> overlayDescriptions, OverlaysHelper overlaysHelper)
    {
        var ingredientsInComposition = formula.Composition.Where(x => x.IsIngredient).ToList();
        var ingredientsInMaterialConstraint = formula.MaterialConstraints.Where(x => x.IsIngredient).ToList();

        overlaysHelper.SetIngredientOverlayDescriptionsForCustomer(formula.CustomerId, ingredientsInComposition, overlayDescriptions);
        overlaysHelper.SetIngredientOverlayDescriptionsForCustomer(formula.CustomerId, ingredientsInMaterialConstraint, overlayDescriptions);
    }

    /// <summary>
    /// Records hash codes for every formula in the sequence, one at a time.
    /// </summary>
    public static void SetOriginalDescriptionHashCodes<T>(IEnumerable<T> formulas) where T : RecipeBase
    {
        formulas.ForEach(SetOriginalDescriptionHashCodes);
    }

    /// <summary>
    /// A null description yields a null hash code. String hash codes are randomised per process in
    /// .NET, so these values are comparable only within the same run.
    /// </summary>
    public static void SetOriginalDescriptionHashCodes<T>(T formula) where T : RecipeBase
    {
        formula.OriginalDescriptionHashCode = formula.Description?.GetHashCode();
        formula.OriginalExtendedDescriptionHashCode = formula.ExtendedDescription?.GetHashCode();
    }

    /// <summary>
    /// A non-empty location or animal group code missing from its customer's codes is set to null;
    /// null or empty codes are kept. Matching is ordinal and case sensitive. Example: customer
    /// locations {A, B}; a formula with LocationCode C is cleared, one with A keeps it.
    /// ToDictionary throws on duplicate customer ids.
    /// </summary>
    public static void CleanupRemovedLocationsAndAnimalGroups<T>(List<T> formulas, IList<ListCustomer> customers) where T : Formula
    {
        var customerLocations = customers.ToDictionary(c => c.Id, c => new HashSet<string>(c.Locations.Select(l => l.Code)));
        var customerAnimalGroups = customers.ToDictionary(c => c.Id, c => new HashSet<string>(c.AnimalGroups.Select(l => l.Code)));

        foreach (T formula in formulas)
        {
            var customerLocationCodes = customerLocations.GetValueForKey(formula.CustomerId);
            var customerAnimalGroupCodes = customerAnimalGroups.GetValueForKey(formula.CustomerId);

            if (!string.IsNullOrEmpty(formula.LocationCode) && !customerLocationCodes.Contains(formula.LocationCode))
            {
                formula.LocationCode = null;
            }

            if (!string.IsNullOrEmpty(formula.AnimalGroupCode) && !customerAnimalGroupCodes.Contains(formula.AnimalGroupCode))
            {
                formula.AnimalGroupCode = null;
            }
        }
    }

    /// <summary>
    /// An existing dimension record for the formula is reused; otherwise a new unsaved record with
    /// Id 0 ties the formula to the dimension before SetDimension applies it.
    /// </summary>
    private void ApplyFormulaDimension<TDimension>(Formula formula, Dimension dimension, Dictionary<int, TDimension> formulaDimensionByFormulaId)
        where TDimension : FormulaDimension, new()
    {
        if (!formulaDimensionByFormulaId.TryGetValue(formula.Id, out var formulaDimension))
        {
            formulaDimension = new TDimension
            {
                Id = 0,
                DimensionId = dimension.Id,
                FormulaId = formula.Id
            };
        }
        formula.SetDimension(formulaDimension, dimension);
    }

    /// <summary>
    /// Formulas without a reference nutrient pass without a permission call; otherwise a missing
    /// Update permission on that nutrient throws a security exception.
    /// </summary>
    public static async Task CheckReferenceNutrientAccess(Formula formula, Norrorel.Framework.Security.ISecurityManager securityManager)
    {
        bool referenceNutrientAccessDenied = formula.ReferenceNutrientId.HasValue
            && !await securityManager.HasEntityPermission(formula.ReferenceNutrientId.Value, BestmixDomainType.Nutrient, Norrorel.Framework.Enums.EntityPermission.Update);

        if (referenceNutrientAccessDenied)
        {
            // The formula's translated type name, cased for the UI language, fills the parameter
            // of both error messages.
            string formulaTypeName = formula.GetMappedDomainType().TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization();
            throw new NorrorelException(Norrorel.Framework.NorrorelEnums.NorrorelExceptionCode.Security, new TokenWithParameters(BestmixToken.ErrMsg_PermissionToOpen).WithParameter(formulaTypeName), new TokenWithParameters(BestmixToken.ErrMsg_NoPermissionOnRefNutrient).WithParameter(formulaTypeName));
        }
    }
}
