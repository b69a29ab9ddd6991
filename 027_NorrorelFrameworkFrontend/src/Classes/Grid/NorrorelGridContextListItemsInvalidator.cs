/*
 * Specializes the invalidator for list objects, whose converter takes a SelectionValue<TList>
 * rather than a plain object. The base is given a null converter, and each constructor then
 * replaces it with an adapter that casts its argument and forwards to the typed converter.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes.Selection;
using Norrorel.Framework.ListObjects;
using System;
using System.Linq.Expressions;

namespace Norrorel.Framework.Frontend.Classes.Grid
{
    public class NorrorelGridContextListItemsInvalidator<TList> : NorrorelGridContextItemsInvalidator<TList> where TList : class, IListObject
    {
        public Func<SelectionValue<TList>, object>? InvalidListFieldConverter { get; set; }

        public NorrorelGridContextListItemsInvalidator(NorrorelTranslateToken invalidIndicationToken, NorrorelTranslateToken invalidColumnheaderToken, Expression<Func<TList, object>> fieldPath, Func<SelectionValue<TList>, object> converter) : base(invalidIndicationToken, invalidColumnheaderToken, fieldPath, null)
        {
            InvalidListFieldConverter = converter;
            // The lambda reads InvalidListFieldConverter on every call, so reassigning that
            // property later changes what the base converter does; an argument that is not a
            // SelectionValue<TList> throws InvalidCastException.
            InvalidFieldConverter = o => InvalidListFieldConverter((SelectionValue<TList>)o);
        }

        public NorrorelGridContextListItemsInvalidator(NorrorelTranslateToken invalidIndicationToken, NorrorelTranslateToken invalidColumnheaderToken, string fieldPath, Func<SelectionValue<TList>, object> converter) : base(invalidIndicationToken, invalidColumnheaderToken, fieldPath, null)
        {
            InvalidListFieldConverter = converter;
            InvalidFieldConverter = o => InvalidListFieldConverter((SelectionValue<TList>)o);
        }
    }
}
