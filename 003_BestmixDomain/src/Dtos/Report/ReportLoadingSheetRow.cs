/*
 * Holds one row of a loading-sheet report as a BlobValue: a material identified by id plus domain
 * type name, a step index, a dry-matter step index, a concentrate flag and an optional numeric
 * value. The first five properties form the DomainKey, so each of their setters raises a change
 * for DomainKey as well as for itself. Value is payload only and is outside the key.
 * MaterialTypedId is rebuilt from the two stored material parts on every read and is excluded from
 * JSON.
 */
using System;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Report;

public class ReportLoadingSheetRow : BlobValue
{
	private int _materialId;
	private string _materialTypeName;
	private int _stepIndex;
	private bool _isConcentrate;
	private int _dryMatterStepIndex;
	private double? _value;

	/// <summary>
	/// Leaves every field at its default. The other constructors assign through the property
	/// setters, so they raise change notifications.
	/// </summary>
	public ReportLoadingSheetRow()
	{
	}

	[JsonIgnore]
	public override string DomainKey => CreateDomainKey(MaterialId, MaterialTypeName, StepIndex, DryMatterStepIndex, IsConcentrate);

	/// <summary>
	/// With this overload DryMatterStepIndex keeps its default of 0, and that 0 still goes into the
	/// DomainKey.
	/// </summary>
	public ReportLoadingSheetRow(NorrorelTypedId materialTypedId, int stepIndex, bool isConcentrate)
	{
		MaterialId = materialTypedId.Id;
		MaterialTypeName = materialTypedId.DomainTypeName;
		StepIndex = stepIndex;
		IsConcentrate = isConcentrate;
	}

	public ReportLoadingSheetRow(NorrorelTypedId materialTypedId, int stepIndex, int dryMatterStepIndex, bool isConcentrate)
	{
		MaterialId = materialTypedId.Id;
		MaterialTypeName = materialTypedId.DomainTypeName;
		StepIndex = stepIndex;
		DryMatterStepIndex = dryMatterStepIndex;
		IsConcentrate = isConcentrate;
	}

	[DomainKeyField(1)]
	public int MaterialId
	{
		get => _materialId;
		set
		{
			if (_materialId == value) return;
			_materialId = value;
			NotifyOfPropertyChange(nameof(DomainKey));
			NotifyOfPropertyChange(nameof(MaterialTypedId));
			NotifyOfPropertyChange(nameof(MaterialId));
		}
	}

	[DomainKeyField(2)]
	public string MaterialTypeName
	{
		get => _materialTypeName;
		set
		{
			// The comparison ignores case, so assigning "abc" over a stored "ABC" returns early,
			// keeps the old casing and raises no change.
			if (string.Equals(_materialTypeName, value, StringComparison.OrdinalIgnoreCase)) return;
			_materialTypeName = value;
			NotifyOfPropertyChange(nameof(DomainKey));
			NotifyOfPropertyChange(nameof(MaterialTypedId));
			NotifyOfPropertyChange(nameof(MaterialTypeName));
		}
	}

	[JsonIgnore]
	public NorrorelTypedId MaterialTypedId => NorrorelTypedId.Create(MaterialTypeName, MaterialId);

	[DomainKeyField(3)]
	public int StepIndex
	{
		get => _stepIndex;
		set
		{
			if (_stepIndex == value) return;
			_stepIndex = value;
			NotifyOfPropertyChange(nameof(DomainKey));
			NotifyOfPropertyChange(nameof(StepIndex));
		}
	}

	[DomainKeyField(4)]
	public int DryMatterStepIndex
	{
		get => _dryMatterStepIndex;
		set
		{
			if (_dryMatterStepIndex == value) return;
			_dryMatterStepIndex = value;
			NotifyOfPropertyChange(nameof(DomainKey));
			NotifyOfPropertyChange(nameof(DryMatterStepIndex));
		}
	}

	[DomainKeyField(5)]
	public bool IsConcentrate
	{
		get => _isConcentrate;
		set
		{
			if (_isConcentrate == value) return;
			_isConcentrate = value;
			NotifyOfPropertyChange(nameof(DomainKey));
			NotifyOfPropertyChange(nameof(IsConcentrate));
		}
	}

	public double? Value
	{
		get => _value;
		set
		{
			// Nullable Equals treats two nulls as equal, so setting null over null raises nothing.
			if (_value.Equals(value)) return;
			_value = value;
			NotifyOfPropertyChange();
		}
	}
}
