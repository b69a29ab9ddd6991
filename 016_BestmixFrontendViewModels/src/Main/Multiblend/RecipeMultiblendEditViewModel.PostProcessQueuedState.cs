/*
 * Holds the state of one queued post-processing job inside the multiblend edit view model: the job
 * id, the expected recipe count, the batches still queued, and the shared info, settings and
 * default configuration those batches need. The constructor starts the processed count at zero and
 * captures a timestamp. Callers report each finished batch through OnPostProcessingBatchCompleted,
 * which raises PostProcessingBatchCompleted to subscribers. Reset then drops the shared references
 * and empties the batch list.
 */
using AutoMapper;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Notifications;
using Norrorel.Framework.Queue;
using Norrorel.Framework.Tracking;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.FunctionArguments.Common;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.FunctionArguments.PostProcessing;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.ListObjects.Multiblend;
using Bestmix.Frontend.ViewModels.Wizard.Multiblend;
using Microsoft.Extensions.Logging;
using DevExpress.Xpf.Grid;
using Bestmix.Frontend.ViewModels.Dtos.ItemReports;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Business;
using Bestmix.Frontend.ViewModels.Wizard;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bestmix.Domain;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend
{
    public sealed partial class RecipeMultiblendEditViewModel : EditViewModelBase<RecipeMultiblend>, IHasRelatedData
    {
        private partial class PostProcessingSettings
        {
            /// <summary>
            /// Get-only, so its value can come only from a constructor or initializer of this
            /// class.
            /// </summary>
            public bool HasGhsFeature { get; }
        }

        private class PostProcessQueuedState
        {
            public PostProcessQueuedState(
                Guid jobId,
                int numberOfRecipes,
                List<PostProcessingBatch> queuedBatches,
                SharedPostProcessingInfo sharedPostProcessingInfo,
                PostProcessingSettings postProcessingSettings,
                Configuration defaultConfiguration)
            {
                JobId = jobId;
                ProcessedRecipes = 0;
                NumberOfRecipes = numberOfRecipes;
                // The list is stored by reference, not copied, so the Clear in Reset also empties
                // the list the caller passed in.
                QueuedBatches = queuedBatches;
                SharedPostProcessingInfo = sharedPostProcessingInfo;
                PostProcessingSettings = postProcessingSettings;
                DefaultConfiguration = defaultConfiguration;
                // Local time, captured once when the state is created; only this class can replace
                // it.
                PlaceHolderDateTime = DateTime.Now;
            }

            public Guid JobId { get; }

            public int ProcessedRecipes { get; private set; }

            public int NumberOfRecipes { get; }

            public List<PostProcessingBatch> QueuedBatches { get; }

            public SharedPostProcessingInfo SharedPostProcessingInfo { get; private set; }

            public PostProcessingSettings PostProcessingSettings { get; private set; }

            public Configuration DefaultConfiguration { get; private set; }

            public DateTime PlaceHolderDateTime { get; private set; }

            /// <summary>
            /// The only property with a public setter, so code outside this class fills it after
            /// construction; until then it is null.
            /// </summary>
            public List<NorrorelTypedId> LockedFixedSubRecipeIds { get; set; }

            public void OnPostProcessingBatchCompleted(int indexBatch, Guid jobId)
            {
                // The null-conditional call skips raising when nothing is subscribed. Handlers get
                // this state as sender, plus the batch index and the job id exactly as passed in,
                // not taken from JobId.
                PostProcessingBatchCompleted?.Invoke(
                    this,
                    new PostProcessingBatchCompletedEventArgs(indexBatch, jobId));
            }

            public event EventHandler<PostProcessingBatchCompletedEventArgs>? PostProcessingBatchCompleted;

            public void Reset(RecipeMultiblendEditViewModel editViewModel)
            {
                // The null-forgiving operator only silences nullable warnings. After Reset these
                // properties hold null, so dereferencing them throws.
                SharedPostProcessingInfo = null!;
                PostProcessingSettings = null!;
                DefaultConfiguration = null!;
                // Clears the same list object the constructor received.
                QueuedBatches.Clear();
            }
        }
    }
}
