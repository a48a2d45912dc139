/*
 * Helpers for reading WMI data. ConvertWCharString turns the UInt16 arrays that WMI returns for
 * text fields into strings. GetWmiMonitorInfo queries the WmiMonitorID class and uses that
 * conversion to print each monitor's identity fields to the console.
 */
using System;
using System.Linq;
using System.Text;

using System.Management;

namespace QuataTro.StaticUtils
{
    public static class WmiUtils
    {
        public static string ConvertWCharString(ushort[] aData)
        {
            if (aData == null)
            {
                return null;
            }

            return ConvertWCharString(aData, aData.Length);
        }

        /// <summary>
        /// Copies up to aLength units and stops at the first zero, so a zero-padded buffer
        /// {72,105,0,0} yields "Hi". A length beyond the array is clamped to its size, but a
        /// negative length makes the StringBuilder constructor throw.
        /// </summary>
        public static string ConvertWCharString(ushort[] aData, int aLength)
        {
            if (aData == null)
            {
                return null;
            }

            // avoid overflows.
            aLength = Math.Min(aLength, aData.Length);

            // instantiate a new string builder which is large enough to contain all
            // information that is stored inside the given wchar-array.
            StringBuilder lStringBuilder = new StringBuilder(aLength);

            // convert char by char.
            for (int i = 0; i < aLength; i++)
            {
                // Each unit goes to Char.ConvertFromUtf32 as a whole code point, so a value in the
                // surrogate range 0xD800 to 0xDFFF throws ArgumentOutOfRangeException.
                ushort lCharacter = aData[i];

                // stop if string termination was found/
                if (lCharacter == 0)
                {
                    break;
                }

                // copy character to string buffer.
                lStringBuilder.Append(Char.ConvertFromUtf32(lCharacter));
            }

            // return terminated string
            return lStringBuilder.ToString();
        }

        public static void GetWmiMonitorInfo()
        {
            try
            {
                // The searcher, the result collection and each returned object are disposed by
                // their using blocks.
                using (ManagementObjectSearcher searcher = new
                    ManagementObjectSearcher("root\\WMI",
                    "SELECT * FROM WmiMonitorID"))
                using (ManagementObjectCollection lResults = searcher.Get())
                foreach (ManagementObject queryObj in lResults)
                using (queryObj)
                {
                    Console.WriteLine("-----------------------------------");
                    Console.WriteLine("WmiMonitorID instance");
                    Console.WriteLine("-----------------------------------");
                    Console.WriteLine("Active: {0}", queryObj["Active"]);
                    Console.WriteLine("InstanceName: {0}", queryObj["InstanceName"]);
                    // The as cast yields null when the property isn't a UInt16 array;
                    // ConvertWCharString then returns null, which prints as an empty value.
                    Console.WriteLine("SerialNumberID: {0}", WmiUtils.ConvertWCharString(queryObj["SerialNumberID"] as ushort[]));
                    Console.WriteLine("YearOfManufacture: {0}", queryObj["YearOfManufacture"]);
                    Console.WriteLine("ProductCodeID: {0}", WmiUtils.ConvertWCharString(queryObj["ProductCodeID"] as ushort[]));
                    Console.WriteLine("DisplayName: {0}", WmiUtils.ConvertWCharString(queryObj["UserFriendlyName"] as ushort[]));
                }
            }

            catch (ManagementException e)
            {
                // Only ManagementException is caught here; other exceptions from the query or from
                // printing reach the caller.
                Console.WriteLine("An error occurred while querying for WMI data: " + e.Message);
            }
        }
    }
    
}
