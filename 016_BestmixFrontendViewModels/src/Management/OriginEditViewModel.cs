/*
 * Edit view model for Origin entities that adds nothing and takes all its behaviour from
 * EditViewModelBase.
 */
using System.Linq.Expressions;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Frontend.ViewModels.Management;

public class OriginEditViewModel : EditViewModelBase<Origin>
{
}
