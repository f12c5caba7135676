/*
 * Engine exception whose constructor prints its message to standard output when created.
 */
using Logging=Talnetec.Glue.Logging;

namespace Talnetec
{
	public sealed class Exception : System.Exception
	{
		public Exception(string message) : base(message)
		{
			System.Console.WriteLine("thrown exception : " + message);
		}
	}
}
