/*
 * Holds an enzyme model as a list entry. It has a subtype name, ids for a preview ingredient, an
 * activity nutrient, a phytate nutrient and a unit system, and a phytate maximum use. Id setters
 * notify the id and, where one exists, the lookup that resolves it on each read. The domain key
 * combines Code with the subtype name, so the subtype setter also notifies DomainKey.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.ListObjects
{
    public sealed class ListEnzymeModel : ListObjectWithCodeDescFolder<EnzymeModel>, IHasDomainSubType<BestmixEnzymeModelType>, IPermissionNoneAllowed {

[JsonIgnore]
        public override string DomainKey {
            // Two models that share a Code but differ in subtype name get keys built from
            // different inputs.
            get { return CreateDomainKey(Code, DomainSubTypeName); }
        }
[JsonIgnore]
        public override string SecurityKey {
            get { return CreateSecurityKey(FolderId); }
        }
        private int? _PreviewIngredientId;
        public int? PreviewIngredientId
        {
            get { return _PreviewIngredientId; }
            set
            {
                // With int?, a change from 3 to null stores and notifies, while null to null
                // returns early.
                if (_PreviewIngredientId == value)
                    return;

                _PreviewIngredientId = value;
                NotifyOfPropertyChange(nameof(this.PreviewIngredient));
                NotifyOfPropertyChange(nameof(this.PreviewIngredientId));
            }
        }
        [JsonIgnore]
        public ListIngredient PreviewIngredient
        {
            get { return GetListObject<ListIngredient>(PreviewIngredientId); }
        }
        private int? _ActivityNutrientId;
        public int? ActivityNutrientId
        {
            get { return _ActivityNutrientId; }
            set
            {
                if (_ActivityNutrientId == value)
                    return;

                _ActivityNutrientId = value;
                NotifyOfPropertyChange(nameof(this.ActivityNutrient));
                NotifyOfPropertyChange(nameof(this.ActivityNutrientId));
            }
        }
        [JsonIgnore]
        public ListNutrient ActivityNutrient
        {
            get { return GetListObject<ListNutrient>(ActivityNutrientId); }
        }
        private int? _UnitSystemId;
        public int? UnitSystemId
        {
            get { return _UnitSystemId; }
            set
            {
                if (_UnitSystemId == value)
                    return;

                // Only the id itself is notified because no lookup property in this class reads
                // UnitSystemId.
                _UnitSystemId = value;
                NotifyOfPropertyChange(nameof(this.UnitSystemId));
            }
        }
        private int? _PhytateNutrientId;
        public int? PhytateNutrientId
        {
            get { return _PhytateNutrientId; }
            set
            {
                if (_PhytateNutrientId == value)
                    return;

                _PhytateNutrientId = value;
                NotifyOfPropertyChange(nameof(this.PhytateNutrient));
                NotifyOfPropertyChange(nameof(this.PhytateNutrientId));
            }
        }
        [JsonIgnore]
        public ListNutrient PhytateNutrient
        {
            get { return GetListObject<ListNutrient>(PhytateNutrientId); }
        }
        private double? _PhytateMaximumUse;
        public double? PhytateMaximumUse
        {
            get { return _PhytateMaximumUse; }
            set
            {
                // Equality on double? is exact: 0.1 and 0.1000001 differ and notify, while null to
                // null returns early.
                if (_PhytateMaximumUse == value)
                    return;

                _PhytateMaximumUse = value;
                NotifyOfPropertyChange(nameof(this.PhytateMaximumUse));
            }
        }
        private string _DomainSubTypeName;
        public string DomainSubTypeName
        {
            get { return _DomainSubTypeName; }
            set
            {
                // Case-insensitive: changing "Abc" to "ABC" is ignored, leaving the stored name,
                // and so the DomainKey input, unchanged.
                if (string.Equals(_DomainSubTypeName, value, System.StringComparison.InvariantCultureIgnoreCase))
                    return;

                _DomainSubTypeName = value;
                // DomainKey is notified because it is built from this name.
                NotifyOfPropertyChange(nameof(this.DomainKey));
                NotifyOfPropertyChange(nameof(this.DomainSubType));
                NotifyOfPropertyChange(nameof(this.DomainSubTypeName));
            }
        }

        [JsonIgnore]
        public NorrorelDomainSubType DomainSubType
        {
            // Resolved from DomainSubTypeName on each read rather than stored.
            get { return NorrorelDomainSubType.GetByName(DomainSubTypeName); }
        }

    }
}
