using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace Elravo.Utils.Qml
{
	/// <summary>
	/// The attributes of an element, in the order they were set. Names are kept as given, a prefix
	/// ("xml:space", "xmlns:n") included. A null value counts as absent and is not written.
	/// </summary>
	public class QmlAttributes : IEnumerable<KeyValuePair<string, string>>
	{
		private readonly List<KeyValuePair<string, string>> mAttributes = new List<KeyValuePair<string, string>>();

#region Properties
		/// <summary>
		/// The value, null when absent. Setting adds or replaces.
		/// </summary>
		public string this[string aName]
		{
			get
			{
				int lIndex = IndexOf(aName);
				return lIndex < 0 ? null : mAttributes[lIndex].Value;
			}
			set
			{
				int lIndex = IndexOf(aName);
				if (lIndex < 0)
				{
					mAttributes.Add(new KeyValuePair<string, string>(aName, value));
				}
				else
				{
					mAttributes[lIndex] = new KeyValuePair<string, string>(aName, value);
				}
			}
		}

		public string this[string aName, string aDefaultValue]
		{
			get { return this[aName] ?? aDefaultValue; }
		}

		/// <summary>
		/// The value as decimal number; the default when absent or not a number.
		/// </summary>
		public int this[string aName, int aDefaultValue]
		{
			get
			{
				int lResult;
				return int.TryParse(this[aName], NumberStyles.Integer, CultureInfo.InvariantCulture, out lResult) ? lResult : aDefaultValue;
			}
		}
#endregion

		public void Add(string aName, string aValue)
		{
			this[aName] = aValue;
		}

		private int IndexOf(string aName)
		{
			for (int i = 0; i < mAttributes.Count; i++)
			{
				if (mAttributes[i].Key == aName)
				{
					return i;
				}
			}
			return -1;
		}

		public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
		{
			return mAttributes.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
