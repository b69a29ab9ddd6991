/*
 * Runs a wizard page where the user picks one recipe-type push/pull framework and sees its
 * settings. Initialization first builds a lookup form bound to SelectedListPushPullFramework. It
 * then builds a settings form that reads SelectedPushPullFramework through a delegate, and finally
 * loads the full framework for the starting pick. Each later pick runs the same loader, which
 * fetches the full framework, stores it here and in the shared state, and raises
 * RepopulateRecipeRows.
 */
using System.Linq.Expressions;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl.EntityLockHelper;
using Bestmix.Frontend.ViewModels.Helpers;
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Enums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Bestmix.Domain;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Wizard.Generic;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using Bestmix.Frontend.ViewModels.Wizard.PushPullFrameworks;
using Norrorel.Framework.Core;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Bestmix.Domain.ListObjects.Formulas;

namespace Bestmix.Frontend.ViewModels.Wizard.PushPullFrameworks;

public class PushFrameworkSettingsViewModel : WizardPageViewModelBase
{
	private NorrorelFormContext<PushFrameworkSettingsViewModel> _pushFrameworkSelectionFormContext;
	private INorrorelFormContext _pushFrameworkContentContext;
	private ListPushPullFramework _selectedListPushPullFramework;
	private PushPullFramework _selectedPushPullFramework;

	public override NorrorelTranslateToken DisplayToken { get; } = BestmixToken.UiLabel_Settings;

	/// <summary>
	/// Each of the four property setters returns early when the new value equals the stored one, so
	/// change notifications fire only on a real change.
	/// </summary>
	public NorrorelFormContext<PushFrameworkSettingsViewModel> PushFrameworkSelectionFormContext
	{
		get => _pushFrameworkSelectionFormContext;
		set
		{
			if (Equals(_pushFrameworkSelectionFormContext, value))
				return;
			_pushFrameworkSelectionFormContext = value;
			OnPropertyChanged(nameof(PushFrameworkSelectionFormContext));
		}
	}

	public INorrorelFormContext PushFrameworkContentContext
	{
		get => _pushFrameworkContentContext;
		set
		{
			if (Equals(_pushFrameworkContentContext, value))
				return;
			_pushFrameworkContentContext = value;
			OnPropertyChanged(nameof(PushFrameworkContentContext));
		}
	}

	public ListPushPullFramework SelectedListPushPullFramework
	{
		get => _selectedListPushPullFramework;
		set
		{
			if (Equals(_selectedListPushPullFramework, value))
				return;
			_selectedListPushPullFramework = value;
			OnPropertyChanged(nameof(SelectedListPushPullFramework));
		}
	}

	public PushPullFramework SelectedPushPullFramework
	{
		get => _selectedPushPullFramework;
		set
		{
			if (Equals(_selectedPushPullFramework, value))
				return;
			_selectedPushPullFramework = value;
			OnPropertyChanged(nameof(SelectedPushPullFramework));
		}
	}

	public PushFrameworkSharedState SharedState { get; }

	/// <summary>
	/// The default entry is only stored here; OnInitialized reads its Id to load the full
	/// framework, so it must not be null.
	/// </summary>
	public PushFrameworkSettingsViewModel(ListPushPullFramework defaultPushPullFramework,
		PushFrameworkSharedState sharedState)
	{
		// Page Title
		Header = BestmixToken.UiLabel_Settings;

		SelectedListPushPullFramework = defaultPushPullFramework;
		SharedState = sharedState;
	}

	public override async Task OnInitialized()
	{
		await base.OnInitialized();

		PushFrameworkSelectionFormContext = await CreatePushFrameworkSelectionFormContext();

		PushFrameworkContentContext = FormulaPushPullFrameworkViewModelHelper.CreateSettingsFormContext(null, this, true);
		// DynamicEntity is a delegate, so each call returns whatever SelectedPushPullFramework
		// holds at that moment, and later picks reach the settings form without a new context.
		PushFrameworkContentContext.DynamicEntity = () => SelectedPushPullFramework;


		// Loads the full framework for the starting pick directly, so this page and the shared
		// state are filled before the user touches the lookup.
		await SelectedPushPullFrameworkChanged(SelectedListPushPullFramework);
	}

	public async Task<NorrorelFormContext<PushFrameworkSettingsViewModel>> CreatePushFrameworkSelectionFormContext()
	{
		var ctx = new NorrorelFormContext<PushFrameworkSettingsViewModel>((IHasValidity)null);

		// The download is unfiltered; the filter below only narrows what the lookup offers.
		var pushPullFrameworks = await ApiClient.GetListObjects<ListPushPullFramework>();

		// Offers only frameworks whose sub-type name equals the Recipes type name and for which
		// the user has read permission.
		var filter = new NorrorelFilter<ListPushPullFramework>(x => x.DomainSubTypeName,
			NorrorelFilterOperator.IsEqualTo, BestmixPushPullFrameworkType.Recipes.Name);
		filter.AddFilterField(NorrorelBooleanOperator.And, x => x.HasReadPermission, NorrorelFilterOperator.IsEqualTo, true);

		// With null input disallowed and clear hidden, a chosen framework can be replaced but not
		// emptied.
		ctx.AddFieldForeignKeyLookup(null, this,
			BestmixToken.Field_PushPullFramework, x => x.SelectedListPushPullFramework, pushPullFrameworks,
			filter,
			additionalOnSelectItemChanged: SelectedPushPullFrameworkChanged)
			.WithAllowNullInput(false)
			.WithHideClear(true);

		// Points the context at this page, the object that the binding x =>
		// x.SelectedListPushPullFramework reads and writes.
		ctx.Entity = this;
		return ctx;
	}

	public async Task SelectedPushPullFrameworkChanged(ListPushPullFramework listEntity)
	{
		SelectedListPushPullFramework = listEntity;

		var pushPullFrameworks = await ApiClient.ExecuteTypedFunction<IReadOnlyCollection<int>, List<PushPullFramework>>(
			ApiFunction.GetPushPullFrameworks, new PushPullFramework(),
			[listEntity.Id]);

		// Single throws if the response holds zero or several frameworks; the list entry is
		// already updated by then, but the full-framework fields and the flag keep their old
		// values.
		var singlePushPullFramework = pushPullFrameworks.Single();
		SharedState.SelectedPushPullFramework = singlePushPullFramework;
		SelectedPushPullFramework = singlePushPullFramework;
		// Set after the framework is stored, so a reader that sees the flag also finds the new
		// framework.
		SharedState.RepopulateRecipeRows = true;
	}
}
