/*
 * Builds the MAUI app around App, registering the Community Toolkit and the ZXing barcode reader
 * before Build.
 */
using CommunityToolkit.Maui;
using ZXing.Net.Maui.Controls;

namespace ComercialAPP;

public static class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder
            .UseMauiApp<App>()
            .UseMauiCommunityToolkit()
            .UseBarcodeReader();

        return builder.Build();
    }
}
