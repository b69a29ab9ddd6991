/*
 * Content view model that can sit inside a dialog wrapper. It supplies its own custom buttons,
 * footer text and resize flag, and holds a link back to the wrapping dialog and a close callback.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;

namespace Norrorel.Framework.Frontend.Interfaces.Dialog;

public interface IDialogWrappable : INorrorelViewModel, IHasWindowUserSetting
{
    IList<DialogButton> CustomButtons { get; }
    string FooterText { get; }
    bool? UseModernStyle { get; set; }
    IDialog WrapperParent { get; set; }
    bool IsResizable { get; }
    Func<bool, Task> CloseDialog { get; set; }
    bool ReserveSpaceForBottomButtons { get; set; }
}
