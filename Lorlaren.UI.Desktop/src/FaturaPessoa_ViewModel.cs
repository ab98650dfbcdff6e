using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using System.Collections.Generic;

namespace Lorlaren.UI.ViewModel
{
    /// <summary>
    /// The pending items of one person, shown by FaturaPessoaPendente_Window: the active invoices of
    /// the given type not yet written off, and the cheques still open.
    /// </summary>
    public class FaturaPessoa_ViewModel : Base_ViewModel
    {
        public sealed class PendenciasPessoa
        {
            public Pessoa Pessoa { get; set; }
            public List<Fatura> FaturasAbertas { get; set; }
            public List<Cheque> ChequesNaoLiquidadoAberto { get; set; }
        }

        public FaturaPessoa_ViewModel(Pessoa pessoa, FaturaTipo tipo)
        {
            using (var conexao = new Conexao())
            {
                CurrentItem = new PendenciasPessoa
                {
                    Pessoa = pessoa,
                    FaturasAbertas = new FaturaDal(conexao).Listar(tipo, status: FaturaStatus.Ativo, isBaixado: false, pessoa: pessoa),
                    ChequesNaoLiquidadoAberto = new ChequeDal(conexao).Listar(pessoa: pessoa, status: StatusCheque.Aberto)
                };
            }
        }

        public PendenciasPessoa CurrentItem { get; }
    }
}
