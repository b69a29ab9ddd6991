/*
 * Represents one row of a multiblend overview table of global material constraints as a
 * change-notifying object that can be serialized to JSON. Each constructor fills the row from one
 * source: a formula project material, an internal material constraint (a bin allocation) or a
 * contract. Material rows get their constraint values later through SetGlobalMaterialConstraint.
 * Every setter returns early when the value is unchanged. Otherwise it raises change notifications
 * for the property and for the computed properties that read it, such as DomainKey, Image and
 * AutomationId, so bound views stay in step.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;
using System;
using System.ComponentModel;

namespace Bestmix.Domain.Dtos.Multiblend.Rows
{
	/// <summary>
	///     Dit is de rij informatie die in BESTconsole (en acceptance) in de tabel met "global" leverancier constraints
	///     geplaats wordt. Zie ook <see cref="RecipeMultiblend" />.
	/// </summary>
	public class RecipeMultiblendMaterialOverviewRow : OverwritableObjectWithListObjects, IHasDomainKey, IHasNullableDimensionId, INorrorelErrorInfo, IDataErrorInfo, IHasCustomRowColor, IHasAutomationId
	{
		/// <summary>
		/// Backing fields for the notifying properties below; the key parts are id,
		/// materialTypeName, siteId, constraintTypeName and dimensionId, and DomainKey is rebuilt
		/// from them on each read.
		/// </summary>
		private int             id;
		private string          materialTypeName;
		private int             siteId;
		private string          site;
		private int?            dimensionId;
		private string          dimension;
		private int             dimensionSequence;
		private string          code;
		private string          description;
		private string          extendedDescription;
		private string          materialSite;
		private string          materialCustomer;
		private int?            materialVersion;
		private string          materialStatusDescription;
		private bool            isIngredient;
		private bool            isRecipeBase;
		private bool            isRecipe;
		private bool            isProduct;
		private bool            activeVersion;
		private bool            isFixedRecipe;
		private bool            isManualRecipe;
		private string          enzymeTypeName;
		private string          materialDomainKey;
		private double?         visualConsumption;
		private double?         visualPurchased;
		private bool            use;
		private double?         visualMinimum;
		private double?         visualMaximum;
		private string          constraintTypeName;
		private string          error;
		/// <summary>
		/// Colors set by the table view; like Error, they are excluded from JSON.
		/// </summary>
		private NorrorelColor      rowColor;
		private NorrorelColor      alternateRowColor;
		/// <summary>
		/// Parameterless constructor used by JSON deserialization, which then fills the row through
		/// its public setters.
		/// </summary>
		[JsonConstructor]
		public RecipeMultiblendMaterialOverviewRow()
		{
		}

		/// <summary>
		/// Builds a row for a project material. DimensionId is set here so that a later
		/// SetGlobalMaterialConstraint call can test it for -1 when it chooses the dimension label.
		/// </summary>
		public RecipeMultiblendMaterialOverviewRow(FormulaProjectMaterial projectMaterial, int? dimensionId, int dimensionSequence)
		{
			Id               = projectMaterial.Id;
			MaterialTypeName = projectMaterial.MaterialTypeName;
			// MaterialTypeName is already set from the project material; the material's own type
			// name is used only for the ingredient, recipe and product flags.
			SetFormulaProjectMaterial(projectMaterial);
			DimensionId = dimensionId;
			DimensionSequence = dimensionSequence;
		}

		/// <summary>
		/// Builds a read-only bin allocation row; constraintIndex only numbers the allocation in
		/// its description.
		/// </summary>
		public RecipeMultiblendMaterialOverviewRow(FormulaProjectInternalMaterialConstraint internalMaterialConstraint, int constraintIndex, int? dimensionId, int dimensionSequence)
		{
			Id               = internalMaterialConstraint.Id;
			MaterialTypeName = internalMaterialConstraint.DomainSubTypeName;
			Description      = BestmixToken.Field_Allocation.WithParams( constraintIndex );
			// DimensionId must be assigned before SetGlobalInternalMaterialConstraint, which
			// compares it with -1 to choose the global dimension label.
			DimensionId      = dimensionId;
			DimensionSequence = dimensionSequence;
			SetGlobalInternalMaterialConstraint( internalMaterialConstraint );
		}

		/// <summary>
		/// Builds a row for a contract, typed with the contract domain type name rather than a
		/// material type.
		/// </summary>
		public RecipeMultiblendMaterialOverviewRow(Contract contract, int? dimensionId, int dimensionSequence)
		{
			Id               = contract.Id;
			MaterialTypeName = BestmixDomainType.Contract.Name;
			DimensionId      = dimensionId;
			DimensionSequence = dimensionSequence;
			SetContract( contract );
		}

		[JsonIgnore]
		public string DomainKey
		{
			get
			{
				if( DimensionId.HasValue )
				{
					return CreateDomainKey( Id, MaterialTypeName, SiteId, ConstraintTypeName, DimensionId );
				}

				return CreateDomainKey( Id, MaterialTypeName, SiteId, ConstraintTypeName );
			}
		}

		[ProtectedField]
		[DomainKeyField(1)]
		public int Id
		{
			get => id;
			set
			{
				// An unchanged value raises no events. A change also invalidates DomainKey and
				// MaterialTypedId, which both read Id.
				if( id == value )
					return;
				id = value;
				this.NotifyOfPropertyChange( "DomainKey" );
				this.NotifyOfPropertyChange( "MaterialTypedId" );
				this.NotifyOfPropertyChange( "Id" );
			}

		}

		[ProtectedField]
		[RequiredField]
		[DomainKeyField(2)]
		public string MaterialTypeName
		{
			get => materialTypeName;
			set
			{
				// Ordinal comparison, so names that differ only in case count as a change.
				if( string.Equals( materialTypeName , value , StringComparison.Ordinal ) )
					return;
				materialTypeName = value;
				this.NotifyOfPropertyChange( "DomainKey" );
				this.NotifyOfPropertyChange( "MaterialType" );
				this.NotifyOfPropertyChange( "Image" );
				this.NotifyOfPropertyChange( "MaterialTypedId" );
				this.NotifyOfPropertyChange( "AutomationId" );
				this.NotifyOfPropertyChange( "MaterialTypeName" );
			}

		}

		[JsonIgnore]
		public NorrorelDomainType MaterialType => NorrorelDomainType.GetByName( MaterialTypeName );

		[JsonIgnore]
		public NorrorelTypedId MaterialTypedId => NorrorelTypedId.Create( MaterialTypeName , Id );

		[ProtectedField]
		[RequiredField]
		[DomainKeyField(3)]
		public int SiteId
		{
			get => siteId;
			set
			{
				if( siteId == value )
					return;
				siteId = value;
				this.NotifyOfPropertyChange( "DomainKey" );
				this.NotifyOfPropertyChange( "SiteId" );
			}

		}

		public string Site
		{
			get => site;
			set
			{
				if( string.Equals( site , value , StringComparison.Ordinal ) )
					return;
				site = value;
				this.NotifyOfPropertyChange( "Site" );
			}

		}

		[ProtectedField]
		[DomainKeyField(5)]
		[JsonProperty( PropertyName = "Dim" )]
		public int? DimensionId
		{
			get => dimensionId;
			set
			{
				if( dimensionId == value )
					return;
				dimensionId = value;
				this.NotifyOfPropertyChange( "DomainKey" );
				this.NotifyOfPropertyChange( "DimensionId" );
			}

		}

		public string Dimension
		{
			get => dimension;
			set
			{
				if( string.Equals( dimension , value , StringComparison.Ordinal ) )
					return;
				dimension = value;
				this.NotifyOfPropertyChange( "Dimension" );
			}

		}

		public int DimensionSequence
		{
			get => dimensionSequence;
			set
			{
				if( dimensionSequence == value )
					return;
				dimensionSequence = value;
				this.NotifyOfPropertyChange( "DimensionSequence" );
			}

		}

		/// <summary>
		/// Copies material data, then the project-specific description and enzyme type. SetMaterial
		/// must run first, because the recipe checks read the IsRecipe flag it sets.
		/// </summary>
		private void SetFormulaProjectMaterial(FormulaProjectMaterial projectMaterial)
		{
			SetMaterial(projectMaterial.Material);
			Description        = projectMaterial.MaterialDescription;
			// The cast to ListRecipe runs only when IsRecipe is true, because && short-circuits;
			// for any other material both recipe flags become false.
			IsFixedRecipe      = IsRecipe && ((ListRecipe) projectMaterial.Material).CompositionStateIncName == BestmixFormulaCompositionState.Fixed.Name;
			IsManualRecipe      = IsRecipe && ((ListRecipe) projectMaterial.Material).CompositionStateIncName == BestmixFormulaCompositionState.Manual.Name;
			EnzymeTypeName     = projectMaterial.EnzymeType.Name;
		}

		/// <summary>
		/// Reads optional features through 'as' casts. A material without site, customer, version,
		/// status or domain key leaves the matching field null.
		/// </summary>
		private void SetMaterial(IMaterial material)
		{
			Code                     = material.Code;
			ExtendedDescription      = material.ExtendedDescriptionText;
			MaterialSite             = (material as IHasSite)?.Site?.DescriptionOrNoDescription;
			MaterialCustomer         = (material as IHasCustomer)?.Customer?.DescriptionOrNoDescription;
			MaterialVersion          = (material as IHasVersion)?.Version;
			MaterialStatusDescription = (material as IHasStatus)?.Status?.DescriptionOrNoDescription;
			IsIngredient             = DomainTypeHelper.IsIngredient( material.MaterialTypeName );
			IsRecipeBase             = DomainTypeHelper.IsRecipeBase( material.MaterialTypeName );
			IsRecipe                 = DomainTypeHelper.IsRecipe( material.MaterialTypeName );
			IsProduct                = DomainTypeHelper.IsProduct( material.MaterialTypeName );
			// The ListProduct cast is reached only for products; every other material gets
			// ActiveVersion false.
			ActiveVersion            = IsProduct && ((ListProduct) material).ActiveVersion;
			MaterialDomainKey         = (material as IHasDomainKey)?.DomainKey;
		}

		/// <summary>
		/// Fills a contract row as a plain ingredient: no recipe or product flags, no enzyme, and
		/// empty strings, not null, for material site and customer. MaterialVersion is not assigned
		/// and keeps its default.
		/// </summary>
		private void SetContract(Contract contract)
		{
			Description          = contract.DescriptionOrNoDescription;
			Code                 = contract.Code;
			Description          = contract.DescriptionText;
			ExtendedDescription  = contract.ExtendedDescriptionText;
			MaterialSite         = string.Empty;
			MaterialCustomer     = string.Empty;
			MaterialStatusDescription = contract.Status?.DescriptionOrNoDescription;
			IsIngredient         = true;
			IsRecipeBase         = false;
			IsRecipe             = false;
			IsProduct            = false;
			ActiveVersion        = false;
			MaterialDomainKey     = contract.DomainKey;
			IsFixedRecipe        = false;
			IsManualRecipe        = false;
			EnzymeTypeName       = EnzymeType.None.Name;
		}

		public string Code
		{
			get => code;
			set
			{
				if( string.Equals( code , value , StringComparison.Ordinal ) )
					return;
				code = value;
				this.NotifyOfPropertyChange( "Code" );
			}

		}

		public string Description
		{
			get => description;
			set
			{
				if( string.Equals( description , value , StringComparison.Ordinal ) )
					return;
				description = value;
				this.NotifyOfPropertyChange( "Description" );
			}

		}

		public string ExtendedDescription
		{
			get => extendedDescription;
			set
			{
				if( string.Equals( extendedDescription , value , StringComparison.Ordinal ) )
					return;
				extendedDescription = value;
				this.NotifyOfPropertyChange( "ExtendedDescription" );
			}

		}

		public string MaterialSite
		{
			get => materialSite;
			set
			{
				if( string.Equals( materialSite , value , StringComparison.Ordinal ) )
					return;
				materialSite = value;
				this.NotifyOfPropertyChange( "MaterialSite" );
			}

		}

		public string MaterialCustomer
		{
			get => materialCustomer;
			set
			{
				if( string.Equals( materialCustomer , value , StringComparison.Ordinal ) )
					return;
				materialCustomer = value;
				this.NotifyOfPropertyChange( "MaterialCustomer" );
			}

		}

		public int? MaterialVersion
		{
			get => materialVersion;
			set
			{
				if( materialVersion == value )
					return;
				materialVersion = value;
				this.NotifyOfPropertyChange( "MaterialVersion" );
			}

		}

		public string MaterialStatusDescription
		{
			get => materialStatusDescription;
			set
			{
				if( string.Equals( materialStatusDescription , value , StringComparison.Ordinal ) )
					return;
				materialStatusDescription = value;
				this.NotifyOfPropertyChange( "MaterialStatusDescription" );
			}

		}

		public bool IsIngredient
		{
			get => isIngredient;
			set
			{
				if( isIngredient == value )
					return;
				isIngredient = value;
				this.NotifyOfPropertyChange( "IsIngredient" );
			}

		}

		public bool IsRecipeBase
		{
			get => isRecipeBase;
			set
			{
				if( isRecipeBase == value )
					return;
				isRecipeBase = value;
				this.NotifyOfPropertyChange( "IsRecipeBase" );
			}

		}

		public bool IsRecipe
		{
			get => isRecipe;
			set
			{
				if( isRecipe == value )
					return;
				isRecipe = value;
				this.NotifyOfPropertyChange( "IsRecipe" );
			}

		}

		public bool IsProduct
		{
			get => isProduct;
			set
			{
				if( isProduct == value )
					return;
				isProduct = value;
				// Image depends on the product, version, recipe and enzyme flags, so each of those
				// setters also notifies Image.
				this.NotifyOfPropertyChange( "Image" );
				this.NotifyOfPropertyChange( "IsProduct" );
			}

		}

		public bool ActiveVersion
		{
			get => activeVersion;
			set
			{
				if( activeVersion == value )
					return;
				activeVersion = value;
				this.NotifyOfPropertyChange( "Image" );
				this.NotifyOfPropertyChange( "ActiveVersion" );
			}

		}

		public bool IsFixedRecipe
		{
			get => isFixedRecipe;
			set
			{
				if( isFixedRecipe == value )
					return;
				isFixedRecipe = value;
				this.NotifyOfPropertyChange( "Image" );
				this.NotifyOfPropertyChange( "IsFixedRecipe" );
			}

		}

		public bool IsManualRecipe
		{
			get => isManualRecipe;
			set
			{
				if( isManualRecipe == value )
					return;
				isManualRecipe = value;
				this.NotifyOfPropertyChange( "Image" );
				this.NotifyOfPropertyChange( "IsManualRecipe" );
			}

		}

		/// <summary>
		/// Only bin allocation rows are read-only, and the internal constraint constructor creates
		/// exactly those rows.
		/// </summary>
		public bool IsReadOnly => ConstraintTypeName == MultiblendGlobalConstraintType.BinAllocation.Name;

		public string EnzymeTypeName
		{
			// A null name reads as "Unknown", so EnzymeType and IsEnzyme always resolve from a
			// non-null string.
			get => enzymeTypeName ?? "Unknown";
			set
			{
				if( string.Equals( enzymeTypeName , value , StringComparison.Ordinal ) )
					return;
				enzymeTypeName = value;
				this.NotifyOfPropertyChange( "EnzymeType" );
				this.NotifyOfPropertyChange( "IsEnzyme" );
				this.NotifyOfPropertyChange( "Image" );
				this.NotifyOfPropertyChange( "EnzymeTypeName" );
			}

		}

		[JsonIgnore]
		public EnzymeType EnzymeType => EnzymeType.GetByName( EnzymeTypeName );

		[JsonIgnore]
		public bool IsEnzyme => EnzymeType.IsEnzyme( EnzymeType );

		public string MaterialDomainKey
		{
			get => materialDomainKey;
			set
			{
				if( string.Equals( materialDomainKey , value , StringComparison.Ordinal ) )
					return;
				materialDomainKey = value;
				this.NotifyOfPropertyChange( "AutomationId" );
				this.NotifyOfPropertyChange( "MaterialDomainKey" );
			}

		}

		[JsonIgnore]
		public NorrorelImage Image
		{
			get
			{
				// Picks the icon by fixed precedence: enzyme, active product, product, fixed
				// recipe, manual recipe, then the material type's own image. For example, a
				// product that is also an enzyme shows the enzyme icon.
				if( IsEnzyme )
				return BestmixImage.Enzyme;
				if( ActiveVersion )
				return BestmixImage.ActiveProduct;
				if( IsProduct )
				return BestmixImage.Product;
				if( IsFixedRecipe)
				return BestmixImage.FixedRecipe;
				if(IsManualRecipe)
				return BestmixImage.RecipeManual;
				if (MaterialType == null)
				return NorrorelImage.None;
				return MaterialType.Image;
			}
		}

		/// <summary>
		/// Copies a material constraint's values into the row and returns the row so calls can be
		/// chained after a constructor. The constraint type is required and is stored even when
		/// materialConstraint is null; in that case every other value keeps what it had.
		/// </summary>
		public RecipeMultiblendMaterialOverviewRow SetGlobalMaterialConstraint<T>(MultiblendGlobalConstraintType constraintType, T materialConstraint)  where T: IHasConsumption, IHasUseMinMaxLowerUpperLimit, IHasSite, IHasDimension, IHasVisualMinMax
		{
			if( constraintType == null )
			{
				throw new ArgumentNullException( nameof( constraintType ) );
			}

			ConstraintTypeName = constraintType.Name;

			if( materialConstraint != null )
			{
				VisualConsumption = materialConstraint.VisualConsumption;

				// Only market constraints carry a purchased amount. For them the constraint must
				// also implement IHasPurchased; for other types VisualPurchased keeps its previous
				// value.
				if(constraintType.Name == MultiblendGlobalConstraintType.Market.Name)
					VisualPurchased = ((IHasPurchased) materialConstraint).VisualPurchased;

				Use               = materialConstraint.Use;
				SiteId            = materialConstraint.SiteId;
				// A site id of -1 marks the global scope and shows the translated global site
				// label instead of a site description; a dimension id of -1 does the same with the
				// dimension label.
				Site              = (SiteId == -1) ? BestmixToken.UILabel_ProjectSiteFilterGlobal.TokenTranslatedValue : materialConstraint.Site?.DescriptionOrNoDescription;
				Dimension         = (DimensionId == -1) ? BestmixToken.UILabel_ProjectDimensionFilterGlobal.TokenTranslatedValue : materialConstraint.Dimension?.DescriptionOrNoDescription;
				VisualMinimum     = materialConstraint.VisualMinimum;
				VisualMaximum     = materialConstraint.VisualMaximum;
			}

			return this;
		}

		/// <summary>
		/// Same mapping as SetGlobalMaterialConstraint, fixed to the bin allocation type. The
		/// number of used allocations becomes the consumption, and no purchased amount is set.
		/// </summary>
		private RecipeMultiblendMaterialOverviewRow SetGlobalInternalMaterialConstraint(FormulaProjectInternalMaterialConstraint materialConstraint)
		{
			ConstraintTypeName = MultiblendGlobalConstraintType.BinAllocation.Name;

			if( materialConstraint != null )
			{
				VisualConsumption = materialConstraint.NumberUsed;
				Use               = materialConstraint.Use;
				SiteId            = materialConstraint.SiteId;
				Site              = SiteId == -1 ? BestmixToken.UILabel_ProjectSiteFilterGlobal.TokenTranslatedValue : materialConstraint.Site?.DescriptionOrNoDescription;
				Dimension         = DimensionId == -1 ? BestmixToken.UILabel_ProjectDimensionFilterGlobal.TokenTranslatedValue : materialConstraint.Dimension?.DescriptionOrNoDescription;
				VisualMinimum     = materialConstraint.VisualMinimum;
				VisualMaximum     = materialConstraint.VisualMaximum;
			}

			return this;
		}

		public double? VisualConsumption
		{
			get => visualConsumption;
			set
			{
				if( Nullable.Equals( visualConsumption , value ) )
					return;
				visualConsumption = value;
				this.NotifyOfPropertyChange( "VisualConsumption" );
			}

		}

		public double? VisualPurchased
		{
			get => visualPurchased;
			set
			{
				if( Nullable.Equals( visualPurchased , value ) )
					return;
				visualPurchased = value;
				this.NotifyOfPropertyChange( "VisualPurchased" );
			}

		}

		public bool Use
		{
			get => use;
			set
			{
				if( use == value )
					return;
				use = value;
				this.NotifyOfPropertyChange( "Use" );
			}

		}

		public double? VisualMinimum
		{
			get => visualMinimum;
			set
			{
				if( Nullable.Equals( visualMinimum , value ) )
					return;
				visualMinimum = value;
				// HasConstraint reads both bounds, so each bound's setter notifies it as well.
				this.NotifyOfPropertyChange( "HasConstraint" );
				this.NotifyOfPropertyChange( "VisualMinimum" );
			}
		}

		public double? VisualMaximum
		{
			get => visualMaximum;
			set
			{
				if( Nullable.Equals( visualMaximum , value ) )
					return;

				visualMaximum = value;
				this.NotifyOfPropertyChange( "HasConstraint" );
				this.NotifyOfPropertyChange( "VisualMaximum" );
			}
		}

		[JsonIgnore]
		public bool HasConstraint => VisualMinimum.HasValue || VisualMaximum.HasValue;

		[ProtectedField]
		[RequiredField]
		[DomainKeyField(4)]
		public string ConstraintTypeName
		{
			get => constraintTypeName;
			set
			{
				if( string.Equals( constraintTypeName , value , StringComparison.Ordinal ) )
					return;
				constraintTypeName = value;
				this.NotifyOfPropertyChange( "DomainKey" );
				// Changing the constraint type changes the key, the read-only state and the
				// displayed type text, so all of them are notified.
				this.NotifyOfPropertyChange( "IsReadOnly" );
				this.NotifyOfPropertyChange( "ConstraintType" );
				this.NotifyOfPropertyChange( "ConstraintTypeText" );
				this.NotifyOfPropertyChange( "ConstraintTypeName" );
			}

		}

		[JsonIgnore]
		public MultiblendGlobalConstraintType ConstraintType => MultiblendGlobalConstraintType.GetByName( ConstraintTypeName );

		[JsonIgnore]
		public string ConstraintTypeText => ConstraintType.TranslateToken.TokenTranslatedValue;

		[JsonIgnore]
		public string Error
		{
			get => error;
			set
			{
				if( string.Equals( error , value , StringComparison.Ordinal ) )
					return;
				error = value;
				this.NotifyOfPropertyChange( "Error" );
			}

		}

		[JsonIgnore]
		public string this[string columnName] => null;

		/// <summary>
		/// Stores the message's translated text in Error; the setter raises Error only when the
		/// text changes.
		/// </summary>
		public void SetEntityError(NorrorelTranslateToken message) => Error = message.TokenTranslatedValue;

		[JsonIgnore]
		public NorrorelColor RowColor
		{
			get => rowColor;
			set
			{
				if( Equals( rowColor , value ) )
					return;
				rowColor = value;
				this.NotifyOfPropertyChange( "RowColor" );
			}
		}

		[JsonIgnore]
		public NorrorelColor AlternateRowColor
		{
			get => alternateRowColor;
			set
			{
				if( Equals( alternateRowColor , value ) )
					return;
				alternateRowColor = value;
				this.NotifyOfPropertyChange( "AlternateRowColor" );
			}
		}

		public override string ToString()
		{
			// Shows the typed id and the code, which is enough to identify the row while
			// debugging.
			return $"{MaterialTypedId} - {Code}";
		}

		/// <summary>
		/// Built from the type name and the material domain key; both setters notify AutomationId,
		/// so a test hook that follows this property sees the new value.
		/// </summary>
		public string AutomationId => AutomationIdHelper.GetAutomationIdForDataRow(MaterialTypeName, MaterialDomainKey);
	}
}
