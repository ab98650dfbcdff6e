/*
 * Plain vehicle record with auto-properties and no change notification, unlike the ModelBase
 * types. The constructor fills in defaults, including a new Pessoa as the owner.
 */
namespace Lorlaren.Core.Model
{
    public sealed class Veiculo
    {
        public int Id { get; set; }

        public AtivoInativo IsAtivo { get; set; }

        public Pessoa Proprietario { get; set; }

        public string Placa { get; set; }

        public UnidadeFederativa Uf { get; set; }

        public string Renavam { get; set; }

        public VeiculoRodado TipoRodado { get; set; }

        public VeiculoCarroceria TipoCarroceria { get; set; }

        public bool IsProprio
        {
            get
            {
                // IsProprio is true when there is no owner or when the owner's Id is zero. An
                // owner without an assigned Id therefore counts the same as having no owner.
                if (this.Proprietario != null)
                    return this.Proprietario.Id == 0L;
                return true;
            }
        }

        public Veiculo()
        {
            this.Id = 0;
            this.IsAtivo = AtivoInativo.Ativo;
            this.Proprietario = new Pessoa();
            this.Placa = string.Empty;
            this.Uf = UnidadeFederativa.SP;
            this.Renavam = string.Empty;
            this.TipoRodado = VeiculoRodado.Outros;
            this.TipoCarroceria = VeiculoCarroceria.Aberta;
        }
    }
}
