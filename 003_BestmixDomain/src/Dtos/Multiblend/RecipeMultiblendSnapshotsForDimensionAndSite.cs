/*
 * For one dimension and site, holds the snapshot data list together with the property names,
 * formulas and materials shown on the info-on-top, recipes, materials and consolidated tabs. The
 * lists are stored as passed, so later changes by the caller show up here.
 */
namespace Bestmix.Domain.Dtos.Multiblend;
using System.Collections.Generic;
using Norrorel.Framework.Core;

public class RecipeMultiblendSnapshotsForDimensionAndSite
{
    public RecipeMultiblendSnapshotsForDimensionAndSite(List<string> propertyNamesForInfoOnTop, List<NorrorelTypedId> formulasForRecipesTab, List<NorrorelTypedId> materialsForMaterialsTabs, List<NorrorelTypedId> materialsForConsolidatedTab, bool isSiteForMainFormula)
    {
        PropertyNamesForInfoOnTop = propertyNamesForInfoOnTop;
        FormulasForRecipesTab = formulasForRecipesTab;
        MaterialsForMaterialsTabs = materialsForMaterialsTabs;
        MaterialsForConsolidatedTab = materialsForConsolidatedTab;
        Snapshots = new List<RecipeMultiblendSnapshotDataForDimensionAndSite>();
        IsSiteForMainFormula = isSiteForMainFormula;
    }

    public List<string> PropertyNamesForInfoOnTop { get; }
    public List<NorrorelTypedId> FormulasForRecipesTab { get; }
    public List<NorrorelTypedId> MaterialsForMaterialsTabs { get; }
    public List<NorrorelTypedId> MaterialsForConsolidatedTab { get; }
    public List<RecipeMultiblendSnapshotDataForDimensionAndSite> Snapshots { get; }
    public bool IsSiteForMainFormula { get; }

    /// <summary>
    /// Empty fallback for a missing dimension or site; it reports IsSiteForMainFormula as true.
    /// </summary>
    public static RecipeMultiblendSnapshotsForDimensionAndSite CreateDummy()
    {
        return new RecipeMultiblendSnapshotsForDimensionAndSite(new List<string>(), new List<NorrorelTypedId>(), new List<NorrorelTypedId>(), new List<NorrorelTypedId>(), true);
    }
}
