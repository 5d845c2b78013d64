// ------------------------------------------------------------------
//  ModelCrypto — opens a downloaded model file.
//
//  A 20-byte header (4 bytes of magic, then the copy id), then pieces
//  of at most 1 MiB, each written as its length, its 16-byte AES-GCM
//  tag and its ciphertext. The piece's index is the nonce, and its
//  bytes are the associated data.
//
//  Pure of WPF.
// ------------------------------------------------------------------

using System.IO;
using System.Security.Cryptography;

namespace YiddishDesktop.Core;

public static class ModelCrypto
{
    const int Piece = 1024 * 1024;

    static byte[] Nonce(long n)
    {
        var iv = new byte[12];
        // The nonce is 12 bytes: four zero bytes, then the 8-byte piece index in BitConverter's
        // byte order.
        BitConverter.GetBytes(n).CopyTo(iv, 4);   // iv[0..4) = 0
        return iv;
    }

    public static byte[] DecryptWithKey(string path, byte[] key, out byte[] copyId)
    {
        using var s = File.OpenRead(path);
        var hdr = new byte[20];
        s.ReadExactly(hdr);
        if (!hdr.AsSpan(0, 4).SequenceEqual(Magic2))
            throw new CryptographicException("not a split model file");
        copyId = hdr[4..];
        // The tag size of 16 must match the 16-byte tag read for every piece.
        using var aes = new AesGcm(key, 16);
        // Every piece carries 20 bytes over its plaintext: 4 of length, 16 of tag.
        var n = (s.Length - 20 + Piece + 20 - 1) / (Piece + 20);
        var outBytes = new byte[s.Length - 20 - n * 20];
        var len = new byte[4];
        var tag = new byte[16];
        var buf = new byte[Piece];
        long idx = 0;
        int produced = 0;

        // The loop ends at a clean end of file. A piece cut off after its length field throws from
        // ReadExactly.
        while (s.Read(len, 0, 4) == 4)
        {
            var l = BitConverter.ToInt32(len);
            if (l < 0 || l > Piece)
                throw new CryptographicException("damaged model file");
            s.ReadExactly(tag);
            s.ReadExactly(buf, 0, l);
            // The piece index is used both as the nonce and as the associated data, so reordered
            // or swapped pieces fail authentication.
            aes.Decrypt(Nonce(idx), buf.AsSpan(0, l), tag, outBytes.AsSpan(produced, l), BitConverter.GetBytes(idx));
            produced += l;
            idx++;
        }
        // The output is trimmed only when fewer bytes came out than the file size implied.
        return produced == outBytes.Length ? outBytes : outBytes[..produced];
    }

    static readonly byte[] Magic2 = "YDE2"u8.ToArray();
}
