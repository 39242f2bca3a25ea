using ComercialAPP.ViewsModels;

namespace ComercialAPP.Views;

/// <summary>
/// Access mode chosen on the settings page.
/// </summary>
public enum TipoAcesso
{
    Interno,
    Externo
}
