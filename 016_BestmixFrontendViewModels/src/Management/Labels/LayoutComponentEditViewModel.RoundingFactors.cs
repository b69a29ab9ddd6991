/*
 * Supports the grid that edits a composition layout's rounding-factor rows. Cell decoration marks
 * invalid decimal values with error icons. The add handler builds a new row, and that row is
 * checked by the same validation used as the add guard. The remove handler protects the first row
 * and asks for confirmation before removing the selection.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrders;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.Blobs.Labels;

namespace Bestmix.Frontend.ViewModels.Management.Labels
{
    public partial class LayoutComponentEditViewModel : EditViewModelBase<LayoutComponent>, IHasTabIndexValidation, IHasVersionLinkedToProduct, IHasIncludedProductionOrders
    {
        /// <summary>
        /// Only integer cells are decorated. Every other cell gets an empty decoration. Both error
        /// icons can appear on one cell: for example, Min 4, Max 2 and a cell value of -1 gets two
        /// Cancel icons.
        /// </summary>
        private NorrorelGridCellDecoration DecorateRfDecimals(RowCellValue arg)
        {
            if (!(arg.CellValue is int intValue))
            {
                return new NorrorelGridCellDecoration();
            }

            // The row is cast directly, so this decorator assumes the grid is bound to
            // CompositionLayoutRoundingFactor rows.
            var currentRow = (CompositionLayoutRoundingFactor)arg.CurrentRow;
            var decoration = new NorrorelGridCellDecoration();

            if (currentRow.MinDecimals > currentRow.MaxDecimals)
            {
                decoration.Icons.Add(new NorrorelGridIcon(NorrorelImage.Cancel, BestmixToken.ErrMsg_MinimumGreaterThanMaximum));
            }

            if (intValue < 0)
            {
                decoration.Icons.Add(new NorrorelGridIcon(NorrorelImage.Cancel, BestmixToken.ErrMsg_PositiveValue));
            }

            return decoration;
        }

        /// <summary>
        /// The row whose IsSmallerThan is false counts as the first row. If the selection contains
        /// any such row, nothing is removed, not even the other selected rows.
        /// </summary>
        private Task RemoveRoundingFactor(IList<CompositionLayoutRoundingFactor> selectedItems)
        {
            if (selectedItems.IsNullOrEmpty())
            {
                return Task.CompletedTask;
            }

            if (selectedItems.Any(x => !x.IsSmallerThan))
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_DeleteValueSettingsCannotDeleteFirstRow, BestmixToken.MsgBox_DeleteValueSettingsTitle, MsgBoxButton.OK, MsgBoxImage.Warning);
                return Task.CompletedTask;
            }

            var proceed = DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_DeleteValueSettingsConfirmation, BestmixToken.MsgBox_DeleteValueSettingsTitle, MsgBoxButton.YesNo, MsgBoxImage.Question);

            // Only an explicit true from the Yes/No box removes the rows. Any other result leaves
            // the list unchanged.
            if (proceed == true)
            {
                LayoutSettingsComposition.RoundingFactors.RemoveRange(selectedItems);
            }

            return Task.CompletedTask;
        }

        private async Task<object> AddNewRoundingFactor()
        {
            await Task.CompletedTask;

            // IsSmallerThan is false only when the list is empty. So the first row added becomes
            // the protected row, and every later row gets true.
            var newRow = new CompositionLayoutRoundingFactor()
            {
                IsSmallerThan = LayoutSettingsComposition.RoundingFactors.Any(),
                RoundingMethodEnum = BestmixRoundingMethod.Rounding
            };

            return newRow;
        }

        /// <summary>
        /// Adding is allowed only when the candidate row passes the same checks as
        /// ValidateRoundingFactorRow.
        /// </summary>
        private async Task<(bool success, string message)> CanAddNewRoundingFactor(object arg)
        {
            return await ValidateRoundingFactorRowAsync(arg);
        }

        private async Task<(bool isValid, string message)> ValidateRoundingFactorRowAsync(object arg)
        {
            await Task.CompletedTask;
            return ValidateRoundingFactorRow(arg);
        }

        /// <summary>
        /// Checks run in order and the first failure wins. For example, Min 3, Max 2 with a factor
        /// of -1 reports only the min-greater-than-max message. A non-row argument reports the
        /// required-field message.
        /// </summary>
        private (bool isValid, string message) ValidateRoundingFactorRow(object arg)
        {
            if (arg is CompositionLayoutRoundingFactor row)
            {
                if (row.MinDecimals > row.MaxDecimals)
                {
                    return (false, BestmixToken.ErrMsg_MinimumGreaterThanMaximum.TokenTranslatedValue);
                }

                if (row.RoundingFactor < 0)
                {
                    return (false, BestmixToken.ErrMsg_PositiveValue.TokenTranslatedValue);
                }

                return (true, null);
            }

            return (false, BestmixToken.Field_Required.TokenTranslatedValue);
        }
    }
}
