/*
 * One material row in a change-composition view: the formula and material it belongs to, a Use
 * flag, nullable names for constraint types, the change result and a translated key, and a
 * read-only HasChanges flag. The base interfaces add constraint-type lists, translated constraint
 * types, an image and visual min, max, lower and upper limits.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.NorrorelEnums;

namespace Bestmix.Domain.DomainObjectInterfaces;

public interface IFormulaChangeCompositionRow: 
    IHasConstraintTypes, 
    IHasTranslatedConstraintType<BestmixFormulaMaterialConstraintType>, 
    IHasTranslatedConsolidatedConstraintType<BestmixFormulaConsolidatedMaterialConstraintType>, 
    IHasImage,
    IHasPushPullFrameworkVisualMinMaxLowerUpperLimit
    
{
    int FormulaId { get; set; }

    int MaterialId { get; set; }
    string MaterialTypeName { get; set; }        
    NorrorelDomainType MaterialType { get; }

    NorrorelTypedId MaterialTypedId { get; }        
    IMaterial Material { get; }
    string DomainKey { get; }

    bool Use { get; set; }

    /// <summary>
    /// Settable string names sit beside get-only typed values such as ChangeCompositionResult and
    /// MaterialType, so callers change a row through the strings.
    /// </summary>
    string? ConstraintTypeName { get; set; }
    string? ConsolidatedConstraintTypeName { get; set; }
    string? ChangeCompositionResultName { get; set; }
    BestmixChangeCompositionResult ChangeCompositionResult { get; }
    string? TranslatedEnumKey { get; set; }

    bool HasChanges { get; }
}
