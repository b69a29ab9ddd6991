/*
 * Dialog view model contract. On top of the base view model and its many capability interfaces, it
 * adds custom buttons, a result flag, resize control, an icon, window settings and a close
 * callback.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.UserSettings.Controls;

namespace Norrorel.Framework.Frontend.Interfaces.Dialog;

public interface IDialog : INorrorelViewModel, ICanBeBusy, IHasImageWithToolTip, IHasDisplayToken, IHasValidity, ITabProperties, IPinnable, IHasVisibility, ICanPopOut,IHasAutomationId
{
    /// <summary>
    /// Custom buttons added next to the default Create Refresh Delete buttons
    /// </summary>
    List<DialogButton> DialogButtons { get; }

    bool DialogResult { get; set; }
    bool IsResizable { get; set; }
    /// <summary>
    /// Settable, so the code that shows the dialog can supply how closing happens.
    /// </summary>
    Func<bool, Task> CloseDialog { get; set; }
    NorrorelImage Icon { get; set; }
    WindowUserSetting WindowUserSetting { get; }
}
