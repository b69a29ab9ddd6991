/*
 * Copies compound recipes from a BX3 SQL database into Bestmix. DoDataMigration builds one
 * compound query from the option switches and the first option code, exports the rows as
 * BX3Compound objects and passes them to ImportInBestmix. The AddMissingDataToChunk override then
 * fills each compound's child collections from dependency queries, matching rows to compounds by
 * Id. Switch 1 (reference) loads no dependencies, switch 2 (offer) loads five kinds, and the
 * default mode loads sixteen, including the period-filtered composition values.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using Bestmix.Domain.DataMigration.BX3;
using Bestmix.DataMigration.Helpers;
using Bestmix.DataMigration.Sql;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.DomainObjects.Formulas;
using Microsoft.Data.SqlClient;
using static System.FormattableString;

namespace Bestmix.DataMigration.BX3DataMigrators
{
    /// <summary>
    /// Reads BX3 compounds as BX3Compound rows and migrates them as Recipe objects; all query text
    /// comes from BX3SQL.
    /// </summary>
    public class BX3FeedRecipeDataMigrator : DataMigratorBase<Recipe, BX3Compound>
    {
        public BX3FeedRecipeDataMigrator(IDataMigrationSettings importSettings)
            : base(importSettings)
        {
        }

        /// <summary>
        /// When Codes is empty, FirstOrDefault yields null, and GetPeriodFilter then falls back to
        /// an unfiltered period subquery.
        /// </summary>
        public override async Task DoDataMigration(IDataMigrationOptions<Recipe> options)
        {
            var query = GetQuery(options.Switches, options.Codes.FirstOrDefault());
            var exported = await ExportFromSQL<BX3Compound>(query);
            await ImportInBestmix(exported, options);
        }

        /// <summary>
        /// Switches are read by position and checked in a fixed order: switch 1 wins over switch 2,
        /// which wins over the default query. For example, [true, false, true] returns the offer
        /// query. The list must be long enough for every index that is read, or the indexer throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private static string GetQuery(List<bool> switches, string firstCode)
        {
            var getOfferBoolean = switches[1];
            if (getOfferBoolean)
            {
                // The reference and offer queries are returned as they are, so neither the
                // fixed-ingredient filter nor the period filter applies to them.
                return BX3SQL.BX3CompoundReference;
            }

            var getOfferVersion = switches[2];
            if (getOfferVersion)
            {
                return BX3SQL.BX3CompoundOffer;
            }

            // Switch 0 only matters for the default compound query, since the two earlier returns
            // skip it.
            var fixedIngredientPriceFilterAdding = switches[0];
            // The clause begins with AND so it can extend the existing WHERE at the placeholder;
            // an empty string removes the placeholder with no filter.
            var linkProductMasters = fixedIngredientPriceFilterAdding
                                         ? "AND Compound.IDCompound IN (SELECT IDCompound FROM CompoundInc Where Fixed = 2)"
                                         : "";
            var periodFilter = GetPeriodFilter(firstCode);

            // Both placeholders must be replaced, or their literal markers would stay in the SQL
            // sent to the server.
            return BX3SQL.BX3Compound.Replace("<linkProductMasters>", linkProductMasters)
                         .Replace("<periodselect>", periodFilter);
        }

        /// <summary>
        /// Returns a subquery that selects period Ids, not a value, so the caller embeds it in SQL
        /// text. Single quotes in the code are doubled, so Q1'A becomes CODE = 'Q1''A' and the
        /// quote cannot end the literal early. Without a code, the first row that Period returns is
        /// used.
        /// </summary>
        private static string GetPeriodFilter(string firstCode)
        {
            return !firstCode.IsNullOrEmpty()
                       ? Invariant($"SELECT IDPeriod FROM Period WHERE CODE = '{firstCode.Replace("'", "''")}'")
                       : "SELECT TOP 1 IDPeriod FROM Period";
        }

        protected override async Task AddMissingDataToChunk(List<BX3Compound> chunk, IDataMigrationOptions<Recipe> options)
        {
            // In reference mode no dependencies are loaded, and an empty or null chunk has no Ids
            // to query.
            if (options.Switches[1] || chunk == null || chunk.Count == 0)
            {
                return;
            }

            // These Ids drive every dependency query. Each result is grouped by the key selector
            // and then looked up with recipe.Id below.
            var ids = chunk.Select(x => x.Id).ToArray();

            if (options.Switches[2]) // OfferType
            {
                // Descriptions are grouped by IdOfParent, while the other dependency rows are
                // grouped by their own Id, which carries the owning compound's Id.
                var descriptionsTask = ExportDependencies<BX3Description, long>(BX3SQL.BX3CompoundOfferDescription, ids, x => x.IdOfParent);
                var compositionTask = ExportDependencies<BX3CompoundComposition, long>(BX3SQL.BX3CompoundOfferCompositionValues, ids, x => x.Id);
                var materialConstraintsTask = ExportDependencies<BX3CompoundMaterialConstraint, long>(BX3SQL.BX3CompoundOfferComposition, ids, x => x.Id);
                var nutrientConstraintsTask = ExportDependencies<BX3CompoundNutrientConstraint, long>(BX3SQL.BX3CompoundOfferAnalysis, ids, x => x.Id);
                var parametersTask = ExportDependencies<BX3ParameterValues, long>(BX3SQL.BX3CompoundOfferParameterValues, ids, x => x.Id);

                // Waiting on all tasks together lets the queries run at the same time and raises
                // any failure before assignment begins. The awaits in the loop then only read
                // results that are already complete.
                await Task.WhenAll(descriptionsTask, materialConstraintsTask, compositionTask, nutrientConstraintsTask, parametersTask);

                foreach (var recipe in chunk)
                {
                    // GetValueOrEmpty with ToList gives each recipe its own list, including when
                    // no rows match its Id.
                    recipe.Descriptions = (await descriptionsTask)
                        .GetValueOrEmpty(recipe.Id)
                        .ToList();
                    recipe.Compositions = (await compositionTask)
                        .GetValueOrEmpty(recipe.Id)
                        .ToList();
                    recipe.MaterialConstraints = (await materialConstraintsTask)
                        .GetValueOrEmpty(recipe.Id)
                        .ToList();
                    recipe.NutrientConstraints = (await nutrientConstraintsTask)
                        .GetValueOrEmpty(recipe.Id)
                        .ToList();
                    recipe.ParameterValues = (await parametersTask)
                        .GetValueOrEmpty(recipe.Id)
                        .ToList();
                }
            }
            else
            {
                // Uses the same period subquery as the main compound query, so the composition
                // values belong to the same period as the exported compounds.
                var periodFilter = GetPeriodFilter(options.Codes.FirstOrDefault());

                // Composition values are the only dependency filtered by period, so only this
                // query text needs the placeholder replaced.
                var compositionTask = ExportDependencies<BX3CompoundComposition, long>(BX3SQL.BX3CompoundCompositionPeriod.Replace("<periodselect>", periodFilter), ids, x => x.Id);
                var descriptionsTask = ExportDependencies<BX3Description, long>(BX3SQL.BX3CompoundDescription, ids, x => x.IdOfParent);
                var materialConstraintsTask = ExportDependencies<BX3CompoundMaterialConstraint, long>(BX3SQL.BX3CompoundComposition, ids, x => x.Id);
                var nutrientConstraintsTask = ExportDependencies<BX3CompoundNutrientConstraint, long>(BX3SQL.BX3CompoundAnalysis, ids, x => x.Id);
                var nutrientSwingsTask = ExportDependencies<BX3NutrientSwing, long>(BX3SQL.BX3CompoundNutrSwing, ids, x => x.Id);
                var externalMaterialConstraintsTask = ExportDependencies<BX3CompoundExternalMaterialConstraint, long>(BX3SQL.BX3CompoundExternalMaterialConstraints, ids, x => x.Id);
                var internalMaterialConstraintsTask = ExportDependencies<BX3InternalMaterialConstraint, long>(BX3SQL.BX3CompoundInternalMaterialConstraint, ids, x => x.Id);
                var termsTask = ExportDependencies<BX3InternalMaterialConstraintTerm, long>(BX3SQL.BX3CompoundInternalMaterialConstraintTerm, ids, x => x.Id);
                var parametersTask = ExportDependencies<BX3ParameterValues, long>(BX3SQL.BX3CompoundParameterValues, ids, x => x.Id);
                // Reuses the material constraint row type with a different query, so these rows
                // fill a separate consolidated collection.
                var consolidatedMaterialConstraintsTask = ExportDependencies<BX3CompoundMaterialConstraint, long>(BX3SQL.BX3CompoundCompositionCons, ids, x => x.Id);
                var libraryItemsTask = ExportDependencies<BX3ExtraInformationValues, long>(BX3SQL.BX3CompoundExtraInformation, ids, x => x.Id);
                // Field-list library values share the parameter value row type but come from their
                // own query and collection.
                var libraryFieldListItemsTask = ExportDependencies<BX3ParameterValues, long>(BX3SQL.BX3CompoundParameterFieldListTypeValues, ids, x => x.Id);
                var materialMaxCostsTask = ExportDependencies<BX3MaterialMaxCost, long>(BX3SQL.BX3CompoundMaterialMaxCost, ids, x => x.Id);
                var nutrientMaxCostsTask = ExportDependencies<BX3NutrientMaxCost, long>(BX3SQL.BX3CompoundNutrMaxCost, ids, x => x.Id);
                var nutrientDeviationTask = ExportDependencies<BX3NutrientDeviation, long>(BX3SQL.BX3CompoundNutrDeviation, ids, x => x.Id);
                // The attachment query is shared between tables, so the extra callback adds the
                // @TableName parameter, set to Compound, to the command.
                var attachmentsTask = ExportDependencies<BX3Attachment, long>(
                    BX3SQL.BX3Attachments, 
                    ids, 
                    x => x.Id, 
                    x => x.Parameters.AddWithValue("@TableName", "Compound"));

                await Task.WhenAll(
                    descriptionsTask,
                    materialConstraintsTask,
                    compositionTask,
                    nutrientConstraintsTask,
                    nutrientSwingsTask,
                    externalMaterialConstraintsTask,
                    internalMaterialConstraintsTask,
                    termsTask,
                    parametersTask,
                    consolidatedMaterialConstraintsTask,
                    libraryItemsTask,
                    libraryFieldListItemsTask,
                    materialMaxCostsTask,
                    nutrientMaxCostsTask,
                    nutrientDeviationTask,
                    attachmentsTask);

                foreach (var recipe in chunk)
                {
                    recipe.Descriptions = (await descriptionsTask)
                        .GetValueOrEmpty(recipe.Id)
                        .ToList();
                    recipe.MaterialConstraints = (await materialConstraintsTask)
                        .GetValueOrEmpty(recipe.Id)
                        .ToList();
                    recipe.Compositions = (await compositionTask)
                        .GetValueOrEmpty(recipe.Id)
                        .ToList();
                    recipe.NutrientConstraints = (await nutrientConstraintsTask)
                        .GetValueOrEmpty(recipe.Id)
                        .ToList();
                    recipe.NutrientSwings = (await nutrientSwingsTask)
                        .GetValueOrEmpty(recipe.Id)
                        .ToList();
                    recipe.ExternalMaterialConstraints = (await externalMaterialConstraintsTask)
                        .GetValueOrEmpty(recipe.Id)
                        .ToList();

                    // A fresh list is built because constraints are added only after their terms
                    // are attached.
                    recipe.InternalMaterialConstraints = new List<BX3InternalMaterialConstraint>();
                    foreach (var internalMaterialConstraint in (await internalMaterialConstraintsTask)
                        .GetValueOrEmpty(recipe.Id)
                        .ToList())
                    {
                        // Gets every term for this recipe; the next step keeps only the terms for
                        // the current constraint.
                        var internalMaterialConstraintTerms = (await termsTask)
                            .GetValueOrEmpty(recipe.Id)
                            .ToList();

                        // For example, if constraint 7 sees terms with InternalConstraintId 7, 7
                        // and 9, it keeps the two terms with Id 7.
                        internalMaterialConstraint.Terms = internalMaterialConstraintTerms
                            .Where(x => x.InternalConstraintId == internalMaterialConstraint.InternalConstraintId)
                            .ToList();

                        // Add only if there are one or more terms
                        if (internalMaterialConstraint.Terms.Any())
                        {
                            recipe.InternalMaterialConstraints.Add(internalMaterialConstraint);
                        }
                    }

                    // The remaining collections follow the same per-recipe lookup as the ones
                    // above.
                    recipe.ParameterValues = (await parametersTask)
                        .GetValueOrEmpty(recipe.Id)
                        .ToList();
                    recipe.ConsolidatedMaterialConstraints = (await consolidatedMaterialConstraintsTask)
                        .GetValueOrEmpty(recipe.Id)
                        .ToList();
                    recipe.LibraryValues = (await libraryItemsTask)
                        .GetValueOrEmpty(recipe.Id)
                        .ToList();
                    recipe.LibraryFieldListValues = (await libraryFieldListItemsTask)
                        .GetValueOrEmpty(recipe.Id)
                        .ToList();
                    recipe.MaterialMaxCosts = (await materialMaxCostsTask)
                        .GetValueOrEmpty(recipe.Id)
                        .ToList();
                    recipe.NutrientMaxCosts = (await nutrientMaxCostsTask)
                        .GetValueOrEmpty(recipe.Id)
                        .ToList();
                    recipe.NutrientDeviations = (await nutrientDeviationTask)
                        .GetValueOrEmpty(recipe.Id)
                        .ToList();
                    // Attachments are matched by Id like the other dependencies, after the
                    // @TableName parameter restricts them to compounds.
                    recipe.Attachments = (await attachmentsTask)
                        .GetValueOrEmpty(recipe.Id)
                        .ToList();
                }
            }
        }
    }
}
