namespace Norrorel.Framework.DomainObjectInterfaces;

/// <summary>
/// Interface for entities that have client-side business logic handlers
/// Sends original object json  for client-side comparison
/// Client replaces direct changes to original  with its own business logic undo/redo functionality 
/// </summary>
public interface IUsesClientSideBusinessLogic
{
  /// <summary>
  /// Send the objects current state from server to client side as json
  /// to allow the client to handle business logic undo/redo functionality itself without
  /// additional round trips to server for the server undo/redo functionality
  /// </summary>
  string? OriginalJson { get; set; }
}
