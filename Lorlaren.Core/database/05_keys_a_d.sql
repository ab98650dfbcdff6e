-- Foreign keys of the A-D tables, as their joins imply. Only where the code writes a real id or
-- NULL and its delete paths remove the referring rows first (or, for amostra, expect them to go
-- with the header). None on links that may hold 0 (dfe.naturezaoperacao_id, planoconta_id,
-- unidademedida_id, dfe_item.produto_id, dfe_endereco.cidade_id, bonificacao_item.deposito_id),
-- none on links set later by updates (contamov_id, cheque_id, romaneio_id, dfe_id of
-- devolucaofornecedor, fatura_id of conhecimento_transporte, vendaitem_id/ocorrencia_id of
-- compra_pedidoitem, dfeitem_id of devolucaofornecedoritem), and none on rows the delete paths
-- leave behind (conta_permissao.conta_id, dfe_fatura, dfe_conhecimento_transporte,
-- dfe_item_ibscbs, dfe_item_estoque, dfe_item_importacao_adicao). The user of the session goes
-- into acesso, amostra, amostraitem_localizacao and devolucaofornecedor as usuario_id, and the
-- sysadmin login (Login_ViewModel) is user 0, so those columns get no key to usuario.

-- Columns of the E-Z tables that DashboardAdoPg reads (VendaItem.QuantidadeAtiva and
-- VendaItem.CustoUnitario of the model).
alter table vendaitem add column if not exists vendaitem_quantidade_ativa numeric generated always as (vendaitem_quantidade - vendaitem_quantidade_cancelada) stored;
alter table vendaitem add column if not exists vendaitem_custofinal numeric generated always as (
  case when vendaitem_custoencomenda > 0 then vendaitem_custoencomenda + vendaitem_custofrete
       when vendaitem_customedio > 0 then vendaitem_customedio
       else vendaitem_custocadastro end) stored;

alter table acesso add constraint fk_acesso_empresa foreign key (empresa_id) references empresa (empresa_id);

alter table adquirente add constraint fk_adquirente_empresa foreign key (empresa_id) references empresa (empresa_id);
alter table adquirente add constraint fk_adquirente_pessoa foreign key (pessoa_id) references pessoa (pessoa_id);
alter table adquirente_movimentacao add constraint fk_adquirentemov_empresa foreign key (empresa_id) references empresa (empresa_id);
alter table adquirente_movimentacao add constraint fk_adquirentemov_adquirente foreign key (adquirente_id) references adquirente (adquirente_id);
alter table adquirente_movimentacao_centrocusto add constraint fk_adquirentemovcc_mov foreign key (adquirentemov_id) references adquirente_movimentacao (adquirentemov_id);
alter table adquirente_movimentacao_centrocusto add constraint fk_adquirentemovcc_centrocusto foreign key (centrocusto_id) references centrocusto (centrocusto_id);

-- AmostraDal.Excluir deletes the header and then recounts the units, so items and their
-- locations go with it.
alter table amostra add constraint fk_amostra_empresa foreign key (empresa_id) references empresa (empresa_id);
alter table amostra add constraint fk_amostra_pessoa foreign key (pessoa_id) references pessoa (pessoa_id);
alter table amostraitem add constraint fk_amostraitem_amostra foreign key (amostra_id) references amostra (amostra_id) on delete cascade;
alter table amostraitem add constraint fk_amostraitem_produto foreign key (produto_id) references produto (produto_id);
alter table amostraitem_localizacao add constraint fk_amostraitemloc_item foreign key (amostraitem_id) references amostraitem (amostraitem_id) on delete cascade;
alter table amostraitem_localizacao add constraint fk_amostraitemloc_empresa foreign key (empresa_id) references empresa (empresa_id);

alter table bonificacao add constraint fk_bonificacao_empresa foreign key (empresa_id) references empresa (empresa_id);
alter table bonificacao add constraint fk_bonificacao_pessoa foreign key (pessoa_id) references pessoa (pessoa_id);
alter table bonificacao_item add constraint fk_bonificacaoitem_bonificacao foreign key (bonificacao_id) references bonificacao (bonificacao_id);
alter table bonificacao_item add constraint fk_bonificacaoitem_produto foreign key (produto_id) references produto (produto_id);

alter table cheque add constraint fk_cheque_empresa foreign key (empresa_id) references empresa (empresa_id);
alter table cheque add constraint fk_cheque_conta foreign key (conta_localizacao) references conta (conta_id);
alter table cheque add constraint fk_cheque_pessoa foreign key (pessoa_id) references pessoa (pessoa_id);
alter table cheque_centrocusto add constraint fk_chequecc_cheque foreign key (cheque_id) references cheque (cheque_id);
alter table cheque_centrocusto add constraint fk_chequecc_centrocusto foreign key (centrocusto_id) references centrocusto (centrocusto_id);

alter table compra_pedido add constraint fk_comprapedido_empresa foreign key (empresa_id) references empresa (empresa_id);
alter table compra_pedido add constraint fk_comprapedido_pessoa foreign key (pessoa_id) references pessoa (pessoa_id);
alter table compra_pedidoitem add constraint fk_comprapedidoitem_pedido foreign key (empresa_id, comprapedido_id) references compra_pedido (empresa_id, comprapedido_id);
alter table compra_pedidoitem add constraint fk_comprapedidoitem_produto foreign key (produto_id) references produto (produto_id);
alter table compra_pedidofatura add constraint fk_comprapedidofatura_pedido foreign key (empresa_id, comprapedido_id) references compra_pedido (empresa_id, comprapedido_id);

alter table conhecimento_transporte add constraint fk_conhecimento_empresa foreign key (empresa_id) references empresa (empresa_id);
alter table conhecimento_transporte add constraint fk_conhecimento_emitente foreign key (pessoa_emitente) references pessoa (pessoa_id);
alter table conhecimento_transporte add constraint fk_conhecimento_cidadeorigem foreign key (conhecimento_cidadeorigem) references cidade (cidade_id);
alter table conhecimento_transporte add constraint fk_conhecimento_cidadedestino foreign key (conhecimento_cidadedestino) references cidade (cidade_id);
alter table conhecimento_transporte_fatura add constraint fk_conhecimentofatura_conhecimento foreign key (conhecimento_id) references conhecimento_transporte (conhecimento_id);
alter table conhecimento_transporte_fatura add constraint fk_conhecimentofatura_fatura foreign key (fatura_id) references fatura (fatura_id);

alter table conta add constraint fk_conta_empresa foreign key (empresa_id) references empresa (empresa_id);
alter table conta add constraint fk_conta_titularcidade foreign key (conta_titularcidade) references cidade (cidade_id);
alter table conta_fechamento add constraint fk_contafechamento_conta foreign key (conta_id) references conta (conta_id);
alter table conta_movimentacao add constraint fk_contamov_conta foreign key (conta_id) references conta (conta_id);
alter table conta_movimentacao add constraint fk_contamov_empresa foreign key (empresa_id) references empresa (empresa_id);
alter table conta_movimentacao_centrocusto add constraint fk_contamovcc_mov foreign key (contamov_id) references conta_movimentacao (contamov_id);
alter table conta_movimentacao_centrocusto add constraint fk_contamovcc_centrocusto foreign key (centrocusto_id) references centrocusto (centrocusto_id);
alter table conta_permissao add constraint fk_contapermissao_usuario foreign key (usuario_id) references usuario (usuario_id);
alter table conta_remessa add constraint fk_contaremessa_conta foreign key (conta_id) references conta (conta_id);
alter table conta_retorno add constraint fk_contaretorno_conta foreign key (conta_id) references conta (conta_id);

alter table crm add constraint fk_crm_empresa foreign key (empresa_id) references empresa (empresa_id);
alter table crm add constraint fk_crm_tipo foreign key (crmtipo_id) references crm_tipo (crmtipo_id);
alter table crm add constraint fk_crm_responsavel foreign key (pessoa_responsavel) references pessoa (pessoa_id);
alter table crm add constraint fk_crm_cliente foreign key (pessoa_cliente) references pessoa (pessoa_id);
alter table crm add constraint fk_crm_obra foreign key (obra_id) references obra (obra_id);

alter table deposito add constraint fk_deposito_empresa foreign key (empresa_id) references empresa (empresa_id);

alter table despesa add constraint fk_despesa_empresa foreign key (empresa_id) references empresa (empresa_id);
alter table despesa add constraint fk_despesa_pessoa foreign key (pessoa_id) references pessoa (pessoa_id);
alter table despesa add constraint fk_despesa_grupodespesa foreign key (grupodespesa_id) references grupodespesa (grupodespesa_id);

alter table devolucao add constraint fk_devolucao_empresa foreign key (empresa_id) references empresa (empresa_id);
alter table devolucao add constraint fk_devolucao_pessoa foreign key (pessoa_id) references pessoa (pessoa_id);
alter table devolucaoitem add constraint fk_devolucaoitem_devolucao foreign key (empresa_id, devolucao_id) references devolucao (empresa_id, devolucao_id);
alter table devolucaoitem add constraint fk_devolucaoitem_vendaitem foreign key (vendaitem_id) references vendaitem (vendaitem_id);
alter table devolucaoitem add constraint fk_devolucaoitem_produto foreign key (produto_id) references produto (produto_id);
alter table devolucaoitem add constraint fk_devolucaoitem_deposito foreign key (deposito_id) references deposito (deposito_id);

alter table devolucaofornecedor add constraint fk_devolucaofornecedor_empresa foreign key (empresa_id) references empresa (empresa_id);
alter table devolucaofornecedor add constraint fk_devolucaofornecedor_pessoa foreign key (pessoa_id) references pessoa (pessoa_id);
alter table devolucaofornecedor add constraint fk_devolucaofornecedor_natureza foreign key (naturezaoperacao_id) references naturezaoperacao (naturezaoperacao_id);
alter table devolucaofornecedoritem add constraint fk_devolucaofornecedoritem_devolucao foreign key (devolucaofornecedor_id) references devolucaofornecedor (devolucaofornecedor_id);
alter table devolucaofornecedoritem add constraint fk_devolucaofornecedoritem_produto foreign key (produto_id) references produto (produto_id);

alter table dfe add constraint fk_dfe_empresa foreign key (empresa_id) references empresa (empresa_id);
alter table dfe add constraint fk_dfe_emitente foreign key (pessoa_emitente) references pessoa (pessoa_id);
alter table dfe add constraint fk_dfe_destinatario foreign key (pessoa_destinatario) references pessoa (pessoa_id);
alter table dfe_cana add constraint fk_dfecana_dfe foreign key (dfe_id) references dfe (dfe_id);
alter table dfe_cana_deducao add constraint fk_dfecanadeducao_dfe foreign key (dfe_id) references dfe (dfe_id);
alter table dfe_cana_fornecimentodiario add constraint fk_dfecanafornecimento_dfe foreign key (dfe_id) references dfe (dfe_id);
alter table dfe_cobranca add constraint fk_dfecobranca_dfe foreign key (dfe_id) references dfe (dfe_id);
alter table dfe_cobranca_duplicata add constraint fk_dfecobrancaduplicata_dfe foreign key (dfe_id) references dfe (dfe_id);
alter table dfe_compra add constraint fk_dfecompra_dfe foreign key (dfe_id) references dfe (dfe_id);
alter table dfe_docto_referenciado add constraint fk_dfedoctoreferenciado_dfe foreign key (dfe_id) references dfe (dfe_id);
alter table dfe_endereco add constraint fk_dfeendereco_dfe foreign key (dfe_id) references dfe (dfe_id);
alter table dfe_entrada_estoque add constraint fk_dfeentrada_dfe foreign key (dfe_id) references dfe (dfe_id);
alter table dfe_exportacao add constraint fk_dfeexportacao_dfe foreign key (dfe_id) references dfe (dfe_id);
alter table dfe_pagamento add constraint fk_dfepagamento_dfe foreign key (dfe_id) references dfe (dfe_id);
alter table dfe_pagamento_detalhe add constraint fk_dfepagamentodetalhe_dfe foreign key (dfe_id) references dfe (dfe_id);
alter table dfe_total add constraint fk_dfetotal_dfe foreign key (dfe_id) references dfe (dfe_id);
alter table dfe_transporte add constraint fk_dfetransporte_dfe foreign key (dfe_id) references dfe (dfe_id);
alter table dfe_transporte add constraint fk_dfetransporte_transportadora foreign key (pessoa_transportadora) references pessoa (pessoa_id);
alter table dfe_transporte_volume add constraint fk_dfetransportevolume_dfe foreign key (dfe_id) references dfe (dfe_id);
alter table dfe_inutilizacao add constraint fk_dfeinutilizacao_empresa foreign key (empresa_id) references empresa (empresa_id);
alter table dfe_nfensu add constraint fk_dfenfensu_empresa foreign key (empresa_id) references empresa (empresa_id);
alter table dfe_numeracao add constraint fk_dfenumeracao_empresa foreign key (empresa_id) references empresa (empresa_id);

alter table dfe_item add constraint fk_dfeitem_dfe foreign key (dfe_id) references dfe (dfe_id);
alter table dfe_item_armamento add constraint fk_dfeitemarmamento_item foreign key (dfeitem_id) references dfe_item (dfeitem_id);
alter table dfe_item_cofins add constraint fk_dfeitemcofins_item foreign key (dfeitem_id) references dfe_item (dfeitem_id);
alter table dfe_item_cofins_st add constraint fk_dfeitemcofinsst_item foreign key (dfeitem_id) references dfe_item (dfeitem_id);
alter table dfe_item_combustivel add constraint fk_dfeitemcombustivel_item foreign key (dfeitem_id) references dfe_item (dfeitem_id);
alter table dfe_item_compra add constraint fk_dfeitemcompra_item foreign key (dfeitem_id) references dfe_item (dfeitem_id);
alter table dfe_item_compraatendimento add constraint fk_dfeitematendimento_item foreign key (dfeitem_id) references dfe_item (dfeitem_id);
alter table dfe_item_compraatendimento add constraint fk_dfeitematendimento_pedidoitem foreign key (comprapedidoitem_id) references compra_pedidoitem (comprapedidoitem_id);
alter table dfe_item_exportacao add constraint fk_dfeitemexportacao_item foreign key (dfeitem_id) references dfe_item (dfeitem_id);
alter table dfe_item_icms add constraint fk_dfeitemicms_item foreign key (dfeitem_id) references dfe_item (dfeitem_id);
alter table dfe_item_icms_uf_dest add constraint fk_dfeitemicmsufdest_item foreign key (dfeitem_id) references dfe_item (dfeitem_id);
alter table dfe_item_ii add constraint fk_dfeitemii_item foreign key (dfeitem_id) references dfe_item (dfeitem_id);
alter table dfe_item_importacao add constraint fk_dfeitemimportacao_item foreign key (dfeitem_id) references dfe_item (dfeitem_id);
alter table dfe_item_imposto_devol add constraint fk_dfeitemimpostodevol_item foreign key (dfeitem_id) references dfe_item (dfeitem_id);
alter table dfe_item_ipi add constraint fk_dfeitemipi_item foreign key (dfeitem_id) references dfe_item (dfeitem_id);
alter table dfe_item_issqn add constraint fk_dfeitemissqn_item foreign key (dfeitem_id) references dfe_item (dfeitem_id);
alter table dfe_item_medicamento add constraint fk_dfeitemmedicamento_item foreign key (dfeitem_id) references dfe_item (dfeitem_id);
alter table dfe_item_pis add constraint fk_dfeitempis_item foreign key (dfeitem_id) references dfe_item (dfeitem_id);
alter table dfe_item_pis_st add constraint fk_dfeitempisst_item foreign key (dfeitem_id) references dfe_item (dfeitem_id);
alter table dfe_item_rastro add constraint fk_dfeitemrastro_item foreign key (dfeitem_id) references dfe_item (dfeitem_id);
alter table dfe_item_veiculo_novo add constraint fk_dfeitemveiculonovo_item foreign key (dfeitem_id) references dfe_item (dfeitem_id);
