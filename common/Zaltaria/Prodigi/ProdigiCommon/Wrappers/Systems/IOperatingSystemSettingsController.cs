/*
 * Gets and sets screen brightness and cursor size, each with a check of whether changing it is
 * supported.
 */
namespace Zaltaria.Prodigi.ProdigiCommon.Wrappers.Systems;

public interface IOperatingSystemSettingsController
{
    bool ChangingBrightnessSupported();

    int GetScreenBrightness();

    void SetScreenBrightness(int brightness);

    bool IsChangingCursorSizeSupported();

    int GetCursorSize();

    void SetCursorSize(int size);
}
