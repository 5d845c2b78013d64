using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using YiddishDesktop.Core;

namespace YiddishDesktop;

/// <summary>
/// One microphone through winmm's waveIn: 16 kHz, 16-bit, mono PCM, handed out in chunks of a
/// tenth of a second on Mic's own thread.
/// </summary>
sealed class Mic : IDisposable
{
    const int Rate = 16000, ChunkBytes = Rate * 2 / 10, Buffers = 4;
    const uint WAVE_MAPPER = 0xFFFFFFFF, CALLBACK_FUNCTION = 0x30000, WIM_DATA = 0x3C0;
    const int MMSYSERR_ERROR = 1;

    public event Action<byte[]>? Data;

    readonly uint _id;
    IntPtr _wave;
    GCHandle _me;
    readonly List<IntPtr> _headers = new();
    BlockingCollection<IntPtr>? _filled;
    Thread? _pump;

    // Static, so the collector never frees what winmm calls; the Mic itself travels as a
    // GCHandle, which also keeps an open Mic alive when no one else holds it.
    static readonly WaveInProc Proc = OnWave;

    /// <summary>The capture devices by name, in Windows' order.</summary>
    public static List<string> Devices()
    {
        var names = new List<string>();
        for (uint i = 0, n = waveInGetNumDevs(); i < n; i++)
        {
            var caps = new WAVEINCAPS();
            if (waveInGetDevCaps((UIntPtr)i, ref caps, (uint)Marshal.SizeOf<WAVEINCAPS>()) == 0) names.Add(caps.szPname);
        }
        return names;
    }

    /// <summary>"" is Windows' choice, and so is a device that is not plugged in now.</summary>
    public Mic(string device)
    {
        var i = MicPick.IndexOf(device, Devices());
        _id = i < 0 ? WAVE_MAPPER : (uint)i;
    }

    /// <summary>"" once it hears; "mic_private" when Windows' privacy setting keeps the
    /// microphone from desktop programs (waveInOpen then answers MMSYSERR_ERROR); "no_mic"
    /// for anything else.</summary>
    public string Start()
    {
        var f = new WAVEFORMATEX { wFormatTag = 1, nChannels = 1, nSamplesPerSec = Rate, nAvgBytesPerSec = Rate * 2, nBlockAlign = 2, wBitsPerSample = 16 };
        _me = GCHandle.Alloc(this);
        int r = waveInOpen(out _wave, _id, ref f, Proc, GCHandle.ToIntPtr(_me), CALLBACK_FUNCTION);
        if (r != 0)
        {
            _me.Free();
            _wave = IntPtr.Zero;
            return r == MMSYSERR_ERROR ? "mic_private" : "no_mic";
        }
        _filled = new BlockingCollection<IntPtr>();
        for (int i = 0; i < Buffers; i++)
        {
            // The header and its samples stay in unmanaged memory, where winmm may write to them
            // whenever it likes.
            var h = Marshal.AllocHGlobal(Marshal.SizeOf<WAVEHDR>() + ChunkBytes);
            Marshal.StructureToPtr(new WAVEHDR { lpData = h + Marshal.SizeOf<WAVEHDR>(), dwBufferLength = ChunkBytes }, h, false);
            waveInPrepareHeader(_wave, h, Marshal.SizeOf<WAVEHDR>());
            waveInAddBuffer(_wave, h, Marshal.SizeOf<WAVEHDR>());
            _headers.Add(h);
        }
        _pump = new Thread(Pump) { IsBackground = true, Name = "Mic" };
        _pump.Start();
        waveInStart(_wave);
        return "";
    }

    /// <summary>
    /// winmm's callback may call no waveIn function, so a full buffer is only handed over here,
    /// and Mic's own thread reads it and gives it back.
    /// </summary>
    static void OnWave(IntPtr wave, uint msg, IntPtr me, IntPtr hdr, IntPtr unused)
    {
        if (msg != WIM_DATA) return;
        // A buffer that comes back after Stop has no one waiting for it.
        try { ((Mic)GCHandle.FromIntPtr(me).Target!)._filled!.Add(hdr); }
        catch (InvalidOperationException) { }
    }

    void Pump()
    {
        foreach (var h in _filled!.GetConsumingEnumerable())
        {
            var hdr = Marshal.PtrToStructure<WAVEHDR>(h);
            if (hdr.dwBytesRecorded > 0)
            {
                var chunk = new byte[hdr.dwBytesRecorded];
                Marshal.Copy(hdr.lpData, chunk, 0, chunk.Length);
                Data?.Invoke(chunk);
            }
            waveInAddBuffer(_wave, h, Marshal.SizeOf<WAVEHDR>());
        }
    }

    public void Stop()
    {
        if (_wave == IntPtr.Zero) return;
        // The pump is finished first, so nothing gives a buffer back while the device lets go of
        // them all.
        _filled!.CompleteAdding();
        _pump!.Join();
        waveInReset(_wave);
        foreach (var h in _headers)
        {
            waveInUnprepareHeader(_wave, h, Marshal.SizeOf<WAVEHDR>());
            Marshal.FreeHGlobal(h);
        }
        _headers.Clear();
        waveInClose(_wave);
        _wave = IntPtr.Zero;
        _me.Free();
    }

    public void Dispose() => Stop();

    delegate void WaveInProc(IntPtr wave, uint msg, IntPtr instance, IntPtr param1, IntPtr param2);

    [StructLayout(LayoutKind.Sequential)]
    struct WAVEFORMATEX { public ushort wFormatTag, nChannels; public uint nSamplesPerSec, nAvgBytesPerSec; public ushort nBlockAlign, wBitsPerSample, cbSize; }

    [StructLayout(LayoutKind.Sequential)]
    struct WAVEHDR { public IntPtr lpData; public uint dwBufferLength, dwBytesRecorded; public IntPtr dwUser; public uint dwFlags, dwLoops; public IntPtr lpNext, reserved; }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    struct WAVEINCAPS
    {
        public ushort wMid, wPid;
        public uint vDriverVersion;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string szPname;
        public uint dwFormats;
        public ushort wChannels, wReserved1;
    }

    [DllImport("winmm.dll")] static extern uint waveInGetNumDevs();
    [DllImport("winmm.dll", CharSet = CharSet.Unicode)] static extern int waveInGetDevCaps(UIntPtr id, ref WAVEINCAPS caps, uint size);
    [DllImport("winmm.dll")] static extern int waveInOpen(out IntPtr wave, uint id, ref WAVEFORMATEX format, WaveInProc callback, IntPtr instance, uint flags);
    [DllImport("winmm.dll")] static extern int waveInPrepareHeader(IntPtr wave, IntPtr hdr, int size);
    [DllImport("winmm.dll")] static extern int waveInUnprepareHeader(IntPtr wave, IntPtr hdr, int size);
    [DllImport("winmm.dll")] static extern int waveInAddBuffer(IntPtr wave, IntPtr hdr, int size);
    [DllImport("winmm.dll")] static extern int waveInStart(IntPtr wave);
    [DllImport("winmm.dll")] static extern int waveInReset(IntPtr wave);
    [DllImport("winmm.dll")] static extern int waveInClose(IntPtr wave);
}
