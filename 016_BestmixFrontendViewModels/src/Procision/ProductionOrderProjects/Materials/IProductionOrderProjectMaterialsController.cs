/*
 * Controller contract for materials and lots in a production order project. It builds material
 * rows and lot rows according to a synced flag, and applies global constraint edits for materials
 * and for lots through the same argument type. Each edit kind has its own event. It also reports
 * whether a reference external constraint exists and returns the external constraint.
 */
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.Procision.Rows;
using Bestmix.Domain.FunctionArguments.ProductionOrderProjects;
using Bestmix.Frontend.ViewModels.CommonEventArgs.Projects;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrderProjects.Materials;

public interface IProductionOrderProjectMaterialsController
{
    Task OnGlobalMaterialConstraintValueEdited(ProductionOrderProjectSetGlobalMaterialConstraintValueArg setGlobalMaterialConstraintValueArg);

    bool HasReferenceExternalConstraint { get; }

    ExternalConstraint GetExternalConstraint();

    Task<ProductionOrderProjectMaterialConsumptionMaterialRowCollection> BuildMaterialRows(bool synced);

    Task OnGlobalLotConstraintValueEdited(ProductionOrderProjectSetGlobalMaterialConstraintValueArg setGlobalLotConstraintValueArg);

    Task<ProductionOrderProjectMaterialConsumptionLotRowCollection> BuildLotRows(bool synced);

    event EventHandler<GlobalMaterialConstraintValueChangedEventArgs> GlobalMaterialConstraintValueEdited;
    event EventHandler<GlobalMaterialConstraintValueChangedEventArgs> GlobalLotConstraintValueEdited;
}
