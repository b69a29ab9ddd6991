/*
 * Edits a packaging property. Its header form gains a unit lookup offering only weight units and
 * other units that the user has read permission for. Permissions are filtered both on the fetched
 * list and through the lookup filter. The unit can be chosen only while the entity is new; after
 * that the lookup is read-only.
 */
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Packaging;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;

namespace Bestmix.Frontend.ViewModels.Management.Packaging;

public class PackagingPropertyEditViewModel : EditViewModelBase<PackagingProperty>
{
	public override async Task CustomizeHeaderFormContext(NorrorelFormContext<PackagingProperty> formContext)
	{
		IEnumerable<ListUnit> unitObjects = (await base.ApiClient.GetListObjects<ListUnit>()).Where((ListUnit x) => (x.DomainSubTypeName == BestmixUnitType.WeightUnit.Name || x.DomainSubTypeName == BestmixUnitType.OtherUnit.Name) && x.HasReadPermission);
		formContext.AddFieldForeignKeyLookup(this, this, BestmixToken.Field_Unit, (PackagingProperty x) => x.Unit, unitObjects, new NorrorelFilter<ListUnit>((ListUnit x) => x.HasReadPermission, NorrorelFilterOperator.Equal, true)).WithIsReadOnly(!base.IsNewlyCreatedEntity);
	}
}
