using Jaldatia.Domain.DomainObjects;
using Jaldatia.Domain.FunctionArguments.Formulas;
using Jaldatia.Domain.ListObjects.Formulas;
using Jaldatia.Frontend.ViewModels.Wizard.BatchProcessing.Generic;
using Jaldatia.Frontend.ViewModels.Wizard.Generic;
using Jaldatia.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;

namespace Jaldatia.Frontend.ViewModels.Wizard.PushPullFrameworks;

/// <summary>
/// State passed between the push wizard pages; a page that changes the selection sets
/// RepopulateRecipeRows so the dependent pages rebuild.
/// </summary>
public class PushFrameworkSharedState : ISharedConfiguration, ISharedPendingChanges
{
	public PushFrameworkSharedState()
	{
	}

	public PushFrameworkSharedState(Jaldatia.Domain.DomainObjects.Configuration configuration)
	{
		Configuration = configuration;
	}

	public PushPullFramework SelectedPushPullFramework{get;set;}
	public bool RepopulateRecipeRows { get; set; }

	/// <summary>
	/// SelectedPushPullFrameworks and the two dictionaries below are filled together when the
	/// recipe page is left forwards after its selection changed.
	/// </summary>
	public List<PushPullFramework> SelectedPushPullFrameworks { get; set; }
	/// <summary>
	/// Each selected recipe id maps to the framework named by that recipe's PushPullFrameworkId.
	/// </summary>
	public Dictionary<int, PushPullFramework> PushPullFrameworksByRecipeId { get; set; }
	public Dictionary<int, ListRecipe> SelectedFrameworkRecipesById { get; set; }

	public Jaldatia.Domain.DomainObjects.Configuration Configuration { get; set; }

	public bool HasPendingChanges { get; set; }
	public bool CanStartPush { get; set; }

	public FormulaExecuteMultiPushArg MultiPushArg { get; set; }
}
