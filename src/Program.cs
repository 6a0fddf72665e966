/*
 * Hands control straight to EntryPoint.Run, which never returns.
 */
namespace LifeOfPixel
{
	static class Program
	{
		static void Main(string[] args)
		{
			EntryPoint.Run (args);
		}
	}
}
