/*
 * Adds main-formula data for declarations: its typed id, declaration settings, analysis, an
 * optional rehydration flag, and product ids keyed by string.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Blobs;
using System.Collections.Generic;

namespace Bestmix.Domain.DomainObjectInterfaces;

public interface IDeclarationMainFormula : IDeclarationFormula  //inherited entities can have composition and constraints
{
    NorrorelTypedId GetTypedId();
    RecipeDeclarationSettings RecipeDeclarationSettings { get; }
    bool? IgnoreIngredientRehydrationFactor { get; }
    Dictionary<string, int> ProductIdByIngredientSiteKey { get; }
    AnalysisValueCollection Analysis { get; }
    /// <summary>
    /// Returns an IDeclarationFormula for a typed id; the main formula is one itself, so it can
    /// return itself.
    /// </summary>
    IDeclarationFormula GetSelfOrSubFormula(NorrorelTypedId formulaTypedId);
}
