using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace de.selvovio.aurelio.core.script.functions
{
	/// <summary>
	/// Executes the given executable with the given parameter
	/// </summary>
	public class FunctionExec : Function
	{
		public FunctionExec () : base ("exec", new FunctionSignature ("command", typeof (de.selvovio.aurelio.core.script.datatypes.ValueString)))
		{
		}
		
		public override Value apply(System.Collections.Generic.IList<Value> args, Scope scope, Context context)
		{
			var command = ((datatypes.ValueString) args[0]).getVal();
			int pos;
			
			// The exec function starts a Process.  It splits it's 
			// arguments by using the first whitespace character as the 
			// break between the executable and any parameters.  To
			// force removal of the surrounding quotes use \"
			
			if (command.StartsWith ("\"")) 
			{
				pos = command.IndexOf ('"', 1);
			}
			else
			{
				pos = command.IndexOf (' ', 1);
			}
			if (pos < 0)
				pos = command.Length;
			var cmd = command.Substring (0, pos);
			// Only the opening quote is removed; the closing quote is skipped by pos + 1 below.
			if (cmd.StartsWith ("\""))
				{
					cmd = cmd.Substring (1, cmd.Length - 1);
				}
			string commandparams;
			if (pos < command.Length)
			{
				commandparams = command.Substring (pos + 1);
			}
			else
			{
				commandparams = "";
			}
			
			Process p = new Process ();
			try
			{
				p.StartInfo.FileName = cmd;
				p.StartInfo.Arguments = commandparams;
				// UseShellExecute false runs the file directly, without shell file associations.
				p.StartInfo.UseShellExecute = false;
				p.Start ();
				// Blocks the script until the process exits; the exit code is ignored and success
				// always yields true.
				p.WaitForExit ();
			}
			catch (Exception e)
			{
				return new datatypes.ValueInvalid ("Exec: Error executing " + command
				                                   + ". Error description: '"
				                                   + e.ToString () + "'");
			}
			
			return new datatypes.ValueBoolean (true);
		}
	}
}
