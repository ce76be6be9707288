/*
 * Splits script text into tokens with a hand-written state machine. yylex reads characters through
 * yyinput, which takes pushed-back characters from inputStack before the reader and keeps yylineno
 * and yycolno current. A single-character token is returned as its own character code. Numbers,
 * strings, identifiers, two-character operators, errors and end of input use the negative
 * constants below, so the two ranges do not overlap. yyReturnTok records every produced token in a
 * short history, which lets a caller use yyungettok to have yylex replay up to MAX_UNGET_TOKEN
 * tokens.
 */
using System;
using System.Text;
using System.IO;
using System.Collections.Generic;

namespace de.selvovio.aurelio.core.script.parser
{

    /// <summary>
    /// Scans an expression and yields its tokens<br/>
    /// Acts like a C scanner (yylex()) build by lex<br/>
    /// The two additional variables yycolno and yylineno count the current scanning
    /// position in literal numbers.
    /// </summary>
    public class Scanner
    {
        /// <summary>Token constant of number-constant</summary>
        public static readonly int NUMBER = -2000;
        /// <summary>Token constant of string-constant</summary>
        public static readonly int STRING = -1000;
        /// <summary>Token constant of identifier</summary>
        public static readonly int IDENT = -3000;
        /// <summary>Token constant of a scanning error</summary>
        public static readonly int SCAN_ERROR = -4000;
        /// <summary>Token constant of a multi-character operator</summary>
        public static readonly int SPECIAL = -5000;
        /// <summary>
        /// Returned by yyinput and yylex once the reader is exhausted.
        /// </summary>
        public static readonly int EOS = -6000;

        /// <summary>
        /// States of the yylex state machine. Each fresh scan starts in _IDLE, and the first
        /// non-blank character chooses the state that decides which characters join yytext.
        /// </summary>
        private const int _IDLE = 0;
        private const int _SPECIAL = 1;
        private const int _STRING = 2;
        private const int _NUMBER = 3;
        private const int _EXPONENT = 4;
        private const int _EXPONENTSIGN = 5;
        private const int _HEX = 6;
        private const int _IDENT = 7;
        private const int _CCOMMENT = 8;
        private const int _ENDCOMMENT = 9;
        private const int _LINECOMMENT = 10;
        private const int _SPECIALCHAR = 11;

        /// <summary>
        /// Column of the next character to read, starting at 1. yyinput increments it and resets it
        /// to 1 after a newline.
        /// </summary>
        public int yycolno;
        /// <summary>start column number of a token</summary>
        public int yytokenstartcolno;
        /// <summary>
        /// Current line, starting at 1, followed by the line on which the last token began.
        /// </summary>
        public int yylineno;
        public int yytokenstartlineno;
        
        /// <summary>
        /// Token code restored when a token is replayed from the history.
        /// </summary>
        private int yytok = 0;

        /// <summary>Text of recent token</summary>
        public String yytext = "";

        /// <summary>
        /// Upper bound on the pending replays yyungettok accepts.
        /// </summary>
        public const int MAX_UNGET_TOKEN = 10;
        /// <summary>
        /// Number of pushed-back tokens still to be replayed, counted from the end of lastTokens.
        /// </summary>
        private int ungetTokCount;

        /// <summary>
        /// Column reached just before the last newline, which lets yyunget restore the column when
        /// it pushes that newline back. Only one line is remembered.
        /// </summary>
        private int yylastLineLength;
        /// <summary>
        /// Tokens already returned, oldest first, kept for replay.
        /// </summary>
        private IList<TokenInfo> lastTokens = new List<TokenInfo>();
        private System.IO.TextReader inputStream;
        /// <summary>
        /// Pushed-back characters. The last character of the string is read next, so characters
        /// come back in the reverse order of pushing.
        /// </summary>
        private String inputStack = "";

        /// <summary>
        /// The Scanner operates on a stringreader
        /// </summary>
        /// <param name="s">Input string that should be scanned</param>
        public Scanner(String s):this(new StringReader(s))
        { }
		
        /// <param name="inputStream">The inputstream with the data for the scanner</param>
        public Scanner(System.IO.TextReader inputStream)
        {
            // Positions are one-based.
            this.inputStream = inputStream;
            yylineno = 1;
            yycolno = 1;
            yylastLineLength = 0;
            ungetTokCount = 0;
        }

        private bool myIsDigit(char c)
        {
            if (c >= '0' && c <= '9')
                return true;
            return false;
        }

        private bool myIsHexDigit(char c)
        {
            if (myIsDigit(c) || (c >= 'A' && c <= 'F') || (c >= 'a' && c <= 'f'))
                return true;
            return false;
        }

        private bool myIsAlpha(char c)
        {
            if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z'))
                return true;
            return false;
        }

        private bool myIsSpace(char c)
        {
            // Every character code from 0 to 32, including tab, newline and carriage return,
            // counts as blank.
            if (c >= 0 && c <= 32)
                return true;
            return false;
        }

        private int scanSpecialChar(bool isUnicode)
        {
            int numDigits = 0;
            bool isHexNumber = false;
            StringBuilder j = new StringBuilder();
            int c1 = yyinput();
            int c2 = yyinput();
            if (c1 == '0' && c2 == 'x')
			{
                isHexNumber = true;
			}
            else
            {
                // Without the prefix both characters are pushed back, c2 first, so c1 is read
                // again first.
                yyunget((char)c2);
                yyunget((char)c1);
            }
			
            if (isUnicode)
                numDigits = 5;
            else
                numDigits = (isHexNumber) ? 2 : 3;
			
            for (int i = 0; i < numDigits; i++)
            {
                c1 = yyinput();
                if (c1 == EOS || c1 == SCAN_ERROR)
                {
                    yytext = "Error scanning Escape sequence";
                    return SCAN_ERROR;
                }
                // Each digit must fit the chosen base, so a sequence such as \12x fails on the x
                // instead of ending early.
                if ((!isHexNumber && !myIsDigit((char) c1)) || isHexNumber && !myIsHexDigit((char)c1))
                {
                    yytext = "Error: invalid character '";
                    yytext += (char) c1;
                    yytext += "' in Escape-sequence";
                    return SCAN_ERROR;
                }
                j.Append(Convert.ToString((char) c1));
            }
			
            try
            {
                if(isHexNumber)
                {
                    int retVal = Convert.ToInt32(j.ToString(),16);
                    return retVal;
                }
                else
                {
                    int retVal = Convert.ToInt32(j.ToString());
                    return retVal;
                    
                }
            }
            catch (FormatException)
            {
                yytext = "Error scanning Escape sequence";
                return SCAN_ERROR;
            }
        }

        /// <summary>
        /// Reads next token from file buffer
        /// The recently read string is kept in yytext
        /// Note that the end of the input counts as a token and EOS is then returned
        /// </summary>
        /// <returns>TokenTypeNumber</returns>
        public int yylex()
        {
            TokenInfo ti;
            int state = _IDLE;
			
            // Replay path. With ungetTokCount 2 this call returns lastTokens[Count-2] and the next
            // call lastTokens[Count-1], restoring text and start position without reading input.
            if (ungetTokCount > 0)
            {
                ti = (TokenInfo)lastTokens[lastTokens.Count - ungetTokCount];
                yytext =  ti._yytext;
                yytokenstartlineno = ti._yytokenstartlineno;
                yytokenstartcolno = ti._yytokenstartcolno;
                yytok = ti._yytok;
                ungetTokCount--;
                return yytok;
            }
            // Once the history holds more than MAX_UNGET_TOKEN entries, one old entry is dropped
            // per new token. This keeps enough entries for the deepest replay that yyungettok
            // allows.
            if (lastTokens.Count > MAX_UNGET_TOKEN)
            {
                lastTokens.RemoveAt(0);
            }

            yytext = "";
            int c;
            char quote = '"';
            bool pointFound = false;
            for (; ; )
            {
                c = yyinput();
                if (c == SCAN_ERROR)
                {
                    yytext = "ERROR in inputstream";
                    yyReturnTok(c);
                }
                switch (state)
                {
                    case _IDLE:
                        // yyinput has already advanced the column, hence the minus one. The value
                        // is set again for every blank, so it ends on the token's first character.
                        yytokenstartcolno = yycolno - 1;
                        yytokenstartlineno = yylineno;

                        if (c == EOS)
                        {
                            yytext = "";
                            return yyReturnTok(c);
                        }
                        else if (myIsSpace((char)c))
                        {
                        }
                        else if (c == '"' || c == '\'')
                        {
                            // Either quote character opens a string, and only the same character
                            // closes it, so a string in double quotes can contain a single quote.
                            state = _STRING;
                            quote = (char)c;
                        }
                        else if (myIsDigit((char)c))
                        {
                            pointFound = false;
                            state = _NUMBER;
                            yytext = Convert.ToString((char)c);
                        }
                        else if (myIsAlpha((char)c) || c == '_')
                        {
                            yytext = Convert.ToString((char)c);
                            state = _IDENT;
                        }
                        else if (c == '/')
                        {
                            int c1 = yyinput();
                            if (c1 == EOS || c1 == SCAN_ERROR)
                            {
                                yytext = Convert.ToString((char)c);
                                return yyReturnTok(c);
                            }
                            else if (c1 == '*')
                            {
                                state = _CCOMMENT;
                            }
                            else if (c1 == '/')
                            {
                                yytext = "//";
                                return yyReturnTok(SPECIAL);
                            }
                            else
                            {
                                yyunget((char)c1);
                                yytext = Convert.ToString((char)c);
                                return yyReturnTok(c);
                            }
                        }
                        else if (c == ':' || c == '<' || c == '>'
                              || c == '=' || c == '!')
                        {
                            // These characters may begin a two-character operator, which _SPECIAL
                            // decides on the next character.
                            state = _SPECIAL;
                            yytext = Convert.ToString((char)c);
                        }
                        else
                        {
                            // Every other character, such as '+' or '(', is a token whose code is
                            // the character itself.
                            yytext = Convert.ToString((char)c);
                            return yyReturnTok(c);
                        }
                        break;

                    case _SPECIAL:
                        if (c == EOS)
                            return yyReturnTok(yytext[0]);
                        // The recognised pairs are :=, !=, <=, >= and =>. For anything else the
                        // lookahead is pushed back and the first character is returned alone, so
                        // "<5" yields '<' and then a number.
                        if (yytext.Equals(":") && c == '=')
                        {
                            yytext = ":=";
                            return yyReturnTok(SPECIAL);
                        }
                        if (yytext.Equals("!") && c == '=')
                        {
                            yytext = "!=";
                            return yyReturnTok(SPECIAL);
                        }
                        if (yytext.Equals("<") && c == '=')
                        {
                            yytext = "<=";
                            return yyReturnTok(SPECIAL);
                        }
                        if (yytext.Equals(">") && c == '=')
                        {
                            yytext = ">=";
                            return yyReturnTok(SPECIAL);
                        }
                        if (yytext.Equals("=") && c == '>')
                        {
                            yytext = "=>";
                            return yyReturnTok(SPECIAL);
                        }
                        yyunget((char)c);
                        c = yytext[0];
                        return yyReturnTok(c);

                    case _STRING:
                        if (c == EOS)
                        {
                            yytext = "ERROR: Stream ended prematurely while scanning a string-constant";
                            return yyReturnTok(SCAN_ERROR);
                        }
                        else if (c == '\n')
                        {
                            yytext = "newline in String-constant";
                            return SCAN_ERROR;
                        }
                        else if (c == quote)
                        {
                            // Escapes were already resolved while collecting, and the quotes are
                            // put back around the text, so the yytext of a STRING token includes
                            // its delimiters.
                            yytext = quote + yytext + quote;
                            return yyReturnTok(STRING);
                        }
                        else if (c == '\\')
                        {
                            state = _SPECIALCHAR;
                        }
                        else yytext += Convert.ToString((char)c);
                        break;

                    case _NUMBER:
                        if (c == EOS)
                        {
                            return yyReturnTok(NUMBER);
                        }
                        else if (myIsDigit((char)c))
                        {
                            yytext += Convert.ToString((char)c);
                        }
                        else if (c == '.')
                        {
                            // A second point ends the number: "1.2.3" yields the number "1.2", and
                            // the point is scanned again as the start of the next token.
                            if (pointFound)
                            {
                                yyunget((char)c);
                                return yyReturnTok(NUMBER);
                            }
                            yytext += Convert.ToString((char)c);
                            pointFound = true;
                        }
                        else if (c == 'E' || c == 'e')
                        {
                            state = _EXPONENT;
                            yytext += Convert.ToString((char)c);
                        }
                        else if (c == 'x' && yytext.Equals("0"))
                        {
                            state = _HEX;
                            yytext = "0x";
                        }
                        else
                        {
                            yyunget((char)c);
                            return yyReturnTok(NUMBER);
                        }
                        break;

                    case _EXPONENT:
                        if (c == EOS)
                        {
                            return yyReturnTok(NUMBER);
                        }
                        // An exponent marker must be followed by a digit or a sign, so "1e"
                        // followed by a letter is a scan error.
                        if (myIsDigit((char)c) || (c == '+') || (c == '-'))
                        {
                            yytext += Convert.ToString((char)c);
                            state = _EXPONENTSIGN;
                        }
                        else
                        {
                            yytext = "Error scanning number: Scientific format permits '+', '-' or a digit only";
                            return yyReturnTok(SCAN_ERROR);
                        }
                        break;
					
                    case _EXPONENTSIGN:
                        if (c == EOS)
                        {
                            return yyReturnTok(NUMBER);
                        }
                        else if (myIsDigit((char)c))
                        {
                            // After the exponent's first character only digits continue the
                            // number, so "2.5e-3" is read in full.
                            yytext += Convert.ToString((char)c);
                        }
                        else
                        {
                            yyunget((char)c);
                            return yyReturnTok(NUMBER);
                        }
                        break;

                    case _HEX:
                        if (c == EOS)
                        {
                            // A bare 0x at the end of input is an error rather than a number.
                            if (yytext.Equals("0x"))
                            {
                                yytext = "ERROR: Stream ended prematurely while scanning a hex number";
                                return yyReturnTok(SCAN_ERROR);
                            }
                            return yyReturnTok(NUMBER);
                        }
                        else if (myIsHexDigit((char)c))
                        {
                            yytext += Convert.ToString((char)c);
                        }
                        else
                        {
                            yyunget((char)c);
                            return yyReturnTok(NUMBER);
                        }
                        break;

                    case _IDENT:
                        if (c == EOS) return yyReturnTok(IDENT);
                        // Identifiers continue with letters, digits and underscores. yyReturnTok
                        // lowercases them, so "Max" and "max" produce the same text.
                        if (myIsAlpha((char)c) || myIsDigit((char)c) || c == '_')
                        {
                            yytext += Convert.ToString((char)c);
                        }
                        else
                        {
                            yyunget((char)c);
                            return yyReturnTok(IDENT);
                        }
                        break;

                    case _CCOMMENT:
                        if (c == EOS)
                        {
                            yytext = "ERROR: Stream ended prematurely while scanning comment";
                            return yyReturnTok(SCAN_ERROR);
                        }
                        else if (c == '*') state = _ENDCOMMENT;
                        break;

                    case _ENDCOMMENT:
                        if (c == EOS) return yyReturnTok(SCAN_ERROR);
                        else if (c == '/') state = _IDLE;
                        else if (c == '*') ;
                        else state = _CCOMMENT;
                        break;
				
					case _LINECOMMENT:
						if (c == EOS) return yyReturnTok(c);
						else if (c == '\n') state = _IDLE;
						break;

                    case _SPECIALCHAR:
                        if (c == EOS)
                        {
                            yytext = "ERROR: Stream ended prematurely while scanning a string-constant";
                            return yyReturnTok(c);
                        }
                        else
                        {
                            // After a backslash, the letters a, b, f, n, r, t and v in either case
                            // map to the control codes below. A digit is pushed back and read as a
                            // numeric escape by scanSpecialChar, and u starts a five-digit escape.
                            // Every other character, including quotes and backslash, stands for
                            // itself, so \q yields q.
                            switch (c)
                            {
                                default:
                                    if (myIsDigit((char)c))
                                    {
                                        yyunget((char)c);
                                        int retVal = scanSpecialChar(false);
                                        if (retVal == SCAN_ERROR)
                                            return yyReturnTok(retVal);
                                        else
                                            yytext += (char)retVal;
                                    }
                                    else
                                        yytext += Convert.ToString((char)c);
                                    break;

                                case 'A':
                                case 'a':
                                    yytext += (char)7;
                                    break;
                                case 'B':
                                case 'b':
                                    yytext += (char)8;
                                    break;
                                case 'F':
                                case 'f':
                                    yytext += (char)12;
                                    break;
                                case 'N':
                                case 'n':
                                    yytext += (char)10;
                                    break;
                                case 'R':
                                case 'r':
                                    yytext += (char)13;
                                    break;
                                case 'T':
                                case 't':
                                    yytext += (char)9;
                                    break;
                                case 'V':
                                case 'v':
                                    yytext += (char)11;
                                    break;
                                case '\'':
                                    yytext += (char)39;
                                    break;
                                case '"':
                                    yytext += (char)34;
                                    break;
                                case '\\':
                                    yytext += (char)92;
                                    break;
                                case 'u':
                                    int j = scanSpecialChar(true);
                                    if (j == SCAN_ERROR)
                                        return yyReturnTok(j);
                                    yytext += (char)j;
                                    break;
                            }
                            // Each escape consumes exactly one sequence, after which plain string
                            // scanning resumes.
                            state = _STRING;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Calls are ignored once MAX_UNGET_TOKEN replays are pending.
        /// </summary>
        public void yyungettok()
        {
            if (ungetTokCount < MAX_UNGET_TOKEN)
                ungetTokCount++;
        }

        /// <summary>
        /// Pushes a character back and moves the position back with it. A newline goes back one
        /// line and restores the column saved by yyinput. Any other character goes back one column,
        /// but never below 1.
        /// </summary>
        protected void yyunget(char c)
        {
            inputStack = inputStack + Convert.ToString((char) c);
            if (c == '\n') 
            {
                yylineno--;
                yycolno = yylastLineLength;
            }
            else 
            {
                if (yycolno > 1)
                    yycolno--;
            }
        }

        /// <summary>
        /// Pushed-back characters are taken before the reader. End of input gives EOS and a reader
        /// IOException gives SCAN_ERROR; neither one changes the position.
        /// </summary>
        public int yyinput()
        {
            int c;
            if (inputStack.Equals(""))
            {
                try
                {
                    c = inputStream.Read();
                }
                catch (System.IO.IOException)
                {
                    return SCAN_ERROR;
                }
                if (c == - 1)
                {
                    return EOS;
                }
            }
            else 
            {
                c = (char) inputStack[inputStack.Length - 1];
                inputStack = inputStack.Substring(0, (inputStack.Length - 1) - (0));
            }
            // The column is saved before the reset so that yyunget can restore it if this newline
            // is pushed back.
            if (c == '\n') 
            {
                this.yylastLineLength = yycolno;
                yylineno++;
                yycolno = 1;
            }
            else 
            {
                yycolno++;
            }
            return c;
        }

        /// <summary>
        /// Stores text, token code and start position in the history for replay by yyungettok.
        /// Identifiers are lowercased first, so both yytext and the stored copy hold the lowercase
        /// form.
        /// </summary>
        protected int yyReturnTok(int tok)
        {
            TokenInfo ti = new TokenInfo();
            ti._yytokenstartcolno = yytokenstartcolno;
            ti._yytokenstartlineno = yytokenstartlineno;
            if (tok == IDENT)
            {
                yytext = yytext.ToLower();
            }
            ti._yytext = yytext;
            ti._yytok = tok;
            lastTokens.Add(ti);
            return tok;
        }
        /// <summary>
        /// Reads the input up to the given character.
        /// </summary>
        /// <param name="endChar">Character at which reading stops</param>
        /// <returns>String up to, but not including endChar; null if the input ends before.</returns>
        public System.String skipTo(char endChar)
        {
            // Reads raw characters outside the token state machine, so quotes, comments and
            // escapes have no meaning here. The end character is consumed, and nothing is added to
            // the token history.
            StringBuilder s = new StringBuilder();
            for (; ; )
            {
                int c = yyinput();
                if (c == EOS)
                    return null;
                if (c == endChar)
                {
                    return s.ToString();
                }
                s.Append((char)c);
            }
        }

        /// <summary>
        /// Saved state of one returned token, which is everything yylex needs to replay it.
        /// </summary>
        private class TokenInfo
        {
            public String _yytext = "";
            public int _yytok;
            public int _yytokenstartcolno;
            public int _yytokenstartlineno;
        }
    }
}
