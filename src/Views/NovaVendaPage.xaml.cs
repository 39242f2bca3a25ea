/*
 * Sale entry page where the user finds a client and products through VendaService, builds a list
 * of chosen items, picks a payment form and finalizes. All lookups use the CNPJ read from
 * Preferences when the page is created. Finalizing saves the sale, prints the receipt only after a
 * successful save, and then clears every field so another sale can start on the same page.
 */
using ComercialAPP.Models;
using ComercialAPP.Services;

namespace ComercialAPP.Views;

public partial class NovaVendaPage : ContentPage
{
    private readonly VendaService _vendaService = new();
    private readonly IReciboPrinter _impressora = new ReciboPrinter();
    /// <summary>
    /// Read once per page instance, so a CNPJ changed in Preferences while this page is open is not
    /// seen by its lookups.
    /// </summary>
    private readonly string _cnpj = Preferences.Get("CNPJ", "");
    private readonly List<ProdutoSelecionadoModel> _itens = new();
    private ClienteModel? _cliente;

    public NovaVendaPage()
    {
        InitializeComponent();
        AtualizarItens();
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();

        // OnAppearing runs every time the page comes back into view; the null check means the
        // payment forms are fetched only on the first appearance.
        if (FormaPagamentoPicker.ItemsSource == null)
            FormaPagamentoPicker.ItemsSource = await _vendaService.BuscarFormasPagamentoAsync(_cnpj);
    }

    private async void OnBuscarClienteClicked(object sender, EventArgs e)
    {
        var clientes = await _vendaService.BuscarClientesAsync(ClienteEntry.Text?.Trim() ?? "", _cnpj);

        if (clientes.Count == 0)
        {
            await DisplayAlert("Cliente", "Nenhum cliente encontrado.", "OK");
            return;
        }

        var cliente = clientes[0];
        // With several matches the user picks by name. A choice that matches no client's name
        // returns without changing the current client. Clients sharing a name all resolve to the
        // first one in the list.
        if (clientes.Count > 1)
        {
            var escolha = await DisplayActionSheet("Selecione o cliente", "Cancelar", null, clientes.Select(c => c.Nome).ToArray());
            cliente = clientes.FirstOrDefault(c => c.Nome == escolha);
            if (cliente == null)
                return;
        }

        _cliente = cliente;
        LblCliente.Text = $"Cliente: {cliente.Nome}";
    }

    private async void OnBuscarProdutoClicked(object sender, EventArgs e)
    {
        var produtos = await _vendaService.BuscarProdutosAsync(ProdutoEntry.Text?.Trim() ?? "", _cnpj);
        ProdutosCollection.ItemsSource = produtos;

        if (produtos.Count == 0)
            await DisplayAlert("Produto", "Nenhum produto encontrado.", "OK");
    }

    private void OnAdicionarClicked(object sender, EventArgs e)
    {
        if (sender is not Button { BindingContext: ProdutoModel produto })
            return;

        // The same product picked again raises its quantity instead of adding a second line.
        int codigo = int.Parse(produto.CodigoInterno);
        // Items are matched by CodigoInterno parsed to int, so picking a product already in the
        // list adds one to that line's Quantidade.
        var item = _itens.FirstOrDefault(p => p.Codigo == codigo);
        if (item != null)
            item.Quantidade++;
        else
            _itens.Add(new ProdutoSelecionadoModel
            {
                Codigo = codigo,
                Descricao = produto.Descricao,
                PrecoUnitario = produto.PrecoVenda
            });

        AtualizarItens();
    }

    private void OnRemoverClicked(object sender, EventArgs e)
    {
        if (sender is Button { BindingContext: ProdutoSelecionadoModel item })
        {
            _itens.Remove(item);
            AtualizarItens();
        }
    }

    private void AtualizarItens()
    {
        // The view is set to null first so that it rebinds to the same list instance. Assigning
        // the same reference again would not show items added, removed or changed in place.
        ItensCollection.ItemsSource = null;
        ItensCollection.ItemsSource = _itens;
        LblTotal.Text = $"Total: {_itens.Sum(p => p.Total):C2}";
    }

    private async void OnFinalizarClicked(object sender, EventArgs e)
    {
        var formaPagamento = FormaPagamentoPicker.SelectedItem as FormaPagamentoModel;

        if (_cliente == null || _itens.Count == 0 || formaPagamento == null)
        {
            await DisplayAlert("Atenção", "Informe o cliente, os produtos e a forma de pagamento.", "OK");
            return;
        }

        string usuario = Preferences.Get("Usuario", "");
        // A missing CodVendedor key falls back to "0", so the sale is saved with seller 0.
        int codVendedor = int.Parse(Preferences.Get("CodVendedor", "0"));

        try
        {
            bool gravou = await _vendaService.InserirVendaAsync(_cliente, _cnpj, codVendedor, _itens, usuario, formaPagamento);

            if (!gravou)
            {
                await DisplayAlert("Erro", "Não foi possível gravar a venda.", "OK");
                return;
            }

            // The receipt total is recomputed from the items, giving the same sum as LblTotal.
            await _impressora.ImprimirVendaAsync(_cliente, _itens, formaPagamento, _itens.Sum(p => p.Total), usuario);
            await DisplayAlert("Venda", "Venda gravada com sucesso.", "OK");

            // The reset runs only after the save and the print both succeed; after a failure the
            // entered sale stays on screen so it can be sent again.
            _cliente = null;
            LblCliente.Text = string.Empty;
            ClienteEntry.Text = string.Empty;
            ProdutoEntry.Text = string.Empty;
            ProdutosCollection.ItemsSource = null;
            FormaPagamentoPicker.SelectedIndex = -1;
            _itens.Clear();
            AtualizarItens();
        }
        catch (Exception ex)
        {
            await DisplayAlert("Erro", $"Não foi possível gravar a venda.\n{ex.Message}", "OK");
        }
    }
}
