/*
 * Coefficient is a domain object keyed by its code and secured by its folder. It stores a unit id,
 * an equation code and an optional sequence. The Unit property and its two description strings are
 * computed from UnitId, so the UnitId setter announces all of them together. The descriptions fall
 * back to an empty string when no unit is found, so callers get an empty string rather than null.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.DomainObjects
{
	public sealed class Coefficient : DomainObjectWithCodeDescFolder, IHasEquationCode
	{
        #region fields

        int mUnitId;
        string mEquationCode;
        int? mSequence;

        #endregion

        #region constructors

        public Coefficient()
        {

        }

        #endregion

        #region properties

        [JsonIgnore]
        public override string DomainKey
        {
            get { return CreateDomainKey(Code); }
        }

        [JsonIgnore]
        public override string SecurityKey
        {
            get { return CreateSecurityKey(FolderId); }
        }

        [DatabaseField]
        [FieldToken("Field_Unit")]
        [ReadOnlyForExistingEntity]
        [RequiredField]
        [ProtectedField]
        [AlwaysAvailableField]
        public int UnitId
        {
            get { return mUnitId; }
            set
            {
                if (mUnitId == value)
                    return;

                mUnitId = value;
                // Unit, UnitDescription and UnitDescriptionOrNoDescription are all derived from
                // UnitId, so each is announced whenever the id changes.
                NotifyOfPropertyChange("Unit");
                NotifyOfPropertyChange("UnitDescription");
                NotifyOfPropertyChange("UnitDescriptionOrNoDescription");
                NotifyOfPropertyChange("UnitId");
            }
        }

        [JsonIgnore]
        [FieldToken("Field_Unit")]
        [OverviewField(10, new[] { "DescriptionOrNoDescription"})]
        [LookupEditField(10, new[] { "DescriptionOrNoDescription" })]
        public ListUnit? Unit
        {
            // Looked up from UnitId on every read rather than stored.
            get { return GetListObject<ListUnit>(UnitId, true); }
        }

        [JsonIgnore]
        public string UnitDescription
        {
            // Gives an empty string instead of null when the unit cannot be found or has no
            // description text.
            get { return this.Unit?.DescriptionText ?? ""; }
        }

        [JsonIgnore]
        public string UnitDescriptionOrNoDescription
        {
            get { return this.Unit?.DescriptionOrNoDescription ?? ""; }
        }

        [DatabaseField]
        [FieldToken("Field_EquationDisplayName")]
        [RequiredField]
        [MaxLength(255)]
        [AlwaysAvailableField]
        public string? EquationCode
        {
            get { return mEquationCode; }
            set
            {
                // Uses the default ordinal comparison, so a change in letter case still counts as
                // a change.
                if (string.Equals(mEquationCode, value))
                    return;

                mEquationCode = value;
                NotifyOfPropertyChange("EquationCode");
            }
        }

        [DatabaseField]
        [FieldToken("Field_Sequence")]
        [AlwaysAvailableField]
        public int? Sequence
        {
            get { return mSequence; }
            set
            {
                // Lifted nullable comparison: null against null counts as equal, and null against
                // 5 counts as a change.
                if (mSequence == value)
                    return;

                mSequence = value;
                NotifyOfPropertyChange("Sequence");
            }
        }

        #endregion
    }
}
