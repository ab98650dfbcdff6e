namespace Lorlaren.UI.Desktop.Shared
{
    /// <summary>
    /// Shortcut buttons of the main screen a user may choose (Usuario.BotoesDesktop), numbered as
    /// the check boxes 1 to 22 of the user form.
    /// </summary>
    public enum BotaoDesktop
    {
        BotaoPessoa = 1,
        BotaoProduto = 2,
        BotaoContaAReceber = 3,
        BotaoContaAPagar = 4,
        BotaoContaMovimentacaoBancaria = 5,
        BotaoAdquirenteMovimentacao = 6,
        BotaoContaChequeMovimentacao = 7,
        BotaoDfeGerenciar = 8,
        BotaoDfeAvulso = 9,
        BotaoCompraPedidoCompra = 10,
        BotaoDfeConsultarNSU = 11,
        BotaoDfeEntradaManual = 12,
        BotaoDfeEntradaEstoque = 13,
        BotaoVendaCadastro = 14,
        BotaoDevolucaoCadastro = 15,
        BotaoRomaneioEntregaListagem = 16,
        BotaoOcorrenciaListagem = 17,
        BotaoItensVolumeCadastro = 18,
        BotaoSacCadastro = 19,
        BotaoBonificacaoCadastro = 20,
        BotaoCrmAgenda = 21,
        BotaoAmostraControle = 22
    }
}
