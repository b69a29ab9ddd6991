using System;

namespace Jaldatia.Launcher.Shared.Authentication;

/// <summary>
/// The tokens of one silent or refreshed B2C sign-in, and when they expire.
/// </summary>
public record AuthenticationToken(string IdToken, string AccessToken, DateTimeOffset ExpiresOn);
