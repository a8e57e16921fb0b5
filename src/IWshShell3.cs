/*
 * Extends IWshShell2 with a CreateShortcut call that takes a name string and returns the shortcut
 * object through IDispatch.
 */
using System.Runtime.InteropServices;

[ComImport]
[Guid("41904400-BE18-11D3-A28B-00104BD35090")]
public interface IWshShell3 : IWshShell2
{
    // Unused slots keep the COM vtable layout.
    void ReservedSlot1();
    void ReservedSlot2();
    void ReservedSlot3();
    void ReservedSlot4();

    [DispId(1002)]
    [return: MarshalAs(UnmanagedType.IDispatch)]
    object CreateShortcut([In] [MarshalAs(UnmanagedType.BStr)] string name);
}
