/*
 * Levels of command availability, plus an interface for messages carrying a command string.
 */
using System;

namespace AlteTec
{
  public enum CommandAvailability
  {
    Public = 0,
    Session = 1,
    Login = 2
  }
}

namespace AlteTec.Message
{
  public interface ICommandMessage
  {
    String Command { get; }
  }
}
