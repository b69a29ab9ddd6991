/*
 * Carries one push-pull filter entry: a nested group or one of nine clause kinds, each in its own
 * persisted property. The clause constructor places an IFilterClause by its runtime type.
 * FilterToUse returns the first non-null property, so the parent group can list its entries
 * uniformly.
 */
using System;
using Norrorel.Framework.Attributes;
using Bestmix.Domain.Dtos.QueryDefinitions.Formula;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.QueryDefinitions.PushPullFramework;

public class FormulaPushPullFrameworkFilterSwitch
{
    [DatabaseField]
	[JsonProperty]
	public FormulaPushPullFrameworkFilterGroup FilterGroup { get; set; }

    [DatabaseField]
	[JsonProperty]
	public StringFilter StringFilter { get; set; }

    [DatabaseField]
	[JsonProperty]
	public ForeignKeyFilter ForeignKeyFilter { get; set; }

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

    [DatabaseField]
	[JsonProperty]
	public EqualToFrameworkFormulaFilter EqualToFrameworkFormulaFilter { get; set; }

    /// <summary>
    /// Leaves every property null, and the other constructors chain to it.
    /// </summary>
    public FormulaPushPullFrameworkFilterSwitch()
	{
	}

	/// <summary>
	/// Lets a nested group be placed in a parent's Filters list.
	/// </summary>
	public FormulaPushPullFrameworkFilterSwitch(FormulaPushPullFrameworkFilterGroup filterGroup)
		: this()
	{
		FilterGroup = filterGroup;
	}

	public FormulaPushPullFrameworkFilterSwitch(IFilterClause filter)
		: this()
	{
		// A null filter leaves every property null, so FilterToUse returns null.
		if (filter != null)
		{
			switch (filter)
			{
			// EqualToFrameworkFormulaFilter is matched first here, but FilterToUse checks it
			// second to last, after the parameter filters.
			case EqualToFrameworkFormulaFilter equalToFrameworkFormulaFilter:
				EqualToFrameworkFormulaFilter = equalToFrameworkFormulaFilter;
				break;
			case StringFilter stringFilter:
				StringFilter = stringFilter;
				break;
			case ForeignKeyFilter foreignKeyFilter:
				ForeignKeyFilter = foreignKeyFilter;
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
				// Clause types handled only by the compliance switch, such as FormulaTypeFilter or
				// InclusionRateFilter, end up here and throw an ArgumentException naming their
				// runtime type.
				throw new ArgumentException("Unsupported filter type: " + filter.GetType().Name, "filter");
			}
			return;
		}
	}

    /// <summary>
    /// Precedence: FilterGroup, StringFilter, ForeignKeyFilter, the five parameter filters in
    /// declaration order, EqualToFrameworkFormulaFilter, then ParametersFieldListFilter as the
    /// fallback, returned even when null. For example, with ParametersTextFilter and
    /// EqualToFrameworkFormulaFilter both set, ParametersTextFilter is returned.
    /// </summary>
    [JsonIgnore]
	public object FilterToUse
	{
		get
		{
			// A non-null group hides any clause that is set alongside it.
			if (FilterGroup != null)
			{
				return FilterGroup;
			}
			if (StringFilter == null)
			{
				if (ForeignKeyFilter == null)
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
										if (EqualToFrameworkFormulaFilter == null)
										{
											return ParametersFieldListFilter;
										}
										return EqualToFrameworkFormulaFilter;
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
				return ForeignKeyFilter;
			}
			return StringFilter;
		}
	}
}
