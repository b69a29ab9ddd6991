/*
 * Holds the per-site materials detail grid for a multiblend view: the rows, the grid context, and
 * a site filter that the grid can apply. InitializeDetail hands in the row collection and marks
 * the view model initialized, and Clear empties it again. Picking a site replaces SiteFilter, and
 * picking a dimension only records its id. Subclasses supply the grid context, which is built once
 * in OnInitialized, and handle edits to global material constraints.
 */
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.MaterialsDetailPerSite;

/// <summary>
/// Subclasses choose the row type and collection type, and implement the three abstract members at
/// the end of the class.
/// </summary>
public abstract class MultiblendMaterialsDetailPerSiteViewModelBase<TRow, TCollection> : ViewModelBase, IMultiblendMaterialsDetailPerSiteViewModelBase<TRow, TCollection>
	where TRow : class, IMaterialsDetailPerSiteRow, new()
	where TCollection : NorrorelObservableCollection<TRow>
{
	/// <summary>
	/// Set only by InitializeDetail and Clear, so it tells whether MaterialsDetailRows currently
	/// holds a collection handed in by the caller.
	/// </summary>
	private bool _initialized;
	/// <summary>
	/// Holds -1 when no site is selected, and OnAfterSiteFilterSelected then builds a filter with
	/// no fields.
	/// </summary>
	private int _formulaSiteIdForFilter;
	private int _dimensionIdForFilter;
	private TCollection _materialsDetailRows;
	private INorrorelGridContext _materialsDetailContext;
	private NorrorelFilter<TRow> _siteFilter;

	public MultiblendMaterialsDetailPerSiteViewModelBase()
	{
		// Both ids start at -1, the value that OnAfterSiteFilterSelected treats as no site
		// selected.
		PerSiteToken = BestmixToken.Navigation_DetailPerSite;
		FormulaSiteIdForFilter = -1;
		DimensionIdForFilter = -1;
	}

	public override NorrorelTranslateToken DisplayToken => PerSiteToken;

	public bool Initialized
	{
		get
		{
			return _initialized;
		}

		private set
		{
			if (_initialized == value)
			{
				return;
			}
			_initialized = value;
			OnPropertyChanged(e: new PropertyChangedEventArgs(nameof(Initialized)));
		}
	}

	public NorrorelTranslateToken PerSiteToken { get; }

	public int FormulaSiteIdForFilter
	{
		get
		{
			return _formulaSiteIdForFilter;
		}

		set
		{
			if (_formulaSiteIdForFilter == value)
			{
				return;
			}
			_formulaSiteIdForFilter = value;
			OnPropertyChanged(e: new PropertyChangedEventArgs(nameof(FormulaSiteIdForFilter)));
		}
	}

	public int DimensionIdForFilter
	{
		get
		{
			return _dimensionIdForFilter;
		}

		set
		{
			if (_dimensionIdForFilter == value)
			{
				return;
			}
			_dimensionIdForFilter = value;
			OnPropertyChanged(e: new PropertyChangedEventArgs(nameof(DimensionIdForFilter)));
		}
	}

	public TCollection MaterialsDetailRows
	{
		get
		{
			return _materialsDetailRows;
		}

		private set
		{
			if (Equals(_materialsDetailRows, value))
			{
				return;
			}
			_materialsDetailRows = value;
			OnPropertyChanged(e: new PropertyChangedEventArgs(nameof(MaterialsDetailRows)));
		}
	}

	public INorrorelGridContext MaterialsDetailContext
	{
		get
		{
			return _materialsDetailContext;
		}

		private set
		{
			if (Equals(_materialsDetailContext, value))
			{
				return;
			}
			_materialsDetailContext = value;
			OnPropertyChanged(e: new PropertyChangedEventArgs(nameof(MaterialsDetailContext)));
		}
	}

	public NorrorelFilter<TRow> SiteFilter
	{
		get
		{
			return _siteFilter;
		}

		set
		{
			if (Equals(_siteFilter, value))
			{
				return;
			}
			_siteFilter = value;
			OnPropertyChanged(e: new PropertyChangedEventArgs(nameof(SiteFilter)));
		}
	}

	public override async Task OnInitialized()
	{
		await base.OnInitialized();
		// The grid context is built after base initialization and is not rebuilt anywhere else in
		// this class.
		MaterialsDetailContext = CreateMaterialDetailsContext();
	}

	/// <summary>
	/// The guard is needed because MaterialsDetailRows stays null until InitializeDetail first
	/// runs. Clear empties the same collection instance the caller passed in rather than dropping
	/// the reference, so the caller's collection is emptied too.
	/// </summary>
	public void Clear()
	{
		if (Initialized)
		{
			MaterialsDetailRows.Clear();
		}
		Initialized = false;
	}

	/// <summary>
	/// Sets VisualPreviousSolutionConsumption to null on every row through ClearSensitivity. It
	/// does nothing when no rows have been handed in yet.
	/// </summary>
	public void ClearAllSensitivity()
	{
		MaterialsDetailRows?.ForEach(ClearSensitivity);
	}

	/// <summary>
	/// Removes the previous solution shown on every row (before solving again).
	/// </summary>
	public void ClearPreviousSolution()
	{
		MaterialsDetailRows?.ForEach(row => row.VisualPreviousSolutionConsumption = null);
	}

	protected static void ClearSensitivity(TRow row)
	{
		row.VisualPreviousSolutionConsumption = null;
	}

	/// <summary>
	/// Stores the caller's collection by reference and finishes synchronously.
	/// </summary>
	public Task InitializeDetail(TCollection detailRows)
	{
		MaterialsDetailRows = detailRows;
		Initialized = true;
		return Task.CompletedTask;
	}

	/// <summary>
	/// Builds a fresh filter on each call. For example, a selectedSiteId of 3 gives a filter on
	/// SiteId equal to 3, while -1 gives an empty filter that applies no site restriction.
	/// </summary>
	public virtual Task OnAfterSiteFilterSelected(int selectedSiteId)
	{
		FormulaSiteIdForFilter = selectedSiteId;
		var newSiteFilter = new NorrorelFilter<TRow>();
		if (FormulaSiteIdForFilter != -1)
		{
			newSiteFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.SiteId, NorrorelFilterOperator.EqualTo, FormulaSiteIdForFilter);
		}
		SiteFilter = newSiteFilter;

		return Task.CompletedTask;
	}

	/// <summary>
	/// Only records the id; this class attaches no filter or grid rebuild to it.
	/// </summary>
	public virtual Task OnAfterDimensionFilterSelected(int selectedDimensionId)
	{
		DimensionIdForFilter = selectedDimensionId;
		return Task.CompletedTask;
	}

	/// <summary>
	/// Reads the row behind the cell and passes its visual minimum, maximum and consumption to the
	/// shared restrictions decorator.
	/// </summary>
	protected virtual NorrorelGridCellDecoration MaterialRestrictionsDecorator(RowCellValue x, string fieldName)
	{
		var rowObj = (TRow)x.CurrentRow;
		var minimum = rowObj.VisualMinimum;
		var maximum = rowObj.VisualMaximum;
		double? currentValue = null;
		// The composition-defined bounds are always null here, so only the row's own bounds reach
		// the decorator.
		double? compositionDefinedMinimum = null;
		double? compositionDefinedMaximum = null;
		var consumption = rowObj.VisualConsumption;
		var arg = new RestrictionsDecoratorArg(fieldName, minimum, maximum, compositionDefinedMinimum, compositionDefinedMaximum, consumption, rowObj);
		return CommonGridCellDecorators.RestrictionsDecorator(arg);
	}

	public abstract void OnGlobalMaterialConstraintValueChanged(string eventSourceName, string globalConstraintDomainKey);
	protected abstract NorrorelGridContext<TRow> CreateMaterialDetailsContext();
	protected abstract Task SetGlobalMaterialConstraintValue(string fieldName, RowCellValue arg);
}
