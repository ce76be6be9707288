/*
 * Resolves a script name by first looking for a class called nameSpace + "." + name in
 * ClassInfoCache and, if one is found, returning a proxy made by the configured factory. Every
 * other lookup and every assignment is passed to the parent scope. The default factory wraps the
 * class in ValueClassInfoProxy, which exposes the class's new function. The one-argument
 * constructor uses VariableScopeRoot.rootScope as the parent.
 */
using System;
using de.selvovio.aurelio.core.script.datatypes;
using de.selvovio.aurelio.core.script.functions;
using de.selvovio.aurelio.core.util.reflection;

namespace de.selvovio.aurelio.core.script.proxy {
	/**
	 * A Scope to make ClassInfo Objects visible
	 */
	public class ClassInfoScope : Scope {

		/// <summary>
		/// Receives every lookup that misses the class cache and every assignment, so it must not
		/// be null.
		/// </summary>
		private Scope parent;
		private readonly String nameSpace;
		/// <summary>
		/// Replaceable through the three-argument constructor or the setter, which changes how
		/// found classes are wrapped.
		/// </summary>
		private ValueClassInfoProxyFactory valueClassInfoProxyFactory = new DefaultClassInfoProxyFactory();

		public ClassInfoScope(String nameSpace) {
			this.parent = VariableScopeRoot.rootScope;
			this.nameSpace = nameSpace;
		}

		public ClassInfoScope(Scope parent, String nameSpace) {
			this.parent = parent;
			this.nameSpace = nameSpace;
		}

		public ClassInfoScope(Scope parent, ValueClassInfoProxyFactory valueClassInfoProxyFactory, String nameSpace) {
			this.parent = parent;
			this.valueClassInfoProxyFactory = valueClassInfoProxyFactory;
			this.nameSpace = nameSpace;
		}

		public ValueClassInfoProxyFactory getValueClassInfoProxyFactory() {
			return valueClassInfoProxyFactory;
		}

		public void setValueClassInfoProxyFactory(ValueClassInfoProxyFactory valueClassInfoProxyFactory) {
			this.valueClassInfoProxyFactory = valueClassInfoProxyFactory;
		}
		#region Scope Members

		public Value getValue(string name, Context context) {
			// E.g. with nameSpace "app.model" and name "Customer", the key is
			// "app.model.Customer"; a class found there hides a parent variable of the same name.
			ClassInfo classInfo = ClassInfoCache.getClassInfoByName(nameSpace + "." + name);
			if (null != classInfo) {
				return valueClassInfoProxyFactory.makeValueClassInfoProxy(classInfo);
			}
			return parent.getValue(name, context);
		}

		/// <summary>
		/// Indexed lookups never consult the class cache.
		/// </summary>
		public Value getValue(Value index, Context context) {
			return parent.getValue(index, context);
		}

		/// <summary>
		/// Assignments go only to the parent, so a name that matches a class still reads back as
		/// the class proxy rather than the value assigned.
		/// </summary>
		public Value setValue(String name, Value val, Context context) {
			return parent.setValue(name, val, context);
		}

		public Value setValue(Value index, Value val, Context context) {
			return parent.setValue(index, val, context);
		}
		#endregion
		public ValueClassInfoProxyFactory ValueClassInfoProxyFactory {
			get { return this.getValueClassInfoProxyFactory(); }
			set { this.setValueClassInfoProxyFactory(value); }
		}


		private class DefaultClassInfoProxyFactory : ValueClassInfoProxyFactory {
			#region ValueClassInfoProxyFactory Members

			public Value makeValueClassInfoProxy(ClassInfo classInfo) {
				return new ValueClassInfoProxy(classInfo);
			}
			#endregion
		}

	}
}
