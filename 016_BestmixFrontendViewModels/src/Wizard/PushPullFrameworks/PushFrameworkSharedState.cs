/*
 * Carries the values that the push-framework wizard pages hand to each other; every member is a
 * plain settable property with no logic. The parameterless constructor leaves Configuration null,
 * and each collection stays null until a page assigns it.
 */
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Frontend.ViewModels.Wizard.Generic;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;

namespace Bestmix.Frontend.ViewModels.Wizard.PushPullFrameworks;

public class PushFrameworkSharedState : ISharedConfiguration, ISharedPendingChanges
{
	public PushFrameworkSharedState()
	{
	}

	public PushFrameworkSharedState(Bestmix.Domain.DomainObjects.Configuration configuration)
	{
		Configuration = configuration;
	}

	public PushPullFramework SelectedPushPullFramework{get;set;}
	public bool RepopulateRecipeRows { get; set; }

	public List<PushPullFramework> SelectedPushPullFrameworks { get; set; }
	/// <summary>
	/// Keyed by recipe id; several recipes may map to the same framework object.
	/// </summary>
	public Dictionary<int, PushPullFramework> PushPullFrameworksByRecipeId { get; set; }
	public Dictionary<int, ListRecipe> SelectedFrameworkRecipesById { get; set; }

	public Bestmix.Domain.DomainObjects.Configuration Configuration { get; set; }

	public bool HasPendingChanges { get; set; }
	public bool CanStartPush { get; set; }

	public FormulaExecuteMultiPushArg MultiPushArg { get; set; }
}
