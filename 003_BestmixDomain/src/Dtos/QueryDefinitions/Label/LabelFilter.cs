/*
 * Top-level label filter persisted as a blob, wrapping a root LabelFilterGroup. The FilterGroup
 * setter skips unchanged values and notifies otherwise, and the explicit IFilter.FilterGroup
 * exposes the same group to generic code.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;

using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Label
{
	public class LabelFilter : BlobObject, IFilter
	{
		private LabelFilterGroup _filterGroup;

		/// <summary>
		/// Starts with an empty root group, while the other constructor stores whatever group it is
		/// given, null included.
		/// </summary>
		public LabelFilter() => FilterGroup = new LabelFilterGroup();

		public LabelFilter(LabelFilterGroup filterGroup)
		{
			FilterGroup = filterGroup;
		}

		[DatabaseField]
		[JsonProperty]
		public LabelFilterGroup FilterGroup
		{
			get => _filterGroup;
			set
			{
				if (Equals(_filterGroup, value)) return;
				_filterGroup = value;
				NotifyOfPropertyChange(nameof(IFilter.FilterGroup));
				NotifyOfPropertyChange();
			}
		}

		IFilterGroup IFilter.FilterGroup
		{
			get => FilterGroup;
			set
			{
				if (Equals(FilterGroup, value)) return;
				// Throws InvalidCastException for an IFilterGroup of another type; null passes.
				FilterGroup = (LabelFilterGroup)value;
				NotifyOfPropertyChange(nameof(IFilter.FilterGroup));
			}
		}
	}
}
