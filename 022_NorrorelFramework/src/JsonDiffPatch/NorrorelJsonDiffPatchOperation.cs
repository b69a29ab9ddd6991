/*
 * Holds one patch operation, read from and written to JSON as "op", "path" and "value", plus
 * working state used while a patch is applied. The path becomes a queue of segments that the
 * patcher consumes level by level, and the front segment can be read as a list index.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Norrorel.Framework.Exceptions;
using System.Collections;
using System.Collections.Generic;
using System;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainMetaModel;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Tracking;
using Microsoft.Extensions.DependencyInjection;
using Norrorel.Framework.DomainObjects.Domainkeys;

namespace Norrorel.Framework.JsonDiffPatch
{
  public class NorrorelJsonDiffPatchOperation
  {
    [JsonIgnore]
    public NorrorelJsonDiffPatchOperationType Operation { get; set; }
    [JsonProperty("op")]
    public string OperationAsString
    {
      get => Operation.ToString();
      // Parsing is by enum member name and is case-sensitive, so an unknown op name throws.
      set => Operation = (NorrorelJsonDiffPatchOperationType)Enum.Parse(typeof(NorrorelJsonDiffPatchOperationType), value);
    }
    [JsonProperty("path")]
    public string Path { get; set; }
    [JsonProperty("value")]
    public string Value { get; set; }

    public void InitWorkingPath()
    {
      // The leading slash is dropped first, so "/Items/2/Name" gives the segments Items, 2, Name.
      CurrentWorkingPath = new Queue<string>(Path.TrimStart('/').Split("/"));
    }
    public void InitCurrentIndex()
    {
      // A non-numeric front segment makes Convert.ToInt32 throw.
      CurrentIndex = Convert.ToInt32(CurrentWorkingPath.Peek());
    }

    [JsonIgnore]
    public Queue<string> CurrentWorkingPath { get; set; }

    [JsonIgnore]
    public int CurrentIndex { get; set; }
  }
}
