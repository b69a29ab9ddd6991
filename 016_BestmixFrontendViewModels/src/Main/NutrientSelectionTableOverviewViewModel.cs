/*
 * Handles the copy action in the list of nutrient selection tables. It refuses to copy when more
 * than one row is selected. For the selected row it loads the full table and warns when any
 * nutrient is blocked by security, letting the user cancel. It then opens the dialog for choosing
 * a copy method, passing this overview's copy flags.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Common;
using Bestmix.Frontend.ViewModels.Wizard.Copy.Common;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Main;

[UseViewFromAttribute(typeof(OverviewViewModel<>))]
public class NutrientSelectionTableOverviewViewModel : BestmixOverviewViewModel<ListNutrientSelectionTable>
{
	public override async Task Copy()
	{
		// The copy dialog works on one source, so two or more selected rows stop here with an
		// information message.
		if (base.GetSelectedIds(true).Count > 1)
		{
			DialogProvider.ShowMessageBox(this, Domain.TranslateTokens.BestmixToken.ErrMsg_SelectOnlyOneItemForCopy, Domain.TranslateTokens.BestmixToken.UiLabel_Copy, MsgBoxButton.Ok, MsgBoxImage.Information);
			return;
		}

		var nutrientSelectionTable = SelectedItem as ListNutrientSelectionTable;

		// When the selected item is null or not a list table row, the security check is skipped
		// and the copy dialog still opens.
		if (nutrientSelectionTable != null)
		{
			var nst = await ApiClient.Get<Bestmix.Domain.DomainObjects.NutrientSelectionTable>(nutrientSelectionTable.Id);

			if (nst.NutrientSelectionValues.Any(nsv => nsv.Nutrient.BlockedBySecurity))
			{
				// calling dialog
				var copyDeniedResult = DialogProvider.ShowMessageBox(
					this,
					Domain.TranslateTokens.BestmixToken.MsgBox_CopyNstNoPermissionOnAllNutrients,
					Domain.TranslateTokens.BestmixToken.UiLabel_Copy,
					MsgBoxButton.YesNo,
					MsgBoxImage.Information);

				// Only an explicit No aborts; a null result from the dialog lets the copy
				// continue.
				if (copyDeniedResult == false)
				{
					return;
				}
			}
		}

		var userDialog = new SelectCopyMethodDialogViewModel<ListNutrientSelectionTable>(
			this,
			CanCopyToNew,
			CanCopyToNewCustomerSpecific,
			CanCopyToExisting,
			AllowCopyToNew,
			AllowCopyToNewCustomerSpecific,
			AllowCopyToExisting);

		await DialogProvider.ShowDialog(userDialog, this);
	}
}
