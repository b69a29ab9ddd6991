/*
 * Holds one compliance filter entry: either a nested group or one of thirteen clause kinds, each
 * stored in its own persisted property so that it serializes under its own name. Each constructor
 * sets at most one of these fourteen properties. The clause constructor routes an IFilterClause to
 * a property by its runtime type, and FiltersToUse reads back the first non-null property,
 * checking the group first. The parent group collects these values, which lets groups nest through
 * switches.
 */
using System;
using Norrorel.Framework.Attributes;
using Bestmix.Domain.Dtos.QueryDefinitions.Formula;
using Bestmix.Domain.Dtos.QueryDefinitions.Product;
using Bestmix.Domain.Dtos.QueryDefinitions.Product.Composition;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.QueryDefinitions.ComplianceFramework;

public class ComplianceFrameworkFilterSwitch
{
    [DatabaseField]
	[JsonProperty]
	public ComplianceFrameworkFilterGroup FilterGroup { get; set; }

    [DatabaseField]
	[JsonProperty]
	public StringFilter StringFilter { get; set; }

    [DatabaseField]
	[JsonProperty]
	public ForeignKeyFilter ForeignKeyFilter { get; set; }

    [DatabaseField]
	[JsonProperty]
	public FormulaTypeFilter FormulaTypeFilter { get; set; }

    [DatabaseField]
	[JsonProperty]
	public ProductCompositionValueFilter CompositionValueFilter { get; set; }

    [DatabaseField]
	[JsonProperty]
	public ProductConsolidatedCompositionValueFilter ConsolidatedCompositionValueFilter { get; set; }

    [DatabaseField]
	[JsonProperty]
	public InclusionRateFilter InclusionRateFilter { get; set; }

    [DatabaseField]
	[JsonProperty]
	public FormulaAnalysisFilter AnalysisFilter { get; set; }

    [DatabaseField]
	[JsonProperty]
	public FormulaParametersMultiLanguageTextFilter ParametersMultiLanguageTextFilter { get; set; }

    [DatabaseField]
	[JsonProperty]
	public FormulaParametersNumericFilter ParametersNumericFilter { get; set; }

    [DatabaseField]
	[JsonProperty]
	public FormulaParametersPriceFilter ParametersPriceFilter { get; set; }

    [DatabaseField]
	[JsonProperty]
	public FormulaParametersTextFilter ParametersTextFilter { get; set; }

    [DatabaseField]
	[JsonProperty]
	public FormulaParametersBooleanFilter ParametersBooleanFilter { get; set; }

    [DatabaseField]
	[JsonProperty]
	public ParametersFieldListFilter ParametersFieldListFilter { get; set; }

    /// <summary>
    /// Leaves every property null, so FiltersToUse then returns null.
    /// </summary>
    public ComplianceFrameworkFilterSwitch()
	{
	}

	/// <summary>
	/// Wraps a nested group so that it can sit in a parent group's Filters list alongside clause
	/// switches.
	/// </summary>
	public ComplianceFrameworkFilterSwitch(ComplianceFrameworkFilterGroup filterGroup)
		: this()
	{
		FilterGroup = filterGroup;
	}

	/// <summary>
	/// A null filter leaves the switch empty, the same as the parameterless constructor.
	/// </summary>
	public ComplianceFrameworkFilterSwitch(IFilterClause filter)
		: this()
	{
		if (filter != null)
		{
			// Matching uses the filter's runtime type, so a subclass of a listed type lands in
			// that type's property.
			switch (filter)
			{
			case StringFilter stringFilter:
				StringFilter = stringFilter;
				break;
			case ForeignKeyFilter foreignKeyFilter:
				ForeignKeyFilter = foreignKeyFilter;
				break;
			case FormulaTypeFilter formulaTypeFilter:
				FormulaTypeFilter = formulaTypeFilter;
				break;
			case ProductCompositionValueFilter compositionValueFilter:
				CompositionValueFilter = compositionValueFilter;
				break;
			case ProductConsolidatedCompositionValueFilter consolidatedCompositionValueFilter:
				ConsolidatedCompositionValueFilter = consolidatedCompositionValueFilter;
				break;
			case InclusionRateFilter inclusionRateFilter:
				InclusionRateFilter = inclusionRateFilter;
				break;
			case FormulaAnalysisFilter analysisFilter:
				AnalysisFilter = analysisFilter;
				break;
			case FormulaParametersMultiLanguageTextFilter parametersMultiLanguageTextFilter:
				ParametersMultiLanguageTextFilter = parametersMultiLanguageTextFilter;
				break;
			case FormulaParametersNumericFilter parametersNumericFilter:
				ParametersNumericFilter = parametersNumericFilter;
				break;
			case FormulaParametersPriceFilter parametersPriceFilter:
				ParametersPriceFilter = parametersPriceFilter;
				break;
			case FormulaParametersTextFilter parametersTextFilter:
				ParametersTextFilter = parametersTextFilter;
				break;
			case FormulaParametersBooleanFilter parametersBooleanFilter:
				ParametersBooleanFilter = parametersBooleanFilter;
				break;
			case ParametersFieldListFilter parametersFieldListFilter:
				ParametersFieldListFilter = parametersFieldListFilter;
				break;
			default:
				// Any other clause type is rejected with an ArgumentException that names its
				// runtime type and the parameter.
				throw new ArgumentException("Unsupported filter type: " + filter.GetType().Name, "filter");
			}
			return;
		}
	}

    /// <summary>
    /// Not serialized; it is computed on every read. It returns the first non-null property in a
    /// fixed order: FilterGroup, then the clause properties in declaration order, ending with
    /// ParametersFieldListFilter, which is returned even when null. For example, if StringFilter
    /// and AnalysisFilter were both set directly, StringFilter would be returned and AnalysisFilter
    /// ignored.
    /// </summary>
    [JsonIgnore]
	public object FiltersToUse
	{
		get
		{
			// A non-null group hides any clause that is also set.
			if (FilterGroup != null)
			{
				return FilterGroup;
			}
			if (StringFilter == null)
			{
				if (ForeignKeyFilter == null)
				{
					if (FormulaTypeFilter == null)
					{
						if (CompositionValueFilter == null)
						{
							if (ConsolidatedCompositionValueFilter == null)
							{
								if (InclusionRateFilter == null)
								{
									if (AnalysisFilter == null)
									{
										if (ParametersMultiLanguageTextFilter == null)
										{
											if (ParametersNumericFilter == null)
											{
												if (ParametersPriceFilter == null)
												{
													if (ParametersTextFilter == null)
													{
														if (ParametersBooleanFilter == null)
														{
															// When every property is null this returns null,
															// which the group's FiltersToUse passes on as a null
															// entry.
															return ParametersFieldListFilter;
														}
														return ParametersBooleanFilter;
													}
													return ParametersTextFilter;
												}
												return ParametersPriceFilter;
											}
											return ParametersNumericFilter;
										}
										return ParametersMultiLanguageTextFilter;
									}
									return AnalysisFilter;
								}
								return InclusionRateFilter;
							}
							return ConsolidatedCompositionValueFilter;
						}
						return CompositionValueFilter;
					}
					return FormulaTypeFilter;
				}
				return ForeignKeyFilter;
			}
			return StringFilter;
		}
	}
}
