/*
 * Migrates rations from the folders chosen in the options: the selected folders become codes, the
 * codes go into the ration query as @FolderCodes, and the returned rows are passed to
 * ImportInBestmix. For each chunk, AddMissingDataToChunk starts eight dependency queries at the
 * same time, one per kind of child row, and filters each by the chunk's ration ids. When all are
 * complete, every ration gets the rows keyed by its id. Internal material constraints are kept
 * only if at least one term matches their InternalConstraintId.
 */
using Bestmix.Domain.DataMigration.BX3;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.ListObjects;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bestmix.DataMigration.Sql;
using Bestmix.DataMigration.Helpers;

namespace Bestmix.DataMigration.BX3DataMigrators
{
    public class BX3RationDataMigrator : DataMigratorBase<Ration, BX3Ration>
    {
        public BX3RationDataMigrator(IDataMigrationSettings importSettings) : base(importSettings)
        {
        }

        public async override Task DoDataMigration(IDataMigrationOptions<Ration> options)
        {
            // Turns the selected folders into the codes that filter the ration query.
            var folderCodes = await SelectedCodes<ListFolder>(options.SelectedFolders);

            var cs = await ExportFromSQL<BX3Ration>(BX3SQL.BX3Ration, x => x.Parameters.AddWithValue("@FolderCodes", folderCodes));


            await ImportInBestmix(cs, options);

        }



        protected async override Task AddMissingDataToChunk(List<BX3Ration> chunk, IDataMigrationOptions<Ration> options)
        {
            // An empty or null chunk returns early and no dependency queries run.
            if (chunk == null || chunk.Count == 0)
            {
                return;
            }
            var ids = chunk.Select(x => x.Id).ToArray();
            var descriptionsTask = ExportDependencies<BX3Description, long>(BX3SQL.BX3RationDescription, ids, x => x.IdOfParent);
            var materialConstraintsTask = ExportDependencies<BX3RationMaterialConstraint, long>(BX3SQL.BX3RationComposition, ids, x => x.Id);
            var internalMaterialConstraintsTask = ExportDependencies<BX3InternalMaterialConstraint, long>(BX3SQL.BX3RationInternalMaterialConstraint, ids, x => x.Id);
            var termsTask = ExportDependencies<BX3InternalMaterialConstraintTerm, long>(BX3SQL.BX3RationInternalMaterialConstraintTerm, ids, x => x.Id);

            var generalConstraintsTask = ExportDependencies<BX3GeneralConstraint, long>(BX3SQL.BX3RationGeneralConstraint, ids, x => x.Id);
            var nutrientConstraintsTask = ExportDependencies<BX3RationNutrientConstraint, long>(BX3SQL.BX3RationAnalysis, ids, x => x.Id);
            var parametersTask = ExportDependencies<BX3ParameterValues, long>(BX3SQL.BX3RationParameterValues, ids, x => x.Id);
            // The attachments query also takes @TableName, set to "Ration", alongside the ration
            // ids.
            var attachmentsTask = ExportDependencies<BX3Attachment, long>(BX3SQL.BX3Attachments, ids, x => x.Id, x => x.Parameters.AddWithValue("@TableName", "Ration"));
            // Awaits all eight queries together; the awaits in the loop below only read their
            // finished results.
            await Task.WhenAll(descriptionsTask, attachmentsTask, parametersTask, materialConstraintsTask, internalMaterialConstraintsTask, termsTask, generalConstraintsTask, nutrientConstraintsTask);

            foreach (var ration in chunk)
            {
                ration.Descriptions = (await descriptionsTask).GetValueOrEmpty(ration.Id).ToList();



                ration.MaterialConstraints = (await materialConstraintsTask).GetValueOrEmpty(ration.Id).ToList();
                // A new list is built so that only constraints with terms are added, not the whole
                // lookup result.
                ration.InternalMaterialConstraints = new List<BX3InternalMaterialConstraint>();
                foreach (var internalMaterialConstraint in (await internalMaterialConstraintsTask).GetValueOrEmpty(ration.Id).ToList())
                {
                    // Terms are matched by ration id and then split by InternalConstraintId; for
                    // example, if a ration has constraints A and B but only A has terms, A gets
                    // its terms and B is left out.
                    var terms = (await termsTask).GetValueOrEmpty(ration.Id).ToList();
                    internalMaterialConstraint.Terms = terms.Where(x => x.InternalConstraintId == internalMaterialConstraint.InternalConstraintId).ToList();
                    // A constraint with no matching term is dropped rather than added with an
                    // empty term list.
                    if (internalMaterialConstraint.Terms.Any())
                    {
                        ration.InternalMaterialConstraints.Add(internalMaterialConstraint);
                    }

                }


                // The remaining collections are matched by ration id only and copied into new
                // lists.
                ration.GeneralConstraints = (await generalConstraintsTask).GetValueOrEmpty(ration.Id).ToList();

                ration.NutrientConstraints = (await nutrientConstraintsTask).GetValueOrEmpty(ration.Id).ToList();
                ration.ParameterValues = (await parametersTask).GetValueOrEmpty(ration.Id).ToList();
                ration.Attachments = (await attachmentsTask).GetValueOrEmpty(ration.Id).ToList();

            }


        }
    }

}
