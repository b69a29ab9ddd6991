/*
 * Parses the process command line into case-insensitive "--key value" pairs and exposes the
 * Identifier value as a subscriber Guid. Instances are created only through the static factory.
 */
using System;
using System.Collections.Generic;
using Norrorel.Framework.Frontend.Annotations;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Notifications;
using JetBrains.Annotations;

namespace Bestmix.Frontend.ViewModels.Startup;

public class BestmixLaunchArguments
{
    // Expected patterns: --key value
    private readonly Dictionary<string, string> _keyValueArgs = new(StringComparer.OrdinalIgnoreCase);

    #region Constructor
    private BestmixLaunchArguments() { }
    #endregion

    #region Properties

    [CanBeNull]
    public string Identifier => _keyValueArgs.GetValueForKey("Identifier");

    /// <summary>
    /// Guid.Parse throws a FormatException when Identifier is present but is not a valid GUID; a
    /// null or empty Identifier gives null.
    /// </summary>
    public Guid? SubscriberGuid => !string.IsNullOrEmpty(Identifier) ? Guid.Parse(Identifier) : null;

    #endregion

    #region Methods
    public static BestmixLaunchArguments CreateFromArgs()
    {
        // Environment.GetCommandLineArgs puts the program path first; it is never followed by a
        // value, so it never becomes a key.
        var args = Environment.GetCommandLineArgs();
        var individualArguments = new BestmixLaunchArguments();
        if (args.IsNullOrEmpty())
        {
            return individualArguments;
        }

        // The loop stops one before the end because a key needs a following value. Example: [exe,
        // --Identifier, abc, --flag, --x, y] stores Identifier=abc and x=y, and skips --flag
        // because the next token is also a key.
        for (int i = 0; i < args.Length - 1; i++)
        {
            if (args[i].StartsWith("--") && !args[i + 1].StartsWith("--"))
            {
                string key = args[i].Substring(2);
                string value = args[i + 1];
                // A repeated key overwrites the earlier value, and keys that differ only in case
                // count as the same key.
                individualArguments._keyValueArgs[key] = value;
                i++;
            }
        }
        return individualArguments;
    }
    #endregion
}
