/*
 * A view model that only holds the comparison dialog view model it is constructed with and exposes
 * it through a read-only property. A view bound to this data view model can reach the dialog's
 * state through that property.
 */
using System.Collections.Immutable;
using System.Linq.Expressions;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.UserSettings.Controls;
using Autofac;
using Bestmix.Business.Extensions;
using Bestmix.Business.Validators;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common;
using Bestmix.Frontend.ViewModels.Main.Stocklists;
using Caliburn.Micro;

namespace Bestmix.Frontend.ViewModels.Main;

public class SnapshotComparisonDataViewModel : ViewModelBase
{
    public SnapshotComparisonDataViewModel(SnapshotComparisonDialogViewModel comparisonViewModel)
    {
        ComparisonViewModel = comparisonViewModel;
    }

    /// <summary>
    /// This is assigned once in the constructor and never replaced, so it raises no property change
    /// notification.
    /// </summary>
    public SnapshotComparisonDialogViewModel ComparisonViewModel { get; }
}
