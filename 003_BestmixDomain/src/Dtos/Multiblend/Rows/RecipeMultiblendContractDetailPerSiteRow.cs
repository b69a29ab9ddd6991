/*
 * Holds one contract's constraint values for one site as a bindable row, raising property-change
 * notifications so bound views refresh. A row is usually built from a ListSite, then filled by
 * SetContractConstraint and later refreshed by UpdateContractConstraint. Its DomainKey combines
 * contract id, the contract domain type name, the constraint type name and site id. Setters return
 * early when the value is unchanged, so notifications fire only on real changes. Derived values
 * such as DomainKey, ContractTypedId and VisualConsumptionDiff are announced by the setters of the
 * fields they depend on.
 */
using System;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;
using Norrorel.Framework.Extensions;

namespace Bestmix.Domain.Dtos.Multiblend.Rows
{
	public class RecipeMultiblendContractDetailPerSiteRow : OverwritableObjectWithListObjects,
		IMaterialsDetailPerSiteRow
	{
		private int contractId;
		private int dimensionId;
		private string dimension;
		private string contractConstraintTypeName;
		private int siteId;
		private string site;
		private bool use;
		private double? visualMinimum;
		private double? visualMaximum;
		private double? visualConsumption;
		private double? visualPreviousSolutionConsumption;
		private double? visualCostPerUnit;
		private double? visualFrom;
		private double? visualTill;
		private double? visualLowerPrice;
		private double? visualUpperPrice;
		private double? visualPrice;
		private string error;
		private NorrorelColor rowColor;
		private NorrorelColor alternateRowColor;

		/// <summary>
		/// Parameterless constructor marked for Newtonsoft.Json; properties tagged JsonIgnore are
		/// neither written nor restored.
		/// </summary>
		[JsonConstructor]
		public RecipeMultiblendContractDetailPerSiteRow()
		{
		}

		/// <summary>
		/// Fills only the site part of the key; the contract side stays at defaults until
		/// SetContractConstraint runs.
		/// </summary>
		public RecipeMultiblendContractDetailPerSiteRow(ListSite site)
		{
			SiteId = site.Id;
			Site = site.DescriptionOrNoDescription;
		}

		/// <summary>
		/// Setting ContractId, ContractConstraintTypeName or SiteId also raises a change for this
		/// key, because each is part of it.
		/// </summary>
		public string DomainKey
			=> CreateDomainKey(ContractId, BestmixDomainType.Contract.Name,
				contractConstraintTypeName, SiteId);

		[DomainKeyField(1)]
		public int ContractId
		{
			get { return contractId; }
			set
			{
				if (contractId == value)
				{
					return;
				}

				contractId = value;

				// ContractTypedId and MaterialId are read from contractId, so they are announced
				// as changed along with it.
				NotifyOfPropertyChange(() => DomainKey);
				NotifyOfPropertyChange(() => ContractTypedId);
				NotifyOfPropertyChange(() => MaterialId);
				NotifyOfPropertyChange(() => ContractId);
			}
		}

		[JsonIgnore]
		public NorrorelTypedId ContractTypedId => NorrorelTypedId.Create(BestmixDomainType.Contract.Name, ContractId);

		[JsonIgnore]
		public int MaterialId
		{
			// MaterialId is an alias of ContractId, letting the row serve as a material row;
			// writing it writes ContractId.
			get => ContractId;
			set
			{
				if (MaterialId == value)
				{
					return;
				}

				ContractId = value;
				NotifyOfPropertyChange(() => MaterialId);
			}
		}

		[JsonIgnore]
		public string MaterialTypeName
		{
			// The type name is fixed to the contract domain type, whatever value is assigned.
			get => BestmixDomainType.Contract.Name;
			set
			{
				if (MaterialTypeName.EqualsIgnoreCase(value))
				{
					return;
				}

				NotifyOfPropertyChange(() => MaterialTypeName);
			}
		}
		
		[JsonIgnore]
		public int DimensionId
		{
			get => dimensionId;
			set
			{
				if (dimensionId == value)
				{
					return;
				}

				dimensionId = value;
				NotifyOfPropertyChange(() => DimensionId);
			}
		}

		[JsonIgnore]
		public string Dimension
		{
			get => dimension;
			set
			{
				// Comparison ignores case, so a value that differs only in letter case is not
				// stored and raises no notification; Site, ContractConstraintTypeName and Error
				// behave the same.
				if (dimension.EqualsIgnoreCase(value))
				{
					return;
				}

				dimension = value;
				NotifyOfPropertyChange(() => Dimension);
			}
		}

		public string ContractConstraintTypeName
		{
			get => contractConstraintTypeName;
			set
			{
				if (contractConstraintTypeName.EqualsIgnoreCase(value))
				{
					return;
				}

				contractConstraintTypeName = value;

				NotifyOfPropertyChange(() => DomainKey);
				NotifyOfPropertyChange(() => ContractConstraintTypeName);
			}
		}

		[DomainKeyField(2)]
		public int SiteId
		{
			get => siteId;
			set
			{
				if (siteId == value)
				{
					return;
				}

				siteId = value;

				NotifyOfPropertyChange(() => DomainKey);
				NotifyOfPropertyChange(() => SiteId);
			}
		}

		public string Site
		{
			get => site;
			set
			{
				if (site.EqualsIgnoreCase(value))
				{
					return;
				}

				site = value;
				NotifyOfPropertyChange(() => Site);
			}
		}

		/// <summary>
		/// Copies a full constraint onto the row and returns the same instance so calls can be
		/// chained; a null constraint throws ArgumentNullException before any field changes.
		/// </summary>
		public RecipeMultiblendContractDetailPerSiteRow SetContractConstraint(
			FormulaProjectContractMaterialConstraint contractConstraint)
		{
			if (contractConstraint == null)
			{
				throw new ArgumentNullException(nameof(contractConstraint));
			}

			ContractId = contractConstraint.Id;
			Use = contractConstraint.Use;
			VisualConsumption = contractConstraint.VisualConsumption;
			VisualPreviousSolutionConsumption = contractConstraint.VisualPreviousSolutionConsumption;
			VisualMinimum = contractConstraint.VisualMinimum;
			VisualMaximum = contractConstraint.VisualMaximum;
			VisualCostPerUnit = contractConstraint.VisualCostUnit;
			VisualFrom = contractConstraint.VisualCostFrom;
			VisualTill = contractConstraint.VisualCostTill;
			VisualLowerPrice = contractConstraint.VisualLowerPrice;
			VisualUpperPrice = contractConstraint.VisualUpperPrice;

			return this;
		}

		/// <summary>
		/// A null constraint is ignored. Only Use, VisualMinimum and VisualMaximum are refreshed;
		/// ContractId, consumption, cost and price fields keep their earlier values.
		/// </summary>
		public void UpdateContractConstraint(FormulaProjectContractMaterialConstraint contractConstraint)
		{
			if (contractConstraint != null)
			{
				Use = contractConstraint.Use;
				VisualMinimum = contractConstraint.VisualMinimum;
				VisualMaximum = contractConstraint.VisualMaximum;
			}
		}

		public bool Use
		{
			get => use;
			set
			{
				if (use == value)
				{
					return;
				}

				use = value;
				NotifyOfPropertyChange(() => Use);
			}
		}

		public double? VisualMinimum
		{
			get => visualMinimum;
			set
			{
				// For double? the comparison treats two nulls as equal and null against a number
				// as different, so clearing a value still notifies.
				if (visualMinimum == value)
				{
					return;
				}

				visualMinimum = value;
				NotifyOfPropertyChange(() => VisualMinimum);
			}
		}

		public double? VisualMaximum
		{
			get => visualMaximum;
			set
			{
				if (visualMaximum == value)
				{
					return;
				}

				visualMaximum = value;
				NotifyOfPropertyChange(() => VisualMaximum);
			}
		}

		public double? VisualConsumption
		{
			get => visualConsumption;
			set
			{
				if (visualConsumption == value)
				{
					return;
				}

				visualConsumption = value;
				// The difference depends on this value, so it is announced before the property
				// itself.
				NotifyOfPropertyChange(() => VisualConsumptionDiff);
				NotifyOfPropertyChange(() => VisualConsumption);
			}
		}

		public double? VisualPreviousSolutionConsumption
		{
			get => visualPreviousSolutionConsumption;
			set
			{
				if (visualPreviousSolutionConsumption == value)
				{
					return;
				}

				visualPreviousSolutionConsumption = value;
				NotifyOfPropertyChange(() => VisualConsumptionDiff);
				NotifyOfPropertyChange(() => VisualPreviousSolutionConsumption);
			}
		}

		public double? VisualConsumptionDiff
		{
			get
			{
				double? visualConsumptionValue = VisualConsumption;
				double? visualPrevSolutionConsumpValue = VisualPreviousSolutionConsumption;

				// Null when either side is null, e.g. 12.5 and null gives null; otherwise the
				// plain difference, e.g. 12.5 - 10.0 = 2.5.
				return visualConsumptionValue.HasValue && visualPrevSolutionConsumpValue.HasValue
					? visualConsumptionValue.GetValueOrDefault() -
					  visualPrevSolutionConsumpValue.GetValueOrDefault()
					: (double?) null;
			}
		}

		public double? VisualCostPerUnit
		{
			get => visualCostPerUnit;
			set
			{
				if (visualCostPerUnit == value)
				{
					return;
				}

				visualCostPerUnit = value;
				NotifyOfPropertyChange(() => VisualCostPerUnit);
			}
		}

		public double? VisualFrom
		{
			get => visualFrom;
			set
			{
				if (visualFrom == value)
				{
					return;
				}

				visualFrom = value;
				NotifyOfPropertyChange(() => VisualFrom);
			}
		}

		public double? VisualTill
		{
			get => visualTill;
			set
			{
				if (visualTill == value)
				{
					return;
				}

				visualTill = value;
				NotifyOfPropertyChange(() => VisualTill);
			}
		}

		public double? VisualLowerPrice
		{
			get => visualLowerPrice;
			set
			{
				if (visualLowerPrice == value)
				{
					return;
				}

				visualLowerPrice = value;
				NotifyOfPropertyChange(() => VisualLowerPrice);
			}
		}

		public double? VisualUpperPrice
		{
			get => visualUpperPrice;
			set
			{
				if (visualUpperPrice == value)
				{
					return;
				}

				visualUpperPrice = value;
				NotifyOfPropertyChange(() => VisualUpperPrice);
			}
		}

		/// <summary>
		/// Method form of the VisualPrice setter; the same unchanged-value check applies.
		/// </summary>
		public void SetPrice(double? visualPrice) => VisualPrice = visualPrice;

		public double? VisualPrice
		{
			get => visualPrice;
			set
			{
				if (visualPrice == value)
				{
					return;
				}

				visualPrice = value;
				NotifyOfPropertyChange(() => VisualPrice);
			}
		}

		[JsonIgnore]
		public string Error
		{
			get => error;
			set
			{
				if (error.EqualsIgnoreCase(value))
				{
					return;
				}

				error = value;
				NotifyOfPropertyChange(() => Error);
			}
		}

		[JsonIgnore]
		public string this[string columnName] => null;

		/// <summary>
		/// Stores the token's already translated text, so Error holds display text rather than the
		/// token.
		/// </summary>
		public void SetEntityError(NorrorelTranslateToken message)
		{
			Error = message.TokenTranslatedValue;
		}

		[JsonIgnore]
		public NorrorelColor RowColor
		{
			get => rowColor;
			set
			{
				// Static object.Equals is used so a null current or new color is handled without a
				// null reference.
				if (Equals(rowColor, value))
				{
					return;
				}

				rowColor = value;
				NotifyOfPropertyChange(() => RowColor);
			}
		}

		[JsonIgnore]
		public NorrorelColor AlternateRowColor
		{
			get => alternateRowColor;
			set
			{
				if (Equals(alternateRowColor, value))
				{
					return;
				}

				alternateRowColor = value;
				NotifyOfPropertyChange(() => AlternateRowColor);
			}
		}

		/// <summary>
		/// Combines the typed contract id and the site description.
		/// </summary>
		public override string ToString() => $"{ContractTypedId} - {Site}";
	}
}
