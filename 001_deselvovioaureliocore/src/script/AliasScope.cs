/*
 * A scope layer that answers names its subclass recognises as aliases and passes everything else
 * to the parent scope. getValue and setValue by name first ask resolveAlias. A non-null alias is
 * read or written through getAliasValue or setAliasValue; otherwise the call goes to the parent.
 * Access by a Value index is never checked for aliases.
 */
namespace de.selvovio.aurelio.core.script
{
    public abstract class AliasScope : Scope
    {
        public AliasScope(Scope parentScope)
        {
            this.parentScope = parentScope;
        }

        /// <summary>
        /// Receives every lookup that is not an alias; it can be replaced later through
        /// setParentScope or ParentScope.
        /// </summary>
        private Scope parentScope;

        public Scope getParentScope()
        {
            return parentScope;
        }

        public void setParentScope(Scope parentScope)
        {
            this.parentScope = parentScope;
        }

        public Value getValue(string name, Context context)
        {
            Alias alias = resolveAlias(name, context);
            if (alias != null)
            {
                return getAliasValue(alias, context);
            }
            return parentScope.getValue(name, context);
        }

        public Value getValue(Value index, Context context)
        {
            return parentScope.getValue(index, context);
        }

        public Value setValue(string name, Value val, Context context)
        {
            Alias alias = resolveAlias(name, context);
            if (alias != null)
            {
                return setAliasValue(alias, val, context);
            }
            return parentScope.setValue(name, val, context);
        }

        public Value setValue(Value index, Value val, Context context)
        {
            return parentScope.setValue(index, val, context);
        }

        public Scope ParentScope
        {
            get
            {
                return this.getParentScope();
            }
            set
            {
                this.setParentScope(value);
            }
        }

        protected abstract Alias resolveAlias(string name, Context context);
        protected abstract Value setAliasValue(Alias alias, Value val, Context context);
        protected abstract Value getAliasValue(Alias alias, Context context);

        public abstract AliasScope duplicate(Scope scope);
    }
}
