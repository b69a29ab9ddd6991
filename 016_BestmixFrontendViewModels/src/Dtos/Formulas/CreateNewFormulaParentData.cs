/*
 * Optional starting values for a new formula. Every scalar property is nullable, so any of them
 * may be left unset.
 */
using Bestmix.Domain.Blobs;

namespace Bestmix.Frontend.ViewModels.Dtos.Formulas;

public class CreateNewFormulaParentData
{
	public int? FolderId { get; set; }
	public int? CustomerId { get; set; }
	public int? PricelistId { get; set; }
	public int? SiteId { get; set; }
	public int? AnimalTypeId { get; set; }
	public double? VisualBatchWeight { get; set; }
	public string? LocationCode { get; set; }
	public string? AnimalGroupCode { get; set; }
	public string? ModelAnimalGroupName { get; set; }
	public int? Sequence { get; set; }
	public string? Memo { get; set; }
	public int? ReferenceNutrientId { get; set; }
	public double? VisualReferenceNutrientValue { get; set; }
	/// <summary>
	/// This property has no initializer and stays null until it is assigned.
	/// </summary>
	public ParameterValueCollection ParameterValues { get; set; }
}
