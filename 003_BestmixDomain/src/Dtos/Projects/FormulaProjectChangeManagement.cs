/*
 * Holds a single formula project change tracker that the constructor creates. It is exposed
 * through a getter-only property, so nothing outside the constructor can replace it.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.Trackers.Multiblend;
using Newtonsoft.Json;
using Norrorel.Framework.Extensions;

namespace Bestmix.Domain.Dtos.Projects;



public class FormulaProjectChangeManagement : IMetaModelObject
{
    public FormulaProjectChangeManagement()
    {
        FormulaProjectChanges = new FormulaProjectChangesTracker();
    }

    public FormulaProjectChangesTracker FormulaProjectChanges { get; }
}
