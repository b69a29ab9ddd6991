namespace Norrorel.Framework.JsonDiffPatch;

/// <summary>
/// Values are explicit so stored numbers stay fixed.
/// </summary>
public enum NorrorelJsonMode
{
  Default = 0,
  OnlyDatabaseFieldsAndParticatesInChanges = 1,
  OnlyDatabaseFieldsAndFilterEmptyBlobValues = 2,
  IgnoreDoNotSendToClientFields = 3,
  LlblGenEntity = 4,
  IncludeNulls = 5,
  /// <summary>
  /// As Default, but a field going between null and a value that holds only default values is no
  /// change.
  /// </summary>
  SkipDefaultValues = 6,
  ClientSide = IgnoreDoNotSendToClientFields,
  // More names the callers use for the members above.
  CreatePatch = Default, FullJsonDiffPatch = Default
}
