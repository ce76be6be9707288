using System.Collections;
using System.Collections.Generic;


using de.selvovio.aurelio.core.script.datatypes;


namespace  de.selvovio.aurelio.core.script.functions
{
	/// <summary>
	/// container class for function argument signatures (FunctionArgumentDescriptor)
	/// </summary>
	public class FunctionSignature
	{

		private IList<FunctionArgumentDescriptor> functionArgumentDescriptors = new  List<FunctionArgumentDescriptor>();

		/// <summary>
		/// Uses the given list itself, so later calls to addArgument change the list the caller
		/// passed in.
		/// </summary>
		public FunctionSignature(List<FunctionArgumentDescriptor> v)
		{
			functionArgumentDescriptors = v;
		}

		public void addArgument(string name, System.Type clazz)
		{
			functionArgumentDescriptors.Add(new FunctionArgumentDescriptor(name, clazz));
		}

		/// <summary>
		/// an easy shortcut to create argument signatures for functions in simple cases </summary>
		/// <seealso cref= FunctionArgumentDescriptor </seealso>
		public FunctionSignature(string name1, System.Type class1, string name2, System.Type class2, string name3, System.Type class3)
		{
			functionArgumentDescriptors.Add(new FunctionArgumentDescriptor(name1, class1));
			functionArgumentDescriptors.Add(new FunctionArgumentDescriptor(name2, class2));
			functionArgumentDescriptors.Add(new FunctionArgumentDescriptor(name3, class3));
		}

		/// <summary>
		/// an easy shortcut to create argument signatures for functions in simple cases </summary>
		/// <seealso cref= FunctionArgumentDescriptor </seealso>
		public FunctionSignature(string name1, System.Type class1, string name2, System.Type class2)
		{
			functionArgumentDescriptors.Add(new FunctionArgumentDescriptor(name1, class1));
			functionArgumentDescriptors.Add(new FunctionArgumentDescriptor(name2, class2));
		}

		/// <summary>
		/// an easy shortcut to create argument signatures for functions in simple cases </summary>
		/// <seealso cref= FunctionArgumentDescriptor </seealso>
		public FunctionSignature(string name1, System.Type class1)
		{
			functionArgumentDescriptors.Add(new FunctionArgumentDescriptor(name1, class1));
		}
		public FunctionSignature()
		{
		}

		/// <summary>
		/// Keeps the descriptors in the given order; argument positions in apply follow this order.
		/// </summary>
		public FunctionSignature(params FunctionArgumentDescriptor[] descriptors)
		{

			for (int i = 0; i < descriptors.Length; i++)
			{
				functionArgumentDescriptors.Add(descriptors[i]);
			}
		}
		public IEnumerator<FunctionArgumentDescriptor> GetEnumerator()
		{
			return functionArgumentDescriptors.GetEnumerator();
		}

		public FunctionArgumentDescriptor at(int i)
		{
			return functionArgumentDescriptors[i];
		}
		public int size()
		{
			return functionArgumentDescriptors.Count;
		}
	}

}
