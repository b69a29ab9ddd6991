/*
 * Migrates product master records: DoDataMigration reads the rows with one SQL query and hands
 * them to ImportInBestmix, while AddMissingDataToChunk fills the child collections of a chunk of
 * those rows. Child rows for a chunk are loaded with one query per kind, all started together and
 * awaited with Task.WhenAll, and each result is a lookup keyed by the selector passed to
 * ExportDependencies. The first option switch picks one of two separate sets of children: either
 * recipe label settings with their descriptions and languages, or descriptions, extra ingredients,
 * nutrient constraints, extra information, field list values and parameter values.
 */
using Bestmix.Domain.DataMigration.BX3;
using Bestmix.Domain.DomainObjects;
using System;
using System.Linq;
using System.Threading.Tasks;
using Bestmix.DataMigration.Sql;
using Bestmix.DataMigration.Helpers;
using System.Collections.Generic;

namespace Bestmix.DataMigration.BX3DataMigrators
{
    public class BX3ProductMasterDataMigrator : DataMigratorBase<ProductMaster, BX3ProductMaster>
    {
        public BX3ProductMasterDataMigrator(IDataMigrationSettings importSettings) : base(importSettings)
        {

        }

        /// <summary>
        /// The product query gets no parameters, so no folder filter applies here and every row it
        /// returns is imported.
        /// </summary>
        public async override Task DoDataMigration(IDataMigrationOptions<ProductMaster> options)
        {
            var cs = await ExportFromSQL<BX3ProductMaster>(BX3SQL.BX3ProductMaster);
            await ImportInBestmix(cs, options);

        }


        protected async override Task AddMissingDataToChunk(List<BX3ProductMaster> chunk, IDataMigrationOptions<ProductMaster> options)
        {
            // A null or empty chunk returns before any query, so no dependency query is ever built
            // from an empty id list.
            if (chunk == null || chunk.Count == 0)
            {
                return;
            }
            // These ids limit every dependency query to the current chunk; the rows that come back
            // are matched to their owners by key.
            var ids = chunk.Select(x => x.Id).ToArray();

            // Declared outside the branch because both branches assign it, each with a different
            // query.
            Task<ILookup<long, BX3Description>> recipeLabelSettingsDescriptionTask;


            if (options.Switches[0])
            {


                // Settings are keyed by Id, their descriptions by IdOfParent and their languages
                // by Id, all filtered by the product ids.
                var recipeLabelSettingsTask = ExportDependencies<BX3RecipeLabelSettings, long>(BX3SQL.BX3ProductMasterRecipeLabelSettings, ids, x => x.Id);
                recipeLabelSettingsDescriptionTask = ExportDependencies<BX3Description, long>(BX3SQL.BX3ProductMasterRecipeLabelSettingsDescription, ids, x => x.IdOfParent);
                var recipeLabelSettingsLanguageTask = ExportDependencies<BX3Code, long>(BX3SQL.BX3ProductMasterRecipeLabelSettingsLang, ids, x => x.Id);







                // The three queries run at the same time; the later awaits inside the loops only
                // read results that are already complete.
                await Task.WhenAll(recipeLabelSettingsTask, recipeLabelSettingsDescriptionTask, recipeLabelSettingsLanguageTask);

                foreach (var productMaster in chunk)
                {
                    // Settings are matched by product id, but their descriptions and languages are
                    // matched by the setting's IdLink, not by the product id.
                    productMaster.RecipeLabelSettings = (await recipeLabelSettingsTask).GetValueOrEmpty(productMaster.Id).ToList();
                    foreach (var recipeLabelSettings in productMaster.RecipeLabelSettings)
                    {
                        recipeLabelSettings.Descriptions = (await recipeLabelSettingsDescriptionTask).GetValueOrEmpty(recipeLabelSettings.IdLink).ToList();
                        recipeLabelSettings.Languages = (await recipeLabelSettingsLanguageTask).GetValueOrEmpty(recipeLabelSettings.IdLink).ToList();
                    }

                }

            }
            else
            {
                // Despite its name, this task loads the product master's own descriptions here,
                // keyed by IdOfParent and assigned to Descriptions.
                recipeLabelSettingsDescriptionTask = ExportDependencies<BX3Description, long>(BX3SQL.BX3ProductMasterDescription, ids, x => x.IdOfParent);
                var getExtraIngredientsTask = ExportDependencies<BX3ExtraIngredients, long>(BX3SQL.BX3CompoundCompositionExtraIng, ids, x => x.Id);
                var getNutrientConstraintsTask = ExportDependencies<BX3CompoundNutrientConstraint, long>(BX3SQL.BX3ProductMasterAnalysis, ids, x => x.Id);
                var getLibraryTask = ExportDependencies<BX3ExtraInformationValues, long>(BX3SQL.BX3ProductMasterExtraInformation, ids, x => x.Id);
                var getLibraryFieldListsTask = ExportDependencies<BX3ParameterValues, long>(BX3SQL.BX3ProductMasterParameterFieldListTypeValues, ids, x => x.Id);
                var getParameterTask = ExportDependencies<BX3ParameterValues, long>(BX3SQL.BX3ProductMasterParameterValues, ids, x => x.Id);

                // All six queries run at the same time before any product is filled.
                await Task.WhenAll(recipeLabelSettingsDescriptionTask, getExtraIngredientsTask, getNutrientConstraintsTask, getLibraryTask, getLibraryFieldListsTask, getParameterTask);

                foreach (var productMaster in chunk)
                {
                    // Every property is matched by the product's own id, so each product gets only
                    // its own rows in a new list.
                    productMaster.Descriptions = (await recipeLabelSettingsDescriptionTask).GetValueOrEmpty(productMaster.Id).ToList();
                    productMaster.ExtraIngredients = (await getExtraIngredientsTask).GetValueOrEmpty(productMaster.Id).ToList();
                    productMaster.NutrientConstraints = (await getNutrientConstraintsTask).GetValueOrEmpty(productMaster.Id).ToList();
                    productMaster.LibraryValues = (await getLibraryTask).GetValueOrEmpty(productMaster.Id).ToList();
                    productMaster.LibraryFieldListValues = (await getLibraryFieldListsTask).GetValueOrEmpty(productMaster.Id).ToList();
                    productMaster.ParameterValues = (await getParameterTask).GetValueOrEmpty(productMaster.Id).ToList();

                }

            }
        }
    }


}
