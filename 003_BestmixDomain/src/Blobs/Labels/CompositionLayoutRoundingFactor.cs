/*
 * Holds one rounding rule as a change-notifying, database-mapped object. The rule has a threshold
 * Value with a direction flag, a rounding factor, a rounding method stored by name, minimum and
 * maximum decimal counts and a display text. The identity key is built only from Sign and Value,
 * so two rules with the same direction and threshold get the same DomainKey whatever their other
 * settings. Each setter returns early on an unchanged value; otherwise it raises change events for
 * its property and for every derived property that reads it.
 */
using System;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Bestmix.Domain.NorrorelEnums;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs.Labels
{
    /// <summary>
    /// A cutoff for rounding of numbers - thus for example from 20 to 100, round to 5
    /// can denote: everything below 1 g would be round to 5 g
    /// </summary>

    public class CompositionLayoutRoundingFactor : OverwritableObject, IMetaModelObject, IHasDomainKey
    {
        public CompositionLayoutRoundingFactor()
        {
        }

        private bool isSmallerThan;
        private double value;

        /// <summary>
        /// Derived from IsSmallerThan and never serialized to JSON: true gives "&lt;" and false,
        /// the default, gives "&gt;=". It feeds DomainKey, which is why the IsSmallerThan setter
        /// announces both Sign and DomainKey.
        /// </summary>
        [JsonIgnore]
        public string Sign => IsSmallerThan ? "<" : ">=";

        [DatabaseField]
        public bool IsSmallerThan
        {
            get => isSmallerThan;
            set
            {
                if (isSmallerThan == value) return;

                isSmallerThan = value;
                NotifyOfPropertyChange("Sign");
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("IsSmallerThan");
            }
        }        

        [DatabaseField]
        public double Value
        {
            get => value;
            set
            {
                // This is an exact double comparison, so 0.1 + 0.2 and 0.3 count as different and
                // such a write still raises the DomainKey and Value events.
                if (this.value == value) { return; }

                this.value = value;
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("Value");
            }
        }

        private int minDecimals;

        /// <summary>
        /// Kept apart from MaxDecimals and outside DomainKey, so a change raises only its own
        /// event.
        /// </summary>
        [DatabaseField]
        public int MinDecimals
        {
            get => minDecimals;
            set
            {
                if (minDecimals == value) { return; }

                minDecimals = value;
                NotifyOfPropertyChange("MinDecimals");
            }
        }

        private int maxDecimals;

        [DatabaseField]
        public int MaxDecimals
        {
            get => maxDecimals;
            set
            {
                if (maxDecimals == value) { return; }

                maxDecimals = value;
                NotifyOfPropertyChange("MaxDecimals");
            }
        }

        private double roundingFactor;

        /// <summary>
        /// Gets or sets the rounding factor
        /// </summary>      

        [DatabaseField]
        public double RoundingFactor
        {
            get => roundingFactor;
            set
            {
                if (roundingFactor == value) { return; }

                roundingFactor = value;
                NotifyOfPropertyChange("RoundingFactor");
            }
        }

        /// <summary>
        /// The method is persisted as a name string, and RoundingMethodEnum resolves that name on
        /// every read rather than caching an instance.
        /// </summary>
        private string roundingMethod;

        /// <summary>
        /// Gets or sets the rounding method
        /// </summary>      

        [DatabaseField]
        public string RoundingMethod
        {
            get => roundingMethod;
            set
            {
                if (string.Equals(roundingMethod, value)) { return; }

                roundingMethod = value;
                NotifyOfPropertyChange("RoundingMethodEnum");
                NotifyOfPropertyChange("RoundingMethod");
            }
        }

        [JsonIgnore]
        public BestmixRoundingMethod RoundingMethodEnum
        {
            get => BestmixRoundingMethod.GetByName(RoundingMethod);
            set
            {
                // Compares against the method currently resolved from the stored name, so
                // assigning the method already stored returns early. Past this point the value
                // must be non-null, because its Name is read.
                if (object.Equals(RoundingMethodEnum, value)) { return; }

                RoundingMethod = value.Name;
                NotifyOfPropertyChange("RoundingMethodEnum");
            }
        }

        private MultiLanguageText _text;

        /// <summary>
        /// Gets or sets the text to display with number
        /// </summary>
        [DatabaseField]
        public MultiLanguageText Text
        {
            get => _text;
            set
            {
                if (_text == value) { return; }

                _text = value;
                NotifyOfPropertyChange("Text");
            }
        }

        /// <summary>
        /// The key depends only on Sign and Value. For example, IsSmallerThan true with Value 1
        /// gives CreateDomainKey("&lt;", 1) for any factor, method, decimals or text.
        /// </summary>
        [JsonIgnore]
        public string DomainKey => OverwritableObject.CreateDomainKey(Sign, Value);
    }
}
