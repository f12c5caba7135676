/*
 * Wraps an OpenGL 2D texture. Construction creates and binds a texture id with linear filtering.
 * Load reads an image through SDL_image, rescales it to power-of-two sizes and uploads it.
 * InitAsTarget adds a framebuffer object with a depth renderbuffer, so BindFBO and UnBindFBO can
 * redirect rendering into the texture. Destroy frees the GL objects once, guarded by Active, and
 * the finalizer calls it too.
 */
using System;
using Tao.OpenGl;
using Tao.Sdl;
using System.Runtime.InteropServices;

namespace Talnetec.Glue
{
	/// <summary>
	/// Texture encapsulates textures
	/// </summary>
	[Serializable]
	public sealed class Texture : System.Runtime.Serialization.IDeserializationCallback
	{
		/// <summary>
		/// The logger isn't serialized, so it is null after deserialization until it is rebuilt
		/// here.
		/// </summary>
		public void OnDeserialization(object sender)
		{
			console = new Logging.Console("texture");
			console.WriteLine("deserializing texture");
		}
			
		[NonSerialized]
		private Logging.Console console;
		
		// ------------------
		//   Data members
		// ------------------
		public string Name;
		public string Filename;
		public int Id;
		public int Width;
		public int Height;
		public bool Active;
		
		private bool isTarget;
		/// <summary>
		/// fb and depth_rb hold GL names only while isTarget is true.
		/// </summary>
		private int fb;
		private int depth_rb;
		
		// ------------------
		//   c'tors
		// ------------------
		public Texture ()
		{
			console = new Logging.Console();
			generateId ();
			// These apply to the texture that generateId just bound.
			Gl.glTexParameteri (Gl.GL_TEXTURE_2D,Gl.GL_TEXTURE_MIN_FILTER,Gl.GL_LINEAR);                               
			Gl.glTexParameteri (Gl.GL_TEXTURE_2D,Gl.GL_TEXTURE_MAG_FILTER,Gl.GL_LINEAR);                                         
		}

		public Texture (string filename) : this ()
		{
			Load (filename);
		}
		
		/// <summary>
		/// Only records the size that InitAsTarget uses. No storage is allocated.
		/// </summary>
		public Texture (int width, int height) : this ()
		{
			Width = width;
			Height = height;
		}
		
		// -------------------
		//    disposable
		// -------------------
		public void Destroy ()
		{
			// Clearing Active makes later calls, including the finalizer's, do nothing.
			if(Active)
			{
				if (!Gl.glIsTexture(Id)) {
					console.WriteLine ("id "+Id+" is not a texture");
				} else {
					Gl.glDeleteTextures (1,ref Id);
				}
				if (isTarget) {
					Gl.glDeleteFramebuffersEXT (1,ref fb);
					Gl.glDeleteRenderbuffersEXT (1,ref depth_rb);
					isTarget = false;
				}
				Active = false;
			}
		}

		~Texture ()
		{
			console.WriteLine("destroying texture! "+Filename);
			Destroy ();
		}
		
		// ---------------------
		//     Bind
		// ---------------------
		public void Bind ()
		{
			// Render targets get a texture matrix that flips t, and other textures get identity.
			// Both branches leave the matrix mode at modelview.
			if(isTarget) 			{
				Gl.glMatrixMode(Gl.GL_TEXTURE);                        
				Gl.glLoadIdentity();                       
				Gl.glScaled(1.0, -1.0, 1.0);                         
				Gl.glMatrixMode(Gl.GL_MODELVIEW);		
			}
			else
			{
				Gl.glMatrixMode(Gl.GL_TEXTURE);
				Gl.glLoadIdentity();
				Gl.glMatrixMode(Gl.GL_MODELVIEW);
			}
			
			Gl.glBindTexture (Gl.GL_TEXTURE_2D,Id);

		}
		
		/// <summary>
		/// Only units 0 and 1 are accepted. Any other unit throws before binding.
		/// </summary>
		public void Bind (int unit)
		{
			switch(unit)
			{
			case 0: Gl.glActiveTextureARB(Gl.GL_TEXTURE0_ARB); break;
			case 1: Gl.glActiveTextureARB(Gl.GL_TEXTURE1_ARB); break;
			default: throw new Exception("invalid texture unit");
			}
			Bind ();
		}
		// ---------------------
		//   FBO Stuff
		// ---------------------
		
		public void BindFBO ()
		{
			// fb is zero unless InitAsTarget ran, and binding zero selects the default
			// framebuffer.
			Gl.glBindFramebufferEXT (Gl.GL_FRAMEBUFFER_EXT, fb);
		}
		
		public static void UnBindFBO ()
		{
			 Gl.glBindFramebufferEXT(Gl.GL_FRAMEBUFFER_EXT, 0);   
			
		}
		// ---------------------
		//     private helper funcs
		// ---------------------
		private void generateId ()
		{
			// Set before the id exists, so Destroy will delete it.
			Active = true;
			Gl.glGenTextures (1,out Id);
			Bind ();
		}
		
		public static int LoadStatic (string filename)
		{
			// Returns only the GL id. The Texture object itself is not kept.
			return new Texture (filename).Id;
		}
		
		// the head of SDL's SDL_Surface in its native layout (Tao's struct is packed for 32 bit)
		[StructLayout(LayoutKind.Sequential)]
		private struct Surface
		{
			/// <summary>
			/// The field order must follow SDL_Surface's start, since PtrToStructure reads by
			/// offset.
			/// </summary>
			public uint flags;
			public IntPtr format;
			public int w;
			public int h;
			public ushort pitch;
			public IntPtr pixels;
		}

		public void LoadSdl (string filename)
		{
			console.WriteLine("attempting to load " + filename);
			Filename =filename;
			IntPtr ptr = SdlImage.IMG_Load (filename);
			
			if (ptr == IntPtr.Zero)
			{  
				console.WriteLine(Sdl.SDL_GetError());
				throw new Exception ("error loading image :" + filename); 
			}
			Surface sur = (Surface)Marshal.PtrToStructure (ptr,typeof(Surface));
			
			console.WriteLine("H = " + sur.h);
			
			int format=0;

			Sdl.SDL_PixelFormat pxl = (Sdl.SDL_PixelFormat)Marshal.PtrToStructure (sur.format,typeof(Sdl.SDL_PixelFormat));
			
		
			// Only 24 and 32 bits per pixel map to a GL format. Any other depth frees the surface
			// before throwing.
			switch (pxl.BitsPerPixel)
			{
			case 24 : 
				format = Gl.GL_RGB;
				break;
			case 32 :
				format = Gl.GL_RGBA;
				break;
			default : 
				Sdl.SDL_FreeSurface(ptr);
				throw new Exception ("bits per pixel "+ pxl.BitsPerPixel + " not suppooeruto");
			}

			// Only a warning: the image is still scaled to the sizes below.
			if(sur.w != MakePow2(sur.w) || sur.h != MakePow2(sur.h))
			{
				string expected = " " + MakePow2(sur.w) + " " + MakePow2(sur.h);
				console.Warning("file [" + filename + "] has no dimensions of ^2 (is " + sur.w + "x" + sur.h + ") expected " + expected);
			}

			// Deletes the id from the constructor and creates a fresh bound one for the upload.
			Destroy ();
			generateId ();
			Bind ();		
			// MakePow2 rounds down, so a 300x200 image becomes 256x128.
			Width = MakePow2(sur.w);
			Height = MakePow2(sur.h);
			
			console.WriteLine(sur.w + " " + sur.h + " " + format);
			
			// One byte per 8 bits: 256x128 at 32 bits needs 256*128*4 = 131072 bytes.
			IntPtr scaled = Marshal.AllocHGlobal(Width * Height * (pxl.BitsPerPixel >> 3));
			Glu.gluScaleImage(format, sur.w, sur.h, Gl.GL_UNSIGNED_BYTE, sur.pixels, Width, Height, Gl.GL_UNSIGNED_BYTE, scaled);
			Gl.glTexImage2D (Gl.GL_TEXTURE_2D,0,format,Width,Height,0,format,Gl.GL_UNSIGNED_BYTE,scaled);
			Gl.glTexParameteri (Gl.GL_TEXTURE_2D,Gl.GL_TEXTURE_MIN_FILTER,Gl.GL_LINEAR);                               
			Gl.glTexParameteri (Gl.GL_TEXTURE_2D,Gl.GL_TEXTURE_MAG_FILTER,Gl.GL_LINEAR);
			// glTexImage2D has already copied the pixels, so the buffer and the surface can be
			// freed.
			Marshal.FreeHGlobal(scaled);
			Sdl.SDL_FreeSurface(ptr);
		}
		
		public void Load (string filename)
		{
			LoadSdl (filename);
		}
		
		// this counts on having an exponent-exact mantissa in doubles
		public static int MakePow2 (int n)
		{
			// Takes the floor of log2(n). 1000 gives 9.97, so the result is 512. n = 0 gives a log
			// of minus infinity, which yields 0.
			double exp =  Math.Log(n) / Math.Log (2.0);
			return (int)Math.Pow(2,Math.Floor(exp));
		}
		
		public override string ToString ()
		{
			return "[Talnetec.Texture name="+Name+"id='"+Id+"' width='"+Width+"' height='"+Height+"']";
		}

		/// <summary>
		/// Only the first call does anything. Width and Height must already be set. It leaves this
		/// framebuffer bound.
		/// </summary>
		public void InitAsTarget()
		{
			if(!isTarget)
			{
				isTarget = true;
				
				Gl.glGenFramebuffersEXT(1,out fb);
				
				Gl.glGenRenderbuffersEXT(1,out depth_rb);
				
				Gl.glBindFramebufferEXT(Gl.GL_FRAMEBUFFER_EXT,fb);
				
				// this is the texture
				Bind();
				Gl.glTexParameterf(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MIN_FILTER, Gl.GL_LINEAR);
				// A null data pointer allocates RGBA storage without uploading pixels.
				Gl.glTexImage2D(Gl.GL_TEXTURE_2D, 0,Gl.GL_RGBA, Width, Height,
				                0,Gl.GL_RGBA, Gl.GL_INT, IntPtr.Zero);
				
				Gl.glFramebufferTexture2DEXT(Gl.GL_FRAMEBUFFER_EXT, 
				                             Gl.GL_COLOR_ATTACHMENT0_EXT,
				                             Gl.GL_TEXTURE_2D, this.Id, 0);
				
				Gl.glBindRenderbufferEXT(Gl.GL_RENDERBUFFER_EXT,depth_rb);
				Gl.glRenderbufferStorageEXT(Gl.GL_RENDERBUFFER_EXT, Gl.GL_DEPTH_COMPONENT24, Width, Height);
				
				Gl.glFramebufferRenderbufferEXT(Gl.GL_FRAMEBUFFER_EXT, Gl.GL_DEPTH_ATTACHMENT_EXT, Gl.GL_RENDERBUFFER_EXT, depth_rb);
				
				int status;
				status = Gl.glCheckFramebufferStatusEXT(Gl.GL_FRAMEBUFFER_EXT);
				// Any incomplete status other than unsupported throws.
				switch(status)
				{
				case Gl.GL_FRAMEBUFFER_COMPLETE_EXT: 
					break;
				case Gl.GL_FRAMEBUFFER_UNSUPPORTED_EXT: 
					throw new Exception ("FBO init: ["+Name+"] Format not supported.");
				default: 
					throw new Exception ("FBO init: ["+Name+"] programming error; will fail on all hardware");
				}
			}
		}
	}

}
