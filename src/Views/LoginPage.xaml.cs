/*
 * Login screen that switches between internal access (pick a company from a list, with server
 * settings saved on the device) and external access (user, password and CNPJ checked remotely).
 * The mode is chosen on startup from saved preferences, and the Interno/Externo buttons can change
 * it later. The Login button reads `_tipoAcesso` to pick which login path to run. On success, each
 * path writes its session values to Preferences and then pushes MenuPage.
 */
using ComercialAPP.Services;
using ComercialAPP.Models;
using Microsoft.Maui.Graphics;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace ComercialAPP.Views;

public partial class LoginPage : ContentPage
{
    /// <summary>
    /// Starting value only; DefinirModoInicial overwrites it from the constructor, and so does
    /// every mode switch.
    /// </summary>
    private TipoAcesso _tipoAcesso = TipoAcesso.Interno;

    private readonly AuthService _authService = new AuthService();

    public LoginPage()
    {
        InitializeComponent();
        // This is async void, so the constructor returns before the company list has loaded.
        DefinirModoInicial();
    }

    private async void DefinirModoInicial()
    {
        var temConfiguracaoInterna = TemConfiguracaoInternaSalva();

        if (temConfiguracaoInterna)
        {
            AtivarModoInterno();
            await CarregarEmpresas();
        }
        else
        {
            AtivarModoExterno();
        }
    }

    /// <summary>
    /// Both values must be non-blank: an IP with an empty database name still counts as no internal
    /// configuration, and the page opens in external mode.
    /// </summary>
    private bool TemConfiguracaoInternaSalva()
    {
        var ip = Preferences.Get("ip_servidor", string.Empty);
        var banco = Preferences.Get("banco_dados", string.Empty);

        return !string.IsNullOrWhiteSpace(ip) && !string.IsNullOrWhiteSpace(banco);
    }

    private async Task CarregarEmpresas()
    {
        try
        {
            var empresas = await _authService.GetEmpresasAsync();

            // The list is assigned even when it is null or empty, which clears any earlier items.
            EmpresaPicker.ItemsSource = empresas;

            if (empresas != null && empresas.Count > 0)
            {
                // Selects the first company only when there is one, so with a single company the
                // user can log in without touching the picker.
                EmpresaPicker.SelectedIndex = 0;
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Erro", "Não foi possível carregar as empresas.\n" + ex.Message, "OK");
        }
    }

    private async void OnCfgClicked(object sender, EventArgs e)
    {
        await Navigation.PushAsync(new ConfiguracaoPage());
    }

    private void OnUsuarioTextChanged(object sender, TextChangedEventArgs e)
    {
        // Cleared text is skipped, so deleting everything does not re-enter the handler.
        if (string.IsNullOrEmpty(e.NewTextValue))
            return;

        if (sender is not Entry entry)
            return;

        var texto = e.NewTextValue.ToUpper();

        // Setting Text raises this event again; the comparison stops the loop. Typing "ana" sets
        // "ANA", and the second call sees equal text and does nothing.
        if (entry.Text != texto)
            entry.Text = texto;
    }

    private async void OnInternoClicked(object sender, EventArgs e)
    {
        AtivarModoInterno();

        // Companies are loaded only once. If an earlier load threw, ItemsSource is still null and
        // this click tries again.
        if (EmpresaPicker.ItemsSource == null)
            await CarregarEmpresas();
    }

    private void OnExternoClicked(object sender, EventArgs e)
    {
        AtivarModoExterno();
    }

    private void AtivarModoInterno()
    {
        _tipoAcesso = TipoAcesso.Interno;

        EmpresaLayout.IsVisible = true;
        CnpjLayout.IsVisible = false;

        BtnInterno.BackgroundColor = Color.FromArgb("#0A3D91");
        BtnInterno.TextColor = Colors.White;

        BtnExterno.BackgroundColor = Color.FromArgb("#EEF4FF");
        BtnExterno.TextColor = Color.FromArgb("#0A3D91");

        LblSubtitulo.Text = "Acesse usando a configuração interna da empresa";
        LblModoInfo.Text = "Acesso interno usa a configuração local salva no aparelho.";
        ModoInfoFrame.BackgroundColor = Color.FromArgb("#EEF4FF");
    }

    private void AtivarModoExterno()
    {
        _tipoAcesso = TipoAcesso.Externo;

        EmpresaLayout.IsVisible = false;
        CnpjLayout.IsVisible = true;
        // Pre-fills the CNPJ as it was typed on the last successful external login.
        CnpjEntry.Text = Preferences.Get("Cnpj_Empresa", string.Empty);

        BtnExterno.BackgroundColor = Color.FromArgb("#0A3D91");
        BtnExterno.TextColor = Colors.White;

        BtnInterno.BackgroundColor = Color.FromArgb("#EEF4FF");
        BtnInterno.TextColor = Color.FromArgb("#0A3D91");

        LblSubtitulo.Text = "Acesse externamente com usuário, senha e CNPJ";
        LblModoInfo.Text = "Acesso externo usa autenticação remota e libera funções específicas.";
        ModoInfoFrame.BackgroundColor = Color.FromArgb("#EEF4FF");
    }

    private async void OnLoginClicked(object sender, EventArgs e)
    {
        if (_tipoAcesso == TipoAcesso.Interno)
        {
            await RealizarLoginInterno();
        }
        else
        {
            await RealizarLoginExterno();
        }
    }

    private async Task RealizarLoginInterno()
    {
        // With nothing selected this is null, so Empresa stays null and the check below stops the
        // login.
        var empresaSelecionada = EmpresaPicker.SelectedItem as EmpresaModel;

        var login = new LoginModel
        {
            Usuario = UsuarioEntry.Text?.Trim(),
            Senha = SenhaEntry.Text?.Trim(),
            Empresa = empresaSelecionada?.NomeReduzido
        };

        if (string.IsNullOrWhiteSpace(login.Usuario) ||
            string.IsNullOrWhiteSpace(login.Senha) ||
            string.IsNullOrWhiteSpace(login.Empresa))
        {
            await DisplayAlert("Atenção", "Preencha usuário, senha e empresa.", "OK");
            return;
        }

        try
        {
            var loginOk = await _authService.LoginAsync(login);

            if (!loginOk)
            {
                await DisplayAlert("Erro", "Usuário, senha ou empresa inválidos.", "OK");
                return;
            }

            Preferences.Set("Usuario", login.Usuario ?? "");
            // Stores the code as a string, and an empty string when no company is selected.
            Preferences.Set("CodEmpresa", empresaSelecionada?.Codigo.ToString() ?? "");
            Preferences.Set("TipoAcesso", "INTERNO");
            Preferences.Set("EmpresaNome", empresaSelecionada?.NomeReduzido ?? "");

            await Navigation.PushAsync(new MenuPage());
        }
        catch (Exception ex)
        {
            await DisplayAlert("Erro", "Falha no login interno.\n" + ex.Message, "OK");
        }
    }

    private async Task RealizarLoginExterno()
    {
        var usuario = UsuarioEntry.Text?.Trim() ?? string.Empty;
        var senha = SenhaEntry.Text?.Trim() ?? string.Empty;
        // Keeps only digits, so "12.345.678/0001-90" becomes "12345678000190", and blank input
        // becomes an empty string. That empty string fails the check below.
        var cnpj = SomenteNumeros(CnpjEntry.Text);

        if (string.IsNullOrWhiteSpace(usuario) ||
            string.IsNullOrWhiteSpace(senha) ||
            string.IsNullOrWhiteSpace(cnpj))
        {
            await DisplayAlert("Atenção", "Preencha usuário, senha e CNPJ.", "OK");
            return;
        }

        try
        { 
            var resultado = await _authService.LoginExternoAsync(cnpj, usuario, senha);

            // A non-empty list means success; only its first entry supplies the company and seller
            // codes.
            if (resultado.Count > 0)
            {
                Preferences.Set("Usuario", usuario);
                Preferences.Set("CNPJ", cnpj);
                Preferences.Set("TipoAcesso", "EXTERNO");
                Preferences.Set("CodEmpresa", resultado[0].Codigo.ToString() ?? "");
                Preferences.Set("CodVendedor", resultado[0].CodVendedor.ToString());
                // Saves the raw entry text, including any formatting, unlike the digits-only
                // "CNPJ" key above. AtivarModoExterno shows this value as typed.
                Preferences.Set("Cnpj_Empresa", CnpjEntry.Text);

                await Navigation.PushAsync(new MenuPage());
            }
            else
            {
                await DisplayAlert("Erro", "Usuário, senha ou CNPJ inválidos.", "OK");
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Erro", "Falha no login externo.\n" + ex.Message, "OK");
        }
    }

    private string SomenteNumeros(string? texto)
    {
        if (string.IsNullOrWhiteSpace(texto))
            return string.Empty;

        // char.IsDigit accepts any Unicode decimal digit, not just 0–9.
        return new string(texto.Where(char.IsDigit).ToArray());
    }
}

/// <summary>
/// Success flag, message and optional company code and name for an external login attempt; every
/// member may be left unset.
/// </summary>
public class LoginExternoResult
{
    public bool Sucesso { get; set; }
    public string? Mensagem { get; set; }
    public int? CodEmpresa { get; set; }
    public string? Empresa { get; set; }
}
