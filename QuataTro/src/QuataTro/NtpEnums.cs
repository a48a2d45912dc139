#region Using directives

using System.Net.Sockets;
using System.Security.Cryptography;

#endregion

#pragma warning disable 1591

namespace QuataTro
{
	#region NTP specific enums

	/// <summary>
	/// Stratum of NTP Server
	/// </summary>
	public enum _Stratum
	{
		/// <summary>
		/// Unspecified (0). Kiss-o'-Death message in reply to
		/// an SNTP client packet with the Stratum field set to 0.
		/// </summary>
		Unspecified,

		/// <summary>
		/// Primary reference, such as a GPS receiver (1).
		/// </summary>
		PrimaryReference,

		/// <summary>
		/// Secondary reference via NTP (2-15).
		/// </summary>
		SecondaryReference,

		/// <summary>
		/// Reserved values (16-255).
		/// </summary>
		Reserved,
	}
	/// <summary>
	/// Warning of an impending leap second to be inserted/deleted
	/// in the last minute of the current day.
	/// </summary>
	public enum _LeapIndicator
	{
		/// <summary>
		/// No warning.
		/// </summary>
		NoWarning,

		/// <summary>
		/// Last minute has 61 seconds (1).
		/// </summary>
		LastMinute61,

		/// <summary>
		/// Last minute has 59 seconds (2).
		/// </summary>
		LastMinute59,

		/// <summary>
		/// Alarm condition (clock not synchronized) (3).
		/// </summary>
		Alarm,
	}

	/// <summary>
	/// NTP modes
	/// </summary>
	public enum _Mode
	{
		/// <summary>
		/// These ordinals run from 0, while NTP wire modes number symmetric active as 1. Translate
		/// a raw mode value rather than casting it.
		/// </summary>
		SymmetricActive,
		SymmetricPassive,
		Client,
		Server,
		Broadcast,
		/// <summary>
		/// Catch-all for any mode value without its own member.
		/// </summary>
		Unknown,
	}
	#endregion
}
