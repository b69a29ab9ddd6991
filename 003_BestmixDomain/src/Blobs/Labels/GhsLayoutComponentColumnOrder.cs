/*
 * Extends a layout column-order entry with an optional text id, which is resolved on demand into a
 * library list object; multi-select is never read-only.
 */
using Norrorel.Framework.Attributes;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;
using System;

namespace Bestmix.Domain.Blobs.Labels
{
	public sealed class GhsLayoutComponentColumnOrder : LayoutComponentColumnOrder
	{				
		private int? textId;

		public GhsLayoutComponentColumnOrder()
		{
		}

		[DatabaseField]
		public int? TextId
		{
			get { return this.textId;	}
			// Library is computed from TextId, so both change notices are raised; assigning an
			// equal value raises none.
			set { if (Nullable.Equals(this.textId, value)) { return; } this.textId = value; base.NotifyOfPropertyChange("Library"); base.NotifyOfPropertyChange("TextId"); }
		}

		[JsonIgnore]
		public ListLibrary Library
		{
			get { return this.GetListObject<ListLibrary>(this.TextId, true); }
		}

		[JsonIgnore]
		public bool IsMultiSelectReadOnly
        {
			get { return false; }
        }
	}
}
