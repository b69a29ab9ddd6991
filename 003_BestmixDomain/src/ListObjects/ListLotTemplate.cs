/*
 * Holds a lot template list entry that is keyed by code and secured by folder. It has optional ids
 * for site, status, nutrient tolerance table, lot packaging and equation, plus a subtype name. The
 * equation and nutrient tolerance table are resolved from their ids on each read, so their setters
 * also notify the resolved properties. The site, status and packaging ids have no resolved
 * counterpart here and notify only themselves. HasCreatePermission reads the inherited Permission
 * flags.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Newtonsoft.Json;
using System;

namespace Bestmix.Domain.ListObjects
{
	public sealed class ListLotTemplate : ListObjectWithCodeDescFolder<LotTemplate>, IHasDomainSubType<BestmixLotSubType>, IPermissionNoneAllowed, ICanBeBlockedBySecurity
	{
		[JsonIgnore]
		public override string DomainKey => CreateDomainKey(Code);

		[JsonIgnore]
		public override string SecurityKey => CreateSecurityKey(FolderId);
		private int? _SiteId;

		public int? SiteId
		{
			get => _SiteId;
			set
			{
				// Nullable.Equals treats two nulls as equal, so setting null on an empty id raises
				// no notice.
				if (Nullable.Equals(_SiteId, value))
				{
					return;
				}

				_SiteId = value;
				NotifyOfPropertyChange(nameof(SiteId));
			}
		}
		private int? _StatusId;
		public int? StatusId
		{
			get => _StatusId;
			set
			{
				if (Nullable.Equals(_StatusId, value))
				{
					return;
				}

				_StatusId = value;
				NotifyOfPropertyChange(nameof(StatusId));
			}
		}
		private int? _NutrientToleranceTableId;
		public int? NutrientToleranceTableId
		{
			get => _NutrientToleranceTableId;
			set
			{
				if (Nullable.Equals(_NutrientToleranceTableId, value))
				{
					return;
				}

				_NutrientToleranceTableId = value;
				NotifyOfPropertyChange(nameof(NutrientToleranceTable));
				NotifyOfPropertyChange(nameof(NutrientToleranceTableId));
			}
		}
		private int? _LotPackagingId;
		public int? LotPackagingId
		{
			get => _LotPackagingId;
			set
			{
				if (Nullable.Equals(_LotPackagingId, value))
				{
					return;
				}

				_LotPackagingId = value;
				NotifyOfPropertyChange(nameof(LotPackagingId));
			}
		}
		private int? _EquationId;
		public int? EquationId
		{
			get => _EquationId;
			set
			{
				if (Nullable.Equals(_EquationId, value))
				{
					return;
				}

				_EquationId = value;
				NotifyOfPropertyChange(nameof(Equation));
				NotifyOfPropertyChange(nameof(EquationId));
			}
		}

		/// <summary>
		/// Looked up again on every read from the current EquationId, which may be null.
		/// </summary>
		[JsonIgnore]
		public ListEquation Equation => GetListObject<ListEquation>(EquationId);
		[JsonIgnore]
		public ListNutrientToleranceTable NutrientToleranceTable => GetListObject<ListNutrientToleranceTable>(NutrientToleranceTableId);
		[JsonIgnore]
		public NorrorelDomainSubType DomainSubType => NorrorelDomainSubType.GetByName(DomainSubTypeName);
		private string _DomainSubTypeName;

		public string DomainSubTypeName
		{
			get => _DomainSubTypeName;
			set
			{
				// A value that differs only in letter case is ignored and raises no notices.
				if (string.Equals(_DomainSubTypeName, value, StringComparison.InvariantCultureIgnoreCase))
				{
					return;
				}
				_DomainSubTypeName = value;
				NotifyOfPropertyChange(nameof(DomainSubType));
				NotifyOfPropertyChange(nameof(DomainSubTypeName));
			}
		}
		/// <summary>
		/// True whenever the Create flag is set, whatever other flags Permission also carries.
		/// </summary>
		[JsonIgnore]
		public bool HasCreatePermission => Permission.HasFlag(EntityPermission.Create);
	}
}
