/*
 * Prepares the configuration editor when it is initialized. It builds the settings part and then
 * runs the base initialization. After that it chooses the starting tab, builds the general form
 * and picks a save or update label. It ends by registering the settings, cross-reference and
 * translation parts as edit parts.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Bestmix.Domain;
using Bestmix.Domain.DomainObjects;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Frontend.ViewModels.Main.ConfigurationSetting;

namespace Bestmix.Frontend.ViewModels.Main;

public sealed partial class ConfigurationEditViewModel
    : EditViewModelBase<Configuration>, IHasTabIndexValidation
{
    public override async Task OnInitialized()
    {
        // Assigned before base.OnInitialized runs, so the settings part is already set while the
        // base initialization executes.
        ConfigurationSettingsViewModel = new ConfigurationSettingsViewModel(this);
        await base.OnInitialized();

        // Tab 1 needs the Configuration_TabSelections permission and an entity that is not newly
        // created unless created for use. A new entity with IsCreatedForUse false therefore opens
        // on tab 0 whatever the permissions.
        SelectedTabIndex = !(IsNewlyCreatedEntity && !IsCreatedForUse) && this.Permissions
            .HasFunctionPermission(Domain.DomainObjectFunctionPermissions
                .BestmixFunctionPermission.Configuration_TabSelections)
            ? 1
            : 0;

        GeneralFormContext = CreateGeneralFormContext();


        this.FormSelectionsLabelContent =
            IsNewlyCreatedEntity
                ? Domain.TranslateTokens.BestmixToken.UILabel_SaveSelectionFor.TokenTranslatedValue
                : Domain.TranslateTokens.BestmixToken.UILabel_UpdateSelectionFor.TokenTranslatedValue;

        AddEditViewModelParts(
            new List<IEditViewModelPart>
            {
                ConfigurationSettingsViewModel,
                ConfigurationCrossReferenceTableViewModel,
                ConfigurationTranslationItemViewModel
            }
        );
    }
}
