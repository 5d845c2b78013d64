/*
 * Checks the two things a listener's licence rests on. SplitPass.Read must accept a pass only
 * under the key that signed it. ModelCrypto.DecryptWithKey must open a model file that Encrypt
 * writes here with BouncyCastle's AES-GCM, not with the code under test.
 */
using System.Security.Cryptography;
using System.Text;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Parameters;
using YiddishDesktop.Core;

namespace YiddishDesktop.Tests;

/// The pass and the model file: what a listener's licence rests on, with the tests' own key.
public class PassTests
{
    [Fact]
    public void A_pass_reads_only_under_the_key_that_signed_it()
    {
        var key = new TestKey();
        var token = key.Pass("dev1", "v6", "sound");

        var pass = SplitPass.Read(token, key.Public);
        Assert.Equal(("dev1", "v6", "sound"), (pass?.Device, pass?.Version, pass?.Kind));
        // TestKey gives a pass a one-day expiry by default, so it is still fresh for two hours.
        Assert.True(pass!.FreshFor(TimeSpan.FromHours(2)));

        Assert.Null(SplitPass.Read(token, new TestKey().Public));
        // Inserting an x after the dot changes the signature part, and Read answers with null
        // rather than throwing.
        Assert.Null(SplitPass.Read(token.Replace(".", ".x"), key.Public));
    }

    /// A YDE2 file as ModelCrypto reads it: header "YDE2" + copy id, then pieces of
    /// [length][tag][ciphertext] under AES-GCM with the piece index as nonce and associated data.
    internal static void Encrypt(string path, byte[] plain, byte[] key)
    {
        using var f = File.Create(path);
        f.Write(Encoding.ASCII.GetBytes("YDE2"), 0, 4);
        // The copy id is 16 zero bytes, and the test discards it through out _.
        f.Write(new byte[16], 0, 16);
        const int piece = 1024 * 1024;
        for (long idx = 0, at = 0; at < plain.Length; idx++, at += piece)
        {
            var len = (int)Math.Min(piece, plain.Length - at);
            var nonce = new byte[12];
            // The 12-byte nonce has four zero bytes, then the index's 8 bytes from BitConverter.
            // The same 8 bytes are the associated data, so a piece moved to another index fails
            // its tag.
            BitConverter.GetBytes(idx).CopyTo(nonce, 4);
            var gcm = new GcmBlockCipher(new AesEngine());
            gcm.Init(true, new AeadParameters(new KeyParameter(key), 128, nonce, BitConverter.GetBytes(idx)));
            // DoFinal puts the 16-byte tag after the ciphertext. The file wants length, tag,
            // ciphertext, so the tag is written from offset len before the ciphertext.
            var sealedBytes = new byte[len + 16];
            gcm.DoFinal(sealedBytes, gcm.ProcessBytes(plain, (int)at, len, sealedBytes, 0));
            f.Write(BitConverter.GetBytes(len), 0, 4);
            f.Write(sealedBytes, len, 16);
            f.Write(sealedBytes, 0, len);
        }
    }

    [Fact]
    public void A_model_file_decrypts_with_its_key_and_not_with_another()
    {
        // One full piece plus 333 bytes makes the loop run twice: index 0 of 1048576 bytes, then
        // index 1 of 333 bytes.
        var plain = new byte[1024 * 1024 + 333];
        new Random(7).NextBytes(plain);
        var key = new byte[32];
        new Random(8).NextBytes(key);
        var path = Path.GetTempFileName();
        try
        {
            Encrypt(path, plain, key);
            Assert.Equal(plain, ModelCrypto.DecryptWithKey(path, key, out _));
            // One flipped key bit must fail the first piece's GCM tag.
            key[0] ^= 1;
            Assert.ThrowsAny<CryptographicException>(() => ModelCrypto.DecryptWithKey(path, key, out _));
        }
        finally { File.Delete(path); }
    }
}
