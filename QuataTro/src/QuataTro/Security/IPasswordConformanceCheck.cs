/*
 * Defines a configurable password rule check that reports pass or fail along with a strength score
 * and an error text key.
 */
using System.Security;


namespace QuataTro.Security
{



	public interface IPasswordConformanceCheck
	{
		bool CheckPasswordConformance(SecureString aPassword, out double aPasswordStrength, out string aErrorLId);


		bool ReportTooWeakPassword
		{
			get;
			set;
		}

		int MinimumPasswordLength
		{
			get;
			set;
		}

		double MinimumPasswordStrength
		{
			get;
			set;
		}

		string InvalidCharacters
		{
			get;
			set;
		}
	}
}
