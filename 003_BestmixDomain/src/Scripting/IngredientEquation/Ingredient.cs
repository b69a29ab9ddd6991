using System.ComponentModel;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Scripting.Base.Objects;
using Bestmix.Domain.Scripting.Common.Blobs;
using Bestmix.Domain.Scripting.Common.Enums;
using Norrorel.Framework.Scripting.Helpers;

namespace Bestmix.Domain.Scripting.IngredientEquation
{
	/// <summary>
	/// Ingredient script class
	/// </summary>
	public sealed class Ingredient : Base.Objects.DomainObjectWithCodeDescFolder
	{
		#region Variables

		/// <summary>
		/// These two values are not read from the ingredient. They hold whatever was last passed to
		/// SetCustomValues and are 0 until it is called.
		/// </summary>
		private int _siteForAnalysis;
		private int _customerForAnalysis;
		private CoefficientValues _scriptCoefficientValues;
		private AnalysisValues _scriptAnalysisValue;
		private ParameterValues _scriptParameters;

		#endregion

		#region Properties

		/// <summary>
		/// Casting fails if the runtime binds this wrapper to anything other than a domain
		/// ingredient.
		/// </summary>
		private Bestmix.Domain.DomainObjects.Ingredient Source
		{
			get
			{
				return (Bestmix.Domain.DomainObjects.Ingredient) SourceObject; 
			}
		}

		#endregion

		/// <summary>
		/// This sets the site and customer that SiteForAnalysis and CustomerForAnalysis report. It
		/// must be called before an equation reads them.
		/// </summary>
		[EditorBrowsableAttribute(EditorBrowsableState.Never)]
		public void SetCustomValues(int siteForAnalysis, int customerForAnalysis)
		{
			_siteForAnalysis = siteForAnalysis;
			_customerForAnalysis = customerForAnalysis;
		}

		#region INorrorelScriptObject Members

		[EditorBrowsableAttribute(EditorBrowsableState.Never)]
		public override void RegisterScriptObject(NorrorelScriptRuntime runtime)
		{
			// Nested types are registered only the first time this type is added.
			if(runtime.AddScriptObjectType(GetType(), null))
			{
				CoefficientValues.RegisterScriptObjectClass(runtime);
				AnalysisValues.RegisterScriptObjectClass(runtime);
				ParameterValues.RegisterScriptObjectClass(runtime);
				// AnalysisBase is registered so that equations can read and assign the
				// AnalysisBase property by name.
				runtime.AddScriptEnum(typeof(AnalysisBase));
			}
		}

		#endregion

		#region Fields

		/// <summary>
		/// The Customer of this ingredient.
		/// </summary>
		public int Customer
		{
			get { return GetProperty<int>(Source.CustomerId, "Customer"); }
			// The setter passes the current value together with the new one, so the helper can
			// compare them.
			set { SetProperty<int>(x=>Source.CustomerId = x, value, Source.CustomerId, "Customer"); }
		}

		/// <summary>
		/// The Coefficient-set of this ingredient.
		/// </summary>
		public int? CoefficientSet
		{
			get { return GetProperty<int?>(Source.CoefficientSetId, "CoefficientSet"); }
			set { SetProperty<int?>(x=>Source.CoefficientSetId = x, value, Source.CoefficientSetId, "CoefficientSet"); }
		}

		/// <summary>
		/// Does this ingredient have a Coefficient-set.
		/// </summary>
		public bool HasCoefficientSet
		{
			get { return GetProperty<bool>(Source.HasCoefficientSet, "HasCoefficientSet"); }
		}

		/// <summary>
		/// 1.SitePricing, 2.Customer, 3.Ingrdient(site/customer/Animaltype/CoefSet/Pricelist)
		/// Site priority for Analysis-values in the calculation
		/// </summary>
		public int SiteForAnalysis
		{
			get { return GetProperty<int>(_siteForAnalysis, "SiteForAnalysis"); }
		}

		/// <summary>
		/// 1.CustomerPricing, 2.Ingrdient(Customer/Site/Animaltype/CoefSet/Pricelist)
		/// Customer priority for Analysis-values in the calculation
		/// </summary>
		public int CustomerForAnalysis
		{
			get { return GetProperty<int>(_customerForAnalysis, "CustomerForAnalysis"); }
		}

		/// <summary>
		/// The Coefficients of the Ingredient
		/// </summary>
		public CoefficientValues Coefficients
		{
			get { return LazyGetProperty<CoefficientValues>(ref _scriptCoefficientValues, "Coefficients", Source.CoefficientValues); }
		}

		/// <summary>
		/// The Analysis of the Ingredient
		/// </summary>
		public AnalysisValues Analysis
		{
			get { return LazyGetProperty<AnalysisValues>(ref _scriptAnalysisValue, "Analysis", Source.Analysis); }
		}

		/// <summary>
		/// The Analysis Base of the Ingredient
		/// </summary>
		public AnalysisBase? AnalysisBase
		{
			get { return GetEnum<AnalysisBase>(Source.AnalysisBaseName, "AnalysisBase"); }
			// The enum is stored on the ingredient by name.
			set { SetEnum<AnalysisBase>(x=>Source.AnalysisBaseName = x, value, Source.AnalysisBaseName, "AnalysisBase"); }
		}

		/// <summary>
		/// The Parameters of the Ingredient
		/// </summary>
		public ParameterValues Parameters
		{
			get { return LazyGetProperty<ParameterValues>(ref _scriptParameters, "Parameters", Source.ParameterValues); }
		}
		#endregion
	}
}
