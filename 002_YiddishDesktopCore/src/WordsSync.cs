namespace YiddishDesktop.Core;

/// <summary>
/// Builds the server RPC for syncing the user's own words: what to send, when a reset is needed,
/// and each chunk's JSON body. Pure — no network, no disk.
///
/// A reset drops everything already sent; removes come next, then adds, each in ordinal order
/// and chunked (100 adds / 500 removes per op).
/// </summary>
public static class WordsSync
{
    public sealed record Op(string Kind, IReadOnlyList<WordMarks.Pair> Adds, IReadOnlyList<string> Removes);

    // A pair is sendable only if cleaning maps each side onto the other unchanged.
    public static bool Sendable(WordMarks.Pair p) => EasyFix.CleanTo(p.W, p.R) == p.R
                                                    && EasyFix.CleanTo(p.R, p.W) == p.W;

    public static List<Op> Plan(IReadOnlyDictionary<string, string> sent, IReadOnlyList<WordMarks.Pair> eligible,
                                bool addsOn, bool resetDue, Func<WordMarks.Pair, bool>? refused = null)
    {
        var ops = new List<Op>();
        // A reset plans against an empty server state, so every wanted pair is re-added and
        // nothing is removed.
        var have = resetDue ? new Dictionary<string, string>() : sent.ToDictionary(p => p.Key, p => p.Value);
        if (resetDue)
            ops.Add(new Op("reset", Array.Empty<WordMarks.Pair>(), Array.Empty<string>()));
        var want = new Dictionary<string, WordMarks.Pair>();
        foreach (var p in eligible)
            if (Sendable(p) && !(refused?.Invoke(p) ?? false)) want[p.W] = p;
        // Sent words no longer wanted are removed even when adds are off; ordinal order keeps the
        // plan stable across runs and cultures.
        var removes = have.Keys.Where(w => !want.ContainsKey(w)).Order(StringComparer.Ordinal).ToList();
        foreach (var batch in removes.Chunk(500))
            ops.Add(new Op("remove", Array.Empty<WordMarks.Pair>(), batch));
        if (addsOn)
        {
            // A pair already sent with the same R is skipped; a changed R is re-added rather than
            // removed first.
            var adds = want.Values.Where(p => !have.TryGetValue(p.W, out var r) || r != p.R)
                                  .OrderBy(p => p.W, StringComparer.Ordinal).ToList();
            // Example: 250 new pairs give three add ops of 100, 100 and 50.
            foreach (var batch in adds.Chunk(100))
                ops.Add(new Op("add", batch, Array.Empty<string>()));
        }
        // Order is reset, then removes, then adds; empty input with no reset yields an empty list.
        return ops;
    }

    public static System.Text.Json.Nodes.JsonObject Body(Op op, int rev, string app, string? hash = null)
    {
        var j = new System.Text.Json.Nodes.JsonObject
        {
            ["norm_v"] = 1, ["rev"] = rev, ["op"] = op.Kind, ["app"] = app,
        };
        // A reset body carries no items, only the common fields and the optional hash.
        if (op.Kind == "add") j["items"] = new System.Text.Json.Nodes.JsonArray(op.Adds.Select(p =>
            new System.Text.Json.Nodes.JsonObject { ["w"] = p.W, ["r"] = p.R, ["how"] = p.How, ["at"] = p.At }).ToArray<System.Text.Json.Nodes.JsonNode?>());
        if (op.Kind == "remove") j["items"] = new System.Text.Json.Nodes.JsonArray(op.Removes.Select(w =>
            System.Text.Json.Nodes.JsonValue.Create(w)).ToArray<System.Text.Json.Nodes.JsonNode?>());
        // The hash key is left out entirely when null rather than sent as JSON null.
        if (hash != null) j["hash"] = hash;
        return j;
    }
}
