using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Backend.Helpers;
using Norrorel.Framework.Backend.Repositories;
using Norrorel.Framework.Core;
using Norrorel.Framework.Delete;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Dtos;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Tracking;

namespace Norrorel.Framework.Backend.FunctionExecutors.Common;

/// <summary>
/// Find all references that block the deletion of this object
/// Called from IDomainObject.OnBeforeDelete()
/// </summary>
[ExecutesFunction("SearchWhereReferencedBeforeDelete")]
// Scenario : we gather all dependant objects at once and we store its DomainType, its Id,
// whether it is blocking or not, whether it is a cascade delete action or not and
// the name of the references table ; we store this in an array that we'll pass to
// the calling web api ; the array is serialized with Json.NET.
//
// The backend object has authorizations and knows all the security rights of its callers.
//
// The calling web api has the ability to ask for the names of NorroRel object named (or DomainType)
// and, if applicable, that the calling user has the rights to display
//
// This way we do not render the backend dependant on the language specified by the web-client 
public class SearchWhereReferencedBeforeDelete : FunctionExecutor<IDomainObject>
{
    private SearchWhereReferencedProgressInfo _searchProgressInfo = null;

    StopWatchTimer _sw = null;

    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        // The caller sends back the progress info returned by the previous call, so each call
        // resumes where the last one stopped.
        _searchProgressInfo = args.Json.FromJson<SearchWhereReferencedProgressInfo>();
        Ensure.NotNull(_searchProgressInfo, "The SearchWhereReferencedBeforeDelete Executor can only be called with a SearchWhereReferencedProgressInfo");

        List<IRefMap> blockingRefMaps = new List<IRefMap>();
        List<IRefMap> nonBlockingCascadeDeleteRefMaps = new List<IRefMap>();
        List<IRefMap> nonBlockingAndNonCascadeDeleteRefMaps = new List<IRefMap>();


        var refMapService = new RefMapService(BackendServices);

        NorrorelDomainType sourceDomainType = ((IMapsToDomainType)this.Entity).GetMappedDomainType();

        List<RefMapDto> references = await refMapService.FindAllReferences(sourceDomainType, Entity.Id);


        // Totals are taken only on the first call; later calls keep counting down from that first
        // total.
        if (_searchProgressInfo.NumberOfBackendCalls == 0)
            _searchProgressInfo.RemainingNumberOfReferences = _searchProgressInfo.TotalNumberOfReferences = references.Count;

        // Groups are visited in ascending RefMapId order so that a resumed call can skip every
        // group already finished.
        var refMapsBySourceDomainType = 
                                    references.GroupBy(x => x.SourceDomainType)
                                    .OrderBy(x => x.Key);

        // On the first call no type name has been stored yet, so the id falls back to 0 and no
        // group is skipped.
        short sourceDomainTypeRefMapId = NorrorelDomainType.GetByName(_searchProgressInfo.LastProcessedSourceDomainTypeName)?.RefMapId ?? 0;


        using (_sw = new StopWatchTimer($"[REFMAP] SearchWhereReferenceBeforeDelete : {_searchProgressInfo.DomainTypeName}:{_searchProgressInfo.EntityId} (BackendCall n° {_searchProgressInfo.NumberOfBackendCalls})", NorrorelTrackCategory.RefMap, null))
        {
            foreach (var refmapsForSourceType in refMapsBySourceDomainType)
            {
                // Each call works for about 30 seconds; the rest is left for the next call.
                if (_sw.ElapsedMilliseconds > 30 * 1000)
                    break;

                if (refmapsForSourceType.Key < sourceDomainTypeRefMapId)
                    continue;

                var sourceDomainType2 = NorrorelDomainType.GetByRefMapId(refmapsForSourceType.Key);
                _searchProgressInfo.LastProcessedSourceDomainTypeName = sourceDomainType2.Name;

                var refmapsForSourceTypeOrdered = refmapsForSourceType.OrderBy(x => x.SourceId).ToList();

                // Only the group that was cut off is filtered by SourceId; later groups start from
                // their first reference.
                if (refmapsForSourceType.Key == sourceDomainTypeRefMapId)
                    refmapsForSourceTypeOrdered = refmapsForSourceTypeOrdered.Where(x => x.SourceId > _searchProgressInfo.LastProcessedSourceId).ToList();

                if (refmapsForSourceTypeOrdered.Any())
                {
                    // Chunks hold at least 1000 references, or a twentieth of the group when it is
                    // larger. For example, 50000 references give chunks of 2500.
                    var chunks = refmapsForSourceTypeOrdered.ChunkList(Math.Max(1000, (refmapsForSourceTypeOrdered.Count / 20)));

                    foreach (var chunk in chunks)
                    {
                        // This is recorded before the chunk is processed. If the time check below
                        // stops the loop, this chunk has already been classified.
                        _searchProgressInfo.LastProcessedSourceId = chunk.Last().SourceId;

                        await refMapService.ProcessBlockedBySecurityForRefMaps(sourceDomainType2, chunk, sourceDomainType);

                        nonBlockingCascadeDeleteRefMaps.AddRange(chunk.Where(x => x.IsCascadeDeleteAction));
                        blockingRefMaps.AddRange(chunk.Where(x => !x.IsCascadeDeleteAction && x.IsBlocked));
                        nonBlockingAndNonCascadeDeleteRefMaps.AddRange(chunk.Where(x => !x.IsCascadeDeleteAction && !x.IsBlocked));

                        _searchProgressInfo.RemainingNumberOfReferences -= chunk.Count;

                        if (_sw.ElapsedMilliseconds > 30 * 1000)
                            break;

                        // For example, 1000 references with 250 remaining report 75. Integer
                        // division rounds the percentage down.
                        this.NotifyProgress(_searchProgressInfo.ToJson(), 100 - (_searchProgressInfo.RemainingNumberOfReferences * 100 / _searchProgressInfo.TotalNumberOfReferences));
                    }
                }

                if (_sw.ElapsedMilliseconds > 30 * 1000)
                    break;
            }

            // When the time runs out, IsFinished stays false and the caller must call again.
            if (_sw.ElapsedMilliseconds < 30 * 1000)
                _searchProgressInfo.IsFinished = true;
        }

        _searchProgressInfo.NumberOfBackendCalls++;

        var refMapsToReturn = blockingRefMaps.Where(x => x.IsBlockedByDeleteAction).ToList();
        var refMapsOfTypeBlockedBySecurity = blockingRefMaps.Where(x => x.IsBlockedBySecurity).ToList();

        // At most 30 entries come from each blocking list. Non-blocking references only fill up to
        // 30 entries in total, but every cascade delete is always listed.
        _searchProgressInfo.RefMapRelations = refMapsToReturn.Take(30).Select(x => new RefMapRelationDto(x)).ToList();
        _searchProgressInfo.RefMapRelations.AddRange(refMapsOfTypeBlockedBySecurity.Take(30).Select(x => new RefMapRelationDto(x)));
        _searchProgressInfo.RefMapRelations.AddRange(nonBlockingAndNonCascadeDeleteRefMaps.Take(30 - _searchProgressInfo.RefMapRelations.Count).Select(x => new RefMapRelationDto(x)));
        _searchProgressInfo.RefMapRelations.AddRange(nonBlockingCascadeDeleteRefMaps.Select(x => new RefMapRelationDto(x)));

        // These counts cover only the references classified during this call, not the whole
        // search.
        _searchProgressInfo.NumberOfBlockingReferences = blockingRefMaps.Count;
        _searchProgressInfo.NumberOfNonBlockingReferences = nonBlockingAndNonCascadeDeleteRefMaps.Count;


        return FunctionResponse.Ok(_searchProgressInfo);
    }

}
