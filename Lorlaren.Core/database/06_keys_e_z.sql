-- Lorlaren schema, part 6: foreign keys of the tables E..Z, from the joins in the code.
-- Only references the code keeps valid: optional references are written as NULL (never 0).
-- Columns the code fills with 0 for "none" get no key (venda.obra_id, pessoa.pessoa_empresacomissao),
-- nor does venda.pessoaendereco_id (editing a person deletes the addresses taken off it), nor do
-- the user and company written from the session (log, notificacao, estoque_movimentacao,
-- ocorrenciaamostra.usuario_id): the sysadmin login is user 0.
-- Rows that only exist as part of their parent (addresses, phones, photos, links) go with it
-- (on delete cascade): the windows delete the parent row alone.

-- Empresa
alter table empresa add constraint empresa_cidade_fk foreign key (cidade_id) references cidade (cidade_id);
alter table empresa add constraint empresa_pessoa_fk foreign key (pessoa_id) references pessoa (pessoa_id);
alter table empresa add constraint empresa_obra_fk foreign key (obra_id) references obra (obra_id);
alter table empresa add constraint empresa_deposito_fk foreign key (deposito_id) references deposito (deposito_id);
alter table empresa_configuracaodfe add constraint empresa_configuracaodfe_empresa_fk foreign key (empresa_id) references empresa (empresa_id) on delete cascade;
alter table empresa_certificadodigital add constraint empresa_certificadodigital_empresa_fk foreign key (empresa_id) references empresa (empresa_id) on delete cascade;
alter table empresa_dadossped add constraint empresa_dadossped_empresa_fk foreign key (empresa_id) references empresa (empresa_id) on delete cascade;
alter table empresa_dadossped add constraint empresa_dadossped_cidade_fk foreign key (cidade_id) references cidade (cidade_id);
alter table empresa_logotipo add constraint empresa_logotipo_empresa_fk foreign key (empresa_id) references empresa (empresa_id) on delete cascade;

-- Estoque
alter table estoque add constraint estoque_produto_fk foreign key (produto_id) references produto (produto_id);
alter table estoque add constraint estoque_deposito_fk foreign key (deposito_id) references deposito (deposito_id);
alter table estoque_movimentacao add constraint estoque_movimentacao_produto_fk foreign key (produto_id) references produto (produto_id);
alter table estoque_movimentacao add constraint estoque_movimentacao_deposito_fk foreign key (deposito_id) references deposito (deposito_id);
alter table estoque_contagem add constraint estoque_contagem_produto_fk foreign key (produto_id) references produto (produto_id);
alter table estoque_contagem add constraint estoque_contagem_deposito_fk foreign key (deposito_id) references deposito (deposito_id);
alter table estoque_contagem add constraint estoque_contagem_estoquemov_fk foreign key (estoquemov_id) references estoque_movimentacao (estoquemov_id);
alter table estoquetransferencia add constraint estoquetransferencia_origem_fk foreign key (deposito_origem) references deposito (deposito_id);
alter table estoquetransferencia add constraint estoquetransferencia_destino_fk foreign key (deposito_destino) references deposito (deposito_id);
alter table estoquetransferencia add constraint estoquetransferencia_motorista_fk foreign key (pessoa_motorista) references pessoa (pessoa_id);
alter table estoquetransferencia_item add constraint estoquetransferencia_item_transferencia_fk foreign key (transferencia_id) references estoquetransferencia (transferencia_id);
alter table estoquetransferencia_item add constraint estoquetransferencia_item_produto_fk foreign key (produto_id) references produto (produto_id);

-- Financeiro
alter table planoconta add constraint planoconta_grupo_fk foreign key (planoconta_grupo) references planoconta (planoconta_id);
alter table fatura add constraint fatura_empresa_fk foreign key (empresa_id) references empresa (empresa_id);
alter table fatura add constraint fatura_pessoa_fk foreign key (pessoa_id) references pessoa (pessoa_id);
alter table fatura add constraint fatura_formacobranca_fk foreign key (formacobranca_id) references formacobranca (formacobranca_id);
alter table fatura add constraint fatura_planoconta_fk foreign key (planoconta_id) references planoconta (planoconta_id);
alter table fatura_baixa add constraint fatura_baixa_fatura_fk foreign key (fatura_id) references fatura (fatura_id);
alter table fatura_baixa add constraint fatura_baixa_contamov_fk foreign key (contamov_id) references conta_movimentacao (contamov_id);
alter table fatura_baixa add constraint fatura_baixa_adquirentemov_fk foreign key (adquirentemov_id) references adquirente_movimentacao (adquirentemov_id);
alter table fatura_baixa add constraint fatura_baixa_cheque_fk foreign key (cheque_id) references cheque (cheque_id);
alter table fatura_baixa add constraint fatura_baixa_pessoacredito_fk foreign key (pessoacredito_id) references pessoacredito (pessoacredito_id);
alter table fatura_boleto add constraint fatura_boleto_fatura_fk foreign key (fatura_id) references fatura (fatura_id);
alter table fatura_boleto add constraint fatura_boleto_contaremessa_fk foreign key (contaremessa_id) references conta_remessa (contaremessa_id);
alter table fatura_boleto add constraint fatura_boleto_conta_api_fk foreign key (conta_api_id) references conta (conta_id);
alter table fatura_centrocusto add constraint fatura_centrocusto_fatura_fk foreign key (fatura_id) references fatura (fatura_id);
alter table fatura_centrocusto add constraint fatura_centrocusto_centrocusto_fk foreign key (centrocusto_id) references centrocusto (centrocusto_id);
alter table fatura_comissao add constraint fatura_comissao_fatura_fk foreign key (fatura_id) references fatura (fatura_id);
alter table fatura_comissao add constraint fatura_comissao_pessoa_fk foreign key (pessoa_id) references pessoa (pessoa_id);
alter table negociacao_fatura add constraint negociacao_fatura_negociacao_fk foreign key (negociacao_id) references negociacao (negociacao_id);
alter table negociacao_fatura add constraint negociacao_fatura_fatura_fk foreign key (fatura_id) references fatura (fatura_id);

-- Cadastros
alter table subgrupoproduto add constraint subgrupoproduto_grupoproduto_fk foreign key (grupoproduto_id) references grupoproduto (grupoproduto_id);
alter table veiculo add constraint veiculo_pessoa_fk foreign key (pessoa_id) references pessoa (pessoa_id);

-- Pessoa
alter table pessoa add constraint pessoa_grupopessoa_fk foreign key (grupopessoa_id) references grupopessoa (grupopessoa_id);
alter table pessoa add constraint pessoa_representante_fk foreign key (pessoa_representante) references pessoa (pessoa_id);
alter table pessoa add constraint pessoa_vendedor_fk foreign key (pessoa_vendedor) references pessoa (pessoa_id);
alter table pessoa add constraint pessoa_indicacao_fk foreign key (indicacao_id) references indicacao (indicacao_id);
alter table pessoaendereco add constraint pessoaendereco_pessoa_fk foreign key (pessoa_id) references pessoa (pessoa_id) on delete cascade;
alter table pessoaendereco add constraint pessoaendereco_cidade_fk foreign key (cidade_id) references cidade (cidade_id);
alter table pessoatelefone add constraint pessoatelefone_pessoa_fk foreign key (pessoa_id) references pessoa (pessoa_id) on delete cascade;
alter table pessoafoto add constraint pessoafoto_pessoa_fk foreign key (pessoa_id) references pessoa (pessoa_id) on delete cascade;
alter table pessoaautorizado add constraint pessoaautorizado_pessoa_fk foreign key (pessoa_id) references pessoa (pessoa_id) on delete cascade;
alter table pessoa_contato add constraint pessoa_contato_pessoa_fk foreign key (pessoa_id) references pessoa (pessoa_id) on delete cascade;
alter table pessoacomissao add constraint pessoacomissao_pessoa_fk foreign key (pessoa_id) references pessoa (pessoa_id);
alter table pessoacomissao add constraint pessoacomissao_fatura_fk foreign key (fatura_id) references fatura (fatura_id);
alter table pessoacomissao add constraint pessoacomissao_devolucao_fk foreign key (empresa_id, devolucao_id) references devolucao (empresa_id, devolucao_id);
alter table pessoacredito add constraint pessoacredito_pessoa_fk foreign key (pessoa_id) references pessoa (pessoa_id);
alter table pessoacredito add constraint pessoacredito_devolucao_fk foreign key (empresa_id, devolucao_id) references devolucao (empresa_id, devolucao_id);
alter table pessoacredito add constraint pessoacredito_devolucaofornecedor_fk foreign key (devolucaofornecedor_id) references devolucaofornecedor (devolucaofornecedor_id);
alter table pessoacredito_centrocusto add constraint pessoacredito_centrocusto_pessoacredito_fk foreign key (pessoacredito_id) references pessoacredito (pessoacredito_id);
alter table pessoacredito_centrocusto add constraint pessoacredito_centrocusto_centrocusto_fk foreign key (centrocusto_id) references centrocusto (centrocusto_id);

-- Obra
alter table obra add constraint obra_pessoa_fk foreign key (pessoa_id) references pessoa (pessoa_id);
alter table obra add constraint obra_cidade_fk foreign key (cidade_id) references cidade (cidade_id);
alter table obra add constraint obra_empresa_fk foreign key (empresa_id) references empresa (empresa_id);
alter table obratelefone add constraint obratelefone_obra_fk foreign key (obra_id) references obra (obra_id) on delete cascade;

-- Fiscal
alter table tabelafiscal_item add constraint tabelafiscal_item_tabelafiscal_fk foreign key (tabelafiscal_id) references tabelafiscal (tabelafiscal_id);
alter table tabelafiscal_item add constraint tabelafiscal_item_naturezaoperacao_fk foreign key (naturezaoperacao_id) references naturezaoperacao (naturezaoperacao_id);
alter table tabelafiscal_item add constraint tabelafiscal_item_empresa_fk foreign key (empresa_id) references empresa (empresa_id);

-- Produto
alter table produto add constraint produto_empresa_fk foreign key (empresa_id) references empresa (empresa_id);
alter table produto add constraint produto_unidademedida_fk foreign key (unidademedida_id) references unidademedida (unidademedida_id);
alter table produto add constraint produto_departamento_fk foreign key (departamento_id) references departamento (departamento_id);
alter table produto add constraint produto_grupoproduto_fk foreign key (grupoproduto_id) references grupoproduto (grupoproduto_id);
alter table produto add constraint produto_subgrupoproduto_fk foreign key (subgrupoproduto_id) references subgrupoproduto (subgrupoproduto_id);
alter table produto add constraint produto_marca_fk foreign key (marca_id) references marca (marca_id);
alter table produto add constraint produto_similaridade_fk foreign key (similaridade_id) references similaridade (similaridade_id);
alter table produto add constraint produto_tabelafiscal_fk foreign key (tabelafiscal_id) references tabelafiscal (tabelafiscal_id);
alter table produto add constraint produto_shwformula_fk foreign key (shwformula_id) references sherwinwilliams_formula (shwformula_id);
alter table produtoamostra_empresa add constraint produtoamostra_empresa_produto_fk foreign key (produto_id) references produto (produto_id) on delete cascade;
alter table produtoamostra_empresa add constraint produtoamostra_empresa_empresa_fk foreign key (empresa_id) references empresa (empresa_id) on delete cascade;
alter table produto_customedio add constraint produto_customedio_produto_fk foreign key (produto_id) references produto (produto_id);
alter table produtofornecedor add constraint produtofornecedor_produto_fk foreign key (produto_id) references produto (produto_id) on delete cascade;
alter table produtofornecedor add constraint produtofornecedor_pessoa_fk foreign key (pessoa_id) references pessoa (pessoa_id) on delete cascade;
alter table produtofornecedor add constraint produtofornecedor_unidademedida_fk foreign key (unidademedida_id) references unidademedida (unidademedida_id);
alter table produtofoto add constraint produtofoto_produto_fk foreign key (produto_id) references produto (produto_id) on delete cascade;
alter table promocaoitem add constraint promocaoitem_promocao_fk foreign key (promocao_id) references promocao (promocao_id) on delete cascade;
alter table promocaoitem add constraint promocaoitem_produto_fk foreign key (produto_id) references produto (produto_id);
alter table sherwinwilliams_formula add constraint sherwinwilliams_formula_produto_fk foreign key (produto_id) references produto (produto_id);
alter table sherwinwilliams_formulacorante add constraint sherwinwilliams_formulacorante_formula_fk foreign key (shwformula_id) references sherwinwilliams_formula (shwformula_id) on delete cascade;
alter table sherwinwilliams_formulacorante add constraint sherwinwilliams_formulacorante_produto_fk foreign key (produto_id) references produto (produto_id);

-- Usuario
alter table usuario add constraint usuario_vendedor_fk foreign key (pessoa_vendedor) references pessoa (pessoa_id);
alter table usuario_empresa add constraint usuario_empresa_usuario_fk foreign key (usuario_id) references usuario (usuario_id) on delete cascade;
alter table usuario_empresa add constraint usuario_empresa_empresa_fk foreign key (empresa_id) references empresa (empresa_id) on delete cascade;
alter table usuario_modulo add constraint usuario_modulo_usuario_fk foreign key (usuario_id) references usuario (usuario_id) on delete cascade;
alter table usuario_nivelacesso add constraint usuario_nivelacesso_usuario_fk foreign key (usuario_id) references usuario (usuario_id) on delete cascade;
alter table notificacaohistorico add constraint notificacaohistorico_notificacao_fk foreign key (notificacao_id) references notificacao (notificacao_id) on delete cascade;

-- Venda
alter table venda add constraint venda_empresa_fk foreign key (empresa_id) references empresa (empresa_id);
alter table venda add constraint venda_cliente_fk foreign key (pessoa_cliente) references pessoa (pessoa_id);
alter table venda add constraint venda_pessoaautorizado_fk foreign key (pessoaautorizado_id) references pessoaautorizado (pessoaautorizado_id);
alter table venda add constraint venda_formacobranca_fk foreign key (formacobranca_id) references formacobranca (formacobranca_id);
alter table venda add constraint venda_condicaopagamento_fk foreign key (condicaopagamento_id) references condicaopagamento (condicaopagamento_id);
alter table vendaitem add constraint vendaitem_venda_fk foreign key (empresa_id, venda_id) references venda (empresa_id, venda_id);
alter table vendaitem add constraint vendaitem_produto_fk foreign key (produto_id) references produto (produto_id);
alter table vendaitem add constraint vendaitem_deposito_fk foreign key (deposito_id) references deposito (deposito_id);
alter table vendaitem add constraint vendaitem_unidademedida_fk foreign key (unidademedida_id) references unidademedida (unidademedida_id);
alter table vendaitem add constraint vendaitem_basetinta_fk foreign key (vendaitem_produtobasetinta) references produto (produto_id);
alter table vendacomissionado add constraint vendacomissionado_venda_fk foreign key (empresa_id, venda_id) references venda (empresa_id, venda_id);
alter table vendacomissionado add constraint vendacomissionado_pessoa_fk foreign key (pessoa_id) references pessoa (pessoa_id);
alter table vendafatura add constraint vendafatura_venda_fk foreign key (empresa_id, venda_id) references venda (empresa_id, venda_id);
alter table vendafatura add constraint vendafatura_formacobranca_fk foreign key (formacobranca_id) references formacobranca (formacobranca_id);
alter table vendafatura add constraint vendafatura_fatura_fk foreign key (fatura_id) references fatura (fatura_id);
alter table vendaanalise add constraint vendaanalise_venda_fk foreign key (empresa_id, venda_id) references venda (empresa_id, venda_id);
alter table vendaanalise_item add constraint vendaanalise_item_vendaanalise_fk foreign key (vendaanalise_id) references vendaanalise (vendaanalise_id);
alter table vendaanalise_item add constraint vendaanalise_item_vendaitem_fk foreign key (vendaitem_id) references vendaitem (vendaitem_id);

-- Entrega, ocorrências, SAC
alter table romaneioentrega add constraint romaneioentrega_empresa_fk foreign key (empresa_id) references empresa (empresa_id);
alter table romaneioentrega add constraint romaneioentrega_motorista_fk foreign key (pessoa_motorista) references pessoa (pessoa_id);
alter table romaneioentrega add constraint romaneioentrega_veiculo_fk foreign key (veiculo_id) references veiculo (veiculo_id);
alter table romaneioentrega_item add constraint romaneioentrega_item_romaneio_fk foreign key (romaneio_id) references romaneioentrega (romaneio_id);
alter table romaneioentrega_item add constraint romaneioentrega_item_vendaitem_fk foreign key (vendaitem_id) references vendaitem (vendaitem_id);
alter table romaneioentrega_item add constraint romaneioentrega_item_empresanota_fk foreign key (romaneioitem_empresanota) references empresa (empresa_id);
alter table ocorrencia add constraint ocorrencia_empresa_fk foreign key (empresa_id) references empresa (empresa_id);
alter table ocorrencia add constraint ocorrencia_pessoa_fk foreign key (pessoa_id) references pessoa (pessoa_id);
alter table ocorrencia add constraint ocorrencia_produto_fk foreign key (produto_id) references produto (produto_id);
alter table ocorrencia add constraint ocorrencia_deposito_fk foreign key (deposito_id) references deposito (deposito_id);
alter table ocorrencia add constraint ocorrencia_romaneioitem_fk foreign key (romaneioitem_id) references romaneioentrega_item (romaneioitem_id);
alter table ocorrencia add constraint ocorrencia_vendaitem_fk foreign key (vendaitem_id) references vendaitem (vendaitem_id);
alter table ocorrencia add constraint ocorrencia_original_fk foreign key (ocorrencia_original) references ocorrencia (ocorrencia_id);
alter table ocorrenciaamostra add constraint ocorrenciaamostra_produto_fk foreign key (produto_id) references produto (produto_id);
alter table ocorrenciaamostra add constraint ocorrenciaamostra_empresa_fk foreign key (empresa_id) references empresa (empresa_id);
alter table ocorrenciaamostra add constraint ocorrenciaamostra_usuarioconclusao_fk foreign key (usuario_conclusao) references usuario (usuario_id);
alter table sac add constraint sac_empresa_fk foreign key (empresa_id) references empresa (empresa_id);
alter table sac add constraint sac_pessoa_fk foreign key (pessoa_id) references pessoa (pessoa_id);
alter table sac add constraint sac_produto_fk foreign key (produto_id) references produto (produto_id);
alter table sac add constraint sac_deposito_fk foreign key (deposito_id) references deposito (deposito_id);
