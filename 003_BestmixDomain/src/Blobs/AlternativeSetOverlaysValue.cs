/*
 * Holds one alternative-set overlay entry as a blob value. The entry has an integer key, singular
 * and plural multi-language descriptions, an optional threshold with a named action, and an
 * allergen-highlight flag. Each setter returns early when the value is unchanged; otherwise it
 * raises notifications for the property and for every property derived from it, such as DomainKey
 * from Id. Both description texts are wired back to NotifyDescriptionChanged through their
 * NotifyParent hook, so edits inside a text surface as notifications on the display properties.
 * Both typed threshold-action properties read and write the one stored action name.
 */
#pragma warning disable IDE1006 // "Naming rules violation is in een compilatie upgraden als een waarschuwing."
using System;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Newtonsoft.Json;

#nullable enable

namespace Bestmix.Domain.Blobs
{
    public class AlternativeSetOverlaysValue : BlobValue, IHasThreshold
    {
        #region Private Members

        private int _id;
        private MultiLanguageText? _description;
        private MultiLanguageText? _pluralDescription;
        private double? _threshold;
        private string? _actionForThresholdName;
        private bool _fullAllergenHighlight;

        #endregion Private Members

        /// <summary>
        /// Starts both descriptions as text objects rather than null, so their NotifyParent hooks
        /// are wired by the setters and DescriptionOrNoDescription sees a text from the start.
        /// </summary>
        public AlternativeSetOverlaysValue()
        {
            Description = new MultiLanguageText();
            PluralDescription = new MultiLanguageText();
        }

        [DomainKeyField(1)]
        [JsonProperty("ID")]
        [DatabaseField]
        public int Id
        {
            get => _id;
            set
            {
                if (_id == value)
                {
                    return;
                }

                _id = value;
                // DomainKey is computed from Id, so listeners of the key must hear of the change
                // too.
                this.NotifyOfPropertyChange(nameof(DomainKey));
                this.NotifyOfPropertyChange(nameof(Id));
            }
        }

        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(Id);

        [JsonProperty("D")]
        [MaxLength(300)]
        [DatabaseField]
        public MultiLanguageText? Description
        {
            get
            {
                // The hook is re-attached on every read, so the text keeps reporting to this
                // instance even if its NotifyParent was overwritten elsewhere in the meantime.
                var description = _description;
                if (description != null)
                {
                    description.NotifyParent = NotifyDescriptionChanged;
                }
                return description;
            }
            set
            {
                if (_description == value)
                {
                    return;
                }

                _description = value;
                this.NotifyOfPropertyChange(nameof(DescriptionOrNoDescription));
                this.NotifyOfPropertyChange(nameof(Description));

                // Only a non-null text can carry the hook; a null assignment still reaches
                // NotifyDescriptionChanged below, so displays refresh.
                if (value != null)
                {
                    value.NotifyParent = NotifyDescriptionChanged;
                }

                // Also raises DisplayValue and DisplayToken, which depend on the description
                // content.
                NotifyDescriptionChanged();
            }
        }

        [JsonProperty("PD")]
        [MaxLength(300)]
        [DatabaseField]
        public MultiLanguageText? PluralDescription
        {
            get
            {
                var pluralDescription = _pluralDescription;
                if (pluralDescription != null)
                {
                    pluralDescription.NotifyParent = NotifyDescriptionChanged;
                }
                return pluralDescription;
            }
            set
            {
                if (_pluralDescription == value)
                {
                    return;
                }

                // DescriptionOrNoDescription is not raised directly here, but
                // NotifyDescriptionChanged below raises it along with Description, so a plural
                // change also refreshes the singular displays.
                _pluralDescription = value;
                this.NotifyOfPropertyChange(nameof(PluralDescription));

                if (value != null)
                {
                    value.NotifyParent = NotifyDescriptionChanged;
                }

                NotifyDescriptionChanged();
            }
        }

        #region IHasThreshold Members

        [DatabaseField]
        [JsonProperty("T")]
        public double? Threshold
        {
            get => _threshold;
            set
            {
                // The nullables are boxed and compared, so two nulls count as equal while null
                // versus 0 counts as a change and notifies.
                if (double.Equals(_threshold, value))
                {
                    return;
                }

                _threshold = value;
                this.NotifyOfPropertyChange(nameof(IsThresholdNull));
                this.NotifyOfPropertyChange(nameof(Threshold));
            }
        }

        /// <summary>
        /// Has no field of its own, which is why the Threshold setter notifies it.
        /// </summary>
        [JsonIgnore]
        public bool IsThresholdNull => !Threshold.HasValue;

        [DatabaseField]
        [JsonProperty("AFT")]
        public string? ActionForThresholdName
        {
            get => _actionForThresholdName;
            set
            {
                // Ordinal comparison, so names that differ only in case count as a change.
                if (string.Equals(_actionForThresholdName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _actionForThresholdName = value;
                // Both typed views decode this same name, so both are notified whenever it
                // changes.
                this.NotifyOfPropertyChange(nameof(ActionForIngredientThreshold));
                this.NotifyOfPropertyChange(nameof(ActionForCategoryThreshold));
                this.NotifyOfPropertyChange(nameof(ActionForThresholdName));
            }
        }

        /// <summary>
        /// Shares ActionForThresholdName with ActionForCategoryThreshold, so setting this view also
        /// replaces the name that the category view decodes.
        /// </summary>
        [JsonIgnore]
        public DeclarationIngredientActionForThreshold ActionForIngredientThreshold
        {
            get => NorrorelEnum.GetByName<DeclarationIngredientActionForThreshold>(ActionForThresholdName);
            set
            {
                // Compares against the decoded current value rather than the raw name.
                if (Equals(ActionForIngredientThreshold, value))
                {
                    return;
                }

                // Clearing the view with null stores a null name.
                ActionForThresholdName = value?.Name;
                this.NotifyOfPropertyChange(nameof(ActionForIngredientThreshold));
            }
        }

        [JsonIgnore]
        public DeclarationCategoryActionForThreshold ActionForCategoryThreshold
        {
            get => NorrorelEnum.GetByName<DeclarationCategoryActionForThreshold>(ActionForThresholdName);
            set
            {
                if (Equals(ActionForCategoryThreshold, value))
                {
                    return;
                }

                ActionForThresholdName = value?.Name;
                this.NotifyOfPropertyChange(nameof(ActionForCategoryThreshold));
            }
        }

        #endregion IHasThreshold Members

        /// <summary>
        /// Passes the description text on, or null when there is no description, to the
        /// DescriptionOrNoDescription extension, which picks the text to show.
        /// </summary>
        [JsonIgnore]
        public string DescriptionOrNoDescription => (Description?.Text).DescriptionOrNoDescription();

        /// <summary>
        /// Called by both description setters and by each text's NotifyParent hook when its content
        /// changes; derived types can override it to raise further notifications.
        /// </summary>
        protected virtual void NotifyDescriptionChanged()
        {
            this.NotifyOfPropertyChange(nameof(Description));
            this.NotifyOfPropertyChange(nameof(DisplayValue));
            this.NotifyOfPropertyChange(nameof(DisplayToken));
            this.NotifyOfPropertyChange(nameof(DescriptionOrNoDescription));
        }

        /// <summary>
        /// Has no derived properties, so only its own notification is raised.
        /// </summary>
        [DatabaseField]
        [JsonProperty("FAH")]
        public bool FullAllergenHighlight
        {
            get => _fullAllergenHighlight;
            set
            {
                if (_fullAllergenHighlight == value)
                {
                    return;
                }

                _fullAllergenHighlight = value;
                this.NotifyOfPropertyChange(nameof(FullAllergenHighlight));
            }
        }

    }
}
