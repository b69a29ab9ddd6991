/*
 * Packs an ICopyArgument so it can be serialized without knowing its concrete type. The object is
 * stored as JSON text and its runtime Type as a second JSON string, both written under short
 * property names. Reading CopyArgument rebuilds the object from these two strings.
 */
using System;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Newtonsoft.Json;

namespace Norrorel.Framework.Core
{
    public class GenericCopyArgument : CustomFunctionArgument
    {
        [JsonConstructor]
        public GenericCopyArgument()
        {
        }

        public GenericCopyArgument(ICopyArgument copyArgument, string copyArgumentTypeJson)
        {
            this.CopyArgument = copyArgument;
            this.CopyArgumentTypeJson = copyArgumentTypeJson;
        }


        public static GenericCopyArgument Create<TCopyArgument>(TCopyArgument copyArgument) where TCopyArgument : class, ICopyArgument
        {
            // The type is taken from the object itself, so a derived object passed through a
            // base-typed variable is rebuilt as its own type.
            return new GenericCopyArgument() { CopyArgument = copyArgument, CopyArgumentTypeJson = (copyArgument?.GetType() ?? typeof(TCopyArgument)).ToJson() };
        }
        /// <summary>
        /// Uses the caller's type JSON as given. Nothing checks that it describes the type of
        /// copyArgument.
        /// </summary>
        public static GenericCopyArgument Create<TCopyArgument>(TCopyArgument copyArgument, string copyArgumentTypeJson) where TCopyArgument : class, ICopyArgument
        {
            return new GenericCopyArgument() { CopyArgument = copyArgument, CopyArgumentTypeJson = copyArgumentTypeJson };
        }

        [JsonProperty("CATN")]
        public string CopyArgumentTypeJson { get; set; }
        
        [JsonIgnore]
        public Type CopyArgumentType => this.CopyArgumentTypeJson.FromJson<Type>();
        [JsonProperty("CAJ")]
        public string CopyArgumentJson { get; set; }
        
        
        /// <summary>
        /// Rebuilt from CopyArgumentJson on every read, so changes made to a returned object are
        /// not stored back. Returns null when the recorded type is missing or does not implement
        /// ICopyArgument, and does so before any deserialization.
        /// </summary>
        [JsonIgnore]
        public ICopyArgument CopyArgument
        {
            get
            {
                var copyArgumentType = CopyArgumentType;
                if (copyArgumentType == null || !typeof(ICopyArgument).IsAssignableFrom(copyArgumentType))
                    return null;
                return this.CopyArgumentJson.FromJson(copyArgumentType) as ICopyArgument;
            }
            protected set => this.CopyArgumentJson = value?.ToJson();
        }


    }
}
