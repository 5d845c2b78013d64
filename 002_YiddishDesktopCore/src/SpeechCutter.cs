namespace YiddishDesktop.Core;

/// <summary>
/// Cuts a live S16LE mono 16 kHz stream into speech pieces: bytes → /32768 floats → 100 ms RMS
/// windows (1600 samples). A window is speech when its RMS beats the recent floor ×2.5, clamped
/// between <see cref="QuietRms"/> and <see cref="LoudRms"/>; the voice detector can rescue quieter
/// windows. A piece keeps its pre-roll and tail, ends after <see cref="PauseMs"/> of quiet, is
/// dropped with less than <see cref="MinSpeechMs"/> of speech and is cut at <see cref="MaxSeconds"/>.
/// </summary>
public sealed class SpeechCutter
{
    public const int Window = 1600;                             // 100 ms at 16 kHz
    public double QuietRms = 100;
    public double LoudRms = 600;
    public int PauseMs = 600;
    public int MinSpeechMs = 300;
    public int PreRollMs = 200;
    public int TailMs = 200;
    public double MaxSeconds = 25;
    public double VoiceStart = 0.5;
    public double VoiceKeep = 0.35;

    public static bool UseVoice = true;
    public VoiceDetector? Voice { get; set; } =
        UseVoice ? VoiceDetector.TryCreate() : null;            // null falls back to RMS only
    readonly List<float> _seg = new();                          // the open segment's audio
    readonly Queue<float[]> _preRoll = new();                   // last N ms before speech begins
    readonly Queue<double> _recentRms = new();
    readonly float[] _win = new float[Window];
    int _winN;                                                  // samples pending in _win
    int _speechMs, _quietMs;                                    // this segment
    bool _inSegment;
    public int VoiceWindows { get; private set; }               // RMS-quiet windows the voice rescued
    public double Peak { get; private set; }                    // loudest window seen (quiet-mic diagnostics)
    public bool AnySpeech { get; private set; }
    long _windows;                                              // windows fed so far
    long _segStart;                                             // sample position of the open segment's first audio

    /// <summary>Sample position where the segment open right now begins in the record.</summary>
    public long OpenStart => _segStart;

    /// <summary>How much of the open piece is speech, and the open piece's audio; 0 and null with
    /// no piece open.</summary>
    public int OpenSpeechMs => _inSegment ? _speechMs : 0;
    public float[]? OpenPiece() => _inSegment ? _seg.ToArray() : null;
    public int PieceNumber              { get; private set; }   // running number of the pieces begun
    /// <summary>The number of each piece completed by the last <see cref="Feed"/>, in order.</summary>
    public List<int> DoneNumbers { get; } = new();
    /// <summary>Where each completed piece, with its pre-roll, begins in the record's samples,
    /// parallel to <see cref="DoneNumbers"/>.</summary>
    public List<long> DoneStarts { get; } = new();

    /// <summary>No voice detector, 200 ms pre-roll and tail.</summary>
    public static SpeechCutter Classic() => new()
    {
        Voice = null,
        PreRollMs = 200,
        TailMs = 200,
    };

    /// <summary>Feed S16LE mono/16k bytes; returns any completed segments as float samples.</summary>
    public List<float[]> Feed(ReadOnlySpan<byte> pcm16)
    {
        var done = new List<float[]>();
        DoneNumbers.Clear();
        DoneStarts.Clear();
        // An odd trailing byte is dropped and not kept for the next call.
        for (int i = 0; i + 1 < pcm16.Length; i += 2)
        {
            // Example: the bytes 00 80 are -32768 and become -1.0.
            _win[_winN++] = BitConverter.ToInt16(pcm16.Slice(i, 2)) / 32768f;   // S16LE → float, no clipping
            if (_winN == Window) { Window100(done); _winN = 0; }
        }

        return done;
    }

    public float[]? Flush()
    {
        if (_winN > 0)
        {
            var tail = _win[.._winN];
            if (_inSegment) _seg.AddRange(tail);                // the unfinished window joins the open segment
            _winN = 0;
        }
        var carry = _inSegment && _speechMs >= MinSpeechMs ? _seg.ToArray() : null;
        Reset();
        return carry;
    }

    void Window100(List<float[]> done)
    {
        _windows++;
        double sum = 0;
        for (int i = 0; i < Window; i++) sum += _win[i] * _win[i];
        // Scaled back to 16-bit units so the thresholds read as sample amplitudes.
        double rms = Math.Sqrt(sum / Window) * 32768;
        Peak = Math.Max(Peak, rms);
        _recentRms.Enqueue(rms);
        // The floor is the quietest of the last 30 windows, about 3 seconds.
        if (_recentRms.Count > 30) _recentRms.Dequeue();
        var floor = _recentRms.Min();
        // floor×2.5, clamped between QuietRms and LoudRms
        bool speech = rms >= Math.Clamp(floor * 2.5, QuietRms, LoudRms);
        if (Voice is not null)
        {
            // The voice detector begins a piece on VoiceStart and keeps it on the lower VoiceKeep,
            // rescuing only windows that are not near silence.
            float p = Voice.Feed(_win);
            // Below a quarter of QuietRms, 25 with defaults, the detector cannot mark a window
            // speech.
            if (!speech && p >= (_inSegment ? VoiceKeep : VoiceStart) && rms >= QuietRms / 4)
            { speech = true; VoiceWindows++; }   // rescued from quiet
        }
        // Copied because _win is refilled for the next window.
        var frame = (float[])_win.Clone();
        if (!_inSegment)
        {
            _preRoll.Enqueue(frame);
            // Keeps PreRollMs/100 windows plus the current one: 2 + 1 = 3 with the default 200 ms.
            if (_preRoll.Count > PreRollMs / 100 + 1) _preRoll.Dequeue();
            if (!speech) return;
            _inSegment = true;
            _speechMs = _quietMs = 0;
            _seg.Clear();
            PieceNumber++;
            _segStart = (_windows - _preRoll.Count) * Window;   // _windows already counts this window
            while (_preRoll.Count > 1) _seg.AddRange(_preRoll.Dequeue());   // pre-roll only; this window is added below
            _preRoll.Clear();
        }

        _seg.AddRange(frame);
        if (speech) { _speechMs += 100; _quietMs = 0; AnySpeech = true; }
        else _quietMs += 100;
        if (_quietMs >= PauseMs)
        {
            if (_speechMs >= MinSpeechMs)
            {
                // Trims the quiet beyond TailMs: with 600 ms quiet and 200 ms tail, 4 windows
                // (6400 samples) are cut off.
                done.Add(_seg.GetRange(0, _seg.Count - (_quietMs - TailMs) / 100 * Window).ToArray());
                DoneNumbers.Add(PieceNumber); DoneStarts.Add(_segStart);
            }
            Reset();
        }
        else if (_seg.Count >= MaxSeconds * 16000)
        {                                                       // long unbroken speech: cut, keep the quiet so far
            done.Add(_seg.ToArray());
            DoneNumbers.Add(PieceNumber); DoneStarts.Add(_segStart);
            _segStart += _seg.Count;                 // the continuation starts where this part ended
            _seg.Clear();
            _speechMs = _quietMs = 0;
            // The continuation takes a new number while staying in the segment, without pre-roll.
            PieceNumber++;
        }
    }

    void Reset()
    {
        _inSegment = false;
        _seg.Clear();
        _speechMs = _quietMs = 0;
        // Peak, AnySpeech, window count and piece numbers carry across resets.
        _preRoll.Clear();
    }
}
