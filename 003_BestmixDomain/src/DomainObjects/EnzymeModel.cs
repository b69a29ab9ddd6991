using System;
using System.ComponentModel;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Exceptions;
using Newtonsoft.Json;

namespace Bestmix.Domain.DomainObjects
{
	/// <summary>
	/// An enzyme model.
	/// </summary>
	public sealed class EnzymeModel : DomainObjectWithCodeDescFolder, IHasEnzymeInclusionRates, IHasDomainSubType<BestmixEnzymeModelType>, IHasDomainSubType
	{
		#region Fields

		private int? previewIngredient;
		private int? activityNutrientId;
		private int? unitSystemId;
		private int? phytateNutrientId;
		private double? phytateMaximumUse;
		private bool ignorePhytateInPremix;
		private EnzymeContent content;
		private EnzymeDiminishingEffectivenessCollection diminishingEffectiveness;
		/// <summary>
		/// The stored value may be a factor; displayDefaultValue holds the FTU translation and is
		/// set separately, not derived here.
		/// </summary>
		private double? defaultValue;		// Default inclusion rate. This is the actual (stored) value (which might be a factor)
		private double? displayDefaultValue;	// Default inclusion rate translated into FTU. Used only for display purposes
		private string enzymeModelType;

		#endregion


		#region Constructors

		/// <summary>
		/// Default constructor
		/// </summary>
		public EnzymeModel()
		{
			// Both collections start non-null, so EnzymeInclusionRates can be read right after
			// construction unless Content is later set to null.
			Content = new EnzymeContent();
			DiminishingEffectiveness = new EnzymeDiminishingEffectivenessCollection();
		}

		#endregion


		#region Properties

		#region DomainKey

		/// <summary>
		/// Return a domain key.
		/// </summary>
		[JsonIgnore]
		public override string DomainKey => CreateDomainKey(Code, DomainSubTypeName);

		/// <summary>
		/// Return a security key.
		/// </summary>
		[JsonIgnore]
		public override string SecurityKey => CreateSecurityKey(FolderId);

		#endregion


		#region EnzymeModelType

		/// <summary>
		/// The hassle-free way of retreiving the enzyme model type
		/// </summary>
		[JsonIgnore]
		public BestmixEnzymeModelType EnzymeModelType => BestmixEnzymeModelType.GetByName(DomainSubTypeName);

		#endregion


		#region FolderId

		/// <summary>
		/// The Folder the object belongs to
		/// </summary>
		[Browsable(false)]
		[FieldToken("Field_Folder")]
		[ProtectedField, ReadOnlyForExistingEntity, RequiredField, AlwaysAvailableField, DatabaseField]
		public override int FolderId
		{
			get => base.FolderId;
			set
			{
				// The base setter raises Folder and FolderId; only SecurityKey is added here
				// because it is derived from the folder.
				if (FolderId == value)
					return;

				base.FolderId = value;
				NotifyOfPropertyChange(nameof(SecurityKey));
			}
		}

		#endregion


		#region PreviewIngredient

		/// <summary>
		/// The ingredient to use when previewing the enzyme
		/// </summary>
		[FieldToken("Field_EnzymeIngredientForPreview")]
		[AlwaysAvailableField, DatabaseField, RequiredField, ProtectedField]
		public int? PreviewIngredientId
		{
			get => previewIngredient;
			set
			{
				// Equals on nullable ints treats two nulls as equal, so setting null twice raises
				// no notification.
				if (Equals(previewIngredient, value))
					return;

				previewIngredient = value;
				NotifyOfPropertyChange(nameof(PreviewIngredient));
				NotifyOfPropertyChange(nameof(PreviewIngredientId));
			}
		}

		/// <summary>
		/// The ingredient to use when previewing the enzyme
		/// </summary>
		[JsonIgnore]
		public ListIngredient PreviewIngredient => GetListObject<ListIngredient>(PreviewIngredientId);
		
		#endregion


		#region ActivityNutrient

		/// <summary>
		/// The nutrient that determines the activity of this enzyme.
		/// If this is null, the enzyme is said to be an inhibitor.
		/// </summary>
		[FieldToken("Field_EnzymeActivityNutrient")]
		[AlwaysAvailableField, DatabaseField, RequiredField, ProtectedField]
		public int? ActivityNutrientId
		{
			get => activityNutrientId;
			set
			{
				if (Equals(activityNutrientId, value))
					return;

				activityNutrientId = value;
				NotifyOfPropertyChange(nameof(ActivityNutrient));
				// The formatter depends on both ActivityNutrientId and UnitSystemId, so both
				// setters must raise it.
				NotifyOfPropertyChange(nameof(ActivityNutrientDisplayFormatter));
				NotifyOfPropertyChange(nameof(ActivityNutrientId));
			}
		}

		/// <summary>
		/// The nutrient that determines the activity of this enzyme.
		/// If this is null, the enzyme is said to be an inhibitor.
		/// </summary>
		[JsonIgnore]
		public ListNutrient ActivityNutrient => GetListObject<ListNutrient>(ActivityNutrientId);

		/// <summary>
		/// The display formatter for the activity nutrient.
		/// </summary>
		[JsonIgnore]
		public NutrientDisplayFormatter ActivityNutrientDisplayFormatter
		{
			get
			{
				// Returns null when no unit system is set or found.
				var unitSystem = GetListObject<ListUnitSystem>(UnitSystemId);
				return unitSystem?.GetFormatter(ActivityNutrientId);
			}
		}

		/// <summary>
		/// The unit system for the activity nutrient.
		/// </summary>
		public int? UnitSystemId
		{
			get => unitSystemId;
			set
			{
				if (Equals(unitSystemId, value))
					return;

				unitSystemId = value;
				NotifyOfPropertyChange(nameof(ActivityNutrientDisplayFormatter));
				NotifyOfPropertyChange(nameof(UnitSystemId));
			}
		}

		#endregion


		#region PhytateNutrient

		/// <summary>
		/// The nutrient that determines the amount of phytate of this enzyme.
		/// If this is null, the enzyme is not degrading phytate.
		/// </summary>
		[FieldToken("Field_EnzymePhytateNutrient")]
		[AlwaysAvailableField, DatabaseField, ProtectedField]
		public int? PhytateNutrientId
		{
			get => phytateNutrientId;
			set
			{
				if (Equals(phytateNutrientId, value))
					return;

				phytateNutrientId = value;
				NotifyOfPropertyChange(nameof(PhytateNutrient));
				NotifyOfPropertyChange(nameof(PhytateNutrientId));
			}
		}

		/// <summary>
		/// The nutrient that determines the amount of phytate of this enzyme.
		/// If this is null, the enzyme is not degrading phytate.
		/// </summary>
		[JsonIgnore]
		public ListNutrient PhytateNutrient => GetListObject<ListNutrient>(PhytateNutrientId);

		/// <summary>
		/// The maximum use of PhytateNutiren in eg. a formula
		/// </summary>
		[FieldToken("Field_EnzymePhytateMaximumUse")]
		[AlwaysAvailableField, DatabaseField]
		public double? PhytateMaximumUse
		{
			get => phytateMaximumUse;
			set
			{
				if (Equals(phytateMaximumUse, value))
					return;

				phytateMaximumUse = value;
				// The percent view is derived from this value, so it must be refreshed whenever
				// the stored fraction changes.
				NotifyOfPropertyChange(nameof(PhytateMaximumUsePercent));
				NotifyOfPropertyChange(nameof(PhytateMaximumUse));
			}
		}

		/// <summary>
		/// Indicates if this master degrades Phytate at premix. If this flag
		/// is set then the degrading effect will not appear in a premix using this master.
		/// </summary>
		[FieldToken("Field_IgnorePhytateInPremix")]
		[DatabaseField]
		public bool IgnorePhytateInPremix
		{
			get => ignorePhytateInPremix;
			set
			{
				if (ignorePhytateInPremix == value) 
					return;
				
				ignorePhytateInPremix = value;
				NotifyOfPropertyChange(nameof(IgnorePhytateInPremix));
			}
		}

		/// <summary>
		/// The content of the enzyme (specifically the EnzymeInclusionRates).
		/// </summary>
		[DatabaseField, RefMapId(130)]
		public EnzymeContent Content
		{
			get => content;
			set
			{
				if (Equals(content, value))
					return;

				content = value;
				// EnzymeInclusionRates reads through Content, so replacing Content must refresh it
				// too.
				NotifyOfPropertyChange(nameof(EnzymeInclusionRates));
				NotifyOfPropertyChange(nameof(Content));
			}
		}

		/// <summary>
		/// The diminishing effectiveness of the enzyme.
		/// </summary>
		[DatabaseField, RefMapId(131)]
		public EnzymeDiminishingEffectivenessCollection DiminishingEffectiveness
		{
			get => diminishingEffectiveness;
			set
			{
				if (Equals(diminishingEffectiveness, value))
					return;

				diminishingEffectiveness = value;
				NotifyOfPropertyChange(nameof(DiminishingEffectiveness));
			}
		}
		
		/// <summary>
		/// The default enzyme inclusion rate. This is the actual (stored) value (which might be a factor).
		/// </summary>
		public double? DefaultValue
		{
			get => defaultValue;
			set
			{
				if (Equals(defaultValue, value))
					return;

				defaultValue = value;
				NotifyOfPropertyChange(nameof(DefaultValue));
			}
		}

		/// <summary>
		/// Default inclusion rate translated into FTU. Used only for display purposes.
		/// </summary>
		public double? DisplayDefaultValue
		{
			get => displayDefaultValue;
			set
			{
				if (Equals(displayDefaultValue, value))
					return;

				displayDefaultValue = value;
				NotifyOfPropertyChange(nameof(DisplayDefaultValue));
			}
		}

		/// <summary>
		/// Maximum use of this enzyme in percent
		/// </summary>
		[JsonIgnore]
		public double? PhytateMaximumUsePercent
		{
			// Stored as a fraction, shown as a percent: a stored 0.25 reads as 25. Null stays null
			// in both directions.
			get => PhytateMaximumUse * 100;
			set
			{
				// Compares with the derived percent, so an unchanged value raises nothing; a
				// changed one also raises PhytateMaximumUse through its setter.
				if (Equals(PhytateMaximumUsePercent, value))
					return;
				
				// Dividing 25 by 100 stores 0.25; the stored fraction goes through its own setter
				// so both notifications fire.
				PhytateMaximumUse = value / 100;
				NotifyOfPropertyChange(nameof(PhytateMaximumUsePercent));
			}
		}

		/// <summary>
		/// The datatype specific values for the enzyme.
		/// </summary>
		[JsonIgnore]
		public EnzymeInclusionRateCollection EnzymeInclusionRates => Content.EnzymeInclusionRates;

		/// <summary>
		/// A string identifying the enzyme model type
		/// </summary>
		[FieldToken("Field_EnzymeType")]
		[EnumNameField(nameof(DomainSubType))]
		[DomainKeyField(2), DatabaseField, ReadOnlyForExistingEntity, RequiredField, AlwaysAvailableField, ProtectedField]
		public string DomainSubTypeName
		{
			get => enzymeModelType;
			set
			{
				// An ordinal comparison means names differing only in case count as a change and
				// alter the domain key.
				if (string.Equals(enzymeModelType, value, StringComparison.Ordinal))
					return;
				
				enzymeModelType = value;
				// DomainKey, EnzymeModelType and DomainSubType are all derived from this name, so
				// each must be refreshed when it changes.
				NotifyOfPropertyChange(nameof(DomainKey));
				NotifyOfPropertyChange(nameof(EnzymeModelType));
				NotifyOfPropertyChange(nameof(DomainSubType));
				NotifyOfPropertyChange(nameof(DomainSubTypeName));
			}
		}

		/// <summary>
		/// Retrieves the domain sub type of the enzyme model.
		/// </summary>
		[FieldToken("Field_Type")]
		[OverviewField(10)]
		[JsonIgnore]
		public NorrorelDomainSubType DomainSubType => NorrorelDomainSubType.GetByName(DomainSubTypeName);

		#endregion
		
		#endregion
	}
}
