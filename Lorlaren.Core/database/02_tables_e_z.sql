-- Lorlaren schema, part 2: tables read or written by the Ado classes E..Z.
-- Names and types come from the Ado code: Bigint/long -> bigint, Integer/int -> integer,
-- Smallint enums and 0/1 flags -> smallint, Numeric/decimal -> numeric, TimestampTz -> timestamptz,
-- Timestamp -> timestamp, Date -> date, Varchar/string -> varchar, Bytea -> bytea.
-- Foreign keys are added in 06_keys_e_z.sql.

-- Empresa -------------------------------------------------------------------------------------

create table empresa (
    empresa_id                  serial primary key,
    empresa_status              smallint not null default 1,
    empresa_cnpj                varchar,
    empresa_inscricaoestadual   varchar,
    empresa_razaosocial         varchar,
    empresa_nomefantasia        varchar,
    empresa_enderecologradouro  varchar,
    empresa_endereconumero      varchar,
    empresa_enderecocomplemento varchar,
    empresa_enderecocep         varchar,
    empresa_enderecobairro      varchar,
    cidade_id                   integer not null,
    empresa_telefone1           varchar,
    empresa_telefone2           varchar,
    empresa_email               varchar,
    empresa_regimetributario    smallint not null default 0,
    empresa_emailsmtp           varchar,
    empresa_emailporta          integer,
    empresa_emailusuario        varchar,
    empresa_emailsenha          varchar,
    empresa_emailmensagem       varchar,
    empresa_emailorigem         varchar,
    pessoa_id                   bigint,
    empresa_isfilial            smallint not null default 0,
    obra_id                     bigint,
    deposito_id                 integer
);

create table empresa_configuracaodfe (
    empresa_id                                       integer primary key,
    empresaconfiguracaodfe_tipo                      smallint not null default 0,
    empresaconfiguracaodfe_cscid                     varchar,
    empresaconfiguracaodfe_csctoken                  varchar,
    empresaconfiguracaodfe_satcodigoativacao         varchar,
    empresaconfiguracaodfe_satcodigoassinatura       varchar,
    empresaconfiguracaodfe_aplicarreformatributaria  smallint not null default 0
);

create table empresa_certificadodigital (
    empresa_id                  integer primary key,
    empresacertificado_tipo     smallint not null default 0,
    empresacertificado_arquivo  bytea,
    empresacertificado_serial   varchar,
    empresacertificado_senha    varchar
);

create table empresa_dadossped (
    empresa_id                              integer primary key,
    empresadadossped_atividade              smallint not null default 0,
    empresadadossped_perfil                 smallint not null default 0,
    empresadadossped_incidenciatributaria   smallint not null default 0,
    empresadadossped_apropriacaocredito     smallint not null default 0,
    empresadadossped_tipocontribuicao       smallint not null default 0,
    empresadadossped_regimetributario       smallint not null default 0,
    empresadadossped_nome                   varchar,
    empresadadossped_cpf                    varchar,
    empresadadossped_crc                    varchar,
    empresadadossped_cnpj                   varchar,
    empresadadossped_logradouro             varchar,
    empresadadossped_numero                 varchar,
    empresadadossped_complemento            varchar,
    empresadadossped_cep                    varchar,
    empresadadossped_bairro                 varchar,
    cidade_id                               integer,
    empresadadossped_telefone               varchar,
    empresadadossped_fax                    varchar,
    empresadadossped_email                  varchar
);

create table empresa_logotipo (
    empresa_id                          integer primary key,
    empresalogotipo_sistema             bytea,
    empresalogotipo_relatorio           bytea,
    empresalogotipo_relatoriotermica    bytea
);

-- Estoque -------------------------------------------------------------------------------------

-- Current stock per product, depot and lot; kept by sp_estoque_movimentacao.
create table estoque (
    estoque_id          bigserial primary key,
    produto_id          bigint not null,
    deposito_id         integer not null,
    estoque_lote        varchar,
    estoque_quantidade  numeric not null default 0,
    estoque_reservado   numeric not null default 0
);
create unique index estoque_produto_deposito_lote on estoque (produto_id, deposito_id, coalesce(estoque_lote, ''));

create table estoque_movimentacao (
    estoquemov_id                       bigserial primary key,
    empresa_id                          integer not null,
    estoquemov_inclusao                 timestamptz not null default current_timestamp,
    usuario_id                          integer not null,
    deposito_id                         integer not null,
    produto_id                          bigint not null,
    estoquemov_lote                     varchar,
    estoquemov_origem                   varchar,
    estoquemov_operacao                 varchar,
    estoquemov_idorigem1                bigint not null default 0,
    estoquemov_idorigem2                bigint,
    estoquemov_estoque                  numeric not null default 0,
    estoquemov_reservado                numeric not null default 0,
    estoquemov_processado               smallint not null default 0,
    estoquemov_dhprocessado             timestamptz,
    estoquemov_saldo_estoque            numeric not null default 0,
    estoquemov_saldo_reservado          numeric not null default 0,
    estoquemov_saldo_estoquedeposito    numeric not null default 0,
    estoquemov_saldo_reservadodeposito  numeric not null default 0,
    estoquemov_saldo_estoquelote        numeric not null default 0,
    estoquemov_saldo_reservadolote      numeric not null default 0,
    estoquemov_descricao                varchar
);
create index estoque_movimentacao_origem on estoque_movimentacao (estoquemov_origem, estoquemov_idorigem1, estoquemov_idorigem2);
create index estoque_movimentacao_produto on estoque_movimentacao (produto_id, deposito_id, estoquemov_lote);

create table estoque_contagem (
    contagem_id             bigserial primary key,
    contagem_datahora       timestamptz not null,
    contagem_status         smallint not null default 0,
    estoquemov_id           bigint,
    deposito_id             integer not null,
    produto_id              bigint not null,
    contagem_lote           varchar,
    contagem_quantidade     numeric not null default 0,
    contagem_saldoanterior  numeric not null default 0
);

create table estoquetransferencia (
    transferencia_id            bigserial primary key,
    transferencia_status        smallint not null default 0,
    transferencia_datahora      timestamptz not null,
    pessoa_motorista            bigint,
    deposito_origem             integer not null,
    deposito_destino            integer not null,
    transferencia_observacao    varchar
);

create table estoquetransferencia_item (
    transferenciaitem_id            bigserial primary key,
    transferencia_id                bigint not null,
    produto_id                      bigint,
    transferenciaitem_lote          varchar,
    transferenciaitem_quantidade    numeric not null default 0,
    transferenciaitem_valorunitario numeric not null default 0
);

-- Financeiro ----------------------------------------------------------------------------------

create table formacobranca (
    formacobranca_id                         serial primary key,
    formacobranca_nome                       varchar,
    formacobranca_status                     smallint not null default 1,
    formacobranca_formanotafiscal            smallint not null default 0,
    formacobranca_exibirnavenda              smallint not null default 0,
    formacobranca_liberacomissao             smallint not null default 0,
    formacobranca_isavista                   smallint not null default 0,
    formacobranca_permitedescontovenda       smallint not null default 0,
    formacobranca_permitedescontofinanceiro  smallint not null default 0
);

create table planoconta (
    planoconta_id               serial primary key,
    planoconta_numero           varchar,
    planoconta_nome             varchar,
    planoconta_grupo            integer,
    planoconta_ismovimentacao   smallint not null default 0
);

create table grupodespesa (
    grupodespesa_id         serial primary key,
    grupodespesa_nome       varchar,
    grupodespesa_tipo       smallint not null default 0,
    grupodespesa_tabelasped smallint
);

-- A new fatura is Ativo (FaturaStatus.Ativo = 1); sp_fatura does not send the status.
create table fatura (
    fatura_id               bigserial primary key,
    fatura_tipo             smallint not null default 0,
    empresa_id              integer not null,
    pessoa_id               bigint not null,
    fatura_lancamento       timestamptz not null default current_timestamp,
    fatura_vencimento       date not null,
    formacobranca_id        integer not null,
    fatura_documento        varchar,
    fatura_parcela          smallint not null default 1,
    fatura_descricao        varchar,
    fatura_valor            numeric not null default 0,
    planoconta_id           integer not null,
    fatura_status           smallint not null default 1,
    fatura_desconto         numeric not null default 0,
    fatura_juros            numeric not null default 0,
    fatura_pago             numeric not null default 0,
    fatura_baixado          smallint not null default 0,
    fatura_baixa            timestamptz,
    fatura_boletoemitido    smallint not null default 0,
    fatura_boletostatus     smallint not null default 0,
    fatura_isfiscal         smallint not null default 0,
    fatura_isdescontado     smallint not null default 0,
    fatura_isprotestado     smallint not null default 0
);
create index fatura_vencimento_idx on fatura (fatura_tipo, fatura_vencimento);

create sequence fatura_baixa_idtransacao_seq;

create table fatura_baixa (
    faturabaixa_id          bigserial primary key,
    empresa_id              integer not null,
    fatura_id               bigint not null,
    faturabaixa_datahora    timestamptz not null,
    faturabaixa_valor       numeric not null default 0,
    faturabaixa_descricao   varchar,
    faturabaixa_idtransacao bigint not null default 0,
    contamov_id             bigint,
    adquirentemov_id        bigint,
    cheque_id               bigint,
    pessoacredito_id        bigint
);

-- One slip per invoice.
create table fatura_boleto (
    fatura_id                   bigint primary key,
    contaremessa_id             integer,
    conta_api_id                integer,
    faturaboleto_sacado         varchar,
    faturaboleto_documento      varchar,
    faturaboleto_vencimento     date,
    faturaboleto_emissao_api    timestamptz,
    faturaboleto_valor          numeric,
    faturaboleto_arquivo        bytea,
    faturaboleto_linhadigitavel varchar,
    faturaboleto_codigobarras   varchar,
    faturaboleto_numerocliente  varchar,
    faturaboleto_mensagem       varchar,
    faturaboleto_vlrjuros       numeric,
    faturaboleto_vlrmulta       numeric,
    faturaboleto_vlroutros      numeric,
    faturaboleto_processamento  date
);

create table fatura_centrocusto (
    fatura_id                       bigint not null,
    centrocusto_id                  integer not null,
    faturacentrocusto_porcentagem   numeric not null default 0,
    primary key (fatura_id, centrocusto_id)
);

create table fatura_comissao (
    fatura_id                               bigint not null,
    pessoa_id                               bigint not null,
    faturacomissao_tipo                     smallint not null default 0,
    faturacomissao_participacaoporcentagem  numeric not null default 0,
    faturacomissao_comissaoporcentagem      numeric not null default 0,
    primary key (fatura_id, pessoa_id)
);

create table negociacao (
    negociacao_id           bigserial primary key,
    negociacao_tipo         smallint not null default 0,
    negociacao_datahora     timestamp not null,
    negociacao_descricao    varchar
);

create table negociacao_fatura (
    negociacao_id                   bigint not null,
    fatura_id                       bigint not null,
    negociacaofatura_antesdepois    smallint not null default 0,
    primary key (negociacao_id, fatura_id)
);

-- Cadastros -----------------------------------------------------------------------------------

create table grupopessoa (
    grupopessoa_id      serial primary key,
    grupopessoa_nome    varchar
);

create table grupoproduto (
    grupoproduto_id     serial primary key,
    grupoproduto_nome   varchar
);

create table subgrupoproduto (
    subgrupoproduto_id      serial primary key,
    grupoproduto_id         integer not null,
    subgrupoproduto_nome    varchar
);

create table indicacao (
    indicacao_id    serial primary key,
    indicacao_nome  varchar
);

create table marca (
    marca_id    serial primary key,
    marca_nome  varchar
);

create table similaridade (
    similaridade_id     serial primary key,
    similaridade_nome   varchar
);

create table unidademedida (
    unidademedida_id    serial primary key,
    unidademedida_sigla varchar,
    unidademedida_nome  varchar
);

create table naturezaoperacao (
    naturezaoperacao_id                     serial primary key,
    naturezaoperacao_entradasaida           smallint not null default 0,
    naturezaoperacao_nome                   varchar,
    naturezaoperacao_ignorarentradaestoque  smallint not null default 0
);

create table veiculo (
    veiculo_id          serial primary key,
    veiculo_isativo     smallint not null default 1,
    pessoa_id           bigint,
    veiculo_placa       varchar,
    veiculo_uf          varchar,
    veiculo_renavam     varchar,
    veiculo_rodado      smallint not null default 0,
    veiculo_carroceria  smallint not null default 0
);

-- Pessoa --------------------------------------------------------------------------------------

create table pessoa (
    pessoa_id                   bigserial primary key,
    empresa_id                  integer,
    grupopessoa_id              integer,
    pessoa_status               smallint not null default 1,
    pessoa_iscliente            smallint not null default 0,
    pessoa_isfuncionario        smallint not null default 0,
    pessoa_isvendedor           smallint not null default 0,
    pessoa_isfornecedor         smallint not null default 0,
    pessoa_istransportadora     smallint not null default 0,
    pessoa_isrepresentante      smallint not null default 0,
    pessoa_ismotorista          smallint not null default 0,
    pessoa_tipopessoa           smallint not null default 0,
    pessoa_regimetributario     smallint not null default 0,
    pessoa_cnpj                 varchar,
    pessoa_inscricaoestadual    varchar,
    pessoa_razaosocial          varchar,
    pessoa_nomefantasia         varchar,
    pessoa_contribuinteicms     smallint not null default 0,
    pessoa_representante        bigint,
    pessoa_vendedor             bigint,
    pessoa_limitefinanceiro     numeric not null default 0,
    pessoa_observacao           varchar,
    pessoa_comissao             numeric not null default 0,
    pessoa_email                varchar,
    pessoa_codigoexterno        varchar,
    pessoa_datanascimento       date,
    pessoa_dataentregacartao    date,
    pessoa_islgpdassinado       smallint not null default 0,
    pessoa_issomenteavista      smallint not null default 0,
    pessoa_empresacomissao      integer not null default 0,
    indicacao_id                integer
);
create index pessoa_cnpj_idx on pessoa (pessoa_cnpj);

create table pessoaendereco (
    pessoaendereco_id               bigserial primary key,
    pessoa_id                       bigint not null,
    pessoaendereco_tipo             smallint not null default 0,
    pessoaendereco_logradouro       varchar,
    pessoaendereco_numero           varchar,
    pessoaendereco_complemento      varchar,
    pessoaendereco_pontoreferencia  varchar,
    pessoaendereco_cep              varchar,
    pessoaendereco_bairro           varchar,
    pessoaendereco_mostranavenda    smallint not null default 0,
    pessoaendereco_isvalidado       smallint not null default 0,
    cidade_id                       integer not null
);

create table pessoatelefone (
    pessoatelefone_id       bigserial primary key,
    pessoa_id               bigint not null,
    pessoatelefone_nome     varchar,
    pessoatelefone_numero   varchar
);

-- At most one photo per person.
create table pessoafoto (
    pessoa_id       bigint primary key,
    pessoafoto_foto bytea
);

create table pessoaautorizado (
    pessoaautorizado_id         bigserial primary key,
    pessoa_id                   bigint not null,
    pessoaautorizado_nome       varchar,
    pessoaautorizado_cpf        varchar,
    pessoaautorizado_inicio     date not null,
    pessoaautorizado_fim        date not null,
    pessoaautorizado_telefone   varchar,
    pessoaautorizado_observacao varchar
);

create table pessoa_contato (
    pessoacontato_id            bigserial primary key,
    pessoa_id                   bigint not null,
    pessoacontato_tipo          smallint not null default 0,
    pessoacontato_hasbrinde     smallint not null default 0,
    pessoacontato_data          date not null,
    pessoacontato_observacao    varchar
);

-- pessoacomissao_saldo is the running balance of the person's entries, ordered by datahora then
-- id; sp_pessoacomissao and sp_pessoacomissao_calcular keep it.
create table pessoacomissao (
    pessoacomissao_id           bigserial primary key,
    pessoa_id                   bigint not null,
    fatura_id                   bigint,
    empresa_id                  integer,
    devolucao_id                bigint,
    pessoacomissao_datahora     timestamptz not null,
    pessoacomissao_origem       varchar,
    pessoacomissao_descricao    varchar,
    pessoacomissao_valor        numeric not null default 0,
    pessoacomissao_saldo        numeric not null default 0
);
create index pessoacomissao_pessoa_idx on pessoacomissao (pessoa_id, pessoacomissao_datahora, pessoacomissao_id);

create table pessoacredito (
    pessoacredito_id            bigserial primary key,
    empresa_id                  integer,
    pessoa_id                   bigint not null,
    pessoacredito_tipo          smallint not null default 0,
    pessoacredito_datahora      timestamptz not null,
    pessoacredito_valor         numeric not null default 0,
    pessoacredito_descricao     varchar,
    devolucao_id                bigint,
    devolucaofornecedor_id      bigint
);

create table pessoacredito_centrocusto (
    pessoacredito_id                        bigint not null,
    centrocusto_id                          integer not null,
    pessoacreditocentrocusto_porcentagem    numeric not null default 0,
    primary key (pessoacredito_id, centrocusto_id)
);

-- Obra ----------------------------------------------------------------------------------------

create table obra (
    obra_id                 bigserial primary key,
    obra_nome               varchar,
    pessoa_id               bigint not null,
    obra_observacao         varchar,
    obra_logradouro         varchar,
    obra_numero             varchar,
    obra_complemento        varchar,
    obra_pontoreferencia    varchar,
    obra_cep                varchar,
    obra_bairro             varchar,
    cidade_id               integer not null,
    empresa_id              integer not null,
    obra_isenderecovalidado smallint not null default 0,
    obra_concluido          smallint not null default 0
);

create table obratelefone (
    obratelefone_id     bigserial primary key,
    obra_id             bigint not null,
    obratelefone_nome   varchar,
    obratelefone_numero varchar
);

-- Fiscal --------------------------------------------------------------------------------------

create table tabelafiscal (
    tabelafiscal_id     serial primary key,
    tabelafiscal_nome   varchar
);

create table tabelafiscal_item (
    tabelafiscalitem_id                         serial primary key,
    tabelafiscal_id                             integer not null,
    empresa_id                                  integer,
    naturezaoperacao_id                         integer not null,
    tabelafiscalitem_uf                         varchar,
    tabelafiscalitem_regimetributario           smallint,
    tabelafiscalitem_contribuinteicms           smallint,
    tabelafiscalitem_cfop                       integer not null default 0,
    tabelafiscalitem_icms_cst                   varchar,
    tabelafiscalitem_icms_reducao               numeric not null default 0,
    tabelafiscalitem_icms_aliquota              numeric not null default 0,
    tabelafiscalitem_icms_aliquotainterna       numeric not null default 0,
    tabelafiscalitem_icms_motivodesoneracao     varchar,
    tabelafiscalitem_icms_aliquotadiferimento   numeric not null default 0,
    tabelafiscalitem_icms_creditoicms           numeric not null default 0,
    tabelafiscalitem_icms_aliquotaretido        numeric not null default 0,
    tabelafiscalitem_icmsst_iva                 numeric not null default 0,
    tabelafiscalitem_icmsst_reducao             numeric not null default 0,
    tabelafiscalitem_icmsst_aliquota            numeric not null default 0,
    tabelafiscalitem_fcp                        numeric not null default 0,
    tabelafiscalitem_fcpst                      numeric not null default 0,
    tabelafiscalitem_fcpinterno                 numeric not null default 0,
    tabelafiscalitem_fcpstinterno               numeric not null default 0,
    tabelafiscalitem_pst                        numeric not null default 0,
    tabelafiscalitem_icmsefetivo_reducao        numeric not null default 0,
    tabelafiscalitem_icmsefetivo_aliquota       numeric not null default 0,
    tabelafiscalitem_ipi_cst                    varchar,
    tabelafiscalitem_ipi_enquadramento          varchar,
    tabelafiscalitem_ipi_aliquota               numeric not null default 0,
    tabelafiscalitem_pis_cst                    varchar,
    tabelafiscalitem_pis_aliquota               numeric not null default 0,
    tabelafiscalitem_cofins_cst                 varchar,
    tabelafiscalitem_cofins_aliquota            numeric not null default 0,
    tabelafiscalitem_ibscbscst                  integer not null default 0,
    tabelafiscalitem_ibscbsclasstrib            integer not null default 0,
    tabelafiscalitem_ibsufaliquota              numeric not null default 0,
    tabelafiscalitem_ibsufdiferimentoaliquota   numeric not null default 0,
    tabelafiscalitem_ibsufreducaoaliquota       numeric not null default 0,
    tabelafiscalitem_ibsufefetivaaliquota       numeric not null default 0,
    tabelafiscalitem_ibsmunaliquota             numeric not null default 0,
    tabelafiscalitem_ibsmundiferimentoaliquota  numeric not null default 0,
    tabelafiscalitem_ibsmunreducaoaliquota      numeric not null default 0,
    tabelafiscalitem_ibsmunefetivaaliquota      numeric not null default 0,
    tabelafiscalitem_cbsaliquota                numeric not null default 0,
    tabelafiscalitem_cbsreducaoaliquota         numeric not null default 0,
    tabelafiscalitem_cbsdiferimentoaliquota     numeric not null default 0,
    tabelafiscalitem_cbsefetivaaliquota         numeric not null default 0,
    tabelafiscalitem_ibsmonoadrem               numeric not null default 0,
    tabelafiscalitem_cbsmonoadrem               numeric not null default 0,
    tabelafiscalitem_ibsmonoretadrem            numeric not null default 0,
    tabelafiscalitem_cbsmonoretadrem            numeric not null default 0
);

-- CFOP rows are keyed by their number.
create table tabela_cfop (
    cfop_numero             integer primary key,
    cfop_nome               varchar,
    cfop_descricao          varchar,
    cfop_ismovimentaestoque smallint not null default 0
);

-- Read-only lookup (no writer in the code; loaded with data).
create table tabela_cest (
    cest_id                 serial primary key,
    cest_numero             varchar,
    cest_ncm                varchar,
    cest_descricao          varchar,
    cest_escalanaorelevante integer not null default 0
);

-- Per-state NCM rows, keyed by state, number and ex.
create table tabela_ncm (
    ncm_uf          varchar not null,
    ncm_numero      varchar not null,
    ncm_ex          smallint not null default 0,
    ncm_descricao   varchar,
    ncm_nacional    numeric not null default 0,
    ncm_estadual    numeric not null default 0,
    ncm_municipal   numeric not null default 0,
    ncm_importacao  numeric not null default 0,
    ncm_chave       varchar,
    primary key (ncm_uf, ncm_numero, ncm_ex)
);

create table tabelasped_contaanalitica (
    contaanalitica_codigo       varchar primary key,
    contaanalitica_data         date not null,
    contaanalitica_natureza     smallint not null default 0,
    contaanalitica_indicador    smallint not null default 0,
    contaanalitica_nivel        smallint not null default 0,
    contaanalitica_nome         varchar,
    contaanalitica_cfops        integer[] not null default '{}'
);

create table tabelasped_conversao (
    conversao_tipo      smallint not null,
    conversao_original  varchar not null,
    conversao_resultado varchar,
    primary key (conversao_tipo, conversao_original)
);

create table tabelasped_equivalencia (
    equivalencia_tipo                   smallint not null,
    equivalencia_saida                  varchar not null,
    equivalencia_entrada                varchar[],
    equivalencia_mensageminterna        varchar,
    equivalencia_mensageminterestadual  varchar,
    primary key (equivalencia_tipo, equivalencia_saida)
);

-- Produto -------------------------------------------------------------------------------------

-- produto_estoque and produto_estoque_reservado are kept by sp_estoque_movimentacao;
-- produto_custo_medio by sp_produto_customedio.
create table produto (
    produto_id                              bigserial primary key,
    empresa_id                              integer,
    produto_status                          smallint not null default 1,
    produto_nome                            varchar,
    produto_nomereduzido                    varchar,
    unidademedida_id                        integer not null,
    departamento_id                         integer not null,
    grupoproduto_id                         integer not null,
    subgrupoproduto_id                      integer,
    marca_id                                integer,
    similaridade_id                         integer,
    produto_barras                          varchar,
    produto_referencia                      varchar,
    produto_tipoproduto                     smallint not null default 0,
    produto_multiplovenda                   numeric not null default 1,
    produto_pesounitario                    numeric not null default 0,
    produto_possuilote                      smallint not null default 0,
    produto_observacao                      varchar,
    produto_custo_precocompra               numeric not null default 0,
    produto_custo_acrescimofinanceiro       numeric not null default 0,
    produto_custo_desconto01                numeric not null default 0,
    produto_custo_desconto02                numeric not null default 0,
    produto_custo_desconto03                numeric not null default 0,
    produto_custo_desconto04                numeric not null default 0,
    produto_custo_desconto05                numeric not null default 0,
    produto_custo_desconto06                numeric not null default 0,
    produto_custo_porcentagemcompra         numeric not null default 0,
    produto_custo_descontodiferenciado      numeric not null default 0,
    produto_custo_ipi                       numeric not null default 0,
    produto_custo_icmsst                    numeric not null default 0,
    produto_custo_tipofrete                 smallint not null default 0,
    produto_custo_frete                     numeric not null default 0,
    produto_custo_final                     numeric not null default 0,
    produto_custo_medio                     numeric not null default 0,
    produto_margem_bruta                    numeric not null default 0,
    produto_margem_markup                   numeric not null default 0,
    produto_venda_valor                     numeric not null default 0,
    produto_multiplodesconto                numeric not null default 0,
    produto_multiplodesconto_custobase      numeric not null default 0,
    produto_multiplodesconto_custofinal     numeric not null default 0,
    produto_multiplodesconto_mantermargem   smallint not null default 0,
    produto_multiplodesconto_margembruta    numeric not null default 0,
    produto_multiplodesconto_margemmarkup   numeric not null default 0,
    produto_multiplodesconto_vendavalor     numeric not null default 0,
    produto_venda_comissaoaliquota          numeric not null default 0,
    produto_desconto_maximo                 numeric not null default 0,
    produto_origemmercadoria                smallint not null default 0,
    produto_ncm                             varchar,
    produto_cest                            varchar,
    produto_beneficiofiscal                 varchar,
    produto_cnpjfabricante                  varchar,
    tabelafiscal_id                         integer not null,
    produto_shw_tipo                        smallint not null default 0,
    produto_shw_produto                     varchar,
    produto_shw_base                        varchar,
    produto_shw_embalagem                   varchar,
    produto_shw_corante                     varchar,
    produto_shw_corantemls                  numeric,
    shwformula_id                           bigint,
    produto_estoque                         numeric not null default 0,
    produto_estoque_reservado               numeric not null default 0,
    produto_altura                          numeric not null default 0,
    produto_largura                         numeric not null default 0,
    produto_comprimento                     numeric not null default 0,
    produto_peso                            numeric not null default 0,
    produto_isstdiferenciado                smallint not null default 0,
    produto_estoqueminimo                   numeric not null default 0,
    produto_isestoque                       smallint not null default 1,
    produto_usaetiqueta                     smallint not null default 0,
    produto_isamostra                       smallint not null default 0,
    produto_etiqueta_marca                  varchar,
    produto_etiqueta_nome                   varchar,
    produto_descricaopromocao               varchar
);
create index produto_barras_idx on produto (produto_barras);
create index produto_referencia_idx on produto (produto_referencia);

create table produtoamostra_empresa (
    produto_id                                  bigint not null,
    empresa_id                                  integer not null,
    produtoamostraempresa_quantidadefaltante    numeric not null default 0,
    produtoamostraempresa_isemfalta             smallint not null default 0,
    produtoamostraempresa_islivro               smallint not null default 0,
    produtoamostraempresa_isshowroom            smallint not null default 0,
    produtoamostraempresa_isamostra             smallint not null default 0,
    primary key (produto_id, empresa_id)
);

create table produto_customedio (
    customedio_id                   bigserial primary key,
    produto_id                      bigint not null,
    customedio_datahora             timestamptz not null,
    customedio_estoqueanterior      numeric not null default 0,
    customedio_custoanterior        numeric not null default 0,
    customedio_quantidadeentrada    numeric not null default 0,
    customedio_custoentrada         numeric not null default 0,
    customedio_estoquefinal         numeric not null default 0,
    customedio_custofinal           numeric not null default 0,
    customedio_descricao            varchar
);

create table produtofornecedor (
    produtofornecedor_id                bigserial primary key,
    produto_id                          bigint not null,
    pessoa_id                           bigint not null,
    produtofornecedor_codigofornecedor  varchar,
    unidademedida_id                    integer not null,
    produtofornecedor_multiplo          numeric not null default 1,
    produtofornecedor_conversao         numeric not null default 1
);

create table produtofoto (
    produtofoto_id      bigserial primary key,
    produto_id          bigint not null,
    produtofoto_foto    bytea,
    produtofoto_iscapa  smallint not null default 0
);

create table promocao (
    promocao_id     serial primary key,
    promocao_nome   varchar,
    promocao_inicio date not null,
    promocao_fim    date not null
);

create table promocaoitem (
    promocao_id                     integer not null,
    produto_id                      bigint not null,
    promocaoitem_valor              numeric not null default 0,
    promocaoitem_somentecomestoque  smallint not null default 0,
    primary key (promocao_id, produto_id)
);

-- Tintas Sherwin-Williams -----------------------------------------------------------------------

-- Colour catalogue: one row per colorant line of a recipe. The code addresses rows by their
-- fields only; sherwinwilliams_id just gives the table a key.
create table sherwinwilliams (
    sherwinwilliams_id  bigserial primary key,
    shw_colecao         varchar,
    shw_codcor          varchar,
    shw_nomecor         varchar,
    shw_msgaviso        varchar,
    shw_produto         varchar,
    shw_base            varchar,
    shw_embalagem       varchar,
    shw_capacidade      numeric not null default 0,
    shw_corante         varchar,
    shw_oncas           varchar,
    shw_mls             numeric not null default 0,
    shw_marcatinta      smallint not null default 0
);

create table sherwinwilliams_formula (
    shwformula_id       bigserial primary key,
    produto_id          bigint not null,
    shwformula_codcor   varchar
);

create table sherwinwilliams_formulacorante (
    shwformula_id       bigint not null,
    produto_id          bigint not null,
    shwcorante_oncas    varchar,
    shwcorante_mls      numeric not null default 0,
    primary key (shwformula_id, produto_id)
);

-- Usuario -------------------------------------------------------------------------------------

create table usuario (
    usuario_id              serial primary key,
    usuario_status          smallint not null default 1,
    usuario_nome            varchar,
    usuario_senha           varchar,
    pessoa_vendedor         bigint,
    usuario_emailsmtp       varchar,
    usuario_emailporta      integer,
    usuario_emailusuario    varchar,
    usuario_emailsenha      varchar,
    usuario_emailmensagem   varchar,
    usuario_emailorigem     varchar,
    usuario_botoesdesktop   integer[]
);

create table usuario_empresa (
    usuario_id  integer not null,
    empresa_id  integer not null,
    primary key (usuario_id, empresa_id)
);

create table usuario_modulo (
    usuario_id  integer not null,
    modulo      integer not null,
    primary key (usuario_id, modulo)
);

create table usuario_nivelacesso (
    usuario_id  integer not null,
    nivel_id    integer not null,
    primary key (usuario_id, nivel_id)
);

create table log (
    log_id          bigserial primary key,
    empresa_id      integer not null default 0,
    usuario_id      integer not null default 0,
    log_datahora    timestamp not null,
    log_origem      varchar,
    log_operacao    varchar,
    log_codigo      bigint not null default 0,
    log_codigo2     bigint,
    log_descricao   text
);
create index log_codigo_idx on log (log_origem, log_codigo);

create table notificacao (
    notificacao_id          bigserial primary key,
    notificacao_datahora    timestamptz not null,
    empresa_id              integer not null,
    usuario_id              integer not null,
    notificacao_tipo        smallint not null default 0,
    notificacao_permissao   integer,
    notificacao_status      smallint not null default 0,
    notificacao_origem      varchar,
    notificacao_id1         bigint not null default 0,
    notificacao_id2         bigint not null default 0,
    notificacao_titulo      varchar,
    notificacao_descricao   varchar
);

create table notificacaohistorico (
    notificacaohistorico_id         bigserial primary key,
    notificacao_id                  bigint not null,
    notificacaohistorico_datahora   timestamptz not null,
    usuario_id                      integer not null,
    notificacaohistorico_tipo       smallint not null default 0,
    notificacaohistorico_observacao varchar
);

-- Venda ---------------------------------------------------------------------------------------

-- A sale is identified by company and id; ids come from one sequence.
create table venda (
    empresa_id                  integer not null,
    venda_id                    bigserial not null,
    venda_tipo                  smallint not null default 0,
    venda_status                smallint not null default 0,
    venda_datahora              timestamptz not null,
    venda_orcamentovalidade     date,
    venda_previsaoentrega       date,
    pessoa_cliente              bigint not null,
    -- VendaItemAdoPg.Listar filters the customer group through venda.pessoa_id.
    pessoa_id                   bigint generated always as (pessoa_cliente) stored,
    pessoaautorizado_id         bigint,
    formacobranca_id            integer not null,
    condicaopagamento_id        integer not null,
    venda_observacaocompra      varchar,
    venda_observacaofinanceiro  varchar,
    venda_observacaoromaneio    varchar,
    venda_comprador             varchar,
    pessoaendereco_id           bigint not null default 0,
    venda_statusorcamento       smallint not null default 0,
    venda_isfiscal              smallint not null default 0,
    venda_isretirado            smallint not null default 0,
    venda_isjustificado         smallint not null default 0,
    venda_justificativa         varchar,
    obra_id                     bigint not null default 0,
    primary key (empresa_id, venda_id)
);
create index venda_datahora_idx on venda (venda_datahora);
create index venda_cliente_idx on venda (pessoa_cliente);

-- The generated columns follow the VendaItem model: vendaitem_quantidade_ativa = QuantidadeAtiva
-- (quantidade - cancelada), vendaitem_custofinal = CustoUnitario, vendaitem_cancelado = Cancelado
-- (QuantidadeAtiva <= 0), vendaitem_entrega_pendente and vendaitem_encomenda_pendente =
-- EntregaPendente and EncomendaPendente.
create table vendaitem (
    vendaitem_id                                    bigserial primary key,
    empresa_id                                      integer not null,
    venda_id                                        bigint not null,
    produto_id                                      bigint not null,
    deposito_id                                     integer,
    vendaitem_lote                                  varchar,
    unidademedida_id                                integer not null,
    vendaitem_quantidade                            numeric not null default 0,
    vendaitem_quantidade_cancelada                  numeric not null default 0,
    vendaitem_quantidade_devolvida                  numeric not null default 0,
    vendaitem_quantidade_entregue                   numeric not null default 0,
    vendaitem_isretirada                            smallint not null default 0,
    vendaitem_encomenda                             smallint not null default 0,
    vendaitem_encomenda_ignorada                    smallint not null default 0,
    vendaitem_encomenda_atendido                    numeric not null default 0,
    vendaitem_encomenda_comprado                    numeric not null default 0,
    vendaitem_custocadastro                         numeric not null default 0,
    vendaitem_customedio                            numeric not null default 0,
    vendaitem_custoencomenda                        numeric not null default 0,
    vendaitem_custofrete                            numeric not null default 0,
    vendaitem_usarvalormultiplodesconto             smallint not null default 0,
    vendaitem_cadastrovalorvendapadrao              numeric not null default 0,
    vendaitem_cadastromultiplodescontoquantidade    numeric not null default 0,
    vendaitem_cadastromultiplodescontovalorvenda    numeric not null default 0,
    vendaitem_multiploembalagemcadastro             numeric not null default 0,
    vendaitem_valorvendacadastro                    numeric not null default 0,
    vendaitem_empromocao                            smallint not null default 0,
    vendaitem_valorpromocao                         numeric not null default 0,
    vendaitem_valorvendabase                        numeric not null default 0,
    vendaitem_aliquotajuroscondicao                 numeric not null default 0,
    vendaitem_valorcomjuros                         numeric not null default 0,
    vendaitem_valorunitario                         numeric not null default 0,
    vendaitem_desconto                              numeric not null default 0,
    vendaitem_frete                                 numeric not null default 0,
    vendaitem_acrescimo                             numeric not null default 0,
    vendaitem_total                                 numeric not null default 0,
    vendaitem_totalunitario                         numeric not null default 0,
    vendaitem_produtocomissao                       numeric not null default 0,
    vendaitem_observacaocompra                      varchar,
    vendaitem_observacaoentrega                     varchar,
    vendaitem_istinta                               smallint not null default 0,
    vendaitem_produtobasetinta                      bigint,
    vendaitem_ambiente                              varchar,
    vendaitem_datahoraultimaentrega                 timestamptz,
    vendaitem_quantidade_ativa numeric generated always as (
        vendaitem_quantidade - vendaitem_quantidade_cancelada) stored,
    vendaitem_custofinal numeric generated always as (
        case when vendaitem_custoencomenda > 0 then vendaitem_custoencomenda + vendaitem_custofrete
             when vendaitem_customedio > 0 then vendaitem_customedio
             else vendaitem_custocadastro end) stored,
    vendaitem_cancelado smallint generated always as (
        case when vendaitem_quantidade - vendaitem_quantidade_cancelada <= 0 then 1 else 0 end) stored,
    vendaitem_entrega_pendente smallint generated always as (
        case when vendaitem_quantidade - vendaitem_quantidade_cancelada > 0
              and vendaitem_quantidade_entregue < vendaitem_quantidade - vendaitem_quantidade_cancelada
             then 1 else 0 end) stored,
    vendaitem_encomenda_pendente smallint generated always as (
        case when vendaitem_encomenda = 1
              and vendaitem_quantidade - vendaitem_quantidade_cancelada > 0
              and vendaitem_encomenda_atendido < vendaitem_quantidade - vendaitem_quantidade_cancelada
             then 1 else 0 end) stored
);
create index vendaitem_venda_idx on vendaitem (empresa_id, venda_id);
create index vendaitem_produto_idx on vendaitem (produto_id);

create table vendacomissionado (
    empresa_id                          integer not null,
    venda_id                            bigint not null,
    pessoa_id                           bigint not null,
    vendacomissionado_tipo              smallint not null default 0,
    vendacomissionado_comissaoaliquota  numeric not null default 0,
    primary key (empresa_id, venda_id, pessoa_id)
);

create table vendafatura (
    vendafatura_id          bigserial primary key,
    empresa_id              integer not null,
    venda_id                bigint not null,
    vendafatura_parcela     smallint not null default 1,
    formacobranca_id        integer not null,
    vendafatura_vencimento  date not null,
    vendafatura_valor       numeric not null default 0,
    fatura_id               bigint
);

create table vendaanalise (
    vendaanalise_id                     bigserial primary key,
    empresa_id                          integer not null,
    venda_id                            bigint not null,
    vendaanalise_valorvendaprovisorio   numeric not null default 0,
    vendaanalise_mediamargemprovisoria  numeric not null default 0
);

create table vendaanalise_item (
    vendaanaliseitem_id                 bigserial primary key,
    vendaanalise_id                     bigint not null,
    vendaitem_id                        bigint not null,
    vendaanaliseitem_parcial2           numeric not null default 0,
    vendaanaliseitem_ultimacompra       numeric not null default 0,
    vendaanaliseitem_custobase          numeric not null default 0,
    vendaanaliseitem_ipi                numeric not null default 0,
    vendaanaliseitem_icmsst             numeric not null default 0,
    vendaanaliseitem_frete              numeric not null default 0,
    vendaanaliseitem_outroscustos       numeric not null default 0,
    vendaanaliseitem_margembruta        numeric not null default 0,
    vendaanaliseitem_margemmarkup       numeric not null default 0,
    vendaanaliseitem_totalunitario      numeric not null default 0,
    vendaanaliseitem_tipofreteproduto   smallint not null default 0,
    vendaanaliseitem_porcentagemcompra  numeric not null default 0
);

-- Entrega, ocorrências, SAC -------------------------------------------------------------------

-- romaneio_finalizacao is stamped when the status becomes Finalizado (trigger in 04).
create table romaneioentrega (
    romaneio_id             bigserial primary key,
    empresa_id              integer not null,
    romaneio_status         smallint not null default 0,
    romaneio_previsao       date not null,
    romaneio_finalizacao    timestamptz,
    romaneio_observacao     varchar,
    romaneio_isdfesgerados  smallint not null default 0,
    pessoa_motorista        bigint,
    veiculo_id              integer
);

create table romaneioentrega_item (
    romaneioitem_id             bigserial primary key,
    romaneio_id                 bigint not null,
    vendaitem_id                bigint not null,
    romaneioitem_quantidade     numeric not null default 0,
    romaneioitem_observacao     varchar,
    romaneioitem_empresanota    integer
);

create table ocorrencia (
    ocorrencia_id                   bigserial primary key,
    empresa_id                      integer not null,
    ocorrencia_datahora             timestamptz not null,
    ocorrencia_datahoraconclusao    timestamptz,
    ocorrencia_status               smallint not null default 0,
    ocorrencia_tipo                 smallint not null default 0,
    ocorrencia_isfiscal             smallint not null default 0,
    pessoa_id                       bigint,
    produto_id                      bigint,
    deposito_id                     integer,
    ocorrencia_lote                 varchar,
    romaneioitem_id                 bigint,
    vendaitem_id                    bigint,
    ocorrencia_original             bigint,
    ocorrencia_quantidade           numeric not null default 0,
    ocorrencia_quantidadecomprado   numeric not null default 0,
    ocorrencia_quantidadeentregue   numeric not null default 0,
    ocorrencia_observacao           varchar
);

create table ocorrenciaamostra (
    ocorrenciaamostra_id                bigserial primary key,
    produto_id                          bigint not null,
    empresa_id                          integer not null,
    usuario_id                          integer not null,
    usuario_conclusao                   integer,
    ocorrenciaamostra_datahora          timestamptz not null,
    ocorrenciaamostra_datahoraconclusao timestamptz,
    ocorrenciaamostra_status            smallint not null default 0,
    ocorrenciaamostra_tipo              smallint not null default 0,
    ocorrenciaamostra_quantidade        numeric not null default 0,
    ocorrenciaamostra_observacao        varchar
);

create table sac (
    sac_id                  bigserial primary key,
    empresa_id              integer not null,
    sac_datahora            timestamptz not null,
    sac_tipo                smallint not null default 0,
    sac_status              smallint not null default 0,
    sac_formaatendimento    smallint,
    pessoa_id               bigint not null,
    produto_id              bigint not null,
    deposito_id             integer,
    sac_lote                varchar,
    sac_quantidade          numeric not null default 0,
    sac_motivo              varchar,
    sac_parecer             varchar
);
