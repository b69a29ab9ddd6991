/*
 * Holds the settings a grid context uses to flag invalid items: two translate tokens, one for the
 * indication and one for the column header, a field path string, and a converter applied to that
 * field's value. Both constructors fill the same four properties and differ only in how the path
 * arrives.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using PropertyChanged;
using System;
using System.Linq.Expressions;

namespace Norrorel.Framework.Frontend.Classes.Grid
{
    [AddINotifyPropertyChangedInterface]
    public class NorrorelGridContextItemsInvalidator<T> : INorrorelGridContextItemsInvalidator
    {
        public NorrorelGridContextItemsInvalidator(NorrorelTranslateToken invalidIndicationToken, NorrorelTranslateToken invalidColumnheaderToken, Expression<Func<T, object>> fieldPath, Func<object, object> converter)
        {
            InvalidIndicationToken = invalidIndicationToken;
            InvalidColumnheaderToken = invalidColumnheaderToken;
            // The expression is reduced to its path string here, so only the string form is kept
            // afterwards.
            CalculatedInvalidFieldPath = fieldPath.PropertyPath();
            InvalidFieldConverter = converter;
        }

        public NorrorelGridContextItemsInvalidator(NorrorelTranslateToken invalidIndicationToken, NorrorelTranslateToken invalidColumnheaderToken, string fieldPath, Func<object, object> converter)
        {
            InvalidIndicationToken = invalidIndicationToken;
            InvalidColumnheaderToken = invalidColumnheaderToken;
            CalculatedInvalidFieldPath = fieldPath;
            InvalidFieldConverter = converter;
        }

        public NorrorelTranslateToken? InvalidIndicationToken { get; set; }

        public NorrorelTranslateToken? InvalidColumnheaderToken { get; set; }

        public string? CalculatedInvalidFieldPath { get; set; }

        public Func<object, object>? InvalidFieldConverter { get; set; }
    }
}
