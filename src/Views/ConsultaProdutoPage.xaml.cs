/*
 * Looks up products from text typed or scanned and shows one in a card on the page. A search trims
 * the entry text and asks ProdutoService for matches. It shows a single match directly and lets
 * the user pick when there are several. The scan button opens a reader page whose CodigoLido event
 * fills the entry and runs the same search.
 */
using ComercialAPP.Models;
using ComercialAPP.Services;
using ZXing.Net.Maui.Controls;

namespace ComercialAPP.Views;

public partial class ConsultaProdutoPage : ContentPage
{
    public ConsultaProdutoPage()
    {
        InitializeComponent();
    }

    private async void OnBuscarProduto(object sender, EventArgs e)
    {
        // Hides the previous card and message first, so a failed or cancelled search leaves
        // nothing stale on screen.
        ProdutoCard.IsVisible = false;
        MensagemLabel.IsVisible = false;

        var busca = BuscaEntry.Text?.Trim();

        if (string.IsNullOrEmpty(busca))
        {
            MensagemLabel.Text = "Informe um código ou descrição para buscar.";
            MensagemLabel.IsVisible = true;
            return;
        }

        var resultados = await ProdutoService.BuscarProdutosAsync(busca);

        if (resultados == null || resultados.Count == 0)
        {
            MensagemLabel.Text = "Produto não encontrado.";
            MensagemLabel.IsVisible = true;
            return;
        }

        ProdutoModel produtoSelecionado;

        if (resultados.Count == 1)
        {
            produtoSelecionado = resultados[0];
        }
        else
        {
            // Each option is labelled as description, internal code and barcode joined by " | ".
            var opcoes = resultados.Select(p =>
                $"{p.DescricaoCompleta} | Cód: {p.CodigoInterno} | EAN: {p.CodigoBarras}").ToArray();

            var escolha = await DisplayActionSheet("Selecione o produto", "Cancelar", null, opcoes);

            // Dismissing the sheet or choosing Cancelar ends the search with the card still
            // hidden.
            if (string.IsNullOrWhiteSpace(escolha) || escolha == "Cancelar")
                return;

            // Rebuilds each label in the same format to find the chosen product, so the two
            // formats must stay identical; if two products share a label, the first one is picked.
            produtoSelecionado = resultados.First(p => $"{p.DescricaoCompleta} | Cód: {p.CodigoInterno} | EAN: {p.CodigoBarras}" == escolha);
        }

        ExibirProduto(produtoSelecionado);
    }

    private void ExibirProduto(ProdutoModel produto)
    {
        DescricaoLabel.Text = produto.DescricaoCompleta;
        CodigoLabel.Text = "Código: " + produto.CodigoInterno + " / Barras: " + produto.CodigoBarras;
        // C formats the price as currency and N3 shows stock with three decimals, so 12.5 becomes
        // 12.500 in the current culture.
        PrecoVendaLabel.Text = $"Preço de Venda: {produto.PrecoVenda:C}";
        EstoqueLabel.Text = $"Estoque: {produto.Estoque:N3}";
        ProdutoCard.IsVisible = true;
    }

    private async void OnLerCodigoClicked(object sender, EventArgs e)
    {
        try
        {
            var paginaLeitor = new LeitorCodigoPage();

            // Subscribes before the reader page is pushed.
            paginaLeitor.CodigoLido += async (codigo) =>
            {
                BuscaEntry.Text = codigo;       // ← atualiza o Entry
                await MainThread.InvokeOnMainThreadAsync(() =>
                {
                    OnBuscarProduto(this, EventArgs.Empty);  // ← chama o handler existente diretamente!
                    return Task.CompletedTask;
                });
            };

            await Navigation.PushModalAsync(paginaLeitor);
        }
        catch (Exception ex)
        {
            // Catches only failures raised while creating or pushing the reader page.
            await DisplayAlert("Erro", "Não foi possível abrir a câmera: " + ex.Message, "OK");
        }
    }
}
