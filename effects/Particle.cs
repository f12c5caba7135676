using System;
using System.Collections.Generic;
using System.Drawing;
using System.Timers;

using Talnetec.Glue;
using Talnetec.Glue.Math3d;

using Tao.OpenGl;

namespace Talnetec.Effects
{
/*Particle effect with Part as nested class. Particle has a list of particles
 * and can draw itself. It also has a distrubution for the direction of particles*/
 	public class Particle : Talnetec.Glue.Effect
 	{
        // The last amount of particles
		private int lastAmount;
		// The shader
		private Shader s;
		
		// Lifetime variance
		[Parameter(Min=0, Max=100)]
		public double LifeVar;
        // Not used yet
		[Parameter(Min=0, Max=100)]
		public double Bounce;
        // Not used yet
		[Parameter(Min=0, Max=100)]
		public double BounceVar;
        // The gradient texture: A GRAYSCALE image the vertical axis follows the lifetime of the particle
		[Parameter]
		public Texture gradient;
        // The texture used for the particle
		[Parameter]
		public Texture texture;
        // The timer variable
		[Parameter]
		public double timer;
		
		// Position of generator
		private double xP, yP, zP;
		// Lifetime of the particle, may be deprecated
		private double lifeP;
        // The list of particles
		private List<Part> partlist = new List<Part>();
		// General lifetime of particles
		[Parameter(Min=0, Max=100)]
		public double Life = 10;
        // The amount of particles
		[Parameter(Min=0, Max=100)]
		public double Number = 87;
        // Not used yet
		[Parameter(Min=0, Max=100)]
		public double MotionRandomness = 60;
        // Not used yet
		[Parameter(Min=0, Max=100)]
		public double MotionRandomnessVar = 12;
		/// <summary>
		/// A percentage of the quad, which spans -1..1. Draw scales by Size/100, so 20 gives a quad
		/// 0.4 units wide.
		/// </summary>
		[Parameter(Min=0, Max=100)]
		public double Size = 20;
		[Parameter(Min=0, Max=100)]
		public double SizeVar = 15;
		// The rotation of the particles
		[Parameter(Min=-300, Max=300)]
		public double Spin = -300;
		/// <summary>
		/// Each spread is applied as ±half around its base value. The defaults Spin -300 and
		/// SpinVar 600 give -600..0.
		/// </summary>
		[Parameter(Min=0, Max=600)]
		public double SpinVar = 600;
		// The velocity of the particles
		[Parameter(Min=0, Max=1)]
		public double Velocity = 1;
		[Parameter(Min=0, Max=1)]
		public double VelocityVar = 0.1;
		// The visibility of the whole particle generator
		[Parameter(Min=0, Max=100)]
		public double Visibility = 100;
		// Not implemented yet
		[Parameter(Min=-100, Max=100)]
		public double Weight = -30;
		[Parameter(Min=0, Max=100)]
		public double WeightVar = 15;
        // The blend mode of the rendering, either "mul", "add", or "blend".
        [Parameter]
        public string Mode = "add";
        
        // Parser objects used in the position calculation
        [Parameter]
        public Parser x = new Parser("s(t*0.1)");
        [Parameter]
        public Parser y = new Parser("c(t*0.1)");
        /// <summary>
        /// parser0 is static, so every Particle keeping this default shares one Parser and its
        /// variables.
        /// </summary>
        [Parameter]
        public Parser z = parser0;
        private static Parser parser0 = new Parser("1");
        private static Parser parser1 = new Parser("100.11");

		private Random rnd = new Random();

        /// <summary>
        /// The constructor makes the particle, loads the shaders.
        /// </summary>
		public Particle()
		{
            Console.WriteLine("Particle constructor called");

            s = new Shader();
            
            s.SetVertex("data/parti.vert");
            s.SetFragment("data/parti.frag");

            s.Build();
        }

        /// <summary>
        /// The deconstructor
        /// </summary>
        ~Particle()
        {
            if (!Environment.HasShutdownStarted) // at the program's end the console may already be closed
                Console.WriteLine("Particle deinit called");
        }

        /// <summary>
        /// Respawns pp in place at the generator's position and returns the same object. The
        /// direction is a random point in a cube, normalised. Speed is Velocity ± VelocityVar/2,
        /// e.g. 1 ± 0.05.
        /// </summary>
        private Part setParticle(Part pp)
        {
            // The position of the particle
            pp.Position = new Vertex(xP, yP, zP);
            
            // The distribution of the direction of the particles
            double x = rnd.NextDouble() - 0.5;
            double y = rnd.NextDouble() - 0.5;
            double z = rnd.NextDouble() - 0.5;
            pp.Direction = new Vertex(x, y, z).Normalize() * ((-0.5 + rnd.NextDouble()) * VelocityVar + Velocity);

            // The lifetime of the particle
            pp.Ttl = TimeSpan.FromMilliseconds(Life + LifeVar * (-0.5 + rnd.NextDouble()));
            // Just to make sure the ttl is above 0, won't go quite well with the system
            if (pp.Ttl.Ticks <= 0)
            {
                pp.Ttl = TimeSpan.FromMilliseconds(1);
            }
            pp.Death = DateTime.Now + pp.Ttl;
            
            // The rotation and size variation
            pp.Spin = Spin + (-0.5 + rnd.NextDouble()) * SpinVar;
            pp.Size = Size + (-0.5 + rnd.NextDouble()) * SizeVar;
            
            return pp;
        }

        /// <summary>
        /// The draw method bind the textures, makes new particles and kills them. 
        /// </summary>
		public override object Draw()
		{
            // Calculate the position of the particle generator according to the time.
            x.SetVar(0, timer);
            y.SetVar(0, timer);
            z.SetVar(0, timer);

            // Needed to display the particles
            Gl.glDisable(Gl.GL_DEPTH_TEST);

            Gl.glPushMatrix();
            Gl.glLoadIdentity();
           
            // Blending is used to mix the particles
            Gl.glEnable(Gl.GL_BLEND);
            Gl.glClearColor(0.3f, 0f, 0f, 0f);
            
            // The blend mode decision
            switch(Mode)
            {
                case "add":
                    Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE);
                    break;
                case "mul":
                    Gl.glBlendFunc(Gl.GL_ZERO, Gl.GL_SRC_COLOR);
                    break;
                case "blend":
                    Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
                    break;
                default:
                    throw new Exception("Unknown blend mode: " + Mode);
            }

            // The visibility of the whole particle generator
            double vis = Visibility / 100;
            // Visibility 0..100 maps to alpha 0..1.
            Gl.glColor4d(1, 1, 1, vis);

            // Compute the position parser objects.
            xP = x.Calculate();
            yP = y.Calculate();
            zP = z.Calculate();

            // THE LIFETIME, but should be ignored, since all particles should die individually as of now.
            lifeP = Life;

            // Number is truncated, so 87.9 gives 87 particles.
            int amount = (int) Number;

            // Make or kill particles to get the desirede amount
            if (lastAmount < amount)
            {
                while (lastAmount < amount)
                {
                    Part pp = new Part();
                    setParticle(pp);

                    // Ttl should be distributed random
                    pp.Ttl = TimeSpan.FromTicks((long)(pp.Ttl.Ticks * rnd.NextDouble()));
                    pp.Death = DateTime.Now + pp.Ttl;
                    
                    partlist.Add(pp);

                    lastAmount++;
                }
            
            }
            else if (lastAmount > amount)
            {
                // lastAmount always equals partlist.Count, so the surplus is removed from the end.
                partlist.RemoveRange(amount, lastAmount - amount);
                lastAmount = amount;
            }
            // Bind the shaders and uniforms
            s.Bind();

            // Bind the textures
            texture.Bind(0);
            s.SetUniform("tex", 0);
            gradient.Bind(1);
            // Needed for gradient texture to be wrapped correctly
            Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_WRAP_S, Gl.GL_REPEAT);
            Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_WRAP_T, Gl.GL_REPEAT);
            s.SetUniform("gradient", 1);

            // Draw all particles and check if they have died. Make that particle again with new settings
            foreach (Part p in partlist)
            {
                // Dead particles are respawned in place, so the list only changes size when Number
                // changes.
                if (p.Death < DateTime.Now)
                    setParticle(p);

                // Age is read after a possible respawn. time runs from about 1 at birth down to 0
                // at death.
                s.SetUniform("time", (float) (1 - p.Age));

                Gl.glPushMatrix();

                p.Draw();
             
                Gl.glPopMatrix();
            }
            
            s.UnBind();

            Gl.glPopMatrix();
				
			return 0;
		}
		
		/// <summary>
		/// One particle. Its state is reused across respawns, so nothing is allocated per death.
		/// </summary>
		class Part
		{
            // Position and aniamtion
            public Vertex Position;
			public Vertex Direction;
			public TimeSpan Ttl;
			public DateTime Death = DateTime.Now;
			public double Spin;
			public double Size;
			
			// Age of the particle. If there are further uniforms, they should be computed here
			public double Age 
			{
				get
				{
					// 0 at spawn and 1 at Death, e.g. a 10 ms Ttl with 4 ms left gives 0.6.
					return 1 - (double)(Death - DateTime.Now).Ticks / (double)Ttl.Ticks;
				}
			}
		
			// Draw the particle - make it rotate, and face the user
			public void Draw()
			{
                // A zero Ttl would divide by zero in Age.
                if (Ttl.Ticks == 0)
                    return;

                (Position + Direction * Age).glTranslate();
				// Opacity rises with age, from 0 at birth to 1 at death.
				Gl.glColor4d(1,1,1,this.Age);
				Gl.glRotated(Age*Spin, 0, 0, 1);
                Gl.glScaled(Size / 100, Size / 100, Size / 100 );
				Gl.glBegin(Gl.GL_QUADS);
				
				Gl.glTexCoord2d(0, 1);
				Gl.glVertex2d(-1,1);
				Gl.glTexCoord2d(1, 1);
				Gl.glVertex2d(1,1);
				Gl.glTexCoord2d(1, 0);
				Gl.glVertex2d(1,-1);
				Gl.glTexCoord2d(0, 0);
				Gl.glVertex2d(-1,-1);
				
				Gl.glEnd();
			}
			
		}
		
 	}
    }
