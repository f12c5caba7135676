/*
 * Renders a textured triangle mesh through a shader, with its position driven by time-based
 * expressions. Init must run before Draw, because Draw uses the shader and display list that Init
 * creates. Init compiles the mesh from bolMpData into an OpenGL display list once. Each Draw
 * evaluates the x, y and z parsers at the current timer and sends the results to the shader. It
 * then binds both textures and replays the list inside a pushed matrix, so the caller's matrix is
 * left unchanged.
 */
using System;
using Talnetec.Glue;
using Tao.OpenGl; 

namespace Talnetec.Effects
{
	public class bolmp : Effect
	{
		public bolmp()
		{
			System.Console.WriteLine("bolmp constructor called");
		}

		~bolmp()
		{
			if (!System.Environment.HasShutdownStarted) // at the program's end the console may already be closed
				System.Console.WriteLine("deinit called");
		}

		public override void Init()
		{
		    shader = new Shader("bolmp");
		    shader.SetVertex("data/pixelshaders/bolmp.vertex");
		    shader.SetFragment("data/pixelshaders/bolmp.fragment");
		    shader.Build();

		    // The mesh is compiled once here and only replayed by glCallList in Draw.
		    DisplayList = Gl.glGenLists(1);
		    Gl.glNewList(DisplayList,Gl.GL_COMPILE);
		    buildDisplayList();
		    Gl.glEndList();
		}

		private void buildDisplayList()
		{
		    Gl.glColor4d(1.0, 1.0, 0.0, 0.5);

		    Gl.glBegin(Gl.GL_TRIANGLES);

		    Gl.glColor4d(0.0, 1.0, 0.0, 0.5);
		    // Length of a two-dimensional array counts every element, so dividing by the three
		    // columns gives the face count; for example, 12 entries make 4 triangles.
		    for (int i = 0; i < bolMpData.facesv.Length / 3; i++)
		    {
			// Face entries are 1-based, so an entry of 1 selects row 0; vertex positions and
			// normals share this index, while texture coordinates use facest.
			int f1 = bolMpData.facesv[i, 0] - 1;
			int f2 = bolMpData.facesv[i, 1] - 1;
			int f3 = bolMpData.facesv[i, 2] - 1;

			int tf1 = bolMpData.facest[i, 0] - 1;
			int tf2 = bolMpData.facest[i, 1] - 1;
			int tf3 = bolMpData.facest[i, 2] - 1;

			// The normal and texture coordinate must come before glVertex3d, which takes the
			// current values for that vertex.
			Gl.glNormal3d(bolMpData.normals[f1, 0],bolMpData.normals[f1, 1],bolMpData.normals[f1, 2]);
			Gl.glTexCoord2d(bolMpData.texcoords[tf1, 0],bolMpData.texcoords[tf1, 1]);
			Gl.glVertex3d(bolMpData.vertices[f1, 0],bolMpData.vertices[f1, 1],bolMpData.vertices[f1, 2]);

			Gl.glNormal3d(bolMpData.normals[f2, 0],bolMpData.normals[f2, 1],bolMpData.normals[f2, 2]);
			Gl.glTexCoord2d(bolMpData.texcoords[tf2, 0],bolMpData.texcoords[tf2, 1]);
		        Gl.glVertex3d(bolMpData.vertices[f2, 0],bolMpData.vertices[f2, 1],bolMpData.vertices[f2, 2]);

			Gl.glNormal3d(bolMpData.normals[f3, 0],bolMpData.normals[f3, 1],bolMpData.normals[f3, 2]);
			Gl.glTexCoord2d(bolMpData.texcoords[tf3, 0],bolMpData.texcoords[tf3, 1]);
		        Gl.glVertex3d(bolMpData.vertices[f3, 0],bolMpData.vertices[f3, 1],bolMpData.vertices[f3, 2]);
		    }

		    Gl.glEnd();
		}

		public override object Draw()
		{
		    // Each expression's variable 0 is set to timer before Calculate; the default "0"
		    // always yields zero.
		    x.SetVar(0,timer);
		    y.SetVar(0,timer);
		    z.SetVar(0,timer);

		    shader.Bind();
		    // bind textures to texture units
		    shader.SetUniform("x", (float)x.Calculate());
		    shader.SetUniform("y", (float)y.Calculate());
		    shader.SetUniform("z", (float)z.Calculate());
		    // These sampler uniforms take texture unit numbers, matching the units bound to
		    // environmentMap and baseMap below.
		    shader.SetUniform("environmentMap", 0);
		    shader.SetUniform("baseMap", 1);

		    Gl.glEnable(Gl.GL_DEPTH_TEST);

		    Gl.glPushMatrix();
		    Gl.glLoadIdentity();
		Tao.OpenGl.Glu.gluPerspective( 260.0, 1.00, 0.01, 666.0 );

		    Gl.glActiveTextureARB(Gl.GL_TEXTURE0_ARB);
		    Gl.glBindTexture(Gl.GL_TEXTURE_2D, environmentMap.Id);
		    Gl.glDisable(Gl.GL_TEXTURE_2D);
		    
		    Gl.glActiveTextureARB(Gl.GL_TEXTURE1_ARB);
		    Gl.glBindTexture(Gl.GL_TEXTURE_2D, baseMap.Id);
		    Gl.glDisable(Gl.GL_TEXTURE_2D);

		    Gl.glDisable(Gl.GL_BLEND);
		    Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
		    // Moves the mesh 85 units down the negative z axis, between the near and far planes of
		    // 0.01 and 666.
		    Gl.glTranslated(0,0,-85);

		    Gl.glCallList(DisplayList);
		    Gl.glPopMatrix();

		    shader.UnBind();
		    return 0;
		}

		private Shader shader;
		private int handle1_vert;
		private int handle1_frag;
		[Parameter]
		public Texture baseMap;
		[Parameter]
		public Texture environmentMap;
		[Parameter]
		public double timer;
		[Parameter]
		public Parser x = new Parser("0");
		[Parameter]
		public Parser y = new Parser("0");
		[Parameter]
		public Parser z = new Parser("0");
		private int DisplayList;
	}
}
