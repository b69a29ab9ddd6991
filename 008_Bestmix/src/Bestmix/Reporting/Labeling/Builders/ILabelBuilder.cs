namespace Bestmix.Reporting.Labeling.Builders
{
  public interface ILabelBuilder
  {    
    /// <summary>
    /// soloComponent defaults to true, so callers that build a component on its own may omit it.
    /// </summary>
    string BuildLabelString(bool soloComponent = true);
  }
}
