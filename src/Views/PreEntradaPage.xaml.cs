/*
 * Pre-entry page that searches products by EAN, code or description and records a chosen quantity
 * for each one as pending through PreEntradaService. The pending list is reloaded each time the
 * page appears and after every add or remove.
 */
using ComercialAPP.Models;
using System.Globalization;

namespace ComercialAPP.Views;

public partial class PreEntradaPage : ContentPage
{
    private readonly PreEntradaService _service = new();

    public PreEntradaPage()
    {
        InitializeComponent();
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await CarregarPendentesAsync();
    }

    private async Task CarregarPendentesAsync()
    {
        PendentesCollection.ItemsSource = await _service.BuscaProdutosPendentes();
    }

    private async void OnBuscarClicked(object sender, EventArgs e)
    {
        string termo = BuscaEntry.Text?.Trim();
        if (string.IsNullOrEmpty(termo))
        {
            await DisplayAlert("Atenção", "Informe o EAN, código ou descrição do produto.", "OK");
            return;
        }

        try
        {
            var produtos = await _service.GetProdutoEntrada(termo);
            ProdutosCollection.ItemsSource = produtos;

            if (produtos.Count == 0)
                await DisplayAlert("Produto não encontrado", "O produto informado não foi localizado.", "OK");
        }
        catch (Exception ex)
        {
            await DisplayAlert("Erro", $"Não foi possível buscar o produto.\n{ex.Message}", "OK");
        }
    }

    private async void OnAdicionarClicked(object sender, EventArgs e)
    {
        if (sender is not Button { BindingContext: ProdutoModel produto })
            return;

        string input = await DisplayPromptAsync(
                        "Quantidade",
                        $"Produto: {produto.Descricao}",
                        "OK",
                        "Cancelar",
                        keyboard: Keyboard.Numeric,
                        initialValue: "1");

        // A cancelled prompt returns null, so Cancelar and an empty answer both return here
        // without adding anything.
        if (string.IsNullOrWhiteSpace(input))
            return;

        // Commas become dots and parsing uses the invariant culture, so "2,5" and "2.5" both give
        // 2.5. An entry such as "1.000,5" becomes "1.000.5" and is rejected.
        if (!decimal.TryParse(input.Replace(",", "."), NumberStyles.Number, CultureInfo.InvariantCulture, out decimal quantidade))
        {
            await DisplayAlert("Erro", "Quantidade inválida.", "OK");
            return;
        }

        await _service.InsereProdutoBanco(int.Parse(produto.CodigoInterno), quantidade);
        await CarregarPendentesAsync();
    }

    private async void OnRemoverClicked(object sender, EventArgs e)
    {
        if (sender is not Button { BindingContext: ProdutoModel produto })
            return;

        // Removal passes CodigoEntrada, whereas adding passes CodigoInterno.
        await _service.RemoveProdutoBanco(int.Parse(produto.CodigoEntrada));
        await CarregarPendentesAsync();
    }
}
