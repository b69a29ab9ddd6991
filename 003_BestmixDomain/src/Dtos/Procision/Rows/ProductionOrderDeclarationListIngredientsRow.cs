/*
 * A bindable row for a production order's declaration ingredient list. It wraps an optional
 * labeling detail row and sits in a tree through HierarchicalId and ParentId. The category and
 * ingredient ids, the minimum and maximum limits and their times-100 display forms are all read
 * live from the wrapped detail row. Priorities maps a priority id to editable value data and is
 * seeded from the detail row's priority rows. Every setter ignores an unchanged value and
 * otherwise notifies; string setters compare case-insensitively, so a change in letter case alone
 * is neither stored nor announced.
 */
namespace Bestmix.Domain.Dtos.Procision.Rows
{
	using Norrorel.Framework.NorrorelEnums;
	using Norrorel.Framework.Core;
	using Norrorel.Framework.DomainObjectInterfaces;
	using Norrorel.Framework.Extensions;
	using Bestmix.Domain.Blobs.Labels;
	using Bestmix.Domain.DomainTypes;
	using Bestmix.Domain.TranslateTokens;
	using System;
	using System.Collections.Generic;
	using JsonIgnoreAttribute = Newtonsoft.Json.JsonIgnoreAttribute;

	/// <summary>
	/// Row-level validation only: Error holds one message for the whole row, while the per-column
	/// indexer returns null for every column.
	/// </summary>
	public class ProductionOrderDeclarationListIngredientsRow : OverwritableObjectWithListObjects, IHierarchical, INorrorelErrorInfo, System.ComponentModel.IDataErrorInfo, IHasDisplaySequence, IHasCustomRowColor, IHasPriorityViolation
	{
		private LabelingListOfIngredientDetailRow labelingListOfIngredientDetailRow;

		private string description;

		/// <summary>
		/// The Visual values are stored exactly as callers set them; unlike VisualMinimum and the
		/// other limit properties, nothing derives them from the detail row.
		/// </summary>
		private double? visualValue;

        private double? visualNonWaterHydratedValue;

		private double? visualNonHydratedValue;

		private double? visualNonWaterValue;

		/// <summary>
		/// Starts empty rather than null, so the constructor can write into it directly and
		/// PriorityIndexes yields nothing for a row built without a detail row.
		/// </summary>
		private Dictionary<int, ProductionOrderPriorityData> priorities = new Dictionary<int, ProductionOrderPriorityData>();

		private bool priorityViolation;

		/// <summary>
		/// HierarchicalId, ParentId and SiblingPosition place the row in the tree; a null ParentId
		/// is the only marker of a top-level row.
		/// </summary>
		private int hierarchicalId;

		private int? parentId;

		private int siblingPosition;

		private string error;

		private double? displaySequence;

		/// <summary>
		/// Colors are kept as names; RowColor and AlternateRowColor resolve them to NorrorelColor
		/// on every read.
		/// </summary>
		private string rowColorName;
		private string alternateRowColorName;

		/// <summary>
		/// Newtonsoft builds rows through this constructor and then assigns the non-ignored
		/// properties, including Priorities and the detail row, through their setters; the priority
		/// seeding of the other constructor does not run.
		/// </summary>
		[Newtonsoft.Json.JsonConstructor]
		public ProductionOrderDeclarationListIngredientsRow()
        {
        }

		/// <summary>
		/// Assigns through the properties, so change notifications fire during construction. With a
		/// detail row, each priority row becomes an integer, zero-decimal, editable entry keyed by
		/// its Id, and a repeated Id overwrites the earlier entry. Without one, Priorities stays
		/// empty.
		/// </summary>
		public ProductionOrderDeclarationListIngredientsRow(int hierarchicalId, int? parentId, LabelingListOfIngredientDetailRow labelingListOfIngredientDetailRow = null)
		{
			HierarchicalId = hierarchicalId;
			ParentId = parentId;
			LabelingListOfIngredientDetailRow = labelingListOfIngredientDetailRow;

			if (labelingListOfIngredientDetailRow != null)
			{
				foreach (LabelingListOfIngredientDetailPriorityRow priorityRow in labelingListOfIngredientDetailRow.Priorities)
				{
					Priorities[priorityRow.Id] = new ProductionOrderPriorityData
					{
						DataTypeName = NorrorelDataType.NumericInt.Name,
						NumberOfDecimals = 0,
						IsReadOnly = false,
						Value = priorityRow.Priority,
					};
				}
			}
		}

		public LabelingListOfIngredientDetailRow LabelingListOfIngredientDetailRow
		{
			get
			{
				return labelingListOfIngredientDetailRow;
			}

			set
			{
				if (Equals(labelingListOfIngredientDetailRow, value))
				{
					return;
				}

				labelingListOfIngredientDetailRow = value;

				// The computed properties below have no setters of their own, so swapping the
				// detail row is their only change and each one must be announced here.
				NotifyOfPropertyChange(nameof(DeclarationCategoryId));
				NotifyOfPropertyChange(nameof(DeclarationIngredientId));

				NotifyOfPropertyChange(nameof(NonWaterMinimum));
				NotifyOfPropertyChange(nameof(VisualNonWaterMinimum));

				NotifyOfPropertyChange(nameof(NonWaterMaximum));
				NotifyOfPropertyChange(nameof(VisualNonWaterMaximum));

				NotifyOfPropertyChange(nameof(Minimum));
				NotifyOfPropertyChange(nameof(VisualMinimum));

				NotifyOfPropertyChange(nameof(Maximum));
				NotifyOfPropertyChange(nameof(VisualMaximum));

				NotifyOfPropertyChange(nameof(IsMinimumDifferencePerc));

				NotifyOfPropertyChange(nameof(LabelingListOfIngredientDetailRow));
			}
		}

		[JsonIgnore]
		public int? DeclarationCategoryId => LabelingListOfIngredientDetailRow?.MaterialTypeName == BestmixDomainType.DeclarationCategory.Name ? LabelingListOfIngredientDetailRow.MaterialId : (int?)null;

		[JsonIgnore]
		public int? DeclarationIngredientId => LabelingListOfIngredientDetailRow?.VisualMaterialId ?? (LabelingListOfIngredientDetailRow?.MaterialTypeName == BestmixDomainType.DeclarationIngredient.Name ? LabelingListOfIngredientDetailRow.MaterialId : (int?)null);

		public string Description
		{
			get
			{
				return description;
			}

			set
			{
				if (string.Equals(description, value, StringComparison.OrdinalIgnoreCase))
				{
					return;
				}

				description = value;

				// IsMinimumDifferencePerc reads Description, so it is announced with it.
				NotifyOfPropertyChange(nameof(IsMinimumDifferencePerc));
				NotifyOfPropertyChange(nameof(Description));
			}
		}

		public double? VisualValue
		{
			get
			{
				return visualValue;
			}

			set
			{
				if (Equals(visualValue, value))
				{
					return;
				}

				visualValue = value;
				NotifyOfPropertyChange(nameof(VisualValue));
			}
		}

        public double? VisualNonWaterHydratedValue
        {
            get
            {
                return visualNonWaterHydratedValue;
            }

            set
            {
                if (Equals(visualNonWaterHydratedValue, value))
                {
                    return;
                }

                visualNonWaterHydratedValue = value;
                NotifyOfPropertyChange(nameof(VisualNonWaterHydratedValue));
            }
        }

        public double? VisualNonHydratedValue
		{
			get
			{
				return visualNonHydratedValue;
			}

			set
			{
				if (Equals(visualNonHydratedValue, value))
				{
					return;
				}

				visualNonHydratedValue = value;
				NotifyOfPropertyChange(nameof(VisualNonHydratedValue));
			}
		}

		public double? VisualNonWaterValue
		{
			get
			{
				return visualNonWaterValue;
			}

			set
			{
				if (Equals(visualNonWaterValue, value))
				{
					return;
				}

				visualNonWaterValue = value;
				NotifyOfPropertyChange(nameof(VisualNonWaterValue));
			}
		}

		[JsonIgnore]
		public double? NonWaterMinimum => LabelingListOfIngredientDetailRow?.NonWaterMinimum;

		[JsonIgnore]
		public double? NonWaterMaximum => LabelingListOfIngredientDetailRow?.NonWaterMaximum;

		[JsonIgnore]
		public double? VisualNonWaterMinimum => this.NonWaterMinimum * 100;

		[JsonIgnore]
		public double? VisualNonWaterMaximum => this.NonWaterMaximum * 100;

		[JsonIgnore]
		public double? Minimum => LabelingListOfIngredientDetailRow?.Minimum;

		[JsonIgnore]
		public double? Maximum => LabelingListOfIngredientDetailRow?.Maximum;

		[JsonIgnore]
		public double? VisualMinimum => this.Minimum * 100;

		[JsonIgnore]
		public double? VisualMaximum => this.Maximum * 100;

		public Dictionary<int, ProductionOrderPriorityData> Priorities
		{
			get
			{
				return priorities;
			}

			set
			{
				if (Equals(priorities, value))
				{
					return;
				}

				priorities = value;
				// PriorityIndexes returns the Keys of whichever dictionary is current, so
				// replacing the dictionary changes it too.
				NotifyOfPropertyChange(nameof(PriorityIndexes));
				NotifyOfPropertyChange(nameof(Priorities));
			}
		}

		public bool PriorityViolation
		{
			get
			{
				return priorityViolation;
			}

			set
			{
				if (priorityViolation == value)
				{
					return;
				}

				priorityViolation = value;
				NotifyOfPropertyChange(nameof(PriorityViolation));
			}
		}

		/// <summary>
		/// True only for a row without a detail row whose Description equals the
		/// Field_MinimumDifferencePerc token's default value. This comparison is case-sensitive,
		/// unlike the Description setter.
		/// </summary>
		public bool IsMinimumDifferencePerc => LabelingListOfIngredientDetailRow == null && Description == BestmixToken.Field_MinimumDifferencePerc.TokenDefaultValue;

		public IEnumerable<int> PriorityIndexes => Priorities.Keys;

		public object Priority(int priorityId)
		{
			// Gives the raw stored value, or null when GetValueForKey finds no entry for the id.
			return Priorities.GetValueForKey(priorityId)?.Value;
		}

		public int HierarchicalId
		{
			get
			{
				return hierarchicalId;
			}

			set
			{
				if (hierarchicalId == value)
				{
					return;
				}

				hierarchicalId = value;
				NotifyOfPropertyChange(nameof(HierarchicalId));
			}
		}

		public int? ParentId
		{
			get
			{
				return parentId;
			}

			set
			{
				if (Equals(parentId, value))
				{
					return;
				}

				parentId = value;
				NotifyOfPropertyChange(nameof(ParentId));
			}
		}

		public int SiblingPosition
		{
			get
			{
				return siblingPosition;
			}

			set
			{
				if (siblingPosition == value)
				{
					return;
				}

				siblingPosition = value;
				NotifyOfPropertyChange(nameof(SiblingPosition));
			}
		}

		[JsonIgnore]
		public string Error
		{
			get
			{
				return error;
			}

			set
			{
				if (string.Equals(error, value, StringComparison.OrdinalIgnoreCase))
				{
					return;
				}

				error = value;
				NotifyOfPropertyChange(nameof(Error));
			}
		}

		[JsonIgnore]
		public string this[string columnName] => null;

		public void SetEntityError(NorrorelTranslateToken message)
		{
			// Stores the translated text rather than the token, so the message stays in the
			// language active at the time of the call.
			Error = message.TokenTranslatedValue;
		}

		public double? DisplaySequence
		{
			get
			{
				return displaySequence;
			}
			set
			{
				if (Equals(displaySequence, value))
				{
					return;
				}

				displaySequence = value;
				NotifyOfPropertyChange(nameof(DisplaySequence));
			}
		}

		public string RowColorName
		{
			get
			{
				return rowColorName;
			}
			set
			{
				if (string.Equals(rowColorName, value, StringComparison.OrdinalIgnoreCase))
				{
					return;
				}

				rowColorName = value;
				// RowColor is derived from the name and has no field of its own, so it must be
				// announced whenever the name changes.
				NotifyOfPropertyChange(nameof(RowColor));
				NotifyOfPropertyChange(nameof(RowColorName));
			}
		}

		[JsonIgnore]
		public NorrorelColor RowColor
		{
			get
			{
				return NorrorelColor.GetByName(RowColorName);
			}
			set
			{
				// Compares resolved colors, then writes the name through RowColorName, which
				// raises both notifications; assigning null clears the name.
				if (Equals(RowColor, value))
				{
					return;
				}

				RowColorName = value?.Name;
				NotifyOfPropertyChange(nameof(RowColor));
			}
		}

		public string AlternateRowColorName
		{
			get
			{
				return alternateRowColorName;
			}
			set
			{
				if (string.Equals(alternateRowColorName, value, StringComparison.OrdinalIgnoreCase))
				{
					return;
				}

				alternateRowColorName = value;
				// AlternateRowColor is derived from this name, as RowColor is from RowColorName.
				NotifyOfPropertyChange(nameof(AlternateRowColor));
				NotifyOfPropertyChange(nameof(AlternateRowColorName));
			}
		}

		[JsonIgnore]
		public NorrorelColor AlternateRowColor
		{
			get
			{
				return NorrorelColor.GetByName(AlternateRowColorName);
			}
			set
			{
				// A null color clears AlternateRowColorName; otherwise the color's Name is stored
				// and resolved again on read.
				if (Equals(AlternateRowColor, value))
				{
					return;
				}

				AlternateRowColorName = value?.Name;
				NotifyOfPropertyChange(nameof(AlternateRowColor));
			}
		}
	}
}
