/*
 * Narrows a recipe's audit records to what the current user may see and asked to see, and turns
 * each survivor into a history row paired with a trimmed copy of its changes. Records are first
 * cut by date range and user, then each change section is copied over only when its permission,
 * its application setting and the sub-tab filter allow it. Inside a section, entries are dropped
 * when they belong to another dimension or when the referenced list object is missing from the
 * cache or unreadable. An optional search string then narrows the trimmed changes further, and the
 * rows come back newest first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bestmix.Domain.Dtos.AuditTrail.Records;
using Bestmix.Domain.Dtos.AuditTrail.Records.Recipe;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Frontend.ViewModels.Interfaces;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Interfaces;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.AuditTrail;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Frontend.ViewModels.Dtos.AuditTrail;
using Bestmix.Frontend.ViewModels.Helpers.AuditTrail;
using Caliburn.Micro;


namespace Bestmix.Frontend.ViewModels.Main.Formulas
{
    public partial class RecipeAuditTrailViewModel : DialogViewModelBase, ICanConfirm, IAuditTrailViewModel
    {
        /// <summary>
        /// Returns pairs of a display row and a rebuilt record, never the input records themselves;
        /// null from, till or userCode means no restriction on that field, and a null or empty
        /// viewFilter means every sub-tab is allowed.
        /// </summary>
        private List<(AuditTrailHistoryEntry, AuditRecord<AuditRecipeChanges>)> FilterAuditRecords(IEnumerable<AuditRecord<AuditRecipeChanges>> auditRecords, DateTime? from, DateTime? till, string userCode, int? dimensionId, List<AuditTrailRecipeSubTabs> viewFilter, string searchString)
        {
            // Both date bounds are inclusive and compared against the stored ModifiedOn, which is
            // later treated as UTC; the user code must match exactly.
            var filteredAuditRecords = auditRecords.Where(x => (from == null || x.ModifiedOn >= from) && (till == null || x.ModifiedOn <= till) && (userCode == null || x.UserCode == userCode)).ToList();
            var result = new List<(AuditTrailHistoryEntry, AuditRecord<AuditRecipeChanges>)>();
            var viewFilterSet = viewFilter != null && viewFilter.Any();
            // Only a positive id counts as a dimension filter here, while the per-item checks
            // below compare dimensionId against null, so a value of 0 still keeps only items whose
            // DimensionId is 0 but does not hide the sections that have no dimension.
            var dimensionFilterSet = dimensionId > 0;

            foreach (var auditRecord in filteredAuditRecords)
            {
                // Starts each record with an empty change set and the source EntityId; sections
                // whose condition below fails are never copied from the source record.
                var changes = new AuditRecord<AuditRecipeChanges>{Changes = new AuditRecipeChanges(),EntityId = auditRecord.EntityId};

                // General information, allergens, claims and production parameters carry no
                // dimension, so they are left out whenever a positive dimension filter is set.
                if (_applicationSettings.RecipeAuditTrailGeneralInformation && (!viewFilterSet || viewFilter.Contains(AuditTrailRecipeSubTabs.General)) && !dimensionFilterSet)
                {
                    changes.Changes.GeneralInformationChanges = auditRecord.Changes.GeneralInformationChanges.Where(x =>
                    {
                        // A general-information entry is kept only if its recipe is in the list
                        // object cache and the user has read permission on it.
                        var recipe = ApiClient.ListObjectCache.Get<ListRecipe>(x.RecipeId);
                        return recipe != null && recipe.HasReadPermission;
                    }).ToList();
                }

                if (HasCompositionPermission && _applicationSettings.RecipeAuditTrailMaterialConstraints && (!viewFilterSet || viewFilter.Contains(AuditTrailRecipeSubTabs.MaterialConstraints)))
                {
                    changes.Changes.MaterialConstraintChanges = auditRecord.Changes.MaterialConstraintChanges.Where(x =>
                    {
                        if (dimensionId != null && x.DimensionId != dimensionId) return false;
                        // The material's list object type is resolved from its type name, and the
                        // entry is kept when that object is found in the cache; no read-permission
                        // check is made for this section.
                        var materialType = NorrorelDomainType.GetByName(x.MaterialTypeName);
                        return (IListObjectWithCodeDesc)ApiClient.ListObjectCache.Get(materialType.ListObjectType, x.MaterialId) != null;
                    }).ToList();
                }

                // Shares the material-constraint setting but has its own sub-tab; an entry needs
                // both its material and its formula to be found in the cache.
                if (HasCompositionPermission && _applicationSettings.RecipeAuditTrailMaterialConstraints && (!viewFilterSet || viewFilter.Contains(AuditTrailRecipeSubTabs.MainMaterialConstraints)))
                {
                    changes.Changes.MainMaterialConstraintChanges = auditRecord.Changes.MainMaterialConstraintChanges.Where(x =>
                    {
                        if (dimensionId != null && x.DimensionId != dimensionId) return false;
                        var materialType = NorrorelDomainType.GetByName(x.MaterialTypeName);
                        var material = (IListObjectWithCodeDesc)ApiClient.ListObjectCache.Get(materialType.ListObjectType, x.MaterialId);
                        var formulaType = NorrorelDomainType.GetByName(x.FormulaTypeName);
                        var formula = (IListObjectWithCodeDesc)ApiClient.ListObjectCache.Get(formulaType.ListObjectType, x.FormulaId);
                        return material != null && formula != null;
                    }).ToList();
                }

                // Uses the consolidated-composition permission instead of the composition
                // permission, with the same material lookup as plain material constraints.
                if (HasConsolidatedCompositionPermission && _applicationSettings.RecipeAuditTrailMaterialConstraints && (!viewFilterSet || viewFilter.Contains(AuditTrailRecipeSubTabs.ConsolidatedMaterialConstraints)))
                {
                    changes.Changes.ConsolidatedMaterialConstraintChanges = auditRecord.Changes.ConsolidatedMaterialConstraintChanges.Where(x =>
                    {
                        if (dimensionId != null && x.DimensionId != dimensionId) return false;
                        var materialType = NorrorelDomainType.GetByName(x.MaterialTypeName);
                        return (IListObjectWithCodeDesc)ApiClient.ListObjectCache.Get(materialType.ListObjectType, x.MaterialId) != null;
                    }).ToList();
                }

                // External constraint entries are kept when the referenced constraint is found in
                // the cache.
                if (HasExternalConstraintsPermission && _applicationSettings.RecipeAuditTrailMaterialConstraints && (!viewFilterSet || viewFilter.Contains(AuditTrailRecipeSubTabs.ExtraMaterialConstraints)))
                {
                    changes.Changes.ExternalMaterialConstraintChanges = auditRecord.Changes.ExternalMaterialConstraintChanges.Where(x =>
                    {
                        if (dimensionId != null && x.DimensionId != dimensionId) return false;
                        return ApiClient.ListObjectCache.Get<ListExternalConstraint>(x.ExternalConstraintId, true) != null;
                    }).ToList();
                }

                // Analysis values and nutrient constraints both check only that the nutrient is
                // cached, but each is switched on by its own setting and sub-tab.
                if (HasCompositionPermission && _applicationSettings.RecipeAuditTrailAnalysisValues && (!viewFilterSet || viewFilter.Contains(AuditTrailRecipeSubTabs.Analysis)))
                {
                    changes.Changes.AnalysisValueChanges = auditRecord.Changes.AnalysisValueChanges.Where(x =>
                    {
                        if (dimensionId != null && x.DimensionId != dimensionId) return false;
                        return ApiClient.ListObjectCache.Get<ListNutrient>(x.NutrientId, true) != null;
                    }).ToList();
                }

                if (HasCompositionPermission && _applicationSettings.RecipeAuditTrailNutrientConstraints && (!viewFilterSet || viewFilter.Contains(AuditTrailRecipeSubTabs.NutrientConstraints)))
                {
                    changes.Changes.NutrientConstraintChanges = auditRecord.Changes.NutrientConstraintChanges.Where(x =>
                    {
                        if (dimensionId != null && x.DimensionId != dimensionId) return false;
                        return ApiClient.ListObjectCache.Get<ListNutrient>(x.NutrientId, true) != null;
                    }).ToList();
                }

                // Parameters need the parameter to be cached and readable, not just present.
                if (HasParametersPermission && _applicationSettings.RecipeAuditTrailParameters && (!viewFilterSet || viewFilter.Contains(AuditTrailRecipeSubTabs.Parameters)))
                {
                    changes.Changes.ParameterChanges = auditRecord.Changes.ParameterChanges.Where(x =>
                    {
                        if (dimensionId != null && x.DimensionId != dimensionId) return false;
                        var parameter = ApiClient.ListObjectCache.Get<ListParameter>(x.ParameterId, true);
                        return parameter != null && parameter.HasReadPermission;
                    }).ToList();
                }

                // Parameter settings are checked against the recipe they belong to rather than a
                // parameter.
                if (HasParametersPermission && _applicationSettings.RecipeAuditTrailParameterSettings && (!viewFilterSet || viewFilter.Contains(AuditTrailRecipeSubTabs.ParameterSettings)))
                {
                    changes.Changes.ParameterSettingsChanges = auditRecord.Changes.ParameterSettingsChanges.Where(x =>
                    {
                        if (dimensionId != null && x.DimensionId != dimensionId) return false;
                        var recipe = ApiClient.ListObjectCache.Get<ListRecipe>(x.RecipeId);
                        return recipe != null && recipe.HasReadPermission;
                    }).ToList();
                }

                // The swing section opens if either constraint setting is on, so each entry is
                // re-checked against the setting for its own kind; for example, with material
                // constraints on and nutrient constraints off, a swing entry on a nutrient is
                // dropped while one on a material is kept.
                if (HasSwingPermission && (_applicationSettings.RecipeAuditTrailMaterialConstraints || _applicationSettings.RecipeAuditTrailNutrientConstraints) && (!viewFilterSet || viewFilter.Contains(AuditTrailRecipeSubTabs.Swing)))
                {
                    changes.Changes.SwingDeviationChanges = auditRecord.Changes.SwingDeviationChanges.Where(x =>
                    {
                        if (dimensionId != null && x.DimensionId != dimensionId) return false;
                        var swingEntityType = NorrorelDomainType.GetByName(x.EntityTypeName);
                        var swingEntity = (IListObjectWithCodeDesc)ApiClient.ListObjectCache.Get(swingEntityType.ListObjectType, x.EntityId);
                        // A null entity fails both type tests and falls through to the final null
                        // check, which drops it.
                        if (swingEntity is IMaterial && !_applicationSettings.RecipeAuditTrailMaterialConstraints) return false;
                        if (swingEntity is ListNutrient && !_applicationSettings.RecipeAuditTrailNutrientConstraints) return false;
                        return swingEntity != null;
                    }).ToList();
                }

                if (HasAllergensFunctionPermission && _applicationSettings.RecipeAuditTrailAllergens && (!viewFilterSet || viewFilter.Contains(AuditTrailRecipeSubTabs.Allergens)) && !dimensionFilterSet)
                {
                    // Allergen entries need the allergen to be cached and readable.
                    changes.Changes.AllergenChanges = auditRecord.Changes.AllergenChanges.Where(x =>
                    {
                        var allergen = ApiClient.ListObjectCache.Get<ListAllergen>(x.AllergenId);
                        return allergen != null && allergen.HasReadPermission;
                    }).ToList();
                }

                if (HasClaimsFunctionPermission && _applicationSettings.RecipeAuditTrailClaims && (!viewFilterSet || viewFilter.Contains(AuditTrailRecipeSubTabs.Claims)) && !dimensionFilterSet)
                {
                    // Claim entries need the claim to be cached and readable.
                    changes.Changes.ClaimChanges = auditRecord.Changes.ClaimChanges.Where(x =>
                    {
                        var claim = ApiClient.ListObjectCache.Get<ListClaim>(x.ClaimId);
                        return claim != null && claim.HasReadPermission;
                    }).ToList();
                }

                if (HasRecipeDeclarationPermission && _applicationSettings.RecipeAuditTrailDeclaration && (!viewFilterSet || viewFilter.Contains(AuditTrailRecipeSubTabs.RecipeDeclaration)))
                {
                    // Declaration entries need their material to be readable, not just cached.
                    changes.Changes.DeclarationChanges = auditRecord.Changes.DeclarationChanges.Where(x =>
                    {
                        if (dimensionId != null && x.DimensionId != dimensionId) return false;
                        var materialType = NorrorelDomainType.GetByName(x.MaterialTypeName);
                        var material = (IListObjectWithCodeDesc)ApiClient.ListObjectCache.Get(materialType.ListObjectType, x.MaterialId);
                        return material != null && material.HasReadPermission;
                    }).ToList();
                }

                if (HasRecipeDeclarationPermission && _applicationSettings.RecipeAuditTrailDeclaration && (!viewFilterSet || viewFilter.Contains(AuditTrailRecipeSubTabs.ListOfIngredients)))
                {
                    // Every reference here is optional: a null id or an object missing from the
                    // cache lets the entry pass, and only a referenced object that is found but
                    // not readable drops it; for example, an entry with only a MaterialId whose
                    // material is cached and readable is kept.
                    changes.Changes.ListIngredientsSettingsChanges = auditRecord.Changes.ListIngredientsSettingsChanges.Where(x =>
                    {
                        if (dimensionId != null && x.DimensionId != dimensionId) return false;
                        var labelDefinition = x.LabelDefinitionId != null ? ApiClient.ListObjectCache.Get(typeof(ListLabelDefinition), x.LabelDefinitionId.Value) : null;
                        var declarationSet = x.DeclarationSetId != null ? ApiClient.ListObjectCache.Get(typeof(ListDeclarationSet), x.DeclarationSetId.Value) : null;
                        var alternativeSet = x.AlternativeSetId != null ? ApiClient.ListObjectCache.Get(typeof(ListAlternativeSet), x.AlternativeSetId.Value) : null;
                        var layoutComponent = x.LayoutComponentId != null ? ApiClient.ListObjectCache.Get(typeof(ListLayoutComponent), x.LayoutComponentId.Value) : null;
                        var material = x.MaterialId != null ? ApiClient.ListObjectCache.Get(NorrorelDomainType.GetByName(x.MaterialTypeName).ListObjectType, x.MaterialId.Value) : null;
                        return
                            (labelDefinition == null || (labelDefinition != null && labelDefinition.HasReadPermission)) &&
                            (declarationSet == null || (declarationSet != null && declarationSet.HasReadPermission)) &&
                            (alternativeSet == null || (alternativeSet != null && alternativeSet.HasReadPermission)) && 
                            (layoutComponent == null || (layoutComponent != null && layoutComponent.HasReadPermission)) && 
                            (material == null || (material != null && material.HasReadPermission));
                    }).ToList();
                }

                if (HasProductionParametersPermission && _applicationSettings.RecipeAuditTrailProductionParameters && (!viewFilterSet || viewFilter.Contains(AuditTrailRecipeSubTabs.ProductionParameters)) && !dimensionFilterSet)
                {
                    changes.Changes.ProductionPropertyChanges = auditRecord.Changes.ProductionPropertyChanges.Where(x =>
                    {
                        // Production property entries are filtered by the read permission of their
                        // site.
                        var site = ApiClient.ListObjectCache.Get(typeof(ListSite), x.SiteId);
                        return site != null && site.HasReadPermission;
                    }).ToList();
                }

                if (HasCompositionPermission && _applicationSettings.RecipeAuditTrailComposition && (!viewFilterSet || viewFilter.Contains(AuditTrailRecipeSubTabs.Composition)))
                {
                    // Composition entries are kept when their material is in the cache, after the
                    // dimension check.
                    changes.Changes.CompositionChanges = auditRecord.Changes.CompositionChanges.Where(x =>
                    {
                        if (dimensionId != null && x.DimensionId != dimensionId) return false;
                        var materialType = NorrorelDomainType.GetByName(x.MaterialTypeName);
                        return (IListObjectWithCodeDesc)ApiClient.ListObjectCache.Get(materialType.ListObjectType, x.MaterialId) != null;
                    }).ToList();
                }

                // The search runs on the already trimmed record, so it only covers sections that
                // passed the filters above.
                if (!string.IsNullOrEmpty(searchString))
                {
                    var searchHelper = new RecipeAuditTrailSearchHelper(_rowHelper, searchString);

                    // Related data and permissions are handed to the helper before
                    // FilterBySearchString is called.
                    searchHelper.SetRelatedData(_declarationSetDataBySetId, _listOfIngredientsRelatedData, _wdsSwingPeriod);
                    searchHelper.SetPermissions(HasCompositionPermission, HasConsolidatedCompositionPermission, HasExternalConstraintsPermission, HasParametersPermission, HasSwingPermission, HasRecipeDeclarationPermission, HasProductionParametersPermission, HasAllergensFunctionPermission, HasClaimsFunctionPermission);
                    searchHelper.FilterBySearchString(changes);
                }

                // Entity type & id + audittype CreatedAsNew or Modified for current recipe we need to add (Recipe History Tab would otherwise not be filled in)
                var addOrModifyRecipe = auditRecord.ChangeType == AuditRecordChangeType.CreatedAsNew || auditRecord.ChangeType == AuditRecordChangeType.Modified;

                // Because && binds tighter than ||, a record is kept when it is a creation or
                // modification of the recipe being viewed, even with no visible changes left, or
                // when any section still has changes; a record for another entity with every
                // section emptied is dropped.
                if (auditRecord.EntityId == _recipe.Id && addOrModifyRecipe || changes.Changes.HasChanges)
                {
                    // Date is converted to local time for display while AuditModifiedOn keeps the
                    // raw stored value.
                    var historyItem = new AuditTrailHistoryEntry
                    {
                        Description = GetHistoryDescription(auditRecord).TokenTranslatedValue,
                        Date = TimeZoneInfo.ConvertTimeFromUtc(auditRecord.ModifiedOn, TimeZoneInfo.Local),
                        AuditModifiedOn = auditRecord.ModifiedOn,
                        AuditCopiedFromOn = auditRecord.CopiedFromOn ?? DateTime.MaxValue,
                        ChangeType = auditRecord.ChangeType,
                        EntityId = auditRecord.EntityId
                    };

                    // Record metadata is copied only onto records that are returned.
                    changes.ModifiedOn = auditRecord.ModifiedOn;
                    changes.UserCode = auditRecord.UserCode;
                    changes.CopiedFromId = auditRecord.CopiedFromId;
                    changes.IsInserted = auditRecord.IsInserted;
                    changes.ReasonForChange = auditRecord.ReasonForChange;

                    result.Add((historyItem, changes));
                }
            }

            // Sorts newest local date first; on equal dates, records with no CopiedFromOn were
            // given DateTime.MaxValue above and so come before those with one.
            return result.OrderByDescending(x => x.Item1.Date).ThenByDescending(x => x.Item1.AuditCopiedFromOn).ToList();
        }
    }
}
