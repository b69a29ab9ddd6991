/*
 * Keeps a group of toggle text buttons in which clicking one selects it and deselects all the
 * others.
 */
using System.Collections.Generic;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Norrorel.Framework.Frontend.WpfControls.Helpers
{
    public class NorrorelToggleTextButtonControlManager
    {
        private readonly List<NorrorelToggleTextButtonControl> _buttonControls;

        public NorrorelToggleTextButtonControlManager()
        {
            _buttonControls = [];
        }

        public void AddButton(NorrorelToggleTextButtonControl buttonControl)
        {
            _buttonControls.Add(buttonControl);
            // This assignment replaces any action already set on the button, so clicks report to
            // the manager that added it last.
            buttonControl.MouseLeftButtonDownAdditionalAction = OnButtonClicked;
        }

        private void OnButtonClicked(NorrorelToggleTextButtonControl buttonControl)
        {
            // All buttons are cleared first and then the clicked one is selected, so exactly one
            // stays selected, even if it was selected already.
            _buttonControls.ForEach(x => x.IsSelected = false);
            buttonControl.IsSelected = true;
        }
    }
}
