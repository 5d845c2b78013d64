// What net48 lacks and the library calls, kept under the names newer .NET gives them, so the call
// sites stay as written. Each member does what its namesake does, no more.
using System.Buffers;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Cryptography;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Parameters;

namespace System
{
    public static class Net48Extensions
    {
        extension(Environment)
        {
            // Milliseconds on a clock that never goes back, as Environment.TickCount64.
            public static long TickCount64 => Stopwatch.GetTimestamp() * 1000 / Stopwatch.Frequency;
        }

        extension(HMACSHA256)
        {
            public static byte[] HashData(byte[] key, byte[] source)
            {
                using var h = new HMACSHA256(key);
                return h.ComputeHash(source);
            }
        }

        extension(Threading.Volatile)
        {
            public static int Read(in int location) => Threading.Volatile.Read(ref Runtime.CompilerServices.Unsafe.AsRef(in location));
        }

        extension(BinaryWriter w)
        {
            public void Write(ReadOnlySpan<byte> bytes) => w.Write(bytes.ToArray());
        }

        extension(TcpListener l)
        {
            // net48 cannot cancel an accept; stopping the listener ends it, as the token's owner does.
            public async Task<TcpClient> AcceptTcpClientAsync(Threading.CancellationToken ct)
            {
                using (ct.Register(l.Stop)) return await l.AcceptTcpClientAsync();
            }
        }

        extension(WebSocket)
        {
            public static WebSocket CreateFromStream(Stream stream, WebSocketCreationOptions o) =>
                WebSocketProtocol.CreateFromStream(stream, o.IsServer, null, o.KeepAliveInterval);
        }

        extension(WebSocket ws)
        {
            public Task SendAsync(ReadOnlyMemory<byte> buffer, WebSocketMessageType type, bool end, Threading.CancellationToken ct) =>
                ws.SendAsync(new ArraySegment<byte>(buffer.ToArray()), type, end, ct);

            public Task<WebSocketReceiveResult> ReceiveAsync(byte[] buffer, Threading.CancellationToken ct) =>
                ws.ReceiveAsync(new ArraySegment<byte>(buffer), ct);
        }

        extension(string s)
        {
            public IEnumerable<Text.Rune> EnumerateRunes()
            {
                for (int i = 0; i < s.Length; i++)
                {
                    var cp = char.ConvertToUtf32(s, i);
                    if (cp > 0xFFFF) i++;
                    yield return new Text.Rune(cp);
                }
            }
        }
    }

    namespace Text
    {
        public readonly record struct Rune(int Value)
        {
            public bool IsBmp => Value <= 0xFFFF;

            public static UnicodeCategory GetUnicodeCategory(Rune r) =>
                CharUnicodeInfo.GetUnicodeCategory(char.ConvertFromUtf32(r.Value), 0);
        }
    }

    namespace Net.WebSockets
    {
        public sealed class WebSocketCreationOptions
        {
            public bool IsServer { get; set; }
            public TimeSpan KeepAliveInterval { get; set; }
        }
    }

    namespace Security.Cryptography
    {
        // AES-GCM through BouncyCastle, with the argument order of the newer AesGcm.
        public sealed class AesGcm(byte[] key, int tagSize) : IDisposable
        {
            public void Decrypt(byte[] nonce, ReadOnlySpan<byte> ciphertext, ReadOnlySpan<byte> tag, Span<byte> plaintext, byte[] associatedData)
            {
                var gcm = new GcmBlockCipher(new AesEngine());
                gcm.Init(false, new AeadParameters(new KeyParameter(key), tagSize * 8, nonce, associatedData));
                var input = new byte[ciphertext.Length + tag.Length];
                ciphertext.CopyTo(input);
                tag.CopyTo(input.AsSpan(ciphertext.Length));
                var output = new byte[plaintext.Length];
                try { gcm.DoFinal(output, gcm.ProcessBytes(input, 0, input.Length, output, 0)); }
                catch (Org.BouncyCastle.Crypto.InvalidCipherTextException e) { throw new CryptographicException(e.Message); }
                output.CopyTo(plaintext);
            }

            public void Dispose() { }
        }
    }

    namespace Runtime.CompilerServices
    {
        // Array slicing (arr[a..b]) needs GetSubArray; the compiler looks up InitializeArray and
        // OffsetToStringData here too, so they forward to mscorlib's.
        internal static class RuntimeHelpers
        {
            public static T[] GetSubArray<T>(T[] array, Range range)
            {
                var (offset, length) = range.GetOffsetAndLength(array.Length);
                var dest = new T[length];
                Array.Copy(array, offset, dest, 0, length);
                return dest;
            }

            // This type hides mscorlib's of the same name, so the forwards reach it by reflection.
            static readonly Type Real = typeof(object).Assembly.GetType("System.Runtime.CompilerServices.RuntimeHelpers")!;
            static readonly Action<Array, RuntimeFieldHandle> Init = (Action<Array, RuntimeFieldHandle>)
                Delegate.CreateDelegate(typeof(Action<Array, RuntimeFieldHandle>), Real.GetMethod("InitializeArray")!);

            public static void InitializeArray(Array array, RuntimeFieldHandle fldHandle) => Init(array, fldHandle);

            public static int OffsetToStringData => (int)Real.GetProperty("OffsetToStringData")!.GetValue(null)!;
        }
    }
}
