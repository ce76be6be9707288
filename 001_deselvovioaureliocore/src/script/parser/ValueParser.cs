/*
 * Turns script text into a tree of Value objects by recursive descent over the tokens of a
 * Scanner, so nothing is evaluated here. Each operator, keyword form and call becomes a
 * FunctionCallStatic or FunctionCallDynamic node whose function object comes from
 * functionForOperator, or from FunctionInOperator for 'in'. Precedence follows the call chain,
 * from loosest to tightest: compound, expression, assignment, '&', xor, and/or, relations, sums,
 * products, '^', '.', subscript, 'in', call, literal. Errors are never thrown: every level returns
 * a ValueInvalid, and each caller checks for one and passes it straight up. Each level reads one
 * token ahead and pushes it back with yyungettok when it does not belong to it, and sourceName
 * holds per-parse state, so one instance parses one source at a time.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using de.selvovio.aurelio.core.script.datatypes;
using de.selvovio.aurelio.core.script.datatypes.valuemeasurement;
using de.selvovio.aurelio.core.script.functions;

namespace de.selvovio.aurelio.core.script.parser
{
	public class ValueParser
	{
		/// <summary>
		/// Name stamped into the Locations built while parsing; parse(Scanner, String) overwrites
		/// it on every call.
		/// </summary>
		protected String sourceName = "";
		
		/// <summary>
		/// Used only by scanInOperator, which treats 'in' as an operator only while this is not
		/// null; setting it to null turns the 'in' operator off.
		/// </summary>
		private UnitFactory unitFactory = new CompoundUnitFactory ();

		public UnitFactory getUnitFactory () {
			return this.unitFactory;
		}
	
		/**
		 * Set the 'unit factory' within the parser.
		 * 
		 * The unit factory itself is a factory for units such as
		 * the 'IN'-unit treatment in aurelio.
		 * 
		 */
		public void setUnitFactory (UnitFactory unitFactory) {
			this.unitFactory = unitFactory;
		}

		/// <summary>
		/// Property wrapper over the getter and setter pair, so both paths read and write the same
		/// field.
		/// </summary>
		public UnitFactory UnitFactory {
			get {
				return getUnitFactory ();
			}
			set {
				setUnitFactory (value);
			}
		}

		public ValueParser ()
		{
		}
	
		/// <summary>
		/// Convenience entry point: wraps the text in a new Scanner and reports locations under the
		/// source name "string".
		/// </summary>
		public Value parse (String s) {
		    Scanner scanner = new Scanner (s);
			return parse (scanner, "string");
		}

		/// <summary>
		/// Parses one whole source: a compound expression that must be followed by end of input,
		/// with any leftover token reported as a ValueInvalid instead of being ignored.
		/// </summary>
		public Value parse (Scanner scanner, String sourceName) 
		{
			// A null scanner yields an error value rather than an exception, matching how the
			// other parse errors are reported.
			if (scanner == null) {
				return new ValueInvalid(null, ValueInvalid.SEV_ERROR, "Error: Scanner is NULL");
			}
			
			// Must be set before scanning starts, because every scan method reads this field when
			// it builds a Location.
			this.sourceName = sourceName;
			Value value = this.scanCompound (scanner);
			if (value is ValueInvalid) {
				return value;
			}
			// scanCompound pushed back the token that stopped it, so this read sees that token
			// again; anything other than EOS here means trailing input.
			int token = scanner.yylex();
			if (token == Scanner.EOS) {
				return value;
			}
			if (token == Scanner.SCAN_ERROR) {
				return new ValueInvalid (new Location (sourceName, scanner.yylineno, scanner.yycolno, 0,0), 1, scanner.yytext);
			}
			String err = "Error: unexpected ";
			// Tokens with text are quoted by their text; single-character tokens are returned as
			// their character code, so the code itself is cast back to a char for the message, for
			// example ')' becomes "unexpected character ')'".
			if (token == Scanner.IDENT || token == Scanner.NUMBER || token == Scanner.STRING || token == Scanner.SPECIAL) {
				err += "token '";
				err += scanner.yytext;
			}
			else {
				err += "character '";
				err = err + (char)token;
			}
			err += "' after expression";
			Location location = new Location ("", scanner.yytokenstartlineno, scanner.yytokenstartcolno, scanner.yylineno, scanner.yycolno);
			return new ValueInvalid (location, 1, err);
		}

		/**
		 	CompoundStatement ::= Expression ; {Expression}
		*/
		protected Value scanCompound (Scanner scanner) 
		{
			// CompoundStatement ::= Expression { ';' Expression }. A lone expression is returned
			// unwrapped, and a ValueCompound is only created once a second expression appears. For
			// example, "a:=1; b:=2; c" gives a ValueCompound of three items, while "a" and "a;"
			// both give just a.
			Value value = scanExpression (scanner);
			if (value == null) {
				return new ValueInvalid (new Location (sourceName, scanner.yylineno, scanner.yycolno, 0, 0), 1, "Error: Expression expected");
			}
			if (value is ValueInvalid) {
				return value;
			}
			ValueCompound compound = null;
			bool done = false;
			do
			{
				// Any token other than EOS or ';' ends the sequence and is pushed back, so a
				// closing ')', ']', '}' or 'end' is left for the caller that opened it.
				int token = scanner.yylex();
				if (token == Scanner.EOS) {
					done = true;
				}
				else if (token == ';') {
					// Looks one token past the ';' so that "begin x; end" is accepted: the 'end'
					// is pushed back for the 'begin' branch of scanLiteral to consume, and the ';'
					// is dropped.
					scanner.yylex ();
					if (scanner.yytext.Equals ("end")) {
						scanner.yyungettok();
						return value;
					}
					scanner.yyungettok();
					Value val = scanExpression(scanner);
					// scanExpression returns null only at end of input, so a ';' just before EOS
					// ends the sequence without an error.
					if (val == null) {
						done = true; // attempt to accomodate trailing ';'
					}
					else {
						if (val is ValueInvalid) {
							return val;
						}
						// The first expression was scanned before the loop, so it becomes element
						// one of the compound at the moment the second expression arrives.
						if (compound == null) {
							compound = new ValueCompound();
							compound.add(value);
							value = compound;
						}
						compound.add(val);
					}
				}
				else {
					scanner.yyungettok();
					return value;
				}
			} while (!done);
			
			return value;
		}

		protected Value scanExpression (Scanner scanner) 
		{
			// Reads ahead only to spot end of input, which is reported as null rather than as an
			// error so each caller can choose its own message, and to report a scanner error with
			// the scanner's text.
			int token = scanner.yylex();
			if (token == Scanner.EOS) {
				return null;
			}
			if (token == Scanner.SCAN_ERROR) {
				return new ValueInvalid (new Location (sourceName, scanner.yylineno, scanner.yycolno, 0,0), 1, scanner.yytext);
			}
			// The token was only inspected, so it is pushed back for scanAssignment to read again.
			scanner.yyungettok();
			
			return scanAssignment (scanner);
		}
		
		protected Value scanAssignment (Scanner scanner) 
		{
			// Assignment ::= StrCat [ ':=' Assignment ]. The recursion on the right makes it
			// right-associative: "a := b := 3" becomes :=(a, :=(b, 3)).
			Value p1 = scanStrCat (scanner);
			if (p1 is ValueInvalid) {
				return p1;
			}
			scanner.yylex();
			
			// The left side is not checked to be an identifier here; any expression is passed as
			// the first argument of FunctionAssign.
			if (scanner.yytext.Equals (":=")) {
				Value p2 = scanAssignment (scanner);
				if (p2 is ValueInvalid) {
			    	return p2;
			    }
		    	IList<Value> p12 = new List<Value> ();
		    	p12.Add (p1);
		    	p12.Add (p2);
		    	// The end-only location at the current scanner position is joined with the left
		    	// operand's location, so the node spans from the start of p1 to the end of the
		    	// right side; the binary levels below build their spans the same way.
		    	Location loc2 = new Location (sourceName, 0, 0, scanner.yylineno, scanner.yycolno);
		    	Location loc = new Location (p1.getLocation(), loc2);
		    	return new FunctionCallStatic (functionForOperator (":="), p12, loc);
			} 
			else {
				scanner.yyungettok();
				return p1;
			}
		}
		
		/// <summary>
		/// Left-associative chain of '&amp;' (string concatenation): "a &amp; b &amp; c" becomes
		/// &amp;(&amp;(a, b), c). Each operand is parsed at the xor level, so '&amp;' binds more
		/// loosely than xor, and/or and all arithmetic.
		/// </summary>
		protected Value scanStrCat (Scanner scanner) 
		{
			Value val = scanXor (scanner);
			if (val is ValueInvalid) {
				return val;
			}
			bool done = false;
			Value p1 = val;

			while (!done) {
				
				int token = scanner.yylex ();
				
				// Single-character tokens come back as their character code, so '&' is compared as
				// a char here.
				if (token == '&') {
				    
				    IList<Value> parms = new List<Value> ();
				    parms.Add (p1);
				    val = scanXor (scanner);
				    if (val is ValueInvalid) {
				    	return val;
				    }	
				    parms.Add (val);
				    Location loc2 = new Location (sourceName, 0, 0, scanner.yylineno, scanner.yycolno);
				    p1 = new FunctionCallStatic (functionForOperator ("&"), parms, new Location (p1.getLocation(), loc2));
				}
			    else {
			    	scanner.yyungettok();
				    done = true;
			    }
			}
		
			return p1;
		}

		/// <summary>
		/// Left-associative chain of xor over and/or operands: "a xor b xor c" becomes xor(xor(a,
		/// b), c), mapped to FunctionBasicMath('X').
		/// </summary>
		protected Value scanXor (Scanner scanner) 
		{
			Value val = scanAndOr (scanner);
			if (val is ValueInvalid) {
				return val;
			}
			bool done = false;
			Value p1 = val;

			while (!done ) {
				
				scanner.yylex();
				
				// Matched by token text rather than token kind, unlike and/or, which also requires
				// an IDENT token.
				if (scanner.yytext.Equals ("xor")) {
				    IList<Value> parms = new List<Value> ();
				    parms.Add (p1);
				    val = scanAndOr (scanner);
				    if (val is ValueInvalid) {
				    	return val;
				    }
				    parms.Add (val);
				    Location loc2 = new Location (sourceName, 0, 0, scanner.yylineno, scanner.yycolno);
				    p1 = new FunctionCallStatic (functionForOperator ("xor"), parms, new Location (p1.getLocation(), loc2));
				}
			    else {
			    	scanner.yyungettok();
				    done = true;
			    }
			}
		
			return p1;
		}
		
		/*
		 * 'x AND y AND z ...' | 'x OR y OR z ...'
		 */
		protected Value scanAndOr (Scanner scanner) 
		{
			// Groups runs of the same operator into one n-ary call whose arguments sit in a
			// ValueList, and gives 'and' and 'or' equal precedence, grouped left to right. Traced
			// for "a and b and c or d": [a] starts an 'and' group, b is added, then 'or' closes
			// the group with c as and(a, b, c), which becomes the first element of a new 'or'
			// group, and d closes it as or(and(a, b, c), d). Likewise "a or b and c" gives
			// and(or(a, b), c).
			bool done = false;
			Value p1 = null;
			String oldOp = null;
			ValueList parms = null;
			
			while (!done) {
				Value val = scanRelation (scanner);
				if (val is ValueInvalid) {
					return val;
				}
				if (p1 == null) {
					p1 = val;
				}
				
				int token = scanner.yylex();
				String op = scanner.yytext;
				
				// Only an identifier token spelled exactly "and" or "or" counts as an operator
				// here.
				if (token == Scanner.IDENT && (op.Equals ("and") || op.Equals ("or") )) {
					// Same operator as the open group: the operand just scanned is appended and
					// the loop scans the next one without building a node yet.
					if (oldOp != null && oldOp.Equals (op)) {
						parms.add (val, null);
						continue;
					}
					else {
						// The operator changed: the operand is appended to the open group, that
						// group is closed into a call, and the call becomes the first argument of
						// a group for the new operator. On the first operator parms is still null,
						// and the group starts with p1 alone.
						if (parms != null) {
							parms.add (val, null);
							p1 = new FunctionCallStatic (functionForOperator (oldOp), parms, 
								new Location(p1.getLocation(), new Location (sourceName, 0, 0, scanner.yylineno, scanner.yycolno)));
						}
						oldOp = op;
						parms = new ValueList ();
						parms.add (p1, null);
						continue;
					}
				}
			    else {
			    	// End of the chain: a pending group gets its last operand and is closed; with
			    	// no operator seen, p1 is the single operand and is returned unchanged.
			    	if (parms != null) {
			    		parms.add (val, null);
						p1 = new FunctionCallStatic (functionForOperator (oldOp), parms, 
							new Location(p1.getLocation(), new Location (sourceName, 0, 0, scanner.yylineno, scanner.yycolno)));
			    	}
			    	scanner.yyungettok();
				    done = true;
			    }
			}
			return p1;
		}
		
		/// <summary>
		/// Left-associative relations =, &lt;, &lt;=, &gt;, &gt;=, !=, all at one level: "a &lt; b
		/// &lt; c" becomes &lt;(&lt;(a, b), c), so the second comparison receives the result of the
		/// first.
		/// </summary>
		protected Value scanRelation (Scanner scanner) 
		{
			Value val = scanSum (scanner);
			if (val is ValueInvalid) {
				return val;
			}
			bool done = false;
			Value p1 = val;

			while (!done ) {
				scanner.yylex();
				// Matched by token text, so these six spellings are the only relational operators;
				// each is mapped to a FunctionRelation constant by functionForOperator.
				if (scanner.yytext.Equals ("=") || scanner.yytext.Equals ("<") || scanner.yytext.Equals ("<=") || 
					scanner.yytext.Equals (">") || scanner.yytext.Equals (">=") || scanner.yytext.Equals ("!=")) {
				    string op = scanner.yytext;
				    IList<Value> parms = new List<Value> ();
				    parms.Add (p1);
				    val = scanSum (scanner);
				    if (val is ValueInvalid) {
				    	return val;
				    }
				    parms.Add (val);
				    Location loc2 = new Location (sourceName, 0, 0, scanner.yylineno, scanner.yycolno);
				    p1 = new FunctionCallStatic (functionForOperator(op), parms, new Location (p1.getLocation(), loc2));
				}
			    else {
			    	scanner.yyungettok();
				    done = true;
			    }
			}
			return p1;
		}

		/// <summary>
		/// Left-associative '+' and '-': "a - b - c" becomes -(-(a, b), c), so "10 - 4 - 3" gives
		/// the tree for 3, not 9.
		/// </summary>
		protected Value scanSum (Scanner scanner) 
		{
			Value val = scanProduct (scanner);
			if (val is ValueInvalid) {
				return val;
			}
			bool done = false;
			Value p1 = val;

			while (!done ) {
				int token = scanner.yylex();
				// The operator text is kept as well, since the function is looked up by that text.
				if (token == '+' || token == '-') {
				    string op = scanner.yytext;
				    IList<Value> parms = new List<Value> ();
				    parms.Add (p1);
				    val = scanProduct (scanner);
				    if (val is ValueInvalid) {
				    	return val;
				    }
				    parms.Add (val);
				    Location loc2 = new Location (sourceName, 0, 0, scanner.yylineno, scanner.yycolno);
				    p1 = new FunctionCallStatic (functionForOperator(op), parms, new Location (p1.getLocation(), loc2));
				}
			    else {
			    	scanner.yyungettok();
				    done = true;
			    }
			}
			return p1;
		}
	
		/// <summary>
		/// Left-associative '*', '/' and '%' over exponentiation operands: "a / b * c" becomes
		/// *(/(a, b), c).
		/// </summary>
		protected Value scanProduct (Scanner scanner) 
		{
			Value val = scanExponentiation (scanner);
			if (val is ValueInvalid) {
				return val;
			}
			bool done = false;
			Value p1 = val;

			while (!done ) {
				int token = scanner.yylex();
				if (token == '*' || token == '/' || token == '%') {
				    string op = scanner.yytext;
				    IList<Value> parms = new List<Value> ();
				    parms.Add (p1);
				    val = scanExponentiation (scanner);
				    if (val is ValueInvalid) {
				    	return val;
				    }
				    parms.Add (val);
				    Location loc2 = new Location (sourceName, 0, 0, scanner.yylineno, scanner.yycolno);
				    p1 = new FunctionCallStatic (functionForOperator (op), parms, new Location (p1.getLocation(), loc2));
				}
			    else {
			    	scanner.yyungettok();
				    done = true;
			    }
			}
			return p1;
		}
		
		/// <summary>
		/// '^' is also left-associative, because the loop folds each new operand onto the left:
		/// "2^3^2" becomes ^(^(2, 3), 2), not ^(2, ^(3, 2)).
		/// </summary>
		protected Value scanExponentiation (Scanner scanner) 
		{
			Value val = scanDot (scanner);
			if (val is ValueInvalid) {
				return val;
			}
			bool done = false;
			Value p1 = val;

			while (!done ) {
				int token = scanner.yylex();
				if (token == '^') {
				    IList<Value> parms = new List<Value> ();
				    parms.Add (p1);
				    val = scanDot (scanner);
				    if (val is ValueInvalid) {
				    	return val;
				    }
				    parms.Add (val);
				    Location loc2 = new Location (sourceName, 0, 0, scanner.yylineno, scanner.yycolno);
				    p1 = new FunctionCallStatic (functionForOperator ("^"), parms, new Location (p1.getLocation(), loc2));
				}
			    else {
			    	scanner.yyungettok();
				    done = true;
			    }
			}
			return p1;
		}		

		/**
		 * Dot-Operator
		 */
		protected Value scanDot (Scanner scanner) 
		{
			// Left-associative '.' over subscript operands: "a.b.c" becomes .(.(a, b), c), each
			// step mapped to FunctionDot. It binds tighter than '^' and looser than subscripts, so
			// "a.b[1]" becomes .(a, [](b, 1)).
			Value val = scanSubscript (scanner);
			if (val is ValueInvalid) {
				return val;
			}
			bool done = false;
			Value p1 = val;

			while (!done ) {
				int token = scanner.yylex();
				if (token == '.') {
				    IList<Value> parms = new List<Value> ();
				    parms.Add (p1);
				    val = scanSubscript (scanner);
				    if (val is ValueInvalid) {
				    	return val;
				    }
				    parms.Add (val);
				    Location loc2 = new Location (sourceName, 0, 0, scanner.yylineno, scanner.yycolno);
				    p1 = new FunctionCallStatic (functionForOperator ("."), parms, new Location (p1.getLocation(), loc2));
				}
			    else {
			    	scanner.yyungettok();
				    done = true;
			    }
			}
			return p1;
		}
		
		/// <summary>
		/// Handles one bracket group after an operand. Each comma-separated index adds one
		/// FunctionSubscript level, so "m[i, j]" becomes [](  [](m, i), j). Any later '[' is not
		/// read here and is left for the callers.
		/// </summary>
		protected Value scanSubscript (Scanner scanner) 
		{
			// Taken before the operand is scanned, from the start of the token the scanner last
			// read; every subscript node built below gets this same start and the position after
			// ']' as its end.
			Location startLocation = new Location (sourceName, scanner.yytokenstartlineno, scanner.yytokenstartcolno, 0, 0);
			Value val = scanInOperator (scanner);
			if (val is ValueInvalid) {
				return val;
			}
			
			// No '[' means no subscript: the token is pushed back and the operand is returned as
			// it is.
			int token = scanner.yylex ();
			if (token != '[') {
				scanner.yyungettok();
				return val;
			}
			IList<Value> indexes = new List<Value> ();
			
			bool done = false;
			while (!done) {
				// Each index is a full compound, so "a[i; j]" uses the ValueCompound of i and j as
				// one index.
				Value idx = scanCompound (scanner);
				if (idx is ValueInvalid) {
					return idx;
				}
				indexes.Add (idx);
				token = scanner.yylex ();
				if (token == ']') {
					done = true;
				} 
				else if (token != ',') {
					Location loc = new Location ("", scanner.yytokenstartlineno, scanner.yytokenstartcolno, scanner.yylineno, scanner.yycolno);
					return new ValueInvalid (loc, 1, "']' or ',' expected");
				}
			}
			Location loc2 = new Location (sourceName, 0, 0, scanner.yylineno, scanner.yycolno);
			
			// The nodes are built only after ']' is found, so an error inside the brackets leaves
			// no partial subscript nodes behind.
			foreach (Value idx in indexes) {
				IList<Value> parms = new List<Value> ();
				parms.Add (val);
				parms.Add (idx);
				val = new FunctionCallStatic (functionForOperator ("[]"), parms, new Location (startLocation, loc2));
			}
			
			return val;
		}
		
		/// <summary>
		/// Parses "x in y" with both sides at function-call level and builds a FunctionInOperator
		/// call that is given the current unitFactory. Only one 'in' is read, so "a in b in c"
		/// stops after b.
		/// </summary>
		protected Value scanInOperator (Scanner scanner) 
		{
		
			Value val = scanFncCall (scanner);
			if (val is ValueInvalid) {
				return val;
			}
			
			// Without a unit factory this returns before reading the next token, so the word 'in'
			// is left in the stream for the caller.
			if (unitFactory == null) {
				return val;
			}
				
			int token = scanner.yylex();
			// Compared by text, so the token kind of 'in' is not checked.
			if (scanner.yytext.Equals ("in")) { // Transformation index 'in' Image
				Value val2 = scanFncCall (scanner);
				if (val2 is ValueInvalid) {
					return val2;
				}
				Location loc = new Location (val.getLocation(), val2.getLocation());
			    IList<Value> parms = new List<Value> ();
		    	parms.Add (val);
		    	parms.Add (val2);
		    	return new FunctionCallStatic (new FunctionInOperator (unitFactory), parms, loc);				
			} 
			else {
				scanner.yyungettok();
				return val;
			}
		}
		
		/// <summary>
		/// A literal directly followed by '(' becomes a call of that literal; only one argument
		/// list is read per literal.
		/// </summary>
		protected Value scanFncCall (Scanner scanner) 
		{
			Value val = scanLiteral (scanner);
			if (val is ValueInvalid) {
				return val;
			}
			
			int token = scanner.yylex();
			
			if (token == '(') {
				return scanFncCallArgs (val, scanner);
			} else {
				scanner.yyungettok();
				return val;
			}
		}		

		/// <summary>
		/// Reads the comma-separated arguments after '(' up to ')', with "f()" giving an empty
		/// list. Any value can be called, since fnc is stored as the callee of a
		/// FunctionCallDynamic rather than resolved by name here.
		/// </summary>
		protected Value scanFncCallArgs (Value fnc, Scanner scanner) 
		{
		    IList<Value> args = new List<Value> ();
			bool done = false;

		    // Checks for an immediate ')' first so that an empty list is not parsed as a missing
		    // argument.
		    scanner.yylex();
		    if (scanner.yytext.Equals (")")) {
		    	done = true;
		    }
		    else {
			    scanner.yyungettok();
			}
			while (!done) {

				// Arguments are parsed at assignment level, not as compounds, so a ';' inside the
				// parentheses is reported as "')' or ',' expected".
				Value val = scanAssignment (scanner);
				if (val is ValueInvalid) {
					return val;
				}
				args.Add (val);
			    scanner.yylex();
				if (!scanner.yytext.Equals (",")) {
				    if (scanner.yytext.Equals (")")) {
				    	done = true;
				    }
				    else {
				    	return new ValueInvalid(new Location(sourceName, scanner.yylineno, scanner.yycolno, 0, 0), ValueInvalid.SEV_ERROR, "Error: ')' or ',' expected");
				    }
				}
			}
			Location loc2 = new Location (sourceName, 0, 0, scanner.yylineno, scanner.yycolno);

			Location loc = new Location (fnc.getLocation(), loc2);
			// An identifier spelled "static" is handled specially: "static(x)" becomes a
			// FunctionCallDynamic of FunctionIdentity over the arguments with its last flag set to
			// true, instead of a call of an identifier named static.
			if ((fnc is Identifier) && (fnc.ToString().Equals("static"))) {
				return new FunctionCallDynamic (new FunctionIdentity(), args, loc, true);
			}	
			return new FunctionCallDynamic (fnc, args, loc);
		}
		
		/// <summary>
		/// Parses the tightest-binding forms, chosen by the first token: unary '-' and '!',
		/// numbers, strings, keyword forms, identifiers, parentheses, bracketed names, list
		/// literals and '#' date/time literals. Virtual, so a subclass can change how a primary
		/// expression is read.
		/// </summary>
		protected virtual Value scanLiteral(Scanner scanner)
		{
			int token = scanner.yylex ();

			if (token == Scanner.EOS) {
				return new ValueInvalid (new Location (sourceName, scanner.yylineno, scanner.yycolno, 0, 0), 1, "unexpected end of file");
			}
			else if (token == Scanner.SCAN_ERROR) {
				return new ValueInvalid (new Location (sourceName, scanner.yylineno, scanner.yycolno, 0, 0), 1, scanner.yytext);
			}
			else if (token == '-') {
				// Unary minus applies only to the next literal, so "-2^2" becomes ^(uminus(2), 2)
				// and "-a.b" becomes .(uminus(a), b).
				Location loc1 = new Location (sourceName, scanner.yytokenstartlineno, scanner.yytokenstartcolno, 0, 0);
				Value val = scanLiteral (scanner); 
				if (val is ValueInvalid) {
					return val;
				}
				Location loc2 = new Location (sourceName, 0, 0, scanner.yylineno, scanner.yycolno);
				IList<Value> parms = new List<Value> ();
		    	parms.Add (val);
		    	return new FunctionCallStatic (functionForOperator ("uminus"), parms, new Location (loc1, loc2));
			} 
			else if (token == '!') {
				// '!' takes a whole dot-level operand, so "!a^b" becomes ^(not(a), b) and "!a.b"
				// becomes not(.(a, b)).
				Location loc1 = new Location (sourceName, scanner.yytokenstartlineno, scanner.yytokenstartcolno, 0, 0);
				Value val = scanDot(scanner);
				if (val is ValueInvalid) {
					return val;
				}
				Location loc2 = new Location (sourceName, 0, 0, scanner.yylineno, scanner.yycolno);
				IList<Value> parms = new List<Value> ();
				parms.Add (val);
				return new FunctionCallStatic (functionForOperator ("not"), parms, new Location (loc1, loc2));
			} 
			else if (token == Scanner.NUMBER) {
				// The end column is one less than the scanner column, so the span ends on the
				// token's last character rather than after it.
				Location loc = new Location (sourceName, scanner.yytokenstartlineno, scanner.yytokenstartcolno, scanner.yylineno, scanner.yycolno-1);
				return ValueNumeric.create (scanner.yytext, loc);
			} 
			else if (token == Scanner.STRING) {
				Location loc = new Location (sourceName, scanner.yytokenstartlineno, scanner.yytokenstartcolno, scanner.yylineno, scanner.yycolno-1);
				return new ValueString (scanner.yytext, loc);
			} 
			else if (token == Scanner.IDENT) {
				Location loc = new Location (sourceName, scanner.yytokenstartlineno, scanner.yytokenstartcolno, scanner.yylineno, scanner.yycolno-1);
				// "while cond do body" becomes a FunctionWhile call on (cond, body). Both parts
				// are full expressions, so a body of several statements needs begin...end or
				// parentheses.
				if (scanner.yytext.Equals ("while")) {
					Value cond = scanExpression (scanner);
					if (cond == null) {
						return new ValueInvalid (new Location (sourceName, scanner.yylineno, scanner.yycolno, 0, 0), 1, "While: condition expected");
					}
					if (cond is ValueInvalid) {
						return cond;
					}
					scanner.yylex();
					if (!scanner.yytext.Equals ("do")) {
						Location loc1 = new Location ("", scanner.yytokenstartlineno, scanner.yytokenstartcolno, scanner.yylineno, scanner.yycolno);
						return new ValueInvalid (loc1, 1, "Error in WHILE-Expression: 'DO' expected");
					}
					Value stm = scanExpression (scanner);
					if (stm == null) {
						return new ValueInvalid (new Location (sourceName, scanner.yylineno, scanner.yycolno, 0, 0), 1, "While: expression expected");
					}
					if (stm is ValueInvalid) {
						return stm;
					}
					IList<Value> parms = new List<Value> ();
					parms.Add (cond);
					parms.Add (stm);
					Location loc2 = new Location (sourceName, 0, 0, scanner.yylineno, scanner.yycolno);
					return new FunctionCallStatic (functionForOperator ("while"), parms, new Location (loc, loc2));
				} 
				else if (scanner.yytext.Equals ("if")) {
				    // "if cond then a [else b]" always yields three arguments; without an else
				    // branch the third is the false boolean (-1), the same value the keyword false
				    // produces.
				    Value cond= null;
				    Value stmThen = null;
				    Value stmElse = null;

					cond = scanExpression (scanner);
					if (cond == null) {
						return new ValueInvalid (new Location (sourceName, scanner.yylineno, scanner.yycolno, 0, 0), 1, "If: condition expected");
					}
					if (cond is ValueInvalid) {
						return cond;
					}
					scanner.yylex();
					if (!scanner.yytext.Equals ("then")) {
						Location loc1 = new Location ("", scanner.yytokenstartlineno, scanner.yytokenstartcolno, scanner.yylineno, scanner.yycolno);
						return new ValueInvalid (loc1, 1, "Error in IF-Expression: 'THEN' expected");
					}
					stmThen = scanExpression (scanner);
					if (stmThen == null) {
						return new ValueInvalid (new Location (sourceName, scanner.yylineno, scanner.yycolno, 0, 0), 1, "If: expression expected");
					}
					if (stmThen is ValueInvalid) {
						return stmThen;
					}
					scanner.yylex();
					if (scanner.yytext.Equals ("else")) {
						stmElse = scanExpression (scanner);
						if (stmElse == null) {
							return new ValueInvalid (new Location (sourceName, scanner.yylineno, scanner.yycolno, 0, 0), 1, "If: expression expected");
						}
						if (stmElse is ValueInvalid) {
							return stmElse;
						}
					}
					else {
						// The token after the then branch was not 'else', so it is pushed back for
						// the enclosing level.
						scanner.yyungettok();
						stmElse = new ValueBoolean (-1, new Location ("", scanner.yytokenstartlineno, scanner.yytokenstartcolno, 
							scanner.yylineno, scanner.yycolno));
					}
					IList<Value> parms = new List<Value> ();
					parms.Add (cond);
					parms.Add (stmThen);
					parms.Add (stmElse);
					Location loc2 = new Location (sourceName, 0, 0, scanner.yylineno, scanner.yycolno);
					return new FunctionCallStatic (functionForOperator ("if"), parms, new Location (loc, loc2));
				}
				else if (scanner.yytext.Equals ("foreach")) {
					// "foreach name in setup do body" gives FunctionForEach the loop variable as
					// an Identifier, then setup and body. The variable is read as a raw IDENT
					// token here, so the 'in' after it never reaches scanInOperator.
					token = scanner.yylex();
					if (token != Scanner.IDENT) {
						Location loc1 = new Location ("", scanner.yytokenstartlineno, scanner.yytokenstartcolno, scanner.yylineno, scanner.yycolno);
						return new ValueInvalid (loc1, 1, "Error in FOREACH-Expression: identifier expected");
					}
					Value varName = new Identifier(scanner.yytext, new Location (loc, loc));
					token = scanner.yylex();
					if (!scanner.yytext.Equals ("in")) {
						Location loc1 = new Location ("", scanner.yytokenstartlineno, scanner.yytokenstartcolno, scanner.yylineno, scanner.yycolno);
						return new ValueInvalid (loc1, 1, "Error in FOREACH-Expression: 'IN' expected");
					}
					Value setup = scanExpression (scanner);
					if (setup == null) {
						return new ValueInvalid (new Location (sourceName, scanner.yylineno, scanner.yycolno, 0, 0), 1, "FOREACH: expression expected");
					}
					if (setup is ValueInvalid) {
						return setup;
					}
					token = scanner.yylex();
					if (!scanner.yytext.Equals ("do")) {
						Location loc1 = new Location ("", scanner.yytokenstartlineno, scanner.yytokenstartcolno, scanner.yylineno, scanner.yycolno);
						return new ValueInvalid (loc1, 1, "Error in FOREACH-Expression: 'DO' expected");
					}
					Value stm = scanExpression (scanner);
					if (stm == null) {
						return new ValueInvalid (new Location (sourceName, scanner.yylineno, scanner.yycolno, 0, 0), 1, "FOREACH: expression expected");
					}
					if (stm is ValueInvalid) {
						return stm;
					}
					IList<Value> parms = new List<Value> ();
					parms.Add (varName);
					parms.Add (setup);
					parms.Add (stm);
					Location loc2 = new Location (sourceName, 0, 0, scanner.yylineno, scanner.yycolno);
					return new FunctionCallStatic (functionForOperator ("foreach"), parms, new Location (loc, loc2));
				}
				else if (scanner.yytext.Equals ("begin")) {
					// begin...end is a grouping form: the inner compound is returned directly with
					// no node of its own, so "begin a; b end" equals "(a; b)".
					Value val = scanCompound (scanner);
					if (val is ValueInvalid) {
				    	return val;
				    }
					scanner.yylex();
					if (!scanner.yytext.Equals ("end")) {
						Location loc1 = new Location ("", scanner.yytokenstartlineno, scanner.yytokenstartcolno, scanner.yylineno, scanner.yycolno);
						return new ValueInvalid (loc1, 1, "'END' expected");
					}
					return val;
				}
				
				else if (scanner.yytext.Equals ("true")) {
					// The three logic constants are encoded as 1 for true, -1 for false and 0 for
					// unknown.
					return new ValueBoolean (1, new Location ("", scanner.yytokenstartlineno, scanner.yytokenstartcolno, 
						scanner.yylineno, scanner.yycolno));
				}
				else if (scanner.yytext.Equals ("false")) {
					return new ValueBoolean (-1, new Location ("", scanner.yytokenstartlineno, scanner.yytokenstartcolno, 
						scanner.yylineno, scanner.yycolno));
				}
				else if (scanner.yytext.Equals ("unknown")) {
					return new ValueBoolean (0, new Location ("", scanner.yytokenstartlineno, scanner.yytokenstartcolno, 
						scanner.yylineno, scanner.yycolno));
				}
				else if (scanner.yytext.Equals ("function")) {
				    // "function name(args) body" does not define anything at parse time: it
				    // becomes FunctionAssign(Identifier(name), FunctionUser(signature, body)), so
				    // the name is bound when the assignment is evaluated, like name := value.
				    String name;
					token = scanner.yylex();
					if (token != Scanner.IDENT) {
						Location loc1 = new Location ("", scanner.yytokenstartlineno, scanner.yytokenstartcolno, scanner.yylineno, scanner.yycolno);
						return new ValueInvalid (loc1, 1, "Identifier expected");
					}
					Location loc2 = new Location (sourceName, scanner.yytokenstartlineno, scanner.yytokenstartcolno, scanner.yylineno, scanner.yycolno);
					name = scanner.yytext;
					token = scanner.yylex();
					if (token != '(' ) {
						Location loc1 = new Location ("", scanner.yytokenstartlineno, scanner.yytokenstartcolno, scanner.yylineno, scanner.yycolno);
						return new ValueInvalid (loc1, 1, "'(' expected");
					}
					// Each parameter is added in source order, with an optional ': type' that is
					// mapped to a Value subclass below.
					FunctionSignature signature = new FunctionSignature();
					bool done = false;
					do
					{
						token = scanner.yylex();

						if (token == ')' ) {
							done = true;
						}
						else {
							if (token != Scanner.IDENT) {
								Location loc1 = new Location (sourceName, scanner.yytokenstartlineno, scanner.yytokenstartcolno, scanner.yylineno, scanner.yycolno);
								return new ValueInvalid (loc1, 1, "Identifier expected");
							}
							String arg = scanner.yytext;
							token = scanner.yylex();
							// After the type name one more token is read, so the ')' or ',' check
							// after this branch sees the token that follows the type.
							if (token == ':' ) {
								token = scanner.yylex();
								if (token == Scanner.IDENT) {
									if (scanner.yytext.Equals("num") || scanner.yytext.Equals ("numeric")) {
										signature.addArgument (arg, typeof (ValueNumeric));
									}
									else if (scanner.yytext.Equals("boolean")) {
										signature.addArgument (arg, typeof (ValueBoolean));
									}
									else if (scanner.yytext.Equals("string")) {
										signature.addArgument (arg, typeof (ValueString));
									}
									else if (scanner.yytext.Equals("fnc") || scanner.yytext.Equals ("function")) {
										signature.addArgument (arg, typeof (Function));
									}
									else if (scanner.yytext.Equals("any")) {
										signature.addArgument (arg, typeof (Value));
									}
									else if (scanner.yytext.Equals("list")) {
										signature.addArgument (arg, typeof (ValueCollection));
									}
									else if (scanner.yytext.Equals("datetime")) {
										signature.addArgument (arg, typeof (ValueDateTime));
									}
									else if (scanner.yytext.Equals("scalar")) {
										signature.addArgument (arg, typeof (ValueScalar));
									}
									else if (scanner.yytext.Equals("lazy")) {
										// 'lazy' is stored with a null type, unlike 'any', which
										// stores typeof(Value).
										signature.addArgument (arg, null);
									}
									else {
										Location loc1 = new Location ("", scanner.yytokenstartlineno, scanner.yytokenstartcolno, scanner.yylineno, scanner.yycolno);
										return new ValueInvalid (loc1, 1, "Unknown type {1}", scanner.yytext);
									}
								}
								else {
									Location loc1 = new Location ("", scanner.yytokenstartlineno, scanner.yytokenstartcolno, scanner.yylineno, scanner.yycolno);
									return new ValueInvalid (loc1, 1, "Type specifier expected");
								}
								token = scanner.yylex();
							} 
							else {
								// A parameter without ': type' accepts any Value, the same as ':
								// any'.
								signature.addArgument (arg, typeof (Value));
							}
							if (token == ')' ) {
								done = true;
							} 
							else if (token != ',' ) {
								Location loc1 = new Location ("", scanner.yytokenstartlineno, scanner.yytokenstartcolno, scanner.yylineno, scanner.yycolno);
								return new ValueInvalid (loc1, 1, "')' or ',' expected");
							}
						}
					} while (!done);
					// The body is one expression; several statements need begin...end or
					// parentheses.
					Value body = scanExpression (scanner);
					if (body == null) {
						return new ValueInvalid (new Location (sourceName, scanner.yylineno, scanner.yycolno, 0, 0), 1, "User defined Function: expression expected");
					}
					if (body is ValueInvalid) {
						return body;
					}
					IList<Value> parms = new List<Value> ();
					parms.Add (new Identifier (name, new Location (loc2, loc2)));
					parms.Add (new FunctionUser (signature, body));
					Location loc3 = new Location (sourceName, 0, 0, scanner.yylineno, scanner.yycolno);
					return new FunctionCallStatic (new FunctionAssign (), parms, new Location (loc, loc3));
				}
				else if (scanner.yytext.Equals ("any") || scanner.yytext.Equals ("all")) {
					// "any x", "all x" and "any A of B" build calls with two arguments. For "any A
					// of B" the order is swapped to (B, A); without 'of' the second argument is a
					// ValueNull. Only 'any' checks for 'of', so after 'all' the word is pushed
					// back.
					String fnc = scanner.yytext;
					Location startLoc = new Location (sourceName, scanner.yytokenstartlineno, scanner.yytokenstartcolno, 0, 0);
					Value expr1 = scanDot (scanner);
					Value expr2 = null;
					if (expr1 is ValueInvalid) {
						return expr1;
					}
					int tok = scanner.yylex();
					if (fnc.Equals ("any") && tok == Scanner.IDENT && scanner.yytext.Equals ("of")) {
						expr2 = expr1;
						expr1 = scanDot (scanner);
						if (expr1 is ValueInvalid) {
							return expr1;
						}
					}else {
						scanner.yyungettok();
						expr2 = new ValueNull();
					}
					Location loc2 = new Location (sourceName, 0, 0, scanner.yylineno, scanner.yycolno);
					IList<Value> parms = new List<Value> ();
					parms.Add (expr1);
					parms.Add (expr2);
					return new FunctionCallStatic (functionForOperator (fnc), parms, new Location (startLoc, loc2));
				}
				else {
					// Every other identifier goes through makeNewIdentifier, so a subclass can
					// supply its own identifier type.
					return makeNewIdentifier (scanner.yytext, new Location (loc, loc));
				}
			}
			else if (token == '(') {
				// Parentheses hold a full compound, so "(a; b)" yields a ValueCompound and "(x)"
				// just x.
				Value val = scanCompound (scanner);
				if (val is ValueInvalid) {
					return val;
				}
				token = scanner.yylex();
				if (token != ')') {
					Location loc1 = new Location (sourceName, scanner.yytokenstartlineno, scanner.yytokenstartcolno, scanner.yylineno, scanner.yycolno);
					return new ValueInvalid (loc1, 1, "')' expected");
				}
				return val;
			}
			else if (token == '[') {
				Location loc1 = new Location (sourceName, scanner.yytokenstartlineno, scanner.yytokenstartcolno, scanner.yylineno, scanner.yycolno);
				// The scanner skips ahead to the next ']', and the raw text in between becomes one
				// bracketed identifier, trimmed and lowercased: "[ Total Sum ]" becomes the
				// identifier "[total sum]". A null result means no ']' was found.
				String name = scanner.skipTo (']');
				if (name == null) {
					return new ValueInvalid (loc1, 1, "']' expected");
				}
				else {
					return new Identifier ("[" + name.Trim().ToLower() + "]", new Location (loc1, loc1));
				}
			}
			else if (token == '{') {
				Location loc1 = new Location ("", scanner.yytokenstartlineno, scanner.yytokenstartcolno, 0, 0);
				// List literal "{e1, e2, ...}" with optional "key => value" entries; "{}" gives an
				// empty list. For example {"a" => 1, 2} adds 1 under key "a" and 2 with a null
				// key.
				ValueList list = new ValueList (loc1, false);
				bool done = false;
				do {
					token = scanner.yylex ();
					if (token == '}' ) {
						done = true;
					}
					else {
						scanner.yyungettok ();
						Value val = scanCompound (scanner);
						if (val is ValueInvalid) {
							return val;
						}
						token = scanner.yylex(); // Collection keys
						String key = null;
						// The key is the string's content when the left side is a ValueString, and
						// its ToString() text otherwise; the value after '=>' is a full compound.
						if (scanner.yytext.Equals ("=>")) {
							if (val is ValueString) {
								ValueString tVal = (ValueString) val;
								key = tVal.getVal ();
							} 
							else {
								key = val.ToString ();
							}
							val = scanCompound (scanner);
							if (val is ValueInvalid) {
								return val;
							}
							token = scanner.yylex ();
						}
						list.add (val, key);
						if (token == '}' ) {
							done = true;
						} 
						else if (token != ',' ) {
							return new ValueInvalid(new Location (sourceName, scanner.yylineno, scanner.yycolno, 0, 0), ValueInvalid.SEV_ERROR, "'}' or ',' expected");
						}
					}
				} while (!done);
				
				return list;
			}
			else if (token == '#') {
				// Collects token text up to the closing '#', starting with the opening '#', and
				// hands the result to ValueDateTime.create. End of input before the closing '#' is
				// an error.
				Location start = getCurrentLocation (scanner);
				StringBuilder dateExpr = new StringBuilder ("#");
				int lastToken = 0;
				do {
					token = scanner.yylex ();
					if (token == Scanner.EOS) {
						return new ValueInvalid (new Location (getCurrentLocation (scanner), null), 1, "'#' expected");
					}
					// Two number tokens in a row would run together without a separator, so a
					// space is put between them: "#1 2#" stays "#1 2#" and not "#12#".
					if (token == Scanner.NUMBER && lastToken == Scanner.NUMBER) {
						dateExpr.Append (' ');
					}
					dateExpr.Append (scanner.yytext);
					lastToken =  token;
				} 
			    while (token != '#');
				// create returns a general Value, and any result that is not a ValueDateTime is
				// reported as an invalid date/time. The location is attached only after the value
				// is accepted.
				Value dateTime = ValueDateTime.create (dateExpr.ToString (), null);
				if (!(dateTime is ValueDateTime)) {
					return new ValueInvalid (new Location (getCurrentLocation (scanner), null), 1, "{1} is not a valid date/time", dateExpr);
				}
				dateTime.setLocation (new Location (start, getCurrentLocation (scanner)));
				return dateTime;
			} else {
				return new ValueInvalid(getCurrentLocation (scanner), ValueInvalid.SEV_ERROR, "unexpected token {1}", scanner.yytext);
			}
		} 

	    /// <summary>
	    /// Hook for scanLiteral's default identifier case; subclasses override it to return another
	    /// Value for a name.
	    /// </summary>
	    protected virtual Value makeNewIdentifier(String yytext, Location location) {
	        return new Identifier(yytext, location);
	    }
	
	    /** Convert operator to function.
	     * @param op operator
	     * @return corresponding function
	     */
	    protected Function functionForOperator(String op) {
	        // Maps operator text to a new function object on every call, so nodes never share
	        // function instances. Any text not listed, including a null-operator case, falls
	        // through to FunctionIdentity.
	        if (op.Equals(":=")) {
	            return new FunctionAssign();
	        } else if (op.Equals("&")) {
	            return new FunctionStringCat();
	        } else if (op.Equals("xor")) {
	            return new FunctionBasicMath('X');
	        } else if (op.Equals("and")) {
	            return new FunctionAndOr('A');
	        } else if (op.Equals("or")) {
	            return new FunctionAndOr('O');
	        } else if (op.Equals("<")) {
	            return new FunctionRelation(FunctionRelation.SMALLER);
	        } else if (op.Equals(">")) {
	            return new FunctionRelation(FunctionRelation.GREATER);
	        } else if (op.Equals(">=")) {
	            return new FunctionRelation(FunctionRelation.GREATER_EQUAL);
	        } else if (op.Equals("<=")) {
	            return new FunctionRelation(FunctionRelation.SMALLER_EQUAL);
	        } else if (op.Equals("=")) {
	            return new FunctionRelation(FunctionRelation.EQUAL);
	        } else if (op.Equals("!=")) {
	            return new FunctionRelation(FunctionRelation.NOT_EQUAL);
	        } else if (op.Equals("+")) {
	            return new FunctionBasicMath('+');
	        } else if (op.Equals("-")) {
	            return new FunctionBasicMath('-');
	        } else if (op.Equals("*")) {
	            return new FunctionBasicMath('*');
	        } else if (op.Equals("/")) {
	            return new FunctionBasicMath('/');
	        } else if (op.Equals("%")) {
	            return new FunctionBasicMath('%');
	        } else if (op.Equals("^")) {
	            return new FunctionBasicMath('^');
	        } else if (op.Equals(".")) {
	            return new FunctionDot();
	        } else if (op.Equals("[]")) {
	            return new FunctionSubscript();
	        } else if (op.Equals("while")) {
	            return new FunctionWhile();
	        } else if (op.Equals("if")) {
	            return new FunctionIf();
	        } else if (op.Equals("not")) {
	            return new FunctionNot();
	        } else if (op.Equals("uminus")) {
	            return new FunctionUnaryMath(FunctionUnaryMath.FunctionMinus);
	        } else if (op.Equals("foreach")) {
	            return new FunctionForEach();
	        } else if (op.Equals("any")) {
	            return new FunctionAny();
	        } else if (op.Equals("all")) {
	            return new FunctionAll();
	        } else {
	            return new FunctionIdentity();
	        }
	    }
	    
	    /// <summary>
	    /// Location at the scanner's current line and column with the end fields left at zero, used
	    /// for errors and as the start of date/time literals.
	    /// </summary>
	    protected  Location getCurrentLocation(Scanner scanner) {
	        return new Location (sourceName, scanner.yylineno, scanner.yycolno, 0, 0);
	    }
	}
}
