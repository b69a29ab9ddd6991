/*
 * Records a start time on construction and a stop time on Stop, and reports the span between them
 * in seconds.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Norrorel.Framework.Tracking
{
  public class PerformanceTiming
  {
    public PerformanceTiming()
    {
      StartTimeUtc = DateTime.UtcNow;
    }

    public PerformanceTiming(string description, IList<PerformanceTiming> listToAdd) : this()
    {
      Description = description;
      listToAdd.Add(this);
    }

    public void Stop()
    {
      StopTimeUtc = DateTime.UtcNow;
    }

    public DateTime StartTimeUtc { get; set; }
    public string Description { get; set; }
    public DateTime? StopTimeUtc { get; set; }

    [JsonIgnore]
    public double Duration => ((StopTimeUtc ?? DateTime.UtcNow) - StartTimeUtc).TotalSeconds;
  }

}
