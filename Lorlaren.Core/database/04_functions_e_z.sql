-- Lorlaren schema, part 4: the functions called by the Ado classes E..Z.
-- The program calls sp_* as stored procedures (Npgsql.EnableStoredProcedureCompatMode), passing
-- named parameters _column; parameter names and types follow the Ado code.
-- sp_x with an id: an id of 0 (or null) inserts a new row, any other id updates that row (or
-- inserts it with that id); the row's id comes back in OUT _id. sp_x keyed by other columns
-- (no generated id) insert or update the row with those key values.

-- EmpresaAdoPg.cs
create or replace function sp_empresa(
    _empresa_id integer,
    _empresa_status smallint,
    _empresa_cnpj varchar,
    _empresa_inscricaoestadual varchar,
    _empresa_razaosocial varchar,
    _empresa_nomefantasia varchar,
    _empresa_enderecologradouro varchar,
    _empresa_endereconumero varchar,
    _empresa_enderecocomplemento varchar,
    _empresa_enderecocep varchar,
    _empresa_enderecobairro varchar,
    _cidade_id integer,
    _empresa_telefone1 varchar,
    _empresa_telefone2 varchar,
    _empresa_email varchar,
    _empresa_regimetributario smallint,
    _empresa_emailsmtp varchar,
    _empresa_emailporta integer,
    _empresa_emailusuario varchar,
    _empresa_emailsenha varchar,
    _empresa_emailmensagem varchar,
    _pessoa_id bigint,
    _empresa_emailorigem varchar,
    _empresa_isfilial smallint,
    _obra_id bigint,
    _deposito_id integer,
    out _id integer
)
language plpgsql as $$
declare
    _novo_id bigint := case when coalesce(_empresa_id, 0) > 0 then _empresa_id
                       else nextval(pg_get_serial_sequence('empresa', 'empresa_id')) end;
begin
    insert into empresa (
        empresa_id, empresa_status, empresa_cnpj, empresa_inscricaoestadual,
        empresa_razaosocial, empresa_nomefantasia, empresa_enderecologradouro, empresa_endereconumero,
        empresa_enderecocomplemento, empresa_enderecocep, empresa_enderecobairro, cidade_id,
        empresa_telefone1, empresa_telefone2, empresa_email, empresa_regimetributario,
        empresa_emailsmtp, empresa_emailporta, empresa_emailusuario, empresa_emailsenha,
        empresa_emailmensagem, pessoa_id, empresa_emailorigem, empresa_isfilial,
        obra_id, deposito_id)
    values (
        _novo_id, _empresa_status, _empresa_cnpj, _empresa_inscricaoestadual,
        _empresa_razaosocial, _empresa_nomefantasia, _empresa_enderecologradouro, _empresa_endereconumero,
        _empresa_enderecocomplemento, _empresa_enderecocep, _empresa_enderecobairro, _cidade_id,
        _empresa_telefone1, _empresa_telefone2, _empresa_email, _empresa_regimetributario,
        _empresa_emailsmtp, _empresa_emailporta, _empresa_emailusuario, _empresa_emailsenha,
        _empresa_emailmensagem, _pessoa_id, _empresa_emailorigem, _empresa_isfilial,
        _obra_id, _deposito_id)
    on conflict (empresa_id) do update set
        empresa_status = excluded.empresa_status, empresa_cnpj = excluded.empresa_cnpj,
        empresa_inscricaoestadual = excluded.empresa_inscricaoestadual, empresa_razaosocial = excluded.empresa_razaosocial,
        empresa_nomefantasia = excluded.empresa_nomefantasia, empresa_enderecologradouro = excluded.empresa_enderecologradouro,
        empresa_endereconumero = excluded.empresa_endereconumero, empresa_enderecocomplemento = excluded.empresa_enderecocomplemento,
        empresa_enderecocep = excluded.empresa_enderecocep, empresa_enderecobairro = excluded.empresa_enderecobairro,
        cidade_id = excluded.cidade_id, empresa_telefone1 = excluded.empresa_telefone1,
        empresa_telefone2 = excluded.empresa_telefone2, empresa_email = excluded.empresa_email,
        empresa_regimetributario = excluded.empresa_regimetributario, empresa_emailsmtp = excluded.empresa_emailsmtp,
        empresa_emailporta = excluded.empresa_emailporta, empresa_emailusuario = excluded.empresa_emailusuario,
        empresa_emailsenha = excluded.empresa_emailsenha, empresa_emailmensagem = excluded.empresa_emailmensagem,
        pessoa_id = excluded.pessoa_id, empresa_emailorigem = excluded.empresa_emailorigem,
        empresa_isfilial = excluded.empresa_isfilial, obra_id = excluded.obra_id,
        deposito_id = excluded.deposito_id
    where coalesce(_empresa_id, 0) > 0
    returning empresa_id into strict _id;
end
$$;

-- EmpresaConfiguracaoDfeAdoPg.cs
create or replace function sp_empresa_configuracaodfe(
    _empresa_id integer,
    _empresaconfiguracaodfe_tipo smallint,
    _empresaconfiguracaodfe_cscid varchar,
    _empresaconfiguracaodfe_csctoken varchar,
    _empresaconfiguracaodfe_satcodigoativacao varchar,
    _empresaconfiguracaodfe_satcodigoassinatura varchar,
    _empresaconfiguracaodfe_aplicarreformatributaria smallint
)
returns void
language plpgsql as $$
begin
    insert into empresa_configuracaodfe (
        empresa_id, empresaconfiguracaodfe_tipo, empresaconfiguracaodfe_cscid, empresaconfiguracaodfe_csctoken,
        empresaconfiguracaodfe_satcodigoativacao, empresaconfiguracaodfe_satcodigoassinatura, empresaconfiguracaodfe_aplicarreformatributaria)
    values (
        _empresa_id, _empresaconfiguracaodfe_tipo, _empresaconfiguracaodfe_cscid, _empresaconfiguracaodfe_csctoken,
        _empresaconfiguracaodfe_satcodigoativacao, _empresaconfiguracaodfe_satcodigoassinatura, _empresaconfiguracaodfe_aplicarreformatributaria)
    on conflict (empresa_id) do update set
        empresaconfiguracaodfe_tipo = excluded.empresaconfiguracaodfe_tipo, empresaconfiguracaodfe_cscid = excluded.empresaconfiguracaodfe_cscid,
        empresaconfiguracaodfe_csctoken = excluded.empresaconfiguracaodfe_csctoken, empresaconfiguracaodfe_satcodigoativacao = excluded.empresaconfiguracaodfe_satcodigoativacao,
        empresaconfiguracaodfe_satcodigoassinatura = excluded.empresaconfiguracaodfe_satcodigoassinatura, empresaconfiguracaodfe_aplicarreformatributaria = excluded.empresaconfiguracaodfe_aplicarreformatributaria;
end
$$;

-- EmpresaDadosCertificadoAdoPg.cs
create or replace function sp_empresa_certificadodigital(
    _empresa_id integer,
    _empresacertificado_tipo smallint,
    _empresacertificado_arquivo bytea,
    _empresacertificado_serial varchar,
    _empresacertificado_senha varchar
)
returns void
language plpgsql as $$
begin
    insert into empresa_certificadodigital (
        empresa_id, empresacertificado_tipo, empresacertificado_arquivo, empresacertificado_serial,
        empresacertificado_senha)
    values (
        _empresa_id, _empresacertificado_tipo, _empresacertificado_arquivo, _empresacertificado_serial,
        _empresacertificado_senha)
    on conflict (empresa_id) do update set
        empresacertificado_tipo = excluded.empresacertificado_tipo, empresacertificado_arquivo = excluded.empresacertificado_arquivo,
        empresacertificado_serial = excluded.empresacertificado_serial, empresacertificado_senha = excluded.empresacertificado_senha;
end
$$;

-- EmpresaDadosSpedAdoPg.cs
create or replace function sp_empresa_dadossped(
    _empresa_id integer,
    _empresadadossped_atividade smallint,
    _empresadadossped_perfil smallint,
    _empresadadossped_incidenciatributaria smallint,
    _empresadadossped_apropriacaocredito smallint,
    _empresadadossped_tipocontribuicao smallint,
    _empresadadossped_regimetributario smallint,
    _empresadadossped_nome varchar,
    _empresadadossped_cpf varchar,
    _empresadadossped_crc varchar,
    _empresadadossped_cnpj varchar,
    _empresadadossped_logradouro varchar,
    _empresadadossped_numero varchar,
    _empresadadossped_complemento varchar,
    _empresadadossped_cep varchar,
    _empresadadossped_bairro varchar,
    _cidade_id integer,
    _empresadadossped_telefone varchar,
    _empresadadossped_fax varchar,
    _empresadadossped_email varchar
)
returns void
language plpgsql as $$
begin
    insert into empresa_dadossped (
        empresa_id, empresadadossped_atividade, empresadadossped_perfil, empresadadossped_incidenciatributaria,
        empresadadossped_apropriacaocredito, empresadadossped_tipocontribuicao, empresadadossped_regimetributario, empresadadossped_nome,
        empresadadossped_cpf, empresadadossped_crc, empresadadossped_cnpj, empresadadossped_logradouro,
        empresadadossped_numero, empresadadossped_complemento, empresadadossped_cep, empresadadossped_bairro,
        cidade_id, empresadadossped_telefone, empresadadossped_fax, empresadadossped_email)
    values (
        _empresa_id, _empresadadossped_atividade, _empresadadossped_perfil, _empresadadossped_incidenciatributaria,
        _empresadadossped_apropriacaocredito, _empresadadossped_tipocontribuicao, _empresadadossped_regimetributario, _empresadadossped_nome,
        _empresadadossped_cpf, _empresadadossped_crc, _empresadadossped_cnpj, _empresadadossped_logradouro,
        _empresadadossped_numero, _empresadadossped_complemento, _empresadadossped_cep, _empresadadossped_bairro,
        _cidade_id, _empresadadossped_telefone, _empresadadossped_fax, _empresadadossped_email)
    on conflict (empresa_id) do update set
        empresadadossped_atividade = excluded.empresadadossped_atividade, empresadadossped_perfil = excluded.empresadadossped_perfil,
        empresadadossped_incidenciatributaria = excluded.empresadadossped_incidenciatributaria, empresadadossped_apropriacaocredito = excluded.empresadadossped_apropriacaocredito,
        empresadadossped_tipocontribuicao = excluded.empresadadossped_tipocontribuicao, empresadadossped_regimetributario = excluded.empresadadossped_regimetributario,
        empresadadossped_nome = excluded.empresadadossped_nome, empresadadossped_cpf = excluded.empresadadossped_cpf,
        empresadadossped_crc = excluded.empresadadossped_crc, empresadadossped_cnpj = excluded.empresadadossped_cnpj,
        empresadadossped_logradouro = excluded.empresadadossped_logradouro, empresadadossped_numero = excluded.empresadadossped_numero,
        empresadadossped_complemento = excluded.empresadadossped_complemento, empresadadossped_cep = excluded.empresadadossped_cep,
        empresadadossped_bairro = excluded.empresadadossped_bairro, cidade_id = excluded.cidade_id,
        empresadadossped_telefone = excluded.empresadadossped_telefone, empresadadossped_fax = excluded.empresadadossped_fax,
        empresadadossped_email = excluded.empresadadossped_email;
end
$$;

-- EmpresaLogotipoAdoPg.cs
create or replace function sp_empresa_logotipo(
    _empresa_id integer,
    _empresalogotipo_sistema bytea,
    _empresalogotipo_relatorio bytea,
    _empresalogotipo_relatoriotermica bytea
)
returns void
language plpgsql as $$
begin
    insert into empresa_logotipo (
        empresa_id, empresalogotipo_sistema, empresalogotipo_relatorio, empresalogotipo_relatoriotermica)
    values (
        _empresa_id, _empresalogotipo_sistema, _empresalogotipo_relatorio, _empresalogotipo_relatoriotermica)
    on conflict (empresa_id) do update set
        empresalogotipo_sistema = excluded.empresalogotipo_sistema, empresalogotipo_relatorio = excluded.empresalogotipo_relatorio,
        empresalogotipo_relatoriotermica = excluded.empresalogotipo_relatoriotermica;
end
$$;

-- EstoqueContagemAdoPg.cs
-- contagem_saldoanterior (EstoqueAnterior) is never sent: it is the stock of the product in the
-- depot (and lot, when given) at the time the count is saved.
create or replace function sp_estoque_contagem(
    _contagem_id bigint,
    _contagem_datahora timestamptz,
    _deposito_id integer,
    _produto_id bigint,
    _contagem_lote varchar,
    _contagem_quantidade numeric,
    out _id bigint
)
language plpgsql as $$
declare
    _novo_id bigint := case when coalesce(_contagem_id, 0) > 0 then _contagem_id
                       else nextval(pg_get_serial_sequence('estoque_contagem', 'contagem_id')) end;
begin
    insert into estoque_contagem (
        contagem_id, contagem_datahora, deposito_id, produto_id,
        contagem_lote, contagem_quantidade, contagem_saldoanterior)
    values (
        _novo_id, _contagem_datahora, _deposito_id, _produto_id,
        _contagem_lote, _contagem_quantidade, coalesce((select sum(estoque_quantidade) from estoque where produto_id = _produto_id and deposito_id = _deposito_id and (_contagem_lote is null or estoque_lote = _contagem_lote)), 0))
    on conflict (contagem_id) do update set
        contagem_datahora = excluded.contagem_datahora, deposito_id = excluded.deposito_id,
        produto_id = excluded.produto_id, contagem_lote = excluded.contagem_lote,
        contagem_quantidade = excluded.contagem_quantidade, contagem_saldoanterior = excluded.contagem_saldoanterior
    where coalesce(_contagem_id, 0) > 0
    returning contagem_id into strict _id;
end
$$;

-- EstoqueMovimentacaoAdoPg.cs
-- Inserts the movement and applies it: adds it to the estoque row of product, depot and lot and to
-- produto_estoque / produto_estoque_reservado, and stores the balances after it (product, depot,
-- lot) in the estoquemov_saldo_* columns.
create or replace function sp_estoque_movimentacao(
    _empresa_id integer,
    _usuario_id integer,
    _deposito_id integer,
    _produto_id bigint,
    _estoquemov_lote varchar,
    _estoquemov_origem varchar,
    _estoquemov_operacao varchar,
    _estoquemov_idorigem1 bigint,
    _estoquemov_idorigem2 bigint,
    _estoquemov_estoque numeric,
    _estoquemov_reservado numeric,
    _estoquemov_descricao varchar,
    out _id bigint
)
language plpgsql as $$
declare
    _lote varchar := nullif(_estoquemov_lote, '');
begin
    insert into estoque (produto_id, deposito_id, estoque_lote, estoque_quantidade, estoque_reservado)
    values (_produto_id, _deposito_id, _lote, _estoquemov_estoque, _estoquemov_reservado)
    on conflict (produto_id, deposito_id, (coalesce(estoque_lote, ''))) do update set
        estoque_quantidade = estoque.estoque_quantidade + excluded.estoque_quantidade,
        estoque_reservado = estoque.estoque_reservado + excluded.estoque_reservado;

    update produto set
        produto_estoque = produto_estoque + _estoquemov_estoque,
        produto_estoque_reservado = produto_estoque_reservado + _estoquemov_reservado
    where produto_id = _produto_id;

    insert into estoque_movimentacao (
        empresa_id, usuario_id, deposito_id, produto_id,
        estoquemov_lote, estoquemov_origem, estoquemov_operacao, estoquemov_idorigem1,
        estoquemov_idorigem2, estoquemov_estoque, estoquemov_reservado, estoquemov_descricao,
        estoquemov_saldo_estoque, estoquemov_saldo_reservado,
        estoquemov_saldo_estoquedeposito, estoquemov_saldo_reservadodeposito,
        estoquemov_saldo_estoquelote, estoquemov_saldo_reservadolote)
    select
        _empresa_id, _usuario_id, _deposito_id, _produto_id,
        _lote, _estoquemov_origem, _estoquemov_operacao, coalesce(_estoquemov_idorigem1, 0),
        _estoquemov_idorigem2, _estoquemov_estoque, _estoquemov_reservado, _estoquemov_descricao,
        coalesce(sum(e.estoque_quantidade), 0), coalesce(sum(e.estoque_reservado), 0),
        coalesce(sum(e.estoque_quantidade) filter (where e.deposito_id = _deposito_id), 0),
        coalesce(sum(e.estoque_reservado) filter (where e.deposito_id = _deposito_id), 0),
        coalesce(sum(e.estoque_quantidade) filter (where e.deposito_id = _deposito_id and coalesce(e.estoque_lote, '') = coalesce(_lote, '')), 0),
        coalesce(sum(e.estoque_reservado) filter (where e.deposito_id = _deposito_id and coalesce(e.estoque_lote, '') = coalesce(_lote, '')), 0)
    from estoque e
    where e.produto_id = _produto_id
    returning estoquemov_id into strict _id;
end
$$;

-- EstoqueTransferenciaAdoPg.cs
create or replace function sp_estoquetransferencia(
    _transferencia_id bigint,
    _transferencia_datahora timestamptz,
    _pessoa_motorista bigint,
    _deposito_origem integer,
    _deposito_destino integer,
    _transferencia_observacao varchar,
    out _id bigint
)
language plpgsql as $$
declare
    _novo_id bigint := case when coalesce(_transferencia_id, 0) > 0 then _transferencia_id
                       else nextval(pg_get_serial_sequence('estoquetransferencia', 'transferencia_id')) end;
begin
    insert into estoquetransferencia (
        transferencia_id, transferencia_datahora, pessoa_motorista, deposito_origem,
        deposito_destino, transferencia_observacao)
    values (
        _novo_id, _transferencia_datahora, _pessoa_motorista, _deposito_origem,
        _deposito_destino, _transferencia_observacao)
    on conflict (transferencia_id) do update set
        transferencia_datahora = excluded.transferencia_datahora, pessoa_motorista = excluded.pessoa_motorista,
        deposito_origem = excluded.deposito_origem, deposito_destino = excluded.deposito_destino,
        transferencia_observacao = excluded.transferencia_observacao
    where coalesce(_transferencia_id, 0) > 0
    returning transferencia_id into strict _id;
end
$$;

-- EstoqueTransferenciaItemAdoPg.cs
create or replace function sp_estoquetransferencia_item(
    _transferenciaitem_id bigint,
    _transferencia_id bigint,
    _produto_id bigint,
    _transferenciaitem_lote varchar,
    _transferenciaitem_quantidade numeric,
    _transferenciaitem_valorunitario numeric,
    out _id bigint
)
language plpgsql as $$
declare
    _novo_id bigint := case when coalesce(_transferenciaitem_id, 0) > 0 then _transferenciaitem_id
                       else nextval(pg_get_serial_sequence('estoquetransferencia_item', 'transferenciaitem_id')) end;
begin
    insert into estoquetransferencia_item (
        transferenciaitem_id, transferencia_id, produto_id, transferenciaitem_lote,
        transferenciaitem_quantidade, transferenciaitem_valorunitario)
    values (
        _novo_id, _transferencia_id, _produto_id, _transferenciaitem_lote,
        _transferenciaitem_quantidade, _transferenciaitem_valorunitario)
    on conflict (transferenciaitem_id) do update set
        transferencia_id = excluded.transferencia_id, produto_id = excluded.produto_id,
        transferenciaitem_lote = excluded.transferenciaitem_lote, transferenciaitem_quantidade = excluded.transferenciaitem_quantidade,
        transferenciaitem_valorunitario = excluded.transferenciaitem_valorunitario
    where coalesce(_transferenciaitem_id, 0) > 0
    returning transferenciaitem_id into strict _id;
end
$$;

-- FaturaAdoPg.cs
create or replace function sp_fatura(
    _fatura_id bigint,
    _fatura_tipo smallint,
    _empresa_id integer,
    _pessoa_id bigint,
    _fatura_lancamento timestamptz,
    _fatura_vencimento date,
    _formacobranca_id integer,
    _fatura_documento varchar,
    _fatura_parcela smallint,
    _fatura_descricao varchar,
    _fatura_valor numeric,
    _planoconta_id integer,
    _fatura_desconto numeric,
    _fatura_juros numeric,
    _fatura_isprotestado smallint,
    out _id bigint
)
language plpgsql as $$
declare
    _novo_id bigint := case when coalesce(_fatura_id, 0) > 0 then _fatura_id
                       else nextval(pg_get_serial_sequence('fatura', 'fatura_id')) end;
begin
    insert into fatura (
        fatura_id, fatura_tipo, empresa_id, pessoa_id,
        fatura_lancamento, fatura_vencimento, formacobranca_id, fatura_documento,
        fatura_parcela, fatura_descricao, fatura_valor, planoconta_id,
        fatura_desconto, fatura_juros, fatura_isprotestado)
    values (
        _novo_id, _fatura_tipo, _empresa_id, _pessoa_id,
        _fatura_lancamento, _fatura_vencimento, _formacobranca_id, _fatura_documento,
        _fatura_parcela, _fatura_descricao, _fatura_valor, _planoconta_id,
        _fatura_desconto, _fatura_juros, _fatura_isprotestado)
    on conflict (fatura_id) do update set
        fatura_tipo = excluded.fatura_tipo, empresa_id = excluded.empresa_id,
        pessoa_id = excluded.pessoa_id, fatura_lancamento = excluded.fatura_lancamento,
        fatura_vencimento = excluded.fatura_vencimento, formacobranca_id = excluded.formacobranca_id,
        fatura_documento = excluded.fatura_documento, fatura_parcela = excluded.fatura_parcela,
        fatura_descricao = excluded.fatura_descricao, fatura_valor = excluded.fatura_valor,
        planoconta_id = excluded.planoconta_id, fatura_desconto = excluded.fatura_desconto,
        fatura_juros = excluded.fatura_juros, fatura_isprotestado = excluded.fatura_isprotestado
    where coalesce(_fatura_id, 0) > 0
    returning fatura_id into strict _id;
end
$$;

-- FaturaBaixaAdoPg.cs
create or replace function sp_fatura_baixa(
    _faturabaixa_id bigint,
    _empresa_id integer,
    _fatura_id bigint,
    _faturabaixa_datahora timestamptz,
    _faturabaixa_valor numeric,
    _faturabaixa_descricao varchar,
    _faturabaixa_idtransacao bigint,
    _contamov_id bigint,
    _adquirentemov_id bigint,
    _cheque_id bigint,
    _pessoacredito_id bigint,
    out _id bigint
)
language plpgsql as $$
declare
    _novo_id bigint := case when coalesce(_faturabaixa_id, 0) > 0 then _faturabaixa_id
                       else nextval(pg_get_serial_sequence('fatura_baixa', 'faturabaixa_id')) end;
begin
    insert into fatura_baixa (
        faturabaixa_id, empresa_id, fatura_id, faturabaixa_datahora,
        faturabaixa_valor, faturabaixa_descricao, faturabaixa_idtransacao, contamov_id,
        adquirentemov_id, cheque_id, pessoacredito_id)
    values (
        _novo_id, _empresa_id, _fatura_id, _faturabaixa_datahora,
        _faturabaixa_valor, _faturabaixa_descricao, _faturabaixa_idtransacao, _contamov_id,
        _adquirentemov_id, _cheque_id, _pessoacredito_id)
    on conflict (faturabaixa_id) do update set
        empresa_id = excluded.empresa_id, fatura_id = excluded.fatura_id,
        faturabaixa_datahora = excluded.faturabaixa_datahora, faturabaixa_valor = excluded.faturabaixa_valor,
        faturabaixa_descricao = excluded.faturabaixa_descricao, faturabaixa_idtransacao = excluded.faturabaixa_idtransacao,
        contamov_id = excluded.contamov_id, adquirentemov_id = excluded.adquirentemov_id,
        cheque_id = excluded.cheque_id, pessoacredito_id = excluded.pessoacredito_id
    where coalesce(_faturabaixa_id, 0) > 0
    returning faturabaixa_id into strict _id;
end
$$;

-- FaturaBoletoAdoPg.cs
create or replace function sp_fatura_boleto(
    _fatura_id bigint,
    _contaremessa_id integer,
    _conta_api_id integer,
    _faturaboleto_sacado varchar,
    _faturaboleto_documento varchar,
    _faturaboleto_vencimento date,
    _faturaboleto_emissao_api timestamptz,
    _faturaboleto_valor numeric,
    _faturaboleto_arquivo bytea,
    _faturaboleto_linhadigitavel varchar,
    _faturaboleto_codigobarras varchar,
    _faturaboleto_numerocliente varchar,
    _faturaboleto_mensagem varchar,
    _faturaboleto_vlrjuros numeric,
    _faturaboleto_vlrmulta numeric,
    _faturaboleto_vlroutros numeric,
    _faturaboleto_processamento date
)
returns void
language plpgsql as $$
begin
    insert into fatura_boleto (
        fatura_id, contaremessa_id, conta_api_id, faturaboleto_sacado,
        faturaboleto_documento, faturaboleto_vencimento, faturaboleto_emissao_api, faturaboleto_valor,
        faturaboleto_arquivo, faturaboleto_linhadigitavel, faturaboleto_codigobarras, faturaboleto_numerocliente,
        faturaboleto_mensagem, faturaboleto_vlrjuros, faturaboleto_vlrmulta, faturaboleto_vlroutros,
        faturaboleto_processamento)
    values (
        _fatura_id, _contaremessa_id, _conta_api_id, _faturaboleto_sacado,
        _faturaboleto_documento, _faturaboleto_vencimento, _faturaboleto_emissao_api, _faturaboleto_valor,
        _faturaboleto_arquivo, _faturaboleto_linhadigitavel, _faturaboleto_codigobarras, _faturaboleto_numerocliente,
        _faturaboleto_mensagem, _faturaboleto_vlrjuros, _faturaboleto_vlrmulta, _faturaboleto_vlroutros,
        _faturaboleto_processamento)
    on conflict (fatura_id) do update set
        contaremessa_id = excluded.contaremessa_id, conta_api_id = excluded.conta_api_id,
        faturaboleto_sacado = excluded.faturaboleto_sacado, faturaboleto_documento = excluded.faturaboleto_documento,
        faturaboleto_vencimento = excluded.faturaboleto_vencimento, faturaboleto_emissao_api = excluded.faturaboleto_emissao_api,
        faturaboleto_valor = excluded.faturaboleto_valor, faturaboleto_arquivo = excluded.faturaboleto_arquivo,
        faturaboleto_linhadigitavel = excluded.faturaboleto_linhadigitavel, faturaboleto_codigobarras = excluded.faturaboleto_codigobarras,
        faturaboleto_numerocliente = excluded.faturaboleto_numerocliente, faturaboleto_mensagem = excluded.faturaboleto_mensagem,
        faturaboleto_vlrjuros = excluded.faturaboleto_vlrjuros, faturaboleto_vlrmulta = excluded.faturaboleto_vlrmulta,
        faturaboleto_vlroutros = excluded.faturaboleto_vlroutros, faturaboleto_processamento = excluded.faturaboleto_processamento;
end
$$;

-- FaturaCentroCustoAdoPg.cs
create or replace function sp_fatura_centrocusto(
    _fatura_id bigint,
    _centrocusto_id integer,
    _faturacentrocusto_porcentagem numeric
)
returns void
language plpgsql as $$
begin
    insert into fatura_centrocusto (
        fatura_id, centrocusto_id, faturacentrocusto_porcentagem)
    values (
        _fatura_id, _centrocusto_id, _faturacentrocusto_porcentagem)
    on conflict (fatura_id, centrocusto_id) do update set
        faturacentrocusto_porcentagem = excluded.faturacentrocusto_porcentagem;
end
$$;

-- FaturaComissaoAdoPg.cs
create or replace function sp_fatura_comissao(
    _fatura_id bigint,
    _pessoa_id bigint,
    _faturacomissao_tipo smallint,
    _faturacomissao_participacaoporcentagem numeric,
    _faturacomissao_comissaoporcentagem numeric
)
returns void
language plpgsql as $$
begin
    insert into fatura_comissao (
        fatura_id, pessoa_id, faturacomissao_tipo, faturacomissao_participacaoporcentagem,
        faturacomissao_comissaoporcentagem)
    values (
        _fatura_id, _pessoa_id, _faturacomissao_tipo, _faturacomissao_participacaoporcentagem,
        _faturacomissao_comissaoporcentagem)
    on conflict (fatura_id, pessoa_id) do update set
        faturacomissao_tipo = excluded.faturacomissao_tipo, faturacomissao_participacaoporcentagem = excluded.faturacomissao_participacaoporcentagem,
        faturacomissao_comissaoporcentagem = excluded.faturacomissao_comissaoporcentagem;
end
$$;

-- FormaCobrancaAdoPg.cs
create or replace function sp_formacobranca(
    _formacobranca_id integer,
    _formacobranca_nome varchar,
    _formacobranca_status smallint,
    _formacobranca_formanotafiscal smallint,
    _formacobranca_exibirnavenda smallint,
    _formacobranca_liberacomissao smallint,
    _formacobranca_isavista smallint,
    _formacobranca_permitedescontovenda smallint,
    _formacobranca_permitedescontofinanceiro smallint,
    out _id integer
)
language plpgsql as $$
declare
    _novo_id bigint := case when coalesce(_formacobranca_id, 0) > 0 then _formacobranca_id
                       else nextval(pg_get_serial_sequence('formacobranca', 'formacobranca_id')) end;
begin
    insert into formacobranca (
        formacobranca_id, formacobranca_nome, formacobranca_status, formacobranca_formanotafiscal,
        formacobranca_exibirnavenda, formacobranca_liberacomissao, formacobranca_isavista, formacobranca_permitedescontovenda,
        formacobranca_permitedescontofinanceiro)
    values (
        _novo_id, _formacobranca_nome, _formacobranca_status, _formacobranca_formanotafiscal,
        _formacobranca_exibirnavenda, _formacobranca_liberacomissao, _formacobranca_isavista, _formacobranca_permitedescontovenda,
        _formacobranca_permitedescontofinanceiro)
    on conflict (formacobranca_id) do update set
        formacobranca_nome = excluded.formacobranca_nome, formacobranca_status = excluded.formacobranca_status,
        formacobranca_formanotafiscal = excluded.formacobranca_formanotafiscal, formacobranca_exibirnavenda = excluded.formacobranca_exibirnavenda,
        formacobranca_liberacomissao = excluded.formacobranca_liberacomissao, formacobranca_isavista = excluded.formacobranca_isavista,
        formacobranca_permitedescontovenda = excluded.formacobranca_permitedescontovenda, formacobranca_permitedescontofinanceiro = excluded.formacobranca_permitedescontofinanceiro
    where coalesce(_formacobranca_id, 0) > 0
    returning formacobranca_id into strict _id;
end
$$;

-- GrupoDespesaAdoPg.cs
create or replace function sp_grupodespesa(
    _grupodespesa_id integer,
    _grupodespesa_nome varchar,
    _grupodespesa_tipo smallint,
    _grupodespesa_tabelasped smallint,
    out _id integer
)
language plpgsql as $$
declare
    _novo_id bigint := case when coalesce(_grupodespesa_id, 0) > 0 then _grupodespesa_id
                       else nextval(pg_get_serial_sequence('grupodespesa', 'grupodespesa_id')) end;
begin
    insert into grupodespesa (
        grupodespesa_id, grupodespesa_nome, grupodespesa_tipo, grupodespesa_tabelasped)
    values (
        _novo_id, _grupodespesa_nome, _grupodespesa_tipo, _grupodespesa_tabelasped)
    on conflict (grupodespesa_id) do update set
        grupodespesa_nome = excluded.grupodespesa_nome, grupodespesa_tipo = excluded.grupodespesa_tipo,
        grupodespesa_tabelasped = excluded.grupodespesa_tabelasped
    where coalesce(_grupodespesa_id, 0) > 0
    returning grupodespesa_id into strict _id;
end
$$;

-- GrupoPessoaAdoPg.cs
create or replace function sp_grupopessoa(
    _grupopessoa_id integer,
    _grupopessoa_nome varchar,
    out _id integer
)
language plpgsql as $$
declare
    _novo_id bigint := case when coalesce(_grupopessoa_id, 0) > 0 then _grupopessoa_id
                       else nextval(pg_get_serial_sequence('grupopessoa', 'grupopessoa_id')) end;
begin
    insert into grupopessoa (
        grupopessoa_id, grupopessoa_nome)
    values (
        _novo_id, _grupopessoa_nome)
    on conflict (grupopessoa_id) do update set
        grupopessoa_nome = excluded.grupopessoa_nome
    where coalesce(_grupopessoa_id, 0) > 0
    returning grupopessoa_id into strict _id;
end
$$;

-- GrupoProdutoAdoPg.cs
create or replace function sp_grupoproduto(
    _grupoproduto_id integer,
    _grupoproduto_nome varchar,
    out _id integer
)
language plpgsql as $$
declare
    _novo_id bigint := case when coalesce(_grupoproduto_id, 0) > 0 then _grupoproduto_id
                       else nextval(pg_get_serial_sequence('grupoproduto', 'grupoproduto_id')) end;
begin
    insert into grupoproduto (
        grupoproduto_id, grupoproduto_nome)
    values (
        _novo_id, _grupoproduto_nome)
    on conflict (grupoproduto_id) do update set
        grupoproduto_nome = excluded.grupoproduto_nome
    where coalesce(_grupoproduto_id, 0) > 0
    returning grupoproduto_id into strict _id;
end
$$;

-- IndicacaoAdoPg.cs
create or replace function sp_indicacao(
    _indicacao_id integer,
    _indicacao_nome varchar,
    out _id integer
)
language plpgsql as $$
declare
    _novo_id bigint := case when coalesce(_indicacao_id, 0) > 0 then _indicacao_id
                       else nextval(pg_get_serial_sequence('indicacao', 'indicacao_id')) end;
begin
    insert into indicacao (
        indicacao_id, indicacao_nome)
    values (
        _novo_id, _indicacao_nome)
    on conflict (indicacao_id) do update set
        indicacao_nome = excluded.indicacao_nome
    where coalesce(_indicacao_id, 0) > 0
    returning indicacao_id into strict _id;
end
$$;

-- NegociacaoFaturaAdoPg.cs
create or replace function sp_negociacao_fatura(
    _negociacao_id bigint,
    _fatura_id bigint,
    _negociacaofatura_antesdepois smallint
)
returns void
language plpgsql as $$
begin
    insert into negociacao_fatura (
        negociacao_id, fatura_id, negociacaofatura_antesdepois)
    values (
        _negociacao_id, _fatura_id, _negociacaofatura_antesdepois)
    on conflict (negociacao_id, fatura_id) do update set
        negociacaofatura_antesdepois = excluded.negociacaofatura_antesdepois;
end
$$;

-- NotificacaoAdoPg.cs
create or replace function sp_notificacao(
    _notificacao_id bigint,
    _notificacao_datahora timestamptz,
    _empresa_id integer,
    _usuario_id integer,
    _notificacao_tipo smallint,
    _notificacao_permissao integer,
    _notificacao_status smallint,
    _notificacao_origem varchar,
    _notificacao_id1 bigint,
    _notificacao_id2 bigint,
    _notificacao_titulo varchar,
    _notificacao_descricao varchar,
    out _id bigint
)
language plpgsql as $$
declare
    _novo_id bigint := case when coalesce(_notificacao_id, 0) > 0 then _notificacao_id
                       else nextval(pg_get_serial_sequence('notificacao', 'notificacao_id')) end;
begin
    insert into notificacao (
        notificacao_id, notificacao_datahora, empresa_id, usuario_id,
        notificacao_tipo, notificacao_permissao, notificacao_status, notificacao_origem,
        notificacao_id1, notificacao_id2, notificacao_titulo, notificacao_descricao)
    values (
        _novo_id, _notificacao_datahora, _empresa_id, _usuario_id,
        _notificacao_tipo, _notificacao_permissao, _notificacao_status, _notificacao_origem,
        _notificacao_id1, _notificacao_id2, _notificacao_titulo, _notificacao_descricao)
    on conflict (notificacao_id) do update set
        notificacao_datahora = excluded.notificacao_datahora, empresa_id = excluded.empresa_id,
        usuario_id = excluded.usuario_id, notificacao_tipo = excluded.notificacao_tipo,
        notificacao_permissao = excluded.notificacao_permissao, notificacao_status = excluded.notificacao_status,
        notificacao_origem = excluded.notificacao_origem, notificacao_id1 = excluded.notificacao_id1,
        notificacao_id2 = excluded.notificacao_id2, notificacao_titulo = excluded.notificacao_titulo,
        notificacao_descricao = excluded.notificacao_descricao
    where coalesce(_notificacao_id, 0) > 0
    returning notificacao_id into strict _id;
end
$$;

-- NotificacaoHistoricoAdoPg.cs
create or replace function sp_notificacaohistorico(
    _notificacaohistorico_id bigint,
    _notificacao_id bigint,
    _notificacaohistorico_datahora timestamptz,
    _usuario_id integer,
    _notificacaohistorico_tipo smallint,
    _notificacaohistorico_observacao varchar,
    out _id bigint
)
language plpgsql as $$
declare
    _novo_id bigint := case when coalesce(_notificacaohistorico_id, 0) > 0 then _notificacaohistorico_id
                       else nextval(pg_get_serial_sequence('notificacaohistorico', 'notificacaohistorico_id')) end;
begin
    insert into notificacaohistorico (
        notificacaohistorico_id, notificacao_id, notificacaohistorico_datahora, usuario_id,
        notificacaohistorico_tipo, notificacaohistorico_observacao)
    values (
        _novo_id, _notificacao_id, _notificacaohistorico_datahora, _usuario_id,
        _notificacaohistorico_tipo, _notificacaohistorico_observacao)
    on conflict (notificacaohistorico_id) do update set
        notificacao_id = excluded.notificacao_id, notificacaohistorico_datahora = excluded.notificacaohistorico_datahora,
        usuario_id = excluded.usuario_id, notificacaohistorico_tipo = excluded.notificacaohistorico_tipo,
        notificacaohistorico_observacao = excluded.notificacaohistorico_observacao
    where coalesce(_notificacaohistorico_id, 0) > 0
    returning notificacaohistorico_id into strict _id;
end
$$;

-- ObraAdoPg.cs
create or replace function sp_obra(
    _obra_id bigint,
    _obra_nome varchar,
    _pessoa_id bigint,
    _obra_observacao varchar,
    _obra_logradouro varchar,
    _obra_numero varchar,
    _obra_complemento varchar,
    _obra_pontoreferencia varchar,
    _obra_cep varchar,
    _obra_bairro varchar,
    _cidade_id integer,
    _empresa_id integer,
    _obra_isenderecovalidado smallint,
    out _id bigint
)
language plpgsql as $$
declare
    _novo_id bigint := case when coalesce(_obra_id, 0) > 0 then _obra_id
                       else nextval(pg_get_serial_sequence('obra', 'obra_id')) end;
begin
    insert into obra (
        obra_id, obra_nome, pessoa_id, obra_observacao,
        obra_logradouro, obra_numero, obra_complemento, obra_pontoreferencia,
        obra_cep, obra_bairro, cidade_id, empresa_id,
        obra_isenderecovalidado)
    values (
        _novo_id, _obra_nome, _pessoa_id, _obra_observacao,
        _obra_logradouro, _obra_numero, _obra_complemento, _obra_pontoreferencia,
        _obra_cep, _obra_bairro, _cidade_id, _empresa_id,
        _obra_isenderecovalidado)
    on conflict (obra_id) do update set
        obra_nome = excluded.obra_nome, pessoa_id = excluded.pessoa_id,
        obra_observacao = excluded.obra_observacao, obra_logradouro = excluded.obra_logradouro,
        obra_numero = excluded.obra_numero, obra_complemento = excluded.obra_complemento,
        obra_pontoreferencia = excluded.obra_pontoreferencia, obra_cep = excluded.obra_cep,
        obra_bairro = excluded.obra_bairro, cidade_id = excluded.cidade_id,
        empresa_id = excluded.empresa_id, obra_isenderecovalidado = excluded.obra_isenderecovalidado
    where coalesce(_obra_id, 0) > 0
    returning obra_id into strict _id;
end
$$;

-- ObraTelefoneAdoPg.cs
create or replace function sp_obratelefone(
    _obratelefone_id bigint,
    _obra_id bigint,
    _obratelefone_nome varchar,
    _obratelefone_numero varchar,
    out _id bigint
)
language plpgsql as $$
declare
    _novo_id bigint := case when coalesce(_obratelefone_id, 0) > 0 then _obratelefone_id
                       else nextval(pg_get_serial_sequence('obratelefone', 'obratelefone_id')) end;
begin
    insert into obratelefone (
        obratelefone_id, obra_id, obratelefone_nome, obratelefone_numero)
    values (
        _novo_id, _obra_id, _obratelefone_nome, _obratelefone_numero)
    on conflict (obratelefone_id) do update set
        obra_id = excluded.obra_id, obratelefone_nome = excluded.obratelefone_nome,
        obratelefone_numero = excluded.obratelefone_numero
    where coalesce(_obratelefone_id, 0) > 0
    returning obratelefone_id into strict _id;
end
$$;

-- OcorrenciaAdoPg.cs
create or replace function sp_ocorrencia(
    _ocorrencia_id bigint,
    _empresa_id integer,
    _ocorrencia_datahora timestamptz,
    _ocorrencia_tipo smallint,
    _ocorrencia_isfiscal smallint,
    _pessoa_id bigint,
    _produto_id bigint,
    _romaneioitem_id bigint,
    _vendaitem_id bigint,
    _ocorrencia_original bigint,
    _ocorrencia_quantidade numeric,
    _ocorrencia_observacao varchar,
    out _id bigint
)
language plpgsql as $$
declare
    _novo_id bigint := case when coalesce(_ocorrencia_id, 0) > 0 then _ocorrencia_id
                       else nextval(pg_get_serial_sequence('ocorrencia', 'ocorrencia_id')) end;
begin
    insert into ocorrencia (
        ocorrencia_id, empresa_id, ocorrencia_datahora, ocorrencia_tipo,
        ocorrencia_isfiscal, pessoa_id, produto_id, romaneioitem_id,
        vendaitem_id, ocorrencia_original, ocorrencia_quantidade, ocorrencia_observacao)
    values (
        _novo_id, _empresa_id, _ocorrencia_datahora, _ocorrencia_tipo,
        _ocorrencia_isfiscal, _pessoa_id, _produto_id, _romaneioitem_id,
        _vendaitem_id, _ocorrencia_original, _ocorrencia_quantidade, _ocorrencia_observacao)
    on conflict (ocorrencia_id) do update set
        empresa_id = excluded.empresa_id, ocorrencia_datahora = excluded.ocorrencia_datahora,
        ocorrencia_tipo = excluded.ocorrencia_tipo, ocorrencia_isfiscal = excluded.ocorrencia_isfiscal,
        pessoa_id = excluded.pessoa_id, produto_id = excluded.produto_id,
        romaneioitem_id = excluded.romaneioitem_id, vendaitem_id = excluded.vendaitem_id,
        ocorrencia_original = excluded.ocorrencia_original, ocorrencia_quantidade = excluded.ocorrencia_quantidade,
        ocorrencia_observacao = excluded.ocorrencia_observacao
    where coalesce(_ocorrencia_id, 0) > 0
    returning ocorrencia_id into strict _id;
end
$$;

-- OcorrenciaAmostraAdoPg.cs
create or replace function sp_ocorrenciaamostra(
    _ocorrenciaamostra_id bigint,
    _produto_id bigint,
    _empresa_id integer,
    _usuario_id integer,
    _usuario_conclusao integer,
    _ocorrenciaamostra_datahora timestamptz,
    _ocorrenciaamostra_datahoraconclusao timestamptz,
    _ocorrenciaamostra_status smallint,
    _ocorrenciaamostra_tipo smallint,
    _ocorrenciaamostra_quantidade numeric,
    _ocorrenciaamostra_observacao varchar,
    out _id bigint
)
language plpgsql as $$
declare
    _novo_id bigint := case when coalesce(_ocorrenciaamostra_id, 0) > 0 then _ocorrenciaamostra_id
                       else nextval(pg_get_serial_sequence('ocorrenciaamostra', 'ocorrenciaamostra_id')) end;
begin
    insert into ocorrenciaamostra (
        ocorrenciaamostra_id, produto_id, empresa_id, usuario_id,
        usuario_conclusao, ocorrenciaamostra_datahora, ocorrenciaamostra_datahoraconclusao, ocorrenciaamostra_status,
        ocorrenciaamostra_tipo, ocorrenciaamostra_quantidade, ocorrenciaamostra_observacao)
    values (
        _novo_id, _produto_id, _empresa_id, _usuario_id,
        _usuario_conclusao, _ocorrenciaamostra_datahora, _ocorrenciaamostra_datahoraconclusao, _ocorrenciaamostra_status,
        _ocorrenciaamostra_tipo, _ocorrenciaamostra_quantidade, _ocorrenciaamostra_observacao)
    on conflict (ocorrenciaamostra_id) do update set
        produto_id = excluded.produto_id, empresa_id = excluded.empresa_id,
        usuario_id = excluded.usuario_id, usuario_conclusao = excluded.usuario_conclusao,
        ocorrenciaamostra_datahora = excluded.ocorrenciaamostra_datahora, ocorrenciaamostra_datahoraconclusao = excluded.ocorrenciaamostra_datahoraconclusao,
        ocorrenciaamostra_status = excluded.ocorrenciaamostra_status, ocorrenciaamostra_tipo = excluded.ocorrenciaamostra_tipo,
        ocorrenciaamostra_quantidade = excluded.ocorrenciaamostra_quantidade, ocorrenciaamostra_observacao = excluded.ocorrenciaamostra_observacao
    where coalesce(_ocorrenciaamostra_id, 0) > 0
    returning ocorrenciaamostra_id into strict _id;
end
$$;

-- PessoaAdoPg.cs
create or replace function sp_pessoa(
    _pessoa_id bigint,
    _empresa_id integer,
    _grupopessoa_id integer,
    _pessoa_status smallint,
    _pessoa_iscliente smallint,
    _pessoa_isfuncionario smallint,
    _pessoa_isvendedor smallint,
    _pessoa_isfornecedor smallint,
    _pessoa_istransportadora smallint,
    _pessoa_isrepresentante smallint,
    _pessoa_tipopessoa smallint,
    _pessoa_regimetributario smallint,
    _pessoa_cnpj varchar,
    _pessoa_inscricaoestadual varchar,
    _pessoa_razaosocial varchar,
    _pessoa_nomefantasia varchar,
    _pessoa_contribuinteicms smallint,
    _pessoa_representante integer,
    _pessoa_vendedor bigint,
    _pessoa_limitefinanceiro numeric,
    _pessoa_observacao varchar,
    _pessoa_comissao numeric,
    _pessoa_email varchar,
    _pessoa_codigoexterno varchar,
    _pessoa_datanascimento date,
    _pessoa_dataentregacartao date,
    _pessoa_islgpdassinado smallint,
    _pessoa_ismotorista smallint,
    _pessoa_issomenteavista smallint,
    _pessoa_empresacomissao integer,
    _indicacao_id integer,
    out _id bigint
)
language plpgsql as $$
declare
    _novo_id bigint := case when coalesce(_pessoa_id, 0) > 0 then _pessoa_id
                       else nextval(pg_get_serial_sequence('pessoa', 'pessoa_id')) end;
begin
    insert into pessoa (
        pessoa_id, empresa_id, grupopessoa_id, pessoa_status,
        pessoa_iscliente, pessoa_isfuncionario, pessoa_isvendedor, pessoa_isfornecedor,
        pessoa_istransportadora, pessoa_isrepresentante, pessoa_tipopessoa, pessoa_regimetributario,
        pessoa_cnpj, pessoa_inscricaoestadual, pessoa_razaosocial, pessoa_nomefantasia,
        pessoa_contribuinteicms, pessoa_representante, pessoa_vendedor, pessoa_limitefinanceiro,
        pessoa_observacao, pessoa_comissao, pessoa_email, pessoa_codigoexterno,
        pessoa_datanascimento, pessoa_dataentregacartao, pessoa_islgpdassinado, pessoa_ismotorista,
        pessoa_issomenteavista, pessoa_empresacomissao, indicacao_id)
    values (
        _novo_id, _empresa_id, _grupopessoa_id, _pessoa_status,
        _pessoa_iscliente, _pessoa_isfuncionario, _pessoa_isvendedor, _pessoa_isfornecedor,
        _pessoa_istransportadora, _pessoa_isrepresentante, _pessoa_tipopessoa, _pessoa_regimetributario,
        _pessoa_cnpj, _pessoa_inscricaoestadual, _pessoa_razaosocial, _pessoa_nomefantasia,
        _pessoa_contribuinteicms, _pessoa_representante, _pessoa_vendedor, _pessoa_limitefinanceiro,
        _pessoa_observacao, _pessoa_comissao, _pessoa_email, _pessoa_codigoexterno,
        _pessoa_datanascimento, _pessoa_dataentregacartao, _pessoa_islgpdassinado, _pessoa_ismotorista,
        _pessoa_issomenteavista, _pessoa_empresacomissao, _indicacao_id)
    on conflict (pessoa_id) do update set
        empresa_id = excluded.empresa_id, grupopessoa_id = excluded.grupopessoa_id,
        pessoa_status = excluded.pessoa_status, pessoa_iscliente = excluded.pessoa_iscliente,
        pessoa_isfuncionario = excluded.pessoa_isfuncionario, pessoa_isvendedor = excluded.pessoa_isvendedor,
        pessoa_isfornecedor = excluded.pessoa_isfornecedor, pessoa_istransportadora = excluded.pessoa_istransportadora,
        pessoa_isrepresentante = excluded.pessoa_isrepresentante, pessoa_tipopessoa = excluded.pessoa_tipopessoa,
        pessoa_regimetributario = excluded.pessoa_regimetributario, pessoa_cnpj = excluded.pessoa_cnpj,
        pessoa_inscricaoestadual = excluded.pessoa_inscricaoestadual, pessoa_razaosocial = excluded.pessoa_razaosocial,
        pessoa_nomefantasia = excluded.pessoa_nomefantasia, pessoa_contribuinteicms = excluded.pessoa_contribuinteicms,
        pessoa_representante = excluded.pessoa_representante, pessoa_vendedor = excluded.pessoa_vendedor,
        pessoa_limitefinanceiro = excluded.pessoa_limitefinanceiro, pessoa_observacao = excluded.pessoa_observacao,
        pessoa_comissao = excluded.pessoa_comissao, pessoa_email = excluded.pessoa_email,
        pessoa_codigoexterno = excluded.pessoa_codigoexterno, pessoa_datanascimento = excluded.pessoa_datanascimento,
        pessoa_dataentregacartao = excluded.pessoa_dataentregacartao, pessoa_islgpdassinado = excluded.pessoa_islgpdassinado,
        pessoa_ismotorista = excluded.pessoa_ismotorista, pessoa_issomenteavista = excluded.pessoa_issomenteavista,
        pessoa_empresacomissao = excluded.pessoa_empresacomissao, indicacao_id = excluded.indicacao_id
    where coalesce(_pessoa_id, 0) > 0
    returning pessoa_id into strict _id;
end
$$;

-- PessoaAutorizadoAdoPg.cs
create or replace function sp_pessoaautorizado(
    _pessoaautorizado_id bigint,
    _pessoa_id bigint,
    _pessoaautorizado_nome varchar,
    _pessoaautorizado_cpf varchar,
    _pessoaautorizado_inicio date,
    _pessoaautorizado_fim date,
    _pessoaautorizado_telefone varchar,
    _pessoaautorizado_observacao varchar,
    out _id bigint
)
language plpgsql as $$
declare
    _novo_id bigint := case when coalesce(_pessoaautorizado_id, 0) > 0 then _pessoaautorizado_id
                       else nextval(pg_get_serial_sequence('pessoaautorizado', 'pessoaautorizado_id')) end;
begin
    insert into pessoaautorizado (
        pessoaautorizado_id, pessoa_id, pessoaautorizado_nome, pessoaautorizado_cpf,
        pessoaautorizado_inicio, pessoaautorizado_fim, pessoaautorizado_telefone, pessoaautorizado_observacao)
    values (
        _novo_id, _pessoa_id, _pessoaautorizado_nome, _pessoaautorizado_cpf,
        _pessoaautorizado_inicio, _pessoaautorizado_fim, _pessoaautorizado_telefone, _pessoaautorizado_observacao)
    on conflict (pessoaautorizado_id) do update set
        pessoa_id = excluded.pessoa_id, pessoaautorizado_nome = excluded.pessoaautorizado_nome,
        pessoaautorizado_cpf = excluded.pessoaautorizado_cpf, pessoaautorizado_inicio = excluded.pessoaautorizado_inicio,
        pessoaautorizado_fim = excluded.pessoaautorizado_fim, pessoaautorizado_telefone = excluded.pessoaautorizado_telefone,
        pessoaautorizado_observacao = excluded.pessoaautorizado_observacao
    where coalesce(_pessoaautorizado_id, 0) > 0
    returning pessoaautorizado_id into strict _id;
end
$$;

-- PessoaComissaoAdoPg.cs
-- pessoacomissao_saldo is never sent: the person's running balances are recalculated after the save.
create or replace function sp_pessoacomissao(
    _pessoacomissao_id bigint,
    _pessoa_id bigint,
    _fatura_id bigint,
    _empresa_id integer,
    _devolucao_id bigint,
    _pessoacomissao_datahora timestamptz,
    _pessoacomissao_origem varchar,
    _pessoacomissao_descricao varchar,
    _pessoacomissao_valor numeric,
    out _id bigint
)
language plpgsql as $$
declare
    _novo_id bigint := case when coalesce(_pessoacomissao_id, 0) > 0 then _pessoacomissao_id
                       else nextval(pg_get_serial_sequence('pessoacomissao', 'pessoacomissao_id')) end;
begin
    insert into pessoacomissao (
        pessoacomissao_id, pessoa_id, fatura_id, empresa_id,
        devolucao_id, pessoacomissao_datahora, pessoacomissao_origem, pessoacomissao_descricao,
        pessoacomissao_valor)
    values (
        _novo_id, _pessoa_id, _fatura_id, _empresa_id,
        _devolucao_id, _pessoacomissao_datahora, _pessoacomissao_origem, _pessoacomissao_descricao,
        _pessoacomissao_valor)
    on conflict (pessoacomissao_id) do update set
        pessoa_id = excluded.pessoa_id, fatura_id = excluded.fatura_id,
        empresa_id = excluded.empresa_id, devolucao_id = excluded.devolucao_id,
        pessoacomissao_datahora = excluded.pessoacomissao_datahora, pessoacomissao_origem = excluded.pessoacomissao_origem,
        pessoacomissao_descricao = excluded.pessoacomissao_descricao, pessoacomissao_valor = excluded.pessoacomissao_valor
    where coalesce(_pessoacomissao_id, 0) > 0
    returning pessoacomissao_id into strict _id;
    perform sp_pessoacomissao_calcular(_pessoa_id, null);
end
$$;

-- PessoaContatoAdoPg.cs
create or replace function sp_pessoa_contato(
    _pessoacontato_id bigint,
    _pessoa_id bigint,
    _pessoacontato_tipo smallint,
    _pessoacontato_hasbrinde smallint,
    _pessoacontato_data date,
    _pessoacontato_observacao varchar,
    out _id bigint
)
language plpgsql as $$
declare
    _novo_id bigint := case when coalesce(_pessoacontato_id, 0) > 0 then _pessoacontato_id
                       else nextval(pg_get_serial_sequence('pessoa_contato', 'pessoacontato_id')) end;
begin
    insert into pessoa_contato (
        pessoacontato_id, pessoa_id, pessoacontato_tipo, pessoacontato_hasbrinde,
        pessoacontato_data, pessoacontato_observacao)
    values (
        _novo_id, _pessoa_id, _pessoacontato_tipo, _pessoacontato_hasbrinde,
        _pessoacontato_data, _pessoacontato_observacao)
    on conflict (pessoacontato_id) do update set
        pessoa_id = excluded.pessoa_id, pessoacontato_tipo = excluded.pessoacontato_tipo,
        pessoacontato_hasbrinde = excluded.pessoacontato_hasbrinde, pessoacontato_data = excluded.pessoacontato_data,
        pessoacontato_observacao = excluded.pessoacontato_observacao
    where coalesce(_pessoacontato_id, 0) > 0
    returning pessoacontato_id into strict _id;
end
$$;

-- PessoaCreditoAdoPg.cs
create or replace function sp_pessoacredito(
    _pessoacredito_id bigint,
    _empresa_id integer,
    _pessoa_id bigint,
    _pessoacredito_tipo smallint,
    _pessoacredito_datahora timestamptz,
    _pessoacredito_valor numeric,
    _pessoacredito_descricao varchar,
    out _id bigint
)
language plpgsql as $$
declare
    _novo_id bigint := case when coalesce(_pessoacredito_id, 0) > 0 then _pessoacredito_id
                       else nextval(pg_get_serial_sequence('pessoacredito', 'pessoacredito_id')) end;
begin
    insert into pessoacredito (
        pessoacredito_id, empresa_id, pessoa_id, pessoacredito_tipo,
        pessoacredito_datahora, pessoacredito_valor, pessoacredito_descricao)
    values (
        _novo_id, _empresa_id, _pessoa_id, _pessoacredito_tipo,
        _pessoacredito_datahora, _pessoacredito_valor, _pessoacredito_descricao)
    on conflict (pessoacredito_id) do update set
        empresa_id = excluded.empresa_id, pessoa_id = excluded.pessoa_id,
        pessoacredito_tipo = excluded.pessoacredito_tipo, pessoacredito_datahora = excluded.pessoacredito_datahora,
        pessoacredito_valor = excluded.pessoacredito_valor, pessoacredito_descricao = excluded.pessoacredito_descricao
    where coalesce(_pessoacredito_id, 0) > 0
    returning pessoacredito_id into strict _id;
end
$$;

-- PessoaCreditoCentroCustoAdoPg.cs
create or replace function sp_pessoacredito_centrocusto(
    _pessoacredito_id bigint,
    _centrocusto_id integer,
    _pessoacreditocentrocusto_porcentagem numeric
)
returns void
language plpgsql as $$
begin
    insert into pessoacredito_centrocusto (
        pessoacredito_id, centrocusto_id, pessoacreditocentrocusto_porcentagem)
    values (
        _pessoacredito_id, _centrocusto_id, _pessoacreditocentrocusto_porcentagem)
    on conflict (pessoacredito_id, centrocusto_id) do update set
        pessoacreditocentrocusto_porcentagem = excluded.pessoacreditocentrocusto_porcentagem;
end
$$;

-- PessoaEnderecoAdoPg.cs
create or replace function sp_pessoaendereco(
    _pessoaendereco_id bigint,
    _pessoa_id bigint,
    _pessoaendereco_tipo smallint,
    _pessoaendereco_logradouro varchar,
    _pessoaendereco_numero varchar,
    _pessoaendereco_complemento varchar,
    _pessoaendereco_pontoreferencia varchar,
    _pessoaendereco_cep varchar,
    _pessoaendereco_bairro varchar,
    _pessoaendereco_mostranavenda smallint,
    _pessoaendereco_isvalidado smallint,
    _cidade_id integer,
    out _id bigint
)
language plpgsql as $$
declare
    _novo_id bigint := case when coalesce(_pessoaendereco_id, 0) > 0 then _pessoaendereco_id
                       else nextval(pg_get_serial_sequence('pessoaendereco', 'pessoaendereco_id')) end;
begin
    insert into pessoaendereco (
        pessoaendereco_id, pessoa_id, pessoaendereco_tipo, pessoaendereco_logradouro,
        pessoaendereco_numero, pessoaendereco_complemento, pessoaendereco_pontoreferencia, pessoaendereco_cep,
        pessoaendereco_bairro, pessoaendereco_mostranavenda, pessoaendereco_isvalidado, cidade_id)
    values (
        _novo_id, _pessoa_id, _pessoaendereco_tipo, _pessoaendereco_logradouro,
        _pessoaendereco_numero, _pessoaendereco_complemento, _pessoaendereco_pontoreferencia, _pessoaendereco_cep,
        _pessoaendereco_bairro, _pessoaendereco_mostranavenda, _pessoaendereco_isvalidado, _cidade_id)
    on conflict (pessoaendereco_id) do update set
        pessoa_id = excluded.pessoa_id, pessoaendereco_tipo = excluded.pessoaendereco_tipo,
        pessoaendereco_logradouro = excluded.pessoaendereco_logradouro, pessoaendereco_numero = excluded.pessoaendereco_numero,
        pessoaendereco_complemento = excluded.pessoaendereco_complemento, pessoaendereco_pontoreferencia = excluded.pessoaendereco_pontoreferencia,
        pessoaendereco_cep = excluded.pessoaendereco_cep, pessoaendereco_bairro = excluded.pessoaendereco_bairro,
        pessoaendereco_mostranavenda = excluded.pessoaendereco_mostranavenda, pessoaendereco_isvalidado = excluded.pessoaendereco_isvalidado,
        cidade_id = excluded.cidade_id
    where coalesce(_pessoaendereco_id, 0) > 0
    returning pessoaendereco_id into strict _id;
end
$$;

-- PessoaFotoAdoPg.cs
create or replace function sp_pessoafoto(
    _pessoa_id bigint,
    _pessoafoto_foto bytea
)
returns void
language plpgsql as $$
begin
    insert into pessoafoto (
        pessoa_id, pessoafoto_foto)
    values (
        _pessoa_id, _pessoafoto_foto)
    on conflict (pessoa_id) do update set
        pessoafoto_foto = excluded.pessoafoto_foto;
end
$$;

-- PessoaTelefoneAdoPg.cs
create or replace function sp_pessoatelefone(
    _pessoatelefone_id bigint,
    _pessoa_id bigint,
    _pessoatelefone_nome varchar,
    _pessoatelefone_numero varchar,
    out _id bigint
)
language plpgsql as $$
declare
    _novo_id bigint := case when coalesce(_pessoatelefone_id, 0) > 0 then _pessoatelefone_id
                       else nextval(pg_get_serial_sequence('pessoatelefone', 'pessoatelefone_id')) end;
begin
    insert into pessoatelefone (
        pessoatelefone_id, pessoa_id, pessoatelefone_nome, pessoatelefone_numero)
    values (
        _novo_id, _pessoa_id, _pessoatelefone_nome, _pessoatelefone_numero)
    on conflict (pessoatelefone_id) do update set
        pessoa_id = excluded.pessoa_id, pessoatelefone_nome = excluded.pessoatelefone_nome,
        pessoatelefone_numero = excluded.pessoatelefone_numero
    where coalesce(_pessoatelefone_id, 0) > 0
    returning pessoatelefone_id into strict _id;
end
$$;

-- PlanoContaAdoPg.cs
create or replace function sp_planoconta(
    _planoconta_id integer,
    _planoconta_numero varchar,
    _planoconta_nome varchar,
    _planoconta_grupo integer,
    _planoconta_ismovimentacao smallint,
    out _id integer
)
language plpgsql as $$
declare
    _novo_id bigint := case when coalesce(_planoconta_id, 0) > 0 then _planoconta_id
                       else nextval(pg_get_serial_sequence('planoconta', 'planoconta_id')) end;
begin
    insert into planoconta (
        planoconta_id, planoconta_numero, planoconta_nome, planoconta_grupo,
        planoconta_ismovimentacao)
    values (
        _novo_id, _planoconta_numero, _planoconta_nome, _planoconta_grupo,
        _planoconta_ismovimentacao)
    on conflict (planoconta_id) do update set
        planoconta_numero = excluded.planoconta_numero, planoconta_nome = excluded.planoconta_nome,
        planoconta_grupo = excluded.planoconta_grupo, planoconta_ismovimentacao = excluded.planoconta_ismovimentacao
    where coalesce(_planoconta_id, 0) > 0
    returning planoconta_id into strict _id;
end
$$;

-- ProdutoAdoPg.cs
create or replace function sp_produto(
    _produto_id bigint,
    _empresa_id integer,
    _produto_status smallint,
    _produto_nome varchar,
    _produto_nomereduzido varchar,
    _unidademedida_id integer,
    _departamento_id integer,
    _grupoproduto_id integer,
    _subgrupoproduto_id integer,
    _marca_id integer,
    _produto_barras varchar,
    _produto_referencia varchar,
    _produto_tipoproduto smallint,
    _produto_multiplovenda numeric,
    _produto_pesounitario numeric,
    _produto_possuilote smallint,
    _produto_observacao varchar,
    _produto_custo_precocompra numeric,
    _produto_custo_acrescimofinanceiro numeric,
    _produto_custo_desconto01 numeric,
    _produto_custo_desconto02 numeric,
    _produto_custo_desconto03 numeric,
    _produto_custo_desconto04 numeric,
    _produto_custo_desconto05 numeric,
    _produto_custo_desconto06 numeric,
    _produto_custo_porcentagemcompra numeric,
    _produto_custo_descontodiferenciado numeric,
    _produto_custo_ipi numeric,
    _produto_custo_icmsst numeric,
    _produto_custo_tipofrete smallint,
    _produto_custo_frete numeric,
    _produto_custo_final numeric,
    _produto_margem_bruta numeric,
    _produto_margem_markup numeric,
    _produto_venda_valor numeric,
    _produto_multiplodesconto numeric,
    _produto_multiplodesconto_custobase numeric,
    _produto_multiplodesconto_custofinal numeric,
    _produto_multiplodesconto_mantermargem smallint,
    _produto_multiplodesconto_margembruta numeric,
    _produto_multiplodesconto_margemmarkup numeric,
    _produto_multiplodesconto_vendavalor numeric,
    _produto_venda_comissaoaliquota numeric,
    _produto_desconto_maximo numeric,
    _produto_origemmercadoria smallint,
    _produto_ncm varchar,
    _produto_cest varchar,
    _produto_beneficiofiscal varchar,
    _produto_cnpjfabricante varchar,
    _tabelafiscal_id integer,
    _produto_shw_tipo smallint,
    _produto_shw_produto varchar,
    _produto_shw_base varchar,
    _produto_shw_embalagem varchar,
    _produto_shw_corante varchar,
    _produto_shw_corantemls numeric,
    _shwformula_id integer,
    _produto_altura numeric,
    _produto_largura numeric,
    _produto_comprimento numeric,
    _produto_peso numeric,
    _produto_isstdiferenciado smallint,
    _produto_estoqueminimo numeric,
    _similaridade_id integer,
    _produto_isestoque smallint,
    _produto_usaetiqueta smallint,
    _produto_isamostra smallint,
    _produto_etiqueta_marca varchar,
    _produto_etiqueta_nome varchar,
    _produto_descricaopromocao varchar,
    out _id bigint
)
language plpgsql as $$
declare
    _novo_id bigint := case when coalesce(_produto_id, 0) > 0 then _produto_id
                       else nextval(pg_get_serial_sequence('produto', 'produto_id')) end;
begin
    insert into produto (
        produto_id, empresa_id, produto_status, produto_nome,
        produto_nomereduzido, unidademedida_id, departamento_id, grupoproduto_id,
        subgrupoproduto_id, marca_id, produto_barras, produto_referencia,
        produto_tipoproduto, produto_multiplovenda, produto_pesounitario, produto_possuilote,
        produto_observacao, produto_custo_precocompra, produto_custo_acrescimofinanceiro, produto_custo_desconto01,
        produto_custo_desconto02, produto_custo_desconto03, produto_custo_desconto04, produto_custo_desconto05,
        produto_custo_desconto06, produto_custo_porcentagemcompra, produto_custo_descontodiferenciado, produto_custo_ipi,
        produto_custo_icmsst, produto_custo_tipofrete, produto_custo_frete, produto_custo_final,
        produto_margem_bruta, produto_margem_markup, produto_venda_valor, produto_multiplodesconto,
        produto_multiplodesconto_custobase, produto_multiplodesconto_custofinal, produto_multiplodesconto_mantermargem, produto_multiplodesconto_margembruta,
        produto_multiplodesconto_margemmarkup, produto_multiplodesconto_vendavalor, produto_venda_comissaoaliquota, produto_desconto_maximo,
        produto_origemmercadoria, produto_ncm, produto_cest, produto_beneficiofiscal,
        produto_cnpjfabricante, tabelafiscal_id, produto_shw_tipo, produto_shw_produto,
        produto_shw_base, produto_shw_embalagem, produto_shw_corante, produto_shw_corantemls,
        shwformula_id, produto_altura, produto_largura, produto_comprimento,
        produto_peso, produto_isstdiferenciado, produto_estoqueminimo, similaridade_id,
        produto_isestoque, produto_usaetiqueta, produto_isamostra, produto_etiqueta_marca,
        produto_etiqueta_nome, produto_descricaopromocao)
    values (
        _novo_id, _empresa_id, _produto_status, _produto_nome,
        _produto_nomereduzido, _unidademedida_id, _departamento_id, _grupoproduto_id,
        _subgrupoproduto_id, _marca_id, _produto_barras, _produto_referencia,
        _produto_tipoproduto, _produto_multiplovenda, _produto_pesounitario, _produto_possuilote,
        _produto_observacao, _produto_custo_precocompra, _produto_custo_acrescimofinanceiro, _produto_custo_desconto01,
        _produto_custo_desconto02, _produto_custo_desconto03, _produto_custo_desconto04, _produto_custo_desconto05,
        _produto_custo_desconto06, _produto_custo_porcentagemcompra, _produto_custo_descontodiferenciado, _produto_custo_ipi,
        _produto_custo_icmsst, _produto_custo_tipofrete, _produto_custo_frete, _produto_custo_final,
        _produto_margem_bruta, _produto_margem_markup, _produto_venda_valor, _produto_multiplodesconto,
        _produto_multiplodesconto_custobase, _produto_multiplodesconto_custofinal, _produto_multiplodesconto_mantermargem, _produto_multiplodesconto_margembruta,
        _produto_multiplodesconto_margemmarkup, _produto_multiplodesconto_vendavalor, _produto_venda_comissaoaliquota, _produto_desconto_maximo,
        _produto_origemmercadoria, _produto_ncm, _produto_cest, _produto_beneficiofiscal,
        _produto_cnpjfabricante, _tabelafiscal_id, _produto_shw_tipo, _produto_shw_produto,
        _produto_shw_base, _produto_shw_embalagem, _produto_shw_corante, _produto_shw_corantemls,
        _shwformula_id, _produto_altura, _produto_largura, _produto_comprimento,
        _produto_peso, _produto_isstdiferenciado, _produto_estoqueminimo, _similaridade_id,
        _produto_isestoque, _produto_usaetiqueta, _produto_isamostra, _produto_etiqueta_marca,
        _produto_etiqueta_nome, _produto_descricaopromocao)
    on conflict (produto_id) do update set
        empresa_id = excluded.empresa_id, produto_status = excluded.produto_status,
        produto_nome = excluded.produto_nome, produto_nomereduzido = excluded.produto_nomereduzido,
        unidademedida_id = excluded.unidademedida_id, departamento_id = excluded.departamento_id,
        grupoproduto_id = excluded.grupoproduto_id, subgrupoproduto_id = excluded.subgrupoproduto_id,
        marca_id = excluded.marca_id, produto_barras = excluded.produto_barras,
        produto_referencia = excluded.produto_referencia, produto_tipoproduto = excluded.produto_tipoproduto,
        produto_multiplovenda = excluded.produto_multiplovenda, produto_pesounitario = excluded.produto_pesounitario,
        produto_possuilote = excluded.produto_possuilote, produto_observacao = excluded.produto_observacao,
        produto_custo_precocompra = excluded.produto_custo_precocompra, produto_custo_acrescimofinanceiro = excluded.produto_custo_acrescimofinanceiro,
        produto_custo_desconto01 = excluded.produto_custo_desconto01, produto_custo_desconto02 = excluded.produto_custo_desconto02,
        produto_custo_desconto03 = excluded.produto_custo_desconto03, produto_custo_desconto04 = excluded.produto_custo_desconto04,
        produto_custo_desconto05 = excluded.produto_custo_desconto05, produto_custo_desconto06 = excluded.produto_custo_desconto06,
        produto_custo_porcentagemcompra = excluded.produto_custo_porcentagemcompra, produto_custo_descontodiferenciado = excluded.produto_custo_descontodiferenciado,
        produto_custo_ipi = excluded.produto_custo_ipi, produto_custo_icmsst = excluded.produto_custo_icmsst,
        produto_custo_tipofrete = excluded.produto_custo_tipofrete, produto_custo_frete = excluded.produto_custo_frete,
        produto_custo_final = excluded.produto_custo_final, produto_margem_bruta = excluded.produto_margem_bruta,
        produto_margem_markup = excluded.produto_margem_markup, produto_venda_valor = excluded.produto_venda_valor,
        produto_multiplodesconto = excluded.produto_multiplodesconto, produto_multiplodesconto_custobase = excluded.produto_multiplodesconto_custobase,
        produto_multiplodesconto_custofinal = excluded.produto_multiplodesconto_custofinal, produto_multiplodesconto_mantermargem = excluded.produto_multiplodesconto_mantermargem,
        produto_multiplodesconto_margembruta = excluded.produto_multiplodesconto_margembruta, produto_multiplodesconto_margemmarkup = excluded.produto_multiplodesconto_margemmarkup,
        produto_multiplodesconto_vendavalor = excluded.produto_multiplodesconto_vendavalor, produto_venda_comissaoaliquota = excluded.produto_venda_comissaoaliquota,
        produto_desconto_maximo = excluded.produto_desconto_maximo, produto_origemmercadoria = excluded.produto_origemmercadoria,
        produto_ncm = excluded.produto_ncm, produto_cest = excluded.produto_cest,
        produto_beneficiofiscal = excluded.produto_beneficiofiscal, produto_cnpjfabricante = excluded.produto_cnpjfabricante,
        tabelafiscal_id = excluded.tabelafiscal_id, produto_shw_tipo = excluded.produto_shw_tipo,
        produto_shw_produto = excluded.produto_shw_produto, produto_shw_base = excluded.produto_shw_base,
        produto_shw_embalagem = excluded.produto_shw_embalagem, produto_shw_corante = excluded.produto_shw_corante,
        produto_shw_corantemls = excluded.produto_shw_corantemls, shwformula_id = excluded.shwformula_id,
        produto_altura = excluded.produto_altura, produto_largura = excluded.produto_largura,
        produto_comprimento = excluded.produto_comprimento, produto_peso = excluded.produto_peso,
        produto_isstdiferenciado = excluded.produto_isstdiferenciado, produto_estoqueminimo = excluded.produto_estoqueminimo,
        similaridade_id = excluded.similaridade_id, produto_isestoque = excluded.produto_isestoque,
        produto_usaetiqueta = excluded.produto_usaetiqueta, produto_isamostra = excluded.produto_isamostra,
        produto_etiqueta_marca = excluded.produto_etiqueta_marca, produto_etiqueta_nome = excluded.produto_etiqueta_nome,
        produto_descricaopromocao = excluded.produto_descricaopromocao
    where coalesce(_produto_id, 0) > 0
    returning produto_id into strict _id;
end
$$;

-- ProdutoAmostraEmpresaAdoPg.cs
create or replace function sp_produtoamostra_empresa(
    _produto_id bigint,
    _empresa_id integer,
    _produtoamostraempresa_quantidadefaltante numeric,
    _produtoamostraempresa_isemfalta smallint,
    _produtoamostraempresa_islivro smallint,
    _produtoamostraempresa_isshowroom smallint,
    _produtoamostraempresa_isamostra smallint,
    out _id bigint
)
language plpgsql as $$
begin
    insert into produtoamostra_empresa (
        produto_id, empresa_id, produtoamostraempresa_quantidadefaltante, produtoamostraempresa_isemfalta,
        produtoamostraempresa_islivro, produtoamostraempresa_isshowroom, produtoamostraempresa_isamostra)
    values (
        _produto_id, _empresa_id, _produtoamostraempresa_quantidadefaltante, _produtoamostraempresa_isemfalta,
        _produtoamostraempresa_islivro, _produtoamostraempresa_isshowroom, _produtoamostraempresa_isamostra)
    on conflict (produto_id, empresa_id) do update set
        produtoamostraempresa_quantidadefaltante = excluded.produtoamostraempresa_quantidadefaltante, produtoamostraempresa_isemfalta = excluded.produtoamostraempresa_isemfalta,
        produtoamostraempresa_islivro = excluded.produtoamostraempresa_islivro, produtoamostraempresa_isshowroom = excluded.produtoamostraempresa_isshowroom,
        produtoamostraempresa_isamostra = excluded.produtoamostraempresa_isamostra;
    _id := _produto_id;
end
$$;

-- ProdutoCustoMedioAdoPg.cs
-- The entry's final cost becomes the product's average cost (produto_custo_medio, read by ProdutoAdoPg).
create or replace function sp_produto_customedio(
    _customedio_id bigint,
    _produto_id bigint,
    _customedio_datahora timestamptz,
    _customedio_estoqueanterior numeric,
    _customedio_custoanterior numeric,
    _customedio_quantidadeentrada numeric,
    _customedio_custoentrada numeric,
    _customedio_estoquefinal numeric,
    _customedio_custofinal numeric,
    _customedio_descricao varchar
)
returns void
language plpgsql as $$
declare
    _id bigint;
    _novo_id bigint := case when coalesce(_customedio_id, 0) > 0 then _customedio_id
                       else nextval(pg_get_serial_sequence('produto_customedio', 'customedio_id')) end;
begin
    insert into produto_customedio (
        customedio_id, produto_id, customedio_datahora, customedio_estoqueanterior,
        customedio_custoanterior, customedio_quantidadeentrada, customedio_custoentrada, customedio_estoquefinal,
        customedio_custofinal, customedio_descricao)
    values (
        _novo_id, _produto_id, _customedio_datahora, _customedio_estoqueanterior,
        _customedio_custoanterior, _customedio_quantidadeentrada, _customedio_custoentrada, _customedio_estoquefinal,
        _customedio_custofinal, _customedio_descricao)
    on conflict (customedio_id) do update set
        produto_id = excluded.produto_id, customedio_datahora = excluded.customedio_datahora,
        customedio_estoqueanterior = excluded.customedio_estoqueanterior, customedio_custoanterior = excluded.customedio_custoanterior,
        customedio_quantidadeentrada = excluded.customedio_quantidadeentrada, customedio_custoentrada = excluded.customedio_custoentrada,
        customedio_estoquefinal = excluded.customedio_estoquefinal, customedio_custofinal = excluded.customedio_custofinal,
        customedio_descricao = excluded.customedio_descricao
    where coalesce(_customedio_id, 0) > 0
    returning customedio_id into strict _id;
    update produto set produto_custo_medio = _customedio_custofinal where produto_id = _produto_id;
end
$$;

-- ProdutoFornecedorAdoPg.cs
create or replace function sp_produtofornecedor(
    _produtofornecedor_id bigint,
    _produto_id bigint,
    _pessoa_id bigint,
    _produtofornecedor_codigofornecedor varchar,
    _unidademedida_id integer,
    _produtofornecedor_multiplo numeric,
    _produtofornecedor_conversao numeric,
    out _id bigint
)
language plpgsql as $$
declare
    _novo_id bigint := case when coalesce(_produtofornecedor_id, 0) > 0 then _produtofornecedor_id
                       else nextval(pg_get_serial_sequence('produtofornecedor', 'produtofornecedor_id')) end;
begin
    insert into produtofornecedor (
        produtofornecedor_id, produto_id, pessoa_id, produtofornecedor_codigofornecedor,
        unidademedida_id, produtofornecedor_multiplo, produtofornecedor_conversao)
    values (
        _novo_id, _produto_id, _pessoa_id, _produtofornecedor_codigofornecedor,
        _unidademedida_id, _produtofornecedor_multiplo, _produtofornecedor_conversao)
    on conflict (produtofornecedor_id) do update set
        produto_id = excluded.produto_id, pessoa_id = excluded.pessoa_id,
        produtofornecedor_codigofornecedor = excluded.produtofornecedor_codigofornecedor, unidademedida_id = excluded.unidademedida_id,
        produtofornecedor_multiplo = excluded.produtofornecedor_multiplo, produtofornecedor_conversao = excluded.produtofornecedor_conversao
    where coalesce(_produtofornecedor_id, 0) > 0
    returning produtofornecedor_id into strict _id;
end
$$;

-- ProdutoFotoAdoPg.cs
create or replace function sp_produtofoto(
    _produtofoto_id bigint,
    _produto_id bigint,
    _produtofoto_foto bytea,
    _produtofoto_iscapa smallint,
    out _id bigint
)
language plpgsql as $$
declare
    _novo_id bigint := case when coalesce(_produtofoto_id, 0) > 0 then _produtofoto_id
                       else nextval(pg_get_serial_sequence('produtofoto', 'produtofoto_id')) end;
begin
    insert into produtofoto (
        produtofoto_id, produto_id, produtofoto_foto, produtofoto_iscapa)
    values (
        _novo_id, _produto_id, _produtofoto_foto, _produtofoto_iscapa)
    on conflict (produtofoto_id) do update set
        produto_id = excluded.produto_id, produtofoto_foto = excluded.produtofoto_foto,
        produtofoto_iscapa = excluded.produtofoto_iscapa
    where coalesce(_produtofoto_id, 0) > 0
    returning produtofoto_id into strict _id;
end
$$;

-- PromocaoAdoPg.cs
create or replace function sp_promocao(
    _promocao_id integer,
    _promocao_nome varchar,
    _promocao_inicio date,
    _promocao_fim date,
    out _id integer
)
language plpgsql as $$
declare
    _novo_id bigint := case when coalesce(_promocao_id, 0) > 0 then _promocao_id
                       else nextval(pg_get_serial_sequence('promocao', 'promocao_id')) end;
begin
    insert into promocao (
        promocao_id, promocao_nome, promocao_inicio, promocao_fim)
    values (
        _novo_id, _promocao_nome, _promocao_inicio, _promocao_fim)
    on conflict (promocao_id) do update set
        promocao_nome = excluded.promocao_nome, promocao_inicio = excluded.promocao_inicio,
        promocao_fim = excluded.promocao_fim
    where coalesce(_promocao_id, 0) > 0
    returning promocao_id into strict _id;
end
$$;

-- PromocaoItemAdoPg.cs
create or replace function sp_promocaoitem(
    _promocao_id integer,
    _produto_id bigint,
    _promocaoitem_valor numeric,
    _promocaoitem_somentecomestoque smallint
)
returns void
language plpgsql as $$
begin
    insert into promocaoitem (
        promocao_id, produto_id, promocaoitem_valor, promocaoitem_somentecomestoque)
    values (
        _promocao_id, _produto_id, _promocaoitem_valor, _promocaoitem_somentecomestoque)
    on conflict (promocao_id, produto_id) do update set
        promocaoitem_valor = excluded.promocaoitem_valor, promocaoitem_somentecomestoque = excluded.promocaoitem_somentecomestoque;
end
$$;

-- RomaneioEntregaAdoPg.cs
create or replace function sp_romaneioentrega(
    _romaneio_id bigint,
    _empresa_id integer,
    _romaneio_previsao date,
    _romaneio_observacao varchar,
    _pessoa_motorista bigint,
    _veiculo_id integer,
    out _id bigint
)
language plpgsql as $$
declare
    _novo_id bigint := case when coalesce(_romaneio_id, 0) > 0 then _romaneio_id
                       else nextval(pg_get_serial_sequence('romaneioentrega', 'romaneio_id')) end;
begin
    insert into romaneioentrega (
        romaneio_id, empresa_id, romaneio_previsao, romaneio_observacao,
        pessoa_motorista, veiculo_id)
    values (
        _novo_id, _empresa_id, _romaneio_previsao, _romaneio_observacao,
        _pessoa_motorista, _veiculo_id)
    on conflict (romaneio_id) do update set
        empresa_id = excluded.empresa_id, romaneio_previsao = excluded.romaneio_previsao,
        romaneio_observacao = excluded.romaneio_observacao, pessoa_motorista = excluded.pessoa_motorista,
        veiculo_id = excluded.veiculo_id
    where coalesce(_romaneio_id, 0) > 0
    returning romaneio_id into strict _id;
end
$$;

-- RomaneioEntregaItemAdoPg.cs
create or replace function sp_romaneioentrega_item(
    _romaneioitem_id bigint,
    _romaneio_id bigint,
    _vendaitem_id bigint,
    _romaneioitem_quantidade numeric,
    _romaneioitem_observacao varchar,
    out _id bigint
)
language plpgsql as $$
declare
    _novo_id bigint := case when coalesce(_romaneioitem_id, 0) > 0 then _romaneioitem_id
                       else nextval(pg_get_serial_sequence('romaneioentrega_item', 'romaneioitem_id')) end;
begin
    insert into romaneioentrega_item (
        romaneioitem_id, romaneio_id, vendaitem_id, romaneioitem_quantidade,
        romaneioitem_observacao)
    values (
        _novo_id, _romaneio_id, _vendaitem_id, _romaneioitem_quantidade,
        _romaneioitem_observacao)
    on conflict (romaneioitem_id) do update set
        romaneio_id = excluded.romaneio_id, vendaitem_id = excluded.vendaitem_id,
        romaneioitem_quantidade = excluded.romaneioitem_quantidade, romaneioitem_observacao = excluded.romaneioitem_observacao
    where coalesce(_romaneioitem_id, 0) > 0
    returning romaneioitem_id into strict _id;
end
$$;

-- SacAdoPg.cs
create or replace function sp_sac(
    _sac_id bigint,
    _empresa_id integer,
    _sac_datahora timestamptz,
    _sac_tipo smallint,
    _pessoa_id bigint,
    _produto_id bigint,
    _sac_lote varchar,
    _sac_quantidade numeric,
    _sac_motivo varchar,
    _sac_parecer varchar,
    out _id bigint
)
language plpgsql as $$
declare
    _novo_id bigint := case when coalesce(_sac_id, 0) > 0 then _sac_id
                       else nextval(pg_get_serial_sequence('sac', 'sac_id')) end;
begin
    insert into sac (
        sac_id, empresa_id, sac_datahora, sac_tipo,
        pessoa_id, produto_id, sac_lote, sac_quantidade,
        sac_motivo, sac_parecer)
    values (
        _novo_id, _empresa_id, _sac_datahora, _sac_tipo,
        _pessoa_id, _produto_id, _sac_lote, _sac_quantidade,
        _sac_motivo, _sac_parecer)
    on conflict (sac_id) do update set
        empresa_id = excluded.empresa_id, sac_datahora = excluded.sac_datahora,
        sac_tipo = excluded.sac_tipo, pessoa_id = excluded.pessoa_id,
        produto_id = excluded.produto_id, sac_lote = excluded.sac_lote,
        sac_quantidade = excluded.sac_quantidade, sac_motivo = excluded.sac_motivo,
        sac_parecer = excluded.sac_parecer
    where coalesce(_sac_id, 0) > 0
    returning sac_id into strict _id;
end
$$;

-- SherwinWilliamsAdoPg.cs
create or replace function sp_sherwinwilliams(
    _shw_colecao varchar,
    _shw_codcor varchar,
    _shw_nomecor varchar,
    _shw_msgaviso varchar,
    _shw_produto varchar,
    _shw_base varchar,
    _shw_embalagem varchar,
    _shw_capacidade numeric,
    _shw_corante varchar,
    _shw_oncas varchar,
    _shw_mls numeric,
    _shw_marcatinta smallint
)
returns void
language plpgsql as $$
begin
    insert into sherwinwilliams (
        shw_colecao, shw_codcor, shw_nomecor, shw_msgaviso,
        shw_produto, shw_base, shw_embalagem, shw_capacidade,
        shw_corante, shw_oncas, shw_mls, shw_marcatinta)
    values (
        _shw_colecao, _shw_codcor, _shw_nomecor, _shw_msgaviso,
        _shw_produto, _shw_base, _shw_embalagem, _shw_capacidade,
        _shw_corante, _shw_oncas, _shw_mls, _shw_marcatinta);
end
$$;

-- SherwinWilliamsFormulaAdoPg.cs
create or replace function sp_sherwinwilliams_formula(
    _shwformula_id bigint,
    _produto_id bigint,
    _shwformula_codcor varchar,
    out _id bigint
)
language plpgsql as $$
declare
    _novo_id bigint := case when coalesce(_shwformula_id, 0) > 0 then _shwformula_id
                       else nextval(pg_get_serial_sequence('sherwinwilliams_formula', 'shwformula_id')) end;
begin
    insert into sherwinwilliams_formula (
        shwformula_id, produto_id, shwformula_codcor)
    values (
        _novo_id, _produto_id, _shwformula_codcor)
    on conflict (shwformula_id) do update set
        produto_id = excluded.produto_id, shwformula_codcor = excluded.shwformula_codcor
    where coalesce(_shwformula_id, 0) > 0
    returning shwformula_id into strict _id;
end
$$;

-- SherwinWilliamsFormulaCoranteAdoPg.cs
create or replace function sp_sherwinwilliams_formulacorante(
    _shwformula_id bigint,
    _produto_id bigint,
    _shwcorante_oncas varchar,
    _shwcorante_mls numeric
)
returns void
language plpgsql as $$
begin
    insert into sherwinwilliams_formulacorante (
        shwformula_id, produto_id, shwcorante_oncas, shwcorante_mls)
    values (
        _shwformula_id, _produto_id, _shwcorante_oncas, _shwcorante_mls)
    on conflict (shwformula_id, produto_id) do update set
        shwcorante_oncas = excluded.shwcorante_oncas, shwcorante_mls = excluded.shwcorante_mls;
end
$$;

-- SimilaridadeAdoPg.cs
create or replace function sp_similaridade(
    _similaridade_id integer,
    _similaridade_nome varchar,
    out _id integer
)
language plpgsql as $$
declare
    _novo_id bigint := case when coalesce(_similaridade_id, 0) > 0 then _similaridade_id
                       else nextval(pg_get_serial_sequence('similaridade', 'similaridade_id')) end;
begin
    insert into similaridade (
        similaridade_id, similaridade_nome)
    values (
        _novo_id, _similaridade_nome)
    on conflict (similaridade_id) do update set
        similaridade_nome = excluded.similaridade_nome
    where coalesce(_similaridade_id, 0) > 0
    returning similaridade_id into strict _id;
end
$$;

-- SubGrupoProdutoAdoPg.cs
create or replace function sp_subgrupoproduto(
    _subgrupoproduto_id integer,
    _grupoproduto_id integer,
    _subgrupoproduto_nome varchar,
    out _id integer
)
language plpgsql as $$
declare
    _novo_id bigint := case when coalesce(_subgrupoproduto_id, 0) > 0 then _subgrupoproduto_id
                       else nextval(pg_get_serial_sequence('subgrupoproduto', 'subgrupoproduto_id')) end;
begin
    insert into subgrupoproduto (
        subgrupoproduto_id, grupoproduto_id, subgrupoproduto_nome)
    values (
        _novo_id, _grupoproduto_id, _subgrupoproduto_nome)
    on conflict (subgrupoproduto_id) do update set
        grupoproduto_id = excluded.grupoproduto_id, subgrupoproduto_nome = excluded.subgrupoproduto_nome
    where coalesce(_subgrupoproduto_id, 0) > 0
    returning subgrupoproduto_id into strict _id;
end
$$;

-- TabelaCfopAdoPg.cs
create or replace function sp_tabela_cfop(
    _cfop_numero integer,
    _cfop_nome varchar,
    _cfop_descricao varchar,
    _cfop_ismovimentaestoque smallint
)
returns void
language plpgsql as $$
begin
    insert into tabela_cfop (
        cfop_numero, cfop_nome, cfop_descricao, cfop_ismovimentaestoque)
    values (
        _cfop_numero, _cfop_nome, _cfop_descricao, _cfop_ismovimentaestoque)
    on conflict (cfop_numero) do update set
        cfop_nome = excluded.cfop_nome, cfop_descricao = excluded.cfop_descricao,
        cfop_ismovimentaestoque = excluded.cfop_ismovimentaestoque;
end
$$;

-- TabelaFiscalAdoPg.cs
create or replace function sp_tabelafiscal(
    _tabelafiscal_id integer,
    _tabelafiscal_nome varchar,
    out _id integer
)
language plpgsql as $$
declare
    _novo_id bigint := case when coalesce(_tabelafiscal_id, 0) > 0 then _tabelafiscal_id
                       else nextval(pg_get_serial_sequence('tabelafiscal', 'tabelafiscal_id')) end;
begin
    insert into tabelafiscal (
        tabelafiscal_id, tabelafiscal_nome)
    values (
        _novo_id, _tabelafiscal_nome)
    on conflict (tabelafiscal_id) do update set
        tabelafiscal_nome = excluded.tabelafiscal_nome
    where coalesce(_tabelafiscal_id, 0) > 0
    returning tabelafiscal_id into strict _id;
end
$$;

-- TabelaFiscalItemAdoPg.cs
create or replace function sp_tabelafiscal_item(
    _tabelafiscalitem_id integer,
    _tabelafiscal_id integer,
    _empresa_id integer,
    _naturezaoperacao_id integer,
    _tabelafiscalitem_uf varchar,
    _tabelafiscalitem_regimetributario smallint,
    _tabelafiscalitem_contribuinteicms smallint,
    _tabelafiscalitem_cfop integer,
    _tabelafiscalitem_icms_cst varchar,
    _tabelafiscalitem_icms_reducao numeric,
    _tabelafiscalitem_icms_aliquota numeric,
    _tabelafiscalitem_icms_aliquotainterna numeric,
    _tabelafiscalitem_icms_motivodesoneracao varchar,
    _tabelafiscalitem_icms_aliquotadiferimento numeric,
    _tabelafiscalitem_icms_creditoicms numeric,
    _tabelafiscalitem_icms_aliquotaretido numeric,
    _tabelafiscalitem_icmsst_iva numeric,
    _tabelafiscalitem_icmsst_reducao numeric,
    _tabelafiscalitem_icmsst_aliquota numeric,
    _tabelafiscalitem_fcp numeric,
    _tabelafiscalitem_fcpst numeric,
    _tabelafiscalitem_fcpinterno numeric,
    _tabelafiscalitem_fcpstinterno numeric,
    _tabelafiscalitem_pst numeric,
    _tabelafiscalitem_icmsefetivo_reducao numeric,
    _tabelafiscalitem_icmsefetivo_aliquota numeric,
    _tabelafiscalitem_ipi_cst varchar,
    _tabelafiscalitem_ipi_enquadramento varchar,
    _tabelafiscalitem_ipi_aliquota numeric,
    _tabelafiscalitem_pis_cst varchar,
    _tabelafiscalitem_pis_aliquota numeric,
    _tabelafiscalitem_cofins_cst varchar,
    _tabelafiscalitem_cofins_aliquota numeric,
    _tabelafiscalitem_ibscbscst integer,
    _tabelafiscalitem_ibscbsclasstrib integer,
    _tabelafiscalitem_ibsufaliquota numeric,
    _tabelafiscalitem_ibsufdiferimentoaliquota numeric,
    _tabelafiscalitem_ibsufreducaoaliquota numeric,
    _tabelafiscalitem_ibsufefetivaaliquota numeric,
    _tabelafiscalitem_ibsmunaliquota numeric,
    _tabelafiscalitem_ibsmundiferimentoaliquota numeric,
    _tabelafiscalitem_ibsmunreducaoaliquota numeric,
    _tabelafiscalitem_ibsmunefetivaaliquota numeric,
    _tabelafiscalitem_cbsaliquota numeric,
    _tabelafiscalitem_cbsreducaoaliquota numeric,
    _tabelafiscalitem_cbsdiferimentoaliquota numeric,
    _tabelafiscalitem_cbsefetivaaliquota numeric,
    _tabelafiscalitem_ibsmonoadrem numeric,
    _tabelafiscalitem_cbsmonoadrem numeric,
    _tabelafiscalitem_ibsmonoretadrem numeric,
    _tabelafiscalitem_cbsmonoretadrem numeric,
    out _id integer
)
language plpgsql as $$
declare
    _novo_id bigint := case when coalesce(_tabelafiscalitem_id, 0) > 0 then _tabelafiscalitem_id
                       else nextval(pg_get_serial_sequence('tabelafiscal_item', 'tabelafiscalitem_id')) end;
begin
    insert into tabelafiscal_item (
        tabelafiscalitem_id, tabelafiscal_id, empresa_id, naturezaoperacao_id,
        tabelafiscalitem_uf, tabelafiscalitem_regimetributario, tabelafiscalitem_contribuinteicms, tabelafiscalitem_cfop,
        tabelafiscalitem_icms_cst, tabelafiscalitem_icms_reducao, tabelafiscalitem_icms_aliquota, tabelafiscalitem_icms_aliquotainterna,
        tabelafiscalitem_icms_motivodesoneracao, tabelafiscalitem_icms_aliquotadiferimento, tabelafiscalitem_icms_creditoicms, tabelafiscalitem_icms_aliquotaretido,
        tabelafiscalitem_icmsst_iva, tabelafiscalitem_icmsst_reducao, tabelafiscalitem_icmsst_aliquota, tabelafiscalitem_fcp,
        tabelafiscalitem_fcpst, tabelafiscalitem_fcpinterno, tabelafiscalitem_fcpstinterno, tabelafiscalitem_pst,
        tabelafiscalitem_icmsefetivo_reducao, tabelafiscalitem_icmsefetivo_aliquota, tabelafiscalitem_ipi_cst, tabelafiscalitem_ipi_enquadramento,
        tabelafiscalitem_ipi_aliquota, tabelafiscalitem_pis_cst, tabelafiscalitem_pis_aliquota, tabelafiscalitem_cofins_cst,
        tabelafiscalitem_cofins_aliquota, tabelafiscalitem_ibscbscst, tabelafiscalitem_ibscbsclasstrib, tabelafiscalitem_ibsufaliquota,
        tabelafiscalitem_ibsufdiferimentoaliquota, tabelafiscalitem_ibsufreducaoaliquota, tabelafiscalitem_ibsufefetivaaliquota, tabelafiscalitem_ibsmunaliquota,
        tabelafiscalitem_ibsmundiferimentoaliquota, tabelafiscalitem_ibsmunreducaoaliquota, tabelafiscalitem_ibsmunefetivaaliquota, tabelafiscalitem_cbsaliquota,
        tabelafiscalitem_cbsreducaoaliquota, tabelafiscalitem_cbsdiferimentoaliquota, tabelafiscalitem_cbsefetivaaliquota, tabelafiscalitem_ibsmonoadrem,
        tabelafiscalitem_cbsmonoadrem, tabelafiscalitem_ibsmonoretadrem, tabelafiscalitem_cbsmonoretadrem)
    values (
        _novo_id, _tabelafiscal_id, _empresa_id, _naturezaoperacao_id,
        _tabelafiscalitem_uf, _tabelafiscalitem_regimetributario, _tabelafiscalitem_contribuinteicms, _tabelafiscalitem_cfop,
        _tabelafiscalitem_icms_cst, _tabelafiscalitem_icms_reducao, _tabelafiscalitem_icms_aliquota, _tabelafiscalitem_icms_aliquotainterna,
        _tabelafiscalitem_icms_motivodesoneracao, _tabelafiscalitem_icms_aliquotadiferimento, _tabelafiscalitem_icms_creditoicms, _tabelafiscalitem_icms_aliquotaretido,
        _tabelafiscalitem_icmsst_iva, _tabelafiscalitem_icmsst_reducao, _tabelafiscalitem_icmsst_aliquota, _tabelafiscalitem_fcp,
        _tabelafiscalitem_fcpst, _tabelafiscalitem_fcpinterno, _tabelafiscalitem_fcpstinterno, _tabelafiscalitem_pst,
        _tabelafiscalitem_icmsefetivo_reducao, _tabelafiscalitem_icmsefetivo_aliquota, _tabelafiscalitem_ipi_cst, _tabelafiscalitem_ipi_enquadramento,
        _tabelafiscalitem_ipi_aliquota, _tabelafiscalitem_pis_cst, _tabelafiscalitem_pis_aliquota, _tabelafiscalitem_cofins_cst,
        _tabelafiscalitem_cofins_aliquota, _tabelafiscalitem_ibscbscst, _tabelafiscalitem_ibscbsclasstrib, _tabelafiscalitem_ibsufaliquota,
        _tabelafiscalitem_ibsufdiferimentoaliquota, _tabelafiscalitem_ibsufreducaoaliquota, _tabelafiscalitem_ibsufefetivaaliquota, _tabelafiscalitem_ibsmunaliquota,
        _tabelafiscalitem_ibsmundiferimentoaliquota, _tabelafiscalitem_ibsmunreducaoaliquota, _tabelafiscalitem_ibsmunefetivaaliquota, _tabelafiscalitem_cbsaliquota,
        _tabelafiscalitem_cbsreducaoaliquota, _tabelafiscalitem_cbsdiferimentoaliquota, _tabelafiscalitem_cbsefetivaaliquota, _tabelafiscalitem_ibsmonoadrem,
        _tabelafiscalitem_cbsmonoadrem, _tabelafiscalitem_ibsmonoretadrem, _tabelafiscalitem_cbsmonoretadrem)
    on conflict (tabelafiscalitem_id) do update set
        tabelafiscal_id = excluded.tabelafiscal_id, empresa_id = excluded.empresa_id,
        naturezaoperacao_id = excluded.naturezaoperacao_id, tabelafiscalitem_uf = excluded.tabelafiscalitem_uf,
        tabelafiscalitem_regimetributario = excluded.tabelafiscalitem_regimetributario, tabelafiscalitem_contribuinteicms = excluded.tabelafiscalitem_contribuinteicms,
        tabelafiscalitem_cfop = excluded.tabelafiscalitem_cfop, tabelafiscalitem_icms_cst = excluded.tabelafiscalitem_icms_cst,
        tabelafiscalitem_icms_reducao = excluded.tabelafiscalitem_icms_reducao, tabelafiscalitem_icms_aliquota = excluded.tabelafiscalitem_icms_aliquota,
        tabelafiscalitem_icms_aliquotainterna = excluded.tabelafiscalitem_icms_aliquotainterna, tabelafiscalitem_icms_motivodesoneracao = excluded.tabelafiscalitem_icms_motivodesoneracao,
        tabelafiscalitem_icms_aliquotadiferimento = excluded.tabelafiscalitem_icms_aliquotadiferimento, tabelafiscalitem_icms_creditoicms = excluded.tabelafiscalitem_icms_creditoicms,
        tabelafiscalitem_icms_aliquotaretido = excluded.tabelafiscalitem_icms_aliquotaretido, tabelafiscalitem_icmsst_iva = excluded.tabelafiscalitem_icmsst_iva,
        tabelafiscalitem_icmsst_reducao = excluded.tabelafiscalitem_icmsst_reducao, tabelafiscalitem_icmsst_aliquota = excluded.tabelafiscalitem_icmsst_aliquota,
        tabelafiscalitem_fcp = excluded.tabelafiscalitem_fcp, tabelafiscalitem_fcpst = excluded.tabelafiscalitem_fcpst,
        tabelafiscalitem_fcpinterno = excluded.tabelafiscalitem_fcpinterno, tabelafiscalitem_fcpstinterno = excluded.tabelafiscalitem_fcpstinterno,
        tabelafiscalitem_pst = excluded.tabelafiscalitem_pst, tabelafiscalitem_icmsefetivo_reducao = excluded.tabelafiscalitem_icmsefetivo_reducao,
        tabelafiscalitem_icmsefetivo_aliquota = excluded.tabelafiscalitem_icmsefetivo_aliquota, tabelafiscalitem_ipi_cst = excluded.tabelafiscalitem_ipi_cst,
        tabelafiscalitem_ipi_enquadramento = excluded.tabelafiscalitem_ipi_enquadramento, tabelafiscalitem_ipi_aliquota = excluded.tabelafiscalitem_ipi_aliquota,
        tabelafiscalitem_pis_cst = excluded.tabelafiscalitem_pis_cst, tabelafiscalitem_pis_aliquota = excluded.tabelafiscalitem_pis_aliquota,
        tabelafiscalitem_cofins_cst = excluded.tabelafiscalitem_cofins_cst, tabelafiscalitem_cofins_aliquota = excluded.tabelafiscalitem_cofins_aliquota,
        tabelafiscalitem_ibscbscst = excluded.tabelafiscalitem_ibscbscst, tabelafiscalitem_ibscbsclasstrib = excluded.tabelafiscalitem_ibscbsclasstrib,
        tabelafiscalitem_ibsufaliquota = excluded.tabelafiscalitem_ibsufaliquota, tabelafiscalitem_ibsufdiferimentoaliquota = excluded.tabelafiscalitem_ibsufdiferimentoaliquota,
        tabelafiscalitem_ibsufreducaoaliquota = excluded.tabelafiscalitem_ibsufreducaoaliquota, tabelafiscalitem_ibsufefetivaaliquota = excluded.tabelafiscalitem_ibsufefetivaaliquota,
        tabelafiscalitem_ibsmunaliquota = excluded.tabelafiscalitem_ibsmunaliquota, tabelafiscalitem_ibsmundiferimentoaliquota = excluded.tabelafiscalitem_ibsmundiferimentoaliquota,
        tabelafiscalitem_ibsmunreducaoaliquota = excluded.tabelafiscalitem_ibsmunreducaoaliquota, tabelafiscalitem_ibsmunefetivaaliquota = excluded.tabelafiscalitem_ibsmunefetivaaliquota,
        tabelafiscalitem_cbsaliquota = excluded.tabelafiscalitem_cbsaliquota, tabelafiscalitem_cbsreducaoaliquota = excluded.tabelafiscalitem_cbsreducaoaliquota,
        tabelafiscalitem_cbsdiferimentoaliquota = excluded.tabelafiscalitem_cbsdiferimentoaliquota, tabelafiscalitem_cbsefetivaaliquota = excluded.tabelafiscalitem_cbsefetivaaliquota,
        tabelafiscalitem_ibsmonoadrem = excluded.tabelafiscalitem_ibsmonoadrem, tabelafiscalitem_cbsmonoadrem = excluded.tabelafiscalitem_cbsmonoadrem,
        tabelafiscalitem_ibsmonoretadrem = excluded.tabelafiscalitem_ibsmonoretadrem, tabelafiscalitem_cbsmonoretadrem = excluded.tabelafiscalitem_cbsmonoretadrem
    where coalesce(_tabelafiscalitem_id, 0) > 0
    returning tabelafiscalitem_id into strict _id;
end
$$;

-- TabelaNcmAdoPg.cs
create or replace function sp_tabela_ncm(
    _ncm_uf varchar,
    _ncm_numero varchar,
    _ncm_ex smallint,
    _ncm_descricao varchar,
    _ncm_nacional numeric,
    _ncm_estadual numeric,
    _ncm_municipal numeric,
    _ncm_importacao numeric,
    _ncm_chave varchar
)
returns void
language plpgsql as $$
begin
    insert into tabela_ncm (
        ncm_uf, ncm_numero, ncm_ex, ncm_descricao,
        ncm_nacional, ncm_estadual, ncm_municipal, ncm_importacao,
        ncm_chave)
    values (
        _ncm_uf, _ncm_numero, _ncm_ex, _ncm_descricao,
        _ncm_nacional, _ncm_estadual, _ncm_municipal, _ncm_importacao,
        _ncm_chave)
    on conflict (ncm_uf, ncm_numero, ncm_ex) do update set
        ncm_descricao = excluded.ncm_descricao, ncm_nacional = excluded.ncm_nacional,
        ncm_estadual = excluded.ncm_estadual, ncm_municipal = excluded.ncm_municipal,
        ncm_importacao = excluded.ncm_importacao, ncm_chave = excluded.ncm_chave;
end
$$;

-- TabelaSpedContaAnaliticaAdoPg.cs
create or replace function sp_tabelasped_contaanalitica(
    _contaanalitica_codigo varchar,
    _contaanalitica_data date,
    _contaanalitica_natureza smallint,
    _contaanalitica_indicador smallint,
    _contaanalitica_nivel smallint,
    _contaanalitica_nome varchar,
    _contaanalitica_cfops integer[]
)
returns void
language plpgsql as $$
begin
    insert into tabelasped_contaanalitica (
        contaanalitica_codigo, contaanalitica_data, contaanalitica_natureza, contaanalitica_indicador,
        contaanalitica_nivel, contaanalitica_nome, contaanalitica_cfops)
    values (
        _contaanalitica_codigo, _contaanalitica_data, _contaanalitica_natureza, _contaanalitica_indicador,
        _contaanalitica_nivel, _contaanalitica_nome, _contaanalitica_cfops)
    on conflict (contaanalitica_codigo) do update set
        contaanalitica_data = excluded.contaanalitica_data, contaanalitica_natureza = excluded.contaanalitica_natureza,
        contaanalitica_indicador = excluded.contaanalitica_indicador, contaanalitica_nivel = excluded.contaanalitica_nivel,
        contaanalitica_nome = excluded.contaanalitica_nome, contaanalitica_cfops = excluded.contaanalitica_cfops;
end
$$;

-- TabelaSpedConversaoAdoPg.cs
create or replace function sp_tabelasped_conversao(
    _conversao_tipo smallint,
    _conversao_original varchar,
    _conversao_resultado varchar
)
returns void
language plpgsql as $$
begin
    insert into tabelasped_conversao (
        conversao_tipo, conversao_original, conversao_resultado)
    values (
        _conversao_tipo, _conversao_original, _conversao_resultado)
    on conflict (conversao_tipo, conversao_original) do update set
        conversao_resultado = excluded.conversao_resultado;
end
$$;

-- TabelaSpedEquivalenciaAdoPg.cs
create or replace function sp_tabelasped_equivalencia(
    _equivalencia_tipo smallint,
    _equivalencia_saida varchar,
    _equivalencia_entrada varchar[],
    _equivalencia_mensageminterna varchar,
    _equivalencia_mensageminterestadual varchar
)
returns void
language plpgsql as $$
begin
    insert into tabelasped_equivalencia (
        equivalencia_tipo, equivalencia_saida, equivalencia_entrada, equivalencia_mensageminterna,
        equivalencia_mensageminterestadual)
    values (
        _equivalencia_tipo, _equivalencia_saida, _equivalencia_entrada, _equivalencia_mensageminterna,
        _equivalencia_mensageminterestadual)
    on conflict (equivalencia_tipo, equivalencia_saida) do update set
        equivalencia_entrada = excluded.equivalencia_entrada, equivalencia_mensageminterna = excluded.equivalencia_mensageminterna,
        equivalencia_mensageminterestadual = excluded.equivalencia_mensageminterestadual;
end
$$;

-- UnidadeMedidaAdoPg.cs
create or replace function sp_unidademedida(
    _unidademedida_id integer,
    _unidademedida_sigla varchar,
    _unidademedida_nome varchar,
    out _id integer
)
language plpgsql as $$
declare
    _novo_id bigint := case when coalesce(_unidademedida_id, 0) > 0 then _unidademedida_id
                       else nextval(pg_get_serial_sequence('unidademedida', 'unidademedida_id')) end;
begin
    insert into unidademedida (
        unidademedida_id, unidademedida_sigla, unidademedida_nome)
    values (
        _novo_id, _unidademedida_sigla, _unidademedida_nome)
    on conflict (unidademedida_id) do update set
        unidademedida_sigla = excluded.unidademedida_sigla, unidademedida_nome = excluded.unidademedida_nome
    where coalesce(_unidademedida_id, 0) > 0
    returning unidademedida_id into strict _id;
end
$$;

-- UsuarioAdoPg.cs
create or replace function sp_usuario(
    _usuario_id integer,
    _usuario_status smallint,
    _usuario_nome varchar,
    _pessoa_vendedor bigint,
    _usuario_emailsmtp varchar,
    _usuario_emailporta integer,
    _usuario_emailusuario varchar,
    _usuario_emailsenha varchar,
    _usuario_emailmensagem varchar,
    _usuario_botoesdesktop integer[],
    _usuario_emailorigem varchar,
    out _id integer
)
language plpgsql as $$
declare
    _novo_id bigint := case when coalesce(_usuario_id, 0) > 0 then _usuario_id
                       else nextval(pg_get_serial_sequence('usuario', 'usuario_id')) end;
begin
    insert into usuario (
        usuario_id, usuario_status, usuario_nome, pessoa_vendedor,
        usuario_emailsmtp, usuario_emailporta, usuario_emailusuario, usuario_emailsenha,
        usuario_emailmensagem, usuario_botoesdesktop, usuario_emailorigem)
    values (
        _novo_id, _usuario_status, _usuario_nome, _pessoa_vendedor,
        _usuario_emailsmtp, _usuario_emailporta, _usuario_emailusuario, _usuario_emailsenha,
        _usuario_emailmensagem, _usuario_botoesdesktop, _usuario_emailorigem)
    on conflict (usuario_id) do update set
        usuario_status = excluded.usuario_status, usuario_nome = excluded.usuario_nome,
        pessoa_vendedor = excluded.pessoa_vendedor, usuario_emailsmtp = excluded.usuario_emailsmtp,
        usuario_emailporta = excluded.usuario_emailporta, usuario_emailusuario = excluded.usuario_emailusuario,
        usuario_emailsenha = excluded.usuario_emailsenha, usuario_emailmensagem = excluded.usuario_emailmensagem,
        usuario_botoesdesktop = excluded.usuario_botoesdesktop, usuario_emailorigem = excluded.usuario_emailorigem
    where coalesce(_usuario_id, 0) > 0
    returning usuario_id into strict _id;
end
$$;

-- UsuarioEmpresaAdoPg.cs
create or replace function sp_usuario_empresa(
    _usuario_id integer,
    _empresa_id integer
)
returns void
language plpgsql as $$
begin
    insert into usuario_empresa (
        usuario_id, empresa_id)
    values (
        _usuario_id, _empresa_id)
    on conflict (usuario_id, empresa_id) do nothing;
end
$$;

-- UsuarioModuloAdoPg.cs
create or replace function sp_usuario_modulo(
    _usuario_id integer,
    _modulo integer
)
returns void
language plpgsql as $$
begin
    insert into usuario_modulo (
        usuario_id, modulo)
    values (
        _usuario_id, _modulo)
    on conflict (usuario_id, modulo) do nothing;
end
$$;

-- UsuarioNivelAcessoAdoPg.cs
create or replace function sp_usuario_nivelacesso(
    _usuario_id integer,
    _nivel_id integer
)
returns void
language plpgsql as $$
begin
    insert into usuario_nivelacesso (
        usuario_id, nivel_id)
    values (
        _usuario_id, _nivel_id)
    on conflict (usuario_id, nivel_id) do nothing;
end
$$;

-- VeiculoAdoPg.cs
create or replace function sp_veiculo(
    _veiculo_id integer,
    _veiculo_isativo smallint,
    _pessoa_id bigint,
    _veiculo_placa varchar,
    _veiculo_uf varchar,
    _veiculo_renavam varchar,
    _veiculo_rodado smallint,
    _veiculo_carroceria smallint,
    out _id integer
)
language plpgsql as $$
declare
    _novo_id bigint := case when coalesce(_veiculo_id, 0) > 0 then _veiculo_id
                       else nextval(pg_get_serial_sequence('veiculo', 'veiculo_id')) end;
begin
    insert into veiculo (
        veiculo_id, veiculo_isativo, pessoa_id, veiculo_placa,
        veiculo_uf, veiculo_renavam, veiculo_rodado, veiculo_carroceria)
    values (
        _novo_id, _veiculo_isativo, _pessoa_id, _veiculo_placa,
        _veiculo_uf, _veiculo_renavam, _veiculo_rodado, _veiculo_carroceria)
    on conflict (veiculo_id) do update set
        veiculo_isativo = excluded.veiculo_isativo, pessoa_id = excluded.pessoa_id,
        veiculo_placa = excluded.veiculo_placa, veiculo_uf = excluded.veiculo_uf,
        veiculo_renavam = excluded.veiculo_renavam, veiculo_rodado = excluded.veiculo_rodado,
        veiculo_carroceria = excluded.veiculo_carroceria
    where coalesce(_veiculo_id, 0) > 0
    returning veiculo_id into strict _id;
end
$$;

-- VendaAdoPg.cs
create or replace function sp_venda(
    _empresa_id integer,
    _venda_id bigint,
    _venda_tipo smallint,
    _venda_datahora timestamptz,
    _venda_orcamentovalidade date,
    _venda_previsaoentrega date,
    _pessoa_cliente bigint,
    _pessoaautorizado_id bigint,
    _formacobranca_id integer,
    _condicaopagamento_id integer,
    _venda_observacaocompra varchar,
    _venda_observacaofinanceiro varchar,
    _venda_observacaoromaneio varchar,
    _venda_comprador varchar,
    _pessoaendereco_id bigint,
    _venda_statusorcamento smallint,
    _venda_isfiscal smallint,
    out _id bigint
)
language plpgsql as $$
declare
    _novo_id bigint := case when coalesce(_venda_id, 0) > 0 then _venda_id
                       else nextval(pg_get_serial_sequence('venda', 'venda_id')) end;
begin
    insert into venda (
        empresa_id, venda_id, venda_tipo, venda_datahora,
        venda_orcamentovalidade, venda_previsaoentrega, pessoa_cliente, pessoaautorizado_id,
        formacobranca_id, condicaopagamento_id, venda_observacaocompra, venda_observacaofinanceiro,
        venda_observacaoromaneio, venda_comprador, pessoaendereco_id, venda_statusorcamento,
        venda_isfiscal)
    values (
        _empresa_id, _novo_id, _venda_tipo, _venda_datahora,
        _venda_orcamentovalidade, _venda_previsaoentrega, _pessoa_cliente, _pessoaautorizado_id,
        _formacobranca_id, _condicaopagamento_id, _venda_observacaocompra, _venda_observacaofinanceiro,
        _venda_observacaoromaneio, _venda_comprador, _pessoaendereco_id, _venda_statusorcamento,
        _venda_isfiscal)
    on conflict (empresa_id, venda_id) do update set
        venda_tipo = excluded.venda_tipo, venda_datahora = excluded.venda_datahora,
        venda_orcamentovalidade = excluded.venda_orcamentovalidade, venda_previsaoentrega = excluded.venda_previsaoentrega,
        pessoa_cliente = excluded.pessoa_cliente, pessoaautorizado_id = excluded.pessoaautorizado_id,
        formacobranca_id = excluded.formacobranca_id, condicaopagamento_id = excluded.condicaopagamento_id,
        venda_observacaocompra = excluded.venda_observacaocompra, venda_observacaofinanceiro = excluded.venda_observacaofinanceiro,
        venda_observacaoromaneio = excluded.venda_observacaoromaneio, venda_comprador = excluded.venda_comprador,
        pessoaendereco_id = excluded.pessoaendereco_id, venda_statusorcamento = excluded.venda_statusorcamento,
        venda_isfiscal = excluded.venda_isfiscal
    where coalesce(_venda_id, 0) > 0
    returning venda_id into strict _id;
end
$$;

-- VendaAnaliseAdoPg.cs
create or replace function sp_vendaanalise(
    _vendaanalise_id bigint,
    _empresa_id integer,
    _venda_id bigint,
    _vendaanalise_valorvendaprovisorio numeric,
    _vendaanalise_mediamargemprovisoria numeric,
    out _id bigint
)
language plpgsql as $$
declare
    _novo_id bigint := case when coalesce(_vendaanalise_id, 0) > 0 then _vendaanalise_id
                       else nextval(pg_get_serial_sequence('vendaanalise', 'vendaanalise_id')) end;
begin
    insert into vendaanalise (
        vendaanalise_id, empresa_id, venda_id, vendaanalise_valorvendaprovisorio,
        vendaanalise_mediamargemprovisoria)
    values (
        _novo_id, _empresa_id, _venda_id, _vendaanalise_valorvendaprovisorio,
        _vendaanalise_mediamargemprovisoria)
    on conflict (vendaanalise_id) do update set
        empresa_id = excluded.empresa_id, venda_id = excluded.venda_id,
        vendaanalise_valorvendaprovisorio = excluded.vendaanalise_valorvendaprovisorio, vendaanalise_mediamargemprovisoria = excluded.vendaanalise_mediamargemprovisoria
    where coalesce(_vendaanalise_id, 0) > 0
    returning vendaanalise_id into strict _id;
end
$$;

-- VendaAnaliseItemAdoPg.cs
create or replace function sp_vendaanalise_item(
    _vendaanaliseitem_id bigint,
    _vendaanalise_id bigint,
    _vendaitem_id bigint,
    _vendaanaliseitem_parcial2 numeric,
    _vendaanaliseitem_ultimacompra numeric,
    _vendaanaliseitem_custobase numeric,
    _vendaanaliseitem_ipi numeric,
    _vendaanaliseitem_icmsst numeric,
    _vendaanaliseitem_frete numeric,
    _vendaanaliseitem_outroscustos numeric,
    _vendaanaliseitem_margembruta numeric,
    _vendaanaliseitem_margemmarkup numeric,
    _vendaanaliseitem_totalunitario numeric,
    _vendaanaliseitem_tipofreteproduto smallint,
    _vendaanaliseitem_porcentagemcompra numeric,
    out _id bigint
)
language plpgsql as $$
declare
    _novo_id bigint := case when coalesce(_vendaanaliseitem_id, 0) > 0 then _vendaanaliseitem_id
                       else nextval(pg_get_serial_sequence('vendaanalise_item', 'vendaanaliseitem_id')) end;
begin
    insert into vendaanalise_item (
        vendaanaliseitem_id, vendaanalise_id, vendaitem_id, vendaanaliseitem_parcial2,
        vendaanaliseitem_ultimacompra, vendaanaliseitem_custobase, vendaanaliseitem_ipi, vendaanaliseitem_icmsst,
        vendaanaliseitem_frete, vendaanaliseitem_outroscustos, vendaanaliseitem_margembruta, vendaanaliseitem_margemmarkup,
        vendaanaliseitem_totalunitario, vendaanaliseitem_tipofreteproduto, vendaanaliseitem_porcentagemcompra)
    values (
        _novo_id, _vendaanalise_id, _vendaitem_id, _vendaanaliseitem_parcial2,
        _vendaanaliseitem_ultimacompra, _vendaanaliseitem_custobase, _vendaanaliseitem_ipi, _vendaanaliseitem_icmsst,
        _vendaanaliseitem_frete, _vendaanaliseitem_outroscustos, _vendaanaliseitem_margembruta, _vendaanaliseitem_margemmarkup,
        _vendaanaliseitem_totalunitario, _vendaanaliseitem_tipofreteproduto, _vendaanaliseitem_porcentagemcompra)
    on conflict (vendaanaliseitem_id) do update set
        vendaanalise_id = excluded.vendaanalise_id, vendaitem_id = excluded.vendaitem_id,
        vendaanaliseitem_parcial2 = excluded.vendaanaliseitem_parcial2, vendaanaliseitem_ultimacompra = excluded.vendaanaliseitem_ultimacompra,
        vendaanaliseitem_custobase = excluded.vendaanaliseitem_custobase, vendaanaliseitem_ipi = excluded.vendaanaliseitem_ipi,
        vendaanaliseitem_icmsst = excluded.vendaanaliseitem_icmsst, vendaanaliseitem_frete = excluded.vendaanaliseitem_frete,
        vendaanaliseitem_outroscustos = excluded.vendaanaliseitem_outroscustos, vendaanaliseitem_margembruta = excluded.vendaanaliseitem_margembruta,
        vendaanaliseitem_margemmarkup = excluded.vendaanaliseitem_margemmarkup, vendaanaliseitem_totalunitario = excluded.vendaanaliseitem_totalunitario,
        vendaanaliseitem_tipofreteproduto = excluded.vendaanaliseitem_tipofreteproduto, vendaanaliseitem_porcentagemcompra = excluded.vendaanaliseitem_porcentagemcompra
    where coalesce(_vendaanaliseitem_id, 0) > 0
    returning vendaanaliseitem_id into strict _id;
end
$$;

-- VendaComissionadoAdoPg.cs
create or replace function sp_vendacomissionado(
    _empresa_id integer,
    _venda_id bigint,
    _pessoa_id bigint,
    _vendacomissionado_tipo smallint,
    _vendacomissionado_comissaoaliquota numeric
)
returns void
language plpgsql as $$
begin
    insert into vendacomissionado (
        empresa_id, venda_id, pessoa_id, vendacomissionado_tipo,
        vendacomissionado_comissaoaliquota)
    values (
        _empresa_id, _venda_id, _pessoa_id, _vendacomissionado_tipo,
        _vendacomissionado_comissaoaliquota)
    on conflict (empresa_id, venda_id, pessoa_id) do update set
        vendacomissionado_tipo = excluded.vendacomissionado_tipo, vendacomissionado_comissaoaliquota = excluded.vendacomissionado_comissaoaliquota;
end
$$;

-- VendaFaturaAdoPg.cs
create or replace function sp_vendafatura(
    _vendafatura_id bigint,
    _empresa_id integer,
    _venda_id bigint,
    _vendafatura_parcela smallint,
    _formacobranca_id integer,
    _vendafatura_vencimento date,
    _vendafatura_valor numeric,
    out _id bigint
)
language plpgsql as $$
declare
    _novo_id bigint := case when coalesce(_vendafatura_id, 0) > 0 then _vendafatura_id
                       else nextval(pg_get_serial_sequence('vendafatura', 'vendafatura_id')) end;
begin
    insert into vendafatura (
        vendafatura_id, empresa_id, venda_id, vendafatura_parcela,
        formacobranca_id, vendafatura_vencimento, vendafatura_valor)
    values (
        _novo_id, _empresa_id, _venda_id, _vendafatura_parcela,
        _formacobranca_id, _vendafatura_vencimento, _vendafatura_valor)
    on conflict (vendafatura_id) do update set
        empresa_id = excluded.empresa_id, venda_id = excluded.venda_id,
        vendafatura_parcela = excluded.vendafatura_parcela, formacobranca_id = excluded.formacobranca_id,
        vendafatura_vencimento = excluded.vendafatura_vencimento, vendafatura_valor = excluded.vendafatura_valor
    where coalesce(_vendafatura_id, 0) > 0
    returning vendafatura_id into strict _id;
end
$$;

-- VendaItemAdoPg.cs
-- vendaitem_customedio is never sent: a new item takes the product's current average cost.
create or replace function sp_vendaitem(
    _vendaitem_id bigint,
    _empresa_id integer,
    _venda_id bigint,
    _produto_id bigint,
    _deposito_id integer,
    _vendaitem_lote varchar,
    _unidademedida_id integer,
    _vendaitem_quantidade numeric,
    _vendaitem_isretirada smallint,
    _vendaitem_encomenda smallint,
    _vendaitem_custocadastro numeric,
    _vendaitem_usarvalormultiplodesconto smallint,
    _vendaitem_cadastrovalorvendapadrao numeric,
    _vendaitem_cadastromultiplodescontoquantidade numeric,
    _vendaitem_cadastromultiplodescontovalorvenda numeric,
    _vendaitem_multiploembalagemcadastro numeric,
    _vendaitem_valorvendacadastro numeric,
    _vendaitem_empromocao smallint,
    _vendaitem_valorpromocao numeric,
    _vendaitem_valorvendabase numeric,
    _vendaitem_aliquotajuroscondicao numeric,
    _vendaitem_valorcomjuros numeric,
    _vendaitem_valorunitario numeric,
    _vendaitem_desconto numeric,
    _vendaitem_frete numeric,
    _vendaitem_acrescimo numeric,
    _vendaitem_total numeric,
    _vendaitem_totalunitario numeric,
    _vendaitem_produtocomissao numeric,
    _vendaitem_observacaocompra varchar,
    _vendaitem_observacaoentrega varchar,
    _vendaitem_istinta smallint,
    _vendaitem_produtobasetinta bigint,
    _vendaitem_ambiente varchar,
    out _id bigint
)
language plpgsql as $$
declare
    _novo_id bigint := case when coalesce(_vendaitem_id, 0) > 0 then _vendaitem_id
                       else nextval(pg_get_serial_sequence('vendaitem', 'vendaitem_id')) end;
begin
    insert into vendaitem (
        vendaitem_id, empresa_id, venda_id, produto_id,
        deposito_id, vendaitem_lote, unidademedida_id, vendaitem_quantidade,
        vendaitem_isretirada, vendaitem_encomenda, vendaitem_custocadastro, vendaitem_usarvalormultiplodesconto,
        vendaitem_cadastrovalorvendapadrao, vendaitem_cadastromultiplodescontoquantidade, vendaitem_cadastromultiplodescontovalorvenda, vendaitem_multiploembalagemcadastro,
        vendaitem_valorvendacadastro, vendaitem_empromocao, vendaitem_valorpromocao, vendaitem_valorvendabase,
        vendaitem_aliquotajuroscondicao, vendaitem_valorcomjuros, vendaitem_valorunitario, vendaitem_desconto,
        vendaitem_frete, vendaitem_acrescimo, vendaitem_total, vendaitem_totalunitario,
        vendaitem_produtocomissao, vendaitem_observacaocompra, vendaitem_observacaoentrega, vendaitem_istinta,
        vendaitem_produtobasetinta, vendaitem_ambiente, vendaitem_customedio)
    values (
        _novo_id, _empresa_id, _venda_id, _produto_id,
        _deposito_id, _vendaitem_lote, _unidademedida_id, _vendaitem_quantidade,
        _vendaitem_isretirada, _vendaitem_encomenda, _vendaitem_custocadastro, _vendaitem_usarvalormultiplodesconto,
        _vendaitem_cadastrovalorvendapadrao, _vendaitem_cadastromultiplodescontoquantidade, _vendaitem_cadastromultiplodescontovalorvenda, _vendaitem_multiploembalagemcadastro,
        _vendaitem_valorvendacadastro, _vendaitem_empromocao, _vendaitem_valorpromocao, _vendaitem_valorvendabase,
        _vendaitem_aliquotajuroscondicao, _vendaitem_valorcomjuros, _vendaitem_valorunitario, _vendaitem_desconto,
        _vendaitem_frete, _vendaitem_acrescimo, _vendaitem_total, _vendaitem_totalunitario,
        _vendaitem_produtocomissao, _vendaitem_observacaocompra, _vendaitem_observacaoentrega, _vendaitem_istinta,
        _vendaitem_produtobasetinta, _vendaitem_ambiente, coalesce((select produto_custo_medio from produto where produto_id = _produto_id), 0))
    on conflict (vendaitem_id) do update set
        empresa_id = excluded.empresa_id, venda_id = excluded.venda_id,
        produto_id = excluded.produto_id, deposito_id = excluded.deposito_id,
        vendaitem_lote = excluded.vendaitem_lote, unidademedida_id = excluded.unidademedida_id,
        vendaitem_quantidade = excluded.vendaitem_quantidade, vendaitem_isretirada = excluded.vendaitem_isretirada,
        vendaitem_encomenda = excluded.vendaitem_encomenda, vendaitem_custocadastro = excluded.vendaitem_custocadastro,
        vendaitem_usarvalormultiplodesconto = excluded.vendaitem_usarvalormultiplodesconto, vendaitem_cadastrovalorvendapadrao = excluded.vendaitem_cadastrovalorvendapadrao,
        vendaitem_cadastromultiplodescontoquantidade = excluded.vendaitem_cadastromultiplodescontoquantidade, vendaitem_cadastromultiplodescontovalorvenda = excluded.vendaitem_cadastromultiplodescontovalorvenda,
        vendaitem_multiploembalagemcadastro = excluded.vendaitem_multiploembalagemcadastro, vendaitem_valorvendacadastro = excluded.vendaitem_valorvendacadastro,
        vendaitem_empromocao = excluded.vendaitem_empromocao, vendaitem_valorpromocao = excluded.vendaitem_valorpromocao,
        vendaitem_valorvendabase = excluded.vendaitem_valorvendabase, vendaitem_aliquotajuroscondicao = excluded.vendaitem_aliquotajuroscondicao,
        vendaitem_valorcomjuros = excluded.vendaitem_valorcomjuros, vendaitem_valorunitario = excluded.vendaitem_valorunitario,
        vendaitem_desconto = excluded.vendaitem_desconto, vendaitem_frete = excluded.vendaitem_frete,
        vendaitem_acrescimo = excluded.vendaitem_acrescimo, vendaitem_total = excluded.vendaitem_total,
        vendaitem_totalunitario = excluded.vendaitem_totalunitario, vendaitem_produtocomissao = excluded.vendaitem_produtocomissao,
        vendaitem_observacaocompra = excluded.vendaitem_observacaocompra, vendaitem_observacaoentrega = excluded.vendaitem_observacaoentrega,
        vendaitem_istinta = excluded.vendaitem_istinta, vendaitem_produtobasetinta = excluded.vendaitem_produtobasetinta,
        vendaitem_ambiente = excluded.vendaitem_ambiente
    where coalesce(_vendaitem_id, 0) > 0
    returning vendaitem_id into strict _id;
end
$$;

-- LogAdoPg.cs
create or replace function sp_log(
    _log_id bigint,
    _empresa_id integer,
    _usuario_id integer,
    _log_datahora timestamp,
    _log_origem varchar,
    _log_operacao varchar,
    _log_codigo bigint,
    _log_codigo2 bigint,
    _log_descricao varchar,
    out _id bigint
)
language plpgsql as $$
declare
    _novo_id bigint := case when coalesce(_log_id, 0) > 0 then _log_id
                       else nextval(pg_get_serial_sequence('log', 'log_id')) end;
begin
    insert into log (
        log_id, empresa_id, usuario_id, log_datahora,
        log_origem, log_operacao, log_codigo, log_codigo2,
        log_descricao)
    values (
        _novo_id, _empresa_id, _usuario_id, _log_datahora,
        _log_origem, _log_operacao, _log_codigo, _log_codigo2,
        _log_descricao)
    on conflict (log_id) do update set
        empresa_id = excluded.empresa_id, usuario_id = excluded.usuario_id,
        log_datahora = excluded.log_datahora, log_origem = excluded.log_origem,
        log_operacao = excluded.log_operacao, log_codigo = excluded.log_codigo,
        log_codigo2 = excluded.log_codigo2, log_descricao = excluded.log_descricao
    where coalesce(_log_id, 0) > 0
    returning log_id into strict _id;
end
$$;

-- MarcaAdoPg.cs
create or replace function sp_marca(
    _marca_id integer,
    _marca_nome varchar,
    out _id integer
)
language plpgsql as $$
declare
    _novo_id bigint := case when coalesce(_marca_id, 0) > 0 then _marca_id
                       else nextval(pg_get_serial_sequence('marca', 'marca_id')) end;
begin
    insert into marca (
        marca_id, marca_nome)
    values (
        _novo_id, _marca_nome)
    on conflict (marca_id) do update set
        marca_nome = excluded.marca_nome
    where coalesce(_marca_id, 0) > 0
    returning marca_id into strict _id;
end
$$;

-- NaturezaOperacaoAdoPg.cs
create or replace function sp_naturezaoperacao(
    _naturezaoperacao_id integer,
    _naturezaoperacao_entradasaida smallint,
    _naturezaoperacao_nome varchar,
    _naturezaoperacao_ignorarentradaestoque smallint,
    out _id integer
)
language plpgsql as $$
declare
    _novo_id bigint := case when coalesce(_naturezaoperacao_id, 0) > 0 then _naturezaoperacao_id
                       else nextval(pg_get_serial_sequence('naturezaoperacao', 'naturezaoperacao_id')) end;
begin
    insert into naturezaoperacao (
        naturezaoperacao_id, naturezaoperacao_entradasaida, naturezaoperacao_nome, naturezaoperacao_ignorarentradaestoque)
    values (
        _novo_id, _naturezaoperacao_entradasaida, _naturezaoperacao_nome, _naturezaoperacao_ignorarentradaestoque)
    on conflict (naturezaoperacao_id) do update set
        naturezaoperacao_entradasaida = excluded.naturezaoperacao_entradasaida, naturezaoperacao_nome = excluded.naturezaoperacao_nome,
        naturezaoperacao_ignorarentradaestoque = excluded.naturezaoperacao_ignorarentradaestoque
    where coalesce(_naturezaoperacao_id, 0) > 0
    returning naturezaoperacao_id into strict _id;
end
$$;

-- NegociacaoAdoPg.cs
create or replace function sp_negociacao(
    _negociacao_id bigint,
    _negociacao_tipo smallint,
    _negociacao_datahora timestamp,
    _negociacao_descricao varchar,
    out _id bigint
)
language plpgsql as $$
declare
    _novo_id bigint := case when coalesce(_negociacao_id, 0) > 0 then _negociacao_id
                       else nextval(pg_get_serial_sequence('negociacao', 'negociacao_id')) end;
begin
    insert into negociacao (
        negociacao_id, negociacao_tipo, negociacao_datahora, negociacao_descricao)
    values (
        _novo_id, _negociacao_tipo, _negociacao_datahora, _negociacao_descricao)
    on conflict (negociacao_id) do update set
        negociacao_tipo = excluded.negociacao_tipo, negociacao_datahora = excluded.negociacao_datahora,
        negociacao_descricao = excluded.negociacao_descricao
    where coalesce(_negociacao_id, 0) > 0
    returning negociacao_id into strict _id;
end
$$;

-- PessoaComissaoAdoPg.CalcularSaldo: select sp_pessoacomissao_calcular(@pessoa_id, @dia).
-- Rewrites the running balance (saldo) of the person's entries from the given day on; the balance
-- of an entry is the sum of the values of all the person's entries up to it, ordered by datahora
-- then id. A null day recalculates every entry.
create or replace function sp_pessoacomissao_calcular(_pessoa_id bigint, _dia date)
returns void
language sql as $$
    with acumulado as (
        select pessoacomissao_id,
               sum(pessoacomissao_valor) over (order by pessoacomissao_datahora, pessoacomissao_id) as saldo
        from pessoacomissao
        where pessoa_id = _pessoa_id
    )
    update pessoacomissao p set pessoacomissao_saldo = a.saldo
    from acumulado a
    where p.pessoacomissao_id = a.pessoacomissao_id
      and (_dia is null or p.pessoacomissao_datahora >= _dia)
      and p.pessoacomissao_saldo is distinct from a.saldo;
$$;

-- Columns the code reads but never writes ----------------------------------------------------

-- RomaneioEntrega.Finalizacao: null while the run is open, stamped when the status becomes
-- Finalizado (RomaneioStatus.Finalizado = 9).
create or replace function tg_romaneioentrega_finalizacao() returns trigger
language plpgsql as $$
begin
    if new.romaneio_status = 9 then
        new.romaneio_finalizacao := coalesce(new.romaneio_finalizacao, current_timestamp);
    else
        new.romaneio_finalizacao := null;
    end if;
    return new;
end
$$;

create trigger romaneioentrega_finalizacao before insert or update of romaneio_status on romaneioentrega
    for each row execute function tg_romaneioentrega_finalizacao();

-- Ocorrencia.DataHoraConclusao: stamped when the status becomes Finalizado (2) or Cancelado (9),
-- cleared when it goes back to Aberto or Atendido.
create or replace function tg_ocorrencia_conclusao() returns trigger
language plpgsql as $$
begin
    if new.ocorrencia_status in (2, 9) then
        new.ocorrencia_datahoraconclusao := coalesce(new.ocorrencia_datahoraconclusao, current_timestamp);
    else
        new.ocorrencia_datahoraconclusao := null;
    end if;
    return new;
end
$$;

create trigger ocorrencia_conclusao before insert or update of ocorrencia_status on ocorrencia
    for each row execute function tg_ocorrencia_conclusao();

-- VendaItem.DataHoraUltimaEntrega: the moment the delivered quantity last grew.
create or replace function tg_vendaitem_ultimaentrega() returns trigger
language plpgsql as $$
begin
    if new.vendaitem_quantidade_entregue > old.vendaitem_quantidade_entregue then
        new.vendaitem_datahoraultimaentrega := current_timestamp;
    end if;
    return new;
end
$$;

create trigger vendaitem_ultimaentrega before update of vendaitem_quantidade_entregue on vendaitem
    for each row execute function tg_vendaitem_ultimaentrega();
