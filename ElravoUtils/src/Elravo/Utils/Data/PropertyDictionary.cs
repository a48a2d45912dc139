using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Elravo.Utils.Data
{
	/// <summary>
	/// A string-to-string map with a text form: one "key=value" line per entry, in the order the
	/// keys were first set. In keys and values a backslash, line breaks and other control
	/// characters are escaped ("\\", "\n", "\r", "\u0001"), in keys also "=" ("\="), so any
	/// value, a whole Qml document included, comes back unchanged from ImportFromString.
	/// A null value is the same as an absent key.
	/// </summary>
	public class PropertyDictionary
	{
		private readonly Dictionary<string, string> mValues = new Dictionary<string, string>();
		private readonly List<string> mKeys = new List<string>();

#region Properties
		public int Count
		{
			get { return mKeys.Count; }
		}

		/// <summary>
		/// The value of the key, null when absent. Setting adds or replaces; setting null removes.
		/// </summary>
		public string this[string aKey]
		{
			get
			{
				string lValue;
				return mValues.TryGetValue(aKey, out lValue) ? lValue : null;
			}
			set
			{
				if (value == null)
				{
					Remove(aKey);
				}
				else
				{
					if (!mValues.ContainsKey(aKey))
					{
						mKeys.Add(aKey);
					}
					mValues[aKey] = value;
				}
			}
		}

		public string this[string aKey, string aDefaultValue]
		{
			get { return this[aKey] ?? aDefaultValue; }
		}

		/// <summary>
		/// The value as decimal number; the default when absent or not a number.
		/// </summary>
		public int this[string aKey, int aDefaultValue]
		{
			get
			{
				int lResult;
				return int.TryParse(this[aKey], NumberStyles.Integer, CultureInfo.InvariantCulture, out lResult) ? lResult : aDefaultValue;
			}
		}

		/// <summary>
		/// "1" or "true" is true, "0" or "false" is false (writers store "1"/"0"); else the default.
		/// </summary>
		public bool this[string aKey, bool aDefaultValue]
		{
			get
			{
				string lValue = this[aKey];
				if (lValue == "1" || string.Equals(lValue, "true", StringComparison.OrdinalIgnoreCase))
				{
					return true;
				}
				if (lValue == "0" || string.Equals(lValue, "false", StringComparison.OrdinalIgnoreCase))
				{
					return false;
				}
				return aDefaultValue;
			}
		}
#endregion

		public void Add(string aKey, string aValue)
		{
			this[aKey] = aValue;
		}

		public bool Remove(string aKey)
		{
			if (mValues.Remove(aKey))
			{
				mKeys.Remove(aKey);
				return true;
			}
			return false;
		}

		public bool ContainsKey(string aKey)
		{
			return mValues.ContainsKey(aKey);
		}

		public IEnumerable<string> GetKeyList()
		{
			return mKeys.ToArray();
		}

#region Text form
		public string DumpToString()
		{
			var lBuilder = new StringBuilder();
			foreach (string lKey in mKeys)
			{
				if (lBuilder.Length > 0)
				{
					lBuilder.Append('\n');
				}
				Escape(lBuilder, lKey, true);
				lBuilder.Append('=');
				Escape(lBuilder, mValues[lKey], false);
			}
			return lBuilder.ToString();
		}

		/// <summary>
		/// Replaces the whole content with the entries of the text (null or empty: none). Lines are
		/// split at the first unescaped "="; a line without one is a key with an empty value.
		/// </summary>
		public void ImportFromString(string aText)
		{
			mValues.Clear();
			mKeys.Clear();
			if (string.IsNullOrEmpty(aText))
			{
				return;
			}

			foreach (string lLine in aText.Split('\n'))
			{
				string lRaw = lLine.TrimEnd('\r');
				if (lRaw.Length == 0)
				{
					continue;
				}

				int lPos = 0;
				string lKey = Unescape(lRaw, ref lPos, true);
				string lValue = lPos < lRaw.Length ? Unescape(lRaw, ref lPos, false) : string.Empty;
				this[lKey] = lValue;
			}
		}

		private static void Escape(StringBuilder aBuilder, string aText, bool aIsKey)
		{
			foreach (char lChar in aText)
			{
				switch (lChar)
				{
					case '\\':
						aBuilder.Append("\\\\");
						break;
					case '\n':
						aBuilder.Append("\\n");
						break;
					case '\r':
						aBuilder.Append("\\r");
						break;
					case '=':
						aBuilder.Append(aIsKey ? "\\=" : "=");
						break;
					default:
						if (lChar < ' ' && lChar != '\t')
						{
							aBuilder.Append("\\u").Append(((int)lChar).ToString("x4"));
						}
						else
						{
							aBuilder.Append(lChar);
						}
						break;
				}
			}
		}

		/// <summary>
		/// Reads from aPos to the end of the line, for a key only up to the first unescaped "="
		/// (aPos is then just behind it).
		/// </summary>
		private static string Unescape(string aLine, ref int aPos, bool aIsKey)
		{
			var lBuilder = new StringBuilder();
			while (aPos < aLine.Length)
			{
				char lChar = aLine[aPos++];
				if (lChar == '=' && aIsKey)
				{
					break;
				}
				if (lChar != '\\' || aPos >= aLine.Length)
				{
					lBuilder.Append(lChar);
					continue;
				}

				char lCode = aLine[aPos++];
				switch (lCode)
				{
					case 'n':
						lBuilder.Append('\n');
						break;
					case 'r':
						lBuilder.Append('\r');
						break;
					case 'u':
						int lValue;
						if (aPos + 4 <= aLine.Length && int.TryParse(aLine.Substring(aPos, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out lValue))
						{
							lBuilder.Append((char)lValue);
							aPos += 4;
						}
						else
						{
							lBuilder.Append('\\').Append(lCode);
						}
						break;
					case '\\':
					case '=':
						lBuilder.Append(lCode);
						break;
					default:
						lBuilder.Append('\\').Append(lCode);
						break;
				}
			}
			return lBuilder.ToString();
		}
#endregion
	}
}
