/*
 * Customises the layout component overview in two ways. It replaces the standard create-new button
 * with a dropdown that offers one entry per layout component subtype, and it narrows the list
 * filter. A subtype is left out of the dropdown when its feature or application setting is off.
 * Without the GHS feature, GHS components are also filtered out of the overview rows.
 */
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Common;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Attributes;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.TranslateTokens;
using System.Threading.Tasks;

// ReSharper disable ConvertClosureToMethodGroup
namespace Bestmix.Frontend.ViewModels.Management.Labels
{
    [UseViewFrom(typeof(OverviewViewModel<>))]
    public class LayoutComponentOverviewViewModel : BestmixOverviewViewModel<ListLayoutComponent>
    {
        protected override async Task<NorrorelMenuItemGroupCollection> CreateGroupedButtons()
        {
            NorrorelMenuItemGroupCollection collection = await base.CreateGroupedButtons();

            // The base editing group (priority 10) holds its own create-new item at priority 10.
            // That item is removed so the dropdown added at the end takes its place.
            NorrorelMenuItemCollection editingGroup = collection.GetOrCreateGroupWithPriority(10);
            NorrorelMenuItem button_CreateNew = editingGroup.GetItemWithPriority(10);
            editingGroup.Remove(button_CreateNew);

            // The dropdown itself has no execute action; only its child entries create anything.
            // Each of those entries is still gated by CanCreateNew and HasAccessCreate.
            NorrorelMenuButton m_button_CreateNew = new NorrorelMenuButton(BestmixToken.Button_CreateNew, NorrorelImage.CreateNew, CommandBuilder.Create(null, (o) => CanCreateNew), hasAccess: () => HasAccessCreate)
            {
                Type = NorrorelMenuButton.ButtonType.DropdownButton
            };

            // The subtypes are ordered by DisplayValue, which sets the menu order, and then pruned
            // by the checks below.
            List<BestmixLayoutComponentType> allNorrorelDomainObjectSubTypes = BestmixLayoutComponentType.GetAll().OrderBy(x => x.DisplayValue).ToList();
            var appSettings = ClientContext.ApplicationSettings;
            if (!Permissions.HasFeature(BestmixFeature.GHS))
            {
                allNorrorelDomainObjectSubTypes.Remove(BestmixLayoutComponentType.LayoutComponentGhs);
            }

            // A missing setting or a null value counts as false, so compendium components are
            // offered only when the setting is true.
            if (!((bool?)appSettings.GetValueForKey(BestmixApplicationSettingKey.UseCompendiumRules.Name)?.Value).GetValueOrDefault())
            {
                allNorrorelDomainObjectSubTypes.Remove(BestmixLayoutComponentType.LayoutComponentCompendium);
            }

            if (!Permissions.HasFeature(BestmixFeature.FoodOrPetFood))
            {
                allNorrorelDomainObjectSubTypes.Remove(BestmixLayoutComponentType.LayoutComponentServing);
            }

            if (!((bool?)appSettings.GetValueForKey(BestmixApplicationSettingKey.EnablePackaging.Name)?.Value).GetValueOrDefault())
            {
                allNorrorelDomainObjectSubTypes.Remove(BestmixLayoutComponentType.LayoutComponentPackaging);
            }

            foreach (var subType in allNorrorelDomainObjectSubTypes)
            {
                // Each entry's command captures that iteration's subType, so every entry calls
                // CreateNew with its own subtype.
                m_button_CreateNew.Add(new NorrorelMenuButton(
                    subType.TranslateToken,
                    subType.Image,
                    CommandBuilder.CreateAsync(async o => await this.CreateNew(subType), (o) => CanCreateNew),
                    hasAccess: () => HasAccessCreate));
            }

            editingGroup.Add(m_button_CreateNew);

            return collection;
        }

        protected override INorrorelFilter CreateOverviewFilter()
        {
            INorrorelFilter globalFilter = base.CreateOverviewFilter();

            NorrorelFilter<ListLayoutComponent> advancedFilter = new NorrorelFilter<ListLayoutComponent>();

            if (!base.Permissions.HasFeature(BestmixFeature.GHS))
            {
                // Without the GHS feature, rows whose DomainSubTypeName equals the GHS subtype
                // name are excluded, matching the dropdown pruning above.
                advancedFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.DomainSubTypeName, NorrorelFilterOperator.NotEqual, BestmixLayoutComponentType.LayoutComponentGhs.Name);
            }

            // Both filters are joined with And, so the base global filter still applies to every
            // row.
            return new NorrorelFilter<ListLayoutComponent>(NorrorelBooleanOperator.And, globalFilter, advancedFilter);
        }


    }
}
