/*
 * Holds one customer's price override for an ingredient. The value is kept in base units, and a
 * scaled VisualValue is exposed for display and editing. Each setter skips unchanged values and
 * raises change notifications, including for dependent properties such as HasChanges and
 * VisualValue. ReplacePriceValue applies a grid replace operation to the visual value and writes
 * the result back as the current persisted base value.
 */
using System;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Domain.Dtos.IngredientPricelistOverlays
{
	public class CustomerPriceOverlayValue : OverwritableObjectWithListObjects
	{
		public int CustomerId
		{
			get => customerId;
			set
			{
				if (customerId == value)
					return;
				customerId = value;
				NotifyOfPropertyChange("Customer");
				NotifyOfPropertyChange("CustomerId");
			}
		}
		/// <summary>
		/// Resolved from CustomerId on each read, which is why the CustomerId setter also raises
		/// "Customer".
		/// </summary>
		public ListCustomer Customer => GetListObject<ListCustomer>(CustomerId, true);
		public double? OriginalPersistedValue
		{
			get => originalPersistedValue;
			set
			{
				if (Nullable.Equals(originalPersistedValue, value))
					return;
				originalPersistedValue = value;
				NotifyOfPropertyChange("HasChanges");
				NotifyOfPropertyChange("OriginalPersistedValue");
			}
		}
		public double? CurrentPersistedValue
		{
			get => currentPersistedValue;
			set
			{
				if (Nullable.Equals(currentPersistedValue, value))
					return;
				currentPersistedValue = value;
				NotifyOfPropertyChange("HasChanges");
				NotifyOfPropertyChange("CurrentPersistedValue");
			}
		}
		public double? BaseValue
		{
			get => baseValue;
			set
			{
				if (Nullable.Equals(baseValue, value))
					return;
				baseValue = value;
				NotifyOfPropertyChange("VisualValue");
				NotifyOfPropertyChange("BaseValue");
			}
		}
		public double? ConversionFactor
		{
			get => conversionFactor;
			set
			{
				if (Nullable.Equals(conversionFactor, value))
					return;
				conversionFactor = value;
				NotifyOfPropertyChange("VisualValue");
				NotifyOfPropertyChange("ConversionFactor");
			}
		}
		public double? VisualValue
		{
			// Null when either operand is null; for example, a base of 2.5 with a factor of 4
			// gives 10.
			get => BaseValue * ConversionFactor;
			set
			{
				if (Nullable.Equals(VisualValue, value))
					return;
				// Reverses the scaling, so setting 10 with a factor of 4 stores 2.5; a null factor
				// stores a null base.
				BaseValue = value / ConversionFactor;
				NotifyOfPropertyChange("VisualValue");
			}
		}
		public bool IsReadonly
		{
			get => isReadonly;
			set
			{
				if (isReadonly == value)
					return;
				isReadonly = value;
				NotifyOfPropertyChange("IsReadonly");
			}
		}
		public int? InheritedFromCustomerId
		{
			get => inheritedFromCustomerId;
			set
			{
				if (Nullable.Equals(inheritedFromCustomerId, value))
					return;
				inheritedFromCustomerId = value;
				NotifyOfPropertyChange("InheritedFromCustomerId");
			}
		}
		/// <summary>
		/// A tolerance of 1e-06 keeps floating-point noise between the two persisted values from
		/// counting as a change.
		/// </summary>
		public bool HasChanges => !OriginalPersistedValue.EqualsWithinTolerance(CurrentPersistedValue, 1e-06);
		public void ReplacePriceValue(string selectedReplaceOptionName, double? numericDoubleInput,
			double? numericDoubleOldValue = null)
		{
			ReplacePriceValue(VisualValue, selectedReplaceOptionName, numericDoubleInput, numericDoubleOldValue);
		}
		public void ReplacePriceValue(double? originalValue, string selectedReplaceOptionName,
			double? numericDoubleInput, double? numericDoubleOldValue)
		{
			var value =
				GridValueReplaceLogicHelper.Replace(originalValue, selectedReplaceOptionName, numericDoubleInput,
					numericDoubleOldValue);
			VisualValue = value;
			// Runs after the VisualValue assignment has updated BaseValue, so the base-unit result
			// is persisted, not the scaled one.
			CurrentPersistedValue = BaseValue;
			// After a replace, the value no longer reports a customer it was inherited from.
			InheritedFromCustomerId = null;
		}
		private int customerId;
		private double? originalPersistedValue;
		private double? currentPersistedValue;
		private double? baseValue;
		/// <summary>
		/// Defaults to 1.0, so VisualValue equals BaseValue until a factor is assigned.
		/// </summary>
		private double? conversionFactor = 1.0;
		private bool isReadonly;
		private int? inheritedFromCustomerId;
	}
}
