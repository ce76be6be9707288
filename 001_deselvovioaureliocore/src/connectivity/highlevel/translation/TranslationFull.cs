/*
 * Holds one fixed mapping between an internal and an external string, applied to the whole
 * StringBuilder value in either direction. Either side may be the Wildcard {.*}: as the source it
 * matches any input, and as the target it turns the translation off. Each method returns -1 after
 * a replacement and 0 otherwise.
 */
using System;
using System.Text;
using Scope = de.selvovio.aurelio.core.script.Scope;
using log4net;
using StringUtil = de.selvovio.aurelio.core.util.StringUtil;
using de.selvovio.aurelio.core.connectivity.highlevel;

namespace de.selvovio.aurelio.core.connectivity.highlevel.translation
{
	public class TranslationFull : BaseTranslation
	{
		public const string Wildcard = "{.*}";
		private string intern;
		private string _extern_;

		public TranslationFull(string intern, string _extern_, TranslationContext translationContext) : base(translationContext)
		{
			this.intern = intern;
			this._extern_ = _extern_;
		}

		public TranslationFull() : this("", "", TranslationContext.DEFAULT)
		{
		}

		public TranslationFull(string intern, string _extern_) : this(intern, _extern_, TranslationContext.DEFAULT)
		{
		}

		public override int translateExternToIntern(StringBuilder s, Scope scope)
		{
			// Matches when the whole text equals the external string or when the external side is
			// the wildcard. Example: with extern Y and intern Yes, input Y is handed to
			// StringUtil.replace with Yes and -1 is returned, while input N is left alone and 0 is
			// returned.
			if (s.ToString().Equals(_extern_) || _extern_.Equals(Wildcard))
			{
				// A wildcard target leaves the text untouched and reports no replacement.
				if (!intern.Equals(Wildcard))
				{
					StringUtil.replace(s, intern);
					if (log.IsDebugEnabled)
					{
						log.Debug("Translated(e->i): '" + _extern_ + "' into '" + intern + "'");
					}
					return - 1;
				}
			}
			return 0;
		}

		/// <summary>
		/// Mirrors translateExternToIntern with the roles of intern and extern swapped.
		/// </summary>
		public override int translateInternToExtern(StringBuilder s, Scope scope)
		{
			if (s.ToString().Equals(intern) || intern.Equals(Wildcard))
			{
				if (!_extern_.Equals(Wildcard))
				{
					StringUtil.replace(s, _extern_);
					if (log.IsDebugEnabled)
					{
						log.Debug("Translated(i->e): '" + intern + "' into '" + _extern_ + "'");
					}
					return - 1;
				}
			}
			return 0;
		}

		public string getIntern()
		{
			return intern;
		}
		public void setIntern(string intern)
		{
			this.intern = intern;
		}
		public string getExtern()
		{
			return _extern_;
		}
		public void setExtern(string _extern_)
		{
			this._extern_ = _extern_;
		}

		public string Extern
		{
			get { return getExtern();}
			set { setExtern(value);}
		}

		public string Intern
		{
			get { return getIntern();}
			set { setIntern(value);}
		}
	}
}
