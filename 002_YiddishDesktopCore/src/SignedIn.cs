namespace YiddishDesktop.Core;

/// <summary>
/// a signed-in session from the split server
/// </summary>
public sealed record SignedIn(string Token, string AccountId, bool FirstSignIn, bool InviterRecorded);
