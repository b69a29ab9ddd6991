/*
 * Base for converters that map a TProp property value on a TParent when a script reads it
 * (ConvertGet) or writes it (ConvertSet). The object-typed methods cast their arguments and
 * forward to the typed ones, so code holding only the non-generic interface can call any
 * converter.
 */
using System;
using Norrorel.Framework.Scripting.Helpers;
using Norrorel.Framework.Scripting.Interfaces;

namespace Norrorel.Framework.Scripting.Converters
{
    public abstract class NorrorelScriptValueConverter<TParent, TProp> : INorrorelScriptValueConverter<TParent, TProp>, INorrorelScriptValueConverter
    {
        public abstract TProp ConvertGet(TParent parent, string propname, TProp propvalue, Action<string> appendToOutputLog);
        public abstract TProp ConvertSet(TParent parent, string propname, TProp propvalue, Action<string> appendToOutputLog);

        public NorrorelScriptRuntime Runtime { get; set; }

        /// <summary>
        /// The casts throw InvalidCastException when parent or propvalue is not of the generic
        /// type, and a null propvalue passes only when TProp accepts null.
        /// </summary>
        public object ConvertGetObj(object parent, string propname, object propvalue, Action<string> appendToOutputLog)
        {
            return this.ConvertGet((TParent)parent, propname, (TProp)propvalue, appendToOutputLog);
        }

        public object ConvertSetObj(object parent, string propname, object propvalue, Action<string> appendToOutputLog)
        {
            return ConvertSet((TParent)parent, propname, (TProp)propvalue, appendToOutputLog);
        }

        /// <summary>
        /// Null unless a derived converter overrides it to return a type.
        /// </summary>
        public virtual Type DynamicPropertyTypeOverride => null;
    }
}
