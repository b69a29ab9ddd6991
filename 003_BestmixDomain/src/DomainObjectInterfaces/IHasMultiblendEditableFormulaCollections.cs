/*
 * Contract for the read-only editable collections of a multiblend formula: composition, analysis,
 * the material and nutrient constraint collections, material infos, and recipe declaration
 * settings. Each member is get-only, so callers change a collection's contents but cannot swap the
 * collection through this interface.
 */
#nullable enable

using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Labels;

namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IHasMultiblendEditableFormulaCollections
    {
       CompositionValueCollection Composition { get; }

        AnalysisValueCollection Analysis { get; }

        MaterialConstraintCollection MaterialConstraints { get; }

        NutrientConstraintCollection NutrientConstraints { get; }

        MainMaterialConstraintCollection MainMaterialConstraints { get; }

        MaterialInfoCollection MaterialInfos { get; }

        ConsolidatedMaterialConstraintCollection ConsolidatedMaterialConstraints { get; }

        ExternalMaterialConstraintCollection ExternalMaterialConstraints { get; }
    
        InternalMaterialConstraintCollection InternalMaterialConstraints { get; }

        /// <summary>
        /// Same name and type as the member of IHasDeclarationSettings, so a class implementing
        /// both can meet the two contracts with one property.
        /// </summary>
        RecipeDeclarationSettings RecipeDeclarationSettings { get; }
    }
}
