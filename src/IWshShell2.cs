using System.Runtime.InteropServices;

/// <summary>
/// Base interface of IWshShell3. It declares no member, so IWshShell3's vtable layout is its
/// own.
/// </summary>
[ComImport]
[Guid("24BE5A30-EDFE-11D2-B933-00104B365C9F")]
public interface IWshShell2
{
}
