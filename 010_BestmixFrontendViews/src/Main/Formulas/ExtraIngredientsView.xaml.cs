/*
 * Code-behind for a user control with only an empty constructor and no logic of its own.
 */
using Norrorel.Framework.Frontend.WpfControls.Controls;
using System.Windows;
using System.Xaml;

namespace Bestmix.Frontend.Views.Main.Formulas
{
    /// <summary>
    /// Interaction logic for ExtraIngredientsView.xaml
    /// </summary>
    public partial class ExtraIngredientsView : NorrorelUserControl
    {
        #region VIEW'S

        /// <summary>
        /// The body is empty, so the base control's constructor does all the setup.
        /// </summary>
        public ExtraIngredientsView()
        {
        }

        #endregion VIEW'S
    }
}
