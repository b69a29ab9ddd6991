/*
 * Holds a nullable, settable workflow id.
 */
using System;

namespace Norrorel.Framework.DomainObjectInterfaces
{
    public interface IHasWorkflowId
    {
        Int32? WorkflowId { get; set; }
    }
}
