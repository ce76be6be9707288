/*
 * Reads a text file into nested lists of values, using a list of separator strings where each
 * string is a set of characters and a later position in the list means a deeper level of nesting.
 * apply turns the separator list into delimiter sets, then reads the file one character at a time,
 * collecting text in an accumulator; on each separator character it opens or closes sublists and
 * stores the collected text through makeAndAddValue. When a list of key functions is given,
 * setKeys then walks the finished tree and keys each item with the function for its level.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Collections;

using de.selvovio.aurelio.core.script.datatypes;


namespace  de.selvovio.aurelio.core.script.functions
{
	/// <summary>
	/// implements the readlist function
	/// </summary>
	public class FunctionReadList :  Function
	{
		public FunctionReadList():base("readlist",new  FunctionSignature(
			new FunctionArgumentDescriptor("filename",typeof(ValueString), false),
			new FunctionArgumentDescriptor("separator",typeof(ValueCollection), false),
			new FunctionArgumentDescriptor("keyfunctions",typeof(ValueCollection), true)


			))
		{
		}

		/// <summary>
		/// Stores the text as a number when ValueNumeric.create accepts it and as a string
		/// otherwise; one value is added on every call, even for empty text.
		/// </summary>
		private Value makeAndAddValue(string s, ValueCollection res, Context pContext)
		{
			Value val = ValueNumeric.create(s, null);
			// if type not found, then create a value string
			if (val is ValueInvalid)
			{
				val = new ValueString(s);
			}
			res.add(val, null);
			return val;
		}

		/// <summary>
		/// Returns a new list whose items at this depth are keyed by the function at position
		/// level; nested collections are rebuilt recursively with level + 1, while items past the
		/// end of the function list get a null key and are copied without recursing.
		/// </summary>
		private Value setKeys(ValueCollection pList, int level, ValueCollection pFunctions, Scope pScope, Context pContext)
		{
			ValueCollection result = new ValueList();
			IEnumerator<ValueCollectionItem> iterator = pList.GetEnumerator();
			while (iterator.MoveNext())
			{
				ValueCollectionItem vli = iterator.Current;
				Value val = vli.getValue();
				Value function = null;
				if (level < pFunctions.getCount())
				{
					function = pFunctions.getValueAt(level);
					string key = "";
					// Entries in the function list that are not functions leave the key as an
					// empty string.
					if (function is Function)
					{
						IList<Value> fargs = new List<Value>();
						fargs.Add(val);
						Function f = (Function) function;
						Value Value = FunctionCall.functionApply(f, fargs, pScope, pContext);
						// An invalid key result stops all keying and is returned in place of the
						// list.
						if (Value is ValueInvalid)
						{
							return new ValueInvalid(null, ValueInvalid.SEV_ERROR, "ReadList: Function to generate list-keys returned: {1}", Value);
						}

						if (typeof(ValueString).IsAssignableFrom(Value.GetType()))
						{
							ValueString s = (ValueString) Value;
							key = s.getVal();
						}
						else
						{
							key = Value.ToString();
						}
					}

					if (val is ValueCollection)
					{
						ValueCollection subList = (ValueCollection) val;
						result.add(setKeys(subList, level + 1, pFunctions, pScope, pContext), key);
					}
					else
					{
						result.add(val, key);
					}
				}
				else
				{
					result.add(val, null);
				}
			}
			return result;
		}


		public override Value apply(IList<Value> args, Scope scope, Context context)
		{
			ValueString a0 = (ValueString) args[0];
			ValueCollection a1 = (ValueCollection) args[1];
			Value a2 = args[2];

			IList<string> delims = new List<string>();
			int cDelims = 0;

			// Aufsammeln der seps
			if (a1.getCount() <= 0)
			{
				return new ValueInvalid(null, ValueInvalid.SEV_ERROR, "readlist: List is empty");
			}
			cDelims = a1.getCount();
			for (int i = 0; i < cDelims; i++)
			{
				Value v = a1.getValueAt(i);
				// Only Accept Strings within the Separator-List
				if (!(v is ValueString))
				{
					return new ValueInvalid(null, ValueInvalid.SEV_ERROR, "readlist: List of separators must contain strings only");
				}
				ValueString s = (ValueString) v;
				delims.Add(s.getVal());
			}

			int currentDelim = 0;

			// aktuelle Liste
			ValueCollection currentList = new ValueList();

			Stack<ValueCollection> futureLists;
			string accumulator;

			StreamReader reader;
			try
			{
				reader = new StreamReader(a0.getVal());
			}
			catch (FileNotFoundException)
			{
				return new ValueInvalid(null, ValueInvalid.SEV_ERROR, "readlist: File {1} not found", a0);
			}

			try
			{
				// A "\r\n" pair is read as one '\n', and a lone '\r' is also turned into '\n', so
				// either line ending matches a '\n' separator; the same step follows each read
				// below.
				int _char = reader.Read();
				if (_char == '\r')
				{
					if (reader.Peek() == '\n')
					{
						_char = reader.Read();
					}
					else
					{
						_char = '\n';
					}
				}

				// Stack die noch nicht genutzten ValueLists behält
				futureLists = new Stack<ValueCollection>();
				accumulator = "";
				while (_char != - 1)
				{
					bool found = false;
					for (int i = 0; i < cDelims; i++)
					{
						string delim = delims[i];
						if (delim.IndexOf((char) _char) > - 1)
						{
							// A separator deeper than the current level opens one new sublist per
							// level, pushing each parent so it can be restored; with separators
							// "\n" and ",", the text "a,b\nc,d" yields [[a,b],[c,d]].
							if (currentDelim < i)
							{
								ValueCollection newList = null;
								for (int j = currentDelim; j < i; j++)
								{
									newList = new ValueList();
									currentList.add(newList, null);
									futureLists.Push(currentList);
									currentList = newList;
								}
							}
							// Wert schreiben
							makeAndAddValue(accumulator, currentList, context);
							// Acc leeren
							accumulator = "";

							// A shallower separator closes the deeper sublists by popping one
							// parent per level, after the pending value has gone into the deeper
							// list.
							if (currentDelim > i)
							{
								for (int j = currentDelim; j > i; j--)
								{
									currentList = futureLists.Pop();
									if (currentList == null)
									{
										return new ValueInvalid(null, ValueInvalid.SEV_ERROR, "readlist: Found End of List before begin");
									}
								}
							}
							found = true;
							currentDelim = i;
						}
					}
					if (!found)
					{
						accumulator += (char)_char;
					}
					_char = reader.Read();
					if (_char == '\r')
					{
						if (reader.Peek() == '\n')
						{
							_char = reader.Read();
						}
						else
						{
							_char = '\n';
						}
					}
				}
			}
			catch (IOException e)
			{
				return new ValueInvalid(null, ValueInvalid.SEV_ERROR, "readlist: error reading file:", e.ToString());
			}
			finally
			{
				try
				{
					reader.Close();
				}
				catch (IOException)
				{
					// egal..
				}
			}
			// last value
			makeAndAddValue(accumulator, currentList, context);
			// Popping to the bottom of the stack returns to the outermost list, whatever depth the
			// file ended at.
			while (futureLists.Count != 0)
			{
				currentList = futureLists.Pop();
			}

			// Without key functions the tree is returned as read, with null keys.
			if (a2 is ValueNull)
			{
				return currentList;
			}

			ValueCollection functionlist = (ValueCollection) a2;
			return setKeys(currentList, 0, functionlist, scope, context);
		}
	}

}
