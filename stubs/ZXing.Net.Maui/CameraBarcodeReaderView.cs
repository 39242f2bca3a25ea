// Stand-in for ZXing.Net.Maui.Controls (not served by NuGet here). The camera is a device: this view
// decodes nothing itself; the phone stand-in hands it a code through Ler, which raises
// BarcodesDetected as a real camera would on reading that code.
using Microsoft.Maui.Hosting;

namespace ZXing.Net.Maui
{
    [Flags]
    public enum BarcodeFormats
    {
        None = 0,
        OneDimensional = 1,
        TwoDimensional = 2,
        All = OneDimensional | TwoDimensional
    }

    public enum CameraLocation
    {
        Rear,
        Front
    }

    public class BarcodeReaderOptions
    {
        public BarcodeFormats Formats { get; set; }
        public bool AutoRotate { get; set; }
        public bool Multiple { get; set; }
        public bool TryHarder { get; set; }
        public bool TryInverted { get; set; }
    }

    public class BarcodeResult
    {
        public BarcodeResult(string value) => Value = value;

        public string Value { get; }
    }

    public class BarcodeDetectionEventArgs : EventArgs
    {
        public BarcodeDetectionEventArgs(BarcodeResult[] results) => Results = results;

        public BarcodeResult[] Results { get; }
    }
}

namespace ZXing.Net.Maui.Controls
{
    public class CameraBarcodeReaderView : View
    {
        public BarcodeReaderOptions Options { get; set; } = new();
        public CameraLocation CameraLocation { get; set; }

        public event EventHandler<BarcodeDetectionEventArgs>? BarcodesDetected;

        /// <summary>The camera reads <paramref name="codigo"/>.</summary>
        public void Ler(string codigo) =>
            BarcodesDetected?.Invoke(this, new BarcodeDetectionEventArgs(new[] { new BarcodeResult(codigo) }));
    }

    public static class AppHostBuilderExtensions
    {
        public static MauiAppBuilder UseBarcodeReader(this MauiAppBuilder builder) => builder;
    }
}
