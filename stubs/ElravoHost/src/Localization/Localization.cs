// Stand-in for the desktop host application (Elravo.Localization): language ids and the text
// dictionary of a multi-language text.

using System.Collections.Generic;

namespace Elravo.Localization
{
    public static class CommonConsts
    {
        /// <summary>
        /// Language id of a text that belongs to no language (the invariant culture's id).
        /// </summary>
        public static int sUnlocalizedStringLanguageId = 127;
    }

    /// <summary>
    /// Texts by language id (LCID).
    /// </summary>
    public class LanguageTextsDictionary : Dictionary<int, string>
    {
    }
}
