/*
 * Picks a nutrient selection by table id and animal type id. Both ids are nullable, and the
 * parameterless constructor leaves both null.
 */
#nullable disable
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.NutrientSelectionTables;

public class GetNutrientSelectionArg : CustomFunctionArgument
{
    public GetNutrientSelectionArg()
    {
    }

    public GetNutrientSelectionArg(int? nutrientSelectionTableId, int? animalTypeId)
    {
        NutrientSelectionTableId = nutrientSelectionTableId;
        AnimalTypeId = animalTypeId;
    }

    public int? NutrientSelectionTableId { get; set; }
    public int? AnimalTypeId { get; set; }
}
