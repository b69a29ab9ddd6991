/*
 * Lets the user pick servings in a grid whose checkbox column marks at most one of them as the
 * serving property label. The constructor marks the serving whose id matches the given label id.
 * Checking a box through the grid clears the mark on every other serving. After an add leaves
 * exactly one serving, that serving is marked automatically.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common;
using System.Linq.Expressions;

namespace Bestmix.Frontend.ViewModels.Main.Formulas.Servings;

[UseViewFrom(typeof(SelectEntitiesDialogViewModel<,>))]
public class SelectServingsDialogViewModel : SelectEntitiesDialogViewModel<ListServing, ServingWithSequence>
{
	public SelectServingsDialogViewModel(NorrorelImage image,
		NorrorelTranslateToken displayToken,
		NorrorelUserSettingKey gridUserSettingKey,
		NorrorelTranslateToken removeEntitiesToken,
		IEnumerable<ListServing> entities,
		int? servingPropertyLabelId)
		: base(image,
			displayToken,
			gridUserSettingKey,
			removeEntitiesToken,
			entities,
			false)
	{
		// A null label id or an id matching no serving leaves every serving unmarked.
		if (SequencedEntities?.FirstOrDefault(x => x.Entity.Id == servingPropertyLabelId) is { } servingWithSequence)
		{
			servingWithSequence.ServingPropertyLabel = true;
		}
	}

	protected override void CreateGridCtx()
	{
		NorrorelGridContext<ServingWithSequence> gridContext = new();
		gridContext.AddFieldLabel(headerToken: NorrorelTranslateToken.Field_Code,
				fieldBindingPath: x => x.Entity.Code)
			.WithWidthInPixels(widthInPixels: 100);
		gridContext.AddFieldCheckBox(headerToken: BestmixToken.Field_ServingPropertyLabel,
			fieldBindingPath: x => x.ServingPropertyLabel,
			isEditable: true,
			onGridCellUserEdited: OnServingPropertyLabelChanged);

		InitializeGridContext(gridContext);
	}

	private Task OnServingPropertyLabelChanged(RowCellValue value)
	{
		var serving = value.CurrentRow as ServingWithSequence;
		// Only a check is propagated; unchecking leaves all servings unmarked rather than moving
		// the mark elsewhere.
		if (serving.ServingPropertyLabel)
		{
			foreach (var currentServing in SequencedEntities) currentServing.ServingPropertyLabel = currentServing.Entity.Id == serving.Entity.Id;
		}
		// Refreshes the grid so the flags cleared on other rows are shown.
		EntitiesCtx.RefreshData();

		return Task.CompletedTask;
	}

	protected override void OnAddEntity(object? sender, EntitiesSelectedEventArgs e)
	{
		base.OnAddEntity(sender: sender,
			e: e);
		// When the list holds exactly one serving after the add, that serving becomes the label
		// serving by default.
		if (SequencedEntities.Count == 1)
		{
			SequencedEntities.First().ServingPropertyLabel = true;
			EntitiesCtx.RefreshData();
		}
	}
}
