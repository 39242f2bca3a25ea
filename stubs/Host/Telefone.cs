// Stand-in for the phone that runs ComercialAPP (no device or MAUI workload here): it supplies what
// a phone's MAUI platform supplies (the main thread, Preferences storage, the window and page
// handlers, the dialogs and the pt-BR locale) and starts the app through MauiProgram.CreateMauiApp().
using System.Collections.Concurrent;
using System.Globalization;
using System.Reflection;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Handlers;

namespace ComercialAPP.Host;

/// <summary>What the person holding the phone answers to a dialog.</summary>
public interface IUsuario
{
    bool Alerta(string titulo, string mensagem, string? aceitar, string cancelar);
    string? Escolha(string titulo, string? cancelar, string[] botoes);
    string? Pergunta(string titulo, string mensagem, string? inicial);
}

public class Telefone
{
    readonly FilaPrincipal _fila = new();
    readonly IUsuario _usuario;
    IMauiContext _contexto = null!;

    public Window Janela { get; private set; } = null!;

    public Telefone(IUsuario usuario, string? arquivoPreferencias)
    {
        _usuario = usuario;
        var ptBR = CultureInfo.GetCultureInfo("pt-BR");
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = ptBR;
        CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = ptBR;
        Preferencias = new PreferenciasEmArquivo(arquivoPreferencias);
    }

    public PreferenciasEmArquivo Preferencias { get; }

    /// <summary>Starts the app as the phone's launcher does and opens its window.</summary>
    public void Ligar()
    {
        SynchronizationContext.SetSynchronizationContext(_fila);
        DispatcherProvider.SetCurrent(new Despachante(_fila));
        var mauiApp = MauiProgram.CreateMauiApp();
        typeof(Preferences).GetMethod("SetDefault", BindingFlags.NonPublic | BindingFlags.Static)!
            .Invoke(null, new object[] { Preferencias });

        var dialogos = new ServiceCollection();
        dialogos.AddKeyedSingleton<Func<Page, AlertArguments, Task<bool>>>("Microsoft.Maui.Controls.DisplayAlert",
            (_, a) => Task.FromResult(_usuario.Alerta(a.Title, a.Message, a.Accept, a.Cancel)));
        dialogos.AddKeyedSingleton<Func<Page, ActionSheetArguments, Task<string?>>>("Microsoft.Maui.Controls.DisplayActionSheet",
            (_, a) => Task.FromResult(_usuario.Escolha(a.Title, a.Cancel, a.Buttons.ToArray())));
        dialogos.AddKeyedSingleton<Func<Page, PromptArguments, Task<string?>>>("Microsoft.Maui.Controls.DisplayPrompt",
            (_, a) => Task.FromResult(_usuario.Pergunta(a.Title, a.Message, a.InitialValue)));
        _contexto = new MauiContext(new Servicos(dialogos.BuildServiceProvider(), mauiApp.Services));

        var app = mauiApp.Services.GetRequiredService<IApplication>();
        Conectar((Element)app, new HandlerSimples<IApplication>());
        Janela = (Window)app.CreateWindow(null);
        Conectar(Janela, new HandlerSimples<IWindow>());
        Janela.ModalPushing += (_, e) => ConectarPagina(e.Modal);
        ConectarPagina(Janela.Page!);
        ((IWindow)Janela).Created();
        ((IWindow)Janela).Activated();
        Processar();
    }

    /// <summary>The page on screen: the top modal page, else the top of the navigation stack.</summary>
    public Page PaginaAtual
    {
        get
        {
            var modal = Janela.Navigation.ModalStack.LastOrDefault();
            if (modal != null)
                return modal;
            return Janela.Page is NavigationPage nav ? nav.CurrentPage : Janela.Page!;
        }
    }

    /// <summary>Runs the main thread's queue until the app waits on nothing but the person.</summary>
    public bool Processar() => _fila.Processar();

    void Conectar(Element elemento, IElementHandler handler)
    {
        handler.SetMauiContext(_contexto);
        elemento.Handler = handler;
    }

    void ConectarPagina(Page pagina)
    {
        if (pagina.Handler == null)
            Conectar(pagina, pagina is NavigationPage ? new HandlerDaNavegacao(this) : new HandlerDaPagina());
    }

    class HandlerSimples<T> : ElementHandler<T, object> where T : class, IElement
    {
        public HandlerSimples() : base(new PropertyMapper<T>()) { }
        protected override object CreatePlatformElement() => new();
    }

    class HandlerDaPagina : ViewHandler<IView, object>
    {
        public HandlerDaPagina() : base(new PropertyMapper<IView>()) { }
        protected override object CreatePlatformView() => new();
    }

    /// <summary>Shows each new navigation stack at once, as a phone does when its animation ends.</summary>
    class HandlerDaNavegacao : ViewHandler<IStackNavigationView, object>
    {
        public HandlerDaNavegacao(Telefone telefone) : base(new PropertyMapper<IView>(), new CommandMapper<IStackNavigationView, HandlerDaNavegacao>
        {
            ["RequestNavigation"] = (h, v, a) =>
            {
                var pedido = (NavigationRequest)a!;
                foreach (var pagina in pedido.NavigationStack.OfType<Page>())
                    telefone.ConectarPagina(pagina);
                v.NavigationFinished(pedido.NavigationStack);
            }
        })
        { }

        protected override object CreatePlatformView() => new();
    }

    /// <summary>The app's services, with the dialogs of this phone in front of them.</summary>
    class Servicos(IServiceProvider proprios, IServiceProvider app) : IKeyedServiceProvider
    {
        public object? GetService(Type tipo) => proprios.GetService(tipo) ?? app.GetService(tipo);

        public object? GetKeyedService(Type tipo, object? chave) =>
            ((IKeyedServiceProvider)proprios).GetKeyedService(tipo, chave) ?? (app as IKeyedServiceProvider)?.GetKeyedService(tipo, chave);

        public object GetRequiredKeyedService(Type tipo, object? chave) =>
            GetKeyedService(tipo, chave) ?? throw new InvalidOperationException($"Serviço {tipo} não registrado.");
    }
}

/// <summary>
/// The phone's main thread: work posted to it runs in order on the thread that calls Processar,
/// which returns once no posted work and no started async void handler is left.
/// </summary>
public class FilaPrincipal : SynchronizationContext
{
    readonly BlockingCollection<(SendOrPostCallback, object?)> _trabalho = new();
    int _pendentes;

    public Thread? Thread { get; private set; }

    public override void Post(SendOrPostCallback d, object? state) => _trabalho.Add((d, state));

    public override void Send(SendOrPostCallback d, object? state) => throw new NotSupportedException();

    public override void OperationStarted() => Interlocked.Increment(ref _pendentes);

    public override void OperationCompleted() => Interlocked.Decrement(ref _pendentes);

    public bool Processar()
    {
        Thread = Thread.CurrentThread;
        bool trabalhou = false;
        while (_trabalho.TryTake(out var item, _pendentes > 0 ? TimeSpan.FromSeconds(60) : TimeSpan.Zero))
        {
            item.Item1(item.Item2);
            trabalhou = true;
        }
        return trabalhou;
    }
}

class Despachante(FilaPrincipal fila) : IDispatcher, IDispatcherProvider
{
    public bool IsDispatchRequired => Thread.CurrentThread != fila.Thread;

    public bool Dispatch(Action action)
    {
        fila.Post(_ => action(), null);
        return true;
    }

    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        Task.Delay(delay).ContinueWith(_ => Dispatch(action));
        return true;
    }

    public IDispatcherTimer CreateTimer() => throw new NotSupportedException();

    public IDispatcher? GetForCurrentThread() => this;
}

/// <summary>Preferences kept in a JSON file, so that they outlive a restart as on a phone.</summary>
public class PreferenciasEmArquivo(string? arquivo) : IPreferences
{
    readonly Dictionary<string, string> _valores = arquivo != null && File.Exists(arquivo)
        ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(arquivo))!
        : new();

    public bool ContainsKey(string key, string? sharedName = null) => _valores.ContainsKey(key);

    public void Remove(string key, string? sharedName = null) => Gravar(() => _valores.Remove(key));

    public void Clear(string? sharedName = null) => Gravar(_valores.Clear);

    public void Set<T>(string key, T value, string? sharedName = null) =>
        Gravar(() => _valores[key] = Convert.ToString(value, CultureInfo.InvariantCulture) ?? "");

    public T Get<T>(string key, T defaultValue, string? sharedName = null) =>
        _valores.TryGetValue(key, out var valor) ? (T)Convert.ChangeType(valor, typeof(T), CultureInfo.InvariantCulture) : defaultValue;

    void Gravar(Action mudanca)
    {
        lock (_valores)
        {
            mudanca();
            if (arquivo != null)
                File.WriteAllText(arquivo, JsonSerializer.Serialize(_valores));
        }
    }
}
