/*
 * Scans barcodes of any format with the rear camera and reports the first non-blank value once
 * through CodigoLido, then closes the modal page; the close button dismisses it without reporting.
 */
using System;
using System.Linq;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using ZXing.Net.Maui;

namespace ComercialAPP.Views;

public partial class LeitorCodigoPage : ContentPage
{
    /// <summary>
    /// Set on the first usable detection so that later detections, which can arrive before the page
    /// closes, are ignored.
    /// </summary>
    private bool _codigoLido;

    public event Action<string> CodigoLido;

    public LeitorCodigoPage()
    {
        InitializeComponent();

        cameraBarcodeReaderView.Options = new BarcodeReaderOptions
        {
            Formats = BarcodeFormats.All,
            AutoRotate = true,
            Multiple = false,
            TryHarder = true,
            TryInverted = true
        };

        cameraBarcodeReaderView.CameraLocation = CameraLocation.Rear;
    }

    private void BarcodesDetected(object sender, BarcodeDetectionEventArgs e)
    {
        if (_codigoLido)
            return;

        var resultado = e.Results?.FirstOrDefault();

        if (resultado == null || string.IsNullOrWhiteSpace(resultado.Value))
            return;

        _codigoLido = true;

        // Raises the event and pops the modal on the main thread.
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            CodigoLido?.Invoke(resultado.Value);
            await Navigation.PopModalAsync();
        });
    }

    private async void OnFecharClicked(object sender, EventArgs e)
    {
        await Navigation.PopModalAsync();
    }
}
