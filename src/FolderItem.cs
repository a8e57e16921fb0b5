using System.Reflection;
using System.Runtime.InteropServices;

[ComImport]
[Guid("FAC32C80-CBE4-11CE-8350-444553540000")]
[DefaultMember("Name")]
public interface FolderItem
{
    // Unused slots keep the COM vtable layout.
    void ReservedSlot1();
    void ReservedSlot2();

    /// <summary>
    /// DispId 0 makes Name the default value, matching DefaultMember.
    /// </summary>
    [DispId(0)]
    string Name { get; set; }
}
