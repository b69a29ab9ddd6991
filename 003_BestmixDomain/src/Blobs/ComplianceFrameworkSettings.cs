/*
 * Holds compliance framework settings: two flags and a minimal optimization status stored by name,
 * with the status object resolved from that name on each read. IsNotEmpty is true when either flag
 * is set or the name passes IsNotNullOrEmpty, so every setter also announces IsNotEmpty. The name
 * setter additionally announces MinimalOptimizationStatus, which depends on it.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainTypes;
using Norrorel.Framework.Serialization;
using Norrorel.Framework.Extensions;
using Newtonsoft.Json;
using System;

namespace Bestmix.Domain.Blobs
{
	public class ComplianceFrameworkSettings : BlobObject
	{
		private bool _onlyPositiveCompositionValues;
		private bool _floaterDefined;
		private string _minimalOptimizationStatusName;

		public ComplianceFrameworkSettings() { }

        /// <summary>
        /// OnlyPositiveCompositionValues
        /// </summary>
        [DatabaseField, JsonProperty("OP")]
		public bool OnlyPositiveCompositionValues
		{
			get
			{
				return _onlyPositiveCompositionValues;
			}
			set
			{
				if (_onlyPositiveCompositionValues == value)
				{
					return;
				}
				_onlyPositiveCompositionValues = value;
				NotifyOfPropertyChange("IsNotEmpty");
				NotifyOfPropertyChange("OnlyPositiveCompositionValues");
			}
		}


        /// <summary>
        /// FloaterDefined
        /// </summary>
        [DatabaseField, JsonProperty("FD")]
		public bool FloaterDefined
		{
			get
			{
				return _floaterDefined;
			}
			set
			{
				if (_floaterDefined == value)
				{
					return;
				}
				_floaterDefined = value;
				NotifyOfPropertyChange("IsNotEmpty");
				NotifyOfPropertyChange("FloaterDefined");
			}
		}

        [DatabaseField, JsonProperty("MOS"), EnumNameField(nameof(MinimalOptimizationStatus))]
		public string MinimalOptimizationStatusName
		{
			get
			{
				return _minimalOptimizationStatusName;
			}
			set
			{
				// Case-insensitive comparison: a name differing only in letter case keeps the
				// stored spelling and raises no notifications.
				if (String.Equals(_minimalOptimizationStatusName, value, StringComparison.OrdinalIgnoreCase))
				{
					return;
				}
				_minimalOptimizationStatusName = value;
				NotifyOfPropertyChange("MinimalOptimizationStatus");
				NotifyOfPropertyChange("IsNotEmpty");
				NotifyOfPropertyChange("MinimalOptimizationStatusName");
			}
		}

		[JsonIgnore]
		public BestmixMinimalOptimizationStatus MinimalOptimizationStatus =>
			BestmixMinimalOptimizationStatus.GetByName(MinimalOptimizationStatusName);

		/// <summary>
		/// With FloaterDefined alone set the result is true without consulting the name, since ||
		/// stops at the first true operand.
		/// </summary>
		[JsonIgnore]
		public bool IsNotEmpty => OnlyPositiveCompositionValues ||
		                          FloaterDefined || MinimalOptimizationStatusName.IsNotNullOrEmpty();
	}
}
