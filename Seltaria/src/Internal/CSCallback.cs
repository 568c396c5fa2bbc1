using System.Runtime.InteropServices;

namespace Seltaria.Internal
{
	// A callback handed to the native library by value: it answers later with fn(id, json) from UpdateCallback().
	[StructLayout(LayoutKind.Sequential)]
	internal struct CSCallback
	{
		public int id;
		/// <summary>
		/// Native code gets fn as a function pointer. The delegate must stay referenced elsewhere
		/// until called, or the garbage collector may reclaim it.
		/// </summary>
		public NativeRawDelegate fn;

		public CSCallback(int id, NativeRawDelegate fn)
		{
			this.id = id;
			this.fn = fn;
		}
	}
}
