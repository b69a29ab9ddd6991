/*
 * Declares the nutrient controller contract. It builds overview and detail row collections,
 * optionally scoped by a nutrient selection table id. It handles table selection and constraint
 * and swing edits through awaitable calls, and raises matching events. It also exposes
 * column-visibility flags, main-formula editing and a try-style getter for parametrics wizard
 * arguments.
 */
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.Enums;
using System;
using System.Threading.Tasks;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.FunctionArguments.Multiblend.FormulaData;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.CommonEventArgs.Projects;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Business;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.NutrientDetail;

public interface IMultiblendNutrientsController
{
    bool HasReferenceExternalConstraint { get; }
    Task<ExternalConstraint> GetExternalConstraint();

    bool GetTemplateMandatoryNST();
    NutrientSelectionTableSelectionValueCollection GetPossibleNutrientSelectionTables();

    Task OnNutrientSelectionTableSelected(ListNutrientSelectionTable oldValue, ListNutrientSelectionTable newValue);

    Task CalculateAnalysisValues();

    /// <summary>
    /// A null nutrientSelectionTableId is allowed by the nullable type.
    /// </summary>
    Task<RecipeMultiblendNutrientOverviewRowCollection> BuildNutrientOverviewRows(int? nutrientSelectionTableId);
        
    /// <summary>
    /// A detail row set is keyed by nutrient id and value type, with the same optional selection
    /// table id.
    /// </summary>
    Task<RecipeMultiblendNutrientDetailRowCollection> BuildNutrientDetailRows(int rowNutrientId, BestmixFormulaNutrientValueType rowNutrientValueType, int? nutrientSelectionTableId);        

    OptimizationType GetSolverModelOptimizationType();

    Task OnNutrientConstraintValueEdited(FormulaDataSetNutrientValueArg nutrientArg);

    Task OnNutrientSwingActiveValueEdited(FormulaDataSetNutrientSwingActiveValueArg setNutrientSwingActiveValueArg);

    bool ShowAnalysisSwingMinConstraintColumn { get; }

    bool ShowAnalysisSwingMaxConstraintColumn { get; }

    void SetGridFocus(INorrorelGridContext gridContext);

    /// <summary>
    /// Try pattern: the bool result tells whether the out argument should be used.
    /// </summary>
    bool TryGetValidParametericsArg(out RecipeMultiblendShowLocalNutrientConstraintsOptimizationParametricsWizardArg parametricsArg);


    /// <summary>
    /// These three events pair with OnNutrientSelectionTableSelected,
    /// OnNutrientConstraintValueEdited and OnNutrientSwingActiveValueEdited by name and argument
    /// kind.
    /// </summary>
    event EventHandler<MultiblendNutrientSelectionTableSelectedEventArgs> NutrientSelectionTableSelected;
    event EventHandler<NutrientValueChangedEventArgs> NutrientConstraintValueEdited;
    event EventHandler<NutrientSwingActiveValueChangedEventArgs> NutrientSwingActiveValueEdited;

    Norrorel.Framework.NorrorelEnums.NorrorelDomainType ForFormulaType { get; }
    bool HasAccessRead { get; }

    event EventHandler<EventArgs> MainFormulaEdited;
    Task EditMainFormula(ViewModelBase owner, INorrorelGridContext ownerGrid, IMultiblendRecipeRow row);

    /// <summary>
    /// Takes the non-generic IMultiblendRecipeRow, where the per-recipe controller's check takes
    /// its generic row type.
    /// </summary>
    bool CanEditMainFormula(IMultiblendRecipeRow row);
}
