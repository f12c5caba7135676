/*
 * Gives materials their own shared registry through the generic manager.
 */
namespace Talnetec.Glue
{
	public class MaterialManager:Manager<Material>
	{
		public MaterialManager()
		{
			
		}
	}
}
