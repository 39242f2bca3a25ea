/*
 * Lists the sales in a date range and shows their summed total. Dates can come from a calendar
 * picker or be typed into a masked text entry; picker changes are copied into the entries, and a
 * search copies the parsed entries back into the pickers. A search validates both dates, asks
 * VendasService for the sales of the stored CNPJ, refills the bound collection and sums
 * TotalVenda. Each sale's button loads its items into a popup, and the remaining buttons push or
 * pop pages.
 */
using CommunityToolkit.Maui.Views;
using ComercialAPP.Models;
using ComercialAPP.Services;
using System.Collections.ObjectModel;
using System.Globalization;

namespace ComercialAPP.Views;

public partial class VendasPage : ContentPage
{
    private readonly VendasService _vendaService = new();
    /// <summary>
    /// Bound once as ItemsSource in the constructor; searches clear and refill this same instance
    /// so the bound list updates.
    /// </summary>
    private readonly ObservableCollection<VendaCModel> _vendas = new();

    public VendasPage()
    {
        InitializeComponent();

        VendasCollection.ItemsSource = _vendas;

        // Pickers and entries both start at today, so an immediate search covers a single day.
        var hoje = DateTime.Today;

        DataInicioPicker.Date = hoje;
        DataFimPicker.Date = hoje;

        DataInicioEntry.Text = hoje.ToString("dd/MM/yyyy");
        DataFimEntry.Text = hoje.ToString("dd/MM/yyyy");
    }

    // ========================================================
    // CALENDÁRIO
    // ========================================================

    private void OnAbrirCalendarioInicioClicked(object sender, EventArgs e)
    {
        // Focusing the picker opens its calendar; the chosen date reaches the entry through
        // OnDataInicioSelecionada.
        DataInicioPicker.Focus();
    }

    private void OnAbrirCalendarioFimClicked(object sender, EventArgs e)
    {
        DataFimPicker.Focus();
    }

    private void OnDataInicioSelecionada(object sender, DateChangedEventArgs e)
    {
        // Setting Text raises TextChanged, so the mask runs again; an already formatted date comes
        // out unchanged.
        DataInicioEntry.Text = e.NewDate?.ToString("dd/MM/yyyy");
    }

    private void OnDataFimSelecionada(object sender, DateChangedEventArgs e)
    {
        DataFimEntry.Text = e.NewDate?.ToString("dd/MM/yyyy");
    }

    // ========================================================
    // MÁSCARA DE DATA
    // ========================================================

    private void OnDataInicioTextChanged(object sender, TextChangedEventArgs e)
    {
        AplicarMascaraData(DataInicioEntry, e);
    }

    private void OnDataFimTextChanged(object sender, TextChangedEventArgs e)
    {
        AplicarMascaraData(DataFimEntry, e);
    }

    private void AplicarMascaraData(Entry entry, TextChangedEventArgs e)
    {
        // Empty or blank text is left alone so the user can clear the field.
        if (string.IsNullOrWhiteSpace(e.NewTextValue))
            return;

        // Keeps only digits, caps them at eight and inserts slashes after the day and month;
        // typing "3112202" gives "31/12202" and then "31/12/202".
        var numeros = new string(e.NewTextValue.Where(char.IsDigit).ToArray());

        if (numeros.Length > 8)
            numeros = numeros.Substring(0, 8);

        string resultado = numeros;

        if (numeros.Length > 2)
            resultado = numeros.Insert(2, "/");

        if (numeros.Length > 4)
            resultado = resultado.Insert(5, "/");

        // Assigning Text raises TextChanged again; that second pass produces the same string, so
        // this check stops the loop.
        if (entry.Text != resultado)
            entry.Text = resultado;
    }

    // ========================================================
    // BUSCAR VENDAS
    // ========================================================

    private async void OnBuscarClicked(object? sender, EventArgs e)
    {
        try
        {
            // Only the exact dd/MM/yyyy form parses, so a half-typed value such as "31/12/202" is
            // rejected with an alert.
            if (!DateTime.TryParseExact(
                    DataInicioEntry.Text,
                    "dd/MM/yyyy",
                    CultureInfo.GetCultureInfo("pt-BR"),
                    DateTimeStyles.None,
                    out var dataInicio))
            {
                await DisplayAlert(
                    "Atenção",
                    "Data inicial inválida.",
                    "OK");
                return;
            }

            if (!DateTime.TryParseExact(
                    DataFimEntry.Text,
                    "dd/MM/yyyy",
                    CultureInfo.GetCultureInfo("pt-BR"),
                    DateTimeStyles.None,
                    out var dataFim))
            {
                await DisplayAlert(
                    "Atenção",
                    "Data final inválida.",
                    "OK");
                return;
            }

            // Equal dates are allowed and search a single day.
            if (dataFim < dataInicio)
            {
                await DisplayAlert(
                    "Atenção",
                    "A data final não pode ser menor que a data inicial.",
                    "OK");
                return;
            }

            // The pickers are synced so the calendar shows the typed dates, and their values are
            // what the service receives below.
            DataInicioPicker.Date = dataInicio;
            DataFimPicker.Date = dataFim;

            // Falls back to an empty string when no CNPJ has been stored.
            var cnpj = Preferences.Get("CNPJ", "");

            List<VendaCModel>? vendas = await _vendaService.BuscarVendas(
                cnpj,
                DataInicioPicker.Date.Value,
                DataFimPicker.Date.Value);

            // The list is cleared before refilling; if the service returns null, it stays empty
            // and the total shows zero.
            _vendas.Clear();

            decimal total = 0;

            if (vendas != null)
            {
                foreach (var venda in vendas)
                {
                    _vendas.Add(venda);
                    total += venda.TotalVenda;
                }
            }

            // "C2" formats the total as currency in the current culture.
            TotalPeriodoLabel.Text = total.ToString("C2");
        }
        catch (Exception ex)
        {
            await DisplayAlert(
                "Erro",
                $"Não foi possível buscar as vendas.\n{ex.Message}",
                "OK");
        }
    }

    // ========================================================
    // PRODUTOS DA VENDA
    // ========================================================

    private async void OnVerProdutosClicked(object sender, EventArgs e)
    {
        try
        {
            // The button's CommandParameter carries the sale code; a value Convert.ToInt32 cannot
            // convert throws and is reported by the catch below.
            if (sender is not Button btn || btn.CommandParameter == null)
                return;

            int codigoVenda = Convert.ToInt32(btn.CommandParameter);

            var cnpj = Preferences.Get("CNPJ", "");

            List<VendaDModel>? itens =
                await _vendaService.BuscarProdutosVenda(codigoVenda, cnpj);

            // A null or empty result shows a message instead of an empty popup.
            if (itens == null || itens.Count == 0)
            {
                await DisplayAlert(
                    "Produtos",
                    "Nenhum produto encontrado para esta venda.",
                    "OK");
                return;
            }

            var popup = new ProdutosVendaPopup(itens, codigoVenda);

            this.ShowPopup(popup);
        }
        catch (Exception ex)
        {
            await DisplayAlert(
                "Erro",
                $"Não foi possível carregar os produtos da venda.\n{ex.Message}",
                "OK");
        }
    }

    private async void OnVoltarClicked(object sender, EventArgs e)
    {
        await Navigation.PopAsync();
    }

    private async void OnMenuClicked(object sender, EventArgs e)
    {
        // Each tap pushes a new page instance onto the navigation stack.
        await Navigation.PushAsync(new MenuPage());
    }

    private async void OnNovaClicked(object sender, EventArgs e)
    {
        await Navigation.PushAsync(new NovaVendaPage());
    }

    private async void OnProdutosClicked(object sender, EventArgs e)
    {
        await Navigation.PushAsync(new ListagemProdutosPage());
    }
}
