/*
 * Holds one sample in a batch run, keyed by SampleId. Only SampleId, CustomerId and NoUpdateRights
 * are serialized, and the rest is derived from them. When NoUpdateRights is set, StatusToken is
 * the no-update-rights label, the image is Cancel and the message repeats that label. Otherwise
 * the token is null, the image is Ok and the message reads can-be-updated.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Enums;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;


namespace Bestmix.Domain.Dtos.BatchProcessing;

public class BatchProcessingSampleDetailRow : BatchProcessingRowBase
{
    [JsonIgnore]
    public override string Id => $"{SampleId}";

    public int SampleId { get; set; }

    [JsonIgnore]
    public ListSample Sample => GetListObject<ListSample>(SampleId);

    [JsonIgnore] 
    public ListCustomer Customer => GetListObject<ListCustomer>(CustomerId);

    [ForeignKeyId("Customer", NorrorelForeignKeyDeleteAction.DoNotInclude)]
    public int CustomerId { get; set; }

    [JsonIgnore]
    public NorrorelTranslateToken  StatusToken => NoUpdateRights ? BestmixToken.UILabel_NoUpdateRights : null;

    public bool NoUpdateRights { get; set; }

    [JsonIgnore]
    public NorrorelImage StatusImage => StatusToken == null ? NorrorelImage.Ok : NorrorelImage.Cancel;

    [JsonIgnore]
    public NorrorelTranslateToken StatusMessage => StatusToken == null ? BestmixToken.UILabel_CanBeUpdated : BestmixToken.UILabel_NoUpdateRights;

}
