/*
 * Checks Ed25519 signatures by decoding the public key A and the signature's point R, then testing
 * whether s·G equals R + h·A over the field modulo P. Points are extended coordinates (X, Y, Z,
 * T), with x = X/Z, y = Y/Z and T = XY/Z. Add is one formula for both sums and doublings, Mul is
 * double-and-add from the low bit, and Same compares points without an inversion. Static fields
 * initialise in textual order, and Base calls RecoverX, which uses Dc and SqrtM1, so G must stay
 * declared after them.
 */
using System.Numerics;
using System.Security.Cryptography;

namespace YiddishDesktop.Core;

/// <summary>
/// Ed25519 verification (RFC 8032), public side only: the updater never signs
/// anything.
/// </summary>
public static class Ed25519
{
    static readonly BigInteger P = BigInteger.Pow(2, 255) - 19;
    static readonly BigInteger Q = BigInteger.Pow(2, 252) + BigInteger.Parse("27742317777372353535851937790883648493");
    static readonly BigInteger Dc = Mod(-121665 * Inv(121666));
    static readonly BigInteger SqrtM1 = BigInteger.ModPow(2, (P - 1) / 4, P);
    static readonly (BigInteger X, BigInteger Y, BigInteger Z, BigInteger T) G = Base();

    /// <summary>
    /// In .NET, % keeps the dividend's sign, so -3 % P is -3 and adding P gives P-3; every helper
    /// relies on results in [0, P).
    /// </summary>
    static BigInteger Mod(BigInteger a) { var r = a % P; return r < 0 ? r + P : r; }
    /// <summary>
    /// Inverse by Fermat, x^(P-2); Inv(0) returns 0 rather than failing.
    /// </summary>
    static BigInteger Inv(BigInteger x) => BigInteger.ModPow(Mod(x), P - 2, P);

    static (BigInteger X, BigInteger Y, BigInteger Z, BigInteger T) Base()
    {
        var y = Mod(4 * Inv(5));
        var x = RecoverX(y, 0)!.Value;
        return (x, y, 1, Mod(x * y));
    }

    static (BigInteger X, BigInteger Y, BigInteger Z, BigInteger T) Add(
        (BigInteger X, BigInteger Y, BigInteger Z, BigInteger T) p,
        (BigInteger X, BigInteger Y, BigInteger Z, BigInteger T) q)
    {
        var a = Mod((p.Y - p.X) * (q.Y - q.X));
        var b = Mod((p.Y + p.X) * (q.Y + q.X));
        var c = Mod(2 * p.T * q.T * Dc);
        var d0 = Mod(2 * p.Z * q.Z);
        var e = b - a; var f = d0 - c; var g = d0 + c; var h = b + a;
        return (Mod(e * f), Mod(g * h), Mod(f * g), Mod(e * h));
    }

    static (BigInteger X, BigInteger Y, BigInteger Z, BigInteger T) Mul(
        BigInteger s, (BigInteger X, BigInteger Y, BigInteger Z, BigInteger T) p)
    {
        // Starts at the neutral point (0, 1, 1, 0), which is returned unchanged when s is zero.
        var r = (BigInteger.Zero, BigInteger.One, BigInteger.One, BigInteger.Zero);
        for (; s > 0; s >>= 1)
        {
            if (!s.IsEven) r = Add(r, p);
            p = Add(p, p);
        }
        return r;
    }

    static bool Same((BigInteger X, BigInteger Y, BigInteger Z, BigInteger T) p,
                     (BigInteger X, BigInteger Y, BigInteger Z, BigInteger T) q)
        => Mod(p.X * q.Z - q.X * p.Z).IsZero && Mod(p.Y * q.Z - q.Y * p.Z).IsZero;

    static BigInteger? RecoverX(BigInteger y, int sign)
    {
        if (y >= P) return null;
        var x2 = Mod((y * y - 1) * Inv(Dc * y * y + 1));
        if (x2.IsZero) return sign == 0 ? BigInteger.Zero : (BigInteger?)null;

        // Because P ≡ 5 mod 8, this power is a root of x2 or of -x2; SqrtM1 corrects the second
        // case, and if neither squares back, y is off the curve.
        var x = BigInteger.ModPow(x2, (P + 3) / 8, P);
        if (!Mod(x * x - x2).IsZero) x = Mod(x * SqrtM1);
        if (!Mod(x * x - x2).IsZero) return null;
        if ((int)(x & 1) != sign) x = P - x;
        return x;
    }

    static (BigInteger X, BigInteger Y, BigInteger Z, BigInteger T)? Decompress(ReadOnlySpan<byte> s)
    {
        // The extra zero byte keeps the little-endian constructor from reading the value as
        // negative; bit 255 is x's parity and the lower bits are y.
        var v = new BigInteger([.. s, (byte)0]);
        int sign = (int)(v >> 255);
        var y = v & (((BigInteger)1 << 255) - 1);
        var x = RecoverX(y, sign);
        return x is { } xx ? (xx, y, BigInteger.One, Mod(xx * y)) : null;
    }

    /// <summary>RFC 8032 §5.1.7.</summary>
    public static bool Verify(ReadOnlySpan<byte> publicKey, ReadOnlySpan<byte> message, ReadOnlySpan<byte> signature)
    {
        if (publicKey.Length != 32 || signature.Length != 64) return false;
        var a = Decompress(publicKey);
        var r = Decompress(signature[..32]);
        if (a == null || r == null) return false;

        var s = new BigInteger([.. signature[32..], (byte)0]);
        if (s >= Q) return false;   // the check that makes the signature unique

        // h is SHA-512 over R, A and the message, read little-endian and reduced modulo Q.
        var h = new BigInteger([.. SHA512.HashData([.. signature[..32], .. publicKey, .. message]), (byte)0]) % Q;
        var left = Mul(s, G);
        var right = Add(r.Value, Mul(h, a.Value));
        return Same(left, right);
    }
}
