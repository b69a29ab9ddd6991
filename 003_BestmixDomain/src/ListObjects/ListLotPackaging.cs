/*
 * Holds a lot packaging list entry that is keyed by code and secured by folder, with a unit id and
 * an optional size. The unit is resolved from its id on each read. The unit description texts and
 * the list view text are built from it.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects;
using Newtonsoft.Json;
using System;

namespace Bestmix.Domain.ListObjects
{
	public class ListLotPackaging : ListObjectWithCodeDescFolder<LotPackaging>
	{
		[JsonIgnore]
		public override string DomainKey => CreateDomainKey(Code);

		[JsonIgnore]
		public override string SecurityKey => CreateSecurityKey(FolderId);

		private int _UnitId;

		public int UnitId
		{
			get => _UnitId;
			set
			{
				if (_UnitId == value)
				{
					return;
				}

				// Unit and every text built from it are computed from this id, so they are
				// notified along with it.
				_UnitId = value;
				NotifyOfPropertyChange(nameof(Unit));
				NotifyOfPropertyChange(nameof(UnitDescription));
				NotifyOfPropertyChange(nameof(UnitDescriptionOrNoDescription));
				NotifyOfPropertyChange(nameof(ListViewDisplayValue));
				NotifyOfPropertyChange(nameof(UnitId));
			}
		}

		[JsonIgnore]
		[FieldToken("Field_Unit")]
		public ListUnit Unit => GetListObject<ListUnit>(UnitId);

		[JsonIgnore]
		public string UnitDescription => Unit.DescriptionText ?? "";

		[JsonIgnore]
		public string UnitDescriptionOrNoDescription => Unit.DescriptionOrNoDescription ?? "";

		[JsonIgnore]
		public override string ListViewDisplayValue
		{
			get
			{
				// For example, code "B25", description "Bag" and unit "kg" give "B25 - Bag (kg)".
				return $"{Code} - {DescriptionOrNoDescription} ({UnitDescriptionOrNoDescription})";
			}
		}

		private double? _Size;
		public double? Size
		{
			get => _Size;
			set
			{
				// Nullable.Equals treats two nulls as equal, so clearing an already empty size
				// does nothing.
				if (Nullable.Equals(_Size, value))
				{
					return;
				}

				_Size = value;
				NotifyOfPropertyChange(nameof(Size));
			}
		}
	}
}
