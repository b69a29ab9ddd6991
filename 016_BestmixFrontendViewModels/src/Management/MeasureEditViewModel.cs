/*
 * Extends the Measure edit form's header with a unit lookup. After the base setup, it fetches all
 * units from the API and keeps only those whose subtype name matches the weight or volume unit
 * type. It then adds a foreign-key lookup bound to Unit over that filtered list, with the clear
 * button hidden and null input refused.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DynamicQueries;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Management
{
    /// <summary>
    /// ViewModel for editing Measure entities.
    /// </summary>
    public class MeasureEditViewModel : global::Norrorel.Framework.Frontend.ViewModels.Base.EditViewModelBase<Measure>
    {
        /// <inheritdoc/>
        public override async Task CustomizeHeaderFormContext(global::Norrorel.Framework.Frontend.Classes.Form.NorrorelFormContext<Measure> formContext)
        {
            // The base header fields are added first; the unit lookup is added after them.
            await base.CustomizeHeaderFormContext(formContext);
            
            //setup items for the lookup editor
            var allUnits = (await ApiClient.GetListObjects<ListUnit>())
                .Where(u => u.DomainSubTypeName == BestmixUnitType.WeightUnit.Name || u.DomainSubTypeName == BestmixUnitType.VolumeUnit.Name);    // filter units so that only weight and volume are displayed

            // The two reference arguments and the sequence of nulls and falses are passed
            // positionally, so their order must match the method's parameter list.
            formContext
               .AddFieldForeignKeyLookup(
                    this,
                    this,
                    BestmixToken.Field_Unit,
                    x => x.Unit,
                    allUnits,
                    null,
                    null,
                    null,
                    false,
                    false,
                    null,
                    false,
                    false,
                    null,
                    false)
               .WithHideClear(true)          // a unit must be selected
               .WithAllowNullInput(false);
        }
    }
}
