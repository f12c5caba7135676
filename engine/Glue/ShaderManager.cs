/*
 * Holds Shader instances through Manager and adds no members of its own.
 */
namespace Talnetec.Glue
{
    public class ShaderManager : Manager<Shader>
    {
    }
}
