/*
 * Groups every kind of ingredient change for one audit record: analysis base, analysis, overlay
 * analysis, parameters, production properties, allergens, claims and declarations. Lists start
 * empty, and the computed flags let callers ask which areas changed.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Extensions;

namespace Bestmix.Domain.Dtos.AuditTrail.Records.Ingredient;

public class AuditIngredientChanges : IAuditChanges
{
    public string AnalysisBaseName { get; set; }
    public bool AnalysisBaseChanged { get; set; }

    public List<AuditIngredientAnalysisChange> IngredientAnalysis { get; set; } = new();
    public List<AuditIngredientOverlayAnalysisChange> IngredientOverlayAnalysis { get; set; } = new();
    public List<AuditIngredientParameterChange> IngredientParameters { get; set; } = new();
    public List<AuditIngredientProductionPropertyChange> IngredientProductionProperties { get; set; } = new();
    public List<AuditIngredientAllergenChange> IngredientAllergens { get; set; } = new();
    public List<AuditIngredientClaimChange> IngredientClaims { get; set; } = new();
    public List<AuditIngredientDeclarationChange> IngredientDeclaration { get; set; } = new();


    /// <summary>
    /// Leaves out overlay analysis, so a record holding only overlay changes is false here while
    /// IsEmpty is also false. Any needs non-null lists; a null list throws here.
    /// </summary>
    public bool HasIngredientChanges =>
        AnalysisBaseChanged ||
        IngredientAnalysis.Any() ||
        IngredientParameters.Any() ||
        IngredientProductionProperties.Any() ||
        IngredientClaims.Any() ||
        IngredientAllergens.Any() ||
        IngredientDeclaration.Any();

    /// <summary>
    /// Site-specific overlays are those with a positive SiteId; an entry with neither a site nor a
    /// customer id above zero counts for neither flag.
    /// </summary>
    public bool HasSiteOverlayChanges => IngredientOverlayAnalysis.Any(x => x.SiteId > 0);

    public bool HasCustomerOverlayChanges => IngredientOverlayAnalysis.Any(x => x.CustomerId > 0);

    public bool HasParameterChanges => IngredientParameters.Any();

    /// <summary>
    /// A changed analysis base counts as a production property change even when the production
    /// property list is empty.
    /// </summary>
    public bool HasProductionPropertyChanges => AnalysisBaseChanged || IngredientProductionProperties.Any();

    /// <summary>
    /// Uses IsNullOrEmpty, so unlike the Has flags a list set to null counts as empty here instead
    /// of throwing.
    /// </summary>
    public bool IsEmpty() =>
        !AnalysisBaseChanged &&
        IngredientAnalysis.IsNullOrEmpty() &&
        IngredientOverlayAnalysis.IsNullOrEmpty() &&
        IngredientParameters.IsNullOrEmpty() &&
        IngredientProductionProperties.IsNullOrEmpty() &&
        IngredientAllergens.IsNullOrEmpty() &&
        IngredientClaims.IsNullOrEmpty() &&
        IngredientDeclaration.IsNullOrEmpty();
}
