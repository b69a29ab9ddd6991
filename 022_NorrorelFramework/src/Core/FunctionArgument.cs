/*
 * Carries one call argument or result as a set of optional typed slots: scalars, lists, domain
 * keys, an enum name, a JSON string and an in-process object. Any number of these slots may be
 * filled. Each With method fills one slot and returns the same instance, so callers chain them,
 * e.g. new FunctionArgument().WithInt(3).WithString("x"). Lists are copied into new lists, and
 * non-nullable inputs are widened to nullable element types so that one property serves both
 * overloads. Properties marked JsonIgnore stay out of the serialized form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Newtonsoft.Json;

namespace Norrorel.Framework.Core
{
    public class FunctionArgument
    {
        public FunctionArgument()
        {
        }

        public FunctionArgument WithInt(int? value)
        {
            Int = value;
            return this;
        }

        public FunctionArgument WithInt(int value)
        {
            Int = value;
            return this;
        }

        public FunctionArgument WithDouble(double? value)
        {
            Double = value;
            return this;
        }

        public FunctionArgument WithDouble(double value)
        {
            Double = value;
            return this;
        }

        public FunctionArgument WithBool(bool? value)
        {
            Bool = value;
            return this;
        }

        public FunctionArgument WithBool(bool value)
        {
            Bool = value;
            return this;
        }

        public FunctionArgument WithString(string value)
        {
            String = value;
            return this;
        }

        public FunctionArgument WithTypedId(NorrorelTypedId value)
        {
            TypedId = value;
            return this;
        }

        /// <summary>
        /// Copies the sequence into a new list, so later changes to the caller's collection do not
        /// reach IntList.
        /// </summary>
        public FunctionArgument WithIntList(IEnumerable<int?> list)
        {
            IntList = new List<int?>(list);
            return this;
        }

        /// <summary>
        /// Each int becomes an int? so it lands in the same nullable IntList as the overload above.
        /// </summary>
        public FunctionArgument WithIntList(IEnumerable<int> list)
        {
            IntList = new List<int?>(list.Select(x => (int?) x));
            return this;
        }

        public FunctionArgument WithDoubleList(IEnumerable<double?> list)
        {
            DoubleList = new List<double?>(list);
            return this;
        }

        public FunctionArgument WithDoubleList(IEnumerable<double> list)
        {
            DoubleList = new List<double?>(list.Select(x => (double?) x));
            return this;
        }

        public FunctionArgument WithBoolList(IEnumerable<bool?> list)
        {
            BoolList = new List<bool?>(list);
            return this;
        }

        public FunctionArgument WithBoolList(IEnumerable<bool> list)
        {
            BoolList = new List<bool?>(list.Select(x => (bool?) x));
            return this;
        }

        public FunctionArgument WithStringList(IEnumerable<string> list)
        {
            StringList = new List<string>(list);
            return this;
        }

        public FunctionArgument WithTypedIdList(IEnumerable<NorrorelTypedId> list)
        {
            TypedIdList = new List<NorrorelTypedId>(list);
            return this;
        }


        public FunctionArgument WithDomainKey(NorrorelDomainKey key)
        {
            DomainKey = key;
            return this;
        }
        /// <summary>
        /// The typed overload above assigns a NorrorelDomainKey to this string property, so that
        /// type must convert to string.
        /// </summary>
        public FunctionArgument WithDomainKey(string key)
        {
            DomainKey = key;
            return this;
        }
      
        /// <summary>
        /// Stores each key as its ToString() text, so the list holds the same string form that the
        /// string overload would receive.
        /// </summary>
        public FunctionArgument WithDomainKeyList(IEnumerable<NorrorelDomainKey> list)
        {
            DomainKeyList = new List<string>(list.Select(x => x.ToString()).ToList());
            return this;
        }

        public FunctionArgument WithDomainKeyList(IEnumerable<string> list)
        {
            DomainKeyList = new List<string>(list);
            return this;
        }

        /// <summary>
        /// Only the enum's Name is kept. A null enum sets EnumName to null rather than leaving the
        /// previous value.
        /// </summary>
        public FunctionArgument WithEnum(NorrorelEnum enumvalue)
        {
            EnumName = enumvalue?.Name;
            return this;
        }

        /// <summary>
        /// Serializes the value now through the ToJson extension, so later changes to the object
        /// are not reflected. A null value stores a null Json.
        /// </summary>
        public FunctionArgument WithJsonObject(object? value)
        {
            Json = value?.ToJson();
            return this;
        }

        /// <summary>
        /// The object is kept by reference. Because the property is JsonIgnore, the object is
        /// dropped whenever the argument is serialized, so it survives only while this instance is
        /// used directly.
        /// </summary>
        public FunctionArgument WithPassThroughObject(object value)
        {
            PassThroughObject = value;
            return this;
        }

        public int? Int { get; set; }
        public double? Double { get; set; }
        public bool? Bool { get; set; }
        public string? String { get; set; }
        public string? DomainKey { get; set; }
        public NorrorelTypedId? TypedId { get; set; }

        public List<int?>? IntList { get; set; }
        public List<double?>? DoubleList { get; set; }
        public List<bool?>? BoolList { get; set; }
        public List<string>? StringList { get; set; }
        public List<string>? DomainKeyList { get; set; }
        public List<NorrorelTypedId>? TypedIdList { get; set; }

        /// <summary>
        /// Built as a new list on every read, with null entries becoming 0. Returns null when
        /// IntList is null, and is not serialized.
        /// </summary>
        [JsonIgnore]
        public List<int>? IntListNonNullable => IntList?.Select(x => x.GetValueOrDefault()).ToList();
        [JsonIgnore]
        public List<double>? DoubleListNonNullable => DoubleList?.Select(x => x.GetValueOrDefault()).ToList();
        [JsonIgnore]
        public List<bool>? BoolListNonNullable => BoolList?.Select(x => x.GetValueOrDefault()).ToList();



        /// <summary>
        /// Holds the JSON text written by WithJsonObject. FunctionResponse.ResultTo reads it back.
        /// </summary>
        public string? Json { get; set; }

        public string? EnumName { get; set; }

        [JsonIgnore]
        public object? PassThroughObject { get; set; }

        public Dictionary<string, string?>? RelatedDomainObjects { get; set; }


    }
}
