/*
 * Applies one bulk-edit option to a single grid cell value and returns the result; the option is
 * chosen by matching its name against the Name of the NorrorelReplaceDialogOption entries. Each
 * overload starts from the original value and returns it unchanged when the name matches no
 * handled option. The numeric overloads handle Add, Multiply, Divide, ReplaceWith and
 * ReplaceValueWith. The object, DateTime?, string and MultiLanguageText overloads handle only
 * ReplaceWith and ReplaceValueWith, so arithmetic options leave those cells as they are.
 * ReplaceValueWith writes the new value only when the cell matches the old value, with rules for
 * nulls, empties and floating-point tolerance that differ by type.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Extensions;

namespace Norrorel.Framework.Helpers
{
    public static class GridValueReplaceLogicHelper
    {
        /// <summary>
        /// Every handled option except ReplaceValueWith needs an input with a value, because .Value
        /// on an empty int? throws InvalidOperationException; ReplaceValueWith likewise needs a
        /// non-null old value.
        /// </summary>
        public static int Replace(int originalValue, string selectedReplaceOptionName, int? numericIntInput, int? numericIntOldValue)
        {
            var newValue = originalValue;

            if (selectedReplaceOptionName == NorrorelReplaceDialogOption.Add.Name)
            {
                newValue += numericIntInput!.Value;
            }
            else if (selectedReplaceOptionName == NorrorelReplaceDialogOption.Multiply.Name)
            {
                newValue *= numericIntInput!.Value;
            }
            else if (selectedReplaceOptionName == NorrorelReplaceDialogOption.Divide.Name)
            {
                // Integer division truncates toward zero, so 7 with input 2 gives 3 and -7 gives
                // -3; an input of 0 throws DivideByZeroException.
                newValue /= numericIntInput!.Value;
            }
            else if (selectedReplaceOptionName == NorrorelReplaceDialogOption.ReplaceWith.Name)
            {
                newValue = numericIntInput!.Value;
            }
            else if (selectedReplaceOptionName == NorrorelReplaceDialogOption.ReplaceValueWith.Name)
            {
                if (originalValue == numericIntOldValue!.Value)
                {
                    newValue = numericIntInput!.Value;
                }
            }

            return newValue;
        }

        public static int? Replace(int? originalValue, string selectedReplaceOptionName, int? numericIntInput, int? numericIntOldValue)
        {
            int? newValue = originalValue;

            if (selectedReplaceOptionName == NorrorelReplaceDialogOption.Add.Name)
            {
                // For Add only, a null cell is treated as 0, so null with input 5 gives 5 rather
                // than staying null.
                if (!originalValue.HasValue)
                {
                    newValue = 0;
                }
                newValue = newValue + numericIntInput!.Value;
            }
            else if (selectedReplaceOptionName == NorrorelReplaceDialogOption.Multiply.Name)
            {
                // Unlike Add, a null cell stays null here, because the lifted operator yields null
                // when either operand is null.
                newValue = newValue * numericIntInput!.Value;
            }
            else if (selectedReplaceOptionName == NorrorelReplaceDialogOption.Divide.Name)
            {
                // Dividing by 0 throws only for a non-null cell; a null cell yields null without
                // any division taking place.
                newValue = newValue / numericIntInput!.Value;
            }
            else if (selectedReplaceOptionName == NorrorelReplaceDialogOption.ReplaceWith.Name)
            {
                // The input may be null here, which clears the cell.
                newValue = numericIntInput;
            }
            else if (selectedReplaceOptionName == NorrorelReplaceDialogOption.ReplaceValueWith.Name)
            {
                // Lifted equality: a null old value matches null cells, and a non-null old value
                // never matches a null cell.
                if (originalValue == numericIntOldValue)
                {
                    newValue = numericIntInput;
                }
            }

            return newValue;
        }

        public static double Replace(double originalValue, string selectedReplaceOptionName, double? numericDoubleInput, double? numericDoubleOldValue)
        {
            double newValue = originalValue;

            if (selectedReplaceOptionName == NorrorelReplaceDialogOption.Add.Name)
            {
                newValue += numericDoubleInput!.Value;
            }
            else if (selectedReplaceOptionName == NorrorelReplaceDialogOption.Multiply.Name)
            {
                newValue *= numericDoubleInput!.Value;
            }
            else if (selectedReplaceOptionName == NorrorelReplaceDialogOption.Divide.Name)
            {
                // Double division by 0 does not throw; it yields positive or negative infinity, or
                // NaN when the cell is also 0.
                newValue /= numericDoubleInput!.Value;
            }
            else if (selectedReplaceOptionName == NorrorelReplaceDialogOption.ReplaceWith.Name)
            {
                newValue = numericDoubleInput!.Value;
            }
            else if (selectedReplaceOptionName == NorrorelReplaceDialogOption.ReplaceValueWith.Name)
            {
                // Values count as equal within an absolute tolerance of 0.000001, so a cell of
                // 2.0000004 matches an old value of 2 (difference 4e-7); a null old value never
                // matches in this overload.
                if (numericDoubleOldValue.HasValue && Math.Abs(originalValue - numericDoubleOldValue.Value) < 0.000001)
                {
                    newValue = numericDoubleInput!.Value;
                }
            }

            return newValue;
        }

        public static double? Replace(double? originalValue, string selectedReplaceOptionName, double? numericDoubleInput, double? numericDoubleOldValue)
        {
            double? newValue = originalValue;

            if (selectedReplaceOptionName == NorrorelReplaceDialogOption.Add.Name)
            {
                if (!originalValue.HasValue)
                {
                    newValue = 0;
                }
                newValue = newValue + numericDoubleInput!.Value;
            }
            else if (selectedReplaceOptionName == NorrorelReplaceDialogOption.Multiply.Name)
            {
                // Multiply and Divide leave a null cell null, and dividing a non-null cell by 0
                // gives infinity or NaN rather than an exception.
                newValue = newValue * numericDoubleInput!.Value;
            }
            else if (selectedReplaceOptionName == NorrorelReplaceDialogOption.Divide.Name)
            {
                newValue = newValue / numericDoubleInput!.Value;
            }
            else if (selectedReplaceOptionName == NorrorelReplaceDialogOption.ReplaceWith.Name)
            {
                newValue = numericDoubleInput;
            }
            else if (selectedReplaceOptionName == NorrorelReplaceDialogOption.ReplaceValueWith.Name)
            {
                // Two nulls match, a null on only one side never matches, and two values match
                // within the same 0.000001 tolerance as the non-nullable overload.
                if ((!originalValue.HasValue && !numericDoubleOldValue.HasValue) ||
                    (originalValue.HasValue && numericDoubleOldValue.HasValue && Math.Abs(originalValue.Value - numericDoubleOldValue.Value) < 0.000001))
                {
                    newValue = numericDoubleInput;
                }
            }

            return newValue;
        }

        public static object Replace(object originalValue, string selectedReplaceOptionName, object newValue, object oldValue)
        {
            object retVal = originalValue;

            if (selectedReplaceOptionName == NorrorelReplaceDialogOption.ReplaceWith.Name)
            {
                retVal = newValue;
            }
            else if (selectedReplaceOptionName == NorrorelReplaceDialogOption.ReplaceValueWith.Name)
            {
                // With boxed values this is a value comparison, so two equal boxed numbers
                // from different sources match. Two nulls also count as a match.
                if (object.Equals(oldValue, originalValue))
                {
                    retVal = newValue;
                }
            }

            return retVal;
        }

        public static DateTime? Replace(DateTime? originalValue, string selectedReplaceOptionName, DateTime? newValue, DateTime? oldValue)
        {
            DateTime? retVal = originalValue;

            if (selectedReplaceOptionName == NorrorelReplaceDialogOption.ReplaceWith.Name)
            {
                retVal = newValue;
            }
            else if (selectedReplaceOptionName == NorrorelReplaceDialogOption.ReplaceValueWith.Name)
            {
                // DateTime? equality is exact to the tick, so a cell that differs from the old
                // value by a fraction of a second is left unchanged; two nulls match.
                if (oldValue == originalValue)
                {
                    retVal = newValue;
                }
            }

            return retVal;
        }

        /// <summary>
        /// String == compares contents and is case-sensitive, so an old value of "abc" does not
        /// match a cell holding "ABC"; in that test a null old value equals only a null cell.
        /// </summary>
        public static string Replace(string originalValue, string selectedReplaceOptionName, string newValue, string oldValue)
        {
            string retVal = originalValue;

            if (selectedReplaceOptionName == NorrorelReplaceDialogOption.ReplaceWith.Name)
            {
                retVal = newValue;
            }
            else if (selectedReplaceOptionName == NorrorelReplaceDialogOption.ReplaceValueWith.Name)
            {
                // When both old and new are empty, every empty cell is set to the new empty value.
                if (oldValue == originalValue || (oldValue.IsNullOrEmpty() && newValue.IsNullOrEmpty() && originalValue.IsNullOrEmpty()))
                {
                    retVal = newValue;
                }
            }

            return retVal;
        }

        public static MultiLanguageText Replace(MultiLanguageText originalValue, string selectedReplaceOptionName, MultiLanguageText newValue, MultiLanguageText oldValue)
        {
            MultiLanguageText retVal = originalValue;
            // Swapping a null new value for a fresh instance means neither option can write null
            // into the cell.
            newValue ??= new();

            if (selectedReplaceOptionName == NorrorelReplaceDialogOption.ReplaceWith.Name)
            {
                retVal = newValue;
            }
            else if (selectedReplaceOptionName == NorrorelReplaceDialogOption.ReplaceValueWith.Name)
            {
                // The first test is reference equality unless MultiLanguageText defines its own ==
                // operator; the other two tests let a null and an IsEmpty() instance match each
                // other in either order.
                if (oldValue == originalValue ||
                    (oldValue != null && oldValue.IsEmpty() && originalValue == null) ||
                    (originalValue != null && originalValue.IsEmpty() && oldValue == null))
                {
                    retVal = newValue;
                }
            }

            return retVal;
        }
    }
}
