/*
 * Edits AnalysisMethod purely through the generic EditViewModelBase and adds no behavior of its
 * own.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Frontend.ViewModels.Management;

public class AnalysisMethodEditViewModel : EditViewModelBase<AnalysisMethod>
{
}
