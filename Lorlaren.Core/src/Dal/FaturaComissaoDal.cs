/*
 * Maintains the commission links between an invoice and a person (FaturaComissao), each identified
 * by its pair of Fatura and Pessoa, through a PostgreSQL ADO object chosen in the constructor.
 * Salvar and Excluir run in a transaction and look up the existing pair first. Unless logs are
 * disabled, they write an audit Log through LogDal on the same Conexao before committing. Listar
 * fills in the invoice and person according to the load mode.
 */
using System.Collections.Generic;
using Lorlaren.Core.Model;
using Lorlaren.Core.Dal.Ado;


namespace Lorlaren.Core.Dal
{
    public class FaturaComissaoDal : ClasseDal
    {
        #region Membros da Classe
        private IFaturaComissaoAdo _IFaturaComissaoAdo;
        /// <summary>
        /// Used as Log.Origem; unlike the other DAL classes, this is an instance field rather than
        /// a constant.
        /// </summary>
        private string TabelaOrigem = "Fatura-Comissão";
        #endregion Membros da Classe

        #region Construtor da classe
        public FaturaComissaoDal(Conexao conexao) : base(conexao)
        {
            // Any database model other than PostgreSQL throws NotImplementedException.
            switch (_Conexao.Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    this._IFaturaComissaoAdo = new Ado.Postgresql.FaturaComissaoAdoPg(this._Conexao);
                    break;
                default:
                    throw new System.NotImplementedException();

            }
        }
        #endregion #region Construtor da classe

        #region Métodos da Classe
        public void Salvar(FaturaComissao comissao)
        {
            _Conexao.StartTransaction();
            // The pair is read before the save so the log can quote its old state; a null result
            // marks the operation as an insert.
            FaturaComissao comissaoAntes = null;
            if (!_Conexao.DesativarLogs)
                comissaoAntes = this._IFaturaComissaoAdo.Carregar(comissao.Fatura, comissao.Pessoa);

            this._IFaturaComissaoAdo.Salvar(comissao);

            if (!_Conexao.DesativarLogs)
            {
                string LogDescricao = string.Empty;
                if (comissaoAntes == null)
                {
                    //Está inserindo (foi utilizado LogString())
                    LogDescricao = string.Format("Inseriu a relação fatura-comissão para a fatura Id.: {0}{1}{2}", comissao.Fatura.Id, System.Environment.NewLine, this.LogString(comissao));
                }
                else
                {
                    //Está atualizando
                    LogDescricao = string.Format("Alterou a relação fatura-comissão para a fatura Id.: {0} para a pessoa Id.: {1}.{2}", comissao.Fatura.Id, comissao.Pessoa.Id, System.Environment.NewLine) +
                                    "[Antes]" + System.Environment.NewLine + this.LogString(comissaoAntes) + System.Environment.NewLine +
                                    "[Depois]" + System.Environment.NewLine + this.LogString(comissao);
                }

                Model.Log log = new Model.Log()
                {
                    Origem = this.TabelaOrigem,
                    Operacao = (comissaoAntes == null) ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao,
                    Codigo = comissao.Fatura.Id,
                    Codigo2 = comissao.Pessoa.Id,
                    Descricao = LogDescricao
                };
                new LogDal(_Conexao).Salvar(log);
            }

            if (InTransaction)
                _Conexao.Commit();
        }

        public void Excluir(Fatura fatura, Pessoa pessoa)
        {
            _Conexao.StartTransaction();

            // The lookup is skipped when logs are off. When the pair does not exist, no log is
            // written but the ADO delete still runs. The description holds only the two Ids, with
            // no before-image.
            if (!_Conexao.DesativarLogs && this._IFaturaComissaoAdo.Carregar(fatura, pessoa) != null)
            {
                Model.Log log = new Model.Log()
                {
                    Origem = TabelaOrigem,
                    Operacao = TipoOperacaoLog.Exclusao,
                    Codigo = fatura.Id,
                    Codigo2 = pessoa.Id,
                    Descricao = string.Format("Removeu a pessoa {0} dos comissionados da fatura {1}", pessoa.Id, fatura.Id)
                };
                new LogDal(_Conexao).Salvar(log);
            }

            this._IFaturaComissaoAdo.Excluir(fatura, pessoa);
            if (InTransaction)
                _Conexao.Commit();
        }

        /// <summary>
        /// Passes straight to the ADO layer, with no enrichment of the returned invoice or person.
        /// </summary>
        public FaturaComissao Carregar(Fatura fatura, Pessoa pessoa)
        {
            return this._IFaturaComissaoAdo.Carregar(fatura, pessoa);
        }

        public List<FaturaComissao> Listar(Fatura fatura = null, Pessoa pessoa = null, ComissionadoTipo? tipo = null, CargaBusca carga = CargaBusca.Grade)
        {
            var comissoes = this._IFaturaComissaoAdo.Listar(fatura, pessoa, tipo, carga);

            // In grid mode, a known invoice is assigned to every row, so all rows then reference
            // the caller's Fatura object.
            if (carga == CargaBusca.Grade)
            {
                if (fatura?.Id > 0)
                    comissoes.ForEach(c => { c.Fatura = fatura; });
            }

            // A full load replaces both stubs on each row with simple-mode loads; other modes
            // return the ADO rows as they come, apart from the grid case above.
            if (carga == CargaBusca.Completa)
            {
                foreach (var comissao in comissoes)
                {
                    comissao.Fatura = new FaturaDal(_Conexao).Carregar(comissao.Fatura.Id, CargaBusca.Simples);
                    comissao.Pessoa = new PessoaDal(_Conexao).Carregar(comissao.Pessoa.Id, CargaBusca.Simples);
                }
            }
            return comissoes;
        }
        #endregion Métodos da Classe

        /// <summary>
        /// Quotes the person's Id and name, and formats participation with two decimals followed by
        /// a percent sign. It dereferences Pessoa, so Pessoa must be set on any commission passed
        /// in.
        /// </summary>
        private string LogString(FaturaComissao comissao)
        {
            return string.Format("Pessoa Id: {0} Pessoa Nome: {1} Participação: {2}%  Alíquota:{3}%",
                comissao.Pessoa.Id, comissao.Pessoa.RazaoSocial, comissao.ParticipacaoPorcentagem.ToString("N2"), comissao.ComissaoPorcentagem.ToString("C2"));
        }
    }
}
