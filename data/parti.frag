// Particle: the particle texture tinted by the gradient's row at time (1 - age), times the vertex colour
uniform sampler2D tex;
uniform sampler2D gradient;
uniform float time;

void main()
{
	gl_FragColor = texture2D(tex, gl_TexCoord[0].st) * texture2D(gradient, vec2(0.5, time)) * gl_Color;
}
