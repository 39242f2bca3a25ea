/*
 * Runs stock counting for one inventory: the product list is loaded each time the page appears,
 * and each searched code is looked up, checked against that list unless the inventory type is
 * TOTAL, and given a typed quantity that is added to the previous count. Because the search
 * handler reads _produtosInventario, a search relies on OnAppearing having loaded the list first.
 * After a save, and when the inventory turns out to be closed, the list is reloaded.
 */
using ComercialAPP.Models;
using ComercialAPP.Services;

namespace ComercialAPP.Views;

public partial class ContagemInventarioPage : ContentPage
{
    private string _codigoInventario;
    private string _tipoInventario;
    private string _codSecao;
    private string _codProduto;
    private string _codFamilia;
    /// <summary>
    /// Filled by CarregarProdutosInventarioAsync and stays null until the first load finishes.
    /// </summary>
    private List<ProdutoInventarioModel> _produtosInventario;

    public ContagemInventarioPage(InventarioModel inventario)
    {
        InitializeComponent();
        _codigoInventario = inventario.CodigoInventario.ToString();
        _tipoInventario = inventario.TipoInventario;
        _codSecao = inventario.CodSecao;
        _codProduto = inventario.CodProduto;
        _codFamilia = inventario.CodFamilia;
        LblInventario.Text = $"Contagem do Inventário: {_codigoInventario}";
    }

    /// <summary>
    /// The list reloads every time the page appears, so counts saved elsewhere show up when
    /// returning to it.
    /// </summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await CarregarProdutosInventarioAsync();
    }

    private async Task CarregarProdutosInventarioAsync()
    {
        // The type is compared ignoring case, so "total" also matches. TOTAL inventories list the
        // products already counted, while other types list the products the inventory allows.
        if (_tipoInventario.Equals("TOTAL", StringComparison.OrdinalIgnoreCase))
        {
            _produtosInventario = await InventarioService.BuscarProdutosContabilizadosAsync(_codigoInventario);
        }
        else
        {
            _produtosInventario = await InventarioService.BuscarProdutosInventarioAsync(_codigoInventario);
        }

        ProdutosInventarioListView.ItemsSource = _produtosInventario;
        // The list is hidden only for a TOTAL inventory with nothing counted yet; any other type
        // always shows it, even when it is empty.
        ProdutosInventarioListView.IsVisible = !_tipoInventario.Equals("TOTAL", StringComparison.OrdinalIgnoreCase) || _produtosInventario.Any();
    }

    private async void OnBuscarProdutoClicked(object sender, EventArgs e)
    {
        string codigo = EntryCodigoProduto.Text?.Trim();
        if (string.IsNullOrEmpty(codigo))
        {
            await DisplayAlert("Atenção", "Informe o código ou EAN do produto.", "OK");
            return;
        }

        var resultado = await ProdutoService.BuscarProdutosAsync(codigo);

        if (resultado == null || !resultado.Any())
        {
            await DisplayAlert("Produto não encontrado", "O produto informado não foi localizado.", "OK");
            EntryCodigoProduto.Text = string.Empty;
            return;
        }

        // The typed text or the internal code of the first match must be in the loaded list, so a
        // barcode is accepted when it maps to an inventory product; every product belongs to a TOTAL inventory.
        var valida = _produtosInventario.FirstOrDefault(p => p.CodigoProduto == codigo || p.CodigoProduto == resultado.First().CodigoInterno);

        // For TOTAL a product with no match still passes, so any product found by the search can
        // be counted.
        if (valida == null && !_tipoInventario.Equals("TOTAL", StringComparison.OrdinalIgnoreCase))
        {
            await DisplayAlert("Produto não permitido", "Este produto não faz parte do inventário selecionado.", "OK");
            return;
        }

        var produto = resultado.First();
        LblDescricaoProduto.Text = produto.DescricaoCompleta;

        var contagemAnterior = await InventarioService.ObterContagemAnteriorAsync(_codigoInventario, produto.CodigoInterno);
        LblContagemAnterior.Text = $"Contagem anterior: {contagemAnterior}";

        string input = await DisplayPromptAsync(
                        "Quantidade Conferida",
                        $"Produto: {produto.DescricaoCompleta}",
               "OK",
                        "Cancel",
                        keyboard: Keyboard.Default,
                        initialValue: "1");

        if (string.IsNullOrWhiteSpace(input))
            return;

        // With the comma turned into a point, "2,5" parses as 2.5 under the invariant culture.
        input = input.Replace(",", ".");

        if (!float.TryParse(input, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float qtdDigitada))
        {
            await DisplayAlert("Erro", "Quantidade inválida.", "OK");
            return;
        }

        bool permiteDecimal = await InventarioService.ProdutoPermiteDecimalAsync(produto.CodigoInterno);
        // The fractional part decides: 2.5 % 1 is 0.5, so it is rejected, while 3 % 1 is 0 and is
        // accepted.
        if (!permiteDecimal && qtdDigitada % 1 != 0)
        {
            await DisplayAlert("Erro", "Produto não permite quantidade decimal.", "OK");
            return;
        }

        // Whether the inventory is open is checked only right before writing. If it is closed,
        // nothing is saved and the list is refreshed.
        bool emAberto = await InventarioService.InventarioEstaAbertoAsync(_codigoInventario);
        if (!emAberto)
        {
            await DisplayAlert("Inventário Finalizado", "Este inventário foi finalizado e não pode mais ser alterado.", "OK");
            await CarregarProdutosInventarioAsync();
            return;
        }

        // The stored value is a running total: a previous count of 3 plus a typed 2 saves 5.
        await InventarioService.AtualizarContagemAsync(_codigoInventario, produto.CodigoInterno, qtdDigitada + contagemAnterior);
        // The entry and labels are cleared so the next product starts from a blank form.
        EntryCodigoProduto.Text = string.Empty;
        LblDescricaoProduto.Text = string.Empty;
        LblContagemAnterior.Text = string.Empty;

        await CarregarProdutosInventarioAsync();
    }
}
