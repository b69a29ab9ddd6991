/*
 * Records one audited change to a recipe parameter field, holding the old and new values as
 * strings. It raises change notifications through the OverwritableObjectWithListObjects base so
 * bound views can refresh. Each setter returns early when the value is unchanged, so assigning the
 * same value raises no notification.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.AuditTrail.Records.Recipe
{
	public class AuditRecipeParameterChange : OverwritableObjectWithListObjects
	{
        private int _ParameterId;
        private int? _DimensionId;
        private string _FieldName;
        private string _OldValue;
        private string _NewValue;

		/// <summary>
		/// Also raises a notification for Parameter, because that property is looked up from
		/// ParameterId and would otherwise show a stale parameter after the id changes.
		/// </summary>
		public int ParameterId
        {
            get => _ParameterId;
            set
            {
                if (_ParameterId == value) return;
                _ParameterId = value;
                NotifyOfPropertyChange(nameof(Parameter));
                NotifyOfPropertyChange(nameof(ParameterId));
            }
        }
        public int? DimensionId
        {
            get => _DimensionId;
            set
            {
                if (_DimensionId == value) return;
                _DimensionId = value;
                NotifyOfPropertyChange(nameof(DimensionId));
            }
        }
        public string FieldName
        {
            get => _FieldName;
            set
            {
                if (_FieldName == value) return;
                _FieldName = value;
                NotifyOfPropertyChange(nameof(FieldName));
            }
        }
        public string OldValue
        {
            get => _OldValue;
            set
            {
                if (_OldValue == value) return;
                _OldValue = value;
                NotifyOfPropertyChange(nameof(OldValue));
            }
        }
        public string NewValue
        {
            get => _NewValue;
            set
            {
                if (_NewValue == value) return;
                _NewValue = value;
                NotifyOfPropertyChange(nameof(NewValue));
            }
        }
        /// <summary>
        /// Excluded from JSON so only ParameterId is serialized; the parameter object is resolved
        /// from the id on each read.
        /// </summary>
        [JsonIgnore]
        public ListParameter Parameter => GetListObject<ListParameter>(ParameterId, true);
    }
}
