/*
 * Contract for types that carry both a production order composition list and an include
 * composition list. Production orders and their includes both implement it.
 */
using Bestmix.ImportExport.Domain.Dtos;
using System.Collections.Generic;

namespace Bestmix.ImportExport.Domain.DomainInterfaces;

public interface IHasImportExportProductionOrderComposition
{
	List<ImportExportProductionOrderCompositionValue> ProductionOrderComposition { get; set; }
	List<ImportExportProductionOrderIncludeCompositionValue> ProductionOrderIncludeComposition { get; set; }
}
