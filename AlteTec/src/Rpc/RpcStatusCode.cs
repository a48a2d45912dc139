using System;
using Elravo.Utils.Data;

namespace AlteTec.Rpc
{
	/// <summary>
	/// Status code carrying an Int32 value and an optional name; known codes are registered in
	/// RpcStatusCodes.
	/// </summary>
	public class RpcStatusCode : TypedValueWrapper<Int32, RpcStatusCode >
	{
		public RpcStatusCode(Int32 aValue) : base(aValue)
		{
		}
		public RpcStatusCode(Int32 aValue, String aName) : base(aValue, aName)
		{
		}

#region Properties
		/// <summary>
		/// Builds a lookup id from the given name, else the registered name, else the number. For
		/// example, 108 gives "Elravo.Aws.RpcStatusCode.Timeout" and an unregistered 999 gives
		/// "Elravo.Aws.RpcStatusCode.999".
		/// </summary>
		public String GetLid()
		{
			String lName = base.GivenName;
			if (lName == null)
			{
				RpcStatusCode lCode = RpcStatusCodes.GetCode( Value );
				lName = lCode != null ? lCode.GivenName : Value.ToString();
			}
			return ("Elravo.Aws.RpcStatusCode." + lName);
		}
#endregion
	}
}
