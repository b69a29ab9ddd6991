using System.ComponentModel;
using Bestmix.Domain.Scripting.Base.Blobs;
using Norrorel.Framework.Scripting.Helpers;

namespace Bestmix.Domain.Scripting.IngredientEquation
{
	/// <summary>
	/// AnalysisValues script class
	/// </summary>
	public sealed class AnalysisValues : Bestmix.Domain.Scripting.Base.Blobs.AnalysisValues
	{
		/// <summary>
		/// All three analysis bases are created up front, so equations can use any of them without
		/// a null check.
		/// </summary>
		public AnalysisValues()
		{
			OnBase = new AnalysisValueOnBase(this);
			OnDryMatter = new AnalysisValueOnDryMatter(this);
			OnProduct = new AnalysisValueOnProduct(this);
		}

		#region Variables

		/// <summary>
		/// The Analysis Values OnBase
		/// </summary>
		public AnalysisValueOnBase OnBase;

		/// <summary>
		/// The Analysis Values OnDryMatter
		/// </summary>
		public AnalysisValueOnDryMatter OnDryMatter;

		/// <summary>
		/// The Analysis Values OnProduct
		/// </summary>
		public AnalysisValueOnProduct OnProduct;

		#endregion

		#region INorrorelScriptObject Members

		[EditorBrowsableAttribute(EditorBrowsableState.Never)]
		public static void RegisterScriptObjectClass(NorrorelScriptRuntime runtime)
		{
			// PopulateIntellisense is inherited from the base analysis class.
			runtime.AddScriptObjectType(typeof(AnalysisValues), PopulateIntellisense);
		}

		#endregion
	}
}
