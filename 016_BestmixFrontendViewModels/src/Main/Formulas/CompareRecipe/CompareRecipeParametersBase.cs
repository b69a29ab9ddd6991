/*
 * Abstract base for compare-recipe tabs whose rows carry a data-type field and a value field. It
 * adds one helper that appends conditions to a caller's filter so that empty and zero values are
 * hidden. Subclasses pass in their own filter together with expressions that select the two
 * fields. The helper changes that filter in place and returns nothing.
 */
using System;
using System.Linq.Expressions;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.UserSettings.Controls;

namespace Bestmix.Frontend.ViewModels.Main.Formulas.CompareRecipe
{
    public abstract class CompareRecipeParametersBase<TRowCollection, TRow>
        : CompareRecipeTabViewModelBase<TRowCollection, TRow>
        where TRowCollection : NorrorelObservableCollection<TRow>
        where TRow : OverwritableObject
    {
        public CompareRecipeParametersBase(CompareRecipeViewModelHelper viewModelHelper) :
            base(viewModelHelper)
        {
        }

        /// <summary>
        /// Appends three parenthesised groups to the given filter and clears nothing already in it.
        /// The first group is joined with Or, so it adds to any existing conditions rather than
        /// narrowing them.
        /// </summary>
        public void FilterOutZeroAndNullValues(NorrorelFilter<TRow> filter, Expression<Func<TRow, object>> dataTypeField, Expression<Func<TRow, object>> valueField)
        {
            // The first group keeps numeric rows whose value is present and not exactly 0.
            filter.AddFilterField(
                NorrorelBooleanOperator.Or,
                dataTypeField,
                NorrorelFilterOperator.IsEqualTo,
                NorrorelDataType.Numeric.Name,
                NorrorelFilterFieldParenthesisMode.ParenthesisStart);
            
            filter.AddFilterField(
                NorrorelBooleanOperator.And,
                valueField,
                NorrorelFilterOperator.IsNotNull,
                null);

            filter.AddFilterField(
                NorrorelBooleanOperator.And,
                valueField,
                NorrorelFilterOperator.IsNotEqual,
                0,
                NorrorelFilterFieldParenthesisMode.ParenthesisEnd);

            // The second group is joined with And and tests magnitude. A value of 0.0000005 is not
            // equal to 0, but it fails both 0.000001 bounds, so near-zero rounding noise is
            // excluded as well.
            filter.AddFilterField(
                NorrorelBooleanOperator.And,
                valueField,
                NorrorelFilterOperator.IsGreater,
                0.000001,
                NorrorelFilterFieldParenthesisMode.ParenthesisStart);
            
            filter.AddFilterField(
                NorrorelBooleanOperator.Or,
                valueField,
                NorrorelFilterOperator.IsLess,
                -0.000001,
                NorrorelFilterFieldParenthesisMode.ParenthesisEnd);

            // The third group is joined with Or and keeps non-numeric rows that have any value,
            // because a zero test makes no sense for them.
            filter.AddFilterField(
                NorrorelBooleanOperator.Or,
                valueField,
                NorrorelFilterOperator.IsNotNull,
                null,
                NorrorelFilterFieldParenthesisMode.ParenthesisStart);
            
            filter.AddFilterField(
                NorrorelBooleanOperator.And,
                dataTypeField,
                NorrorelFilterOperator.IsNotEqual,
                NorrorelDataType.Numeric.Name,
                NorrorelFilterFieldParenthesisMode.ParenthesisEnd);
        }
    }
}
