/*
 * Base for the per-rule-type interval helpers. CreateGridContext stores a clone of the rule's rows
 * in IntervalDetailValues and wires grid callbacks that all work on that property. Subclasses add
 * columns and override ValidateIntervalDetailValues. ValidateRow and IntervalDetailValueDecorator
 * call the indexed overload, so a subclass's ordering rule drives both row validation and cell
 * marking. HasChanges is set by additions, Days edits and removals, and it is cleared only by
 * ResetChanges.
 */
using System.Linq;
using System.Threading.Tasks;
using static Norrorel.Framework.NorrorelEnums.NorrorelImage;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Bestmix.Domain.Blobs.ProductionRules;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Management.SiteManagement
{
    /// <summary>
    ///     Helper, od kterého jsou odvozené specifické View-model helpery pro dané typy pravidel (FIFO,FEFO,MIX...)
    /// </summary>
    public abstract class ProductionRuleIntervalViewModelHelper:IProductionRuleIntervalViewModelHelper
    {
        protected readonly ProductionRuleEditViewModel _viewModelBase;
        public IntervalDetailValueCollection IntervalDetailValues { get; private set; }

        public bool HasChanges { get; private set; }
        public void ResetChanges() => HasChanges = false;

        #region Constructors
        public ProductionRuleIntervalViewModelHelper(ProductionRuleEditViewModel viewModelBase)
        {
            _viewModelBase = viewModelBase;
        }
        #endregion

        #region Grid
        public virtual NorrorelGridContext<IntervalDetailValue> CreateGridContext(ProductionRule entity)
        {
            IntervalDetailValues = entity.IntervalDetailValues.Clone();

            // An empty rule still gets one row with priority 1, so the grid always starts with a
            // row and the removal method's keep-last-row rule holds.
            if (IntervalDetailValues.Count == 0)
            {
                IntervalDetailValue newItem = new IntervalDetailValue
                {
                    Priority = 1
                };
                IntervalDetailValues.Add(newItem);
            }

            // DynamicItems reads the property on each call, so it follows a later reassignment
            // made by another CreateGridContext call.
            NorrorelGridContext<IntervalDetailValue> ctx = new NorrorelGridContext<IntervalDetailValue>
            {
                DynamicItems = () => IntervalDetailValues,
                NewItemRowPosition = NorrorelNewItemRowPosition.Bottom,
                AddNewItem = AddNewItem,
                EnableRowValidation = true,
                ValidateRow = ValidateRow,
                CanAddNewItem = CanAddNewRow,
                OnNewItemAdded = OnNewItemAdded
            };

            return ctx;
        }

        protected Task<object> AddNewItem()
        {
            // The new priority continues from the last row: priorities 1, 2, 3 give 4, and an
            // empty collection gives 1.
            int targetId = IntervalDetailValues.Any()
                ? IntervalDetailValues.Last().Priority
                : 0;
            targetId++;

            return Task.FromResult(new IntervalDetailValue
            {
                Priority = targetId
            } as object);
        }


        protected static Task<(bool isValid, string message)> CanAddNewRow(object arg)
        {
            // A new row can be committed only once its Days has a value; any other argument is
            // refused with the required-field message.
            if (arg is IntervalDetailValue { Days: { } })
                return Task.FromResult((true, null as string));

            return Task.FromResult((false, BestmixToken.Field_Required.TokenTranslatedValue));
        }

        protected Task<(bool isValid, string message)> ValidateRow(object arg)
        {
            if (arg is IntervalDetailValue intervalDetailValue)
            {
                // With two or more rows, any row lacking Days is rejected; a lone row may stay
                // empty.
                if (IntervalDetailValues.Count > 1
                    // mel by byt pouze posledni radek prazdny, ostatni radky neprazdne
                    && intervalDetailValue.Days == null)
                    return Task.FromResult((false, BestmixToken.Field_Required.TokenTranslatedValue));


                if (IntervalDetailValues.Count > 1)
                {
                    // Ordering is checked through the indexed overload, which subclasses extend to
                    // compare the row with the one above it.
                    var o = IntervalDetailValues.IndexOf(intervalDetailValue);
                    if (!ValidateIntervalDetailValues(o))
                        return Task.FromResult((false, BestmixToken.Field_Incorrect.TokenTranslatedValue));
                    return Task.FromResult((true,
                        null as string));
                }
            }

            return Task.FromResult((true, null as string));
        }

        protected Task OnNewItemAdded(object arg)
        {
            HasChanges = true;
            return Task.CompletedTask;
        }

        protected virtual Task OnDaysEdited(RowCellValue arg)
        {
            if (arg.CurrentRow is IntervalDetailValue intervalDetailValue)
            {
                // AddNewItem gives Count + 1 while priorities run 1..Count, so edits in the
                // uncommitted new row skip this step. For existing rows, the contents are replaced
                // with a clone of themselves.
                if (intervalDetailValue.Priority <= IntervalDetailValues.Count)
                {
                    var tmp = IntervalDetailValues.Clone();
                    IntervalDetailValues.ReplaceAll(tmp);
                }
            }

            HasChanges = true;
            return Task.CompletedTask;
        }

        protected virtual void RemoveIntervalDetailValue(IntervalDetailValue intervalDetailValueToRemove)
        {
            // The last remaining row is never removed, matching the one-row minimum set up in
            // CreateGridContext.
            if (IntervalDetailValues.Count == 1 && IntervalDetailValues[0] == intervalDetailValueToRemove)
                return;

            IntervalDetailValues.Remove(intervalDetailValueToRemove);

            // aktualizace priority
            for (int i = 0; i < IntervalDetailValues.Count; i++)
            {
                // Priorities are renumbered from 1 so they stay consecutive: removing priority 2
                // from 1, 2, 3 turns the former 3 into 2.
                IntervalDetailValues[i].Priority = i + 1;
            }

            // Every remaining row raises a Days change, since after a removal each row may be
            // compared with a different predecessor.
            IntervalDetailValues.ForEach(x => x.NotifyOfPropertyChange(nameof(x.Days)));

            HasChanges = true;
        }

        protected NorrorelGridCellDecoration IntervalDetailValueDecorator(RowCellValue arg)
        {
            using (_viewModelBase.WaitCursor.CreateWaitCursor())
            using (new BusyIndicator(_viewModelBase))
            {

                // With at most one row nothing is decorated, matching ValidateRow, which only
                // checks when there are two or more rows.
                if (IntervalDetailValues.Count <= 1)
                {
                    return null;
                }

                if (arg.CurrentRow is IntervalDetailValue intervalDetailValue)
                {
                    if (intervalDetailValue.Days == null)
                    {
                        return new NorrorelGridCellDecoration(Cancel, BestmixToken.Field_Required);
                    }

                    int o = IntervalDetailValues.IndexOf(intervalDetailValue);
                    if (!ValidateIntervalDetailValues(o))
                    {
                        return new NorrorelGridCellDecoration(Cancel, BestmixToken.Field_Incorrect);
                    }

                    return null;
                }

                return null;
            }
        }


        #endregion
        #region Validation
        public virtual bool ValidateIntervalDetailValues()
        {
            // Only negative days fail here; a null Days compares false against 0 and passes.
            if (IntervalDetailValues.Any(x=>x.Days<0))
                return false;

            bool b = true;

            return b;


        }

        public virtual bool ValidateIntervalDetailValues(int index)
        {
            if (IntervalDetailValues[index].Days < 0 )
                return false;

            return true;
        }


        #endregion
    }
}
