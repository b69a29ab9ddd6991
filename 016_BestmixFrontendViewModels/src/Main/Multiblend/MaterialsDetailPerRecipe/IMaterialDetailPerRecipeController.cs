/*
 * Declares the controller contract behind the per-recipe material detail. A non-generic part
 * covers headers, an optional external constraint, optimization type, main-formula editing and
 * read access. A generic part adds row building and per-row updates.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using System;
using System.Threading.Tasks;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.Enums;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.MaterialsDetailPerRecipe;

public interface IMaterialDetailPerRecipeController
{
    /// <summary>
    /// mappedDimensionId is a plain int here, unlike the nullable dimension ids in the market
    /// interfaces.
    /// </summary>
    NorrorelTranslateToken GetProjectMaterialHeader(NorrorelTypedId materialTypedId, bool isConcentrate, int mappedDimensionId);

    bool HasReferenceExternalConstraint { get; }
    /// <summary>
    /// Can be paired with HasReferenceExternalConstraint so the awaited fetch is only made when
    /// that flag is set.
    /// </summary>
    Task<ExternalConstraint> GetExternalConstraint();

    OptimizationType GetSolverModelOptimizationType();


    event EventHandler<EventArgs> MainFormulaEdited;
    NorrorelDomainType ForFormulaType { get; }
    bool HasAccessRead { get; }

    Task EditMainFormula(ViewModelBase owner, INorrorelGridContext ownerGrid, IMultiblendRecipeRow row);
}

/// <summary>
/// TRow must be a reference type with a parameterless constructor, TCollection an observable
/// collection of exactly TRow, and TEnum a NorrorelEnum that carries a translate token and filter
/// characters.
/// </summary>
public interface IMaterialDetailPerRecipeController<TRow, TCollection, TEnum> : IMaterialDetailPerRecipeController
    where TRow : class, IMaterialsDetailPerRecipeRow<TEnum>, new()
    where TCollection : NorrorelObservableCollection<TRow>
    where TEnum : NorrorelEnum, IHasTranslateToken, IHasFilterCharacters
{
    Task<TCollection> BuildMaterialDetailPerRecipeRows(NorrorelTypedId materialTypedId);

    /// <summary>
    /// fieldName selects which field of the row triggered the update.
    /// </summary>
    Task UpdateSourceForProductionMinimumAndStepValue(TRow row, string fieldName);

    Task UpdateBoundsForEnzyme(TRow row);

    bool CanEditMainFormula(TRow row);
}
