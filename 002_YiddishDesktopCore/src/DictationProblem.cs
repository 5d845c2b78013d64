namespace YiddishDesktop.Core;

/// <summary>
/// a problem with a dictation: a short code, a close code, and any detail
/// </summary>
public sealed record DictationProblem(string Code, int CloseCode = 0, string? Detail = null);
