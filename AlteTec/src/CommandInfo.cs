/*
 * Describes one named command: its handler, an optional message type, when the command is
 * available and whether it creates a session.
 */
using System;

namespace AlteTec
{
	public class CommandInfo
	{
		#region Properties
		public String Name { get; private set; }
		public RequestHandler Handler { get; private set; }
		public Type MessageType { get; private set; }
		public CommandAvailability Availability { get; set; }
		public Boolean CreateSession { get; set; }
		#endregion

		public CommandInfo( String aName, RequestHandler aHandler )
			: this( aName, aHandler, CommandAvailability.Login, null )
		{
		}

		public CommandInfo( String aName, RequestHandler aHandler, Type aMessageType )
			: this( aName, aHandler, CommandAvailability.Login, aMessageType )
		{
		}

		public CommandInfo( String aName, RequestHandler aHandler, CommandAvailability aAvailability )
			: this( aName, aHandler, aAvailability, null )
		{
		}

		/// <summary>
		/// The shorter constructors default availability to Login and message type to null.
		/// CreateSession starts false whichever constructor is used.
		/// </summary>
		public CommandInfo( String aName, RequestHandler aHandler, CommandAvailability aAvailability, Type aMessageType )
		{
			Name = aName;
			Handler = aHandler;
			Availability = aAvailability;
			MessageType = aMessageType;
			CreateSession = false;
		}
	}
}
