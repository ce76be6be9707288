/*
 * Script function new creates an instance of the class described by its ClassInfo and wraps it in
 * an object proxy for scripts.
 */
using System;
using System.Collections.Generic;
using de.selvovio.aurelio.core.script.datatypes;
using de.selvovio.aurelio.core.script.proxy;
using de.selvovio.aurelio.core.util.reflection;

namespace de.selvovio.aurelio.core.script.functions {
	public class FunctionNew : Function {

		private ClassInfo classInfo;

		public FunctionNew(ClassInfo classInfo) : base("new", new FunctionSignature()) {
			this.classInfo = classInfo;
		}
		#region Function Members

		public override Value apply(IList<Value> args, Scope scope, Context context) {
			Object newInstance = classInfo.createNewInstance();
			// With a context, the new object is recorded as modified; a null context skips that
			// step, and the arguments are never read.
			if (context != null) {
				context.addModifiedObject(newInstance);
			}
			return new ValueObjectProxy(newInstance, null);
		}
		#endregion
	}
}
