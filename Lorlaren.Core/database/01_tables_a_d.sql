-- Tables read and written by the A-D data classes of Lorlaren.Core (Dal/Ado/Postgresql/[A-D]*AdoPg.cs).
-- Column names and types follow the parameters those classes pass and the way their readers parse each column.

create extension if not exists unaccent;

-- Accent-insensitive searches: f_unaccent(col) ilike f_unaccent(@param). Immutable so it can be used in indexes.
create or replace function f_unaccent(text) returns text as $$ select public.unaccent('public.unaccent'::regdictionary, $1) $$ language sql immutable parallel safe strict;

-- Weekday key of the dashboard totals (DashboardAdoPg: f_diasemana(x::date) as chave ... group by 1 order by 1).
-- The number in front keeps "order by 1" in weekday order.
create or replace function f_diasemana(date) returns text as $$
  select case extract(dow from $1)::int when 0 then '1-Domingo' when 1 then '2-Segunda' when 2 then '3-Terça' when 3 then '4-Quarta'
         when 4 then '5-Quinta' when 5 then '6-Sexta' else '7-Sábado' end
$$ language sql immutable strict;

create table acesso (
  acesso_id bigserial,
  acesso_datahora timestamptz,
  usuario_id integer,
  empresa_id integer,
  acesso_nomemaquina varchar,
  acesso_sistemaoperacional varchar,
  acesso_iplocal varchar,
  acesso_versaoapp integer,
  primary key (acesso_id)
);

create table adquirente (
  adquirente_id serial,
  empresa_id integer,
  adquirente_nome varchar,
  adquirente_estabelecimento varchar,
  adquirente_numeromaquina varchar,
  adquirente_layoutlinhainicial integer,
  adquirente_layoutestabelecimento integer,
  adquirente_layoutnumeromaquina integer,
  adquirente_layoutensu integer,
  adquirente_layouteparcela integer,
  pessoa_id bigint,
  primary key (adquirente_id)
);

create table adquirente_movimentacao (
  adquirentemov_id bigserial,
  empresa_id integer,
  adquirente_id integer,
  adquirentemov_tipo smallint,
  adquirentemov_nsutransacao varchar,
  adquirentemov_parcela integer,
  adquirentemov_datahora timestamptz,
  adquirentemov_valor numeric,
  contamov_id bigint,
  primary key (adquirentemov_id)
);

create table adquirente_movimentacao_centrocusto (
  adquirentemov_id bigint,
  centrocusto_id integer,
  adquirentemovcentrocusto_porcentagem numeric,
  primary key (adquirentemov_id, centrocusto_id)
);

create table amostra (
  amostra_id bigserial,
  empresa_id integer,
  pessoa_id bigint,
  usuario_id integer,
  amostra_numeronota varchar,
  amostra_dataentrada timestamptz,
  amostra_datahora timestamptz,
  amostra_status smallint,
  amostra_observacao varchar,
  primary key (amostra_id)
);

create table amostraitem (
  amostraitem_id bigserial,
  amostra_id bigint,
  produto_id bigint,
  amostraitem_valorunitario numeric,
  amostraitem_observacao varchar,
  primary key (amostraitem_id)
);

create table amostraitem_localizacao (
  amostraitemlocalizacao_id bigserial,
  amostraitemlocalizacao_uuid uuid,
  amostraitem_id bigint,
  empresa_id integer,
  usuario_id integer,
  amostraitemlocalizacao_datahora timestamptz,
  amostraitemlocalizacao_isatual smallint,
  amostraitemlocalizacao_observacao varchar,
  primary key (amostraitemlocalizacao_id)
);

create table bonificacao (
  bonificacao_id bigserial,
  empresa_id integer,
  pessoa_id bigint,
  bonificacao_datahora timestamp,
  bonificacao_observacao varchar,
  bonificacao_isemitido integer,
  bonificacao_status integer,
  primary key (bonificacao_id)
);

create table bonificacao_item (
  bonificacaoitem_id bigserial,
  bonificacao_id bigint,
  produto_id bigint,
  deposito_id integer,
  bonificacaoitem_lote varchar,
  bonificacaoitem_quantidade numeric,
  bonificacaoitem_valorunitario numeric,
  primary key (bonificacaoitem_id)
);

create table centrocusto (
  centrocusto_id serial,
  centrocusto_nome varchar,
  primary key (centrocusto_id)
);

create table cheque (
  cheque_id bigserial,
  empresa_id integer,
  conta_localizacao integer,
  pessoa_id bigint,
  cheque_lancamento timestamptz,
  cheque_datacheque date,
  cheque_vencimento date,
  cheque_isfiscal smallint,
  planoconta_id integer,
  cheque_valor numeric,
  cheque_banconumero varchar,
  cheque_agencia varchar,
  cheque_numeroconta varchar,
  cheque_titularnome varchar,
  cheque_titularcpfcnpj varchar,
  cheque_numero varchar,
  cheque_observacao varchar,
  cheque_status smallint not null default 0,
  cheque_datahorabaixa timestamptz,
  cheque_datahoradevolucao timestamptz,
  cheque_datahoracompensado timestamptz,
  primary key (cheque_id)
);

create table cheque_centrocusto (
  cheque_id bigint,
  centrocusto_id integer,
  chequecentrocusto_porcentagem numeric,
  primary key (cheque_id, centrocusto_id)
);

create table cidade (
  cidade_id serial,
  cidade_nome varchar,
  cidade_uf varchar(2),
  cidade_ibge bigint,
  primary key (cidade_id)
);

-- Keyed by company and number, as every statement addresses it; sp_compra_pedido numbers each company on its own.
create table compra_pedido (
  comprapedido_id bigint,
  empresa_id integer,
  pessoa_id bigint,
  comprapedido_datahora timestamptz,
  comprapedido_previsao date,
  comprapedido_observacao varchar,
  comprapedido_status smallint not null default 0,
  primary key (empresa_id, comprapedido_id)
);

create table compra_pedidofatura (
  comprapedidofatura_id bigserial,
  empresa_id integer,
  comprapedido_id bigint,
  comprapedidofatura_documento varchar,
  comprapedidofatura_vencimento date,
  comprapedidofatura_valor numeric,
  primary key (comprapedidofatura_id)
);

-- comprapedidoitem_total follows CompraPedidoItem.Total of the model (the order list sums it).
create table compra_pedidoitem (
  comprapedidoitem_id bigserial,
  empresa_id integer,
  comprapedido_id bigint,
  produto_id bigint,
  vendaitem_id bigint,
  ocorrencia_id bigint,
  comprapedidoitem_observacao varchar,
  unidademedida_id integer,
  comprapedidoitem_conversaounidade numeric,
  comprapedidoitem_quantidade numeric,
  comprapedidoitem_valorunitario numeric,
  comprapedidoitem_valorunitario2 numeric,
  comprapedidoitem_desconto numeric,
  comprapedidoitem_adicionais numeric,
  comprapedidoitem_frete numeric,
  comprapedidoitem_icmsst numeric,
  comprapedidoitem_ipi numeric,
  comprapedidoitem_quantidadeatendido numeric not null default 0,
  comprapedidoitem_isatendido smallint not null default 0,
  comprapedidoitem_total numeric generated always as (comprapedidoitem_quantidade * (comprapedidoitem_valorunitario + comprapedidoitem_valorunitario2) - comprapedidoitem_desconto + comprapedidoitem_adicionais + comprapedidoitem_frete + comprapedidoitem_icmsst + comprapedidoitem_ipi) stored,
  primary key (comprapedidoitem_id)
);

create table condicaopagamento (
  condicaopagamento_id serial,
  condicaopagamento_nome varchar,
  condicaopagamento_status smallint,
  condicaopagamento_parcelas varchar,
  condicaopagamento_juros numeric,
  condicaopagamento_venda smallint,
  condicaopagamento_permitepromocao smallint,
  primary key (condicaopagamento_id)
);

create table configuracao (
  configuracao_chave varchar,
  configuracao_valor text,
  primary key (configuracao_chave)
);

create table conhecimento_transporte (
  conhecimento_id bigserial,
  empresa_id integer,
  pessoa_emitente bigint,
  conhecimento_serie varchar,
  conhecimento_numero varchar,
  conhecimento_chaveacesso varchar,
  conhecimento_datadocumento date,
  conhecimento_dataservico date,
  conhecimento_indicadorfrete smallint,
  conhecimento_cfop integer,
  conhecimento_valorservico numeric,
  conhecimento_desconto numeric,
  conhecimento_valordocumento numeric,
  conhecimento_icms_cst varchar,
  conhecimento_icms_reducao numeric,
  conhecimento_icms_basecalculo numeric,
  conhecimento_icms_aliquota numeric,
  conhecimento_icms_valor numeric,
  conhecimento_cidadeorigem integer,
  conhecimento_cidadedestino integer,
  fatura_id bigint,
  primary key (conhecimento_id)
);

create table conhecimento_transporte_fatura (
  conhecimento_id bigint,
  fatura_id bigint,
  primary key (conhecimento_id, fatura_id)
);

create table conta (
  conta_id serial,
  empresa_id integer,
  conta_nome varchar,
  conta_tipo smallint,
  conta_status smallint,
  conta_banconumero integer,
  conta_banconome varchar,
  conta_agencianumero varchar,
  conta_agenciadigito varchar,
  conta_contanumero varchar,
  conta_contadigito varchar,
  conta_titularcnpj varchar,
  conta_titularnome varchar,
  conta_titularlogradouro varchar,
  conta_titularnumero varchar,
  conta_titularcomplemento varchar,
  conta_titularcep varchar,
  conta_titularbairro varchar,
  conta_titularcidade integer,
  conta_layoutboleto smallint,
  conta_boletoemissor smallint,
  conta_diasprotesto integer,
  conta_carteira varchar,
  conta_variacao varchar,
  conta_convenio varchar,
  conta_cedente varchar,
  conta_cedentedigito varchar,
  conta_multa numeric,
  conta_mora numeric,
  conta_codigotransmissao varchar,
  conta_codigooperacao varchar,
  conta_instrucao varchar,
  conta_sequencial integer,
  conta_mostrarcomprovanteentregaboleto smallint,
  conta_mostrarinstrucoesimpressao smallint,
  conta_formaemissaoboleto smallint,
  conta_api_username varchar,
  conta_api_password varchar,
  conta_api_clienteid varchar,
  conta_api_clientsecret varchar,
  conta_api_apikey varchar,
  conta_api_ambiente smallint,
  conta_diasnegativacao smallint,
  primary key (conta_id)
);

create table conta_fechamento (
  contafechamento_id bigserial,
  conta_id integer,
  contafechamento_datahora timestamptz,
  contafechamento_saldoa numeric,
  contafechamento_saldob numeric,
  primary key (contafechamento_id)
);

create table conta_movimentacao (
  contamov_id bigserial,
  conta_id integer,
  empresa_id integer,
  contamov_isfiscal smallint,
  contamov_inclusao timestamptz,
  contamov_datahora timestamp,
  planoconta_id integer,
  contamov_documento varchar,
  contamov_observacao varchar,
  contamov_valor numeric,
  contamov_tipo smallint,
  contamov_isconciliado smallint not null default 0,
  contamov_saldobruto numeric not null default 0,
  contamov_saldocompensado numeric not null default 0,
  cheque_id bigint,
  primary key (contamov_id)
);

create table conta_movimentacao_centrocusto (
  contamov_id bigint,
  centrocusto_id integer,
  contamovcentrocusto_porcentagem numeric,
  primary key (contamov_id, centrocusto_id)
);

create table conta_permissao (
  conta_id integer,
  usuario_id integer,
  contapermissao_listar smallint,
  contapermissao_cadastrar smallint,
  contapermissao_alterar smallint,
  contapermissao_excluir smallint,
  contapermissao_transferirvalor smallint,
  contapermissao_transferircheque smallint,
  contapermissao_conciliar smallint,
  contapermissao_gerarboletoapi smallint,
  contapermissao_consultarboletoapi smallint,
  contapermissao_alterarboletoapi smallint,
  primary key (conta_id, usuario_id)
);

create table conta_remessa (
  contaremessa_id serial,
  conta_id integer,
  contaremessa_sequencia integer,
  contaremessa_datahora timestamptz,
  contaremessa_arquivo bytea,
  primary key (contaremessa_id)
);

create table conta_retorno (
  contaretorno_id serial,
  conta_id integer,
  contaretorno_datahora timestamptz,
  contaretorno_arquivo bytea,
  contaretorno_relatorio text,
  primary key (contaretorno_id)
);

create table crm (
  crm_id bigserial,
  empresa_id integer,
  crmtipo_id integer,
  crm_data date,
  crm_previsao date,
  pessoa_responsavel bigint,
  pessoa_cliente bigint,
  crm_descricao text,
  crm_status smallint,
  crm_sucesso smallint,
  obra_id bigint,
  primary key (crm_id)
);

create table crm_tipo (
  crmtipo_id serial,
  crmtipo_nome varchar,
  crmtipo_isativo smallint,
  crmtipo_exigecliente smallint,
  primary key (crmtipo_id)
);

create table departamento (
  departamento_id serial,
  departamento_nome varchar,
  primary key (departamento_id)
);

create table deposito (
  deposito_id serial,
  empresa_id integer,
  deposito_nome varchar,
  deposito_iscentrodistribuicao smallint,
  primary key (deposito_id)
);

create table despesa (
  despesa_id bigserial,
  empresa_id integer,
  pessoa_id bigint,
  grupodespesa_id integer,
  despesa_numero bigint,
  despesa_serie varchar,
  despesa_datadocumento date,
  despesa_datavencimento date,
  despesa_valor numeric,
  despesa_cfop integer,
  despesa_chaveacesso varchar,
  despesa_icms_cst varchar,
  despesa_icms_reducao numeric,
  despesa_icms_basecalculo numeric,
  despesa_icms_aliquota numeric,
  despesa_icms_valor numeric,
  despesa_icmsst_base numeric,
  despesa_icmsst_valor numeric,
  despesa_iss_valor numeric,
  despesa_pis_cst varchar,
  despesa_pis_base numeric,
  despesa_pis_aliquota numeric,
  despesa_pis_valor numeric,
  despesa_cofins_cst varchar,
  despesa_cofins_base numeric,
  despesa_cofins_aliquota numeric,
  despesa_cofins_valor numeric,
  primary key (despesa_id)
);

-- Keyed by company and number, as every statement addresses it; sp_devolucao numbers each company on its own.
create table devolucao (
  devolucao_id bigint,
  empresa_id integer,
  devolucao_datahora timestamptz,
  pessoa_id bigint,
  devolucao_observacao varchar,
  devolucao_status smallint not null default 0,
  primary key (empresa_id, devolucao_id)
);

create table devolucaofornecedor (
  devolucaofornecedor_id bigserial,
  empresa_id integer,
  pessoa_id bigint,
  usuario_id integer,
  naturezaoperacao_id integer,
  devolucaofornecedor_data timestamptz,
  devolucaofornecedor_datahora timestamptz,
  devolucaofornecedor_status smallint,
  devolucaofornecedor_observacao varchar,
  dfe_id bigint,
  primary key (devolucaofornecedor_id)
);

create table devolucaofornecedoritem (
  devolucaofornecedoritem_id bigserial,
  devolucaofornecedor_id bigint,
  produto_id bigint,
  dfeitem_id bigint,
  devolucaofornecedoritem_chaveacesso varchar,
  devolucaofornecedoritem_quantidade numeric,
  devolucaofornecedoritem_valorunitario numeric,
  devolucaofornecedoritem_tipo smallint,
  primary key (devolucaofornecedoritem_id)
);

create table devolucaoitem (
  devolucaoitem_id bigserial,
  empresa_id integer,
  devolucao_id bigint,
  venda_id bigint,
  vendaitem_id bigint,
  produto_id bigint,
  devolucaoitem_lote varchar,
  deposito_id integer,
  devolucaoitem_tipo smallint,
  devolucaoitem_quantidade numeric,
  devolucaoitem_valorunitario numeric,
  devolucaoitem_total numeric,
  primary key (devolucaoitem_id)
);

create table dfe (
  dfe_id bigserial,
  empresa_id integer,
  dfe_isemissaopropria smallint,
  dfe_importacaoxml smallint,
  dfe_modelo smallint,
  dfe_versaoaplicativo varchar,
  dfe_status smallint,
  dfe_serie integer,
  dfe_numero bigint,
  dfe_datahoraemissao timestamp,
  dfe_datahoraoperacao timestamp,
  naturezaoperacao_id integer,
  dfe_ambiente smallint,
  dfe_tipo smallint,
  dfe_tipoemissao smallint,
  dfe_finalidade smallint,
  dfe_isconsumidorfinal smallint,
  dfe_presencacomprador smallint,
  pessoa_emitente bigint,
  pessoa_destinatario bigint,
  dfe_cnpjcupom varchar,
  dfe_nomecupom varchar,
  dfe_chaveacesso varchar,
  dfe_versao varchar,
  dfe_protocoloemissao varchar,
  dfe_msgemissaocodigo varchar,
  dfe_msgemissaomensagem varchar,
  dfe_chaveacessocancelamento varchar,
  dfe_datahoracontingencia timestamp,
  dfe_justificativacontingencia varchar,
  dfe_informacoesadicionaisfisco text,
  dfe_informacoescomplementares text,
  dfe_tiponotadebito smallint,
  dfe_tiponotacredito smallint,
  dfe_datahoraprevisaoentrega timestamp,
  dfe_compragovtipoentegov smallint,
  dfe_compragovtipooperacao smallint,
  dfe_compragovpercentualreducao numeric,
  dfe_numerosessao integer,
  romaneio_id bigint,
  primary key (dfe_id)
);

create table dfe_cana (
  dfe_id bigint,
  dfecana_safra varchar,
  dfecana_referenciamesano varchar,
  primary key (dfe_id)
);

create table dfe_cana_deducao (
  dfecanadeducao_id bigserial,
  dfe_id bigint,
  dfecanadeducao_descricao varchar,
  dfecanadeducao_valordeducao numeric,
  dfecanadeducao_valorfornecimento numeric,
  dfecanadeducao_valortotaldeducao numeric,
  dfecanadeducao_valorliquidofornecimento numeric,
  primary key (dfecanadeducao_id)
);

create table dfe_cana_fornecimentodiario (
  dfe_id bigint,
  dfecanafornecimentodiario_dia integer,
  dfecanafornecimentodiario_quantidade numeric,
  dfecanafornecimentodiario_quantidadetotalmes numeric,
  dfecanafornecimentodiario_quantidadetotalanterior numeric,
  dfecanafornecimentodiario_quantidadetotalgeral numeric,
  primary key (dfe_id, dfecanafornecimentodiario_dia)
);

create table dfe_cobranca (
  dfe_id bigint,
  dfecobranca_numerofatura varchar,
  dfecobranca_valororiginal numeric,
  dfecobranca_valordesconto numeric,
  dfecobranca_valorliquido numeric,
  primary key (dfe_id)
);

create table dfe_cobranca_duplicata (
  dfecobrancaduplicata_id bigserial,
  dfe_id bigint,
  dfe_numeroduplicata varchar,
  dfe_vencimento date,
  dfe_valor numeric,
  primary key (dfecobrancaduplicata_id)
);

create table dfe_compra (
  dfe_id bigint,
  dfecompra_notaempenho varchar,
  dfecompra_numeropedido varchar,
  dfecompra_contrato varchar,
  primary key (dfe_id)
);

create table dfe_conhecimento_transporte (
  dfe_id bigint,
  conhecimento_id bigint,
  dfeconhecimento_valor numeric,
  primary key (dfe_id, conhecimento_id)
);

create table dfe_docto_referenciado (
  dfedoctoreferenciado_id bigserial,
  dfe_id bigint,
  dfedoctoreferenciado_modelo smallint,
  dfedoctoreferenciado_chavenfe varchar,
  dfedoctoreferenciado_nfe_uf varchar,
  dfedoctoreferenciado_nfe_anomes varchar,
  dfedoctoreferenciado_nfe_cnpj varchar,
  dfedoctoreferenciado_nfe_modelo varchar,
  dfedoctoreferenciado_nfe_serie integer,
  dfedoctoreferenciado_nfe_numero integer,
  dfedoctoreferenciado_nfeprodutor_uf varchar,
  dfedoctoreferenciado_nfeprodutor_anomes varchar,
  dfedoctoreferenciado_nfeprodutor_cnpj varchar,
  dfedoctoreferenciado_nfeprodutor_ie varchar,
  dfedoctoreferenciado_nfeprodutor_modelo varchar,
  dfedoctoreferenciado_nfeprodutor_serie integer,
  dfedoctoreferenciado_nfeprodutor_numero integer,
  dfedoctoreferenciado_chavecte varchar,
  dfedoctoreferenciado_ecf_modelo varchar,
  dfedoctoreferenciado_ecf_numero integer,
  dfedoctoreferenciado_ecf_numerocoo integer,
  primary key (dfedoctoreferenciado_id)
);

create table dfe_endereco (
  dfe_id bigint,
  dfeendereco_tipo smallint,
  dfeendereco_logradouro varchar,
  dfeendereco_numero varchar,
  dfeendereco_complemento varchar,
  dfeendereco_referencia varchar,
  dfeendereco_cep varchar,
  dfeendereco_bairro varchar,
  cidade_id integer,
  dfeendereco_cnpj varchar,
  dfeendereco_inscricaoestadual varchar,
  dfeendereco_razaosocial varchar,
  dfeendereco_telefone varchar,
  dfeendereco_email varchar,
  primary key (dfe_id, dfeendereco_tipo)
);

create table dfe_entrada_estoque (
  dfe_id bigint,
  dfeentrada_observacao text,
  primary key (dfe_id)
);

create table dfe_evento (
  dfeevento_chave varchar,
  dfeevento_chavedfe varchar,
  dfeevento_tipoevento bigint,
  dfeevento_datahora timestamptz,
  dfeevento_motivo varchar,
  primary key (dfeevento_chave)
);

create table dfe_exportacao (
  dfe_id bigint,
  dfeexportacao_ufsaida varchar,
  dfeexportacao_localembarque varchar,
  dfeexportacao_localdespacho varchar,
  primary key (dfe_id)
);

create table dfe_fatura (
  dfe_id bigint,
  fatura_id bigint,
  primary key (dfe_id, fatura_id)
);

create table dfe_inutilizacao (
  dfeinutilizacao_id bigserial,
  empresa_id integer,
  dfeinutilizacao_datahora timestamptz,
  dfeinutilizacao_chaveacesso varchar,
  dfeinutilizacao_modelo smallint,
  dfeinutilizacao_ano integer,
  dfeinutilizacao_serie integer,
  dfeinutilizacao_numeroinicial bigint,
  dfeinutilizacao_numerofinal bigint,
  dfeinutilizacao_justificativa varchar,
  primary key (dfeinutilizacao_id)
);

create table dfe_item (
  dfeitem_id bigserial,
  dfe_id bigint,
  produto_id bigint,
  dfeitem_autocalcularimpostos smallint,
  dfeitem_numeroitem integer,
  dfeitem_produtocodigo varchar,
  dfeitem_produtodescricao varchar,
  dfeitem_produtoadicionais varchar,
  dfeitem_cean varchar,
  dfeitem_ncm varchar,
  dfeitem_cest varchar,
  dfeitem_unidademedida varchar,
  dfeitem_cfop integer,
  dfeitem_tributosvalor numeric,
  dfeitem_quantidade numeric,
  dfeitem_valorunitario numeric,
  dfeitem_frete numeric,
  dfeitem_seguro numeric,
  dfeitem_desconto numeric,
  dfeitem_outrasdespesas numeric,
  dfeitem_comprapedidonumero varchar,
  dfeitem_comprapedidoitem varchar,
  dfeitem_indicadorescala smallint,
  dfeitem_cnpjfabricante varchar,
  dfeitem_codigobeneficio varchar,
  dfeitem_extipi varchar,
  dfeitem_nve varchar,
  dfeitem_numerofci varchar,
  dfeitem_produtoespecifico smallint,
  dfeitem_recopi varchar,
  dfeitem_referenciachaveacesso varchar,
  dfeitem_referencianumeroitem integer,
  dfeitem_isbemmovelusado smallint,
  primary key (dfeitem_id)
);

create table dfe_item_armamento (
  dfeitemarmamento_id bigserial,
  dfeitem_id bigint,
  dfeitemarmamento_tipo smallint,
  dfeitemarmamento_numeroserie varchar,
  dfeitemarmamento_numerocano varchar,
  dfeitemarmamento_descricao varchar,
  primary key (dfeitemarmamento_id)
);

create table dfe_item_cofins (
  dfeitem_id bigint,
  dfeitemcofins_cst varchar,
  dfeitemcofins_basecalculo numeric,
  dfeitemcofins_aliquota numeric,
  dfeitemcofins_valor numeric,
  dfeitemcofins_quantidadevendida numeric,
  dfeitemcofins_aliquotaemreais numeric,
  primary key (dfeitem_id)
);

create table dfe_item_cofins_st (
  dfeitem_id bigint,
  dfeitemcofinsst_basecalculo numeric,
  dfeitemcofinsst_aliquota numeric,
  dfeitemcofinsst_quantidadevendida numeric,
  dfeitemcofinsst_aliquotaemreais numeric,
  dfeitemcofinsst_valor numeric,
  primary key (dfeitem_id)
);

create table dfe_item_combustivel (
  dfeitem_id bigint,
  dfeitemcombustivel_codigoanp varchar,
  dfeitemcombustivel_descricaoanp varchar,
  dfeitemcombustivel_percentualglp numeric,
  dfeitemcombustivel_percentualgasnaturalparaglp numeric,
  dfeitemcombustivel_percentualgasnaturalnacional numeric,
  dfeitemcombustivel_percentualgasnaturalimportado numeric,
  dfeitemcombustivel_valorpartida numeric,
  dfeitemcombustivel_codigocodif varchar,
  dfeitemcombustivel_quantidadetemperaturaambiente numeric,
  dfeitemcombustivel_ufconsumo varchar,
  dfeitemcombustivel_cidebasecalculo numeric,
  dfeitemcombustivel_cidealiquota numeric,
  dfeitemcombustivel_cidevalor numeric,
  dfeitemcombustivel_encerrantenumerobico integer,
  dfeitemcombustivel_encerrantenumerobomba integer,
  dfeitemcombustivel_encerrantenumerotanque integer,
  dfeitemcombustivel_encerrantevalorinicio numeric,
  dfeitemcombustivel_encerrantevalorfim numeric,
  primary key (dfeitem_id)
);

create table dfe_item_compra (
  dfeitem_id bigint,
  unidademedida_id integer,
  dfeitemcompra_conversao numeric,
  dfeitemcompra_quantidadeconvertida numeric,
  dfeitemcompra_icmsdestacado numeric,
  dfeitemcompra_valorunitario2 numeric,
  primary key (dfeitem_id)
);

create table dfe_item_icms (
  dfeitem_id bigint,
  dfeitemicms_origemmercadoria smallint,
  dfeitemicms_icmsmodalidadebc smallint,
  dfeitemicms_icmscstcsosn varchar,
  dfeitemicms_icmsreducao numeric,
  dfeitemicms_icmsbasecalculo numeric,
  dfeitemicms_icmsaliquota numeric,
  dfeitemicms_icmsvalor numeric,
  dfeitemicms_icmscreditosnaliquota numeric,
  dfeitemicms_icmscreditosnvalor numeric,
  dfeitemicms_icmsdiferimentoaliquota numeric,
  dfeitemicms_icmsdiferimentovalor numeric,
  dfeitemicms_icmsmotivodesoneracao smallint,
  dfeitemicms_icmsvalordesonerado numeric,
  dfeitemicms_icmssubstituidovalor numeric,
  dfeitemicms_icmsstmodalidadebc smallint,
  dfeitemicms_icmssstiva numeric,
  dfeitemicms_icmsstreducao numeric,
  dfeitemicms_icmsstbasecalculo numeric,
  dfeitemicms_icmsstaliquota numeric,
  dfeitemicms_icmsstvalor numeric,
  dfeitemicms_icmsstretidobasecalculo numeric,
  dfeitemicms_icmsstretidovalor numeric,
  dfeitemicms_fcpbasecalculo numeric,
  dfeitemicms_fcpaliquota numeric,
  dfeitemicms_fcpvalor numeric,
  dfeitemicms_fcpstbasecalculo numeric,
  dfeitemicms_fcpstaliquota numeric,
  dfeitemicms_fcpstvalor numeric,
  dfeitemicms_pst numeric,
  dfeitemicms_fcpstretidobasecalculo numeric,
  dfeitemicms_fcpstretidoaliquota numeric,
  dfeitemicms_fcpstretidovalor numeric,
  primary key (dfeitem_id)
);

create table dfe_item_icms_uf_dest (
  dfeitem_id bigint,
  dfeitemicmsufdest_aliquotapartilha numeric,
  dfeitemicmsufdest_aliquotainterestadual numeric,
  dfeitemicmsufdest_ufremetentevalor numeric,
  dfeitemicmsufdest_ufdestinobasecalculo numeric,
  dfeitemicmsufdest_ufdestinoaliquotainterna numeric,
  dfeitemicmsufdest_ufdestvalor numeric,
  dfeitemicmsufdest_fcpufdestinobasecalculo numeric,
  dfeitemicmsufdest_fcpufdestinoaliquota numeric,
  dfeitemicmsufdest_fcpufdestinovalor numeric,
  primary key (dfeitem_id)
);

create table dfe_item_ii (
  dfeitem_id bigint,
  dfeitemii_basecalculo numeric,
  dfeitemii_valor numeric,
  dfeitemii_iof numeric,
  dfeitemii_despesasaduaneiras numeric,
  primary key (dfeitem_id)
);

create table dfe_item_imposto_devol (
  dfeitem_id bigint,
  dfeitemimpostodevol_percentualdevolvido numeric,
  dfeitemimpostodevol_ipidevolvidovalor numeric,
  primary key (dfeitem_id)
);

-- Five columns are spelled dfeitemipí_* (with í), as DfeItemIpiAdoPg passes and reads them.
create table dfe_item_ipi (
  dfeitem_id bigint,
  dfeitemipi_cst varchar,
  dfeitemipi_basecalculo numeric,
  dfeitemipi_aliquota numeric,
  dfeitemipi_valor numeric,
  dfeitemipi_quantidadeunidadetributavel numeric,
  dfeitemipi_valorunidadetributavel numeric,
  "dfeitemipí_classeenquadramento" varchar,
  "dfeitemipí_codigoenquadramento" varchar,
  "dfeitemipí_cnpjprodutor" varchar,
  "dfeitemipí_selocodigo" varchar,
  "dfeitemipí_seloquantidade" integer,
  primary key (dfeitem_id)
);

create table dfe_item_issqn (
  dfeitem_id bigint,
  dfeitemissqn_basecalculodeducaovalor numeric,
  dfeitemissqn_basecalculo numeric,
  dfeitemissqn_aliquota numeric,
  dfeitemissqn_valorissqn numeric,
  dfeitemissqn_ibgemunicipiogerador bigint,
  dfeitemissqn_itemlistaservico varchar,
  dfeitemissqn_descontoincondicionadovalor numeric,
  dfeitemissqn_descontocondicionadovalor numeric,
  dfeitemissqn_retencaoissqnvalor numeric,
  dfeitemissqn_outrasretencoes numeric,
  dfeitemissqn_indicadorissqn smallint,
  dfeitemissqn_codigoservicomunicipio varchar,
  dfeitemissqn_ibgemunicipioincidencia bigint,
  dfeitemissqn_paisservico integer,
  dfeitemissqn_numeroprocesso varchar,
  dfeitemissqn_indicadorincentivofiscal smallint,
  primary key (dfeitem_id)
);

create table dfe_item_pis (
  dfeitem_id bigint,
  dfeitempis_cst varchar,
  dfeitempis_basecalculo numeric,
  dfeitempis_aliquota numeric,
  dfeitempis_valor numeric,
  dfeitempis_quantidadevendida numeric,
  dfeitempis_aliquotaemreais numeric,
  primary key (dfeitem_id)
);

create table dfe_item_pis_st (
  dfeitem_id bigint,
  dfeitempisst_basecalculo numeric,
  dfeitempisst_aliquota numeric,
  dfeitempisst_quantidadevendida numeric,
  dfeitempisst_aliquotaemreais numeric,
  dfeitempisst_valor numeric,
  primary key (dfeitem_id)
);

create table dfe_item_veiculo_novo (
  dfeitem_id bigint,
  dfeitemveiculonovo_tipooperacao smallint,
  dfeitemveiculonovo_chassi varchar,
  dfeitemveiculonovo_codigocor varchar,
  dfeitemveiculonovo_descricaocor varchar,
  dfeitemveiculonovo_potenciamotorcv varchar,
  dfeitemveiculonovo_cilindradas varchar,
  dfeitemveiculonovo_pesobruto numeric,
  dfeitemveiculonovo_pesoliquido numeric,
  dfeitemveiculonovo_numerioserie varchar,
  dfeitemveiculonovo_tipocombustivel varchar,
  dfeitemveiculonovo_numeromotor varchar,
  dfeitemveiculonovo_cmt varchar,
  dfeitemveiculonovo_distanciaeixos varchar,
  dfeitemveiculonovo_anomodelo integer,
  dfeitemveiculonovo_anofabricacao integer,
  dfeitemveiculonovo_tipopintura varchar,
  dfeitemveiculonovo_tipoveiculo varchar,
  dfeitemveiculonovo_especieveiculo varchar,
  dfeitemveiculonovo_condicaovin smallint,
  dfeitemveiculonovo_condicaoveiculo smallint,
  dfeitemveiculonovo_codigomarcamodelo varchar,
  dfeitemveiculonovo_codigocordenatram varchar,
  dfeitemveiculonovo_capacidadelotacao integer,
  dfeitemveiculonovo_tiporestricao smallint,
  primary key (dfeitem_id)
);

create table dfe_item_ibscbs (
  dfeitem_id bigint,
  dfeitemibscbs_cst integer,
  dfeitemibscbs_classtrib integer,
  dfeitemibscbs_basecalculo numeric,
  dfeitemibscbs_ibsuf_aliquota numeric,
  dfeitemibscbs_ibsuf_valor numeric,
  dfeitemibscbs_ibsuf_diferimentoaliquota numeric,
  dfeitemibscbs_ibsuf_diferimentovalor numeric,
  dfeitemibscbs_ibsuf_reducaoaliquota numeric,
  dfeitemibscbs_ibsuf_efetivaaliquota numeric,
  dfeitemibscbs_ibsmun_aliquota numeric,
  dfeitemibscbs_ibsmun_valor numeric,
  dfeitemibscbs_ibsmun_diferimentoaliquota numeric,
  dfeitemibscbs_ibsmun_diferimentovalor numeric,
  dfeitemibscbs_ibsmun_reducaoaliquota numeric,
  dfeitemibscbs_ibsmun_efetivaaliquota numeric,
  dfeitemibscbs_cbs_aliquota numeric,
  dfeitemibscbs_cbs_valor numeric,
  dfeitemibscbs_cbs_diferimentoaliquota numeric,
  dfeitemibscbs_cbs_diferimentovalor numeric,
  dfeitemibscbs_cbs_reducaoaliquota numeric,
  dfeitemibscbs_cbs_efetivaaliquota numeric,
  dfeitemibscbs_mono_basecalculoquantidade numeric,
  dfeitemibscbs_mono_ibsadrem numeric,
  dfeitemibscbs_mono_ibsvalor numeric,
  dfeitemibscbs_mono_cbsadrem numeric,
  dfeitemibscbs_mono_cbsvalor numeric,
  dfeitemibscbs_monoret_basecalculoquantidade numeric,
  dfeitemibscbs_monoret_ibsadrem numeric,
  dfeitemibscbs_monoret_ibsvalor numeric,
  dfeitemibscbs_monoret_cbsadrem numeric,
  dfeitemibscbs_monoret_cbsvalor numeric,
  primary key (dfeitem_id)
);

create table dfe_item_compraatendimento (
  dfeitem_id bigint,
  comprapedidoitem_id bigint,
  dfeitematendimento_quantidade numeric,
  deposito_id integer,
  dfeitematendimento_lote varchar,
  primary key (dfeitem_id, comprapedidoitem_id)
);

create table dfe_item_estoque (
  dfeitemestoque_id bigserial,
  dfeitem_id bigint,
  deposito_id integer,
  dfeitemestoque_lote varchar,
  dfeitemestoque_quantidade numeric,
  primary key (dfeitemestoque_id)
);

create table dfe_item_exportacao (
  dfeitem_id bigint,
  dfeitemexportacao_numerodrawback varchar,
  dfeitemexportacao_numeroregistro varchar,
  dfeitemexportacao_chaveacessonferecebida varchar,
  dfeitemexportacao_quantidadeitemexportado numeric,
  primary key (dfeitem_id, dfeitemexportacao_numerodrawback)
);

create table dfe_item_importacao (
  dfeitem_id bigint,
  dfeitemimportacao_numerodocumento varchar,
  dfeitemimportacao_dataregistrodocumento date,
  dfeitemimportacao_localdesembaraco varchar,
  dfeitemimportacao_ufdesembaraco varchar,
  dfeitemimportacao_datadesembaraco date,
  dfeitemimportacao_tipotransporteinternacional smallint,
  dfeitemimportacao_valorafrmm numeric,
  dfeitemimportacao_tipointermediacao smallint,
  dfeitemimportacao_cnpjadquirente varchar,
  dfeitemimportacao_ufadquirente varchar,
  dfeitemimportacao_codigoexportador varchar,
  primary key (dfeitem_id, dfeitemimportacao_numerodocumento)
);

-- One row per item, declaration number and addition number (the three values its reads filter on).
create table dfe_item_importacao_adicao (
  dfeitem_id bigint,
  -- DfeItemImportacaoAdicaoAdoPg.Excluir filters the item under this name.
  dfeitemimportacao_id bigint generated always as (dfeitem_id) stored,
  dfeitemimportacaoadicao_numerodocumento varchar,
  dfeitemimportacaoadicao_numeroadicao integer,
  dfeitemimportacaoadicao_sequencial integer,
  dfeitemimportacaoadicao_codigofabricante varchar,
  dfeitemimportacaoadicao_valordescontodi numeric,
  dfeitemimportacaoadicao_numerodrawback varchar,
  primary key (dfeitem_id, dfeitemimportacaoadicao_numerodocumento, dfeitemimportacaoadicao_numeroadicao)
);

create table dfe_item_medicamento (
  dfeitemmedicamento_id bigserial,
  dfeitem_id bigint,
  dfeitemmedicamento_codigoanvisa varchar,
  dfeitemmedicamento_valormaximoconsumidor numeric,
  dfeitemmedicamento_motivoisencao varchar,
  dfeitemmedicamento_numerolote varchar,
  dfeitemmedicamento_quantidadelote numeric,
  dfeitemmedicamento_datafabricacao date,
  dfeitemmedicamento_datavalidade date,
  primary key (dfeitemmedicamento_id)
);

create table dfe_item_rastro (
  dfeitem_id bigint,
  dfeitemrastro_numerolote varchar,
  dfeitemrastro_quantidadelote numeric,
  dfeitemrastro_datafabricacao date,
  dfeitemrastro_datavalidade date,
  dfeitemrastro_codigoagregacao varchar,
  primary key (dfeitem_id, dfeitemrastro_numerolote)
);

-- dfenfensu_nfeemissao is written as a date but read back with Convert.ToDateTime(value).ToLocalTime()
-- and filtered against timestamptz bounds; Npgsql 10 returns a date column as DateOnly, which that read cannot
-- convert, so the column holds the date as a timestamptz (midnight of the session time zone).
create table dfe_nfensu (
  dfenfensu_id bigserial,
  empresa_id integer,
  dfenfensu_nsu bigint,
  dfenfensu_datahoraconsulta timestamptz,
  dfenfensu_isnfe smallint,
  dfenfensu_descricao varchar,
  dfenfensu_emitentecnpj varchar,
  dfenfensu_emitenterazaosocial varchar,
  dfenfensu_nfechave varchar,
  dfenfensu_nfenumero bigint,
  dfenfensu_nfeemissao timestamptz,
  dfenfensu_nfevalor numeric,
  dfenfensu_nfesituacao smallint,
  dfenfensu_isignorado smallint not null default 0,
  primary key (dfenfensu_id)
);

create table dfe_numeracao (
  empresa_id integer,
  dfenumeracao_modelo smallint,
  dfenumeracao_serie smallint,
  dfenumeracao_numero bigint,
  primary key (empresa_id, dfenumeracao_modelo, dfenumeracao_serie)
);

create table dfe_pagamento (
  dfe_id bigint,
  dfepagamento_troco numeric,
  primary key (dfe_id)
);

create table dfe_pagamento_detalhe (
  dfepagamentodetalhe_id bigserial,
  dfe_id bigint,
  dfepagamentodetalhe_tipo smallint,
  dfepagamentodetalhe_forma smallint,
  dfepagamentodetalhe_valor numeric,
  dfepagamentodetalhe_integradoautomacao smallint,
  dfepagamentodetalhe_cnpjcredenciadora varchar,
  dfepagamentodetalhe_bandeira smallint,
  dfepagamentodetalhe_codigoautorizacao varchar,
  primary key (dfepagamentodetalhe_id)
);

create table dfe_total (
  dfe_id bigint,
  dfetotal_icmstot_produtosvalor numeric,
  dfetotal_icmstot_fretevalor numeric,
  dfetotal_icmstot_segurovalor numeric,
  dfetotal_icmstot_descontovalor numeric,
  dfetotal_icmstot_outrosvalor numeric,
  dfetotal_icmstot_icmsbasecalculo numeric,
  dfetotal_icmstot_icms numeric,
  dfetotal_icmstot_icmsvalordesonerado numeric,
  dfetotal_icmstot_icmsstbasecalculo numeric,
  dfetotal_icmstot_icmsst numeric,
  dfetotal_icmstot_ii numeric,
  dfetotal_icmstot_ipi numeric,
  dfetotal_icmstot_pis numeric,
  dfetotal_icmstot_cofins numeric,
  dfetotal_icmstot_fcp numeric,
  dfetotal_icmstot_fcpst numeric,
  dfetotal_icmstot_fcpuf numeric,
  dfetotal_icmstot_fcpstretido numeric,
  dfetotal_icmstot_ipidevolucao numeric,
  dfetotal_icmstot_icmsufremetente numeric,
  dfetotal_icmstot_icmsufdestino numeric,
  dfetotal_icmstot_tributos numeric,
  dfetotal_icmstot_total numeric,
  dfetotal_issqntot_codigoregimeespecial smallint,
  dfetotal_issqntot_datacompetencia date,
  dfetotal_issqntot_servicovalor numeric,
  dfetotal_issqntot_descontoincondicionado numeric,
  dfetotal_issqntot_descontocondicionado numeric,
  dfetotal_issqntot_retencoesoutro numeric,
  dfetotal_issqntot_deducaobasecalculo numeric,
  dfetotal_issqntot_issqnbasecalculo numeric,
  dfetotal_issqntot_issqnretencao numeric,
  dfetotal_issqntot_issqn numeric,
  dfetotal_issqntot_issqnpis numeric,
  dfetotal_issqntot_issqncofins numeric,
  dfetotal_rettotal_pisretido numeric,
  dfetotal_rettotal_cofinsretido numeric,
  dfetotal_rettotal_csllretido numeric,
  dfetotal_rettotal_irrfbasecalculo numeric,
  dfetotal_rettotal_irrfretido numeric,
  dfetotal_rettotal_previdenciaretidobasecalculo numeric,
  dfetotal_rettotal_previdenciaretido numeric,
  dfetotal_valor2_total numeric,
  dfetotal_icmsdestacado numeric,
  dfetotal_ibscbs_ibscbsbasecalculo numeric,
  dfetotal_ibscbs_ibsufvalor numeric,
  dfetotal_ibscbs_ibsufdifvalor numeric,
  dfetotal_ibscbs_ibsmunvalor numeric,
  dfetotal_ibscbs_ibsmundifvalor numeric,
  dfetotal_ibscbs_cbsvalor numeric,
  dfetotal_ibscbs_cbsdifvalor numeric,
  dfetotal_ibscbs_ibsmonovalor numeric,
  dfetotal_ibscbs_ibsmonoretidovalor numeric,
  dfetotal_ibscbs_ibsmonoretencaovalor numeric,
  dfetotal_ibscbs_cbsmonovalor numeric,
  dfetotal_ibscbs_cbsmonoretidovalor numeric,
  dfetotal_ibscbs_cbsmonoretencaovalor numeric,
  primary key (dfe_id)
);

create table dfe_transporte (
  dfe_id bigint,
  dfetransporte_modalidade smallint,
  pessoa_transportadora bigint,
  dfetransporte_veiculoplaca varchar,
  dfetransporte_veiculouf varchar,
  dfetransporte_veiculorntrc varchar,
  primary key (dfe_id)
);

create table dfe_transporte_volume (
  dfetransportevolume_id bigserial,
  dfe_id bigint,
  dfetransportevolume_quantidade integer,
  dfetransportevolume_especie varchar,
  dfetransportevolume_marca varchar,
  dfetransportevolume_numeracao varchar,
  dfetransportevolume_pesoliquido numeric,
  dfetransportevolume_pesobruto numeric,
  primary key (dfetransportevolume_id)
);

create table dfe_xml (
  dfexml_id bigserial,
  dfexml_emissaopropria smallint,
  dfexml_chave varchar,
  dfexml_xmlbytes bytea,
  dfexml_inclusao timestamptz not null default now(),
  dfexml_isexportado smallint not null default 0,
  primary key (dfexml_id)
);
