// RemoveMaterials(selection) of another generation of FormulaSideBySideControlViewModel, moved here unchanged from
// FormulaSideBySideControlViewModel.3.cs; this file is left out of the build. It showed a RemoveMaterialFromProjectNotification
// through an IDialogService resolved from Container, which exist nowhere; the remove button calls the version in
// FormulaSideBySideControlViewModel.9.cs, which asks for confirmation and removes the materials through the project.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiClient.Extensions;
using Norrorel.Framework.AutoMapper;
using Norrorel.Framework.Collections.Interfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Grid.EmptyStates;
using Norrorel.Framework.Frontend.Classes.Grid.ExtraChoices;
using Norrorel.Framework.Frontend.Classes.Grid.FilterByClipBoardConvertors;
using Norrorel.Framework.Frontend.Classes.InstantValidation;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Classes.Notification;
using Norrorel.Framework.Frontend.Classes.Other;
using Norrorel.Framework.Frontend.Classes.Tabs;
using Norrorel.Framework.Frontend.Classes.TranslateTokens;
using Norrorel.Framework.Frontend.Controls.NavigationBar;
using Norrorel.Framework.Frontend.Dialogs;
using Norrorel.Framework.Frontend.Interfaces;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.Base.Notifications;
using Norrorel.Framework.Frontend.ViewModels.Mixins;
using Norrorel.Framework.Frontend.ViewModels.OData;
using Norrorel.Framework.NameProviders;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.Adapters;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.ApiMethodTypes;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Converters;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Evaluations;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Notifications;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.FunctionArguments.FormulaProjects;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.NameProviders;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.Interfaces.ImportExport;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Helpers.ImportExport;
using Bestmix.Frontend.ViewModels.Helpers.NavigationBar;
using Bestmix.Frontend.ViewModels.Helpers.NavigationBar.FormulaComposition;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Frontend.ViewModels.Main.Analyses.AnalysisImportExport;
using Bestmix.Frontend.ViewModels.Structures;
using Bestmix.Resources.Localisation;

namespace Bestmix.Frontend.ViewModels.Main.FormulaProjects
{
  public partial class FormulaSideBySideControlViewModel
  {
    private async Task RemoveMaterials(NorrorelObservableCollection<SideBySideCompositionRow> selection)
    {
      var notification = new RemoveMaterialFromProjectNotification(Project, selection, this);
      await notification.Initialize();

      var dlg = Container.Resolve<IDialogService>();
      dlg.ShowNotification(notification);
    }
  }
}
