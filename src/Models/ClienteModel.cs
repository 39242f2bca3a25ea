namespace ComercialAPP.Models
{
    /// <summary>
    /// A client that a new sale can be made for.
    /// </summary>
    public class ClienteModel
    {
        public int Codigo { get; set; }
        public string Nome { get; set; } = "";
        public string Endereco { get; set; } = "";
    }
}
