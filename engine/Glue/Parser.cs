/*
 * Compiles an arithmetic expression string into IL, building a dynamic type whose Calculate method
 * evaluates it. expression, term and factor form a recursive-descent parser that reads one
 * lookahead character and emits IL as it goes, so each rule leaves its value on the evaluation
 * stack. Each generator consumes its operator with match, parses the right operand and then emits
 * the operator. Parse must run before SetVar, SetSample or Calculate, because those reflect onto
 * the instance Parse creates. The emitted type holds a 255-slot double array for t, x, y and z and
 * a Hashtable read by i(n).
 */
using System;
using System.Reflection;
using System.Reflection.Emit;

namespace Talnetec.Glue
{
	public sealed class Parser
	{
		/*

		  <expression> ::= <term> [<addop> <term>]*
		  <term> ::= <factor> [<mulop> factor]*
		  <factor> ::= <number> | (<expression>)

        
		*/
		
		public string Original;

		private char[] toParse;
		/// <summary>
		/// readChar sets this to (char)0 after the last character, and the loops and factor read
		/// that as end of input.
		/// </summary>
		private char look; // lookahead character
		private int stringIndex;
		/// <summary>
		/// The instance and Type of the emitted class, assigned at the end of Parse and null until
		/// then.
		/// </summary>
		private object	parse;
		private Type	parseType;

		public static System.Collections.Hashtable EventChannels = 
			new System.Collections.Hashtable ();


		// -------------------------------------------------------
		// IL stuff
		// -------------------------------------------------------
		
		public Parser()
		{
		}

		public Parser(string value) : this()
		{
			// Compiles at once, so a malformed expression throws from the constructor.
			Parse(value);            
		}

		// -------------------
		// match
		// -------------------
		
		private static bool isMulop (char v)
		{
			// Only term tests mulops, so they bind tighter than addops: "1+2*3" evaluates to 7.
			return v == '*' || v == '/' || v == '%';
		}

		private static bool isAddop (char v)
		{
			return v == '-' || v == '+';
		}
		
		// -------------------
		// Generators
		// -------------------
		
		private void mul()
		{
			// The left operand is already on the stack, and factor pushes the right one. The while
			// loop in term makes chains left-associative: "8/2/2" gives (8/2)/2 = 2.
			match('*');
			factor();
			myIL.Emit(OpCodes.Mul);
		}

		private void mod()
		{
			match('%');
			factor();
			myIL.Emit(OpCodes.Rem);
		}

		private void div()
		{
			match('/');
			factor();
			myIL.Emit(OpCodes.Div);
		}

		private void add ()
		{
			// The right operand is a whole term, so "1+2*3" emits the multiplication before Add.
			match('+');
			term();
			myIL.Emit(OpCodes.Add);
		}

		private void sub()
		{
			// expression loops, so "5-2-1" emits (5-2)-1 = 2.
			match('-');
			term();
			myIL.Emit(OpCodes.Sub);
		}
				
		/// <summary>
		/// Throws when the lookahead differs from the character expected, and otherwise advances.
		/// It can only return true.
		/// </summary>
		private bool match(char a)
		{
			if(look != a)
			{
				throw new Exception("parse error : " + a + " expected");
			}
			readChar();
			return true;
		}

		// -------------------------------------------------------
		// Interface
		// -------------------------------------------------------

		public void SetVar (int index, double a)
		{
			// Writes variables[index] on the emitted instance. The map is 0 for t, 1 for x, 2 for
			// y and 3 for z. Indices 0 to 254 exist.
			parseType.InvokeMember("setVar",
			               BindingFlags.InvokeMethod,null,parse,
			               new object [2]{
				index,a
			});
		}

		public void SetSample (System.Collections.Hashtable a)
		{
			foreach (object item in a) {
			}
			// The emitted field keeps the table reference, so i(n) reads its entries as they are
			// when Calculate runs.
			parseType.InvokeMember("setSample",
			               BindingFlags.InvokeMethod,null,parse,
			               new object [1]{
				a
			});
		}

		/// <summary>
		/// Collects digits and dots after an optional leading '-'. "-2.5" gives sgn -1 and x "2.5",
		/// and emits the constant -2.5. Double.Parse uses the current culture, and it throws when
		/// no digits were read, as with "-x".
		/// </summary>
		private void readNumber()
		{
			string x = "";
			double sgn = 1.0;

			if(look=='-')
			{
				sgn = -1.0;
				readChar();
			}
			
			while((Char.IsNumber(look) || look=='.') && look!=0)
			{
				x += look;
				readChar();
			}
	
		 	myIL.Emit(OpCodes.Ldc_R8,sgn*Double.Parse(x));

		}
		
		/// <summary>
		/// Takes no sign. A dot is collected but makes int.Parse throw.
		/// </summary>
		private void readNumberInt32 ()
		{
			string x = "";
			
			while((Char.IsNumber(look) || look=='.') && look!=0)
			{
				x += look;
				readChar();
			}
			
			myIL.Emit(OpCodes.Ldc_I4,int.Parse(x));
		}

		/// <summary>
		/// Picks a branch on the lookahead: '(' for grouping, s(...) for sine, i(n) for a sample
		/// lookup, t/x/y/z for variables, c(...) for cosine. Any other character goes to
		/// readNumber.
		/// </summary>
		private void factor()
		{
			if(look == '(')
			{			
				match('(');
				expression();
				match (')');
			}
			else if (look == 's')
			{
				match ('s');
				match ('(');
				expression ();
				// free on stack is now the value of the expression
				myIL.EmitCall(OpCodes.Call,typeof(Math).GetMethod("Sin"),null);
				match (')');

			}
			else if (look == 'i')
			{
				// class sample
				match ('i');
				match ('(');

				// push this
				myIL.Emit(OpCodes.Ldarg_0);
				// The stack now holds the sample table, and the integer key follows.
				myIL.Emit(OpCodes.Ldfld,field_sample);
				
				readNumberInt32 ();
		       		// Hashtable compares boxed keys by type and value, so samples must be stored
		       		// under int keys. A long or double key is not found.
		       		myIL.Emit(OpCodes.Box,typeof(int));
				myIL.EmitCall(OpCodes.Callvirt,
				              typeof(System.Collections.Hashtable).GetMethod("get_Item"),
				              null);
				// Unbox yields a pointer to the stored double, and Ldind_R8 loads it. The entry
				// must be a boxed double, and a missing key leaves null, which throws here.
				myIL.Emit(OpCodes.Unbox,typeof(double));
				myIL.Emit(OpCodes.Ldind_R8);

				match (')');
			}
			else if (look == 'x' || look == 'y' || look == 'z' || look == 't')
			{
				// push this
				myIL.Emit(OpCodes.Ldarg_0);
				myIL.Emit(OpCodes.Ldfld,field_vars);
				
				// calculate which index...
				switch(look)
				{
				// t maps to slot 0, x to 1, y to 2 and z to 3, the same indices SetVar takes.
				case 't' :
					myIL.Emit(OpCodes.Ldc_I4,0);
					break;
				case 'x' :
					myIL.Emit(OpCodes.Ldc_I4,1);
					break;
				case 'y' :
					myIL.Emit(OpCodes.Ldc_I4,2);
					break;
				case 'z' :
					myIL.Emit(OpCodes.Ldc_I4,3);
					break;
				}
				myIL.Emit(OpCodes.Ldelem_R8);
			
				// The lookahead is already known to be this letter, so this only advances.
				match (look);
			}
			else if (look == 'c')
			{
				match ('c');
				match ('(');
				expression ();
				
		                // free on stack is now the value of the expression
				myIL.EmitCall(OpCodes.Call,typeof(Math).GetMethod("Cos"),null);
				
				match (')');
			}
			else if (look == 0)
			{
				// do nothing
			}
			else {
				// Handles the leading '-' of a signed literal, so "2*-3" parses as 2 times -3.
				readNumber();
			}
		}

		private void term ()
		{
		       	factor();
			// After a factor, consumes each following mulop and its operand.
			while(isMulop(look))
			{
				if(look=='*')
				{
					mul();
				}
				else if(look=='/')
				{
					div();
				}
				else if(look=='%')
				{
					mod();
				}
			}
		}

		private void expression ()
		{
			term();
			while(isAddop(look))
			{
				if(look=='+')
				{
					add();
				}
				else if(look=='-')
				{
					sub();
				}
			}
		}
		
		/// <summary>
		/// Past the end it returns (char)0 instead of throwing, so parsing can stop at any rule.
		/// </summary>
		private char readChar ()
		{
			if(stringIndex < toParse.Length)
			{
				look = toParse[stringIndex++];
			}
			else
			{
				look = (char)0;
			}		     
			
			return look;
		}
		
		/// <summary>
		/// Resets the position and primes the lookahead before the first rule reads it.
		/// </summary>
		public void ParseString(string stringToParse) 
		{
			toParse = stringToParse.ToCharArray();
			stringIndex = 0;
			
			readChar();
			expression();
		}
		
		/// <summary>
		/// Held as fields so factor can emit loads of the two fields into the Calculate body that
		/// myIL builds.
		/// </summary>
		FieldBuilder field_vars;
		FieldBuilder field_sample;
		MethodBuilder	met_setVar;
		MethodBuilder	met_setSample;
		ILGenerator myIL;
		ILGenerator conIL;
		ILGenerator il_setVar;
		ILGenerator il_setSample;
		
		/// <summary>
		/// Each call defines a new collectible assembly and type and replaces the instance, so
		/// variables and samples set earlier are gone.
		/// </summary>
		public void Parse (string function)
		{
			Original = function;
			
			AppDomain current_domain = System.Threading.Thread.GetDomain();
			AssemblyName name = new AssemblyName();
			name.Name = "DynamicParserAssembly";
			AssemblyBuilder assemblyBuilder = current_domain.DefineDynamicAssembly (name,AssemblyBuilderAccess.RunAndCollect);
			ModuleBuilder moduleBuilder = assemblyBuilder.DefineDynamicModule ("DynamicParserAssembly");
			TypeBuilder typeBuilder = moduleBuilder.DefineType ("DynamicParserAssembly",TypeAttributes.Public);
			field_vars = typeBuilder.DefineField ("variables",typeof (double[]),FieldAttributes.Private);
			field_sample = typeBuilder.DefineField ("sample",typeof (System.Collections.Hashtable),FieldAttributes.Public);
			ConstructorBuilder cb = typeBuilder.DefineConstructor (MethodAttributes.Public,CallingConventions.Standard,null);
			conIL = cb.GetILGenerator();
			conIL.Emit(OpCodes.Ldarg_0);
			// The constructor allocates a 255-element double array for variables.
			conIL.Emit(OpCodes.Ldc_I4,  255);
			conIL.Emit(OpCodes.Newarr,  typeof(double));
			conIL.Emit(OpCodes.Stfld,   field_vars);
			conIL.Emit(OpCodes.Ret);
			
			met_setVar = typeBuilder.DefineMethod ("setVar",MethodAttributes.Public,typeof (void),new Type[2]{typeof(int),typeof(double)});
			il_setVar = met_setVar.GetILGenerator();
			il_setVar.Emit(OpCodes.Ldarg_0);
			il_setVar.Emit(OpCodes.Ldfld,field_vars);
		        il_setVar.Emit(OpCodes.Ldarg_1);
			il_setVar.Emit(OpCodes.Ldarg_2);
			// Stores variables[index] = value, with this, the array, the index and the value
			// pushed in that order.
			il_setVar.Emit(OpCodes.Stelem_R8);
			il_setVar.Emit(OpCodes.Ret);
			
			met_setSample = typeBuilder.DefineMethod ("setSample",MethodAttributes.Public,typeof (void),new Type[1]{typeof(System.Collections.Hashtable)});
			il_setSample = met_setSample.GetILGenerator();
			il_setSample.Emit(OpCodes.Ldarg_0);
			il_setSample.Emit(OpCodes.Ldarg_1);
			il_setSample.Emit(OpCodes.Stfld,field_sample);
			il_setSample.Emit(OpCodes.Ret);
		
			MethodBuilder met = 
				typeBuilder.DefineMethod ("Calculate",MethodAttributes.Public,typeof (double),null);
		
			
			myIL = met.GetILGenerator ();
			
			// Parse errors throw before CreateType, so parseType and parse keep their earlier
			// values.
			ParseString (function);
			
			myIL.Emit(OpCodes.Ret);
			
			parseType = typeBuilder.CreateType ();
			parse = Activator.CreateInstance (parseType);
		}
		
		public double Calculate ()
		{
			// Invoked through reflection on every call, and the boxed double is unboxed.
			return (double)parseType.InvokeMember("Calculate",BindingFlags.InvokeMethod,null,parse,null);
		}
	}
}
