// Stands in for the Android native provider (device id, web pages, screen lock, keyboard, permissions on the Android device,
// which is not here): the desktop provider's behaviour; permission requests are granted (NativeProvider's default).
public class AndroidNativeProvider : WindowsNativeProvider
{
}
