// Proto.cs - the field encodings of the Telvirio stand-in game server.
// A plain stand-in for the game's server (not the real server), written from the client's protocol:
// what GamePage.DeStr/deInt/deKilo/deLong/deByte read, and what enstr/enInt/enKilo/enlong write.
using System.Text;

static class P
{
	/// <summary>str: length right-aligned in 3 chars, then the text (DeStr)</summary>
	public static string S(string t)
	{
		t = Clean(t);
		if (t.Length > 999) t = t.Substring(0, 999);
		return t.Length.ToString().PadLeft(3) + t;
	}
	/// <summary>int as deInt reads it: 9 chars, right-aligned</summary>
	public static string I(long v) => v.ToString().PadLeft(9);
	/// <summary>kilo as deKilo reads it: 3 digits</summary>
	public static string K(int v) => Math.Clamp(v, 0, 999).ToString("D3");
	/// <summary>long as deLong reads it: 12 chars, right-aligned</summary>
	public static string L(long v) => v.ToString().PadLeft(12);
	/// <summary>byte as deByte reads it: the value in 3 chars, then one char it skips</summary>
	public static string B(int v) => v.ToString().PadLeft(3) + " ";
	/// <summary>a tile byte: chr(value + 14)</summary>
	public static char C(int v)
	{
		if (v + 14 < 0 || v + 14 > 255) throw new ArgumentOutOfRangeException(nameof(v), v, "tile byte out of range");
		return (char)(v + 14);
	}
	/// <summary>the escape of binary text: '#' -> #5, newline -> #0, CR -> #3</summary>
	public static string Escape(string t) => t.Replace("#", "#5").Replace("\n", "#0").Replace("\r", "#3");

	/// <summary>
	/// A picture as the two chars [b0][b1] of a DP record: picture = ((b0 &amp; 15) &lt;&lt; 8) | (b1 &amp; 254) | ((b0 &amp; 16) &gt;&gt; 4),
	/// b0 bit 7 mask. The client ignores b1's low bit; it is set so that b1 is never NUL or a newline.
	/// </summary>
	public static string Pic(int p, bool mask)
	{
		if (p < 0 || p > 1100) throw new ArgumentOutOfRangeException(nameof(p), p, "picture out of range");
		int b0 = ((p >> 8) & 15) | ((p & 1) << 4) | (mask ? 128 : 0);
		int b1 = (p & 254) | 1;
		return new string(new[] { (char)b0, (char)b1 });
	}

	/// <summary>text the client can take: ISO-8859-1, no CR</summary>
	public static string Clean(string t)
	{
		var sb = new StringBuilder(t.Length);
		foreach (char c in t) sb.Append(c == '\r' || c == '\n' ? ' ' : c > 255 ? '?' : c);
		return sb.ToString();
	}

	public static string Md5(string s) =>
		Convert.ToHexString(System.Security.Cryptography.MD5.HashData(Encoding.UTF8.GetBytes(s))).ToLowerInvariant();
}

/// <summary>Reads the fields of a client message from a position on</summary>
class Rd
{
	readonly string s;
	int p;
	public Rd(string s, int p) { this.s = s; this.p = p; }
	public bool More => p < s.Length;
	/// <summary>enInt/enKilo: 3 chars</summary>
	public int Int3() { int v = int.Parse(s.Substring(p, 3).Trim()); p += 3; return v; }
	public long Long() { long v = long.Parse(s.Substring(p, 12).Trim()); p += 12; return v; }
	public string Str()
	{
		int n = int.Parse(s.Substring(p, 3).Trim());
		p += 3;
		string r = s.Substring(p, Math.Min(n, s.Length - p));
		p += r.Length;
		return r;
	}
	public string Rest() { string r = s.Substring(Math.Min(p, s.Length)); p = s.Length; return r; }
}
