using System.Collections.Generic;
using de.selvovio.aurelio.labM.client.util;
using System.IO;

namespace de.selvovio.aurelio.labM.client.util
{
    /// <summary> 
    /// Dictionary of translated texts, looked up case-insensitively by id.
    /// </summary> 
    public class I18NDictionary
    {
        public static I18NDictionary CurrentI18NDictionary;


        /// <summary>
        /// Loads the specified stream reader ans returns a new I18NDictionary instance
        /// </summary>
        /// <param name="streamReader">A line reader interface</param>
        public static I18NDictionary Load(StreamReader streamReader)
        {
            I18NDictionary i18n = new I18NDictionary();
            string line;
            // Each line is split at its first '='; lines without one, or with '=' in first place
            // (an empty key), are skipped.
            while ((line = streamReader.ReadLine()) != null)
            {
                int pos = line.IndexOf('=');
                if (pos >= 1)
                {
                    string key = line.Substring(0, pos);
                    // The value keeps everything after the first '=', so later '=' signs stay part
                    // of the text.
                    string value = line.Substring(pos + 1);
                    // Keys are stored in lower case for case-insensitive lookup; a key repeated in
                    // any letter case makes Add throw.
                    i18n.items.Add(key.ToLowerInvariant(), value);
                }
            }

            return i18n;
        }


        private IDictionary<string, string> items = new Dictionary<string, string>();
        public string getI18N(string text, params string[] args)
        {
            return getI18NByID(text, text, args);
        }

        /// <summary>
        /// Returns the translated text for the id (or the given text if none is found), formatted with the arguments.
        /// </summary>
        public string getI18NByID(string id, string text, object[] args)
        {
            // The lower-cased id is used only for the lookup; when no entry matches, the given
            // text itself becomes the format string.
            id = id ?? text; // if id is null --> id = text value
            if (items.ContainsKey(id.ToLowerInvariant()))
            {
                text = items[id.ToLowerInvariant()];
            }
            // Literal braces in a translation or fallback text must be doubled, otherwise
            // string.Format throws FormatException.
            return string.Format(text, args);
        }


    }
}
