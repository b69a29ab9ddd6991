/*
 * Partial user control class; creating an instance runs only the base control's constructor.
 */
using System.Windows;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Management.FormulaProjectTemplates;

public partial class RecipeProjectTemplateEditView : NorrorelUserControl
{
    public RecipeProjectTemplateEditView()
    {
    }
}
