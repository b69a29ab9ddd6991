/*
 * Prepares production orders from their linked products and keeps the shared state used while they
 * are edited. ApplyConstraintsToProductionOrder copies the product's material, nutrient and
 * internal constraints onto the order, and for multilevel orders also its external, consolidated
 * and declaration settings. Material constraints come either from the product's composition or
 * from its own constraints plus the formula's production limits, and the SetVisual methods then
 * fill display values. MapToProductionOrdersInitializationData turns a fetched result into domain
 * objects. RefreshProductionOrderSharedState loads those objects after a reset, while
 * HydrateProductionOrderProjectSharedState merges them into a project-wide state. For included
 * orders, the Map methods rewrite product references to point at the production orders made for
 * them, and GenerateCodeForInclude builds letter suffixes for their codes.
 */
using Norrorel.Framework.Extensions;
using Bestmix.Business;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.FunctionArguments.ProductionOrders;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Domain.ListObjects.Procision;
using Bestmix.Domain.Dtos.Procision;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.SharedFunctions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bestmix.Domain.Dtos.Ingredients;
using Bestmix.Domain.ApiFunctions;
using Norrorel.Framework.NorrorelEnums;

namespace Bestmix.Business.Helpers.Procision.ProductionOrders;

/// <summary>
/// Holds no state of its own: every member is static and works on the objects passed in, mostly by
/// changing them in place.
/// </summary>
public static class ProductionOrderInitializationHelper
{
    /// <summary>
    /// Threshold below which an amount counts as zero when composition entries are picked; it is
    /// also the smallest evaporation factor ValidateState accepts.
    /// </summary>
    private const double tol = 1e-6;

    /// <summary>
    /// Throws through Ensure on the first rule that fails. A null previous order skips the two
    /// checks against it. The product must match both the order's product id and its product master
    /// id. NrOfBatches only has to be non-null and non-zero, so a negative count passes, while the
    /// evaporation factor must be at least tol.
    /// </summary>
    public static void ValidateState(ProductionOrder productionOrder, Product product, ProductionOrder previousProductionOrder)
    {
        Norrorel.Framework.Exceptions.Ensure.That(
            previousProductionOrder == null || productionOrder.ProductMasterId == previousProductionOrder.ProductMasterId, 
            "The previous production order must have a matching product master Id.");
        
        Norrorel.Framework.Exceptions.Ensure.That(
            previousProductionOrder == null || previousProductionOrder.DomainSubTypeName == productionOrder.DomainSubTypeName, 
            "The previous production order must have a matching type.");

        Norrorel.Framework.Exceptions.Ensure.That(
            productionOrder.ProductId == product.Id && productionOrder.ProductMasterId == product.ProductMasterId, 
            "The linked product must have a matching product master Id.");

        Norrorel.Framework.Exceptions.Ensure.That(productionOrder.NrOfBatches is not null and not 0, "Can not initialize a production order when number of batches is not set.");
        Norrorel.Framework.Exceptions.Ensure.That(productionOrder.ProductEvaporationFactor is not null and >= tol, "Can not initialize a production order when ProductEvaporationFactor is not set.");
    }

    /// <summary>
    /// Collects the typed ids of the order's regular and added material constraints; Union compares
    /// the constraint entries themselves, not their typed ids, before the projection.
    /// </summary>
    public static List<NorrorelTypedId> GetOwnMaterialTypedIds(IProductionOrderRow productionOrder)
    {
        return productionOrder
            .ProductionOrderMaterialConstraints
            .Union(productionOrder.ProductionOrderAddedMaterialConstraints)
            .Select(x => x.MaterialTypedId)
            .ToList();
    }

    /// <summary>
    /// Returns typed ids from the product composition, skipping entries rejected on base unless
    /// withRejected is set, plus those of every added ingredient constraint; the set drops
    /// duplicates across both sources.
    /// </summary>
    public static HashSet<NorrorelTypedId> GetLinkedMaterialTypedIds(IEnumerable<CompositionValue> productComposition, IEnumerable<MaterialConstraint> addedIngredientConstraints, bool withRejected)
    {
        return productComposition
            .Where(x => withRejected || !x.RejectedOnBase)
            .Select(x => x.MaterialTypedId)
            .Concat(addedIngredientConstraints.Select(x => x.MaterialTypedId))
            .ToHashSet();
    }

    /// <summary>
    /// Builds a lookup from typed id to material over all ingredients, products and production
    /// orders, keeping only ids present in materialTypedIds; a requested id with no matching object
    /// is simply absent. The as-cast gives a null value for any object that is not an IMaterial,
    /// and ToDictionary throws if two objects share a typed id.
    /// </summary>
    public static Dictionary<NorrorelTypedId, IMaterial> GetMaterialsByTypedId(
        HashSet<NorrorelTypedId> materialTypedIds, 
        IDictionary<int, Ingredient> ingredientsById, 
        IDictionary<int, Product> productsById, 
        IDictionary<int, ProductionOrder> productionOrdersById)
    {
        // OfType<IDomainObject> only widens the ingredient sequence so the three value collections
        // can be concatenated into one.
        return ingredientsById.Values
            .OfType<IDomainObject>()
            .Concat(productsById.Values)
            .Concat(productionOrdersById.Values)
            .Select(x => (x.GetTypedId(), x as IMaterial))
            .Where(x => materialTypedIds.Contains(x.Item1))
            .ToDictionary(x => x.Item1, x => x.Item2);
    }

    /// <summary>
    /// Fills the display fields of internal constraints from their stored values, unscaled for
    /// MainComb and scaled by the product's display factors for MainSum and Sum.
    /// </summary>
    public static void SetVisualInternalConstraints(
        InternalMaterialConstraintCollection internalMaterialConstraints, 
        Product product)
    {
        // MainComb constraints copy their stored minimum and maximum as they are; their visual
        // lower and upper limits are not touched.
        internalMaterialConstraints
            .Where(x => x.ExtraConstraintTypeName == BestmixInternalMaterialConstraintType.MainComb.Name)
            .ForEach(x =>
            {
                x.VisualMinimum = x.Minimum;
                x.VisualMaximum = x.Maximum;
            });

        // The composition display factor is computed once from the product and fed into each
        // per-constraint factor below.
        double factor = FormulaCompositionDisplayHelper.ApplyCompositionDisplayFactor(product, product);
            
        // Only MainSum and Sum constraints are scaled; any other internal type keeps its visual
        // values unchanged.
        internalMaterialConstraints
            .Where(x => 
                x.ExtraConstraintTypeName == BestmixInternalMaterialConstraintType.MainSum.Name ||
                x.ExtraConstraintTypeName == BestmixInternalMaterialConstraintType.Sum.Name
            )
            .ForEach(x =>
            {
                var constraintType = x.ConstraintType;
                
                // The factor is chosen per constraint from IsAbsOrDmConstraint on its type, so
                // constraints in the same collection can scale differently.
                double? factor100 = FormulaCompositionDisplayHelper.ApplyFactor100(product, product, factor, constraintType.IsAbsOrDmConstraint());
                
                // A null factor or a null stored value gives a null visual value through lifted
                // nullable multiplication.
                x.VisualMaximum = x.Maximum * factor100;
                x.VisualMinimum = x.Minimum * factor100;
                x.VisualLowerLimit = x.LowerLimit * factor100;
                x.VisualUpperLimit = x.UpperLimit * factor100;
            });
    }

    /// <summary>
    /// Applies the same scaling as the Sum branch of SetVisualInternalConstraints, but to every
    /// consolidated constraint regardless of type.
    /// </summary>
    public static void SetVisualConsolidatedConstraints(
        ConsolidatedMaterialConstraintCollection consolidatedMaterialConstraints, 
        Product product)
    {
        double factor = FormulaCompositionDisplayHelper.ApplyCompositionDisplayFactor(product, product);

        consolidatedMaterialConstraints
            .ForEach(x =>
            {
                var constraintType = x.ConstraintType;
                
                double? factor100 = FormulaCompositionDisplayHelper.ApplyFactor100(product, product, factor, constraintType.IsAbsOrDmConstraint());
                
                x.VisualMaximum = x.Maximum * factor100;
                x.VisualMinimum = x.Minimum * factor100;
                x.VisualLowerLimit = x.LowerLimit * factor100;
                x.VisualUpperLimit = x.UpperLimit * factor100;
            });
    }

    /// <summary>
    /// Returns true when any persisted lot is archived, when the counts differ, or when a linked
    /// lot id is missing from the composition. For example, linked [1, 2] against composition {1,
    /// 3} has equal counts, but Except leaves 2, so the result is true. Linked [1, 3] against {3,
    /// 1} gives false.
    /// </summary>
    public static bool CalculateIfLotsNeedSynchronizing(List<Lot> persistedLots, HashSet<int> lotIdsInComposition, List<int> linkedLotIds)
    {
        return persistedLots.Any(x => x.IsArchived) || 
               linkedLotIds.Count != lotIdsInComposition.Count ||
               linkedLotIds.Except(lotIdsInComposition).Any();
    }

    /// <summary>
    /// Applies the same three tests as the Lot overload, for list lots.
    /// </summary>
    public static bool CalculateIfLotsNeedSynchronizing(List<ListLot> persistedLots, HashSet<int> lotIdsInComposition, List<int> linkedLotIds)
    {
        return persistedLots.Any(x => x.IsArchived) || 
               linkedLotIds.Count != lotIdsInComposition.Count ||
               linkedLotIds.Except(lotIdsInComposition).Any();
    }

    /// <summary>
    /// Adds or updates material constraints with the formula's production limits. Only infos whose
    /// typed id is being processed and that carry a production minimum or a step value take part;
    /// all others are ignored.
    /// </summary>
    public static void ApplyProductionConstraints(
        MaterialConstraintCollection productionOrderMaterialConstraints, 
        MaterialInfoCollection formulaMaterialInfos, 
        HashSet<NorrorelTypedId> typedIdsToProcess, 
        string defaultConstraintType)
    {
        var materialInfos = formulaMaterialInfos
            .Where(x => 
                typedIdsToProcess.Contains(x.MaterialTypedId) && 
                (x.ProductionMinimum is not null || x.StepValue is not null)
                
            );

        foreach (var materialInfo in materialInfos)
        {
            // An existing constraint for the material is updated in place, so its type, Use and
            // limits other than the three production fields stay as they are.
            var materialConstraint = productionOrderMaterialConstraints.Find(materialInfo.MaterialTypedId, false);
                
            if (materialConstraint is null)
            {
                // A material with production limits but no constraint gets a new one of the
                // default type with Use on, added to the same collection.
                materialConstraint = new MaterialConstraint(materialInfo.MaterialTypeName, materialInfo.Id, false)
                {
                    ConstraintTypeName = defaultConstraintType,
                    Use = true
                };
                productionOrderMaterialConstraints.Add(materialConstraint);
            }

            // All three fields are overwritten from the info. An info selected only for its step
            // value therefore sets the constraint's production minimum to null, and capacity is
            // copied whatever its value.
            materialConstraint.ProductionMinimum = materialInfo.ProductionMinimum;
            materialConstraint.Capacity = materialInfo.Capacity;
            materialConstraint.StepValue = materialInfo.StepValue;
        }
    }

    /// <summary>
    /// Include orders get the recipe amount type, and all other orders get the plain amount type.
    /// </summary>
    public static string GetDefaultConstraintType(bool isInclude)
    {
        return isInclude
            ? BestmixFormulaMaterialConstraintType.AmountRecipe.Name
            : BestmixFormulaMaterialConstraintType.Amount.Name;
    }

    /// <summary>
    /// Replaces the order's constraint sets with ones derived from the product. Returns
    /// applyResult, which is swapped for an error result when the composition cannot be used as
    /// minimums.
    /// </summary>
    public static ProductionOrderApplyConstraintsFromProductResult ApplyConstraintsToProductionOrder(
        ProductionOrder productionOrder, 
        Product product, 
        bool useProductCompositionAsConstraints, 
        ProductionOrderApplyConstraintsFromProductResult applyResult)
    {
        // Composition entries whose amount is null or within tol of zero are left out. For
        // example, amounts 40, 0.0000001 and null leave only the first material.
        HashSet<NorrorelTypedId> typedIdsToProcess = product.Composition
            .Where(x => x.AmountOnBase.HasValue && Math.Abs(x.AmountOnBase.Value) > tol)
            .Select(x => x.MaterialTypedId)
            .ToHashSet();

        string defaultConstraintType = GetDefaultConstraintType(productionOrder.IsInclude);

        // With no nonzero composition entry, the order's material constraints are left exactly as
        // they were; every other set below is still replaced.
        if (typedIdsToProcess.Count > 0)
        {
            if (useProductCompositionAsConstraints)
            {
                // Composition minimums are built only when every entry shares a percentage or an
                // absolute amount base. Otherwise each processed material gets a constraint with
                // no limits, and the error result is returned to the caller.
                applyResult = ValidateCompositionForMapToConstraints(product.Composition, applyResult);
                if (!applyResult.HasError)
                {
                    productionOrder.ProductionOrderMaterialConstraints =
                        MapProductCompositionToConstraints(product.Composition, product.MaterialConstraints, tol, defaultConstraintType);
                }
                else
                {
                    productionOrder.ProductionOrderMaterialConstraints = 
                        MapToEmptyConstraints(typedIdsToProcess, product.MaterialConstraints, defaultConstraintType);
                }
            }
            else
            {
                // Otherwise the product's own constraints are filtered and re-typed. The formula's
                // production minimum, capacity and step value are then layered onto that same
                // collection before it is assigned.
                var materialConstraints = MapProductConstraints(product.MaterialConstraints, typedIdsToProcess, defaultConstraintType);
                ApplyProductionConstraints(materialConstraints, product.FormulaMaterialInfos, typedIdsToProcess, defaultConstraintType);
                
                productionOrder.ProductionOrderMaterialConstraints = materialConstraints;
            }
        }
        
        // Nutrient constraints are kept only when HasConstraintWithoutApplyUse holds and their
        // type is not absolute.
        productionOrder.ProductionOrderNutrientConstraints = new NutrientConstraintCollection(
            product.NutrientConstraints
                .Select(RemoveConstraintValuesFromEquations)
                .Where(x => x.HasConstraintWithoutApplyUse)
                .Where(x => x.ConstraintTypeName != BestmixFormulaNutrientValueType.Absolute.Name)
        );

            
            
        productionOrder.ProductionOrderInternalMaterialConstraints = new InternalMaterialConstraintCollection();
            
        // Without multilevel, only MainComb internal constraints are carried over; with it, all of
        // them are.
        var internalConstraints = productionOrder.AllowMultilevel
            ? product.InternalMaterialConstraints
            : product.InternalMaterialConstraints.Where(x => x.ExtraConstraintTypeName == BestmixInternalMaterialConstraintType.MainComb.Name);

        productionOrder.ProductionOrderInternalMaterialConstraints.AddRange(internalConstraints);

        // Each of these sets is reset to empty first. A single-level order therefore ends with
        // none of the product's external, declaration, ingredient-list or consolidated settings,
        // even if it held some before.
        productionOrder.ProductionOrderExternalMaterialConstraints = new ExternalMaterialConstraintCollection();
        if (productionOrder.AllowMultilevel)
        {
            productionOrder.ProductionOrderExternalMaterialConstraints
                .AddRange(product.ExternalMaterialConstraints);
        }

        productionOrder.ProductionOrderRecipeDeclarationSettings = new RecipeDeclarationSettings();
        if (productionOrder.AllowMultilevel)
        {
            productionOrder.ProductionOrderRecipeDeclarationSettings
                .AddRange(product.RecipeDeclarationSettings);
        }

        productionOrder.ProductionOrderListIngredientsSettings = new ListIngredientsSettings();
        if (productionOrder.AllowMultilevel)
        {
            productionOrder.ProductionOrderListIngredientsSettings
                .AddRange(product.ListIngredientsSettings);
        }

        productionOrder.ProductionOrderConsolidatedMaterialConstraints = new ConsolidatedMaterialConstraintCollection();
        if (productionOrder.AllowMultilevel)
        {
            productionOrder.ProductionOrderConsolidatedMaterialConstraints
                .AddRange(product.ConsolidatedMaterialConstraints);
        }

        return applyResult;
    }

    /// <summary>
    /// Reached only after the caller found a nonzero entry, so First has a composition to read. The
    /// first entry's base must be percentage or absolute, and every entry must match it. Otherwise
    /// a new result carrying the invalid-composition message for the same order id replaces the
    /// incoming one.
    /// </summary>
    private static ProductionOrderApplyConstraintsFromProductResult ValidateCompositionForMapToConstraints(
        CompositionValueCollection composition, 
        ProductionOrderApplyConstraintsFromProductResult applyResult)
    {
        if (
            composition.First().AmountBaseName == BestmixAmountBase.Percentage.Name || 
            composition.First().AmountBaseName == BestmixAmountBase.Absolute.Name
            )
        {
            // A percentage first entry followed by an absolute one fails here, even though each
            // base alone would be accepted.
            if (composition.Any(x => x.AmountBaseName != composition.First().AmountBaseName))
            {
                applyResult = new ProductionOrderApplyConstraintsFromProductResult(
                    applyResult.ProductionOrderId,
                    BestmixToken.MsgBox_InvalidProductCompositionForUseAsMinConstraints.Name
                );
            }
        }
        else
        {
            applyResult = new ProductionOrderApplyConstraintsFromProductResult(
                applyResult.ProductionOrderId,
                BestmixToken.MsgBox_InvalidProductCompositionForUseAsMinConstraints.Name
            );
        }

        return applyResult;
    }

    /// <summary>
    /// Turns each nonzero composition entry into a minimum constraint holding its share of the
    /// total. The sum covers every entry, with null amounts counted as zero, so amounts 30 and 70
    /// give minimums 0.3 and 0.7 and visual minimums 30 and 70.
    /// </summary>
    private static MaterialConstraintCollection MapProductCompositionToConstraints(
        CompositionValueCollection composition, 
        MaterialConstraintCollection materialConstraints, 
        double tol, 
        string defaultConstraintType)
    {
        var productionOrderMaterialConstraints = new MaterialConstraintCollection();
        var sumOfAmounts = composition.Sum(x => x.AmountOnBase.GetValueOrDefault());
        
        foreach (var materialTypedId in composition)
        {
            if (materialTypedId.AmountOnBase is not null && Math.Abs(materialTypedId.AmountOnBase.Value) > tol)
            {
                // Use is inherited from the product's constraint for the same material when one
                // exists, and otherwise defaults to true; no maximum is set.
                var existing = materialConstraints.Find(materialTypedId.MaterialTypedId, false);

                productionOrderMaterialConstraints.Add(new MaterialConstraint(materialTypedId.MaterialTypedId, false)
                {
                    ConstraintTypeName = defaultConstraintType,
                    Minimum = materialTypedId.AmountOnBase / sumOfAmounts,
                    VisualMinimum = (materialTypedId.AmountOnBase / sumOfAmounts) * 100,
                    Use = existing?.Use ?? true
                });
            }
        }

        return productionOrderMaterialConstraints;
    }

    /// <summary>
    /// Creates one constraint per typed id carrying only the default type and Use. Use is inherited
    /// from the product's constraint for that material or defaults to true, and no limits are set.
    /// </summary>
    public static MaterialConstraintCollection MapToEmptyConstraints(
        IEnumerable<NorrorelTypedId> materialTypedIds, 
        MaterialConstraintCollection materialConstraints, 
        string defaultConstraintType)
    {
        var productionOrderMaterialConstraints = new MaterialConstraintCollection();
        
        foreach (var materialTypedId in materialTypedIds)
        {
            var existing = materialConstraints.Find(materialTypedId, false);

            productionOrderMaterialConstraints.Add(new MaterialConstraint(materialTypedId, false)
            {
                ConstraintTypeName = defaultConstraintType,
                Use = existing?.Use ?? true
            });
        }

        return productionOrderMaterialConstraints;
    }

    /// <summary>
    /// Builds the order's material constraints from the product's constraints on processed
    /// materials. Supported and AmountExternalSum constraints are cloned through NorrorelCloner. A
    /// constraint of any other type is replaced by a fresh constraint for the same material and
    /// concentrate flag.
    /// </summary>
    public static MaterialConstraintCollection MapProductConstraints(
        MaterialConstraintCollection productMaterialConstraints, 
        HashSet<NorrorelTypedId> typedIdsToProcess, 
        string defaultConstraintType)
    {
        var materialConstraints = new MaterialConstraintCollection();
        
        var filteredConstrainsByTyped = productMaterialConstraints
            .Where(x => typedIdsToProcess.Contains(x.MaterialTypedId))
            .ToList();
        
        // ToDictionary throws if two supported constraints share a typed id, and the same holds
        // for the external-sum constraints below.
        var filteredConstraintByTypedId = filteredConstrainsByTyped
            .Where(IsSupportedConstraint)
            .ToDictionary(x => x.MaterialTypedId);

        var externalSumConstraintByTypedId = filteredConstrainsByTyped
            .Where(x => x.ConstraintTypeName == BestmixFormulaMaterialConstraintType.AmountExternalSum.Name)
            .ToDictionary(x => x.MaterialTypedId);

        
        var filteredConstraints = filteredConstraintByTypedId.Select(x => NorrorelCloner.Clone(x.Value)).ToList();
        var filteredExternalSumConstraintByTypedId = externalSumConstraintByTypedId.Select(x => NorrorelCloner.Clone(x.Value)).ToList();

        // A material counts as missing only when it has neither a supported nor an external-sum
        // constraint.
        var missingConstraints = filteredConstrainsByTyped
            .Where(x => !filteredConstraintByTypedId.ContainsKey(x.MaterialTypedId) && !externalSumConstraintByTypedId.ContainsKey(x.MaterialTypedId))
            .Select(x => new MaterialConstraint(x.MaterialTypedId, x.IsConcentrate))
            .ToList();


        materialConstraints.AddRange(filteredConstraints);
        materialConstraints.AddRange(missingConstraints);
        
        // The default type is stamped on the cloned and fresh constraints before the external-sum
        // clones are added, so those keep their AmountExternalSum type. A processed material with
        // no product constraint at all gets nothing here.
        materialConstraints.ForEach(x => x.ConstraintTypeName = defaultConstraintType);

        materialConstraints.AddRange(filteredExternalSumConstraintByTypedId);

        return materialConstraints;
    }

    /// <summary>
    /// A constraint with no type name counts as supported, as do Amount and AmountRecipe.
    /// </summary>
    public static bool IsSupportedConstraint(MaterialConstraint constraint)
    {
        return constraint.ConstraintTypeName == null || 
               constraint.ConstraintTypeName == BestmixFormulaMaterialConstraintType.Amount.Name ||
               constraint.ConstraintTypeName == BestmixFormulaMaterialConstraintType.AmountRecipe.Name;
    }

    private static NutrientConstraint RemoveConstraintValuesFromEquations(NutrientConstraint constraint)
    {
        return constraint;
    }

    
    /// <summary>
    /// Converts the fetched row models into domain objects and bundles them with the formula cache
    /// built from the sites and the ingredients.
    /// </summary>
    public static ProductionOrdersInitializationData MapToProductionOrdersInitializationData(OpenProductionOrdersResult openProductionOrderResult, List<ListSite> sites)
    {
        var hierarchyHelper = HierarchyHelper.Create(sites);
            
        var productionOrders = openProductionOrderResult.ProductionOrderRowModels
            .Select(x => x.ToDomainObject())
            .ToList();
            
        var products = openProductionOrderResult.ProductRowModels
            .Select(x => x.ToDomainObject())
            .ToList();
            
        // Ingredients are keyed by id for building the cache; a repeated id makes ToDictionary
        // throw.
        var ingredients = openProductionOrderResult.IngredientRowModels
            .Select(x => x.ToDomainObject())
            .ToDictionary(x => x.Id);
            
        var lots = openProductionOrderResult.LotRowModels
            .Select(x => x.ToDomainObject())
            .ToList();
            
        var cache = openProductionOrderResult.FormulaCacheRowModel
            .ToFormulaCache(hierarchyHelper, ingredients);
            
        var productionOrderTemplates = openProductionOrderResult.ProductionOrderTemplateRowModels
            .Select(x => x.ToDomainObject())
            .ToList();
            
        var productMasterTemplates = openProductionOrderResult.LinkedProductTemplateRowModels
            .Select(x => x.ToDomainObject())
            .ToList();
        
        // Adds an ingredient with id 0 and an on-product analysis base to the cache; Add throws if
        // the cache already holds id 0.
        cache.IngredientsById.Add(0, new Ingredient
        {
            Id = 0,
            AnalysisBaseName = BestmixAnalysisBase.OnProduct.Name,
        });

        foreach (var productionOrder in productionOrders)
        {
            // Only main orders get a fresh initialization phase; the others keep what the
            // conversion produced.
            if (productionOrder.IsMain)
            {
                productionOrder.InitializationPhase = new();
            }
        }
            
        var sharedState = new ProductionOrdersInitializationData()
        {
            ProductionOrders = productionOrders,
            Products = products,
            Lots = lots,
            ProductionOrderTemplates = productionOrderTemplates,
            LinkedProductMasterTemplates = productMasterTemplates,
            PreviousProductionOrderIdByProductionOrderId = openProductionOrderResult.PreviousProductionOrderIdByProductionOrderId,
            ProcisionFormulaCache = cache
        };
        return sharedState;
    }

    /// <summary>
    /// Reloads a shared state from initialization data, discarding what it held. Reset comes first
    /// so entries from an earlier load cannot survive, and UpdateFields runs last for entityId,
    /// once every lookup and the cache are in place. Each ToDictionary throws on a repeated id.
    /// </summary>
    public static void RefreshProductionOrderSharedState(
        int entityId, 
        ProductionOrdersInitializationData productionOrderInitializationData, 
        ProductionOrderSharedState sharedState)
    {
        sharedState.Reset();
        
        sharedState.ProductionOrdersById.AddRange(productionOrderInitializationData.ProductionOrders.ToDictionary(x => x.Id));
        sharedState.ProductionOrderTemplatesById.AddRange(productionOrderInitializationData.ProductionOrderTemplates.ToDictionary(x => x.Id));
        sharedState.LinkedProductMasterTemplatesById.AddRange(productionOrderInitializationData.LinkedProductMasterTemplates.ToDictionary(x => x.Id));
        sharedState.PreviousProductionOrderIdByProductionOrderId.AddRange(productionOrderInitializationData.PreviousProductionOrderIdByProductionOrderId);
        sharedState.ProductsById.AddRange(productionOrderInitializationData.Products.ToDictionary(x => x.Id));
        sharedState.LotsById.AddRange(productionOrderInitializationData.Lots.ToDictionary(x => x.Id));
        // The cache object is shared by reference, so later changes through either holder are seen
        // by both.
        sharedState.ProcisionFormulaCache = productionOrderInitializationData.ProcisionFormulaCache;
        
        sharedState.UpdateFields(entityId);
    }

    /// <summary>
    /// Merges initialization data into a project-wide state without resetting it. TryAdd keeps any
    /// entry already present, so the first load wins for orders, templates, products,
    /// previous-order links and cache entries. Lots are assigned by id instead, so the latest load
    /// wins for them.
    /// </summary>
    public static void HydrateProductionOrderProjectSharedState(
        ProductionOrdersInitializationData productionOrderInitializationData,
        ProductionOrderProjectSharedState sharedState)
    {
        productionOrderInitializationData.ProductionOrders
            .ForEach(x => sharedState.ProductionOrdersById.TryAdd(x.Id, x));
        
        productionOrderInitializationData.ProductionOrderTemplates
            .ForEach(x => sharedState.ProductionOrderTemplatesById.TryAdd(x.Id, x));
        
        productionOrderInitializationData.PreviousProductionOrderIdByProductionOrderId
            .ForEach(x => sharedState.PreviousProductionOrderIdByProductionOrderId.TryAdd(x.Key, x.Value));
        
        productionOrderInitializationData.Products
            .ForEach(x => sharedState.ProductsById.TryAdd(x.Id, x));
        
        productionOrderInitializationData.Lots
            .ForEach(x => sharedState.LotsById[x.Id] = x);
        

        // The state's cache must already exist; the incoming cache's customer overlays,
        // ingredients, overlay site ids and site overlays are merged into it key by key.
        var sharedStateProcisionFormulaCache = sharedState.ProcisionFormulaCache;
        var otherCache = productionOrderInitializationData.ProcisionFormulaCache;

        otherCache.CustomerOverlayByCustomerId
            .ForEach(x => sharedStateProcisionFormulaCache.CustomerOverlayByCustomerId.TryAdd(x.Key, x.Value));

        otherCache.IngredientsById
            .ForEach(x => sharedStateProcisionFormulaCache.IngredientsById.TryAdd(x.Key, x.Value));

        otherCache.SiteIdForOverlayValuesByCustomerId
            .ForEach(x => sharedStateProcisionFormulaCache.SiteIdForOverlayValuesByCustomerId.TryAdd(x.Key, x.Value));

        otherCache.SiteOverlayBySiteId
            .ForEach(x => sharedStateProcisionFormulaCache.SiteOverlayBySiteId.TryAdd(x.Key, x.Value));
    }

    /// <summary>
    /// Fetches the lots currently relevant to the order and records each in the shared state by id,
    /// replacing any older copy. An approved order asks for the lots of its persisted composition
    /// by its id; any other order asks for lots of its own constraint materials at its site.
    /// </summary>
    public static async Task<List<Lot>> GetLatestLotsForProductionOrder(ProductionOrder entity, IProcisionSharedState sharedState, ISharedBusinessServices businessServices)
    {
        var lots = new List<Lot>(); 
        
        if (entity.IsApproved)
        {
            var response = await businessServices.ExecuteFunction(ApiFunction.ProductionOrderGetLotsForPersistedComposition, entity, new FunctionArgument().WithInt(entity.Id));
            lots.AddRange(response.Result.Json.FromJson<List<Lot>>());
        }
        else
        {
            var arg = new GetLotsForMaterialsArg(
                GetOwnMaterialTypedIds(entity).ToList(), 
                entity.SiteId, 
                entity.IsApproved
            );
            var response = await businessServices.ExecuteFunction(ApiFunction.ProductionOrderGetLotsForMaterials, entity, arg);
            lots.AddRange(response.Result.Json.FromJson<List<Lot>>());
        }

        foreach (var lot in lots)
        {
            sharedState.LotsById[lot.Id] = lot;
        }

        return lots;
    }
    
    /// <summary>
    /// Points the order's material constraints, and the numerator and denominator constraints of
    /// each internal constraint, at the included production orders made for their products. Each is
    /// looked up by this order's id and the product id.
    /// </summary>
    public static void MapIncludedProductsToProductionOrders(
        ProductionOrder productionOrder,
        Dictionary<ProductionOrderWithProductKey, ProductionOrder> includedProductionOrderByParentAndProductKey
    )
    {
        ReplaceIncludedProductsWithProductionOrdersInConstraint(
            productionOrder.Id,
            productionOrder.ProductionOrderMaterialConstraints,
            includedProductionOrderByParentAndProductKey
        );

        foreach (var internalConstraint in productionOrder.ProductionOrderInternalMaterialConstraints)
        {
            ReplaceIncludedProductsWithProductionOrdersInConstraint(
                productionOrder.Id,
                internalConstraint.Constraints.NumeratorConstraints,
                includedProductionOrderByParentAndProductKey
            );

            ReplaceIncludedProductsWithProductionOrdersInConstraint(
                productionOrder.Id,
                internalConstraint.Constraints.DenominatorConstraints,
                includedProductionOrderByParentAndProductKey
            );
        }
    }

    /// <summary>
    /// Switches every entry whose material is a product to the matching production order. A missing
    /// match throws from GetProductionOrder partway through, leaving earlier entries already
    /// switched and the domain-key map not cleared.
    /// </summary>
    private static void ReplaceIncludedProductsWithProductionOrdersInConstraint<T>(
        int parentProductionOrderId,
        OverwritableCollection<T> materials,
        Dictionary<ProductionOrderWithProductKey, ProductionOrder> includedProductionOrderByParentAndProductKey)
        where T : OverwritableObject, IHasDomainKey, IHasMaterialTypedId, IHasSetMaterial, new()
    {
        bool changes = false;

        materials
            .Where(x => x.MaterialTypeName.IsProduct())
            .ForEach(x =>
            {
                var (productionOrderId, productionOrderTypeName) =
                    GetProductionOrder(x.MaterialTypedId.Id, parentProductionOrderId, includedProductionOrderByParentAndProductKey);
                x.SetMaterial(productionOrderId, productionOrderTypeName);
                changes = true;
            });
        
        if (changes)
        {
            materials.ClearDomainKeyMap();
        }
    }

    /// <summary>
    /// Looks up the included order created under the parent order for this product and returns its
    /// id with the production order type name; throws KeyNotFoundException when none exists.
    /// </summary>
    private static (int, string) GetProductionOrder(
        int productId, 
        int parentProductionOrderId,
        Dictionary<ProductionOrderWithProductKey, ProductionOrder> includedProductionOrderByParentAndProductKey)
    {
        var linkedIngredient = includedProductionOrderByParentAndProductKey.GetValueForKey(
            new ProductionOrderWithProductKey(parentProductionOrderId, productId));
        
        if (linkedIngredient == null)
            throw new KeyNotFoundException($"No Production Order found for {nameof(Product)} with id {productId}");

        return (linkedIngredient.Id, BestmixDomainType.ProductionOrder.Name);
    }
    
    /// <summary>
    /// Rewrites product references in the main order's ingredient-list detail rows and recipe
    /// declaration values, including each row's parent chain, to the included production orders
    /// made for them. The two stacks are reused for every row and cleared before each use.
    /// </summary>
    public static void MapIncludedProductsToProductionOrdersForDeclarationConstraints(ProductionOrder mainProductionOrder, Dictionary<ProductionOrderWithProductKey, ProductionOrder> includedProductionOrderByParentAndProductKey)
    {
        var productIds = new Stack<int>();
        var productionOrderIds = new Stack<int>();
        
        mainProductionOrder.ProductionOrderListIngredientsSettings.ForEach(x =>
        {
            x.Collection.ForEach(y =>
            {
                y.Details.DetailRows.ForEach(z =>
                {
                    productIds.Clear();
                    productionOrderIds.Clear();
                
                    if (z.MaterialTypeName.IsProduct())
                    {
                        // Product ids are pushed innermost first: the row's own product, then each
                        // product ancestor outward, so the outermost product ends on top.
                        productIds.Push(z.MaterialId);
                    }

                    for (var materialData = z.Parent; materialData != null; materialData = materialData.Parent)
                    {
                        if (materialData.DomainTypeName.IsProduct())
                        {
                            productIds.Push(materialData.MaterialId);
                        }
                    }
                
                    // Afterwards the stack holds the matching order ids with the innermost on top.
                    // For example, row P3 under P2 under P1 resolves O1 for (main, P1), O2 for
                    // (O1, P2) and O3 for (O2, P3); the row then gets O3, its parent O2 and its
                    // grandparent O1.
                    HydrateProductionOrderIdsForProductIds(
                        productionOrderIds, productIds, mainProductionOrder, includedProductionOrderByParentAndProductKey);

                    // The row and its ancestors are visited in the same order and with the same
                    // product tests as when pushing, so every pop pairs with a pushed product.
                    if (z.MaterialTypeName.IsProduct())
                    {
                        z.MaterialId = productionOrderIds.Pop();
                        z.MaterialTypeName = BestmixDomainType.ProductionOrder.Name;
                    }

                    for (var materialData = z.Parent; materialData != null; materialData = materialData.Parent)
                    {
                        if (materialData.DomainTypeName.IsProduct())
                        {
                            materialData.MaterialId = productionOrderIds.Pop();
                            materialData.DomainTypeName = BestmixDomainType.ProductionOrder.Name;
                        }
                    }
                });
            });
        });
        
        mainProductionOrder.ProductionOrderRecipeDeclarationSettings.ForEach(x =>
        {
            var changes = false;
            
            // Recipe declaration values follow the same push, resolve and pop steps, using the
            // value's own Id as its product id.
            x.RecipeDeclarationCompositionValues.ForEach(y =>
            {
                productIds.Clear();
                productionOrderIds.Clear();
                
                if (y.MaterialTypeName!.IsProduct())
                {
                    productIds.Push(y.Id);
                }

                for (var materialData = y.Parent; materialData != null; materialData = materialData.Parent)
                {
                    if (materialData.DomainTypeName.IsProduct())
                    {
                        productIds.Push(materialData.MaterialId);
                    }
                }
                
                HydrateProductionOrderIdsForProductIds(
                    productionOrderIds, productIds, mainProductionOrder, includedProductionOrderByParentAndProductKey);

                // Any resolved id marks the collection as changed, so its domain-key map is
                // cleared after the loop.
                if (productionOrderIds.Count > 0)
                {
                    changes = true;
                }
                
                if (y.MaterialTypeName.IsProduct())
                {
                    y.Id = productionOrderIds.Pop();
                    y.MaterialTypeName = BestmixDomainType.ProductionOrder.Name;
                }

                for (var materialData = y.Parent; materialData != null; materialData = materialData.Parent)
                {
                    if (materialData.DomainTypeName.IsProduct())
                    {
                        materialData.MaterialId = productionOrderIds.Pop();
                        materialData.DomainTypeName = BestmixDomainType.ProductionOrder.Name;
                    }
                }
            });
            
            if (changes)
            {
                x.RecipeDeclarationCompositionValues.ClearDomainKeyMap();
            }
        });
    }

    /// <summary>
    /// Pops product ids outermost first and resolves each one under the order resolved just before,
    /// starting from the main order, pushing each result. The count is captured once because Pop
    /// shrinks the stack while the loop runs.
    /// </summary>
    private static void HydrateProductionOrderIdsForProductIds(Stack<int> productionOrderIds, Stack<int> productIds, ProductionOrder mainProductionOrder, Dictionary<ProductionOrderWithProductKey, ProductionOrder> includedProductionOrderByParentAndProductKey)
    {
        int currentProductionOrderId = mainProductionOrder.Id;
        for (int i = productIds.Count, j = 0; j < i; j++)
        {
            int productId = productIds.Pop();
            var productionOrder = includedProductionOrderByParentAndProductKey.GetValueForKey(new ProductionOrderWithProductKey(currentProductionOrderId, productId));
            productionOrderIds.Push(productionOrder.Id);
            currentProductionOrderId = productionOrder.Id;
        }
    }

    /// <summary>
    /// Appends a letter suffix derived from offset to baseCode. It throws when the suffix would
    /// exceed five letters, which happens for offsets of 26^5 = 11881376 and above.
    /// </summary>
    public static string GenerateCodeForInclude(string baseCode, int offset)
    {
        string suffix = DetermineSuffix(offset);
        Norrorel.Framework.Exceptions.Ensure.That(suffix.Length <= 5, "Number of includes is not supported");
        return baseCode + suffix;
    }

    /// <summary>
    /// Writes offset in base 26 with a to z as digits, least significant first and with no padding.
    /// Offset 0 gives "a", 25 gives "z", 26 gives "ab" and 27 gives "bb".
    /// </summary>
    private static string DetermineSuffix(int offset)
    {
        var suffix = "";
        var letterOffset = AddToSuffix(offset, ref suffix);
        
        // Removes the digit just written and moves to the next one. The loop stops once nothing is
        // left, so a zero offset still yields a single letter.
        offset = (offset - letterOffset) / 26;
        while (offset > 0)
        {
            letterOffset = AddToSuffix(offset, ref suffix);
            offset = (offset - letterOffset) / 26;
        }

        return suffix;
    }
    
    /// <summary>
    /// Appends the letter for offset modulo 26 and returns that remainder, which the caller
    /// subtracts before dividing.
    /// </summary>
    private static int AddToSuffix(int offset, ref string suffix)
    {
        int letterOffset = offset % 26;
        char currentSuffix = (char)('a' + letterOffset);
        suffix += currentSuffix;
        return letterOffset;
    }
}
