/*
 * Declares a COM interface whose default member is the Title string, and whose ParseName call
 * takes a name string and returns a FolderItem.
 */
using System.Reflection;
using System.Runtime.InteropServices;

[ComImport]
[Guid("BBCBDE60-C3FF-11CE-8350-444553540000")]
[DefaultMember("Title")]
public interface Folder
{
    /// <summary>
    /// DispId 0 pairs Title with the DefaultMember attribute, so late-bound callers get Title as
    /// the default value.
    /// </summary>
    [DispId(0)]
    string Title { get; }

    // Unused slots keep the COM vtable layout.
    void ReservedSlot1();
    void ReservedSlot2();
    void ReservedSlot3();
    void ReservedSlot4();

    [DispId(1610743813)]
    [return: MarshalAs(UnmanagedType.Interface)]
    FolderItem ParseName([In] [MarshalAs(UnmanagedType.BStr)] string itemName);
}
