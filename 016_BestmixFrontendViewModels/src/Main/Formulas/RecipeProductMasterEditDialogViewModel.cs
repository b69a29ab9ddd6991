/*
 * Edits a product master from within a formula, in a dialog that reuses the product master edit
 * view and keeps its own window size setting. The constructor keeps only the list item's id, and
 * the full entity is fetched and opened once the view loads. Saving validates first and blocks
 * overlapping saves.
 */
using System.Threading.Tasks;
using Norrorel.Framework.Frontend;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Main.ProductMasters;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

[UseViewFrom(typeof(Bestmix.Frontend.ViewModels.Main.ProductMasters.ProductMasterEditViewModel))]
public class RecipeProductMasterEditDialogViewModel : ProductMasterEditViewModel, IHasWindowUserSetting
{
	private ProductMaster _productMaster;
	private int _productMasterId;
	/// <summary>
	/// Set while a save is running, so a second Save call made during the await returns false
	/// instead of saving twice.
	/// </summary>
	private bool _alreadySaved;

	public RecipeProductMasterEditDialogViewModel(ListProductMaster productMaster, bool isViewMode)
	{
		_productMasterId = productMaster.Id;

		IsViewMode = isViewMode;

		IsOpenedFromWithinFormula = true;

		WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.Recipe_Edit_ProductMaster_Dialog, 800, 600);
	}

	public override async Task OnViewLoaded()
	{
		_productMaster = await ApiClient.Get<ProductMaster>(_productMasterId);

		if (_productMaster != null)
		{
			await OpenEntity(_productMaster.Id);
		}
	}

	public override async Task<bool> Save()
	{
		if (Validator != null)
		{
			await Validator.Validate(Entity);
		}

		// Validation errors stop the save before the guard is set, so a corrected entity can still
		// be saved later.
		if (HasValidationErrors)
		{
			ShowSaveFailedMessage(Entity, null);

			return false;
		}

		if (_alreadySaved)
		{
			return false;
		}

		_alreadySaved = true;

		using var waitCursor = WaitCursor.CreateWaitCursor();
		using var busyIndicator = new BusyIndicator(this);

		var result = await base.Save();

		_alreadySaved = false;

		return result;
	}
}
