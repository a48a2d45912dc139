namespace Elravo.Utils.Data
{
	/// <summary>
	/// A four character code packed into 32 bits, the first character in the lowest byte, so that
	/// the code written little-endian reads as its four characters.
	/// </summary>
	public class FourCc
	{
		public FourCc(string aCode)
		{
			Code = (uint)(byte)aCode[0] | ((uint)(byte)aCode[1] << 8) | ((uint)(byte)aCode[2] << 16) | ((uint)(byte)aCode[3] << 24);
		}

		public FourCc(uint aCode)
		{
			Code = aCode;
		}

#region Properties
		public uint Code { get; private set; }
#endregion

		public override string ToString()
		{
			return new string(new[] { (char)(Code & 0xFF), (char)((Code >> 8) & 0xFF), (char)((Code >> 16) & 0xFF), (char)(Code >> 24) });
		}

		public override bool Equals(object aOther)
		{
			var lOther = aOther as FourCc;
			return lOther != null && lOther.Code == Code;
		}

		public override int GetHashCode()
		{
			return Code.GetHashCode();
		}

		public static bool operator ==(FourCc aLeft, FourCc aRight)
		{
			return ReferenceEquals(aLeft, null) ? ReferenceEquals(aRight, null) : aLeft.Equals(aRight);
		}

		public static bool operator !=(FourCc aLeft, FourCc aRight)
		{
			return !(aLeft == aRight);
		}
	}
}
