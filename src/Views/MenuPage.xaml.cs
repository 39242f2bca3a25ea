/*
 * Main menu that reads the access mode saved in Preferences to show one of two button groups. Each
 * button pushes a new instance of its page onto the navigation stack.
 */
namespace ComercialAPP.Views;

public partial class MenuPage : ContentPage
{
    public MenuPage()
    {
        InitializeComponent();

        // Both logins save the access mode; each mode shows only its own functions.
        bool interno = Preferences.Get("TipoAcesso", "") == "INTERNO";
        // Any value other than INTERNO, including a missing key read as the empty default, hides
        // the internal group and shows the external one.
        InternoLayout.IsVisible = interno;
        ExternoLayout.IsVisible = !interno;
    }

    private async void OnConsultaProdutoClicked(object sender, EventArgs e)
    {
        await Navigation.PushAsync(new ConsultaProdutoPage());
    }

    private async void OnInventarioClicked(object sender, EventArgs e)
    {
        await Navigation.PushAsync(new InventarioPage());
    }

    private async void OnPreEntradaClicked(object sender, EventArgs e)
    {
        await Navigation.PushAsync(new PreEntradaPage());
    }

    private async void OnVendasClicked(object sender, EventArgs e)
    {
        await Navigation.PushAsync(new VendasPage());
    }

    private async void OnEstatisticasClicked(object sender, EventArgs e)
    {
        await Navigation.PushAsync(new EstatisticasPage());
    }

    private async void OnProdutosClicked(object sender, EventArgs e)
    {
        await Navigation.PushAsync(new ListagemProdutosPage());
    }
}
