/*
 * Reads JSON text into plain objects: objects become Dictionary<string, object>, arrays
 * List<object>, whole numbers int (long when they don't fit), other numbers double, and true,
 * false and null their C# values. Text that is not JSON gives null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace JalvoVan.Framework
{
	/// <summary>
	/// A recursive-descent reader: Parse makes one instance per call, and mPos advances through
	/// mText as each Read method consumes its part.
	/// </summary>
	public class MJson
	{
		private string	mText;
		private int		mPos;

		private MJson(string text)
		{
			mText = text;
		}

		/// <summary>
		/// Any exception from the readers, such as a malformed number or a truncated escape, is
		/// logged and turned into null, so callers never see a parse error.
		/// </summary>
		public static object	Parse(string text)
		{
			if (text == null)	return null;
			try {
				MJson	parser = new MJson(text);
				object	value = parser.ReadValue();
				parser.SkipSpace();
				// Text left after the first value, as in "1 2", makes the whole input invalid.
				if (parser.mPos != text.Length)	return null;
				return value;
			} catch (Exception e) {
				MUtils.WriteLog("MJson::Parse", e);
				return null;
			}
		}

		private void	SkipSpace()
		{
			while (mPos < mText.Length && char.IsWhiteSpace(mText[mPos]))	mPos++;
		}

		/// <summary>
		/// Skips whitespace first, so Expect and every check of the next character accept spaces
		/// and line breaks between tokens.
		/// </summary>
		private char	Peek()
		{
			SkipSpace();
			if (mPos >= mText.Length)	throw new FormatException("unexpected end");
			return mText[mPos];
		}

		private void	Expect(char c)
		{
			if (Peek() != c)	throw new FormatException("'" + c + "' expected at " + mPos);
			mPos++;
		}

		private object	ReadValue()
		{
			char	c = Peek();
			if (c == '{')	return ReadObject();
			if (c == '[')	return ReadArray();
			if (c == '"')	return ReadString();
			if (c == '-' || char.IsDigit(c))	return ReadNumber();
			// A word is matched by its letters alone; a stray character after it is rejected by
			// the next Expect or by the length check in Parse.
			if (ReadWord("true"))	return true;
			if (ReadWord("false"))	return false;
			if (ReadWord("null"))	return null;
			throw new FormatException("value expected at " + mPos);
		}

		private bool	ReadWord(string word)
		{
			if (string.CompareOrdinal(mText, mPos, word, 0, word.Length) != 0)	return false;
			mPos += word.Length;
			return true;
		}

		private Dictionary<string, object>	ReadObject()
		{
			Dictionary<string, object>	obj = new Dictionary<string, object>();
			Expect('{');
			if (Peek() == '}') {
				mPos++;
				return obj;
			}
			while (true) {
				if (Peek() != '"')	throw new FormatException("name expected at " + mPos);
				string	name = ReadString();
				Expect(':');
				// A repeated name keeps its last value, because the indexer overwrites the earlier
				// entry.
				obj[name] = ReadValue();
				if (Peek() == ',') {
					mPos++;
					continue;
				}
				Expect('}');
				return obj;
			}
		}

		private List<object>	ReadArray()
		{
			List<object>	list = new List<object>();
			Expect('[');
			if (Peek() == ']') {
				mPos++;
				return list;
			}
			while (true) {
				list.Add(ReadValue());
				if (Peek() == ',') {
					mPos++;
					continue;
				}
				Expect(']');
				return list;
			}
		}

		private string	ReadString()
		{
			Expect('"');
			StringBuilder	sb = new StringBuilder();
			while (true) {
				if (mPos >= mText.Length)	throw new FormatException("unterminated string");
				char	c = mText[mPos++];
				if (c == '"')	return sb.ToString();
				if (c != '\\') {
					sb.Append(c);
					continue;
				}
				char	e = mText[mPos++];
				switch (e) {
					case 'b':	sb.Append('\b');	break;
					case 'f':	sb.Append('\f');	break;
					case 'n':	sb.Append('\n');	break;
					case 'r':	sb.Append('\r');	break;
					case 't':	sb.Append('\t');	break;
					case 'u':
						sb.Append((char)int.Parse(mText.Substring(mPos, 4), NumberStyles.HexNumber));
						mPos += 4;
						break;
					// Any other escaped character, such as the quote in \" or the slash in \/, is
					// taken as itself.
					default:	sb.Append(e);	break;
				}
			}
		}

		private object	ReadNumber()
		{
			int		start = mPos;
			if (mText[mPos] == '-')	mPos++;
			while (mPos < mText.Length && "0123456789+-.eE".IndexOf(mText[mPos]) != -1)	mPos++;
			string	s = mText.Substring(start, mPos - start);

			// Whole numbers try int, then long, then double: "12" gives the int 12, "3000000000" a
			// long, and "99999999999999999999" fits neither and comes back as the double 1E+20.
			if (s.IndexOfAny(new char[] { '.', 'e', 'E' }) == -1) {
				int		i;
				if (int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out i))	return i;
				long	l;
				if (long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out l))	return l;
			}
			return double.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);
		}
	}
}
