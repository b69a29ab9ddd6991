/*
 * Base class for domain objects identified by a short code and carrying optional multi-language
 * description and extended-description texts. Each setter returns early when the value has not
 * changed. Otherwise it raises change notifications for the property itself and for the computed
 * properties that read it, such as DisplayValue and DescriptionText. The text objects get a
 * NotifyParent callback pointing back at this instance, so edits made inside a text raise
 * notifications here as well. DisplayValue joins the code with the description, or with the
 * extension's fallback when there is no description.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Newtonsoft.Json;

namespace Norrorel.Framework.DomainObjects
{
    public abstract class DomainObjectWithCodeDesc : DomainObject, IHasCode, IHasMultiLanguageDescriptions, IHasDescription, IHasExtendedDescription
    {
        private MultiLanguageText _description;
        private MultiLanguageText _extendedDescription;
        private string code;

        [DomainKeyField(1)]
        [RequiredField]
        [MaxLength(20)]
        [DatabaseField]
        [OverviewField(1)]
        [LookupEditField(1)]
        [ListviewField(1)]
        [AlwaysAvailableField]
        [FieldToken("Field_Code")]
        [ReportPropertyAttribute("Code")]
        [IncludeInAutogenerateCodePluginRequest("UID")]
        public virtual string Code
        {
            get { return code; }
            set
            {
                // Static string.Equals treats two nulls as equal and compares ordinally, so
                // assigning null over null, or the same characters again, raises no notifications.
                if (string.Equals(code, value))
                {
                    return;
                }

                code = value;
                // DisplayValue is built from Code, so bindings on it must refresh as well.
                NotifyOfPropertyChange("DisplayValue");
                NotifyOfPropertyChange("Code");
            }
        }

        [FieldToken("Field_Description")]
        [ReportPropertyAttribute("Description")]
        [DatabaseField]
        [MaxLength(100)]
        [AlwaysAvailableField]
        [RefMapIgnore]
        public virtual MultiLanguageText Description
        {
            get
            {
                MultiLanguageText description = this._description;
                if (description != null)
                {
                    // The callback is re-attached on every read, so whichever text object is
                    // handed out reports its own edits back to this instance.
                    description.NotifyParent = NotifyDescriptionChanged;
                }

                return description;
            }
            set
            {
                // When == reports the same value, the method returns before attaching the callback
                // or raising any notifications.
                if (_description == value)
                {
                    return;
                }

                _description = value;
                NotifyOfPropertyChange("DescriptionText");
                NotifyOfPropertyChange("DescriptionOrNoDescription");
                NotifyOfPropertyChange("DisplayValue");
                // The explicit interface member is notified under its full name so that bindings
                // made through IHasDescription also refresh.
                NotifyOfPropertyChange("Norrorel.Framework.DomainObjectInterfaces.IHasDescription.Description");
                NotifyOfPropertyChange("Description");

                if (value != null)
                {
                    value.NotifyParent = NotifyDescriptionChanged;
                }

                // Raises DisplayToken too, which the list above leaves out; names present in both
                // lists are raised twice.
                NotifyDescriptionChanged();
            }
        }

        [FieldToken("Field_ExtendedDescription")]
        [ReportPropertyAttribute("Extended description")]
        [DatabaseField]
        [MaxLength(200)]
        [AlwaysAvailableField]
        [RefMapIgnore]
        public virtual MultiLanguageText ExtendedDescription
        {
            get
            {
                MultiLanguageText extendedDescription = this._extendedDescription;
                if (extendedDescription != null)
                {
                    extendedDescription.NotifyParent = NotifyExtendedDescriptionChanged;
                }

                return extendedDescription;
            }
            set
            {
                if (_extendedDescription == value)
                {
                    return;
                }

                _extendedDescription = value;
                NotifyOfPropertyChange("ExtendedDescriptionText");
                NotifyOfPropertyChange("Norrorel.Framework.DomainObjectInterfaces.IHasExtendedDescription.ExtendedDescription");
                NotifyOfPropertyChange("ExtendedDescription");

                // Unlike Description, this setter attaches the callback but does not call
                // NotifyExtendedDescriptionChanged itself.
                if (value != null)
                {
                    value.NotifyParent = NotifyExtendedDescriptionChanged;
                }
            }
        }

        [JsonIgnore] [OverviewField(2)] [LookupEditField(2)] [FieldToken("Field_Description")]
        public string DescriptionText => Description?.Text;

        [JsonIgnore] [OverviewField(3)] [LookupEditField(3)] [FieldToken("Field_ExtendedDescription")]
        public string ExtendedDescriptionText => ExtendedDescription?.Text;

        [JsonIgnore]
        [ListviewField(2, ListViewFormatSetting.WithDash)]
        public virtual string DescriptionOrNoDescription => (Description?.Text).DescriptionOrNoDescription();

        /// <summary>
        /// Reached through NotifyParent when a description text changes, and from the Description
        /// setter; it is virtual so subclasses can raise extra property names.
        /// </summary>
        protected virtual void NotifyDescriptionChanged()
        {
            NotifyOfPropertyChange("Description");
            NotifyOfPropertyChange("DescriptionText");
            NotifyOfPropertyChange("DisplayValue");
            NotifyOfPropertyChange("DisplayToken");
            NotifyOfPropertyChange("DescriptionOrNoDescription");
        }

        protected virtual void NotifyExtendedDescriptionChanged()
        {
            NotifyOfPropertyChange("ExtendedDescription");
        }

        [JsonIgnore]
        public override string DisplayValue
        {
            // String concatenation treats null as empty, so Code "A1" with description "Main"
            // gives "A1 - Main" and a null Code gives " - Main".
            get { return Code + " - " + DescriptionOrNoDescription; }
        }

        /// <summary>
        /// The explicit interface members expose the same texts through the read-only
        /// IMultiLanguageTextRead view.
        /// </summary>
        [JsonIgnore] IMultiLanguageTextRead IHasDescription.Description => Description;
        [JsonIgnore] IMultiLanguageTextRead IHasExtendedDescription.ExtendedDescription => ExtendedDescription;
    }
}
