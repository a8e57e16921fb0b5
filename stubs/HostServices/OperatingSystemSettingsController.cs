// Stand-in for the Windows display and mouse settings: keeps screen brightness and cursor size
// itself. Whether each can be changed comes from the "HostStandIns" settings (default: yes).
using Microsoft.Extensions.Configuration;
using Zaltaria.Prodigi.ProdigiCommon.Wrappers.Systems;

namespace Prodigi.HostServices;

public sealed class OperatingSystemSettingsController(IConfiguration configuration) : IOperatingSystemSettingsController
{
    private int _brightness = 50;
    private int _cursorSize = 1;

    public bool ChangingBrightnessSupported() => configuration["HostStandIns:BrightnessChangeable"] != "false";

    public int GetScreenBrightness() => _brightness;

    public void SetScreenBrightness(int brightness) => _brightness = brightness;

    public bool IsChangingCursorSizeSupported() => configuration["HostStandIns:CursorSizeChangeable"] != "false";

    public int GetCursorSize() => _cursorSize;

    public void SetCursorSize(int size) => _cursorSize = size;
}
