/*
 * Constants for localization folder paths, the data file name and a hash length.
 */
using UnityEngine;

namespace Dalvaren.Loc
{
    /// <summary>
    /// Constains essential fields for settings, preferences etc.
    /// </summary>
    public class LocPrefs {

        public const string LOC_FOLDER = "Localization";
        public const string LOC_RESOURCES_FOLDER = "Localization/Resources";
        /// <summary>
        /// A literal backslash followed by n, padded by spaces, not a newline character.
        /// </summary>
        public const string NEWLINE_REPLACEMENT = " \\n ";
        public const string JSON_FILE_NAME = "LocData.json";
        public const int MD5_HASH_LENGTH = 32;
        public const bool other = false;
    }
}
