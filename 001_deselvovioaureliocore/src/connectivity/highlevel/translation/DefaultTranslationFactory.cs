/*
 * Maps a translation type name, compared ordinally and case-insensitively, to a new instance of
 * the matching Translation class; each call builds a fresh object, and an unmatched name throws.
 */
using System;

namespace de.selvovio.aurelio.core.connectivity.highlevel.translation
{
	public class DefaultTranslationFactory :  TranslationFactory
	{
		/// <summary>
		/// Names are checked in a fixed order and the first match returns, so "Full", "FULL" and
		/// "full" all yield a TranslationFull; a null name throws NullReferenceException at the
		/// first Equals call instead of reaching the final throw.
		/// </summary>
		public Translation createTranslation(System.String translationType)
		{
			if (translationType.Equals("full", StringComparison.OrdinalIgnoreCase))
			{
				var translationFull = new TranslationFull();
			
				return translationFull;
			}
			if (translationType.Equals("part", StringComparison.OrdinalIgnoreCase))
			{
				var translationPartial = new TranslationPartial();
			
				return translationPartial;
			}
			if (translationType.Equals("numeric", StringComparison.OrdinalIgnoreCase))
			{
				var translationNumeric = new TranslationNumeric();
			
				return translationNumeric;
			}
			if (translationType.Equals("integer", StringComparison.OrdinalIgnoreCase))
			{
				var translationInteger = new TranslationInteger();
			
				return translationInteger;
			}
			if (translationType.Equals("ASTM", StringComparison.OrdinalIgnoreCase))
			{
				var translationASTM = new TranslationASTM();

				return translationASTM;
			}
			if (translationType.Equals("validate", StringComparison.OrdinalIgnoreCase))
			{
				var translationValidation = new TranslationValidation();
			
				return translationValidation;
			}
			if (translationType.Equals("expr", StringComparison.OrdinalIgnoreCase))
			{
				var translationExpression = new TranslationExpression();
			
				return translationExpression;
			}
			
			// Reached for any name outside the seven accepted ones; the message carries the
			// rejected name.
			throw new System.Exception("Unknown translation type: " + translationType);
		}
	}
}
