/*
 * Extends the shared interval grid for FEFO production rules. After the base builds the grid over
 * a working copy of the rule's rows, this class adds a Priority column, an expiration-days column
 * with an edit callback and decoration, stored user settings and a delete context-menu command.
 * Deleting a row asks for confirmation before the base removal runs. Validation adds to the base
 * negative-days check the rule that expiration days strictly increase down the rows.
 */
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.Blobs.ProductionRules;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.TranslateTokens;
using static Norrorel.Framework.Frontend.Enums.MsgBoxResult;
using static Norrorel.Framework.Frontend.Enums.MsgBoxImage;
using static Norrorel.Framework.Frontend.Enums.MsgBoxButton;
using static System.Windows.Input.Key;
using static System.Windows.Input.ModifierKeys;
using static Bestmix.Frontend.ViewModels.Management.SiteManagement.ProductionRuleEditViewModel;
using NorrorelEnums = Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Management.SiteManagement
{
    /// <summary>
    ///     View-model helper, od kterého jsou použité view-modely edit konkrétního typu výrobního pravidla (fifo,fefo,mix...)
    /// </summary>
    public class ProductionRuleFefoViewModelHelper: ProductionRuleIntervalViewModelHelper
    {
        public ProductionRuleFefoViewModelHelper(ProductionRuleEditViewModel viewModelBase) : base(viewModelBase)
        {
        }

        #region Grid FEFO
        /// <summary>
        /// The base call must come first, since it fills IntervalDetailValues and creates the
        /// context that this method extends.
        /// </summary>
        public override NorrorelGridContext<IntervalDetailValue> CreateGridContext(ProductionRule entity)
        {
            NorrorelGridContext<IntervalDetailValue> ctx = base.CreateGridContext(entity);

            return CreateFefoGridContext(ctx);
        }

        private NorrorelGridContext<IntervalDetailValue> CreateFefoGridContext(NorrorelGridContext<IntervalDetailValue> ctx)
        {
            ctx.AddFieldNumericInt(BestmixToken.Field_Priority, x => x.Priority, false);

            // The returned field is kept so that its binding path can name the column focused in
            // the new-item row.
            var fldDays = ctx.AddFieldNumericInt(BestmixToken.Field_ExpirationDays,
                x => x.Days,
                true,
                OnDaysEdited).WithDecorator(IntervalDetailValueDecorator);
            
            ctx.UserSettings = _viewModelBase.UserSettingsService.Controls.GetOrCreateUserSetting(NorrorelEnums.UserSettingKey.ProductionRule_FefoDetailValues_Grid);
            ctx.NewItemRowDefaultFocusedColumn = fldDays.FieldBindingPath.ConvertToSafeName();

            // The command removes whichever row is current when it runs, answers to the Delete key
            // and is gated by update access.
            ctx.ContextMenuItems = new NorrorelMenuItemCollection
            {
                new NorrorelMenuButton(BestmixToken.Button_RemoveProductionRuleFefoExpirationDays,
                    NorrorelImage.Delete,
                    _viewModelBase.CommandBuilder.Create(_ => RemoveIntervalDetailValue(ctx.CurrentItem),
                        key: Delete),
                    () => _viewModelBase.HasAccessUpdate)
            };

            return ctx;
        }

        protected override void RemoveIntervalDetailValue(IntervalDetailValue intervalDetailValueToRemove)
        {
            if (intervalDetailValueToRemove == null)
                return;

            // A row without days gets a separate message, as there is no value to put in the text.
            var msgToken = intervalDetailValueToRemove.Days is not null
                ? BestmixToken.MsgBox_ProductionRuleFefoDetailValueRemove.WithParams(intervalDetailValueToRemove.Days)
                : BestmixToken.MsgBox_ProductionRuleFefoDetailValueRemoveEmptyRow;

            var dialogRes = _viewModelBase.DialogProvider.ShowMessageBox(_viewModelBase,
                msgToken,
                BestmixToken.MsgBox_ProductionRuleFefoDetailValueRemoveTitle,
                YesNo,
                Question);

            // Answering No leaves the collection untouched; only Yes reaches the base removal,
            // which renumbers priorities.
            if (dialogRes == false)
                return;
            
            base.RemoveIntervalDetailValue(intervalDetailValueToRemove);
        }
        #endregion

        public override bool ValidateIntervalDetailValues()
        {
            if (!base.ValidateIntervalDetailValues())
                return false;

            // Index is zero-based in the skipped sequence, so the row at i+1 is compared with row
            // i. For example, 10, 20, 30 passes and 10, 10 fails because equal is not greater. A
            // single row passes, and any null Days fails.
            return IntervalDetailValues.Skip(1).Select((item, index) => item.Days > IntervalDetailValues[index].Days).All(x=>x);
        }

        public override bool ValidateIntervalDetailValues(int index)
        {
            bool b = base.ValidateIntervalDetailValues(index);

            // Row 0 has no predecessor and only gets the base check.
            if (index > 0)
                b = b && IntervalDetailValues[index].Days > IntervalDetailValues[index - 1].Days;

            return b;
        }

    }
}
