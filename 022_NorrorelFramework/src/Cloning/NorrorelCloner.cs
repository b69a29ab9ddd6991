/*
 * Clones objects by one of three routes: the object's own ICloneable, a JSON round trip, or the
 * CloneExtensions factory. ICloneable is checked first. The JSON route is taken when the caller
 * asks for it or the global flag is set.
 */
using System;
using System.Linq;
using System.Reflection;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Tracking;
using CloneExtensions;
using Newtonsoft.Json;
using Norrorel.Framework.Extensions;

namespace Norrorel.Framework.Cloning;

public static class NorrorelCloner
{
    public static bool AlwaysCloneViaJsonSerialization { get; set; } = false;

    public static T CloneWithoutRelatedData<T>(this T obj, bool useJsonSerialization = false) where T : class, IHasRelatedData
    {
        // RelatedData is detached for the clone and then put back, so the copy has none while the
        // source keeps its own.
        var backup = obj.RelatedData;
        obj.RelatedData = null;
        var returnValue = Clone(obj, useJsonSerialization);
        obj.RelatedData = backup;
        return returnValue;
    }

    public static T? Clone<T>(this T? obj) where T : class
    {
        return Clone(obj,false);
    }

    public static T? Clone<T>(this T? obj, bool useJsonSerialization) where T : class
    {
        if (obj is null)
        {
            return default;
        } 
        
        if (obj is ICloneable)
        {
            using (new StopWatchTimer("Clone (ICloneable version) taken of '"+typeof(T).Name+"'",NorrorelTrackCategory.Timing))
            {
                return (T) ((obj as ICloneable).Clone());
            }
        }
        
        var objType = obj.GetType();
        if (useJsonSerialization || AlwaysCloneViaJsonSerialization)
        {
            return obj.ToJson().FromJson(objType) as T;
        }
        else
        {
            // The factory method is generic. When the runtime type is derived from T, it is
            // invoked by reflection with the runtime type, so the clone also copies the derived
            // members.
            if (typeof (T) != objType)
            {
                //if Actual type is derived from the 'typed' variable, clone the actual object 
                return (T) (_cloneMethod.MakeGenericMethod(new[] {objType}).Invoke(null, [obj]));
            }
            else
            {
                return CloneFactory.GetClone(obj);
            }
        }
    }

    private static readonly MethodInfo _cloneMethod = typeof(CloneFactory).GetMethod("GetClone");

}
