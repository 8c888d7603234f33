/*
 * Appends numbers to a StringBuilder digit by digit as chars, rather than through a formatted
 * string. ipow, nthdigit and numdigits do the digit arithmetic.
 */
using UnityEngine;
using System.Text;
using System.Reflection;

public static class StringBuilderExtensions
{
    public static void AppendNoAlloc(this StringBuilder sb, int val)
    {
        for (int i = numdigits(val) - 1; i >= 0; --i)
        {
            sb.Append(nthdigit(val, i));
        }
    }

    public static void AppendWithThousandsSeparatorNoAlloc(this StringBuilder sb, int val)
    {
        int numdigitsofval = numdigits(val);
        for (int i = numdigitsofval - 1; i >= 0; --i)
        {
            // A separator precedes digit positions 2, 5, 8 and so on from the right, except the
            // leading digit; e.g. 1234567 becomes 1,234,567 with the language's separator.
            if (i < numdigitsofval - 1 && i % 3 == 2)
            {
                sb.Append(Language.ThousandSeperator);
            }
            sb.Append(nthdigit(val, i));
        }
    }

    public static void AppendNoAlloc(this StringBuilder sb, float val, int decimals)
    {
        AppendNoAlloc(sb, (int)val);
        if (decimals > 0)
        {
            sb.Append(".");
            // The fraction is truncated, not rounded, and padded with leading zeros; e.g. 7.0625
            // with 3 decimals gives 62, one '0' is added and the result is 7.062.
            int fractionalInt = (int)((val - (int)val) * ipow(10, decimals));

            int nd = numdigits(fractionalInt);
            for (; nd++ < decimals; )
            {
                sb.Append('0');
            }
            AppendNoAlloc(sb, fractionalInt);
        }
    }

    static string InternalString(this StringBuilder sb)
    {
        // This runtime's StringBuilder holds no single internal string to read, so the text is copied.
        return sb.ToString();
    }

    public static void SetFromStringBuilder(this BetterList<char> l, StringBuilder sb)
    {
        string str = sb.InternalString();
        l.Clear();
        for (int i = 0; i < sb.Length; ++i)
        {
            l.Add(str[i]);
        }
    }

    #region private
    private static int ipow(int f, int p)
    {
        int r = 1;
        // Exponentiation by squaring; e.g. for ipow(10, 3), r becomes 10 and then 1000 as f goes
        // to 100 and then 10000.
        while (p != 0)
        {
            if ((p & 1) != 0)
            {
                r *= f;
            }

            p >>= 1;
            f *= f;
        }
        return r;
    }
    private static char nthdigit(int x, int n)
    {
        // For example, nthdigit(4821, 2) takes 4821 / 100 = 48, then 48 % 10 gives '8'.
        return (char)((x / ipow(10, n)) % 10 + '0');
    }

    private static int numdigits(int x)
    {
        // There are ten digits at most, the length of int's largest value.
        if (x <= 9) return 1;
        if (x <= 99) return 2;
        if (x <= 999) return 3;
        if (x <= 9999) return 4;
        if (x <= 99999) return 5;
        if (x <= 999999) return 6;
        if (x <= 9999999) return 7;
        if (x <= 99999999) return 8;
        if (x <= 999999999) return 9;
        return 10;
    }
    #endregion
}
