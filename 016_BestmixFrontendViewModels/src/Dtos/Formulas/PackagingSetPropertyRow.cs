/*
 * Holds one packaging property assignment: an id that the inherited list-object lookup resolves
 * into a ListPackagingProperty, plus a value and a display value. The security flag and the
 * automation id are both computed from that resolved object on every read. Because of this, the id
 * setter raises change notifications for them as well as for the object itself.
 */
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Helpers;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects.Packaging;
using Newtonsoft.Json;

namespace Bestmix.Frontend.ViewModels.Dtos.Formulas
{
    public class PackagingSetPropertyRow : OverwritableObjectWithListObjects, IHasAutomationId, ICanBeBlockedBySecurity
    {
        private int packagingPropertyId;
        private double? packagingPropertyValue;
        private double? packagingPropertyDisplayValue;

        /// <summary>
        /// Serialized under the short JSON name "PPId", so the C# property can be renamed without
        /// changing the JSON, but changing this name changes the JSON key.
        /// </summary>
        [ForeignKeyId("PackagingProperty", NorrorelForeignKeyDeleteAction.PreventDeleteOnForeignRecord)]
        [ProtectedField]
        [DomainKeyField(1)]
        [JsonProperty("PPId")]
        [RequiredField]
        public int PackagingPropertyId
        {
            get => packagingPropertyId;
            set
            {
                // Returning early on an unchanged id avoids raising notifications for all the
                // dependent properties.
                if (packagingPropertyId == value) return;
                
                packagingPropertyId = value;
                NotifyOfPropertyChange(() => PackagingProperty);
                NotifyOfPropertyChange(nameof(BlockedBySecurity));
                NotifyOfPropertyChange(nameof(AutomationId));
                NotifyOfPropertyChange(() => PackagingPropertyId);
            }
        }

        /// <summary>
        /// Not cached: each read repeats the lookup for the current id.
        /// </summary>
        public ListPackagingProperty PackagingProperty => GetListObject<ListPackagingProperty>(PackagingPropertyId);

        public double? PackagingPropertyValue
        {
            get => packagingPropertyValue;
            set
            {
                // Static Equals treats two nulls as equal, so clearing an already empty value
                // raises nothing.
                if (Equals(packagingPropertyValue, value)) return;

                packagingPropertyValue = value;
                NotifyOfPropertyChange(() => PackagingPropertyValue);
            }
        }

        public double? PackagingPropertyDisplayValue
        {
            get => packagingPropertyDisplayValue;
            set
            {
                if (Equals(packagingPropertyDisplayValue, value)) return;

                packagingPropertyDisplayValue = value;
                NotifyOfPropertyChange(() => PackagingPropertyDisplayValue);
            }
        }

        [JsonIgnore]
        public bool BlockedBySecurity
        {
            // When the id does not resolve to a list object the row is not treated as blocked,
            // matching AutomationId below, which guards the same lookup with ?.
            get => !(PackagingProperty?.HasReadPermission ?? true);
            set
            {
                // Writing back the value already computed is accepted silently, so a two-way
                // binding that echoes it does not fail; any other value throws.
                if (BlockedBySecurity == value) return;
                throw new System.NotSupportedException();
            }
        }

        /// <summary>
        /// When the id does not resolve, a null domain key is passed to the helper.
        /// </summary>
        [JsonIgnore]
        public string AutomationId => AutomationIdHelper.GetAutomationIdForDataRow(
            BestmixDomainType.PackagingProperty.Name, PackagingProperty?.DomainKey);
    }
}
