/*
 * Abstract base for translations, which rewrite a StringBuilder in place between intern and extern
 * form within a script Scope. It holds the TranslationContext and a log4net logger used by
 * subclasses; the parameterless constructor leaves the context null until it is set.
 */
using System.Text;
using log4net;
using de.selvovio.aurelio.core.script;

namespace de.selvovio.aurelio.core.connectivity.highlevel.translation {
	public abstract class BaseTranslation : Translation {

		/// <summary>
		/// This is an instance field, so setLog or the Log property can replace it for each object.
		/// </summary>
		protected ILog log = LogManager.GetLogger(typeof(BaseTranslation));

		private TranslationContext translationContext;

		public BaseTranslation(TranslationContext context) {
			this.translationContext = context;
		}

		public BaseTranslation() {
		}

	    public TranslationContext getTranslationContext() {
		    return translationContext;
	    }

	    public void setTranslationContext(TranslationContext context) {
		    translationContext = context;
	    }

	    public ILog getLog() {
		    return log;
	    }

	    public void setLog(ILog log) {
		    this.log = log;
	    }

	    /// <summary>
	    /// Gives the runtime class name, for example "TranslationInteger".
	    /// </summary>
	    public override string ToString() {
		    return GetType().Name;
	    }

		public ILog Log {
			get {
				return getLog();
			}
			set {
				setLog(value);
			}
		}

		public abstract int translateInternToExtern(StringBuilder s, Scope scope);

		public abstract int translateExternToIntern(StringBuilder s, Scope scope);

		public TranslationContext TranslationContext {
			get {
				return getTranslationContext();
			}
			set {
				setTranslationContext(value);
			}
		}
	}
}
