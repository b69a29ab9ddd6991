/*
 * Wraps a collection of code setting values in a blob object, serialized under "SV" and marked as
 * a database field.
 */
using System.Collections.Generic;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
    public class CodeSettingsDetails : BlobObject
    {
        private CodeSettingsValueCollection settingValues;
        
        public CodeSettingsDetails()
        {
            // Assigned through the setter so the collection exists after construction. The second
            // constructor chains here before filling it with AddRange.
            this.SettingValues = new CodeSettingsValueCollection();
        }

        public CodeSettingsDetails(IEnumerable<CodeSettingsValue> settingValues) 
            : this()
        {
            this.SettingValues.AddRange(settingValues);            
        }
        
        [JsonProperty("SV")]
        [DatabaseField]
        public CodeSettingsValueCollection SettingValues
        {
            get
            {
                return this.settingValues;
            }
            set
            {
                // Replacing the collection raises a notification; an assignment that Equals
                // matches is ignored.
                if (Equals(this.settingValues, value))
                {
                    return;
                }
                this.settingValues = value;
                this.NotifyOfPropertyChange("SettingValues");
            }
        }
    }
}
