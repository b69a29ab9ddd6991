using System;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.ListObjects
{
    /// <summary>
    /// List entry for a coefficient. It carries a unit, an equation code and an optional sequence.
    /// Several display strings are derived from the unit and are never serialized.
    /// </summary>
    [Serializable]
    public class ListCoefficient : ListObjectWithCodeDescFolder<Coefficient>, IHasEquationCode, IPermissionNoneAllowed, IHasDisplayValueWithUnit
    {
        /// <summary>
        /// Key value for addressing the ListObject. Returns a string concatenation of Code.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(Code);

        /// <summary>
        /// Key value for addressing privileges to one ListObject. From OverwritableObject. Returns FolderId.
        /// </summary>
        [JsonIgnore]
        public override string SecurityKey => CreateSecurityKey(FolderId);

        private int unitId;
        /// <summary>
        ///  Coefficient unit 
        /// </summary>
        public int UnitId
        {
            get => unitId;
            set
            {
                if (unitId == value)
                    return;
                // Every property derived from UnitId is notified here. Any new property computed
                // from Unit must be added to this list, or bound views will show stale text.
                unitId = value;
                NotifyOfPropertyChange("Unit");
                NotifyOfPropertyChange("UnitDescription");
                NotifyOfPropertyChange("UnitDescriptionOrNoDescription");
                NotifyOfPropertyChange("ListViewDisplayValue");
                NotifyOfPropertyChange("DisplayValueWithWeightBaseUnit");
                NotifyOfPropertyChange("UnitId");
            }
        }

        /// <summary>
        ///  Unit for coefficient
        /// </summary>
        [JsonIgnore]
        public ListUnit Unit => GetListObject<ListUnit>(UnitId, true);

        /// <summary>
        ///  Unit description for coefficient
        /// </summary>
        [JsonIgnore]
        public string UnitDescription => Unit.DescriptionText ?? "";

        /// <summary>
        ///  Unit description for coefficient
        /// </summary>
        [JsonIgnore]
        public string UnitDescriptionOrNoDescription => Unit.DescriptionOrNoDescription ?? "";



        /// <summary>
        /// Code identifying the linked equation 
        /// </summary>
        private string equationCode;

        public string EquationCode
        {
            get => equationCode;
            set
            {
                // Ordinal comparison means a change in letter case alone still counts as a change
                // and raises a notification.
                if (String.Equals(equationCode, value, StringComparison.Ordinal)) return;
                equationCode = value;
                NotifyOfPropertyChange("EquationCode");
            }
        }

        /// <summary>
        ///  The value to show in NavigationListViewModel. Overrides ListObject.DisplayValue.
        /// </summary>
        [JsonIgnore]
        public override string ListViewDisplayValue => Code + " - " + DescriptionOrNoDescription + " (" + Unit?.DescriptionOrNoDescription + ")";

        /// <summary>
        /// Null means no sequence is set. Setting null again is a no-op, because nullable == treats
        /// two nulls as equal.
        /// </summary>
        private int? sequence;

        public int? Sequence
        {
            get => sequence;
            set
            {
                if (sequence == value) return;
                sequence = value;
                NotifyOfPropertyChange("Sequence");
            }
        }

        /// <summary>
        /// Unlike ListViewDisplayValue, this dereferences Unit without ?., so the code assumes the
        /// unit lookup yields an object. Example: "X - kg".
        /// </summary>
        [JsonIgnore]
        public string DisplayValueWithWeightBaseUnit => DisplayValue + " - " + Unit.DescriptionOrNoDescription;
    }
}
