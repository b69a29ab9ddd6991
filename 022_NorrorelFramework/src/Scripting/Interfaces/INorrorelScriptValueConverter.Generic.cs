/*
 * Typed form of the value converter, converting a TProp property of a TParent on get and on set;
 * only ConvertGet makes the log callback optional.
 */
using System;

namespace Norrorel.Framework.Scripting.Interfaces
{
    public interface INorrorelScriptValueConverter<TParent, TProp> : INorrorelScriptValueConverter
    {
        TProp ConvertGet(TParent parent, string propname, TProp propvalue, Action<string> appendToOutputLog = null);
        TProp ConvertSet(TParent parent, string propname, TProp propvalue, Action<string> appendToOutputLog);
    }
}
