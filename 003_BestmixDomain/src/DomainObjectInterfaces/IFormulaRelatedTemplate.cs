/*
 * Shared contract for formula-related templates: it inherits extra information, parameter and
 * nutrient selections, batch weight, a subtype and report selections, and adds an id, grid
 * settings, three optional equation ids and a premix flag.
 */
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;

namespace Bestmix.Domain.DomainObjectInterfaces;

public interface IFormulaRelatedTemplate : 
    IHasExtraInformationValues, 
    IHasParameterSelectionValues ,
    IHasNutrientSelectionTableSelection,
    IHasBatchWeight,
    IHasDomainSubType,
    IHasReportDefinitionSelections
{
    int Id { get;  }

    GridColumnSettingCollection AnalysisGridSettings { get; }
    GridColumnSettingCollection CompositionGridSettings { get; }

    int? RequirementsEquationId { get; }
    int? EvaluationEquationId { get; }
    int? FinancialEquationId { get; }
    bool Premix { get; }

    /// <summary>
    /// UserSettingsTableId is the only settable member declared here.
    /// </summary>
    int? UserSettingsTableId { get; set; }
}
