/*
 * Popup that lists a sale's items under a heading showing the sale number; its close button
 * dismisses it.
 */
using CommunityToolkit.Maui.Views;
using ComercialAPP.Models;

namespace ComercialAPP.Views;

public partial class ProdutosVendaPopup : Popup
{
    public ProdutosVendaPopup(List<VendaDModel> itens, int codigoVenda)
    {
        InitializeComponent();

        LblVenda.Text = $"Produtos da venda #{codigoVenda}";
        ItensCollection.ItemsSource = itens;
    }

    private async void OnFecharClicked(object sender, EventArgs e)
    {
        await CloseAsync();
    }
}
