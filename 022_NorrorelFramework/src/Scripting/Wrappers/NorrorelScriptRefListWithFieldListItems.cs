/*
 * Lets scripts read the list values of items that carry an id and a code, looked up by item code
 * or id plus a value code. Setting SourceObject rebuilds a case-insensitive code-to-id map and an
 * id to value-code to list-value map. The Get overloads read through these maps and log each
 * lookup with a display form of the result. Both maps are created only in the SourceObject setter.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Scripting.Interfaces;

namespace Norrorel.Framework.Scripting.Wrappers;

[ComVisible(true)]
[EditorBrowsable(EditorBrowsableState.Never)]
public abstract class NorrorelScriptRefListWithFieldListItems<T> : NorrorelScriptObject, INorrorelScriptRefListWithFieldListItems
  where T : IHasId, IHasCode, IHasListValues
{
    protected NorrorelScriptRefListWithFieldListItems() : base()
    {
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public CaseInsensitiveDictionary<int> RefCodeToId { get; private set; }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public Dictionary<int, CaseInsensitiveDictionary<object>> IdAndCodeToValue { get; private set; }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public override object SourceObject
    {
        get => protSourceObject;

        set
        {
            protSourceObject = value;

            // Both maps are replaced on every assignment, so no entries from a previous source
            // remain.
            IdAndCodeToValue = new Dictionary<int, CaseInsensitiveDictionary<object>>();
            switch (protSourceObject)
            {
                case IEnumerable<IHasId> sourceListAsIHasCode:
                    {
                        // When T has an equation code, items are keyed by that code instead of
                        // their plain code.
                        if (typeof(IHasEquationCode).IsAssignableFrom(typeof(T)))
                        {
                            RefCodeToId = sourceListAsIHasCode.ToCaseInsensitiveDictionary(x => ((IHasEquationCode)x).EquationCode, x => x.Id);
                        }
                        else
                        {
                            RefCodeToId = sourceListAsIHasCode.ToCaseInsensitiveDictionary(x => ((IHasCode)x).Code, x => x.Id);
                        }
                        break;
                    }
                default:
                    {
                        // A source that is not a sequence of IHasId items gives an empty code map
                        // rather than null.
                        RefCodeToId = new CaseInsensitiveDictionary<int>();
                        break;
                    }
            }

            // This switch is independent of the first one, so a source that is not a sequence of
            // IHasListValues leaves the value map empty.
            switch (protSourceObject)
            {
                case IEnumerable<IHasListValues> sourceListAsINorrorelListItems:
                    {
                        sourceListAsINorrorelListItems
                            .ForEach
                            (
                                x =>
                                {
                                    // Items that share an id share one inner dictionary, and items
                                    // with null ListValues still get an empty entry.
                                    var valueContainer = IdAndCodeToValue.GetOrAddValueForKey(((IHasId)x).Id, () =>
                                    {
                                        return new CaseInsensitiveDictionary<object>();
                                    });
                                    x.ListValues?
                                        .ForEach(y =>
                                        {
                                            // Indexer assignment means that, for a duplicate value
                                            // code, the later value replaces the earlier one.
                                            valueContainer[y.Code] = y;
                                        });
                                }
                            );
                        break;
                    }
            }
        }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public object Get(string index, string subcode)
    {
        // Goes from code to id, then from id to its value map, then to the subcode; a missing
        // value map or subcode yields null through the null-conditional.
        var result = IdAndCodeToValue.GetValueForKey(RefCodeToId.GetValueForKey(index))?.GetValueForKey(subcode);
        AppendToOutputLog($"'{ScriptPropertyName}.Get({index},{subcode})' : '{FormatValue(result)}'");
        return result;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public object Get(int id, string subcode)
    {
        var result = IdAndCodeToValue.GetValueForKey(id)?.GetValueForKey(subcode);
        AppendToOutputLog($"'{ScriptPropertyName}.Get({id})' : '{FormatValue(result)}'");
        return result;
    }

    /// <summary>
    /// Logs multilingual text in the runtime language, whether the result is the text itself or a
    /// typed list value whose data type is multilingual; any other result is logged unchanged.
    /// </summary>
    private object FormatValue(object result)
    {
        switch (result)
        {
            case MultiLanguageText mlt:
                result = mlt.GetText(Runtime.LanguageId);
                break;

            case (ITypedListValue t) when t?.DataType == NorrorelDataType.MultiLanguageText:
                // A multilingual-typed value whose Value is not MultiLanguageText is logged as
                // null.
                result = (result as ITypedListValue)?.Value switch { MultiLanguageText mlt => mlt.GetText(Runtime.LanguageId), _ => null };
                break;
        }

        return result;
    }
}
