/*
 * Wraps a GLSL program object through ARB extension calls. The constructor creates the program,
 * and each Set method compiles a vertex or fragment shader from a file or a string. Build then
 * attaches both and links them. Bind makes the program current, which the uniform setters need
 * because glUniform acts on the current program. Compile and link failures print the GL info log
 * to the console and throw. A GL context must be current when an instance is created.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Tao.OpenGl;
using System.Collections;
using System.Runtime.InteropServices;

namespace Talnetec.Glue
{
	public sealed class Shader
	{
		// ---------------------------
		//   data
		// --------------------------

		public string Name;
		/// <summary>
		/// Zero until SetVertex or SetVertexByString runs. Each call replaces the handle with a new
		/// shader object.
		/// </summary>
		private int handle_vert;
		private int handle_frag;
		private int p; // the program handle, for sending pixel/vertex shader pairs...

		public Shader ()
		{
			// Needs a current GL context, so shaders can't be created before the window is set up.
			p = Gl.glCreateProgramObjectARB ();
		}

		public Shader (string name) : this ()
		{
			Name = name;
		}

		/// <summary>
		/// Both a vertex and a fragment shader must be set first. The log is printed before the
		/// status check, so it appears after a successful link too.
		/// </summary>
		public void Build ()
		{
			Gl.glAttachObjectARB (p,handle_vert);
			Gl.glAttachObjectARB (p, handle_frag);
			Gl.glLinkProgramARB (p);

			int linked;
                        Gl.glGetObjectParameterivARB(p,Gl.GL_OBJECT_LINK_STATUS_ARB, out linked);
			PrintPixelshaderLog(p);
			
			if (linked == 0) {
				throw new Exception ("shader link error");
			}
		}

		public void SetUniform(string name, float value)
		{
		   // GL ignores a location of -1, so an unknown name does nothing here. Call Bind first,
		   // since the value goes to whichever program is current.
		   int uv = Gl.glGetUniformLocationARB(p,name);
		   Gl.glUniform1fARB(uv,value);
		}
                
		public void SetUniform(string name, int value)
		{
		   int uv = Gl.glGetUniformLocationARB(p,name);
		   Gl.glUniform1iARB(uv,value);
		}

		/// <summary>
		/// Unlike SetUniform, this throws on an unknown or unused uniform name.
		/// </summary>
		public int GetUniform(string name)
		{
			int r = Gl.glGetUniformLocationARB(p,name);
			if (r == -1)
			{
				throw new Exception("error getting uniform id : " + name);
			}
			return r;
		}
                
		public void Bind () 
		{
			Gl.glUseProgramObjectARB(p);
		}

		public void UnBind () 
		{
			// Program 0 turns shaders off and returns to fixed-function rendering.
			Gl.glUseProgramObjectARB(0);
		}

		// ---------------------------
		//   load shaders from file
		// --------------------------

		// read an input file and return an array of it's lines, each ending in a newline
		private string[] readFile (string filename)
		{
			ArrayList all = new ArrayList ();
			
			using (TextReader tr = new StreamReader (filename))
			{
				string l;
				while ((l =tr.ReadLine()) != null)
				{
					// Strips everything from "//" to the end of the line.
					l = Regex.Replace (l,@"//.*$","");
					// ReadLine drops line terminators, and they are put back so preprocessor lines
					// stay separate when GL joins the pieces.
					l+="\n";
					all.Add (l);
				}
			}
                                        
			return (string[])all.ToArray (typeof(string));
		}

		public void SetVertexByString (string data)
		{
			handle_vert = Gl.glCreateShaderObjectARB(Gl.GL_VERTEX_SHADER_ARB);
			// The lookbehind splits after each newline and keeps it: "a\nb" gives "a\n" and "b".
			string [] vsdata = Regex.Split (data, "(?<=\n)");
			// A null length array makes GL read each string as null-terminated.
			Gl.glShaderSourceARB(handle_vert,vsdata.Length,vsdata,null);
			Gl.glCompileShaderARB(handle_vert);                                           

			int compiled;
			int len;
			
			Gl.glGetObjectParameterivARB(handle_vert,Gl.GL_OBJECT_COMPILE_STATUS_ARB, out compiled);
			// Read only so it can be printed when compilation fails.
			Gl.glGetObjectParameterivARB(handle_vert, Gl.GL_OBJECT_INFO_LOG_LENGTH_ARB, out len);
			
			if(compiled==0)
			{
				Console.WriteLine("Log Length:"+len);
				PrintPixelshaderLog(handle_vert);
				foreach (string item in vsdata)
				{
					Console.WriteLine(item);
				}
				
				throw new Exception ("Vertex shader compile error");
			}
		}

		/// <summary>
		/// Does the same as SetVertexByString, with lines taken from readFile.
		/// </summary>
		public void SetVertex (string filename)
		{
			handle_vert = Gl.glCreateShaderObjectARB(Gl.GL_VERTEX_SHADER_ARB);
			string [] vsdata = readFile (filename);
			Gl.glShaderSourceARB(handle_vert,vsdata.Length,vsdata,null);
			Gl.glCompileShaderARB(handle_vert);                                           

			int compiled;
			int len;
			
			Gl.glGetObjectParameterivARB(handle_vert,Gl.GL_OBJECT_COMPILE_STATUS_ARB, out compiled);
			Gl.glGetObjectParameterivARB(handle_vert, Gl.GL_OBJECT_INFO_LOG_LENGTH_ARB, out len);
			
			if(compiled==0)
			{
				Console.WriteLine("Log Length:"+len);
				PrintPixelshaderLog(handle_vert);
				foreach (string item in vsdata)
				{
					Console.WriteLine(item);
				}
				
				throw new Exception ("Vertex shader compile error");
			}
		}
		
		public void SetFragmentByString (string data)
		{
			handle_frag = Gl.glCreateShaderObjectARB(Gl.GL_FRAGMENT_SHADER_ARB);
			string [] fsdata = Regex.Split (data, "(?<=\n)");
			Gl.glShaderSourceARB(handle_frag,fsdata.Length,fsdata,null);
			Gl.glCompileShaderARB(handle_frag);                                           

			int compiled;
			int len;
			
			Gl.glGetObjectParameterivARB(handle_frag,Gl.GL_OBJECT_COMPILE_STATUS_ARB, out compiled);
			Gl.glGetObjectParameterivARB(handle_frag, Gl.GL_OBJECT_INFO_LOG_LENGTH_ARB, out len);
			
			if(compiled==0)
			{
				Console.WriteLine("Log Length:"+len);
				PrintPixelshaderLog(handle_frag);
				Console.WriteLine ("Program:");
				foreach (string item in fsdata)
				{
					Console.WriteLine(item);
				}

				throw new Exception("fragment shader compile error");
			}
		}

		/// <summary>
		/// Does the same as SetFragmentByString, with lines taken from readFile.
		/// </summary>
		public void SetFragment (string filename)
		{
			handle_frag = Gl.glCreateShaderObjectARB(Gl.GL_FRAGMENT_SHADER_ARB);
			string [] fsdata = readFile (filename);
			Gl.glShaderSourceARB(handle_frag,fsdata.Length,fsdata,null);
			Gl.glCompileShaderARB(handle_frag);                                           

			int compiled;
			int len;
			
			Gl.glGetObjectParameterivARB(handle_frag,Gl.GL_OBJECT_COMPILE_STATUS_ARB, out compiled);
			Gl.glGetObjectParameterivARB(handle_frag, Gl.GL_OBJECT_INFO_LOG_LENGTH_ARB, out len);
			
			if(compiled==0)
			{
				Console.WriteLine("Log Length:"+len);
				PrintPixelshaderLog(handle_frag);
				Console.WriteLine ("Program:");
				foreach (string item in fsdata)
				{
					Console.WriteLine(item);
				}

				throw new Exception("fragment shader compile error");
			}
		}

		/// <summary>
		/// Works on program and shader handles alike. The builder is sized from the log length GL
		/// reports.
		/// </summary>
		public void PrintPixelshaderLog(int handle)
		{
			int len;
		        Gl.glGetObjectParameterivARB(handle, Gl.GL_OBJECT_INFO_LOG_LENGTH_ARB, out len);
			int alen;
			System.Text.StringBuilder ch = new System.Text.StringBuilder(len);
			Gl.glGetInfoLogARB(handle,len,out alen,ch);
			string st = ch.ToString();
			
                        Console.WriteLine("GLSL Infolog [" + st + "]" );
		}
	}
}
