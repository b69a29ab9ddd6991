/*
 * Edits a Coefficient entity in a form. On open it attaches a validator bound to this view model.
 * The header form offers a unit lookup loaded from the API, and edits to the equation code trigger
 * a working-copy update.
 */
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Notifications.Interfaces;
using Bestmix.Business.Validators;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;

namespace Bestmix.Frontend.ViewModels.Management
{
	public class CoefficientEditViewModel : EditViewModelBase<Coefficient>
	{
		public override async Task OnAfterEntityOpened()
		{
			await base.OnAfterEntityOpened();

			// A new validator is built on each open, after the base open step has run.
			Validator = new CoefficientValidator(this);
		}

		public override async Task CustomizeHeaderFormContext(NorrorelFormContext<Coefficient> formContext)
		{
			var units = await ApiClient.GetListObjects<ListUnit>();

			formContext
				.AddFieldForeignKeyLookup<Coefficient, ListUnit>(this, this, BestmixToken.Field_Unit, x => x.Unit, units, new NorrorelFilter<ListUnit>())
				.WithIsReadOnly(!IsNewlyCreatedEntity);

			// SetEquationCode is passed as this field's change handler.
			formContext.AddFieldText(NorrorelTranslateToken.Field_EquationDisplayName, x => x.EquationCode, DisplayWidth.W300, SetEquationCode);
			formContext.AddFieldNumericInt(NorrorelTranslateToken.Field_Sequence, x => x.Sequence, DisplayWidth.W150);
		}

		public async Task SetEquationCode(string code)
		{
			// Sends the whole current Entity to the UpdateWorkingCopy API function, not the code
			// argument.
			await ExecuteFunction(NorrorelApiFunction.UpdateWorkingCopy, Entity);
		}
	}
}
