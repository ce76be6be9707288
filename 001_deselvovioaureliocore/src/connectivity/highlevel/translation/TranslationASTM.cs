/*
 * Escapes &, |, ^ and \ as &E&, &F&, &S& and &R& going from intern to extern. Going back, it
 * undoes those sequences and also turns &X followed by hex digits and & into the character with
 * that code. Both methods rewrite the StringBuilder in place and return a count.
 */
using System;
using System.Text;
using Scope = de.selvovio.aurelio.core.script.Scope;
using StringUtil = de.selvovio.aurelio.core.util.StringUtil;
using log4net;
using LocalizedErrorMessage = de.selvovio.aurelio.core.util.LocalizedErrorMessage;
using de.selvovio.aurelio.core.connectivity.highlevel;

namespace de.selvovio.aurelio.core.connectivity.highlevel.translation
{
	public class TranslationASTM : BaseTranslation
	{
		public TranslationASTM(TranslationContext context) : base(context)
		{
		}

		public TranslationASTM() : base()
		{
		}

		public override int translateInternToExtern(StringBuilder s, Scope scope)
		{
			int retVal = 0;
			// & must be escaped first; otherwise the & of sequences added by the later
			// replacements would be escaped again. Example: a|b becomes a&F&b.
			retVal += StringUtil.replace(s, "&", "&E&");
			retVal += StringUtil.replace(s, "|", "&F&");
			retVal += StringUtil.replace(s, "^", "&S&");
			retVal += StringUtil.replace(s, "\\", "&R&");

			return retVal;
		}

		public override int translateExternToIntern(StringBuilder s, Scope scope)
		{
			int retVal = 0;
			//Convert escape sequences and character codes in a single left-to-right pass ...
			int p = 0;
			int q;
			// Each pass finds the next & from p and pairs it with the following &; the text
			// between them selects the replacement.
			while ((p = s.ToString().IndexOf("&", p)) >= 0)
			{
				if ((q = s.ToString().IndexOf("&", (p + 1))) >= 0)
				{
					string subst = s.ToString().Substring(p + 1, q - p - 1);
					string repl = subst == "F" ? "|" : subst == "S" ? "^" : subst == "R" ? "\\" : subst == "E" ? "&" : null;
					if (repl == null && subst.StartsWith("X"))
					{
						subst = subst.Substring(1);
						try
						{
							int c = System.Convert.ToInt32(subst, 16);
							char newChar = (char) c;
							repl = newChar.ToString();
						}
						catch (Exception)
						{
							// An invalid code is logged and the sequence is left unchanged.
							log.Error(new LocalizedErrorMessage("AU-TA-E001", "TranslationASTM: invalid character code {0}. Cannot replace", new object[] { subst }));
						}
					}
					if (repl != null)
					{
						StringUtil.replace(s, p, q + 1, repl);
						retVal++;
						// Skips past the inserted text, so a restored & is not taken as the start
						// of a new sequence.
						p += repl.Length;
					}
					else
					{
						// An unknown sequence moves on by one, so its closing & can open the next
						// sequence. Example: x&&F& first pairs the & at 1 with the one at 2 (empty
						// name), then the & at 2 with the one at 4, giving x&|.
						p++;
					}
				}
				else
				{
					break;
				}
			}
		
			return retVal;
		}

	}
}
