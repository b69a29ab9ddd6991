/*
 * Stores an ingredient template's tab settings and intermediate screen settings. Both are
 * serialized under short JSON names and marked as database fields. The constructor starts both
 * collections empty, so readers do not get null unless a caller assigns null through a setter.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Newtonsoft.Json;
using Norrorel.Framework.Core;
using System;

namespace Bestmix.Domain.Blobs
{
    public class IngredientTemplateSettings : BlobObject
    {
        public IngredientTemplateSettings()
        {
            TabSettings = new TabSettingCollection();
            IntermediateScreenSettings = new FormPropertySettingCollection();
        }

        private TabSettingCollection tabSettings;
        [DatabaseField]
        [JsonProperty("TBS")]
        public TabSettingCollection TabSettings
        {
            get
            {
                return tabSettings;
            }
            set
            {
                // Object.Equals accepts null on either side, so assigning the instance already
                // held returns early without a notification.
                if (Object.Equals(tabSettings, value)) return;
                tabSettings = value;
                NotifyOfPropertyChange(nameof(TabSettings));
            }
        }

        private FormPropertySettingCollection intermediateScreenSettings;
        [DatabaseField]
        [JsonProperty("ISS")]
        public FormPropertySettingCollection IntermediateScreenSettings
        {
            get
            {
                return intermediateScreenSettings;
            }
            set
            {
                // Works like the TabSettings setter: the same instance or two nulls return early,
                // and any other value is stored and notified.
                if (Object.Equals(intermediateScreenSettings, value)) return;
                intermediateScreenSettings = value;
                NotifyOfPropertyChange(nameof(IntermediateScreenSettings));
            }
        }
    }
}
