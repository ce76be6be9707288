/*
 * Exposes one .NET method, bound to a fixed target object, as a script function. The constructor
 * builds the function signature from the method's parameter types, and each call converts the
 * script arguments to .NET objects, invokes the method by reflection and converts the result back
 * through ProxyUtil.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using de.selvovio.aurelio.core.script.datatypes;
using de.selvovio.aurelio.core.script.functions;

namespace de.selvovio.aurelio.core.script.proxy
{
	/// <summary>
	/// Proxy class to execute a method on an object.
	/// </summary>
	public class ObjectMethodProxy:Function
	{
		public ObjectMethodProxy(object _object_, MethodInfo method) : 
					base(method.Name, makeSignature(method))
		{
			this.method = method;
			this._object_ = _object_;
		}
		
		/// <summary>
		/// Problems come back as ValueInvalid rather than being thrown: a wrong argument count, or
		/// any exception raised while invoking the method, whose text is kept. A void method gives
		/// null from Invoke, which becomes ValueNull.
		/// </summary>
		public override Value apply(IList<Value> args, Scope scope, Context context)
		{
			ParameterInfo[] methodParameters = method.GetParameters();
			if (args.Count != methodParameters.Length)
			{
				return new ValueInvalid((Location) null, ValueInvalid.SEV_ERROR, "Wrong number of arguments");
			}
			
			object[] jargs = mapParameters(args, methodParameters);
			object result = null;
			try
			{
				result = method.Invoke(_object_, jargs);
			}
			catch (Exception e)
			{
				return new ValueInvalid((Location) null, ValueInvalid.SEV_ERROR, e.ToString());
			}
			return ProxyUtil.convertJavaObjectToValue(result);
		}
		
		
		/// <summary>
		/// Argument names are the method name plus the position, so a two-parameter Add gets Add-0
		/// and Add-1. Their types are the script value classes chosen by mapJavaClassToValueClass.
		/// </summary>
		private static FunctionSignature makeSignature(MethodInfo method)
		{
			ParameterInfo[] methodParameters = method.GetParameters();
			FunctionSignature fs = new FunctionSignature();
			for (int i = 0; i < methodParameters.Length; ++i)
			{
				Type c = ProxyUtil.mapJavaClassToValueClass(methodParameters[i].ParameterType);
				fs.addArgument(method.Name + "-" + i, c);
			}
			return fs;
		}
		
		/// <summary>
		/// Relies on apply having already checked that args and parameters have the same length.
		/// Each argument is converted toward its own parameter's declared type.
		/// </summary>
		private Object[] mapParameters(IList<Value> args,  ParameterInfo[] parameters)
		{
			Object[] jArgs = new Object[args.Count];
			for (int i = 0; i < args.Count; i++)
			{
				Value argument = args[i];
				jArgs[i] = ProxyUtil.convertValueToJavaObject(argument, parameters[i].ParameterType);
			}
			return jArgs;
		}

	    /// <summary>
	    /// The object_.
	    /// </summary>
	    private object _object_;
		
		/// <summary>
		/// The method.
		/// </summary>
		private MethodInfo method;
	}
}
