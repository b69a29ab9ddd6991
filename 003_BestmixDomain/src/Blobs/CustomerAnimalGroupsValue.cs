/*
 * Code-and-description blob value tied to a model animal group. DomainKey combines the inherited
 * Code with ModelAnimalGroupName, and the group is resolved by name on each read.
 */
using Norrorel.Framework;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Bestmix.Domain.NorrorelEnums;
using Newtonsoft.Json;
using System;

namespace Bestmix.Domain.Blobs
{
	public class CustomerAnimalGroupsValue : BlobValueWithCodeDesc
	{

        private string _modelAnimalGroupName;

		[JsonIgnore]
        public override string  DomainKey
        {
	        get {
			        // The key parts are Code and ModelAnimalGroupName, in that order. The setter
			        // below raises DomainKey whenever the name changes.
			        return CreateDomainKey(Code, ModelAnimalGroupName);			        
		        }	        
        }

        [JsonProperty(propertyName: "MAG")]
        [RequiredField]
        [DatabaseField]
        [DomainKeyField(2)]
        [EnumNameField("ModelAnimalGroup")]
        public string ModelAnimalGroupName
        {
            get
            {
	            return this._modelAnimalGroupName;
            }
	        set
	        {
                // An ordinal compare checks exact characters, so "pigs" and "Pigs" differ and
                // trigger the notifications. It accepts null on either side.
                if (String.Compare(this._modelAnimalGroupName, value, StringComparison.Ordinal) != 0)
		        {
			        this._modelAnimalGroupName = value;
			        NotifyOfPropertyChange( () => DomainKey );			        
			        NotifyOfPropertyChange( () => ModelAnimalGroup );
			        NotifyOfPropertyChange( () => ModelAnimalGroupName);			        
		        }
	        }
        }

        [JsonIgnore]
        public BestmixModelAnimalGroup ModelAnimalGroup
        {
	        get
	        {
		        return (BestmixModelAnimalGroup)BestmixModelAnimalGroup.GetByName(ModelAnimalGroupName);  
	        }
        }
        

        /// <summary>
        /// Returns the weergave value of the enum object.
        /// This is used to show the value to users in list etc.
        /// </summary>
        /// <returns>Value to show user.</returns>
        public override string  ToString()
        {
	        // Reads from the resolved group directly, so the name must match a known group for
	        // ToString to succeed.
	        return this.ModelAnimalGroup.DisplayValue;
        }
        
    }
}
