/*
 * Exposes stored application settings as typed properties, each reading and writing one entry that
 * Get returns for a BestmixApplicationSettingKey and treats as an ITypedValue. Getters cast the
 * entry's Value and fall back to a fixed default, or to null, when the entry or its value is
 * missing. Setters return early when the new value equals what the getter reports. Otherwise they
 * write straight into the entry and raise change notifications for the property and for any
 * property derived from it. Id properties are paired with read-only list objects resolved through
 * GetListObject, and name strings with objects resolved through GetByName. The maintenance
 * timeslot is stored in UTC and wrapped by local-time views.
 */
using System;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Helpers
{
	public partial class ApplicationSettings : OverwritableObjectWithListObjects, IHasFieldErrors
	{
		public bool UsePremix
		{
			// The null-conditional makes a missing entry and an entry with a null Value both read
			// as false. A stored Value that is not a boolean would make the cast throw
			// InvalidCastException.
			get => (bool?)((ITypedValue)Get(BestmixApplicationSettingKey.UsePremix))?.Value ?? default;
			set
			{
				// The comparison uses the getter's value, not the stored one. If the entry holds
				// null, the getter reports false, so assigning false returns here and the stored
				// null stays in place. The write below dereferences the entry without a null
				// check, so the key's entry must exist before anything other than the current
				// value is assigned.
				if (UsePremix == value)
					return;
				((ITypedValue)Get(BestmixApplicationSettingKey.UsePremix)).Value = value;
				NotifyOfPropertyChange(nameof(UsePremix));
			}
		}

		public bool UseApprovalRoles
		{
			get => (bool?)((ITypedValue)Get(BestmixApplicationSettingKey.UseApprovalRoles))?.Value ?? default;
			set
			{
				if (UseApprovalRoles == value)
					return;
				((ITypedValue)Get(BestmixApplicationSettingKey.UseApprovalRoles)).Value = value; 
				NotifyOfPropertyChange(nameof(UseApprovalRoles));
			}
		}

		public DateTime? TimeslotForMaintenanceFrom
		{
			// There is no fallback here, so an unset value reads as null. The local-time view
			// below adds its own default.
			get => (DateTime?)((ITypedValue)Get(BestmixApplicationSettingKey.TimeslotForMaintenanceFrom))?.Value;
			set
			{
				if (TimeslotForMaintenanceFrom == value)
					return;
				((ITypedValue)Get(BestmixApplicationSettingKey.TimeslotForMaintenanceFrom)).Value = value;
				// The dependent local-time property is notified before this one, so listeners
				// bound to either see the new stored value when they re-read.
				NotifyOfPropertyChange(nameof(TimeslotForMaintenanceFromLocalTime));
				NotifyOfPropertyChange(nameof(TimeslotForMaintenanceFrom));
			}
		}
		public DateTime? TimeslotForMaintenanceTill
		{
			get => (DateTime?)((ITypedValue)Get(BestmixApplicationSettingKey.TimeslotForMaintenanceTill))?.Value;
			set
			{
				if (TimeslotForMaintenanceTill == value)
					return;
				((ITypedValue)Get(BestmixApplicationSettingKey.TimeslotForMaintenanceTill)).Value = value;
				NotifyOfPropertyChange(nameof(TimeslotForMaintenanceTillLocalTime));
				NotifyOfPropertyChange(nameof(TimeslotForMaintenanceTill));
			}
		}

		[JsonIgnore]
		public DateTime? TimeslotForMaintenanceTillLocalTime
		{
			// When nothing is stored, the getter returns 06:00 local time on today's date.
			// DateTime.Now.Date is local midnight, and 6 hours is added to it. On any given day an
			// unset value therefore reads as that day's 06:00, and it moves forward as the date
			// changes.
			get => TimeslotForMaintenanceTill != null ? TimeslotForMaintenanceTill.Value.ToLocalTime() : DateTime.Now.Date.Add(new TimeSpan(06, 00, 00));
			set
			{
				// Because the getter substitutes the default, assigning exactly today's 06:00
				// while nothing is stored returns here, and TimeslotForMaintenanceTill stays null.
				if (TimeslotForMaintenanceTillLocalTime == value)
					return;

				// The getter never yields null, so assigning null always gets past the check above
				// and reaches value.Value, which throws InvalidOperationException. ToUniversalTime
				// treats a value with Kind Unspecified as local time. The Till setter already
				// notifies this property, so a second notification for it follows.
				TimeslotForMaintenanceTill = value.Value.ToUniversalTime();
				NotifyOfPropertyChange(nameof(TimeslotForMaintenanceTillLocalTime));
			}
		}

		[JsonIgnore]
		public DateTime? TimeslotForMaintenanceFromLocalTime
		{
			// This uses the same default scheme as the Till view, but with 21:00 local time on
			// today's date. For example, on an unset entry the getter reads today 21:00 as the
			// start and today 06:00 as the end, so the default start falls after the default end
			// on the same date.
			get => TimeslotForMaintenanceFrom != null ? TimeslotForMaintenanceFrom.Value.ToLocalTime() : DateTime.Now.Date.Add(new TimeSpan(21, 00, 00));
			set
			{
				if (TimeslotForMaintenanceFromLocalTime == value)
					return;

				// The value is stored as UTC through the From setter, which also raises the
				// notifications for both the local and the UTC property.
				TimeslotForMaintenanceFrom = value.Value.ToUniversalTime();
				NotifyOfPropertyChange(nameof(TimeslotForMaintenanceFromLocalTime));
			}
		}

		public bool UseAssignedIngredients
		{
			// Unlike most boolean settings here, an unset value reads as true. Assigning true to
			// an unset entry therefore returns early without storing anything.
			get => (bool?)((ITypedValue)Get(BestmixApplicationSettingKey.UseAssignedIngredients))?.Value ?? true;
			set
			{
				if (UseAssignedIngredients == value)
					return;
				((ITypedValue)Get(BestmixApplicationSettingKey.UseAssignedIngredients)).Value = value;
				NotifyOfPropertyChange(nameof(UseAssignedIngredients));
			}
		}

		public bool CheckRightsUponRemovingPrices
		{
			get => (bool?)((ITypedValue)Get(BestmixApplicationSettingKey.CheckRightsUponRemovingPrices))?.Value ?? default;
			set
			{
				if (CheckRightsUponRemovingPrices == value)
					return;
				((ITypedValue)Get(BestmixApplicationSettingKey.CheckRightsUponRemovingPrices)).Value = value;
				NotifyOfPropertyChange(nameof(CheckRightsUponRemovingPrices));
			}
		}

		public bool ApplyLowerUpperLimitInOptimization
		{
			// An unset value also reads as true here.
			get => (bool?)((ITypedValue)Get(BestmixApplicationSettingKey.ApplyLowerUpperLimitInOptimization))?.Value ?? true;
			set
			{
				if (ApplyLowerUpperLimitInOptimization == value)
					return;
				((ITypedValue)Get(BestmixApplicationSettingKey.ApplyLowerUpperLimitInOptimization)).Value = value;
				NotifyOfPropertyChange(nameof(ApplyLowerUpperLimitInOptimization));
			}
		}

		public int? EvaluationOptimizationPriceUnitWeightId
		{
			// This holds the id of a unit list object, or null when unset. The object itself is
			// exposed by EvaluationOptimizationPriceUnitWeight.
			get => (int?)((ITypedValue)Get(BestmixApplicationSettingKey.EvaluationOptimizationPriceUnitWeight))?.Value;
			set
			{
				if (EvaluationOptimizationPriceUnitWeightId == value)
					return;
				((ITypedValue)Get(BestmixApplicationSettingKey.EvaluationOptimizationPriceUnitWeight)).Value = value;
				// The derived object property is notified first because it is recomputed from this
				// id on every read.
				NotifyOfPropertyChange(nameof(EvaluationOptimizationPriceUnitWeight));
				NotifyOfPropertyChange(nameof(EvaluationOptimizationPriceUnitWeightId));
			}
		}

		/// <summary>
		/// The unit object is looked up from the current id on each access rather than being held
		/// in a field. That is why the id setter must notify this property.
		/// </summary>
		public ListUnit EvaluationOptimizationPriceUnitWeight => GetListObject<ListUnit>(EvaluationOptimizationPriceUnitWeightId, true);

		public bool? ExecuteEvaluationOptimizationWhenSavingPerDimension
		{
			// The property type is bool?, so the trailing ?? default produces null rather than
			// false. An unset entry therefore reads as null, unlike the plain bool settings.
			get => (bool?)((ITypedValue)Get(BestmixApplicationSettingKey.ExecuteEvaluationOptimizationWhenSavingPerDimension))?.Value ?? default;
			set
			{
				if (ExecuteEvaluationOptimizationWhenSavingPerDimension == value)
					return;
				((ITypedValue)Get(BestmixApplicationSettingKey.ExecuteEvaluationOptimizationWhenSavingPerDimension)).Value = value;
				NotifyOfPropertyChange(nameof(ExecuteEvaluationOptimizationWhenSavingPerDimension));
			}
		}

		public int? ExecuteEvaluationOptimizationWhenSavingDimensionId
		{
			// This stores a dimension id, and the matching ListDimension object is resolved below.
			get => (int?)((ITypedValue)Get(BestmixApplicationSettingKey.ExecuteEvaluationOptimizationWhenSavingDimensionId))?.Value;
			set
			{
				if (ExecuteEvaluationOptimizationWhenSavingDimensionId == value)
					return;
				((ITypedValue)Get(BestmixApplicationSettingKey.ExecuteEvaluationOptimizationWhenSavingDimensionId)).Value = value;
				NotifyOfPropertyChange(nameof(ExecuteEvaluationOptimizationWhenSavingDimension));
				NotifyOfPropertyChange(nameof(ExecuteEvaluationOptimizationWhenSavingDimensionId));
			}
		}

		/// <summary>
		/// The dimension object is resolved from the stored id each time it is read.
		/// </summary>
		public ListDimension ExecuteEvaluationOptimizationWhenSavingDimension => GetListObject<ListDimension>(ExecuteEvaluationOptimizationWhenSavingDimensionId, true);

		public int? BaseUnitWeightId
		{
			// This and the three base-unit ids that follow share one pattern. Each stores a
			// nullable id and exposes the matching ListUnit through GetListObject, which is
			// re-resolved on every read.
			get => (int?)((ITypedValue)Get(BestmixApplicationSettingKey.BaseUnitWeight))?.Value;
			set
			{
				if (BaseUnitWeightId == value)
					return;
				((ITypedValue)Get(BestmixApplicationSettingKey.BaseUnitWeight)).Value = value;
				NotifyOfPropertyChange(nameof(BaseUnitWeight));
				NotifyOfPropertyChange(nameof(BaseUnitWeightId));
			}
		}

		public ListUnit BaseUnitWeight => GetListObject<ListUnit>(BaseUnitWeightId, true);

		public int? BaseUnitCurrencyId
		{
			get => (int?)((ITypedValue)Get(BestmixApplicationSettingKey.BaseUnitCurrency))?.Value;
			set
			{
				if (BaseUnitCurrencyId == value)
					return;
				((ITypedValue)Get(BestmixApplicationSettingKey.BaseUnitCurrency)).Value = value;
				NotifyOfPropertyChange(nameof(BaseUnitCurrency));
				NotifyOfPropertyChange(nameof(BaseUnitCurrencyId));
			}
		}

		public ListUnit BaseUnitCurrency => GetListObject<ListUnit>(BaseUnitCurrencyId, true);

		public int? BaseUnitVolumeId
		{
			get => (int?)((ITypedValue)Get(BestmixApplicationSettingKey.BaseUnitVolume))?.Value;
			set
			{
				if (BaseUnitVolumeId == value)
					return;
				((ITypedValue)Get(BestmixApplicationSettingKey.BaseUnitVolume)).Value = value;
				NotifyOfPropertyChange(nameof(BaseUnitVolume));
				NotifyOfPropertyChange(nameof(BaseUnitVolumeId));
			}
		}

		public ListUnit BaseUnitVolume => GetListObject<ListUnit>(BaseUnitVolumeId, true);

		public int? BaseUnitOtherId
		{
			get => (int?)((ITypedValue)Get(BestmixApplicationSettingKey.BaseUnitOther))?.Value;
			set
			{
				if (BaseUnitOtherId == value)
					return;
				((ITypedValue)Get(BestmixApplicationSettingKey.BaseUnitOther)).Value = value;
				NotifyOfPropertyChange(nameof(BaseUnitOther));
				NotifyOfPropertyChange(nameof(BaseUnitOtherId));
			}
		}

		public ListUnit BaseUnitOther => GetListObject<ListUnit>(BaseUnitOtherId, true);


		public int? DefaultUserSettingsProfileId
		{
			// This stores the id of the default user settings profile. The profile object is
			// resolved below.
			get => (int?)((ITypedValue)Get(BestmixApplicationSettingKey.DefaultUserSettingsProfile))?.Value;
			set
			{
				if (DefaultUserSettingsProfileId == value)
					return;
				((ITypedValue)Get(BestmixApplicationSettingKey.DefaultUserSettingsProfile)).Value = value;
				NotifyOfPropertyChange(nameof(DefaultUserSettingsProfile));
				NotifyOfPropertyChange(nameof(DefaultUserSettingsProfileId));
			}
		}

		public ListUserSettingsProfile DefaultUserSettingsProfile => GetListObject<ListUserSettingsProfile>(DefaultUserSettingsProfileId, true);

		public string SingleblendLinearSolverName
		{
			// An unset entry falls back to the name of BestmixSingleblendLinearSolver.LpSolve, so
			// the derived solver property is resolved from that name.
			get => (string)((ITypedValue)Get(BestmixApplicationSettingKey.SingleblendSolver))?.Value ?? BestmixSingleblendLinearSolver.LpSolve.Name;
			set
			{
				// Names are compared ordinally, so a value that differs only in letter case counts
				// as a change, is stored, and triggers notifications.
				if (string.Equals(SingleblendLinearSolverName, value, StringComparison.Ordinal))
					return;
				((ITypedValue)Get(BestmixApplicationSettingKey.SingleblendSolver)).Value = value;
				NotifyOfPropertyChange(nameof(SingleblendLinearSolver));
				NotifyOfPropertyChange(nameof(SingleblendLinearSolverName));
			}
		}
		/// <summary>
		/// The solver object is looked up by the stored name on every access, so it follows any
		/// change to SingleblendLinearSolverName.
		/// </summary>
		public BestmixSingleblendLinearSolver SingleblendLinearSolver => BestmixSingleblendLinearSolver.GetByName(SingleblendLinearSolverName);

		public string SingleblendNonLinearSolverName
		{
			// An unset entry falls back to the name of BestmixNonLinearSolver.Scip.
			get => (string)((ITypedValue)Get(BestmixApplicationSettingKey.SingleblendNonLinearSolver))?.Value ?? BestmixNonLinearSolver.Scip.Name;
			set
			{
				if (string.Equals(SingleblendNonLinearSolverName, value, StringComparison.Ordinal))
					return;
				((ITypedValue)Get(BestmixApplicationSettingKey.SingleblendNonLinearSolver)).Value = value;
				NotifyOfPropertyChange(nameof(SingleblendNonLinearSolver));
				NotifyOfPropertyChange(nameof(SingleblendNonLinearSolverName));
			}
		}
		public BestmixNonLinearSolver SingleblendNonLinearSolver => BestmixNonLinearSolver.GetByName(SingleblendNonLinearSolverName);

		public string SingleblendLinearOptimizationSolverOptions
		{
			// The solver option strings have no fallback, so they read as null when unset. They do
			// not feed any derived property, so only the property itself is notified.
			get => (string)((ITypedValue)Get(BestmixApplicationSettingKey.SingleblendOptimizationSolverOptions))?.Value;
			set
			{
				if (string.Equals(SingleblendLinearOptimizationSolverOptions, value, StringComparison.Ordinal))
					return;
				((ITypedValue)Get(BestmixApplicationSettingKey.SingleblendOptimizationSolverOptions)).Value = value;
				NotifyOfPropertyChange(nameof(SingleblendLinearOptimizationSolverOptions));
			}
		}

		public string SingleblendNonLinearOptimizationSolverOptions
		{
			get => (string)((ITypedValue)Get(BestmixApplicationSettingKey.SingleblendNonLinearOptimizationSolverOptions))?.Value;
			set
			{
				if (string.Equals(SingleblendNonLinearOptimizationSolverOptions, value, StringComparison.Ordinal))
					return;
				((ITypedValue)Get(BestmixApplicationSettingKey.SingleblendNonLinearOptimizationSolverOptions)).Value = value;
				NotifyOfPropertyChange(nameof(SingleblendNonLinearOptimizationSolverOptions));
			}
		}

		public double? DefaultIngredientPriceInReports
		{
			// This reads as null when unset, and no default price is substituted here.
			get => (double?)((ITypedValue)Get(BestmixApplicationSettingKey.DefaultIngredientPriceInReports))?.Value;
			set
			{
				if (DefaultIngredientPriceInReports == value)
					return;
				((ITypedValue)Get(BestmixApplicationSettingKey.DefaultIngredientPriceInReports)).Value = value;
				NotifyOfPropertyChange(nameof(DefaultIngredientPriceInReports));
			}
		}

		public double? BatchWeight
		{
			// BatchWeight and BatchWeightVisualValue read the same settings entry: one through
			// Value, the other through VisualValue.
			get => (double?)((ITypedValue)Get(BestmixApplicationSettingKey.BatchWeight))?.Value;
			set
			{
				if (BatchWeight == value)
					return;
				((ITypedValue)Get(BestmixApplicationSettingKey.BatchWeight)).Value = value;
				NotifyOfPropertyChange(nameof(BatchWeight));
			}
		}

		public double? BatchWeightVisualValue
		{
			// This reads the VisualValue of the same BatchWeight entry that BatchWeight uses.
			get => (double?)((ITypedValue)Get(BestmixApplicationSettingKey.BatchWeight))?.VisualValue;
			set
			{
				if (BatchWeightVisualValue == value)
					return;
				((ITypedValue)Get(BestmixApplicationSettingKey.BatchWeight)).VisualValue = value;
				// Only this property is notified, even though BatchWeight reads the same entry.
				NotifyOfPropertyChange(nameof(BatchWeightVisualValue));
			}
		}

		public bool RemoveFormulaMaterialsWithoutPermission
		{
			get => (bool?)((ITypedValue)Get(BestmixApplicationSettingKey.RemoveFormulaMaterialsWithoutPermission))?.Value ?? default;
			set
			{
				if (RemoveFormulaMaterialsWithoutPermission == value)
					return;
				((ITypedValue)Get(BestmixApplicationSettingKey.RemoveFormulaMaterialsWithoutPermission)).Value = value;
				NotifyOfPropertyChange(nameof(RemoveFormulaMaterialsWithoutPermission));
			}
		}
		public bool SaveMainConstraintsWithSubrecipe
		{
			get => (bool?)((ITypedValue)Get(BestmixApplicationSettingKey.SaveMainConstraintsWithSubrecipe))?.Value ?? default;
			set
			{
				if (SaveMainConstraintsWithSubrecipe == value)
					return;
				((ITypedValue)Get(BestmixApplicationSettingKey.SaveMainConstraintsWithSubrecipe)).Value = value;
				NotifyOfPropertyChange(nameof(SaveMainConstraintsWithSubrecipe));
			}
		}

		public bool ExportInNonCompatibilityMode
		{
			// The property name differs from the key it reads, ExportToWordInNonCompatibilityMode.
			// Callers use the property name, while storage uses the key.
			get => (bool?)((ITypedValue)Get(BestmixApplicationSettingKey.ExportToWordInNonCompatibilityMode))?.Value ?? default;
			set
			{
				if (ExportInNonCompatibilityMode == value)
					return;
				((ITypedValue)Get(BestmixApplicationSettingKey.ExportToWordInNonCompatibilityMode)).Value = value;
				NotifyOfPropertyChange(nameof(ExportInNonCompatibilityMode));
			}
		}
		public int AllowedCostConstraintOptimizationIterations
		{
			// An unset entry reads as 5 iterations. Setting 5 on an unset entry returns early and
			// stores nothing.
			get => (int?)((ITypedValue)Get(BestmixApplicationSettingKey.AllowedCostConstraintOptimizationIterations))?.Value ?? 5;
			set
			{
				if (AllowedCostConstraintOptimizationIterations == value)
					return;
				((ITypedValue)Get(BestmixApplicationSettingKey.AllowedCostConstraintOptimizationIterations)).Value = value;
				NotifyOfPropertyChange(nameof(AllowedCostConstraintOptimizationIterations));
			}
		}


		public string RecipePriceCustomerSaveAsName
		{
			// The customer recipe price mode falls back to the CustomerOverlay name. The site
			// variant below falls back to SiteOverlay.
			get => (string)((ITypedValue)Get(BestmixApplicationSettingKey.RecipePriceCustomerSaveAs))?.Value ?? BestmixPriceSaveAs.CustomerOverlay.Name;
			set
			{
				if (string.Equals(RecipePriceCustomerSaveAsName, value, StringComparison.Ordinal))
					return;
				((ITypedValue)Get(BestmixApplicationSettingKey.RecipePriceCustomerSaveAs)).Value = value;
				NotifyOfPropertyChange(nameof(RecipePriceCustomerSaveAs));
				NotifyOfPropertyChange(nameof(RecipePriceCustomerSaveAsName));
			}
		}
		/// <summary>
		/// The stored name is converted back to a BestmixPriceSaveAs through GetByName on every
		/// read. The same pattern holds for the other SaveAs properties below.
		/// </summary>
		public BestmixPriceSaveAs RecipePriceCustomerSaveAs => BestmixPriceSaveAs.GetByName(RecipePriceCustomerSaveAsName);

		public string RecipePriceSiteSaveAsName
		{
			get => (string)((ITypedValue)Get(BestmixApplicationSettingKey.RecipePriceSiteSaveAs))?.Value ?? BestmixPriceSaveAs.SiteOverlay.Name;
			set
			{
				if (string.Equals(RecipePriceSiteSaveAsName, value, StringComparison.Ordinal))
					return;
				((ITypedValue)Get(BestmixApplicationSettingKey.RecipePriceSiteSaveAs)).Value = value;
				NotifyOfPropertyChange(nameof(RecipePriceSiteSaveAs));
				NotifyOfPropertyChange(nameof(RecipePriceSiteSaveAsName));
			}
		}
		public BestmixPriceSaveAs RecipePriceSiteSaveAs => BestmixPriceSaveAs.GetByName(RecipePriceSiteSaveAsName);

		public string RationPriceCustomerSaveAsName
		{
			// Ration prices use the same fallbacks as recipe prices: CustomerOverlay for customers
			// and SiteOverlay for sites.
			get => (string)((ITypedValue)Get(BestmixApplicationSettingKey.RationPriceCustomerSaveAs))?.Value ?? BestmixPriceSaveAs.CustomerOverlay.Name;
			set
			{
				if (string.Equals(RationPriceCustomerSaveAsName, value, StringComparison.Ordinal))
					return;
				((ITypedValue)Get(BestmixApplicationSettingKey.RationPriceCustomerSaveAs)).Value = value;
				NotifyOfPropertyChange(nameof(RationPriceCustomerSaveAs));
				NotifyOfPropertyChange(nameof(RationPriceCustomerSaveAsName));
			}
		}
		public BestmixPriceSaveAs RationPriceCustomerSaveAs => BestmixPriceSaveAs.GetByName(RationPriceCustomerSaveAsName);

		public string RationPriceSiteSaveAsName
		{
			get => (string)((ITypedValue)Get(BestmixApplicationSettingKey.RationPriceSiteSaveAs))?.Value ?? BestmixPriceSaveAs.SiteOverlay.Name;
			set
			{
				if (string.Equals(RationPriceSiteSaveAsName, value, StringComparison.Ordinal))
					return;
				((ITypedValue)Get(BestmixApplicationSettingKey.RationPriceSiteSaveAs)).Value = value;
				NotifyOfPropertyChange(nameof(RationPriceSiteSaveAs));
				NotifyOfPropertyChange(nameof(RationPriceSiteSaveAsName));
			}
		}
		public BestmixPriceSaveAs RationPriceSiteSaveAs => BestmixPriceSaveAs.GetByName(RationPriceSiteSaveAsName);

		public string IngredientAnalysisSiteSaveAsName
		{
			// Both ingredient analysis modes, site and customer, fall back to the
			// DifferencesFromParent name when unset.
			get => (string)((ITypedValue)Get(BestmixApplicationSettingKey.IngredientAnalysisSiteSaveAs))?.Value ?? BestmixAnalysisSaveAsOverlay.DifferencesFromParent.Name;
			set
			{
				if (string.Equals(IngredientAnalysisSiteSaveAsName, value, StringComparison.Ordinal))
					return;
				((ITypedValue)Get(BestmixApplicationSettingKey.IngredientAnalysisSiteSaveAs)).Value = value;
				NotifyOfPropertyChange(nameof(IngredientAnalysisSiteSaveAs));
				NotifyOfPropertyChange(nameof(IngredientAnalysisSiteSaveAsName));
			}
		}
		public BestmixAnalysisSaveAsOverlay IngredientAnalysisSiteSaveAs => BestmixAnalysisSaveAsOverlay.GetByName(IngredientAnalysisSiteSaveAsName);

		public string IngredientAnalysisCustomerSaveAsName
		{
			get => (string)((ITypedValue)Get(BestmixApplicationSettingKey.IngredientAnalysisCustomerSaveAs))?.Value ?? BestmixAnalysisSaveAsOverlay.DifferencesFromParent.Name;
			set
			{
				if (string.Equals(IngredientAnalysisCustomerSaveAsName, value, StringComparison.Ordinal))
					return;
				((ITypedValue)Get(BestmixApplicationSettingKey.IngredientAnalysisCustomerSaveAs)).Value = value;
				NotifyOfPropertyChange(nameof(IngredientAnalysisCustomerSaveAs));
				NotifyOfPropertyChange(nameof(IngredientAnalysisCustomerSaveAsName));
			}
		}
		public BestmixAnalysisSaveAsOverlay IngredientAnalysisCustomerSaveAs => BestmixAnalysisSaveAsOverlay.GetByName(IngredientAnalysisCustomerSaveAsName);

		public bool UpdateIngredientDecriptions
		{
			// An unset entry reads as false.
			get => (bool?)((ITypedValue)Get(BestmixApplicationSettingKey.UpdateIngredientDecriptions))?.Value ?? default;
			set
			{
				if (UpdateIngredientDecriptions == value)
					return;
				((ITypedValue)Get(BestmixApplicationSettingKey.UpdateIngredientDecriptions)).Value = value;
				NotifyOfPropertyChange(nameof(UpdateIngredientDecriptions));
			}
		}
	}
}
