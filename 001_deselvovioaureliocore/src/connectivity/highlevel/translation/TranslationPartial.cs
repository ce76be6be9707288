using de.selvovio.aurelio.core.script;
using de.selvovio.aurelio.core.util;

namespace de.selvovio.aurelio.core.connectivity.highlevel.translation
{
	/// <summary> Translation of partial strings. Used eg. for translation of NewLine 
	/// characters etc.</summary>
	
	public class TranslationPartial:BaseTranslation
	{
		/// <summary>
		/// The two strings are swapped in place in either direction; with both empty by default no
		/// replacement text is defined.
		/// </summary>
		private string intern;
		private string _extern_;

		public TranslationPartial(string intern, string _extern_, TranslationContext translationContext):base(translationContext)
		{
			this.intern = intern;
			this._extern_ = _extern_;
		}
		public TranslationPartial():this("", "", TranslationContext.DEFAULT)
		{
		}
		public TranslationPartial(string intern, string _extern_):this(intern, _extern_, TranslationContext.DEFAULT)
		{
		}
		
		public override int translateExternToIntern(System.Text.StringBuilder s, Scope scope)
		{
			// Extern to intern replaces every occurrence of the extern string with the intern
			// string; the return value comes from StringUtil.replace.
			return StringUtil.replace(s, _extern_, intern);
		}
		
		/// <summary> Modifies a StringBuilder according to rules of class
		/// 
		/// </summary>
		/// <param name="s">The string to modify
		/// </param>
		/// <returns> If the StringBuilder gets modified, 1, else 0
		/// 
		/// </returns>
		public override int translateInternToExtern(System.Text.StringBuilder s, Scope scope)
		{
			// The reverse of translateExternToIntern, so applying both directions restores text
			// only if neither string occurs inside the other's replacement.
			return StringUtil.replace(s, intern, _extern_);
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
            get { return getExtern(); }
            set { setExtern(value); }
        }
        public string Intern
        {
            get { return getIntern(); }
            set { setIntern(value); }
        }
	}
}
