/*
 * Edit screen for Tag entities that keeps the base header form and only narrows the Code field's
 * display width.
 */
using System.Threading.Tasks;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Frontend.ViewModels.Management
{
  public class TagEditViewModel : EditViewModelBase<Tag>
  {
    public override async Task CustomizeHeaderFormContext(NorrorelFormContext<Tag> formContext)
    {
      await base.CustomizeHeaderFormContext(formContext);
      // This runs after the base customization, so the width set here is applied last.
      formContext.GetField(x => x.Code).DisplayWidth = DisplayWidth.W8;
    }
  }
}
