using System;
using System.ComponentModel;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.Scripting.Base.Objects;
using Bestmix.Domain.Scripting.Common.Blobs;
using Bestmix.Domain.Scripting.Common.Enums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Scripting.Helpers;
using Norrorel.Framework.Scripting.Interfaces;
using Norrorel.Framework.Scripting.Wrappers;

namespace Bestmix.Domain.Scripting.LabelEquation
{
	/// <summary>
	/// Product script class
	/// </summary>
	public sealed class Product : DomainObjectWithCodeDesc
	{
		#region Variables

		/// <summary>
		/// Each of these backing fields stays null until its property is first read, then holds the
		/// wrapper built from the matching part of the source product.
		/// </summary>
		private ProductCompositionValues		_scriptComposition;
		private ProductAnalysisValues			_scriptAnalysis;
		private NutrientConstraintsForSameType	_scriptAnalysisConstraintsOnProduct;
		private ParameterValues					_scriptParameters;
		private TableParameters					_scriptTableParameters;

		#endregion

		#region Properties

		/// <summary>
		/// The runtime is expected to bind this wrapper only to a formula product; any other source
		/// object makes this cast throw.
		/// </summary>
		private Bestmix.Domain.DomainObjects.Formulas.Product Source
		{
			get
			{
				return (Bestmix.Domain.DomainObjects.Formulas.Product) SourceObject;
			}
		}

		#endregion

		#region INorrorelScriptObject Members

		[EditorBrowsable(EditorBrowsableState.Never)]
		public override void RegisterScriptObject(NorrorelScriptRuntime runtime)
		{
			// Nested wrapper types and the enum are registered only when this type was newly
			// added, so registering the product again does not register them a second time.
			if(runtime.AddScriptObjectType(GetType(), null))
			{
				ProductCompositionValues.RegisterScriptObjectClass(runtime);
				ProductAnalysisValues.RegisterScriptObjectClass(runtime);
				ParameterValues.RegisterScriptObjectClass(runtime);
				TableParameters.RegisterScriptObjectClass(runtime);
				NutrientConstraintsForSameType.RegisterScriptObjectClass(runtime);
				// RecipeType is registered as a script enum so that equations can compare the Type
				// property against named values.
				runtime.AddScriptEnum(typeof(RecipeType));
			}
		}

		#endregion

		#region Fields

		/// <summary>
		/// The Product Description
		/// </summary>
		public string Description
		{
			// The description is taken in the product's label language when one is set, and
			// otherwise in the runtime language.
			get { return GetProperty<string>(Source.Description.GetText(Source.LabelLanguageId ?? Runtime.LanguageId), "Description"); }
		}

		public string LabelCode
		{
			get { return GetProperty<string>(Source.LabelCode, "LabelCode"); }
		}

		/// <summary>
		/// The Site of the Product
		/// </summary>
		public int Site
		{
			get { return GetProperty<int>(Source.SiteId, "Site"); }
		}

		/// <summary>
		/// The Customer of the Product
		/// </summary>
		public int Customer
		{
			get { return GetProperty<int>(Source.CustomerId, "Customer"); }
		}

		/// <summary>
		/// The destinations Folder of the product
		/// </summary>
		public int Folder
		{
			// The folder is read through the recipe, so this property depends on the product
			// having a recipe.
			get { return GetProperty<int>(Source.Recipe.FolderId, "Folder"); }
		}

		/// <summary>
		/// The Animal Type of the Product
		/// </summary>
		public int AnimalType
		{
			get { return GetProperty<int>(Source.AnimalTypeId, "AnimalType"); }
		}

		/// <summary>
		/// The Type of the Product
		/// </summary>
		public RecipeType? Type
		{
			// The subtype name is converted to RecipeType; the property is nullable, so a name
			// with no matching value can come back as null.
			get { return GetEnum<RecipeType>(Source.DomainSubTypeName, "Type"); }
		}

		/// <summary>
		/// The Inclusion Rate of the Product
		/// </summary>
		public double? InclusionRate
		{
			get { return GetProperty<double?>(Source.VisualInclusionRate, "InclusionRate"); }
		}

		/// <summary>
		/// The Inclusion Rate of the Product in Dry Matter
		/// </summary>
		public double? InclusionRateDM
		{
			get { return GetProperty<double?>(Source.VisualInclusionRateDM, "InclusionRateDM"); }
		}

		/// <summary>
		/// The Composition of the Product
		/// </summary>
		public ProductCompositionValues Composition
		{
			// The wrapper is built on first read and reused afterwards, so the composition is
			// wrapped once per product object.
			get { return LazyGetProperty<ProductCompositionValues>(ref _scriptComposition, "Composition", Source.FormulaComposition); }
		}

		/// <summary>
		/// The Analysis of the Product.
		/// </summary>
		public ProductAnalysisValues Analysis
		{
			get { return LazyGetProperty<ProductAnalysisValues>(ref _scriptAnalysis, "Analysis", Source.FormulaAnalysis); }
		}

		/// <summary>
		/// The Analysis Constraints on the Product.
		/// </summary>
		public NutrientConstraintsForSameType AnalysisConstraintsOnProduct
		{
			get { return LazyGetProperty<NutrientConstraintsForSameType>(ref _scriptAnalysisConstraintsOnProduct, "AnalysisConstraintsOnProduct", Source.AnalysisConstraintsOnProduct); }
		}

		/// <summary>
		/// The Parameters of the Product
		/// </summary>
		public ParameterValues Parameters
		{
			get { return LazyGetProperty<ParameterValues>(ref _scriptParameters, "Parameters", Source.FormulaParameterValues); }
		}

		/// <summary>
		/// The Table-parameters of the Product.
		/// </summary>
		public TableParameters TableParameters
		{
			// This uses the same parameter-value source as Parameters, giving a table-shaped view
			// of the same values.
			get { return LazyGetProperty<TableParameters>(ref _scriptTableParameters, "TableParameters", Source.FormulaParameterValues); }
		}

		#endregion
	}
}
