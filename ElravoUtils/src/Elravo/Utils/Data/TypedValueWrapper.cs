using System;

namespace Elravo.Utils.Data
{
	/// <summary>
	/// Base of small value types that carry a value and an optional name; TSelf is the deriving type.
	/// </summary>
	public class TypedValueWrapper<TValue, TSelf>
		where TSelf : TypedValueWrapper<TValue, TSelf>
	{
		protected TypedValueWrapper(TValue aValue)
			: this(aValue, null)
		{
		}

		protected TypedValueWrapper(TValue aValue, string aName)
		{
			Value = aValue;
			GivenName = aName;
		}

#region Properties
		public TValue Value { get; private set; }

		/// <summary>
		/// The name given at construction, null when none.
		/// </summary>
		public string GivenName { get; private set; }

		/// <summary>
		/// The given name, else the value as text.
		/// </summary>
		public string Name
		{
			get { return GivenName ?? Convert.ToString(Value, System.Globalization.CultureInfo.InvariantCulture); }
		}
#endregion
	}
}
