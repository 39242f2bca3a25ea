/*
 * Lists inventories, reloading them each time the page appears, and opens a counting page for the
 * chosen inventory, either from a selected row or from a button whose binding context is that
 * inventory.
 */
using ComercialAPP.Models;
using ComercialAPP.Services;
using Microsoft.Maui.Controls;
using System;
using System.Linq;

namespace ComercialAPP.Views
{
    public partial class InventarioPage : ContentPage
    {
        public InventarioPage()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Reloading here, not in the constructor, refreshes the list after returning from the
            // counting page.
            var inventarios = await InventarioService.BuscarInventariosAsync();

            InventarioListView.ItemsSource = inventarios;
        }
        private async void InventarioListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selecionada = e.CurrentSelection.FirstOrDefault() as InventarioModel;
            if (selecionada != null)
            {
                // Clearing lets the same row be chosen again; the SelectionChanged event this
                // raises has an empty selection, so the null check skips it.
                InventarioListView.SelectedItem = null;

                await Navigation.PushAsync(new ContagemInventarioPage(selecionada));

            }
        }
        private async void OnRealizarContagemClicked(object sender, EventArgs e)
        {
            // Pega o item da linha que chamou o evento
            if (sender is Button button && button.BindingContext is InventarioModel inv)
            {
                await Navigation.PushAsync(new ContagemInventarioPage(inv));
            }
        }
    }
}
