/*
 * Project kinds, stored as byte values 0 to 2.
 */
namespace Bestmix.ImportExport.Domain.Dtos;

public enum ImportExportProjectType : byte
{
    RecipeBatchProject = 0,

    RationBatchProject = 1,

    RecipeMultiblend = 2,
};
