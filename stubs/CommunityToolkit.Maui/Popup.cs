// Stand-in for CommunityToolkit.Maui (not served by NuGet here): only the popup members the app
// calls. A popup is shown as a modal page over the page that opens it, and closing it pops that page.
using Microsoft.Maui.Hosting;

namespace CommunityToolkit.Maui.Views
{
    public class Popup : ContentView
    {
        Page? janela;

        internal async Task AbrirAsync(Page pagina)
        {
            janela = new ContentPage { Content = this };
            await pagina.Navigation.PushModalAsync(janela);
        }

        public async Task CloseAsync()
        {
            if (janela != null && janela.Navigation.ModalStack.LastOrDefault() == janela)
                await janela.Navigation.PopModalAsync();
            janela = null;
        }
    }

    public static class PopupExtensions
    {
        public static void ShowPopup(this Page pagina, Popup popup) => _ = popup.AbrirAsync(pagina);
    }
}

namespace CommunityToolkit.Maui
{
    public static class AppHostBuilderExtensions
    {
        public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder) => builder;
    }
}
