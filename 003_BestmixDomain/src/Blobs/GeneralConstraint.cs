/*
 * Represents one general formula constraint, identified by a type name string from which the
 * domain key, every classification flag, the display text and the report unit are derived on each
 * read. Stored bounds and costs are kept alongside separate Visual values, and the Report
 * properties unwrap the Visual values for output. Each setter compares the old and new value and
 * raises change notifications only when they differ. Setting GeneralConstraintTypeName notifies
 * every name-derived property, because none of them has a backing field. Several interface members
 * return fixed values (Use is true, the limits are null, Id is 0).
 */
using System;

using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Domainkeys;

using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;

using Newtonsoft.Json;

using System.ComponentModel;

namespace Bestmix.Domain.Blobs
{
	/// <summary>
	/// General constraint
	/// </summary>
	public class GeneralConstraint : BlobValue, IHasGetConstraintDetailInfo, IHasUseMinMaxLowerUpperLimit, IHasRestrictionSensitivity, IHasCostSensitivity, INorrorelErrorInfo, IHasRestriction, IHasCustomRowColor
	{
		#region fields
		/// <summary>
		/// Backing field for the type name. The domain key, Code, every Is… flag, Description and
		/// ReportUnit are computed from it.
		/// </summary>
		private string generalConstraintTypeName;
		/// <summary>
		/// Key passed along with the type name when looking up the translated constraint type.
		/// </summary>
		private string translatedenumkey;
		private VariableType visualValue;
		private int? numberOfDecimals;
		private double? minimum;
		private VariableType visualMinimum;
		private double? maximum;
		private VariableType visualMaximum;
		/// <summary>
		/// Root bounds are stored independently of Minimum/Maximum; nothing in this class copies
		/// between them.
		/// </summary>
		private double? root_minimum;
		private double? root_maximum;
		private bool hasAbsoluteComposition;
		private double? costUnit;
		private double? costFrom;
		private double? costTill;
		private double? visualCostUnit;
		private double? visualCostFrom;
		private double? visualCostTill;
		private string unit;

		private string error;
		private Norrorel.Framework.NorrorelEnums.NorrorelColor rowColor;
		private Norrorel.Framework.NorrorelEnums.NorrorelColor alternateRowColor;
		/// <summary>
		/// Only read by ReportUnit, and only for amount or batch constraints.
		/// </summary>
		private int? reportUnitId;
		#endregion

		#region constructors
		/// <summary>
		/// Leaves every field at its default, so the type name stays null until it is assigned.
		/// </summary>
		public GeneralConstraint() { }
		public GeneralConstraint(string generalConstraintTypeName)
		{
			// Assigns through the property rather than the field so that change notifications
			// fire; because the field starts null, any non-null name raises them.
			this.GeneralConstraintTypeName = generalConstraintTypeName;
		}
		#endregion

		/// <summary>
		/// The key is built from the type name alone, so two constraints with the same type name
		/// share a domain key.
		/// </summary>
		[JsonIgnore]
		public override string DomainKey { get { return OverwritableObject.CreateDomainKey(GeneralConstraintTypeName); } }

		/// <summary>
		/// Serialized under the JSON name "PropName". DomainKeyField(1) marks it as the first key
		/// component.
		/// </summary>
		[DomainKeyField(1)]
		[JsonProperty("PropName")]
		[RequiredField]
		[DatabaseField]
		[EnumNameField("GeneralConstraintType")]
		public string GeneralConstraintTypeName
		{
			get { return this.generalConstraintTypeName; }
			set
			{
				// The comparison is ordinal and case-sensitive, so "X" to "x" counts as a change.
				// Returning early on equal values avoids a burst of redundant notifications.
				if (string.Equals(this.generalConstraintTypeName, value, StringComparison.Ordinal)) return;
				this.generalConstraintTypeName = value;
				// Every property computed from the name is notified here, including Code and
				// ReportUnit. A new name-based property must be added to this list, or bound views
				// will show stale values.
				this.NotifyOfPropertyChange("DomainKey");
				this.NotifyOfPropertyChange("GeneralConstraintType");
				this.NotifyOfPropertyChange("TranslatedConstraintType");
				this.NotifyOfPropertyChange("IsAmountConstraint");
				this.NotifyOfPropertyChange("ReportUnit");
				this.NotifyOfPropertyChange("IsPercentConstraint");
				this.NotifyOfPropertyChange("Description");
				this.NotifyOfPropertyChange("IsPercentOrBatchConstraint");
				this.NotifyOfPropertyChange("IsBatchConstraint");
				this.NotifyOfPropertyChange("IsAmountBasis");
				this.NotifyOfPropertyChange("IsAmountConcentrate");
				this.NotifyOfPropertyChange("IsSiloConstraint");
				this.NotifyOfPropertyChange("IsAbsoluteConstraint");
				this.NotifyOfPropertyChange("Code");
				this.NotifyOfPropertyChange("IsAbsolute");
				this.NotifyOfPropertyChange("IsAbsoluteDM");
				this.NotifyOfPropertyChange("IsBasisConstraint");
				this.NotifyOfPropertyChange("IsConcentrateConstraint");
				this.NotifyOfPropertyChange("GeneralConstraintTypeName");
			}
		}

		[JsonIgnore]
		public BestmixFormulaGeneralConstraintType GeneralConstraintType
		{
			// Resolved by name on every read, not cached, so it always reflects the current type
			// name.
			get { return BestmixFormulaGeneralConstraintType.GetByName(this.GeneralConstraintTypeName); }
		}

		[JsonIgnore]
		public BestmixFormulaGeneralConstraintType TranslatedConstraintType
		{
			// Depends on both TranslatedEnumKey and the resolved type. The null-conditional passes
			// a null name when the type name does not resolve.
			get { return FormulaTranslatedEnumHelper.TranslatedEnumTracker.GetTranslatedGeneralConstraintType(this.TranslatedEnumKey, this.GeneralConstraintType?.Name); }
		}

		[JsonIgnore]
		public string TranslatedEnumKey
		{
			get { return this.translatedenumkey; }
			set
			{
				if (string.Equals(this.translatedenumkey, value, StringComparison.Ordinal)) return;
				// TranslatedConstraintType is the only derived property that reads this key, so it
				// is the only extra notification.
				this.translatedenumkey = value;
				this.NotifyOfPropertyChange("TranslatedConstraintType");
				this.NotifyOfPropertyChange("TranslatedEnumKey");
			}
		}

		public VariableType VisualValue
		{
			get { return this.visualValue; }
			set
			{
				// Static object.Equals tolerates null on either side. ReportValue is notified
				// because it unwraps VisualValue.
				if (Equals(this.visualValue, value)) return;
				this.visualValue = value;
				this.NotifyOfPropertyChange("ReportValue");
				this.NotifyOfPropertyChange("VisualValue");
			}
		}

		[JsonIgnore]
		public bool IsAmountConstraint
		{
			get
			{
				// Matches the six quantity types (plain and DM, across basis, concentrate and
				// total). IsAbsoluteConstraint and IsAbsOrDmConstraint test the same six names.
				return this.GeneralConstraintTypeName == BestmixFormulaGeneralConstraintType.QuantityBasis.Name
					|| this.GeneralConstraintTypeName == BestmixFormulaGeneralConstraintType.QuantityConcentrate.Name
					|| this.GeneralConstraintTypeName == BestmixFormulaGeneralConstraintType.QuantityTotal.Name
					|| this.GeneralConstraintTypeName == BestmixFormulaGeneralConstraintType.DMQuantityBasis.Name
					|| this.GeneralConstraintTypeName == BestmixFormulaGeneralConstraintType.DMQuantityConcentrate.Name
					|| this.GeneralConstraintTypeName == BestmixFormulaGeneralConstraintType.DMQuantityTotal.Name;
			}
		}
		[JsonIgnore]
		public bool IsPercentConstraint
		{
			get
			{
				// Seven types, including AmountBasis and AmountConcentrate. Description and
				// ReportUnit branch on this flag.
				return this.GeneralConstraintTypeName == BestmixFormulaGeneralConstraintType.DMPercentageBasis.Name
					   || this.GeneralConstraintTypeName == BestmixFormulaGeneralConstraintType.DMPercentageConcentrate.Name
					   || this.GeneralConstraintTypeName == BestmixFormulaGeneralConstraintType.DMPercentageTotal.Name
					   || this.GeneralConstraintTypeName == BestmixFormulaGeneralConstraintType.AmountBasis.Name
					   || this.GeneralConstraintTypeName == BestmixFormulaGeneralConstraintType.AmountConcentrate.Name
					   || this.GeneralConstraintTypeName == BestmixFormulaGeneralConstraintType.PercentageConcentrate.Name
					   || this.GeneralConstraintTypeName == BestmixFormulaGeneralConstraintType.PercentageDMConcentrate.Name;
			}
		}

		/// <summary>
		/// Matches the first five types of IsPercentConstraint and none of the IsBatchConstraint
		/// types.
		/// </summary>
		[JsonIgnore]
		public bool IsPercentOrBatchConstraint =>
			this.GeneralConstraintTypeName == BestmixFormulaGeneralConstraintType.DMPercentageBasis.Name
			|| this.GeneralConstraintTypeName == BestmixFormulaGeneralConstraintType.DMPercentageConcentrate.Name
			|| this.GeneralConstraintTypeName == BestmixFormulaGeneralConstraintType.DMPercentageTotal.Name
			|| this.GeneralConstraintTypeName == BestmixFormulaGeneralConstraintType.AmountBasis.Name
			|| this.GeneralConstraintTypeName == BestmixFormulaGeneralConstraintType.AmountConcentrate.Name;

		[JsonIgnore]
		public bool IsBatchConstraint
		{
			get
			{
				// The five report batch types. Together with IsAmountConstraint, this decides
				// whether ReportUnit looks up a unit list entry.
				return this.GeneralConstraintTypeName == BestmixFormulaGeneralConstraintType.ReportBatchBasis.Name
					   || this.GeneralConstraintTypeName == BestmixFormulaGeneralConstraintType.ReportBatchConcentrate.Name
					   || this.GeneralConstraintTypeName == BestmixFormulaGeneralConstraintType.ReportDMBatchBasis.Name
					   || this.GeneralConstraintTypeName == BestmixFormulaGeneralConstraintType.ReportDMBatchConcentrate.Name
					   || this.GeneralConstraintTypeName == BestmixFormulaGeneralConstraintType.ReportDMBatchTotal.Name;
			}
		}
		[JsonIgnore]
		public bool IsAmountBasis { get { return this.GeneralConstraintTypeName == BestmixFormulaGeneralConstraintType.AmountBasis.Name; } }
		[JsonIgnore]
		public bool IsAmountConcentrate { get { return this.GeneralConstraintTypeName == BestmixFormulaGeneralConstraintType.AmountConcentrate.Name; } }
		[JsonIgnore]
		public bool IsSiloConstraint
		{
			get
			{
				// True only for the basis and concentrate silo types.
				return this.GeneralConstraintTypeName == BestmixFormulaGeneralConstraintType.SilosBasis.Name
					   || this.GeneralConstraintTypeName == BestmixFormulaGeneralConstraintType.SilosConcentrate.Name;
			}
		}
		[JsonIgnore]
		public bool IsAbsoluteConstraint
		{
			get
			{
				return this.GeneralConstraintTypeName == BestmixFormulaGeneralConstraintType.QuantityBasis.Name
					   || this.GeneralConstraintTypeName == BestmixFormulaGeneralConstraintType.QuantityConcentrate.Name
					   || this.GeneralConstraintTypeName == BestmixFormulaGeneralConstraintType.QuantityTotal.Name
					   || this.GeneralConstraintTypeName == BestmixFormulaGeneralConstraintType.DMQuantityBasis.Name
					   || this.GeneralConstraintTypeName == BestmixFormulaGeneralConstraintType.DMQuantityConcentrate.Name
					   || this.GeneralConstraintTypeName == BestmixFormulaGeneralConstraintType.DMQuantityTotal.Name;
			}
		}

		[JsonIgnore]
		public int? NumberOfDecimals
		{
			get { return this.numberOfDecimals; }
			set
			{
				// Lifted int? equality: null == null is true, and null versus 0 is false, so
				// switching between them notifies.
				if (this.numberOfDecimals == value) return;
				this.numberOfDecimals = value;
				this.NotifyOfPropertyChange("NumberOfDecimals");
			}
		}

		/// <summary>
		/// Constant; there is no setter.
		/// </summary>
		[JsonIgnore]
		public bool IsReadOnly => true;

		/// <summary>
		/// Serialized as "Min". Nullable.Equals treats two nulls as equal. Setting Minimum does not
		/// touch VisualMinimum; the two are kept separately.
		/// </summary>
		[JsonProperty("Min")]
		[DatabaseField]
		[FieldToken(nameof(BestmixToken.Field_Min))]
		public double? Minimum
		{
			get { return this.minimum; }
			set
			{
				if (Nullable.Equals(this.minimum, value)) return;
				this.minimum = value;
				this.NotifyOfPropertyChange("Minimum");
			}
		}

		public VariableType VisualMinimum
		{
			get { return this.visualMinimum; }
			set
			{
				if (Equals(this.visualMinimum, value)) return;
				this.visualMinimum = value;
				// ReportMinimum unwraps VisualMinimum, so it is notified too.
				this.NotifyOfPropertyChange("ReportMinimum");
				this.NotifyOfPropertyChange("VisualMinimum");
			}
		}

		/// <summary>
		/// Serialized as "Max". Like Minimum, it is independent of VisualMaximum.
		/// </summary>
		[JsonProperty("Max")]
		[DatabaseField]
		[FieldToken(nameof(BestmixToken.Field_Max))]
		public double? Maximum
		{
			get { return this.maximum; }
			set
			{
				if (Nullable.Equals(this.maximum, value)) return;
				this.maximum = value;
				this.NotifyOfPropertyChange("Maximum");
			}
		}

		public VariableType VisualMaximum
		{
			get { return this.visualMaximum; }
			set
			{
				if (Equals(this.visualMaximum, value)) return;
				this.visualMaximum = value;
				// ReportMaximum unwraps VisualMaximum, so it is notified too.
				this.NotifyOfPropertyChange("ReportMaximum");
				this.NotifyOfPropertyChange("VisualMaximum");
			}
		}

		/// <summary>
		/// The three cost values and their three Visual counterparts are plain nullable fields;
		/// nothing here keeps a pair in step.
		/// </summary>
		public double? CostUnit
		{
			get { return this.costUnit; }
			set
			{
				if (Nullable.Equals(this.costUnit, value)) return;
				this.costUnit = value;
				this.NotifyOfPropertyChange("CostUnit");
			}
		}

		public double? CostFrom
		{
			get { return this.costFrom; }
			set
			{
				if (Nullable.Equals(this.costFrom, value)) return;
				this.costFrom = value;
				this.NotifyOfPropertyChange("CostFrom");
			}
		}

		public double? CostTill
		{
			get { return this.costTill; }
			set
			{
				if (Nullable.Equals(this.costTill, value)) return;
				this.costTill = value;
				this.NotifyOfPropertyChange("CostTill");
			}
		}

		public double? VisualCostUnit
		{
			get { return this.visualCostUnit; }
			set
			{
				if (Nullable.Equals(this.visualCostUnit, value)) return;
				this.visualCostUnit = value;
				this.NotifyOfPropertyChange("VisualCostUnit");
			}
		}

		public double? VisualCostFrom
		{
			get { return this.visualCostFrom; }
			set
			{
				if (Nullable.Equals(this.visualCostFrom, value)) return;
				this.visualCostFrom = value;
				this.NotifyOfPropertyChange("VisualCostFrom");
			}
		}

		public double? VisualCostTill
		{
			get { return this.visualCostTill; }
			set
			{
				if (Nullable.Equals(this.visualCostTill, value)) return;
				this.visualCostTill = value;
				this.NotifyOfPropertyChange("VisualCostTill");
			}
		}

		/// <summary>
		/// Kept separately from ReportUnit, which never reads it.
		/// </summary>
		[JsonIgnore]
		public string Unit
		{
			get { return this.unit; }
			set
			{
				if (string.Equals(this.unit, value, StringComparison.Ordinal)) return;
				this.unit = value;
				this.NotifyOfPropertyChange("Unit");
			}
		}

		/// <summary>
		/// DomainType and Id are constants: null and 0 for every instance.
		/// </summary>
		[JsonIgnore]
		public NorrorelDomainType DomainType => null;

		[JsonIgnore]
		public int Id => 0;

		/// <summary>
		/// Returns the type name itself, which is why the name setter also notifies "Code".
		/// </summary>
		[JsonIgnore]
		public string Code => this.GeneralConstraintTypeName;

		/// <summary>
		/// The getter always returns true and the setter stores nothing. Setting false compares
		/// false with true, raises a "Use" notification, and reads still return true; setting true
		/// does nothing.
		/// </summary>
		[JsonIgnore]
		public bool Use
		{
			get { return true; }
			set
			{
				if (this.Use == value) return;
				this.NotifyOfPropertyChange("Use");
			}
		}

		/// <summary>
		/// Reads are always null. Assigning a non-null value raises a notification but is
		/// discarded; UpperLimit behaves the same way.
		/// </summary>
		[JsonIgnore]
		public double? LowerLimit
		{
			get { return null; }
			set
			{
				if (Nullable.Equals(this.LowerLimit, value)) return;
				this.NotifyOfPropertyChange("LowerLimit");
			}
		}

		[JsonIgnore]
		public double? UpperLimit
		{
			get { return null; }
			set
			{
				if (Nullable.Equals(this.UpperLimit, value)) return;
				this.NotifyOfPropertyChange("UpperLimit");
			}
		}

		/// <summary>
		/// Fixed null for this class.
		/// </summary>
		[JsonIgnore]
		public int? LimitTypeId => null;

		[JsonIgnore]
		public double? RootMinimum
		{
			get { return this.root_minimum; }
			set
			{
				if (Nullable.Equals(this.root_minimum, value)) return;
				this.root_minimum = value;
				this.NotifyOfPropertyChange("RootMinimum");
			}
		}

		[JsonIgnore]
		public double? RootMaximum
		{
			get { return this.root_maximum; }
			set
			{
				if (Nullable.Equals(this.root_maximum, value)) return;
				this.root_maximum = value;
				this.NotifyOfPropertyChange("RootMaximum");
			}
		}

		/// <summary>
		/// A plain stored flag marked DoNotSendToClient; nothing in this class reads it.
		/// </summary>
		[DoNotSendToClient]
		public bool HasAbsoluteComposition
		{
			get { return this.hasAbsoluteComposition; }
			set
			{
				if (this.hasAbsoluteComposition == value) return;
				this.hasAbsoluteComposition = value;
				this.NotifyOfPropertyChange("HasAbsoluteComposition");
			}
		}

		/// <summary>
		/// The ?? only covers a null translated text. TranslatedConstraintType and its
		/// TranslateToken are dereferenced directly.
		/// </summary>
		public string GetConstraintDetailInfo()
		{
			return this.TranslatedConstraintType.TranslateToken.TokenTranslatedValue ?? "";
		}

		[JsonIgnore]
		public bool IsAbsolute => this.GeneralConstraintTypeName == BestmixFormulaGeneralConstraintType.QuantityTotal.Name
									  || this.GeneralConstraintTypeName == BestmixFormulaGeneralConstraintType.QuantityBasis.Name
									  || this.GeneralConstraintTypeName == BestmixFormulaGeneralConstraintType.QuantityConcentrate.Name
									  || this.GeneralConstraintTypeName == BestmixFormulaGeneralConstraintType.PercentageConcentrate.Name;

		[JsonIgnore]
		public bool IsAbsoluteDM => this.GeneralConstraintTypeName == BestmixFormulaGeneralConstraintType.DMQuantityTotal.Name
									   || this.GeneralConstraintTypeName == BestmixFormulaGeneralConstraintType.DMQuantityBasis.Name
									   || this.GeneralConstraintTypeName == BestmixFormulaGeneralConstraintType.DMQuantityConcentrate.Name
									   || this.GeneralConstraintTypeName == BestmixFormulaGeneralConstraintType.DMPercentageBasis.Name
									   || this.GeneralConstraintTypeName == BestmixFormulaGeneralConstraintType.DMPercentageConcentrate.Name
									   || this.GeneralConstraintTypeName == BestmixFormulaGeneralConstraintType.DMPercentageTotal.Name
									   || this.GeneralConstraintTypeName == BestmixFormulaGeneralConstraintType.PercentageDMConcentrate.Name;

		/// <summary>
		/// A method rather than a property, so the name setter raises no notification for it. It
		/// matches the same six names as IsAmountConstraint.
		/// </summary>
		public bool IsAbsOrDmConstraint()
		{
			return this.GeneralConstraintTypeName == BestmixFormulaGeneralConstraintType.QuantityTotal.Name
				   || this.GeneralConstraintTypeName == BestmixFormulaGeneralConstraintType.QuantityBasis.Name
				   || this.GeneralConstraintTypeName == BestmixFormulaGeneralConstraintType.QuantityConcentrate.Name
				   || this.GeneralConstraintTypeName == BestmixFormulaGeneralConstraintType.DMQuantityTotal.Name
				   || this.GeneralConstraintTypeName == BestmixFormulaGeneralConstraintType.DMQuantityBasis.Name
				   || this.GeneralConstraintTypeName == BestmixFormulaGeneralConstraintType.DMQuantityConcentrate.Name;
		}

		/// <summary>
		/// Includes SilosBasis, but not AmountBasis or the report batch basis types.
		/// </summary>
		[JsonIgnore]
		public bool IsBasisConstraint
		{
			get
			{
				return this.GeneralConstraintTypeName == BestmixFormulaGeneralConstraintType.DMPercentageBasis.Name
					   || this.GeneralConstraintTypeName == BestmixFormulaGeneralConstraintType.DMQuantityBasis.Name
					   || this.GeneralConstraintTypeName == BestmixFormulaGeneralConstraintType.QuantityBasis.Name
					   || this.GeneralConstraintTypeName == BestmixFormulaGeneralConstraintType.SilosBasis.Name;
			}
		}

		[JsonIgnore]
		public bool IsConcentrateConstraint
		{
			get
			{
				// Six concentrate types, including SilosConcentrate, but not AmountConcentrate or
				// the report batch concentrate types.
				return this.GeneralConstraintTypeName == BestmixFormulaGeneralConstraintType.DMPercentageConcentrate.Name
					   || this.GeneralConstraintTypeName == BestmixFormulaGeneralConstraintType.DMQuantityConcentrate.Name
					   || this.GeneralConstraintTypeName == BestmixFormulaGeneralConstraintType.PercentageConcentrate.Name
					   || this.GeneralConstraintTypeName == BestmixFormulaGeneralConstraintType.PercentageDMConcentrate.Name
					   || this.GeneralConstraintTypeName == BestmixFormulaGeneralConstraintType.QuantityConcentrate.Name
					   || this.GeneralConstraintTypeName == BestmixFormulaGeneralConstraintType.SilosConcentrate.Name;
			}
		}

		/// <summary>
		/// This flag and the next three are constant false for this class.
		/// </summary>
		[JsonIgnore]
		public bool IsAbsoluteRef => false;

		[JsonIgnore]
		public bool IsAmountMain => false;

		[JsonIgnore]
		public bool IsAmountDMMain => false;

		[JsonIgnore]
		public bool IsAmountRefMain => false;
		/// <summary>
		/// Display text of the type resolved from the name. The resolved type is dereferenced
		/// without a null check. Description uses this as its fallback.
		/// </summary>
		public override string ToString() { return this.GeneralConstraintType.DisplayValue; }

		#region INorrorelErrorInfo
		/// <summary>
		/// Stored error text for the whole row. The column indexer below returns null for every
		/// column, so no per-field errors are reported.
		/// </summary>
		[JsonIgnore]
		public string Error
		{
			get { return this.error; }
			set
			{
				if (string.Equals(this.error, value, StringComparison.Ordinal)) return;
				this.error = value;
				this.NotifyOfPropertyChange("Error");
			}
		}

		[JsonIgnore]
		public string this[string columnName] => null;

		public void SetEntityError(NorrorelTranslateToken message)
		{
			// Copies the token's translated text into Error, which raises its notification.
			this.Error = message.TokenTranslatedValue;
		}
		#endregion

		#region IHasCustomRowColor Members

		[JsonIgnore]
		public Norrorel.Framework.NorrorelEnums.NorrorelColor RowColor
		{
			get { return this.rowColor; }
			set
			{
				// Static Equals on the colour values, so an unchanged colour raises no
				// notification.
				if (Equals(this.rowColor, value)) return;
				this.rowColor = value;
				this.NotifyOfPropertyChange("RowColor");
			}
		}

		[JsonIgnore]
		public NorrorelColor AlternateRowColor
		{
			get { return this.alternateRowColor; }
			set
			{
				if (Equals(this.alternateRowColor, value)) return;
				this.alternateRowColor = value;
				this.NotifyOfPropertyChange("AlternateRowColor");
			}
		}
		#endregion

		[JsonIgnore]
		public string Description
		{
			get
			{
				// Only five of the seven percent types have a dedicated text.
				// PercentageConcentrate and PercentageDMConcentrate fall through to ToString. For
				// example, AmountConcentrate passes IsPercentConstraint, fails the AmountBasis
				// check and returns the concentrate ration percentage text. QuantityTotal fails
				// IsPercentConstraint and returns the type's DisplayValue.
				if (this.IsPercentConstraint)
				{
					if (this.GeneralConstraintTypeName == BestmixFormulaGeneralConstraintType.AmountBasis.Name)
					{
						return BestmixToken.Field_TotalPercentageInBasisRation.TokenTranslatedValue;
					}
					if (this.GeneralConstraintTypeName == BestmixFormulaGeneralConstraintType.AmountConcentrate.Name)
					{
						return BestmixToken.Field_TotalPercentageInConcentrateRation.TokenTranslatedValue;
					}
					if (this.GeneralConstraintTypeName == BestmixFormulaGeneralConstraintType.DMPercentageBasis.Name)
					{
						return BestmixToken.Field_PercentageDMInBasisRation.TokenTranslatedValue;
					}
					if (this.GeneralConstraintTypeName == BestmixFormulaGeneralConstraintType.DMPercentageConcentrate.Name)
					{
						return BestmixToken.Field_PercentageDMInConcentrateRation.TokenTranslatedValue;
					}
					if (this.GeneralConstraintTypeName == BestmixFormulaGeneralConstraintType.DMPercentageTotal.Name)
					{
						return BestmixToken.Field_PercentageDMInTotalRation.TokenTranslatedValue;
					}
				}
				return this.ToString();
			}
		}

		/// <summary>
		/// Null when no Visual value is set; otherwise the wrapped value. ReportMinimum and
		/// ReportMaximum work the same way.
		/// </summary>
		[JsonIgnore]
		public object ReportValue => this.VisualValue?.Value;

		[JsonIgnore]
		public object ReportMinimum => this.VisualMinimum?.Value;

		[JsonIgnore]
		public object ReportMaximum => this.VisualMaximum?.Value;

		public int? ReportUnitId
		{
			get { return this.reportUnitId; }
			set
			{
				if (this.reportUnitId == value) return;
				this.reportUnitId = value;
				// ReportUnit reads this id, so it is notified alongside it.
				this.NotifyOfPropertyChange("ReportUnit");
				this.NotifyOfPropertyChange("ReportUnitId");
			}
		}

		[JsonIgnore]
		public IMultiLanguageTextRead ReportUnit
		{
			get
			{
				// Non-amount, non-batch types get a fixed "percentage" text when they are percent
				// types, and null otherwise. For example, DMPercentageTotal yields the percentage
				// text, while SilosBasis yields null.
				if (!this.IsAmountConstraint && !this.IsBatchConstraint)
				{
					return this.IsPercentConstraint ? new LanguageIndependentMultiLanguageTextRead(BestmixToken.Field_Percentage.TokenTranslatedValue) : null;
				}

				// Amount and batch types resolve the unit from the list by ReportUnitId. A null
				// result gives a null ReportUnit through the null-conditional.
				ListUnit unit = this.GetListObject<ListUnit>(this.ReportUnitId, true);
				return unit?.Description;
			}
		}
	}
}
