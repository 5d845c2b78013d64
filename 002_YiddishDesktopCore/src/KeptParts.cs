/*
 * Immutable value records: kept text, words with start and end positions and a source, pieces of
 * shown lines, and span replacements.
 */
namespace YiddishDesktop.Core;

public sealed record KeptPart(string Raw, string Item);
public sealed record KeptWord(string Item, int Start, int End, string From);
public sealed record KeptPiece(string[] Shown, KeptWord[] Words);
public sealed record FixSpan(int Start, int End, string From, string To);
