using Avalonia.Interactivity;

namespace Zaltaria.Prodigi.ProdigiCommon.Gesture.Events;

public sealed class ProdigiTwoFingersTapEventArgs : RoutedEventArgs;
