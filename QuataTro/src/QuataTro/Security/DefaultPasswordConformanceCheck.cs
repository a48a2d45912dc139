using System;
using System.Security;
using System.Linq;
using System.Text;

namespace QuataTro.Security
{
    /// <summary>
    /// This password conformance check-class gives a base-indication for
    /// how strong/conforming a password is. However, for some platforms a 
    /// more strict view of password strength may be desirable.
    /// </summary>
    public class DefaultPasswordConformanceCheck : IPasswordConformanceCheck
    {
        #region [Password Error Messages]

        private const string sPasswordTooShortErrorMessage              = "PasswordTooShort";
        private const string sPasswordTooWeakErrorMessage               = "PasswordTooWeak";
        private const string sPasswordContainsInvalidCharactersErrorMessage = "PasswordInvalidCharacters";

        #endregion

        #region [Private members]

        /// <summary>
        /// Defaults for the parameterless constructor: at least 6 characters, a score of at least
        /// 0.25, and no tab, CR or LF.
        /// </summary>
        private const int    sDefaultMinimumPasswordLength      = 6;
        private const double sDefaultMinimumPasswordStrength    = 0.25;
        private const string sDefaultInvalidCharacters          = "\t\r\n";
        private const string sNumberLiterals                    = "0123456789";
        private const string sLatinBasicAlphabet                = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";

        private string mInvalidCharacters;
        private int    mMinimumPasswordLength;
        private double mMinimumPasswordStrength;
        private bool   mReportTooWeakPassword;

        #endregion

        #region [Constructors]

        /// <summary>
        /// Constructs a new default password conformance check instance
        /// with default values for an invalid character string, a 
        /// minimum password length of six (6) and a minimum password
        /// strength score of 0.25.
        /// <see cref="IPasswordConformanceCheck"/> for more on 
        /// minimum password score value range.
        /// </summary>
        public DefaultPasswordConformanceCheck() : 
            this(sDefaultInvalidCharacters, sDefaultMinimumPasswordLength, sDefaultMinimumPasswordStrength)
        {
        }

        /// <summary>
        /// Constructs a new default password conformance check instance
        /// with a specified minimum password length and minimum
        /// password strength.
        /// </summary>
        /// <param name="aMinimumPasswordLength"></param>
        /// <param name="aMinimumPasswordStrength"></param>
        public DefaultPasswordConformanceCheck(int aMinimumPasswordLength, double aMinimumPasswordStrength) : 
            this(sDefaultInvalidCharacters, aMinimumPasswordLength, aMinimumPasswordStrength)
        {
        }

        /// <summary>
        /// Constrcuts a completely configurable instance of a password conformance
        /// check-class.
        /// </summary>
        /// <param name="aInvalidCharacters">A string containing all invalid characters</param>
        /// <param name="aMinimumPasswordLength"></param>
        /// <param name="aMinimumPasswordStrength"></param>
        public DefaultPasswordConformanceCheck(string aInvalidCharacters, int aMinimumPasswordLength, double aMinimumPasswordStrength)
        {
            this.mInvalidCharacters         = aInvalidCharacters;
            this.mMinimumPasswordLength     = aMinimumPasswordLength;
            this.mMinimumPasswordStrength   = aMinimumPasswordStrength;
            // Weak passwords are scored but still accepted until ReportTooWeakPassword is set to
            // true.
            this.mReportTooWeakPassword     = false;
        }

        #endregion

        #region [Private methods]

        /// <summary>
        /// Simple base algorithm which checks for passsword strength based
        /// on some basic considerations, displaced below.
        /// </summary>
        /// <param name="aPassword"></param>
        /// <returns></returns>
        private double CalculatePasswordStrength(string aPassword)
        {
            // Sums length divided by the minimum length, plus one point each for an upper-case
            // letter, a lower-case letter, a digit and any other character. The sum is then
            // divided by the minimum length and capped at 1. With minimum 6, "Passw0rd" gives 8/6
            // + 1 + 1 + 1 + 0 = 4.33, and 4.33 / 6 = 0.72. A score of 1 needs all four points and
            // at least 12 characters.
            double lScore = 0;
                
            // Add a little something for length, relative to the minimum password length
            lScore += (double) aPassword.Length / (double)this.mMinimumPasswordLength;
            
            // Mixed case passwords are considered stronger than those which aren't mixed.
            lScore += (aPassword.ToLower() != aPassword ? 1 : 0);
            // A password that differs from its upper-case form contains a lower-case letter; the
            // line above likewise detects an upper-case one. Both conversions use the current
            // culture.
            lScore += (aPassword.ToUpper() != aPassword ? 1 : 0);

            // Simple number check - passwords with numbers included are stronger.
            lScore += (aPassword.IndexOfAny(sNumberLiterals.ToCharArray()) > -1 ? 1 : 0);

            // special characters
            StringBuilder lSpecialCharacters = new StringBuilder(aPassword.ToUpper());

            // Uppercasing first lets the A-Z removal strip lower-case Latin letters too. Whatever
            // remains counts as special: punctuation, spaces, accented or non-Latin letters.
            // "ab1!" leaves "!".
            foreach (char lChar in sNumberLiterals.ToCharArray())
                lSpecialCharacters.Replace(lChar.ToString(), "");

            foreach (char lChar in sLatinBasicAlphabet.ToCharArray())
                lSpecialCharacters.Replace(lChar.ToString(), "");

            lScore += (lSpecialCharacters.Length > 0 ? 1 : 0);

            // Now we've added up whatever shekels are to be gained by the specimen
            // let's adjust it relative to the length specified
            lScore /= this.mMinimumPasswordLength;
            
            // Range [0, 1]
            lScore = Math.Min(1.0, lScore);

            // With a minimum length of zero, a non-empty password divides to infinity and is
            // capped to 1.
            return lScore;
        }

        #endregion

        #region [IPasswordConformanceCheck methods]

        /// <summary>
        /// Checks whether or not a given password conforms to password
        /// security regulations laid out in the current IPasswordConformanceCheck-instance
        /// This method always returns a boolean result of whether or not the passed
        /// password conforms to the specified regulations.
        /// </summary>
        /// <param name="aPassword"></param>
        /// <param name="aPasswordStrength">A double-value pointer in range [0, 1], providing informaton regarding how strong a password is.</param>
        /// <param name="aErrorLId">The id of the error message.</param>
        /// <returns></returns>
        public bool CheckPasswordConformance(SecureString aPassword, out double aPasswordStrength, out string aErrorLId)
        {
            // Length is checked on the SecureString before any plain-text copy is made. A null
            // password counts as too short, and every rejection reports strength 0.
            if(aPassword == null || aPassword.Length < this.mMinimumPasswordLength)
            {
                aErrorLId           = sPasswordTooShortErrorMessage;
                aPasswordStrength   = 0.0;
                return false;
            }
            
            string lPassword = Elravo.Utils.StaticUtils.StringUtils.SecureStringToString(aPassword);

            // Invalid characters are checked before scoring, so such a password reports strength 0
            // rather than its score.
            if(lPassword.IndexOfAny(this.mInvalidCharacters.ToCharArray()) != -1)
            {
                aErrorLId           = sPasswordContainsInvalidCharactersErrorMessage;
                aPasswordStrength   = 0.0;
                return false;
            }

            aPasswordStrength = this.CalculatePasswordStrength(lPassword);

            // When the weak-password report is off, the computed strength is still returned
            // through aPasswordStrength.
            if (aPasswordStrength < this.mMinimumPasswordStrength && this.mReportTooWeakPassword)
            {
                aErrorLId = sPasswordTooWeakErrorMessage;
                return false;
            }

            aErrorLId = null;
            return true;
        }

        /// <summary>
        /// Gets / Sets the minimum password length allowed by this check-instance.
        /// </summary>
        public int MinimumPasswordLength
        {
        	get 
            { 
                return this.mMinimumPasswordLength; 
            }
        	// The new value is also the divisor of the strength score, so changing it rescales
        	// every later strength result.
        	set 
            { 
                this.mMinimumPasswordLength = value; 
            }
        }

        /// <summary>
        /// Gets / sets the minimum password strength required for the password to conform.
        /// </summary>
        public double MinimumPasswordStrength
        {
            get
            {
                return this.mMinimumPasswordStrength;
            }
            set
            {
                this.mMinimumPasswordStrength= value;
            }
        }

        /// <summary>
        /// Gets / Sets a string of all characters the password may not consist of.
        /// </summary>
        public string InvalidCharacters
        {
        	get 
            { 
                return this.mInvalidCharacters;
            }
        	// Must not be null, since each check calls ToCharArray on it.
        	set 
            { 
                this.mInvalidCharacters = value;
            }
        }

        /// <summary>
        /// While false, which is the default, CheckPasswordConformance never fails for low
        /// strength.
        /// </summary>
        public bool ReportTooWeakPassword
        {
            get
            {
                return this.mReportTooWeakPassword;
            }
            set
            {
                this.mReportTooWeakPassword = value;
            }
        }

        #endregion
    }
}
