/*
 * Event payload holding the array of FunctionResponse results for a failed sync, with the array
 * reference stored as passed in.
 */
using System;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.Trackers.Multiblend
{
    public class SyncDataForOptimizationFailedEventArgs : EventArgs
    {
        public FunctionResponse[] FunctionResponses { get; }

        public SyncDataForOptimizationFailedEventArgs(FunctionResponse[] functionResponses)
        {
            FunctionResponses = functionResponses;
        }
    }
}
