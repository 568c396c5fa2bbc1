/*
 * Two callback shapes: a managed one that takes parsed JSON arguments, and a native-callable one
 * that takes an id and a string pointer.
 */
namespace Seltaria.Internal
{
    public delegate void NativeDelegate(System.Collections.Generic.Dictionary<string, object> jsonArgs);

    [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
    internal delegate void NativeRawDelegate(int id, System.IntPtr jsonString);
}
