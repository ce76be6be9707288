using System;

namespace de.selvovio.aurelio.core.util
{
    /// <summary>
    /// many wildcards
    /// </summary>
    public class WildcardService
    {
        /// <summary>
        /// Applies the wildcard pattern to the text. E.g. rename("*.x", "Husten.obj") -> "Husten.x".
        ///
        /// This method replaces all '*' with the corresponding parts of the given text:
        /// - "*" is replaced by the file name (including suffix), "*.*" is replaced by the entire file name (equal to
        ///    "*")
        /// - "*.x" is replaced by the base name of the file (e.g. "Husten.x")
        /// - "*.*.a" is replaced by the name of the file (e.g. "Husten.x.a")
        ///
        /// @param text the text to be matched against the given pattern
        /// @param pattern to be applied
        /// @return the transformed text
        /// </summary>
        public static String rename(String text, String pattern)
        {
            String fileName;
            String baseName;
            int pos;

            // Only the part after the last slash or backslash is used, so "a/b/Husten.obj" gives
            // the file name "Husten.obj".
            pos = Math.Max(text.LastIndexOf('\\'), text.LastIndexOf('/'));
            if (pos >= 0)
            {
                fileName = text.Substring(pos + 1);
            }
            else
            {
                fileName = text;
            }
            // The base name is cut at the last dot, so "Husten.x.a" gives "Husten.x"; a name with
            // no dot is its own base name.
            pos = fileName.LastIndexOf('.');
            if (pos >= 0)
            {
                baseName = fileName.Substring(0, pos);
            }
            else
            {
                baseName = fileName;
            }
            var buf = new System.Text.StringBuilder();
            for (pos = 0; pos < pattern.Length;)
            {
                char chr;

                chr = pattern[pos];
                if (chr == '*')
                {
                    // The three-character "*.*" is tested before "*." so that it becomes the whole
                    // file name rather than the base name followed by ".*".
                    if (pos + 2 < pattern.Length && pattern.Substring(pos, 3).Equals("*.*"))
                    {
                        buf.Append(fileName);
                        pos += 3;
                    }
                    else if (pos + 1 < pattern.Length && pattern.Substring(pos, 2).Equals("*."))
                    {
                        buf.Append(baseName);
                        buf.Append('.');
                        pos += 2;
                    }
                    else
                    {
                        buf.Append(fileName);
                        pos++;
                    }
                }
                else
                {
                    buf.Append(chr);
                    pos++;
                }
            }
            return buf.ToString();
        }

        public static String translateWildcardsToRegExp(String wild)
        {
            // An empty pattern matches everything.
            if (wild.Equals(""))
            {
                return ".*";
            }

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // The pattern is lowercased, so the caller has to lowercase the text or match
            // case-insensitively.
            char[] buf = wild.ToLower().ToCharArray();
            for (int i = 0; i < buf.Length; i++)
            {
                if (buf[i] == '*')
                {
                    sb.Append(".*");
                }
                else if (buf[i] == '?')
                {
                    sb.Append(".");
                }
                else if ("+()^$.{}[]|\\".IndexOf(buf[i]) != -1)
                {
                    sb.Append('\\').Append(buf[i]);
                }
                else
                {
                    sb.Append(buf[i]);
                }
            }
            return sb.ToString();
        }
    }


}
