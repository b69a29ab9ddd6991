/*
 * View model for the library overview screen. It extends the generic overview in three ways: it
 * adds an import-from-Exess button, it swaps the standard create-new button for a grouped button
 * whose submenus list only the library types the user may create, and it narrows the overview
 * filter by feature permissions. OnInitialized builds the importer that ImportFromExess later
 * uses, so initialization must finish before the import command runs. After an import, the
 * result's int, string and string-list parts decide which log files are written and offered to the
 * user, and the grid is then refreshed.
 */
using Norrorel.Framework.Extensions;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Exess;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Bestmix.Domain.Helpers;

namespace Bestmix.Frontend.ViewModels.Management
{
    [UseViewFrom(typeof(OverviewViewModel<ListLibrary>))]
    public class LibraryOverviewViewModel : BestmixOverviewViewModel<ListLibrary>
    {
        private LibraryImporter _libraryImporter;

        public override Task OnInitialized()
        {
            // The importer is kept for the view model's lifetime. ImportFromExess calls it without
            // a null check, so it depends on this assignment having run.
            _libraryImporter = new LibraryImporter(this, new ApplicationSettings(ClientContext), WorkingDataSet);

            return base.OnInitialized();
        }

        protected override async Task<NorrorelMenuItemGroupCollection> CreateGroupedButtons()
        {
            var aisWithGroups = await base.CreateGroupedButtons();

            // The command's can-execute is always true, so availability is controlled only through
            // visibility: the GHS feature and the import function permission are both required.
            var button = new NorrorelMenuButton(BestmixToken.Button_ImportFromExess, BestmixImage.ImportFromExess,
                CommandBuilder.CreateAsync(async () => await ImportFromExess()), () => true, false)
                .WithIsVisible(Permissions.HasFeature(BestmixFeature.GHS, false) && Permissions.HasFunctionPermission(BestmixFunctionPermission.TextLibraryFunction_ImportFromExess, false));
            aisWithGroups.AddToSpecificGroup(50, [button]);

            // De knop "Nieuw maken" opzoeken en weghalen.
            var editingButonsGroup = aisWithGroups.GetOrCreateGroupWithPriority(10);
            // The item with priority 10 in the priority-10 group is taken to be the standard
            // create-new button; it is removed here and a grouped replacement is added back at the
            // end.
            var createNewButton = editingButonsGroup.GetItemWithPriority(10);
            editingButonsGroup.Remove(createNewButton);

            var replacementCreateNewButton = new NorrorelMenuGroupedActionButton(Norrorel.Framework.NorrorelEnums.NorrorelTranslateToken.Button_CreateNew,
                Norrorel.Framework.NorrorelEnums.NorrorelImage.CreateNew);
            // De onderstaande submenu's toevoegen.
            var applicableBestmixSubTypes = GetApplicableSubtypes();
            // Each call adds one submenu holding only those of its listed types that survived
            // GetApplicableSubtypes. For example, without ManageReports the General Text submenu
            // receives an empty item list.
            AddLibraryTypeGroup(replacementCreateNewButton, BestmixToken.LibraryTypeGroup_GeneralText, "GeneralText", applicableBestmixSubTypes, BestmixLibraryType.ReportLabelMultiLingual);
            AddLibraryTypeGroup(replacementCreateNewButton, BestmixToken.LibraryTypeGroup_ItemSpecificText, "ItemSpecificText", applicableBestmixSubTypes,
                BestmixLibraryType.Text, BestmixLibraryType.TextFormatted, BestmixLibraryType.TextTypeFieldList, BestmixLibraryType.TextFormattedTypeFieldList);
            AddLibraryTypeGroup(replacementCreateNewButton, BestmixToken.LibraryTypeGroup_Image, "Image", applicableBestmixSubTypes,
                BestmixLibraryType.ImageType, BestmixLibraryType.ImageTypeFieldList);
            AddLibraryTypeGroup(replacementCreateNewButton, BestmixToken.LibraryTypeGroup_Ghs, "Ghs", applicableBestmixSubTypes,
                BestmixLibraryType.PStatement, BestmixLibraryType.HStatement, BestmixLibraryType.EuhStatement, BestmixLibraryType.Pictogram, BestmixLibraryType.SignalWord);
            AddLibraryTypeGroup(replacementCreateNewButton, BestmixToken.LibraryTypeGroup_Compendium, "Compendium", applicableBestmixSubTypes, BestmixLibraryType.Compendium);

            editingButonsGroup.Add(replacementCreateNewButton);

            return aisWithGroups;
        }

        private void AddLibraryTypeGroup(NorrorelMenuGroupedActionButton button, NorrorelTranslateToken header, string groupName, List<BestmixLibraryType> subTypes, params BestmixLibraryType[] groupTypes)
        {
            // Filtering groupTypes rather than subTypes keeps each submenu's items in the order
            // given by the caller.
            var groupItems = groupTypes.Where(t => subTypes.Contains(t));
            // Each item pairs the type's alternate token with an async command that creates that
            // type; can-execute reads CanCreateNew each time it is evaluated.
            var libraryItems = groupItems.Select(t => (BestmixLibraryType.GetAlternateToken(t), (ICommand)CommandBuilder.CreateAsync(async _ => { await CreateNew(t); }, _ => CanCreateNew)))
               .ToList();
            button.AddGroup(header, groupName, libraryItems);
        }

        private List<BestmixLibraryType> GetApplicableSubtypes()
        {
            // The method starts from every library type and removes the ones whose prerequisites
            // are missing; the HashSet absorbs types excluded by more than one rule.
            var result = BestmixLibraryType.GetAll();
            var except = new HashSet<BestmixLibraryType>();

            // Zonder Compendium rules of zonder ManageDeclaration kan je geen Compendia maken.
            if (((bool?)ClientContext.ApplicationSettings.GetValueForKey(BestmixApplicationSettingKey.UseCompendiumRules.Name)?.Value) != true ||
                !Permissions.HasFeature(BestmixFeature.ManageDeclaration, false))
            {
                // The cast and `!= true` treat a missing setting, a null value and false alike, so
                // Compendium is allowed only when UseCompendiumRules is explicitly true and
                // ManageDeclaration is present.
                except.Add(BestmixLibraryType.Compendium);
            }

            // Zonder de Exess-optie kan je GHS(pictograms, Signal woord,H, EUH en P-codes) niet configureren.
            if (!Permissions.ValidOptions.Contains(SubscriptionManagerHelper.GetUserOption("BX-FRAP_ExESS").Name))
            {
                // All GHS types, as returned by GetGhs, depend on the Exess subscription option
                // being among the user's valid options.
                except.UnionWith(BestmixLibraryType.GetGhs());
            }

            // Zonder ManageDeclaration kan je geen teksten of afbeeldingen maken.
            if (!Permissions.HasFeature(BestmixFeature.ManageDeclaration, false))
            {
                // Plain and formatted texts and images, with their field-list variants, all
                // require ManageDeclaration.
                except.UnionWith(new List<BestmixLibraryType>
                    {
                    BestmixLibraryType.ImageType,
                    BestmixLibraryType.ImageTypeFieldList,
                    BestmixLibraryType.TextFormatted,
                    BestmixLibraryType.TextFormattedTypeFieldList,
                    BestmixLibraryType.Text,
                    BestmixLibraryType.TextTypeFieldList
                    });
            }

            if (!Permissions.HasFeature(BestmixFeature.ManageReports, false))
                except.Add(BestmixLibraryType.ReportLabelMultiLingual);

            // Enumerable.Except also drops duplicates from the result, so each type appears at
            // most once.
            return result.Except(except).ToList();
        }

        protected override INorrorelFilter CreateOverviewFilter()
        {
            INorrorelFilter baseFilter = base.CreateOverviewFilter();
            var filter = new NorrorelFilter<ListLibrary>();
            ListLibrary.FilterOnFeaturePermissions(filter, Permissions);
            // Combining with And keeps every condition of the base filter and adds the permission
            // restrictions on top, so rows must pass both.
            return new NorrorelFilter<ListLibrary>(NorrorelBooleanOperator.And, baseFilter, filter);
        }

        private async Task ImportFromExess()
        {
            // The busy indicator covers both the import and the refresh, and the using block
            // releases it even if an exception is thrown.
            using (new BusyIndicator(this, GridContextCanBeBusy))
            {
                var response = await _libraryImporter.Import();

                if (!response.Success)
                {
                    // A failed response shows a message but does not return, so the result checks
                    // below still run on it.
                    ShowFailMessageBox(response);
                }

                // Result.Int equal to 3 signals invalid Exess settings; in that case Result.String
                // carries the explanation, which is written to a log file.
                const int invalidSettingsCode = 3;
                var errorValue = response.Result.Int;
                if (errorValue == invalidSettingsCode)
                {
                    // The exess settings are invalid: write the message to a log file.
                    var logFilePath = LogFileHelper.GetLogFilePath("ImportFromExESS", NorrorelDateTime.UtcNow.ToLocalTime());

                    // WriteAllText replaces any existing file at that path.
                    File.WriteAllText(logFilePath, response.Result.String);

                    // Ask whether the log file should be opened.
                    bool? dialogResult = DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_ImportFromExessNotPossible, BestmixToken.MsgBox_ImportExessTitle, MsgBoxButton.YesNo, image: MsgBoxImage.Error);
                    // A dialog closed without an answer returns null, which is treated as No, so
                    // the log is not opened.
                    if (dialogResult ?? false)
                    {
                        NorrorelProcess.Start(logFilePath);
                    }
                }

                // This check is independent of the invalid-settings branch, so one import can
                // produce both dialogs and both log files.
                var logFileMessages = response.Result.StringList;
                if (logFileMessages != null)
                {
                    // Write the messages to a log file
                    var logFilePath = LogFileHelper.GetLogFilePath("ImportFromExESS", NorrorelDateTime.UtcNow.ToLocalTime());
                    File.WriteAllText(logFilePath, String.Join(Environment.NewLine, logFileMessages));

                    // Now we need to show the log file with the messages. They are Success and errors
                    bool? dialogResult = DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_ImportFromExessPossibleWithLog,
                        BestmixToken.MsgBox_ImportExessTitle, MsgBoxButton.YesNo, image: MsgBoxImage.Error);
                    if (dialogResult ?? false)
                    {
                        NorrorelProcess.Start(logFilePath);
                    }
                }
                // The refresh runs on every path, including failure, so the grid shows whatever
                // the import managed to store.
                await RefreshData(true, true);
            }
        }
    }
}
