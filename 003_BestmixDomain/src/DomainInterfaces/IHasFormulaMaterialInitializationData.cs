/*
 * Holds the settable price rows, material rows and main material rows that are used when formula
 * materials are initialized for the client.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Formulas;
using System.Collections.Generic;

namespace Bestmix.Domain.DomainInterfaces;

public interface IHasFormulaMaterialInitializationData
{
    List<PriceData> Prices { get; set; }
    List<FormulaDataForClientMaterialRow> MaterialsData { get; set; }
    List<FormulaDataForClientMainMaterialRow> MainMaterialsData { get; set; }
}
