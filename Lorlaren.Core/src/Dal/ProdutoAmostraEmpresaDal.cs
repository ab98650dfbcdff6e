/*
 * Data access for the link between a sample product and a company, which holds the shortage
 * quantity and the shortage, book, showroom and sample flags. Salvar loads the prior link, saves
 * the new one and keeps the open shortage occurrence in line with the shortage flag. It then logs
 * the change and commits if InTransaction holds. LimparFalta and MarcarFalta change only the
 * shortage fields, and they save through GravarFalta, which skips the occurrence sync.
 * SincronizarPelasUnidades derives the sample flag from exhibition units and saves through Salvar,
 * so it takes the full sync and logging path.
 */
using Lorlaren.Core.Dal.Ado;
using System.Collections.Generic;
using System.Linq;

#nullable enable

namespace Lorlaren.Core.Dal
{
    public sealed class ProdutoAmostraEmpresaDal : ClasseDal
    {
        public const string TabelaOrigem = "ProdutoAmostra-Empresa";

        private IProdutoAmostraEmpresaAdo _IProdutoAmostraEmpresaAdo;

        public ProdutoAmostraEmpresaDal(Conexao conexao) : base(conexao)
        {
            // Only PostgreSQL is supported; other database models throw NotImplementedException.
            switch (_Conexao.Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    _IProdutoAmostraEmpresaAdo = new Ado.Postgresql.ProdutoAmostraEmpresaAdoPg(conexao);
                    break;
                default:
                    throw new System.NotImplementedException();
            }
        }

        public void Salvar(Model.Produto produto, Model.EmpresaProdutoAmostra empresaamostra)
        {
            _Conexao.StartTransaction();
            // The prior link is read by product and company before saving. Here it is read even
            // when logs are disabled, because the occurrence sync needs the old shortage flag.
            Model.EmpresaProdutoAmostra? relacionamentoAntes = _IProdutoAmostraEmpresaAdo.Carregar(produto, empresaamostra.Empresa);
            _IProdutoAmostraEmpresaAdo.Salvar(produto, empresaamostra);
            // The sync runs after the save but before the log text is built. So when it zeroes the
            // passed link's QuantidadeFaltante, the "[Depois]" section shows that zero.
            SincronizarOcorrenciaDeFalta(produto, empresaamostra, relacionamentoAntes);

            if (!_Conexao.DesativarLogs)
            {
                string descricao = string.Empty;
                // A missing prior link counts as an insertion. Its log text names only the product
                // and company, with no field values.
                if (relacionamentoAntes != null)
                {
                    descricao = $"Alterou os dados do Produto Id:{produto.Id} na empresa Id: {empresaamostra.Empresa.Id}{System.Environment.NewLine}" +
                        "[Antes]" + System.Environment.NewLine +
                        "Qtde Faltante: " + relacionamentoAntes.QuantidadeFaltante.ToString("N4") + System.Environment.NewLine +
                        "Em Falta: " + (relacionamentoAntes.IsEmFalta ? "Sim" : "Não") + System.Environment.NewLine +
                        "É Livro: " + (relacionamentoAntes.IsLivro ? "Sim" : "Não") + System.Environment.NewLine +
                        "É Showroom: " + (relacionamentoAntes.IsShowRoom ? "Sim" : "Não") + System.Environment.NewLine +
                        "[Depois]" + System.Environment.NewLine +
                        "Qtde Faltante: " + empresaamostra.QuantidadeFaltante.ToString("N4") + System.Environment.NewLine +
                        "Em Falta: " + (empresaamostra.IsEmFalta ? "Sim" : "Não") + System.Environment.NewLine +
                        "É Livro: " + (empresaamostra.IsLivro ? "Sim" : "Não") + System.Environment.NewLine +
                        "É Showroom: " + (empresaamostra.IsShowRoom ? "Sim" : "Não");
                }
                else
                {
                    descricao = $"Inseriu a Empresa Id: {empresaamostra.Empresa.Id} no vínculo de amostra do Produto Id:{produto.Id} ";
                }

                // Codigo holds the product Id and Codigo2 the company Id, so the log is keyed by
                // both sides of the link.
                var log = new Model.Log()
                {
                    Origem = TabelaOrigem,
                    Operacao = relacionamentoAntes == null ? Model.TipoOperacaoLog.Inclusao : Model.TipoOperacaoLog.Alteracao,
                    Codigo = produto.Id,
                    Codigo2 = empresaamostra.Empresa.Id,
                    Descricao = descricao
                };
                new LogDal(_Conexao).Salvar(log);
            }

            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        /// <summary>
        /// As on saves, the log's Codigo is the product Id and Codigo2 the company Id. The log is
        /// written before the row is removed.
        /// </summary>
        public void Excluir(long idProduto, int idEmpresa)
        {
            _Conexao.StartTransaction();

            if (!_Conexao.DesativarLogs)
            {
                // No row is loaded first, so when logs are enabled the removal is logged even if
                // no link exists.
                var log = new Model.Log()
                {
                    Origem = TabelaOrigem,
                    Operacao = Model.TipoOperacaoLog.Exclusao,
                    Codigo = idProduto,
                    Codigo2 = idEmpresa,
                    Descricao = $"Removeu a empresa Id: {idEmpresa} do vínculo de amostra do Produto Id: {idProduto}"
                };
                new LogDal(_Conexao).Salvar(log);
            }

            _IProdutoAmostraEmpresaAdo.Excluir(idProduto, idEmpresa);
            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        public Model.EmpresaProdutoAmostra? Carregar(Model.Produto amostra, Model.Empresa empresa)
        {
            Model.EmpresaProdutoAmostra? produto = _IProdutoAmostraEmpresaAdo.Carregar(amostra, empresa);
            if (produto != null)
            {
                // The caller's company object is attached to the loaded link, so the link's
                // Empresa is the same instance that was passed in.
                produto.Empresa = empresa;
            }

            return produto;
        }

        public void LimparFalta(Model.Produto produto, Model.Empresa empresa)
        {
            Model.EmpresaProdutoAmostra? relacao = Carregar(produto, empresa);
            // The method returns when there is no link, or when the link is already clear: not in
            // shortage and a quantity of 0. A link with IsEmFalta false but a quantity of 2 is
            // still written, with the quantity reset to 0.
            if (relacao == null || (!relacao.IsEmFalta && relacao.QuantidadeFaltante == 0))
            {
                return;
            }
            relacao.IsEmFalta = false;
            relacao.QuantidadeFaltante = 0;
            GravarFalta(produto, empresa, relacao, $"Retirou a falta do Produto Id: {produto.Id} na empresa Id: {empresa.Id} pela resolução da ocorrência");
        }

        public void MarcarFalta(Model.Produto produto, Model.Empresa empresa, decimal quantidade)
        {
            Model.EmpresaProdutoAmostra? relacao = Carregar(produto, empresa);
            // The method skips the write only when the link is already in shortage with the same
            // quantity. For example, in shortage with 2 and called with 2, nothing happens; called
            // with 3, the link is saved with 3. A missing link is never created here.
            if (relacao == null || (relacao.IsEmFalta && relacao.QuantidadeFaltante == quantidade))
            {
                return;
            }
            relacao.IsEmFalta = true;
            relacao.QuantidadeFaltante = quantidade;
            GravarFalta(produto, empresa, relacao, $"Devolveu a falta do Produto Id: {produto.Id} na empresa Id: {empresa.Id} pela reabertura da ocorrência");
        }

        private void GravarFalta(Model.Produto produto, Model.Empresa empresa, Model.EmpresaProdutoAmostra relacao, string descricao)
        {
            // A transaction is opened here as well as by Salvar because this path saves the link
            // directly through the store and not through Salvar.
            _Conexao.StartTransaction();
            _IProdutoAmostraEmpresaAdo.Salvar(produto, relacao);

            if (!_Conexao.DesativarLogs)
            {
                var log = new Model.Log()
                {
                    Origem = TabelaOrigem,
                    Operacao = Model.TipoOperacaoLog.Alteracao,
                    Codigo = produto.Id,
                    Codigo2 = empresa.Id,
                    Descricao = descricao
                };
                new LogDal(_Conexao).Salvar(log);
            }

            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        /// <summary>
        /// Mantém a ocorrência de falta aberta em sintonia com o estado de falta desta relação, abrindo ou
        /// resolvendo a ocorrência conforme a amostra é marcada ou desmarcada como em falta.
        /// </summary>
        private void SincronizarOcorrenciaDeFalta(Model.Produto produto, Model.EmpresaProdutoAmostra depois, Model.EmpresaProdutoAmostra? antes)
        {
            // A missing prior link counts as "was not in shortage". When neither the old nor the
            // new state is in shortage, there is no occurrence to open, resolve or adjust.
            bool eraEmFalta = antes?.IsEmFalta ?? false;
            if (!eraEmFalta && !depois.IsEmFalta)
            {
                return;
            }

            Model.Usuario? usuario = Model.Log.UsuarioLogado;
            // Occurrence changes need a logged-in user with a positive Id, because that user is
            // recorded on resolution and creation. Without one the link is still saved, but
            // occurrences are left as they are.
            if (!(usuario?.Id > 0))
            {
                return;
            }

            var dalOcorrencia = new OcorrenciaAmostraDal(_Conexao);
            // Only the first open shortage occurrence for this company and product is used.
            Model.OcorrenciaAmostra? ocorrenciaAberta = dalOcorrencia.Listar(
                    depois.Empresa, status: Model.OcorrenciaAmostraStatus.Aberto,
                    tipo: Model.OcorrenciaAmostraTipo.Falta, amostra: produto).FirstOrDefault();

            if (eraEmFalta && !depois.IsEmFalta)
            {
                // Falta retirada: resolve a ocorrência em aberto, se houver.
                if (ocorrenciaAberta != null)
                {
                    dalOcorrencia.AlterarStatus(ocorrenciaAberta.Id, Model.OcorrenciaAmostraStatus.Resolvido, usuario);
                    // Clearing the quantity happens only when an open occurrence was resolved, and
                    // it changes the passed object.
                    depois.QuantidadeFaltante = 0;
                }
                return;
            }

            // This point is reached when the link is in shortage now. With no open occurrence, one
            // is created only for a new shortage (was false, now true); a shortage that was
            // already marked gets none.
            if (ocorrenciaAberta == null)
            {
                // Falta recém-marcada: abre uma ocorrência da falta.
                if (eraEmFalta)
                {
                    // Já estava em falta e sem ocorrência aberta: não recria.
                    return;
                }
                dalOcorrencia.Salvar(new Model.OcorrenciaAmostra
                {
                    Amostra = produto,
                    Empresa = depois.Empresa,
                    Usuario = usuario,
                    DataHora = System.DateTime.Now,
                    Status = Model.OcorrenciaAmostraStatus.Aberto,
                    Tipo = Model.OcorrenciaAmostraTipo.Falta,
                    Quantidade = depois.QuantidadeFaltante,
                    Observacao = "Aberta pelo Controle de Amostras ao marcar a amostra em falta"
                });
                return;
            }

            // Ainda em falta: mantém a quantidade da ocorrência em sintonia com a da relação.
            if (ocorrenciaAberta.Quantidade != depois.QuantidadeFaltante)
            {
                ocorrenciaAberta.Quantidade = depois.QuantidadeFaltante;
                dalOcorrencia.Salvar(ocorrenciaAberta);
            }
        }

        /// <summary>
        /// Recalcula o flag de amostra da relação deste produto com a empresa a partir das
        /// unidades de exposição: a amostra está na mesa sempre que ao menos uma unidade ativa
        /// desta empresa trouxer o produto. Cria a relação quando ainda não existe e há
        /// exposição, e desmarca o flag quando deixa de haver exposição.
        /// </summary>
        /// <param name="produto">Produto a sincronizar.</param>
        /// <param name="empresa">Empresa dona das unidades de exposição.</param>
        public void SincronizarPelasUnidades(Model.Produto produto, Model.Empresa empresa)
        {
            // A missing product or company, or a non-positive Id on either, returns before any
            // query.
            if (!(produto?.Id > 0) || !(empresa?.Id > 0))
            {
                return;
            }

            // A single unit returned by the listing is enough to set naMesa.
            bool naMesa = new AmostraItemLocalizacaoDal(_Conexao).Listar(
                    null, empresa, null, true, produto).Count > 0;

            Model.EmpresaProdutoAmostra? relacao = Carregar(produto, empresa);
            if (relacao == null && !naMesa)
            {
                // Não existe vínculo nem exposição a refletir: nada a fazer.
                return;
            }
            if (relacao != null && relacao.IsAmostra == naMesa)
            {
                // Flag já reflete a mesa: evita gravação redundante.
                return;
            }

            // A new link gets only its company set before the flag. Saving it through Salvar logs
            // it as an insertion and runs the shortage sync, with no prior state.
            relacao ??= new Model.EmpresaProdutoAmostra { Empresa = empresa };
            relacao.IsAmostra = naMesa;
            Salvar(produto, relacao);
        }

        public List<Model.EmpresaProdutoAmostra> Listar(Model.Produto produto)
        {
            // This is a direct pass-through to the store with no extra loading.
            return _IProdutoAmostraEmpresaAdo.Listar(produto);
        }
    }
}
