/*
 * Names a script function and collects the UsedEntity references it touches. The constructor
 * assigns the name through its notifying setter and creates the list; the list reference is fixed,
 * but its contents change without any notification from this class.
 */
#region

using System.Collections.Generic;
using Norrorel.Framework.Core;

#endregion

namespace Bestmix.Domain.Dtos
{
  public class UsedFunction : OverwritableObject
  {
    private string _scriptFunctionName;

    public UsedFunction(string scriptFunctionName)
    {
      ScriptFunctionName = scriptFunctionName;
      UsedEntities = new List<UsedEntity>();
    }

    public string ScriptFunctionName
    {
      get { return _scriptFunctionName; }
      set
      {
        if (string.Equals(_scriptFunctionName, value)) return;
        _scriptFunctionName = value;

        NotifyOfPropertyChange(() => ScriptFunctionName);
      }
    }

    public List<UsedEntity> UsedEntities { get;  }
  }
}
