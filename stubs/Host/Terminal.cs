// Part of the phone stand-in: the phone's screen and touch as text. It prints the page on screen and
// takes a person's commands (type into an entry, tap a button, pick an item, go back, hand the camera
// a code) and answers to the app's dialogs.
using System.Collections.Concurrent;
using System.Text;
using ZXing.Net.Maui.Controls;

namespace ComercialAPP.Host;

public class Terminal : IUsuario
{
    const string Ajuda = """
        Comandos:
          digitar <n> <texto>   apaga o campo n e digita o texto
          tocar <n|texto>       toca o botão n (ou o botão com esse texto)
          escolher <n> <item>   escolhe o item (número) da lista de opções n
          voltar                botão voltar do aparelho
          camera <código>       a câmera lê o código de barras
          mostrar               mostra a tela de novo
          sair                  desliga o aparelho
        Um diálogo pede a resposta na linha seguinte.
        """;

    readonly TextWriter _saida;
    readonly StringWriter _registro = new();
    readonly List<Element> _numerados = new();

    public Terminal(TextWriter saida, string? arquivoPreferencias)
    {
        _saida = saida;
        Telefone = new Telefone(this, arquivoPreferencias);
    }

    public Telefone Telefone { get; }

    /// <summary>Lines the person types: commands, and the answers to dialogs.</summary>
    public BlockingCollection<string> Entrada { get; } = new();

    /// <summary>How long a dialog waits for its answer before it is taken as cancelled.</summary>
    public TimeSpan EsperaPorResposta { get; set; } = Timeout.InfiniteTimeSpan;

    /// <summary>Reads commands from the console until "sair" or its end.</summary>
    public void Rodar()
    {
        new Thread(() =>
        {
            string? linha;
            while ((linha = Console.ReadLine()) != null)
                Entrada.Add(linha);
            Entrada.CompleteAdding();
        }) { IsBackground = true }.Start();

        Escrever(Ajuda);
        Mostrar();
        while (!Entrada.IsCompleted)
        {
            if (Entrada.TryTake(out var comando, 100))
            {
                if (comando.Trim() == "sair")
                    return;
                Executar(comando);
            }
            else if (Telefone.Processar())
                Mostrar();
        }
    }

    /// <summary>
    /// Runs one command, lets the app finish what it starts, and prints the screen; returns what was
    /// shown meanwhile, dialogs included.
    /// </summary>
    public string Executar(string comando)
    {
        _registro.GetStringBuilder().Clear();
        Escrever("> " + comando);
        var partes = comando.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        try
        {
            switch (partes.FirstOrDefault())
            {
                case "digitar":
                    var entry = (InputView)Numerado(partes[1]);
                    entry.Text = "";
                    foreach (var c in partes.ElementAtOrDefault(2) ?? "")
                        if (entry.MaxLength < 0 || entry.Text.Length < entry.MaxLength)
                            entry.Text += c;
                    break;
                case "tocar":
                    var alvo = string.Join(' ', partes.Skip(1));
                    var botao = int.TryParse(alvo, out _)
                        ? (Button)Numerado(alvo)
                        : _numerados.OfType<Button>().First(b => b.Text?.Replace('\n', ' ') == alvo);
                    botao.SendClicked();
                    break;
                case "escolher":
                    ((Picker)Numerado(partes[1])).SelectedIndex = int.Parse(partes[2]) - 1;
                    break;
                case "voltar":
                    var navegacao = Telefone.Janela.Navigation;
                    if (navegacao.ModalStack.Count > 0)
                        navegacao.PopModalAsync();
                    else
                        Telefone.PaginaAtual.Navigation.PopAsync();
                    break;
                case "camera":
                    Descendentes(Telefone.PaginaAtual).OfType<CameraBarcodeReaderView>().First().Ler(partes[1]);
                    break;
                case "mostrar" or null:
                    break;
                default:
                    Escrever(Ajuda);
                    return "";
            }
        }
        catch (Exception ex) when (ex is IndexOutOfRangeException or ArgumentOutOfRangeException
                                       or InvalidCastException or InvalidOperationException or FormatException)
        {
            Escrever("Comando não entendido: " + comando);
        }
        Telefone.Processar();
        Mostrar();
        return _registro.ToString();
    }

    void Escrever(string linha)
    {
        _saida.WriteLine(linha);
        _registro.WriteLine(linha);
    }

    Element Numerado(string numero) => _numerados[int.Parse(numero) - 1];

    public void Mostrar()
    {
        var texto = new StringBuilder();
        var pagina = Telefone.PaginaAtual;
        _numerados.Clear();
        texto.AppendLine($"===== {pagina.Title} =====");
        Descrever(pagina, texto, "");
        Escrever(texto.ToString().TrimEnd());
    }

    void Descrever(Element elemento, StringBuilder texto, string recuo)
    {
        if (elemento is DatePicker calendario)
        {
            calendario.FocusChangeRequested -= AbrirCalendario;
            calendario.FocusChangeRequested += AbrirCalendario;
        }
        if (elemento is VisualElement { IsVisible: false } or VisualElement { Opacity: 0 })
            return;

        switch (elemento)
        {
            case Label label:
                if (!string.IsNullOrEmpty(label.Text))
                    texto.AppendLine(recuo + label.Text);
                return;
            case Entry entry:
                var valor = entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text;
                texto.AppendLine($"{recuo}[{Numerar(entry)}] ✎ {entry.Placeholder}: {valor}");
                return;
            case Button button:
                texto.AppendLine($"{recuo}[{Numerar(button)}] ({button.Text?.Replace('\n', ' ')})");
                return;
            case Picker picker:
                var itens = picker.Items.Select((item, i) => $"{i + 1}. {item}");
                var escolhido = picker.SelectedIndex >= 0 ? picker.Items[picker.SelectedIndex] : "";
                texto.AppendLine($"{recuo}[{Numerar(picker)}] ▾ {picker.Title}: {escolhido}  ({string.Join(" | ", itens)})");
                return;
            case CameraBarcodeReaderView:
                texto.AppendLine(recuo + "[câmera ligada: camera <código>]");
                return;
            case ItemsView lista:
                int linha = 0;
                foreach (var linhaDados in lista.ItemsSource ?? Array.Empty<object>())
                {
                    var visual = (View)lista.ItemTemplate.CreateContent();
                    visual.BindingContext = linhaDados;
                    texto.AppendLine($"{recuo}-- {++linha} --");
                    Descrever(visual, texto, recuo + "   ");
                }
                return;
        }

        foreach (var filho in ((IVisualTreeElement)elemento).GetVisualChildren().OfType<Element>())
            Descrever(filho, texto, recuo);
    }

    /// <summary>The phone's calendar, opened by focusing a date picker: it asks for the date.</summary>
    void AbrirCalendario(object? sender, VisualElement.FocusRequestArgs e)
    {
        var calendario = (DatePicker)sender!;
        var data = Pergunta("Calendário", "data (dd/MM/aaaa)", calendario.Date?.ToString("dd/MM/yyyy"));
        if (DateTime.TryParseExact(data, "dd/MM/yyyy", null, System.Globalization.DateTimeStyles.None, out var escolhida))
            calendario.Date = escolhida;
        e.Result = true;
    }

    int Numerar(Element elemento)
    {
        _numerados.Add(elemento);
        return _numerados.Count;
    }

    static IEnumerable<Element> Descendentes(Element elemento) =>
        ((IVisualTreeElement)elemento).GetVisualChildren().OfType<Element>().SelectMany(f => Descendentes(f).Prepend(f));

    string? Ler()
    {
        var linha = Entrada.TryTake(out var l, EsperaPorResposta) ? l : null;
        Escrever("? " + linha);
        return linha;
    }

    public bool Alerta(string titulo, string mensagem, string? aceitar, string cancelar)
    {
        Escrever($"*** {titulo}: {mensagem}");
        // An alert with only a cancel button returns false at once without reading a line. On a
        // phone, DisplayAlert waits for the tap before its task completes.
        if (aceitar == null)
        {
            Escrever($"    [{cancelar}]");
            return false;
        }
        Escrever($"    1. {aceitar}   0. {cancelar}");
        return Ler()?.Trim() == "1";
    }

    public string? Escolha(string titulo, string? cancelar, string[] botoes)
    {
        Escrever($"*** {titulo}");
        for (int i = 0; i < botoes.Length; i++)
            Escrever($"    {i + 1}. {botoes[i]}");
        Escrever($"    0. {cancelar}");
        return int.TryParse(Ler(), out var n) && n > 0 && n <= botoes.Length ? botoes[n - 1] : cancelar;
    }

    public string? Pergunta(string titulo, string mensagem, string? inicial)
    {
        Escrever($"*** {titulo}: {mensagem}  (Enter mantém \"{inicial}\"; \"-\" cancela)");
        var resposta = Ler();
        return resposta == "-" || resposta == null ? null : resposta == "" ? inicial : resposta;
    }
}
