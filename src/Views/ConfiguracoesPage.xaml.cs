/*
 * Settings page bound to the ConfiguracaoViewModel it creates; the save handler calls Salvar on
 * it, then navigates back.
 */
using ComercialAPP.ViewsModels;

namespace ComercialAPP.Views;

public enum TipoAcesso
{
    Interno,
    Externo
}

public partial class ConfiguracaoPage : ContentPage
{
    private readonly ConfiguracaoViewModel _viewModel = new();

    public ConfiguracaoPage()
    {
        InitializeComponent();
        BindingContext = _viewModel;
    }

    private async void OnSalvarClicked(object sender, EventArgs e)
    {
        _viewModel.Salvar();
        await Navigation.PopAsync();
    }
}
