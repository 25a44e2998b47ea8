/*
 * Recursive-descent JSON parser over one string with a shared read position. parse calls value,
 * which looks at the next non-blank character and hands off to obj, arr, str, a true/false/null
 * literal or number; obj and arr call value again for each member. Each step leaves pos just past
 * what it has read, and any error throws with the position where it was found. After the top value
 * only whitespace may remain. json_encode does the reverse escaping for output.
 */
using System.Globalization;
using System.Text;

/// <summary>
/// The parser behind json.fromString: objects, arrays, strings with escapes, numbers, true, false and
/// null, built with json's own factory methods. A malformed document throws.
/// </summary>
public class JSONParse
{
	private string s;
	/// <summary>
	/// Index of the next unread character.
	/// </summary>
	private int pos;

	public static json parse (string text) {
		JSONParse p = new JSONParse();
		p.s = text;
		json result = p.value();
		p.skipWhite();
		// Anything but whitespace after the first value fails, e.g. "1 2".
		if (p.pos < p.s.Length) p.fail("unexpected text after the value");
		return result;
	}

	private void fail (string msg) {
		throw new System.Exception("json parse error at " + pos + ": " + msg);
	}

	private void skipWhite () {
		while (pos < s.Length && char.IsWhiteSpace(s[pos])) pos++;
	}

	private bool literal (string word) {
		if (string.CompareOrdinal(s, pos, word, 0, word.Length) != 0) return false;
		pos += word.Length;
		return true;
	}

	/// <summary>
	/// Anything that does not start an object, array, string or literal goes to number, which
	/// reports the bad character.
	/// </summary>
	private json value () {
		skipWhite();
		if (pos >= s.Length) fail("unexpected end");
		char c = s[pos];
		if (c == '{') return obj();
		if (c == '[') return arr();
		if (c == '"') return json._string(str());
		if (literal("true")) return json._true();
		if (literal("false")) return json._false();
		if (literal("null")) return json._null();
		return number();
	}

	private json obj () {
		json o = json._object();
		// Steps over the opening brace; arr does the same for the bracket.
		pos++;
		skipWhite();
		if (pos < s.Length && s[pos] == '}') { pos++; return o; }
		while (true) {
			skipWhite();
			// Keys must be strings; an empty object was already handled just above.
			if (pos >= s.Length || s[pos] != '"') fail("expected a key");
			string key = str();
			skipWhite();
			if (pos >= s.Length || s[pos] != ':') fail("expected ':'");
			pos++;
			o._set(key, value());
			skipWhite();
			if (pos < s.Length && s[pos] == ',') { pos++; continue; }
			if (pos < s.Length && s[pos] == '}') { pos++; return o; }
			// fail throws, so the loop ends only by a return or an exception.
			fail("expected ',' or '}'");
		}
	}

	private json arr () {
		json a = json._array();
		pos++;
		skipWhite();
		if (pos < s.Length && s[pos] == ']') { pos++; return a; }
		while (true) {
			a._push(value());
			skipWhite();
			if (pos < s.Length && s[pos] == ',') { pos++; continue; }
			if (pos < s.Length && s[pos] == ']') { pos++; return a; }
			fail("expected ',' or ']'");
		}
	}

	private string str () {
		StringBuilder sb = new StringBuilder();
		pos++;
		while (pos < s.Length) {
			char c = s[pos++];
			if (c == '"') return sb.ToString();
			if (c != '\\') { sb.Append(c); continue; }
			if (pos >= s.Length) break;
			char e = s[pos++];
			switch (e) {
			case '"': case '\\': case '/': sb.Append(e); break;
			case 'b': sb.Append('\b'); break;
			case 'f': sb.Append('\f'); break;
			case 'n': sb.Append('\n'); break;
			case 'r': sb.Append('\r'); break;
			case 't': sb.Append('\t'); break;
			case 'u':
				int code = 0;
				if (pos + 4 > s.Length || !int.TryParse(s.Substring(pos, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out code)) fail("bad \\u escape");
				sb.Append((char)code);
				pos += 4;
				break;
			default: fail("bad escape \\" + e); break;
			}
		}
		// Input ended before the closing quote, which also happens after a lone trailing
		// backslash.
		fail("unterminated string");
		// Never reached, since fail throws; the compiler needs a return.
		return null;
	}

	private json number () {
		int start = pos;
		while (pos < s.Length && "+-0123456789.eE".IndexOf(s[pos]) >= 0) pos++;
		double d = 0;
		if (pos == start || !double.TryParse(s.Substring(start, pos - start), NumberStyles.Float, CultureInfo.InvariantCulture, out d)) {
			// The error is reported where the number started.
			pos = start;
			fail("unexpected character '" + (pos < s.Length ? s[pos] : ' ') + "'");
		}
		return json._number(d);
	}
}

public partial class json {
	/// <summary>
	/// Escapes a string for stringify: quote, backslash and control characters.
	/// </summary>
	public static string json_encode (string s) {
		// A null string gives an empty string.
		if (s == null) return string.Empty;
		StringBuilder sb = new StringBuilder();
		foreach (char c in s) {
			switch (c) {
			case '"': sb.Append("\\\""); break;
			case '\\': sb.Append("\\\\"); break;
			case '\n': sb.Append("\\n"); break;
			case '\r': sb.Append("\\r"); break;
			case '\t': sb.Append("\\t"); break;
			case '\b': sb.Append("\\b"); break;
			case '\f': sb.Append("\\f"); break;
			default:
				if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4")); else sb.Append(c);
				break;
			}
		}
		return sb.ToString();
	}
}
