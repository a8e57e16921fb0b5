/*
 * Declares a shortcut object with FullName as its default value, read-write Description,
 * IconLocation and TargetPath strings, and a Save method.
 */
using System.Reflection;
using System.Runtime.InteropServices;

[ComImport]
[DefaultMember("FullName")]
[Guid("F935DC23-1CF0-11D0-ADB9-00C04FD58A0B")]
public interface IWshShortcut
{
    /// <summary>
    /// DispId 0 matches the DefaultMember attribute, so a late-bound shortcut's default value is
    /// FullName.
    /// </summary>
    [DispId(0)]
    string FullName { get; }

    // Unused slots keep the COM vtable layout.
    void ReservedSlot1();
    void ReservedSlot2();

    [DispId(1001)]
    string Description { get; set; }

    void ReservedSlot3();
    void ReservedSlot4();

    [DispId(1003)]
    string IconLocation { get; set; }

    void ReservedSlot5();

    [DispId(1005)]
    string TargetPath { get; set; }

    void ReservedSlot6();
    void ReservedSlot7();
    void ReservedSlot8();
    void ReservedSlot9();
    void ReservedSlot10();

    [DispId(2001)]
    void Save();
}
