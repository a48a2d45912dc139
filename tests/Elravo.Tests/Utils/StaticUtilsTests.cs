/*
 * Tests static helpers: command line switch parsing into shared static state, the CRC-32 after a
 * restart, MD5 as upper-case hex, and converting between hex text and bytes at an offset inside a
 * buffer.
 */
using System;
using System.Linq;
using System.Text;
using Elravo.Utils;
using Elravo.Utils.StaticUtils;
using Xunit;

namespace Elravo.Tests.Utils
{
	public class StaticUtilsTests
	{
		[Fact]
		public void CommandLineParamsReadsDashSwitchesWithOptionalValues()
		{
			try
			{
				// Switch names match without regard to case, and the value starts after the first
				// equals sign; plain is skipped because it lacks a dash.
				CommandLineParams.Initialize(new[] { "-CON", "-listenport=17001", "-ldap_pw=a=b", "-adapter=", "-commlog.nofile", "plain" });

				Assert.True(CommandLineParams.HasSwitch("con"));
				Assert.True(CommandLineParams.HasSwitch("commlog.nofile"));
				Assert.False(CommandLineParams.HasSwitch("commlog"));
				Assert.False(CommandLineParams.HasSwitch("plain"));
				Assert.Equal("a=b", CommandLineParams.GetSwitchValue("ldap_pw", string.Empty));
				Assert.Equal(string.Empty, CommandLineParams.GetSwitchValue("con"));
				Assert.Null(CommandLineParams.GetSwitchValue("forcelkey"));
				Assert.Null(CommandLineParams.GetSwitchValue("forcelkey", null));
				// An empty value after the equals sign gives the default.
				Assert.Equal("0.0.0.0", CommandLineParams.GetSwitchValue("adapter", "0.0.0.0"));
				Assert.Equal(17001, CommandLineParams.GetSwitchValueInt("listenport", 16707));
				// a=b is not a number, so the default 7 comes back.
				Assert.Equal(7, CommandLineParams.GetSwitchValueInt("ldap_pw", 7));
			}
			finally
			{
				// The switches are static, so they are reset to the process's own arguments, minus
				// the program path.
				CommandLineParams.Initialize(Environment.GetCommandLineArgs().Skip(1).ToArray());
			}
		}

		[Fact]
		public void Crc32IsTheCommonCrcAndRestartsOnStart()
		{
			var lCrc = new Crc32();
			byte[] lData = Encoding.ASCII.GetBytes("x123456789");
			// The second Start discards the pass over x123; the two later appends cover bytes 1 to
			// 9, which are 123456789, whose standard CRC-32 is 0xCBF43926.
			lCrc.Start();
			lCrc.Append(lData, 0, 4);
			lCrc.Finish();
			lCrc.Start();
			lCrc.Append(lData, 1, 4);
			lCrc.Append(lData, 5, 5);
			Assert.Equal(0xCBF43926u, lCrc.Finish());
		}

		[Fact]
		public void HashesAndHexAgreeOnUpperCaseDigits()
		{
			// The standard MD5 of abc, in upper-case hex.
			Assert.Equal("900150983CD24FB0D6963F7D28E17F72", CryptoUtils.GetHashAsString(HashType.MD5, "abc"));
			Assert.Equal(CryptoUtils.GetHashAsLong(HashType.MD5, "abc"), CryptoUtils.GetHashAsLong(HashType.Md5, "abc"));

			byte[] lDigest = StringUtils.HexStringToByteArray(CryptoUtils.GetHashAsString(HashType.MD5, new byte[] { 1, 2 }));
			var lPacket = new byte[21];
			// The 16 digest bytes go to positions 5 to 20 of the 21-byte packet and are read back
			// from the same place.
			StringUtils.HexStringToByteArray(StringUtils.BytesToHexString(lDigest), lPacket, 5);
			Assert.Equal(CryptoUtils.GetHashAsString(HashType.MD5, new byte[] { 1, 2 }), StringUtils.BytesToHexString(lPacket, 5, 16));
			Assert.Null(StringUtils.HexStringToByteArray(null));
			Assert.Equal(32, CryptoUtils.GetHashAsBytes(HashType.Md5, "Customer").Length);
		}
	}
}
