/*
 * Wraps one filter, or a nested group, in a record that has one nullable slot per supported kind,
 * so a mixed filter tree serializes as plain typed properties. The IFilterClause constructor
 * routes an incoming filter into its slot by runtime type. FilterToUse reads the slots back in a
 * fixed priority order, so a filter passed in through the constructor comes out again unchanged.
 */
using Norrorel.Framework.Attributes;
using Bestmix.Domain.Dtos.QueryDefinitions.Formula;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Workflow
{
    /// <summary>
    /// Nothing stops several slots from being set through property assignment; FilterToUse then
    /// returns only the highest-priority one.
    /// </summary>
    public class RecipeWorkflowFilterSwitch
    {
        [Norrorel.Framework.Attributes.DatabaseField]
        [JsonProperty]
        public RecipeWorkflowFilterGroup FilterGroup { get; set; }

        [Norrorel.Framework.Attributes.DatabaseField]
        [JsonProperty]
        public StringFilter StringFilter { get; set; }

        [Norrorel.Framework.Attributes.DatabaseField]
        [JsonProperty]
        public ForeignKeyFilter ForeignKeyFilter { get; set; }

        [Norrorel.Framework.Attributes.DatabaseField]
        [JsonProperty]
        public FormulaParametersMultiLanguageTextFilter ParametersMultiLanguageTextFilter { get; set; }

        [Norrorel.Framework.Attributes.DatabaseField]
        [JsonProperty]
        public FormulaParametersNumericFilter ParametersNumericFilter { get; set; }

        [Norrorel.Framework.Attributes.DatabaseField]
        [JsonProperty]
        public FormulaParametersPriceFilter ParametersPriceFilter { get; set; }

        [Norrorel.Framework.Attributes.DatabaseField]
        [JsonProperty]
        public FormulaParametersTextFilter ParametersTextFilter { get; set; }

        [Norrorel.Framework.Attributes.DatabaseField]
        [JsonProperty]
        public FormulaParametersBooleanFilter ParametersBooleanFilter { get; set; }

        [Norrorel.Framework.Attributes.DatabaseField]
        [JsonProperty]
        public ParametersFieldListFilter ParametersFieldListFilter { get; set; }


        /// <summary>
        /// Leaves every slot null, so FilterToUse returns null until a slot is assigned.
        /// </summary>
        public RecipeWorkflowFilterSwitch()
        {

        }

        /// <summary>
        /// Builds a switch that nests a whole group, which is how groups come to contain groups.
        /// </summary>
        public RecipeWorkflowFilterSwitch(
            RecipeWorkflowFilterGroup filterGroup
        )
            : this()
        {
            FilterGroup = filterGroup;
        }

        /// <summary>
        /// Maps a clause onto exactly one slot, chosen by its runtime type.
        /// </summary>
        public RecipeWorkflowFilterSwitch(
            IFilterClause filter
        )
            : this()
        {
            // A null filter yields an empty switch rather than an error.
            if (filter == null)
            {
                return;
            }

            // The first matching case wins, so if one listed type derives from another, the
            // earlier case catches it.
            switch (filter)
            {
                case StringFilter stringFilter:
                    StringFilter = stringFilter;
                    return;

                case ForeignKeyFilter foreignKeyFilter:
                    ForeignKeyFilter = foreignKeyFilter;
                    return;

                case FormulaParametersMultiLanguageTextFilter formulaParametersMultiLanguageTextFilter:
                    ParametersMultiLanguageTextFilter = formulaParametersMultiLanguageTextFilter;
                    return;

                case FormulaParametersNumericFilter formulaParametersNumericFilter:
                    ParametersNumericFilter = formulaParametersNumericFilter;
                    return;

                case FormulaParametersPriceFilter formulaParametersPriceFilter:
                    ParametersPriceFilter = formulaParametersPriceFilter;
                    return;

                case FormulaParametersTextFilter formulaParametersTextFilter:
                    ParametersTextFilter = formulaParametersTextFilter;
                    return;

                case FormulaParametersBooleanFilter formulaParametersBooleanFilter:
                    ParametersBooleanFilter = formulaParametersBooleanFilter;
                    return;

                case ParametersFieldListFilter parametersFieldListFilter:
                    ParametersFieldListFilter = parametersFieldListFilter;
                    return;
            }

            // Reached only for a non-null filter whose type matches none of the cases; the message
            // carries that type's name.
            throw new System.ArgumentException(
                @"Unsupported filter type: " + filter.GetType().Name,
                nameof(filter)
            );
        }


        /// <summary>
        /// Not serialized; it is worked out from the slots on every read.
        /// </summary>
        [JsonIgnore]
        public object FilterToUse
        {
            get
            {
                // Priority runs group, string, foreign key, then the parameter filters in
                // declaration order; for example, a switch with both FilterGroup and StringFilter
                // set returns the group.
                if (FilterGroup != null)
                {
                    return FilterGroup;
                }

                if (StringFilter != null)
                {
                    return StringFilter;
                }

                if (ForeignKeyFilter != null)
                {
                    return ForeignKeyFilter;
                }

                if (ParametersMultiLanguageTextFilter != null)
                {
                    return ParametersMultiLanguageTextFilter;
                }

                if (ParametersNumericFilter != null)
                {
                    return ParametersNumericFilter;
                }

                if (ParametersPriceFilter != null)
                {
                    return ParametersPriceFilter;
                }

                if (ParametersTextFilter != null)
                {
                    return ParametersTextFilter;
                }

                if (ParametersBooleanFilter != null)
                {
                    return ParametersBooleanFilter;
                }

                // Returns null when every slot is empty.
                return ParametersFieldListFilter;
            }
        }
    }
}
