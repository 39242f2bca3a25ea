/*
 * Lists products for the CNPJ saved in preferences, loading once on first appearance and again
 * whenever the filter text settles. Each filter edit restarts a one-shot timer whose callback
 * moves to the main thread and calls the same loader. The loader fills one observable collection
 * bound to the list and shows an alert on failure.
 */
using ComercialAPP.Models;
using ComercialAPP.Services;
using System.Collections.ObjectModel;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using System.Timers;

namespace ComercialAPP.Views
{
    public partial class ListagemProdutosPage : ContentPage
    {
        private readonly BuscaProdutosService _service;
        /// <summary>
        /// Read once per page instance; falls back to "0" when no CNPJ is saved.
        /// </summary>
        private readonly string _cnpj = Preferences.Get("CNPJ", "0");
        private ObservableCollection<ProdutoBuscaModel> _produtos;

        private System.Timers.Timer? _debounceTimer;
        /// <summary>
        /// Stops a reload each time the page reappears, such as after returning from a pushed page.
        /// </summary>
        private bool _carregado;

        public ListagemProdutosPage()
        {
            InitializeComponent();

            _service = new BuscaProdutosService(
                Application.Current!.Handler!.MauiContext!.Services.GetService<IConfiguration>()
            );

            _produtos = new ObservableCollection<ProdutoBuscaModel>();
            ProdutosCollection.ItemsSource = _produtos;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (!_carregado)
            {
                _carregado = true;
                CarregarProdutos();
            }
        }

        /// <summary>
        /// Callers cannot await this, so its errors are caught here and shown as an alert.
        /// </summary>
        private async void CarregarProdutos(string filtro = "")
        {
            try
            {
                var lista = await _service.BuscarProdutosAsync(_cnpj, filtro ?? string.Empty);

                await MainThread.InvokeOnMainThreadAsync(() =>
                {
                    _produtos.Clear();
                    foreach (var produto in lista)
                        _produtos.Add(produto);

                    // força rebind da CollectionView
                    ProdutosCollection.ItemsSource = null;
                    ProdutosCollection.ItemsSource = _produtos;
                });
            }
            catch (Exception ex)
            {
                await DisplayAlert("Erro",
                    $"Não foi possível carregar os produtos.\n{ex.Message}",
                    "OK");
            }
        }

        private void OnFiltroChanged(object? sender, TextChangedEventArgs e)
        {
            _debounceTimer?.Stop();
            _debounceTimer?.Dispose();

            // Replacing the timer on each keystroke means only the last change fires, 400 ms after
            // typing stops.
            _debounceTimer = new System.Timers.Timer(400);
            _debounceTimer.AutoReset = false;
            _debounceTimer.Elapsed += (s, _) =>
            {
                // Elapsed runs off the UI thread, so reading the entry and updating the list
                // happen on the main thread.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    CarregarProdutos(FiltroEntry.Text);
                });
            };
            _debounceTimer.Start();
        }

        private async void OnVoltarClicked(object? sender, EventArgs e)
        {
            // On the root page there is nothing to pop, so the menu is pushed instead.
            if (Navigation.NavigationStack.Count > 1)
                await Navigation.PopAsync();
            else
                await Navigation.PushAsync(new MenuPage());
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Keeps a pending search from firing after the page has gone.
            _debounceTimer?.Stop();
            _debounceTimer?.Dispose();
        }
    }
}
