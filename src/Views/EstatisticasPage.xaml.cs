/*
 * Shows payment statistics for a company id read from preferences, over a period chosen by three
 * tab buttons. A tab click sets the mode string, restyles the tabs and starts a new fetch. Each
 * fetch copies the mode first, so a late reply for a tab that is no longer selected is ignored.
 * Results fill the labels, with most values shown as currency, and a null result shows an error
 * alert instead.
 */
using ComercialAPP.Services;

namespace ComercialAPP.Views;

public partial class EstatisticasPage : ContentPage
{
    string _modo = "DIA";
    /// <summary>
    /// The id is read once, when the page is built, and "0" is used if nothing is stored.
    /// </summary>
    string _cnpj = Preferences.Get("CNPJ", "0");

    readonly BuscaEstatisticasService _service;

    public EstatisticasPage()
    {
        InitializeComponent();

        _service = new BuscaEstatisticasService();

        // The call is async void and is not awaited, so the constructor returns before any data
        // arrives.
        CarregarEstatisticas();
        AtualizarTabs();
    }

    private async void CarregarEstatisticas()
    {
        // The mode is copied before the await so it can be compared with the current mode
        // afterwards.
        string modo = _modo;
        DateTime inicial;
        DateTime final;

        if (_modo == "DIA")
        {
            inicial = DateTime.Today;
            final = DateTime.Today;
        }
        else if (_modo == "MES")
        {
            inicial = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            // For example, 1 February plus one month is 1 March, and minus one day gives the last
            // day of February.
            final = inicial.AddMonths(1).AddDays(-1);
        }
        else
        {
            // The range is the two previous whole months plus the current month so far. For
            // example, if today is in May, it runs from 1 March to today.
            var dataBase = DateTime.Today.AddMonths(-2);
            inicial = new DateTime(dataBase.Year, dataBase.Month, 1);
            final = DateTime.Today;
        }

        var resultado = await _service.BuscarEstatisticaPagamentosAsync(
            _cnpj,
            inicial,
            final
        );

        // A reply for a tab that is no longer selected is dropped.
        if (modo != _modo)
            return;

        if (resultado == null)
        {
            await DisplayAlert("Erro", "Não foi possível carregar as estatísticas.", "OK");
            return;
        }

        LblFaturamento.Text = resultado.Faturamento.ToString("C");
        LblVendas.Text = resultado.QuantidadeVendas.ToString();
        LblTicketMedio.Text = resultado.TicketMedio.ToString("C");

        LblDinheiro.Text = resultado.Dinheiro.ToString("C");
        LblCartao.Text = resultado.Cartao.ToString("C");
        LblPIX.Text = resultado.PIX.ToString("C");
        LblCrediario.Text = resultado.Crediario.ToString("C");
    }

    private void OnTabClicked(object sender, EventArgs e)
    {
        // Any sender other than BtnHoje or BtnMes selects TRIMESTRE.
        if (sender == BtnHoje)
            _modo = "DIA";
        else if (sender == BtnMes)
            _modo = "MES";
        else
            _modo = "TRIMESTRE";

        AtualizarTabs();
        CarregarEstatisticas();
    }

    private void AtualizarTabs()
    {
        // The selected tab gets a blue fill with white text, and the others get a light fill with
        // blue text. These strings must match the ones set in OnTabClicked.
        BtnHoje.BackgroundColor = _modo == "DIA"
            ? Color.FromArgb("#0078D7")
            : Color.FromArgb("#EAF3FF");

        BtnHoje.TextColor = _modo == "DIA"
            ? Colors.White
            : Color.FromArgb("#0078D7");

        BtnMes.BackgroundColor = _modo == "MES"
            ? Color.FromArgb("#0078D7")
            : Color.FromArgb("#EAF3FF");

        BtnMes.TextColor = _modo == "MES"
            ? Colors.White
            : Color.FromArgb("#0078D7");

        BtnTrimestre.BackgroundColor = _modo == "TRIMESTRE"
            ? Color.FromArgb("#0078D7")
            : Color.FromArgb("#EAF3FF");

        BtnTrimestre.TextColor = _modo == "TRIMESTRE"
            ? Colors.White
            : Color.FromArgb("#0078D7");
    }

    private async void OnVoltarClicked(object sender, EventArgs e)
    {
        // When this page is the root of the stack there is nothing to pop, so the menu is pushed
        // instead.
        if (Navigation.NavigationStack.Count > 1)
        {
            await Navigation.PopAsync();
        }
        else
        {
            await Navigation.PushAsync(new MenuPage());
        }
    }
}
