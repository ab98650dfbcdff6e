-- sp_* functions called by the A-D data classes (CommandType.StoredProcedure with named _parameters,
-- Npgsql stored procedure compat mode: select * from sp_x(...); the OUT _id column comes back to the caller).

-- AcessoAdoPg.Salvar: a new row when _acesso_id is 0, otherwise an update of that row; the id comes back in _id.
create or replace function sp_acesso(_acesso_id bigint, _acesso_datahora timestamptz, _usuario_id integer, _empresa_id integer, _acesso_nomemaquina varchar, _acesso_sistemaoperacional varchar, _acesso_iplocal varchar, _acesso_versaoapp integer, OUT _id bigint) as $$
begin
  if coalesce(_acesso_id, 0) = 0 then
    insert into acesso (acesso_datahora, usuario_id, empresa_id, acesso_nomemaquina, acesso_sistemaoperacional, acesso_iplocal, acesso_versaoapp)
    values (_acesso_datahora, _usuario_id, _empresa_id, _acesso_nomemaquina, _acesso_sistemaoperacional, _acesso_iplocal, _acesso_versaoapp)
    returning acesso_id into _id;
  else
    update acesso set
      acesso_datahora = _acesso_datahora,
      usuario_id = _usuario_id,
      empresa_id = _empresa_id,
      acesso_nomemaquina = _acesso_nomemaquina,
      acesso_sistemaoperacional = _acesso_sistemaoperacional,
      acesso_iplocal = _acesso_iplocal,
      acesso_versaoapp = _acesso_versaoapp
    where acesso_id = _acesso_id;
    _id := _acesso_id;
  end if;
end;
$$ language plpgsql;

-- AdquirenteAdoPg.Salvar: a new row when _adquirente_id is 0, otherwise an update of that row; the id comes back in _id.
create or replace function sp_adquirente(_adquirente_id integer, _empresa_id integer, _adquirente_nome varchar, _adquirente_estabelecimento varchar, _adquirente_numeromaquina varchar, _adquirente_layoutlinhainicial integer, _adquirente_layoutestabelecimento integer, _adquirente_layoutnumeromaquina integer, _adquirente_layoutensu integer, _adquirente_layouteparcela integer, _pessoa_id integer, OUT _id integer) as $$
begin
  if coalesce(_adquirente_id, 0) = 0 then
    insert into adquirente (empresa_id, adquirente_nome, adquirente_estabelecimento, adquirente_numeromaquina, adquirente_layoutlinhainicial, adquirente_layoutestabelecimento, adquirente_layoutnumeromaquina, adquirente_layoutensu, adquirente_layouteparcela, pessoa_id)
    values (_empresa_id, _adquirente_nome, _adquirente_estabelecimento, _adquirente_numeromaquina, _adquirente_layoutlinhainicial, _adquirente_layoutestabelecimento, _adquirente_layoutnumeromaquina, _adquirente_layoutensu, _adquirente_layouteparcela, _pessoa_id)
    returning adquirente_id into _id;
  else
    update adquirente set
      empresa_id = _empresa_id,
      adquirente_nome = _adquirente_nome,
      adquirente_estabelecimento = _adquirente_estabelecimento,
      adquirente_numeromaquina = _adquirente_numeromaquina,
      adquirente_layoutlinhainicial = _adquirente_layoutlinhainicial,
      adquirente_layoutestabelecimento = _adquirente_layoutestabelecimento,
      adquirente_layoutnumeromaquina = _adquirente_layoutnumeromaquina,
      adquirente_layoutensu = _adquirente_layoutensu,
      adquirente_layouteparcela = _adquirente_layouteparcela,
      pessoa_id = _pessoa_id
    where adquirente_id = _adquirente_id;
    _id := _adquirente_id;
  end if;
end;
$$ language plpgsql;

-- AdquirenteMovimentacaoAdoPg.Salvar: a new row when _adquirentemov_id is 0, otherwise an update of that row; the id comes back in _id.
create or replace function sp_adquirente_movimentacao(_adquirentemov_id bigint, _empresa_id integer, _adquirente_id integer, _adquirentemov_tipo smallint, _adquirentemov_nsutransacao varchar, _adquirentemov_parcela integer, _adquirentemov_datahora timestamptz, _adquirentemov_valor numeric, OUT _id bigint) as $$
begin
  if coalesce(_adquirentemov_id, 0) = 0 then
    insert into adquirente_movimentacao (empresa_id, adquirente_id, adquirentemov_tipo, adquirentemov_nsutransacao, adquirentemov_parcela, adquirentemov_datahora, adquirentemov_valor)
    values (_empresa_id, _adquirente_id, _adquirentemov_tipo, _adquirentemov_nsutransacao, _adquirentemov_parcela, _adquirentemov_datahora, _adquirentemov_valor)
    returning adquirentemov_id into _id;
  else
    update adquirente_movimentacao set
      empresa_id = _empresa_id,
      adquirente_id = _adquirente_id,
      adquirentemov_tipo = _adquirentemov_tipo,
      adquirentemov_nsutransacao = _adquirentemov_nsutransacao,
      adquirentemov_parcela = _adquirentemov_parcela,
      adquirentemov_datahora = _adquirentemov_datahora,
      adquirentemov_valor = _adquirentemov_valor
    where adquirentemov_id = _adquirentemov_id;
    _id := _adquirentemov_id;
  end if;
end;
$$ language plpgsql;

-- AdquirenteMovimentacaoCentroCustoAdoPg.Salvar: one row per adquirentemov_id, centrocusto_id, updated when it exists and inserted otherwise.
create or replace function sp_adquirente_movimentacao_centrocusto(_adquirentemov_id bigint, _centrocusto_id integer, _adquirentemovcentrocusto_porcentagem numeric) returns void as $$
begin
  update adquirente_movimentacao_centrocusto set
    adquirentemovcentrocusto_porcentagem = _adquirentemovcentrocusto_porcentagem
  where adquirentemov_id = _adquirentemov_id and centrocusto_id = _centrocusto_id;
  if not found then
    insert into adquirente_movimentacao_centrocusto (adquirentemov_id, centrocusto_id, adquirentemovcentrocusto_porcentagem)
    values (_adquirentemov_id, _centrocusto_id, _adquirentemovcentrocusto_porcentagem);
  end if;
end;
$$ language plpgsql;

-- AmostraAdoPg.Salvar: a new row when _amostra_id is 0, otherwise an update of that row; the id comes back in _id.
create or replace function sp_amostra(_amostra_id bigint, _empresa_id integer, _pessoa_id bigint, _usuario_id integer, _amostra_numeronota varchar, _amostra_dataentrada timestamptz, _amostra_datahora timestamptz, _amostra_status smallint, _amostra_observacao varchar, OUT _id bigint) as $$
begin
  if coalesce(_amostra_id, 0) = 0 then
    insert into amostra (empresa_id, pessoa_id, usuario_id, amostra_numeronota, amostra_dataentrada, amostra_datahora, amostra_status, amostra_observacao)
    values (_empresa_id, _pessoa_id, _usuario_id, _amostra_numeronota, _amostra_dataentrada, _amostra_datahora, _amostra_status, _amostra_observacao)
    returning amostra_id into _id;
  else
    update amostra set
      empresa_id = _empresa_id,
      pessoa_id = _pessoa_id,
      usuario_id = _usuario_id,
      amostra_numeronota = _amostra_numeronota,
      amostra_dataentrada = _amostra_dataentrada,
      amostra_datahora = _amostra_datahora,
      amostra_status = _amostra_status,
      amostra_observacao = _amostra_observacao
    where amostra_id = _amostra_id;
    _id := _amostra_id;
  end if;
end;
$$ language plpgsql;

-- AmostraItemAdoPg.Salvar: a new row when _amostraitem_id is 0, otherwise an update of that row; the id comes back in _id.
create or replace function sp_amostraitem(_amostraitem_id bigint, _amostra_id bigint, _produto_id bigint, _amostraitem_valorunitario numeric, _amostraitem_observacao varchar, OUT _id bigint) as $$
begin
  if coalesce(_amostraitem_id, 0) = 0 then
    insert into amostraitem (amostra_id, produto_id, amostraitem_valorunitario, amostraitem_observacao)
    values (_amostra_id, _produto_id, _amostraitem_valorunitario, _amostraitem_observacao)
    returning amostraitem_id into _id;
  else
    update amostraitem set
      amostra_id = _amostra_id,
      produto_id = _produto_id,
      amostraitem_valorunitario = _amostraitem_valorunitario,
      amostraitem_observacao = _amostraitem_observacao
    where amostraitem_id = _amostraitem_id;
    _id := _amostraitem_id;
  end if;
end;
$$ language plpgsql;

-- AmostraItemLocalizacaoAdoPg.Salvar: a new row when _amostraitemlocalizacao_id is 0, otherwise an update of that row; the id comes back in _id.
create or replace function sp_amostraitem_localizacao(_amostraitemlocalizacao_id bigint, _amostraitemlocalizacao_uuid uuid, _amostraitem_id bigint, _empresa_id integer, _usuario_id integer, _amostraitemlocalizacao_datahora timestamptz, _amostraitemlocalizacao_isatual smallint, _amostraitemlocalizacao_observacao varchar, OUT _id bigint) as $$
begin
  if coalesce(_amostraitemlocalizacao_id, 0) = 0 then
    insert into amostraitem_localizacao (amostraitemlocalizacao_uuid, amostraitem_id, empresa_id, usuario_id, amostraitemlocalizacao_datahora, amostraitemlocalizacao_isatual, amostraitemlocalizacao_observacao)
    values (_amostraitemlocalizacao_uuid, _amostraitem_id, _empresa_id, _usuario_id, _amostraitemlocalizacao_datahora, _amostraitemlocalizacao_isatual, _amostraitemlocalizacao_observacao)
    returning amostraitemlocalizacao_id into _id;
  else
    update amostraitem_localizacao set
      amostraitemlocalizacao_uuid = _amostraitemlocalizacao_uuid,
      amostraitem_id = _amostraitem_id,
      empresa_id = _empresa_id,
      usuario_id = _usuario_id,
      amostraitemlocalizacao_datahora = _amostraitemlocalizacao_datahora,
      amostraitemlocalizacao_isatual = _amostraitemlocalizacao_isatual,
      amostraitemlocalizacao_observacao = _amostraitemlocalizacao_observacao
    where amostraitemlocalizacao_id = _amostraitemlocalizacao_id;
    _id := _amostraitemlocalizacao_id;
  end if;
end;
$$ language plpgsql;

-- BonificacaoAdoPg.Salvar: a new row when _bonificacao_id is 0, otherwise an update of that row; the id comes back in _id.
create or replace function sp_bonificacao(_bonificacao_id bigint, _empresa_id integer, _pessoa_id bigint, _bonificacao_datahora timestamp, _bonificacao_observacao varchar, _bonificacao_isemitido integer, _bonificacao_status integer, OUT _id bigint) as $$
begin
  if coalesce(_bonificacao_id, 0) = 0 then
    insert into bonificacao (empresa_id, pessoa_id, bonificacao_datahora, bonificacao_observacao, bonificacao_isemitido, bonificacao_status)
    values (_empresa_id, _pessoa_id, _bonificacao_datahora, _bonificacao_observacao, _bonificacao_isemitido, _bonificacao_status)
    returning bonificacao_id into _id;
  else
    update bonificacao set
      empresa_id = _empresa_id,
      pessoa_id = _pessoa_id,
      bonificacao_datahora = _bonificacao_datahora,
      bonificacao_observacao = _bonificacao_observacao,
      bonificacao_isemitido = _bonificacao_isemitido,
      bonificacao_status = _bonificacao_status
    where bonificacao_id = _bonificacao_id;
    _id := _bonificacao_id;
  end if;
end;
$$ language plpgsql;

-- BonificacaoItemAdoPg.Salvar: a new row when _bonificacaoitem_id is 0, otherwise an update of that row; the id comes back in _id.
create or replace function sp_bonificacao_item(_bonificacaoitem_id bigint, _bonificacao_id bigint, _produto_id bigint, _deposito_id integer, _bonificacaoitem_lote varchar, _bonificacaoitem_quantidade numeric, _bonificacaoitem_valorunitario numeric, OUT _id bigint) as $$
begin
  if coalesce(_bonificacaoitem_id, 0) = 0 then
    insert into bonificacao_item (bonificacao_id, produto_id, deposito_id, bonificacaoitem_lote, bonificacaoitem_quantidade, bonificacaoitem_valorunitario)
    values (_bonificacao_id, _produto_id, _deposito_id, _bonificacaoitem_lote, _bonificacaoitem_quantidade, _bonificacaoitem_valorunitario)
    returning bonificacaoitem_id into _id;
  else
    update bonificacao_item set
      bonificacao_id = _bonificacao_id,
      produto_id = _produto_id,
      deposito_id = _deposito_id,
      bonificacaoitem_lote = _bonificacaoitem_lote,
      bonificacaoitem_quantidade = _bonificacaoitem_quantidade,
      bonificacaoitem_valorunitario = _bonificacaoitem_valorunitario
    where bonificacaoitem_id = _bonificacaoitem_id;
    _id := _bonificacaoitem_id;
  end if;
end;
$$ language plpgsql;

-- CentroCustoAdoPg.Salvar: a new row when _centrocusto_id is 0, otherwise an update of that row; the id comes back in _id.
create or replace function sp_centrocusto(_centrocusto_id integer, _centrocusto_nome varchar, OUT _id integer) as $$
begin
  if coalesce(_centrocusto_id, 0) = 0 then
    insert into centrocusto (centrocusto_nome)
    values (_centrocusto_nome)
    returning centrocusto_id into _id;
  else
    update centrocusto set
      centrocusto_nome = _centrocusto_nome
    where centrocusto_id = _centrocusto_id;
    _id := _centrocusto_id;
  end if;
end;
$$ language plpgsql;

-- ChequeAdoPg.Salvar: a new row when _cheque_id is 0, otherwise an update of that row; the id comes back in _id.
create or replace function sp_cheque(_cheque_id bigint, _empresa_id integer, _conta_localizacao integer, _pessoa_id bigint, _cheque_lancamento timestamptz, _cheque_datacheque date, _cheque_vencimento date, _cheque_isfiscal smallint, _planoconta_id integer, _cheque_valor numeric, _cheque_banconumero varchar, _cheque_agencia varchar, _cheque_numeroconta varchar, _cheque_titularnome varchar, _cheque_titularcpfcnpj varchar, _cheque_numero varchar, _cheque_observacao varchar, OUT _id bigint) as $$
begin
  if coalesce(_cheque_id, 0) = 0 then
    insert into cheque (empresa_id, conta_localizacao, pessoa_id, cheque_lancamento, cheque_datacheque, cheque_vencimento, cheque_isfiscal, planoconta_id, cheque_valor, cheque_banconumero, cheque_agencia, cheque_numeroconta, cheque_titularnome, cheque_titularcpfcnpj, cheque_numero, cheque_observacao)
    values (_empresa_id, _conta_localizacao, _pessoa_id, _cheque_lancamento, _cheque_datacheque, _cheque_vencimento, _cheque_isfiscal, _planoconta_id, _cheque_valor, _cheque_banconumero, _cheque_agencia, _cheque_numeroconta, _cheque_titularnome, _cheque_titularcpfcnpj, _cheque_numero, _cheque_observacao)
    returning cheque_id into _id;
  else
    update cheque set
      empresa_id = _empresa_id,
      conta_localizacao = _conta_localizacao,
      pessoa_id = _pessoa_id,
      cheque_lancamento = _cheque_lancamento,
      cheque_datacheque = _cheque_datacheque,
      cheque_vencimento = _cheque_vencimento,
      cheque_isfiscal = _cheque_isfiscal,
      planoconta_id = _planoconta_id,
      cheque_valor = _cheque_valor,
      cheque_banconumero = _cheque_banconumero,
      cheque_agencia = _cheque_agencia,
      cheque_numeroconta = _cheque_numeroconta,
      cheque_titularnome = _cheque_titularnome,
      cheque_titularcpfcnpj = _cheque_titularcpfcnpj,
      cheque_numero = _cheque_numero,
      cheque_observacao = _cheque_observacao
    where cheque_id = _cheque_id;
    _id := _cheque_id;
  end if;
end;
$$ language plpgsql;

-- ChequeCentroCustoAdoPg.Salvar: one row per cheque_id, centrocusto_id, updated when it exists and inserted otherwise.
create or replace function sp_cheque_centrocusto(_cheque_id bigint, _centrocusto_id integer, _chequecentrocusto_porcentagem numeric) returns void as $$
begin
  update cheque_centrocusto set
    chequecentrocusto_porcentagem = _chequecentrocusto_porcentagem
  where cheque_id = _cheque_id and centrocusto_id = _centrocusto_id;
  if not found then
    insert into cheque_centrocusto (cheque_id, centrocusto_id, chequecentrocusto_porcentagem)
    values (_cheque_id, _centrocusto_id, _chequecentrocusto_porcentagem);
  end if;
end;
$$ language plpgsql;

-- CidadeAdoPg.Salvar: a new row when _cidade_id is 0, otherwise an update of that row; the id comes back in _id.
create or replace function sp_cidade(_cidade_id integer, _cidade_nome varchar, _cidade_uf varchar, _cidade_ibge bigint, OUT _id integer) as $$
begin
  if coalesce(_cidade_id, 0) = 0 then
    insert into cidade (cidade_nome, cidade_uf, cidade_ibge)
    values (_cidade_nome, _cidade_uf, _cidade_ibge)
    returning cidade_id into _id;
  else
    update cidade set
      cidade_nome = _cidade_nome,
      cidade_uf = _cidade_uf,
      cidade_ibge = _cidade_ibge
    where cidade_id = _cidade_id;
    _id := _cidade_id;
  end if;
end;
$$ language plpgsql;

-- CompraPedidoAdoPg.Salvar: a new row when _comprapedido_id is 0 (numbered per company), otherwise an update of that row; the id comes back in _id.
create or replace function sp_compra_pedido(_empresa_id integer, _comprapedido_id bigint, _pessoa_id bigint, _comprapedido_datahora timestamptz, _comprapedido_previsao date, _comprapedido_observacao varchar, OUT _id integer) as $$
begin
  if coalesce(_comprapedido_id, 0) = 0 then
    insert into compra_pedido (comprapedido_id, empresa_id, pessoa_id, comprapedido_datahora, comprapedido_previsao, comprapedido_observacao)
    values ((select coalesce(max(comprapedido_id), 0) + 1 from compra_pedido where empresa_id = _empresa_id), _empresa_id, _pessoa_id, _comprapedido_datahora, _comprapedido_previsao, _comprapedido_observacao)
    returning comprapedido_id into _id;
  else
    update compra_pedido set
      empresa_id = _empresa_id,
      pessoa_id = _pessoa_id,
      comprapedido_datahora = _comprapedido_datahora,
      comprapedido_previsao = _comprapedido_previsao,
      comprapedido_observacao = _comprapedido_observacao
    where comprapedido_id = _comprapedido_id and empresa_id = _empresa_id;
    _id := _comprapedido_id;
  end if;
end;
$$ language plpgsql;

-- CompraPedidoFaturaAdoPg.Salvar: a new row when _comprapedidofatura_id is 0, otherwise an update of that row; the id comes back in _id.
create or replace function sp_compra_pedidofatura(_comprapedidofatura_id bigint, _empresa_id integer, _comprapedido_id bigint, _comprapedidofatura_documento varchar, _comprapedidofatura_vencimento date, _comprapedidofatura_valor numeric, OUT _id bigint) as $$
begin
  if coalesce(_comprapedidofatura_id, 0) = 0 then
    insert into compra_pedidofatura (empresa_id, comprapedido_id, comprapedidofatura_documento, comprapedidofatura_vencimento, comprapedidofatura_valor)
    values (_empresa_id, _comprapedido_id, _comprapedidofatura_documento, _comprapedidofatura_vencimento, _comprapedidofatura_valor)
    returning comprapedidofatura_id into _id;
  else
    update compra_pedidofatura set
      empresa_id = _empresa_id,
      comprapedido_id = _comprapedido_id,
      comprapedidofatura_documento = _comprapedidofatura_documento,
      comprapedidofatura_vencimento = _comprapedidofatura_vencimento,
      comprapedidofatura_valor = _comprapedidofatura_valor
    where comprapedidofatura_id = _comprapedidofatura_id;
    _id := _comprapedidofatura_id;
  end if;
end;
$$ language plpgsql;

-- CompraPedidoItemAdoPg.Salvar: a new row when _comprapedidoitem_id is 0, otherwise an update of that row; the id comes back in _id.
create or replace function sp_compra_pedidoitem(_comprapedidoitem_id bigint, _empresa_id integer, _comprapedido_id bigint, _produto_id bigint, _vendaitem_id bigint, _ocorrencia_id bigint, _comprapedidoitem_observacao varchar, _unidademedida_id integer, _comprapedidoitem_conversaounidade numeric, _comprapedidoitem_quantidade numeric, _comprapedidoitem_valorunitario numeric, _comprapedidoitem_valorunitario2 numeric, _comprapedidoitem_desconto numeric, _comprapedidoitem_adicionais numeric, _comprapedidoitem_frete numeric, _comprapedidoitem_icmsst numeric, _comprapedidoitem_ipi numeric, OUT _id bigint) as $$
begin
  if coalesce(_comprapedidoitem_id, 0) = 0 then
    insert into compra_pedidoitem (empresa_id, comprapedido_id, produto_id, vendaitem_id, ocorrencia_id, comprapedidoitem_observacao, unidademedida_id, comprapedidoitem_conversaounidade, comprapedidoitem_quantidade, comprapedidoitem_valorunitario, comprapedidoitem_valorunitario2, comprapedidoitem_desconto, comprapedidoitem_adicionais, comprapedidoitem_frete, comprapedidoitem_icmsst, comprapedidoitem_ipi)
    values (_empresa_id, _comprapedido_id, _produto_id, _vendaitem_id, _ocorrencia_id, _comprapedidoitem_observacao, _unidademedida_id, _comprapedidoitem_conversaounidade, _comprapedidoitem_quantidade, _comprapedidoitem_valorunitario, _comprapedidoitem_valorunitario2, _comprapedidoitem_desconto, _comprapedidoitem_adicionais, _comprapedidoitem_frete, _comprapedidoitem_icmsst, _comprapedidoitem_ipi)
    returning comprapedidoitem_id into _id;
  else
    update compra_pedidoitem set
      empresa_id = _empresa_id,
      comprapedido_id = _comprapedido_id,
      produto_id = _produto_id,
      vendaitem_id = _vendaitem_id,
      ocorrencia_id = _ocorrencia_id,
      comprapedidoitem_observacao = _comprapedidoitem_observacao,
      unidademedida_id = _unidademedida_id,
      comprapedidoitem_conversaounidade = _comprapedidoitem_conversaounidade,
      comprapedidoitem_quantidade = _comprapedidoitem_quantidade,
      comprapedidoitem_valorunitario = _comprapedidoitem_valorunitario,
      comprapedidoitem_valorunitario2 = _comprapedidoitem_valorunitario2,
      comprapedidoitem_desconto = _comprapedidoitem_desconto,
      comprapedidoitem_adicionais = _comprapedidoitem_adicionais,
      comprapedidoitem_frete = _comprapedidoitem_frete,
      comprapedidoitem_icmsst = _comprapedidoitem_icmsst,
      comprapedidoitem_ipi = _comprapedidoitem_ipi
    where comprapedidoitem_id = _comprapedidoitem_id;
    _id := _comprapedidoitem_id;
  end if;
end;
$$ language plpgsql;

-- CondicaoPagamentoAdoPg.Salvar: a new row when _condicaopagamento_id is 0, otherwise an update of that row; the id comes back in _id.
create or replace function sp_condicaopagamento(_condicaopagamento_id integer, _condicaopagamento_nome varchar, _condicaopagamento_status smallint, _condicaopagamento_parcelas varchar, _condicaopagamento_juros numeric, _condicaopagamento_venda smallint, _condicaopagamento_permitepromocao smallint, OUT _id integer) as $$
begin
  if coalesce(_condicaopagamento_id, 0) = 0 then
    insert into condicaopagamento (condicaopagamento_nome, condicaopagamento_status, condicaopagamento_parcelas, condicaopagamento_juros, condicaopagamento_venda, condicaopagamento_permitepromocao)
    values (_condicaopagamento_nome, _condicaopagamento_status, _condicaopagamento_parcelas, _condicaopagamento_juros, _condicaopagamento_venda, _condicaopagamento_permitepromocao)
    returning condicaopagamento_id into _id;
  else
    update condicaopagamento set
      condicaopagamento_nome = _condicaopagamento_nome,
      condicaopagamento_status = _condicaopagamento_status,
      condicaopagamento_parcelas = _condicaopagamento_parcelas,
      condicaopagamento_juros = _condicaopagamento_juros,
      condicaopagamento_venda = _condicaopagamento_venda,
      condicaopagamento_permitepromocao = _condicaopagamento_permitepromocao
    where condicaopagamento_id = _condicaopagamento_id;
    _id := _condicaopagamento_id;
  end if;
end;
$$ language plpgsql;

-- ConfiguracaoAdoPg.Salvar: one row per configuracao_chave, updated when it exists and inserted otherwise.
create or replace function sp_configuracao(_configuracao_chave varchar, _configuracao_valor varchar) returns void as $$
begin
  update configuracao set
    configuracao_valor = _configuracao_valor
  where configuracao_chave = _configuracao_chave;
  if not found then
    insert into configuracao (configuracao_chave, configuracao_valor)
    values (_configuracao_chave, _configuracao_valor);
  end if;
end;
$$ language plpgsql;

-- ConhecimentoTransporteAdoPg.Salvar: a new row when _conhecimento_id is 0, otherwise an update of that row; the id comes back in _id.
create or replace function sp_conhecimento_transporte(_conhecimento_id bigint, _empresa_id integer, _pessoa_emitente bigint, _conhecimento_serie varchar, _conhecimento_numero varchar, _conhecimento_chaveacesso varchar, _conhecimento_datadocumento date, _conhecimento_dataservico date, _conhecimento_indicadorfrete smallint, _conhecimento_cfop integer, _conhecimento_valorservico numeric, _conhecimento_desconto numeric, _conhecimento_valordocumento numeric, _conhecimento_icms_cst varchar, _conhecimento_icms_reducao numeric, _conhecimento_icms_basecalculo numeric, _conhecimento_icms_aliquota numeric, _conhecimento_icms_valor numeric, _conhecimento_cidadeorigem integer, _conhecimento_cidadedestino integer, OUT _id bigint) as $$
begin
  if coalesce(_conhecimento_id, 0) = 0 then
    insert into conhecimento_transporte (empresa_id, pessoa_emitente, conhecimento_serie, conhecimento_numero, conhecimento_chaveacesso, conhecimento_datadocumento, conhecimento_dataservico, conhecimento_indicadorfrete, conhecimento_cfop, conhecimento_valorservico, conhecimento_desconto, conhecimento_valordocumento, conhecimento_icms_cst, conhecimento_icms_reducao, conhecimento_icms_basecalculo, conhecimento_icms_aliquota, conhecimento_icms_valor, conhecimento_cidadeorigem, conhecimento_cidadedestino)
    values (_empresa_id, _pessoa_emitente, _conhecimento_serie, _conhecimento_numero, _conhecimento_chaveacesso, _conhecimento_datadocumento, _conhecimento_dataservico, _conhecimento_indicadorfrete, _conhecimento_cfop, _conhecimento_valorservico, _conhecimento_desconto, _conhecimento_valordocumento, _conhecimento_icms_cst, _conhecimento_icms_reducao, _conhecimento_icms_basecalculo, _conhecimento_icms_aliquota, _conhecimento_icms_valor, _conhecimento_cidadeorigem, _conhecimento_cidadedestino)
    returning conhecimento_id into _id;
  else
    update conhecimento_transporte set
      empresa_id = _empresa_id,
      pessoa_emitente = _pessoa_emitente,
      conhecimento_serie = _conhecimento_serie,
      conhecimento_numero = _conhecimento_numero,
      conhecimento_chaveacesso = _conhecimento_chaveacesso,
      conhecimento_datadocumento = _conhecimento_datadocumento,
      conhecimento_dataservico = _conhecimento_dataservico,
      conhecimento_indicadorfrete = _conhecimento_indicadorfrete,
      conhecimento_cfop = _conhecimento_cfop,
      conhecimento_valorservico = _conhecimento_valorservico,
      conhecimento_desconto = _conhecimento_desconto,
      conhecimento_valordocumento = _conhecimento_valordocumento,
      conhecimento_icms_cst = _conhecimento_icms_cst,
      conhecimento_icms_reducao = _conhecimento_icms_reducao,
      conhecimento_icms_basecalculo = _conhecimento_icms_basecalculo,
      conhecimento_icms_aliquota = _conhecimento_icms_aliquota,
      conhecimento_icms_valor = _conhecimento_icms_valor,
      conhecimento_cidadeorigem = _conhecimento_cidadeorigem,
      conhecimento_cidadedestino = _conhecimento_cidadedestino
    where conhecimento_id = _conhecimento_id;
    _id := _conhecimento_id;
  end if;
end;
$$ language plpgsql;

-- ConhecimentoTransporteFaturaAdoPg.Salvar: one row per conhecimento_id, fatura_id, updated when it exists and inserted otherwise.
create or replace function sp_conhecimento_transporte_fatura(_conhecimento_id bigint, _fatura_id bigint) returns void as $$
begin
  if not exists (select 1 from conhecimento_transporte_fatura where conhecimento_id = _conhecimento_id and fatura_id = _fatura_id) then
    insert into conhecimento_transporte_fatura (conhecimento_id, fatura_id)
    values (_conhecimento_id, _fatura_id);
  end if;
end;
$$ language plpgsql;

-- ContaAdoPg.Salvar: a new row when _conta_id is 0, otherwise an update of that row; the id comes back in _id.
create or replace function sp_conta(_conta_id integer, _empresa_id integer, _conta_nome varchar, _conta_tipo smallint, _conta_status smallint, _conta_banconumero integer, _conta_banconome varchar, _conta_agencianumero varchar, _conta_agenciadigito varchar, _conta_contanumero varchar, _conta_contadigito varchar, _conta_titularcnpj varchar, _conta_titularnome varchar, _conta_titularlogradouro varchar, _conta_titularnumero varchar, _conta_titularcomplemento varchar, _conta_titularcep varchar, _conta_titularbairro varchar, _conta_titularcidade integer, _conta_layoutboleto smallint, _conta_boletoemissor smallint, _conta_diasprotesto integer, _conta_carteira varchar, _conta_variacao varchar, _conta_convenio varchar, _conta_cedente varchar, _conta_cedentedigito varchar, _conta_multa numeric, _conta_mora numeric, _conta_codigotransmissao varchar, _conta_codigooperacao varchar, _conta_instrucao varchar, _conta_sequencial integer, _conta_mostrarcomprovanteentregaboleto smallint, _conta_mostrarinstrucoesimpressao smallint, _conta_formaemissaoboleto smallint, _conta_api_username varchar, _conta_api_password varchar, _conta_api_clienteid varchar, _conta_api_clientsecret varchar, _conta_api_apikey varchar, _conta_api_ambiente smallint, _conta_diasnegativacao smallint, OUT _id integer) as $$
begin
  if coalesce(_conta_id, 0) = 0 then
    insert into conta (empresa_id, conta_nome, conta_tipo, conta_status, conta_banconumero, conta_banconome, conta_agencianumero, conta_agenciadigito, conta_contanumero, conta_contadigito, conta_titularcnpj, conta_titularnome, conta_titularlogradouro, conta_titularnumero, conta_titularcomplemento, conta_titularcep, conta_titularbairro, conta_titularcidade, conta_layoutboleto, conta_boletoemissor, conta_diasprotesto, conta_carteira, conta_variacao, conta_convenio, conta_cedente, conta_cedentedigito, conta_multa, conta_mora, conta_codigotransmissao, conta_codigooperacao, conta_instrucao, conta_sequencial, conta_mostrarcomprovanteentregaboleto, conta_mostrarinstrucoesimpressao, conta_formaemissaoboleto, conta_api_username, conta_api_password, conta_api_clienteid, conta_api_clientsecret, conta_api_apikey, conta_api_ambiente, conta_diasnegativacao)
    values (_empresa_id, _conta_nome, _conta_tipo, _conta_status, _conta_banconumero, _conta_banconome, _conta_agencianumero, _conta_agenciadigito, _conta_contanumero, _conta_contadigito, _conta_titularcnpj, _conta_titularnome, _conta_titularlogradouro, _conta_titularnumero, _conta_titularcomplemento, _conta_titularcep, _conta_titularbairro, _conta_titularcidade, _conta_layoutboleto, _conta_boletoemissor, _conta_diasprotesto, _conta_carteira, _conta_variacao, _conta_convenio, _conta_cedente, _conta_cedentedigito, _conta_multa, _conta_mora, _conta_codigotransmissao, _conta_codigooperacao, _conta_instrucao, _conta_sequencial, _conta_mostrarcomprovanteentregaboleto, _conta_mostrarinstrucoesimpressao, _conta_formaemissaoboleto, _conta_api_username, _conta_api_password, _conta_api_clienteid, _conta_api_clientsecret, _conta_api_apikey, _conta_api_ambiente, _conta_diasnegativacao)
    returning conta_id into _id;
  else
    update conta set
      empresa_id = _empresa_id,
      conta_nome = _conta_nome,
      conta_tipo = _conta_tipo,
      conta_status = _conta_status,
      conta_banconumero = _conta_banconumero,
      conta_banconome = _conta_banconome,
      conta_agencianumero = _conta_agencianumero,
      conta_agenciadigito = _conta_agenciadigito,
      conta_contanumero = _conta_contanumero,
      conta_contadigito = _conta_contadigito,
      conta_titularcnpj = _conta_titularcnpj,
      conta_titularnome = _conta_titularnome,
      conta_titularlogradouro = _conta_titularlogradouro,
      conta_titularnumero = _conta_titularnumero,
      conta_titularcomplemento = _conta_titularcomplemento,
      conta_titularcep = _conta_titularcep,
      conta_titularbairro = _conta_titularbairro,
      conta_titularcidade = _conta_titularcidade,
      conta_layoutboleto = _conta_layoutboleto,
      conta_boletoemissor = _conta_boletoemissor,
      conta_diasprotesto = _conta_diasprotesto,
      conta_carteira = _conta_carteira,
      conta_variacao = _conta_variacao,
      conta_convenio = _conta_convenio,
      conta_cedente = _conta_cedente,
      conta_cedentedigito = _conta_cedentedigito,
      conta_multa = _conta_multa,
      conta_mora = _conta_mora,
      conta_codigotransmissao = _conta_codigotransmissao,
      conta_codigooperacao = _conta_codigooperacao,
      conta_instrucao = _conta_instrucao,
      conta_sequencial = _conta_sequencial,
      conta_mostrarcomprovanteentregaboleto = _conta_mostrarcomprovanteentregaboleto,
      conta_mostrarinstrucoesimpressao = _conta_mostrarinstrucoesimpressao,
      conta_formaemissaoboleto = _conta_formaemissaoboleto,
      conta_api_username = _conta_api_username,
      conta_api_password = _conta_api_password,
      conta_api_clienteid = _conta_api_clienteid,
      conta_api_clientsecret = _conta_api_clientsecret,
      conta_api_apikey = _conta_api_apikey,
      conta_api_ambiente = _conta_api_ambiente,
      conta_diasnegativacao = _conta_diasnegativacao
    where conta_id = _conta_id;
    _id := _conta_id;
  end if;
end;
$$ language plpgsql;

-- ContaFechamentoAdoPg.Salvar: a new row when _contafechamento_id is 0, otherwise an update of that row; the id comes back in _id.
create or replace function sp_conta_fechamento(_contafechamento_id bigint, _conta_id integer, _contafechamento_datahora timestamptz, _contafechamento_saldoa numeric, _contafechamento_saldob numeric, OUT _id bigint) as $$
begin
  if coalesce(_contafechamento_id, 0) = 0 then
    insert into conta_fechamento (conta_id, contafechamento_datahora, contafechamento_saldoa, contafechamento_saldob)
    values (_conta_id, _contafechamento_datahora, _contafechamento_saldoa, _contafechamento_saldob)
    returning contafechamento_id into _id;
  else
    update conta_fechamento set
      conta_id = _conta_id,
      contafechamento_datahora = _contafechamento_datahora,
      contafechamento_saldoa = _contafechamento_saldoa,
      contafechamento_saldob = _contafechamento_saldob
    where contafechamento_id = _contafechamento_id;
    _id := _contafechamento_id;
  end if;
end;
$$ language plpgsql;

-- ContaMovimentacaoAdoPg.Salvar: a new row when _contamov_id is 0, otherwise an update of that row; the id comes back in _id.
create or replace function sp_conta_movimentacao(_contamov_id bigint, _conta_id integer, _empresa_id integer, _contamov_isfiscal smallint, _contamov_inclusao timestamptz, _contamov_datahora timestamp, _planoconta_id integer, _contamov_documento varchar, _contamov_observacao varchar, _contamov_valor numeric, _contamov_tipo smallint, OUT _id bigint) as $$
begin
  if coalesce(_contamov_id, 0) = 0 then
    insert into conta_movimentacao (conta_id, empresa_id, contamov_isfiscal, contamov_inclusao, contamov_datahora, planoconta_id, contamov_documento, contamov_observacao, contamov_valor, contamov_tipo)
    values (_conta_id, _empresa_id, _contamov_isfiscal, _contamov_inclusao, _contamov_datahora, _planoconta_id, _contamov_documento, _contamov_observacao, _contamov_valor, _contamov_tipo)
    returning contamov_id into _id;
  else
    update conta_movimentacao set
      conta_id = _conta_id,
      empresa_id = _empresa_id,
      contamov_isfiscal = _contamov_isfiscal,
      contamov_inclusao = _contamov_inclusao,
      contamov_datahora = _contamov_datahora,
      planoconta_id = _planoconta_id,
      contamov_documento = _contamov_documento,
      contamov_observacao = _contamov_observacao,
      contamov_valor = _contamov_valor,
      contamov_tipo = _contamov_tipo
    where contamov_id = _contamov_id;
    _id := _contamov_id;
  end if;
end;
$$ language plpgsql;

-- ContaMovimentacaoCentroCustoAdoPg.Salvar: one row per contamov_id, centrocusto_id, updated when it exists and inserted otherwise.
create or replace function sp_conta_movimentacao_centrocusto(_contamov_id bigint, _centrocusto_id integer, _contamovcentrocusto_porcentagem numeric) returns void as $$
begin
  update conta_movimentacao_centrocusto set
    contamovcentrocusto_porcentagem = _contamovcentrocusto_porcentagem
  where contamov_id = _contamov_id and centrocusto_id = _centrocusto_id;
  if not found then
    insert into conta_movimentacao_centrocusto (contamov_id, centrocusto_id, contamovcentrocusto_porcentagem)
    values (_contamov_id, _centrocusto_id, _contamovcentrocusto_porcentagem);
  end if;
end;
$$ language plpgsql;

-- ContaPermissaoAdoPg.Salvar: one row per conta_id, usuario_id, updated when it exists and inserted otherwise.
create or replace function sp_conta_permissao(_conta_id integer, _usuario_id integer, _contapermissao_listar smallint, _contapermissao_cadastrar smallint, _contapermissao_alterar smallint, _contapermissao_excluir smallint, _contapermissao_transferirvalor smallint, _contapermissao_transferircheque smallint, _contapermissao_conciliar smallint, _contapermissao_gerarboletoapi smallint, _contapermissao_consultarboletoapi smallint, _contapermissao_alterarboletoapi smallint) returns void as $$
begin
  update conta_permissao set
    contapermissao_listar = _contapermissao_listar,
    contapermissao_cadastrar = _contapermissao_cadastrar,
    contapermissao_alterar = _contapermissao_alterar,
    contapermissao_excluir = _contapermissao_excluir,
    contapermissao_transferirvalor = _contapermissao_transferirvalor,
    contapermissao_transferircheque = _contapermissao_transferircheque,
    contapermissao_conciliar = _contapermissao_conciliar,
    contapermissao_gerarboletoapi = _contapermissao_gerarboletoapi,
    contapermissao_consultarboletoapi = _contapermissao_consultarboletoapi,
    contapermissao_alterarboletoapi = _contapermissao_alterarboletoapi
  where conta_id = _conta_id and usuario_id = _usuario_id;
  if not found then
    insert into conta_permissao (conta_id, usuario_id, contapermissao_listar, contapermissao_cadastrar, contapermissao_alterar, contapermissao_excluir, contapermissao_transferirvalor, contapermissao_transferircheque, contapermissao_conciliar, contapermissao_gerarboletoapi, contapermissao_consultarboletoapi, contapermissao_alterarboletoapi)
    values (_conta_id, _usuario_id, _contapermissao_listar, _contapermissao_cadastrar, _contapermissao_alterar, _contapermissao_excluir, _contapermissao_transferirvalor, _contapermissao_transferircheque, _contapermissao_conciliar, _contapermissao_gerarboletoapi, _contapermissao_consultarboletoapi, _contapermissao_alterarboletoapi);
  end if;
end;
$$ language plpgsql;

-- ContaRemessaAdoPg.Salvar: a new row when _contaremessa_id is 0, otherwise an update of that row; the id comes back in _id.
create or replace function sp_conta_remessa(_contaremessa_id integer, _conta_id integer, _contaremessa_sequencia integer, _contaremessa_datahora timestamptz, _contaremessa_arquivo bytea, OUT _id integer) as $$
begin
  if coalesce(_contaremessa_id, 0) = 0 then
    insert into conta_remessa (conta_id, contaremessa_sequencia, contaremessa_datahora, contaremessa_arquivo)
    values (_conta_id, _contaremessa_sequencia, _contaremessa_datahora, _contaremessa_arquivo)
    returning contaremessa_id into _id;
  else
    update conta_remessa set
      conta_id = _conta_id,
      contaremessa_sequencia = _contaremessa_sequencia,
      contaremessa_datahora = _contaremessa_datahora,
      contaremessa_arquivo = _contaremessa_arquivo
    where contaremessa_id = _contaremessa_id;
    _id := _contaremessa_id;
  end if;
end;
$$ language plpgsql;

-- ContaRetornoAdoPg.Salvar: a new row when _contaretorno_id is 0, otherwise an update of that row; the id comes back in _id.
create or replace function sp_conta_retorno(_contaretorno_id integer, _conta_id integer, _contaretorno_datahora timestamptz, _contaretorno_arquivo bytea, _contaretorno_relatorio varchar, OUT _id integer) as $$
begin
  if coalesce(_contaretorno_id, 0) = 0 then
    insert into conta_retorno (conta_id, contaretorno_datahora, contaretorno_arquivo, contaretorno_relatorio)
    values (_conta_id, _contaretorno_datahora, _contaretorno_arquivo, _contaretorno_relatorio)
    returning contaretorno_id into _id;
  else
    update conta_retorno set
      conta_id = _conta_id,
      contaretorno_datahora = _contaretorno_datahora,
      contaretorno_arquivo = _contaretorno_arquivo,
      contaretorno_relatorio = _contaretorno_relatorio
    where contaretorno_id = _contaretorno_id;
    _id := _contaretorno_id;
  end if;
end;
$$ language plpgsql;

-- CrmAdoPg.Salvar: a new row when _crm_id is 0, otherwise an update of that row; the id comes back in _id.
create or replace function sp_crm(_crm_id bigint, _empresa_id integer, _crmtipo_id integer, _crm_data date, _crm_previsao date, _pessoa_responsavel bigint, _pessoa_cliente bigint, _crm_descricao varchar, _crm_status smallint, _crm_sucesso smallint, _obra_id bigint, OUT _id bigint) as $$
begin
  if coalesce(_crm_id, 0) = 0 then
    insert into crm (empresa_id, crmtipo_id, crm_data, crm_previsao, pessoa_responsavel, pessoa_cliente, crm_descricao, crm_status, crm_sucesso, obra_id)
    values (_empresa_id, _crmtipo_id, _crm_data, _crm_previsao, _pessoa_responsavel, _pessoa_cliente, _crm_descricao, _crm_status, _crm_sucesso, _obra_id)
    returning crm_id into _id;
  else
    update crm set
      empresa_id = _empresa_id,
      crmtipo_id = _crmtipo_id,
      crm_data = _crm_data,
      crm_previsao = _crm_previsao,
      pessoa_responsavel = _pessoa_responsavel,
      pessoa_cliente = _pessoa_cliente,
      crm_descricao = _crm_descricao,
      crm_status = _crm_status,
      crm_sucesso = _crm_sucesso,
      obra_id = _obra_id
    where crm_id = _crm_id;
    _id := _crm_id;
  end if;
end;
$$ language plpgsql;

-- CrmTipoAdoPg.Salvar: a new row when _crmtipo_id is 0, otherwise an update of that row; the id comes back in _id.
create or replace function sp_crm_tipo(_crmtipo_id integer, _crmtipo_nome varchar, _crmtipo_isativo smallint, _crmtipo_exigecliente smallint, OUT _id integer) as $$
begin
  if coalesce(_crmtipo_id, 0) = 0 then
    insert into crm_tipo (crmtipo_nome, crmtipo_isativo, crmtipo_exigecliente)
    values (_crmtipo_nome, _crmtipo_isativo, _crmtipo_exigecliente)
    returning crmtipo_id into _id;
  else
    update crm_tipo set
      crmtipo_nome = _crmtipo_nome,
      crmtipo_isativo = _crmtipo_isativo,
      crmtipo_exigecliente = _crmtipo_exigecliente
    where crmtipo_id = _crmtipo_id;
    _id := _crmtipo_id;
  end if;
end;
$$ language plpgsql;

-- DepartamentoAdoPg.Salvar: a new row when _departamento_id is 0, otherwise an update of that row; the id comes back in _id.
create or replace function sp_departamento(_departamento_id integer, _departamento_nome varchar, OUT _id integer) as $$
begin
  if coalesce(_departamento_id, 0) = 0 then
    insert into departamento (departamento_nome)
    values (_departamento_nome)
    returning departamento_id into _id;
  else
    update departamento set
      departamento_nome = _departamento_nome
    where departamento_id = _departamento_id;
    _id := _departamento_id;
  end if;
end;
$$ language plpgsql;

-- DepositoAdoPg.Salvar: a new row when _deposito_id is 0, otherwise an update of that row; the id comes back in _id.
create or replace function sp_deposito(_deposito_id integer, _empresa_id integer, _deposito_nome varchar, _deposito_iscentrodistribuicao smallint, OUT _id integer) as $$
begin
  if coalesce(_deposito_id, 0) = 0 then
    insert into deposito (empresa_id, deposito_nome, deposito_iscentrodistribuicao)
    values (_empresa_id, _deposito_nome, _deposito_iscentrodistribuicao)
    returning deposito_id into _id;
  else
    update deposito set
      empresa_id = _empresa_id,
      deposito_nome = _deposito_nome,
      deposito_iscentrodistribuicao = _deposito_iscentrodistribuicao
    where deposito_id = _deposito_id;
    _id := _deposito_id;
  end if;
end;
$$ language plpgsql;

-- DespesaAdoPg.Salvar: a new row when _despesa_id is 0, otherwise an update of that row; the id comes back in _id.
create or replace function sp_despesa(_despesa_id bigint, _empresa_id integer, _pessoa_id bigint, _grupodespesa_id integer, _despesa_numero bigint, _despesa_serie varchar, _despesa_datadocumento date, _despesa_datavencimento date, _despesa_valor numeric, _despesa_cfop integer, _despesa_chaveacesso varchar, _despesa_icms_cst varchar, _despesa_icms_reducao numeric, _despesa_icms_basecalculo numeric, _despesa_icms_aliquota numeric, _despesa_icms_valor numeric, _despesa_icmsst_base numeric, _despesa_icmsst_valor numeric, _despesa_iss_valor numeric, _despesa_pis_cst varchar, _despesa_pis_base numeric, _despesa_pis_aliquota numeric, _despesa_pis_valor numeric, _despesa_cofins_cst varchar, _despesa_cofins_base numeric, _despesa_cofins_aliquota numeric, _despesa_cofins_valor numeric, OUT _id bigint) as $$
begin
  if coalesce(_despesa_id, 0) = 0 then
    insert into despesa (empresa_id, pessoa_id, grupodespesa_id, despesa_numero, despesa_serie, despesa_datadocumento, despesa_datavencimento, despesa_valor, despesa_cfop, despesa_chaveacesso, despesa_icms_cst, despesa_icms_reducao, despesa_icms_basecalculo, despesa_icms_aliquota, despesa_icms_valor, despesa_icmsst_base, despesa_icmsst_valor, despesa_iss_valor, despesa_pis_cst, despesa_pis_base, despesa_pis_aliquota, despesa_pis_valor, despesa_cofins_cst, despesa_cofins_base, despesa_cofins_aliquota, despesa_cofins_valor)
    values (_empresa_id, _pessoa_id, _grupodespesa_id, _despesa_numero, _despesa_serie, _despesa_datadocumento, _despesa_datavencimento, _despesa_valor, _despesa_cfop, _despesa_chaveacesso, _despesa_icms_cst, _despesa_icms_reducao, _despesa_icms_basecalculo, _despesa_icms_aliquota, _despesa_icms_valor, _despesa_icmsst_base, _despesa_icmsst_valor, _despesa_iss_valor, _despesa_pis_cst, _despesa_pis_base, _despesa_pis_aliquota, _despesa_pis_valor, _despesa_cofins_cst, _despesa_cofins_base, _despesa_cofins_aliquota, _despesa_cofins_valor)
    returning despesa_id into _id;
  else
    update despesa set
      empresa_id = _empresa_id,
      pessoa_id = _pessoa_id,
      grupodespesa_id = _grupodespesa_id,
      despesa_numero = _despesa_numero,
      despesa_serie = _despesa_serie,
      despesa_datadocumento = _despesa_datadocumento,
      despesa_datavencimento = _despesa_datavencimento,
      despesa_valor = _despesa_valor,
      despesa_cfop = _despesa_cfop,
      despesa_chaveacesso = _despesa_chaveacesso,
      despesa_icms_cst = _despesa_icms_cst,
      despesa_icms_reducao = _despesa_icms_reducao,
      despesa_icms_basecalculo = _despesa_icms_basecalculo,
      despesa_icms_aliquota = _despesa_icms_aliquota,
      despesa_icms_valor = _despesa_icms_valor,
      despesa_icmsst_base = _despesa_icmsst_base,
      despesa_icmsst_valor = _despesa_icmsst_valor,
      despesa_iss_valor = _despesa_iss_valor,
      despesa_pis_cst = _despesa_pis_cst,
      despesa_pis_base = _despesa_pis_base,
      despesa_pis_aliquota = _despesa_pis_aliquota,
      despesa_pis_valor = _despesa_pis_valor,
      despesa_cofins_cst = _despesa_cofins_cst,
      despesa_cofins_base = _despesa_cofins_base,
      despesa_cofins_aliquota = _despesa_cofins_aliquota,
      despesa_cofins_valor = _despesa_cofins_valor
    where despesa_id = _despesa_id;
    _id := _despesa_id;
  end if;
end;
$$ language plpgsql;

-- DevolucaoAdoPg.Salvar: a new row when _devolucao_id is 0 (numbered per company), otherwise an update of that row; the id comes back in _id.
create or replace function sp_devolucao(_empresa_id integer, _devolucao_id bigint, _devolucao_datahora timestamptz, _pessoa_id bigint, _devolucao_observacao varchar, OUT _id bigint) as $$
begin
  if coalesce(_devolucao_id, 0) = 0 then
    insert into devolucao (devolucao_id, empresa_id, devolucao_datahora, pessoa_id, devolucao_observacao)
    values ((select coalesce(max(devolucao_id), 0) + 1 from devolucao where empresa_id = _empresa_id), _empresa_id, _devolucao_datahora, _pessoa_id, _devolucao_observacao)
    returning devolucao_id into _id;
  else
    update devolucao set
      empresa_id = _empresa_id,
      devolucao_datahora = _devolucao_datahora,
      pessoa_id = _pessoa_id,
      devolucao_observacao = _devolucao_observacao
    where devolucao_id = _devolucao_id and empresa_id = _empresa_id;
    _id := _devolucao_id;
  end if;
end;
$$ language plpgsql;

-- DevolucaoFornecedorAdoPg.Salvar: a new row when _devolucaofornecedor_id is 0, otherwise an update of that row; the id comes back in _id.
create or replace function sp_devolucaofornecedor(_devolucaofornecedor_id bigint, _empresa_id integer, _pessoa_id bigint, _usuario_id integer, _naturezaoperacao_id integer, _devolucaofornecedor_data timestamptz, _devolucaofornecedor_datahora timestamptz, _devolucaofornecedor_status smallint, _devolucaofornecedor_observacao varchar, OUT _id bigint) as $$
begin
  if coalesce(_devolucaofornecedor_id, 0) = 0 then
    insert into devolucaofornecedor (empresa_id, pessoa_id, usuario_id, naturezaoperacao_id, devolucaofornecedor_data, devolucaofornecedor_datahora, devolucaofornecedor_status, devolucaofornecedor_observacao)
    values (_empresa_id, _pessoa_id, _usuario_id, _naturezaoperacao_id, _devolucaofornecedor_data, _devolucaofornecedor_datahora, _devolucaofornecedor_status, _devolucaofornecedor_observacao)
    returning devolucaofornecedor_id into _id;
  else
    update devolucaofornecedor set
      empresa_id = _empresa_id,
      pessoa_id = _pessoa_id,
      usuario_id = _usuario_id,
      naturezaoperacao_id = _naturezaoperacao_id,
      devolucaofornecedor_data = _devolucaofornecedor_data,
      devolucaofornecedor_datahora = _devolucaofornecedor_datahora,
      devolucaofornecedor_status = _devolucaofornecedor_status,
      devolucaofornecedor_observacao = _devolucaofornecedor_observacao
    where devolucaofornecedor_id = _devolucaofornecedor_id;
    _id := _devolucaofornecedor_id;
  end if;
end;
$$ language plpgsql;

-- DevolucaoFornecedorItemAdoPg.Salvar: a new row when _devolucaofornecedoritem_id is 0, otherwise an update of that row; the id comes back in _id.
create or replace function sp_devolucaofornecedoritem(_devolucaofornecedoritem_id bigint, _devolucaofornecedor_id bigint, _produto_id bigint, _dfeitem_id bigint, _devolucaofornecedoritem_chaveacesso varchar, _devolucaofornecedoritem_quantidade numeric, _devolucaofornecedoritem_valorunitario numeric, _devolucaofornecedoritem_tipo smallint, OUT _id bigint) as $$
begin
  if coalesce(_devolucaofornecedoritem_id, 0) = 0 then
    insert into devolucaofornecedoritem (devolucaofornecedor_id, produto_id, dfeitem_id, devolucaofornecedoritem_chaveacesso, devolucaofornecedoritem_quantidade, devolucaofornecedoritem_valorunitario, devolucaofornecedoritem_tipo)
    values (_devolucaofornecedor_id, _produto_id, _dfeitem_id, _devolucaofornecedoritem_chaveacesso, _devolucaofornecedoritem_quantidade, _devolucaofornecedoritem_valorunitario, _devolucaofornecedoritem_tipo)
    returning devolucaofornecedoritem_id into _id;
  else
    update devolucaofornecedoritem set
      devolucaofornecedor_id = _devolucaofornecedor_id,
      produto_id = _produto_id,
      dfeitem_id = _dfeitem_id,
      devolucaofornecedoritem_chaveacesso = _devolucaofornecedoritem_chaveacesso,
      devolucaofornecedoritem_quantidade = _devolucaofornecedoritem_quantidade,
      devolucaofornecedoritem_valorunitario = _devolucaofornecedoritem_valorunitario,
      devolucaofornecedoritem_tipo = _devolucaofornecedoritem_tipo
    where devolucaofornecedoritem_id = _devolucaofornecedoritem_id;
    _id := _devolucaofornecedoritem_id;
  end if;
end;
$$ language plpgsql;

-- DevolucaoItemAdoPg.Salvar: a new row when _devolucaoitem_id is 0, otherwise an update of that row; the id comes back in _id.
create or replace function sp_devolucaoitem(_devolucaoitem_id bigint, _empresa_id integer, _devolucao_id bigint, _venda_id bigint, _vendaitem_id bigint, _produto_id bigint, _devolucaoitem_lote varchar, _deposito_id integer, _devolucaoitem_tipo smallint, _devolucaoitem_quantidade numeric, _devolucaoitem_valorunitario numeric, _devolucaoitem_total numeric, OUT _id bigint) as $$
begin
  if coalesce(_devolucaoitem_id, 0) = 0 then
    insert into devolucaoitem (empresa_id, devolucao_id, venda_id, vendaitem_id, produto_id, devolucaoitem_lote, deposito_id, devolucaoitem_tipo, devolucaoitem_quantidade, devolucaoitem_valorunitario, devolucaoitem_total)
    values (_empresa_id, _devolucao_id, _venda_id, _vendaitem_id, _produto_id, _devolucaoitem_lote, _deposito_id, _devolucaoitem_tipo, _devolucaoitem_quantidade, _devolucaoitem_valorunitario, _devolucaoitem_total)
    returning devolucaoitem_id into _id;
  else
    update devolucaoitem set
      empresa_id = _empresa_id,
      devolucao_id = _devolucao_id,
      venda_id = _venda_id,
      vendaitem_id = _vendaitem_id,
      produto_id = _produto_id,
      devolucaoitem_lote = _devolucaoitem_lote,
      deposito_id = _deposito_id,
      devolucaoitem_tipo = _devolucaoitem_tipo,
      devolucaoitem_quantidade = _devolucaoitem_quantidade,
      devolucaoitem_valorunitario = _devolucaoitem_valorunitario,
      devolucaoitem_total = _devolucaoitem_total
    where devolucaoitem_id = _devolucaoitem_id;
    _id := _devolucaoitem_id;
  end if;
end;
$$ language plpgsql;

-- DfeAdoPg.Salvar: a new row when _dfe_id is 0, otherwise an update of that row; the id comes back in _id.
create or replace function sp_dfe(_dfe_id bigint, _empresa_id integer, _dfe_isemissaopropria smallint, _dfe_importacaoxml smallint, _dfe_modelo smallint, _dfe_versaoaplicativo varchar, _dfe_status smallint, _dfe_serie integer, _dfe_numero bigint, _dfe_datahoraemissao timestamp, _dfe_datahoraoperacao timestamp, _naturezaoperacao_id integer, _dfe_ambiente smallint, _dfe_tipo smallint, _dfe_tipoemissao smallint, _dfe_finalidade smallint, _dfe_isconsumidorfinal smallint, _dfe_presencacomprador smallint, _pessoa_emitente bigint, _pessoa_destinatario bigint, _dfe_cnpjcupom varchar, _dfe_nomecupom varchar, _dfe_chaveacesso varchar, _dfe_versao varchar, _dfe_protocoloemissao varchar, _dfe_msgemissaocodigo varchar, _dfe_msgemissaomensagem varchar, _dfe_chaveacessocancelamento varchar, _dfe_datahoracontingencia timestamp, _dfe_justificativacontingencia varchar, _dfe_informacoesadicionaisfisco varchar, _dfe_informacoescomplementares varchar, _dfe_tiponotadebito smallint, _dfe_tiponotacredito smallint, _dfe_datahoraprevisaoentrega timestamp, _dfe_compragovtipoentegov smallint, _dfe_compragovtipooperacao smallint, _dfe_compragovpercentualreducao numeric, OUT _id bigint) as $$
begin
  if coalesce(_dfe_id, 0) = 0 then
    insert into dfe (empresa_id, dfe_isemissaopropria, dfe_importacaoxml, dfe_modelo, dfe_versaoaplicativo, dfe_status, dfe_serie, dfe_numero, dfe_datahoraemissao, dfe_datahoraoperacao, naturezaoperacao_id, dfe_ambiente, dfe_tipo, dfe_tipoemissao, dfe_finalidade, dfe_isconsumidorfinal, dfe_presencacomprador, pessoa_emitente, pessoa_destinatario, dfe_cnpjcupom, dfe_nomecupom, dfe_chaveacesso, dfe_versao, dfe_protocoloemissao, dfe_msgemissaocodigo, dfe_msgemissaomensagem, dfe_chaveacessocancelamento, dfe_datahoracontingencia, dfe_justificativacontingencia, dfe_informacoesadicionaisfisco, dfe_informacoescomplementares, dfe_tiponotadebito, dfe_tiponotacredito, dfe_datahoraprevisaoentrega, dfe_compragovtipoentegov, dfe_compragovtipooperacao, dfe_compragovpercentualreducao)
    values (_empresa_id, _dfe_isemissaopropria, _dfe_importacaoxml, _dfe_modelo, _dfe_versaoaplicativo, _dfe_status, _dfe_serie, _dfe_numero, _dfe_datahoraemissao, _dfe_datahoraoperacao, _naturezaoperacao_id, _dfe_ambiente, _dfe_tipo, _dfe_tipoemissao, _dfe_finalidade, _dfe_isconsumidorfinal, _dfe_presencacomprador, _pessoa_emitente, _pessoa_destinatario, _dfe_cnpjcupom, _dfe_nomecupom, _dfe_chaveacesso, _dfe_versao, _dfe_protocoloemissao, _dfe_msgemissaocodigo, _dfe_msgemissaomensagem, _dfe_chaveacessocancelamento, _dfe_datahoracontingencia, _dfe_justificativacontingencia, _dfe_informacoesadicionaisfisco, _dfe_informacoescomplementares, _dfe_tiponotadebito, _dfe_tiponotacredito, _dfe_datahoraprevisaoentrega, _dfe_compragovtipoentegov, _dfe_compragovtipooperacao, _dfe_compragovpercentualreducao)
    returning dfe_id into _id;
  else
    update dfe set
      empresa_id = _empresa_id,
      dfe_isemissaopropria = _dfe_isemissaopropria,
      dfe_importacaoxml = _dfe_importacaoxml,
      dfe_modelo = _dfe_modelo,
      dfe_versaoaplicativo = _dfe_versaoaplicativo,
      dfe_status = _dfe_status,
      dfe_serie = _dfe_serie,
      dfe_numero = _dfe_numero,
      dfe_datahoraemissao = _dfe_datahoraemissao,
      dfe_datahoraoperacao = _dfe_datahoraoperacao,
      naturezaoperacao_id = _naturezaoperacao_id,
      dfe_ambiente = _dfe_ambiente,
      dfe_tipo = _dfe_tipo,
      dfe_tipoemissao = _dfe_tipoemissao,
      dfe_finalidade = _dfe_finalidade,
      dfe_isconsumidorfinal = _dfe_isconsumidorfinal,
      dfe_presencacomprador = _dfe_presencacomprador,
      pessoa_emitente = _pessoa_emitente,
      pessoa_destinatario = _pessoa_destinatario,
      dfe_cnpjcupom = _dfe_cnpjcupom,
      dfe_nomecupom = _dfe_nomecupom,
      dfe_chaveacesso = _dfe_chaveacesso,
      dfe_versao = _dfe_versao,
      dfe_protocoloemissao = _dfe_protocoloemissao,
      dfe_msgemissaocodigo = _dfe_msgemissaocodigo,
      dfe_msgemissaomensagem = _dfe_msgemissaomensagem,
      dfe_chaveacessocancelamento = _dfe_chaveacessocancelamento,
      dfe_datahoracontingencia = _dfe_datahoracontingencia,
      dfe_justificativacontingencia = _dfe_justificativacontingencia,
      dfe_informacoesadicionaisfisco = _dfe_informacoesadicionaisfisco,
      dfe_informacoescomplementares = _dfe_informacoescomplementares,
      dfe_tiponotadebito = _dfe_tiponotadebito,
      dfe_tiponotacredito = _dfe_tiponotacredito,
      dfe_datahoraprevisaoentrega = _dfe_datahoraprevisaoentrega,
      dfe_compragovtipoentegov = _dfe_compragovtipoentegov,
      dfe_compragovtipooperacao = _dfe_compragovtipooperacao,
      dfe_compragovpercentualreducao = _dfe_compragovpercentualreducao
    where dfe_id = _dfe_id;
    _id := _dfe_id;
  end if;
end;
$$ language plpgsql;

-- DfeCanaAdoPg.Salvar: one row per dfe_id, updated when it exists and inserted otherwise.
create or replace function sp_dfe_cana(_dfe_id bigint, _dfecana_safra varchar, _dfecana_referenciamesano varchar) returns void as $$
begin
  update dfe_cana set
    dfecana_safra = _dfecana_safra,
    dfecana_referenciamesano = _dfecana_referenciamesano
  where dfe_id = _dfe_id;
  if not found then
    insert into dfe_cana (dfe_id, dfecana_safra, dfecana_referenciamesano)
    values (_dfe_id, _dfecana_safra, _dfecana_referenciamesano);
  end if;
end;
$$ language plpgsql;

-- DfeCanaDeducaoAdoPg.Salvar: a new row when _dfecanadeducao_id is 0, otherwise an update of that row; the id comes back in _id.
create or replace function sp_dfe_cana_deducao(_dfecanadeducao_id bigint, _dfe_id bigint, _dfecanadeducao_descricao varchar, _dfecanadeducao_valordeducao numeric, _dfecanadeducao_valorfornecimento numeric, _dfecanadeducao_valortotaldeducao numeric, _dfecanadeducao_valorliquidofornecimento numeric, OUT _id bigint) as $$
begin
  if coalesce(_dfecanadeducao_id, 0) = 0 then
    insert into dfe_cana_deducao (dfe_id, dfecanadeducao_descricao, dfecanadeducao_valordeducao, dfecanadeducao_valorfornecimento, dfecanadeducao_valortotaldeducao, dfecanadeducao_valorliquidofornecimento)
    values (_dfe_id, _dfecanadeducao_descricao, _dfecanadeducao_valordeducao, _dfecanadeducao_valorfornecimento, _dfecanadeducao_valortotaldeducao, _dfecanadeducao_valorliquidofornecimento)
    returning dfecanadeducao_id into _id;
  else
    update dfe_cana_deducao set
      dfe_id = _dfe_id,
      dfecanadeducao_descricao = _dfecanadeducao_descricao,
      dfecanadeducao_valordeducao = _dfecanadeducao_valordeducao,
      dfecanadeducao_valorfornecimento = _dfecanadeducao_valorfornecimento,
      dfecanadeducao_valortotaldeducao = _dfecanadeducao_valortotaldeducao,
      dfecanadeducao_valorliquidofornecimento = _dfecanadeducao_valorliquidofornecimento
    where dfecanadeducao_id = _dfecanadeducao_id;
    _id := _dfecanadeducao_id;
  end if;
end;
$$ language plpgsql;

-- DfeCanaFornecimentoDiarioAdoPg.Salvar: one row per dfe_id, dfecanafornecimentodiario_dia, updated when it exists and inserted otherwise.
create or replace function sp_dfe_cana_fornececimento_diario(_dfe_id bigint, _dfecanafornecimentodiario_dia integer, _dfecanafornecimentodiario_quantidade numeric, _dfecanafornecimentodiario_quantidadetotalmes numeric, _dfecanafornecimentodiario_quantidadetotalanterior numeric, _dfecanafornecimentodiario_quantidadetotalgeral numeric) returns void as $$
begin
  update dfe_cana_fornecimentodiario set
    dfecanafornecimentodiario_quantidade = _dfecanafornecimentodiario_quantidade,
    dfecanafornecimentodiario_quantidadetotalmes = _dfecanafornecimentodiario_quantidadetotalmes,
    dfecanafornecimentodiario_quantidadetotalanterior = _dfecanafornecimentodiario_quantidadetotalanterior,
    dfecanafornecimentodiario_quantidadetotalgeral = _dfecanafornecimentodiario_quantidadetotalgeral
  where dfe_id = _dfe_id and dfecanafornecimentodiario_dia = _dfecanafornecimentodiario_dia;
  if not found then
    insert into dfe_cana_fornecimentodiario (dfe_id, dfecanafornecimentodiario_dia, dfecanafornecimentodiario_quantidade, dfecanafornecimentodiario_quantidadetotalmes, dfecanafornecimentodiario_quantidadetotalanterior, dfecanafornecimentodiario_quantidadetotalgeral)
    values (_dfe_id, _dfecanafornecimentodiario_dia, _dfecanafornecimentodiario_quantidade, _dfecanafornecimentodiario_quantidadetotalmes, _dfecanafornecimentodiario_quantidadetotalanterior, _dfecanafornecimentodiario_quantidadetotalgeral);
  end if;
end;
$$ language plpgsql;

-- DfeCobrancaAdoPg.Salvar: one row per dfe_id, updated when it exists and inserted otherwise.
create or replace function sp_dfe_cobranca(_dfe_id bigint, _dfecobranca_numerofatura varchar, _dfecobranca_valororiginal numeric, _dfecobranca_valordesconto numeric, _dfecobranca_valorliquido numeric) returns void as $$
begin
  update dfe_cobranca set
    dfecobranca_numerofatura = _dfecobranca_numerofatura,
    dfecobranca_valororiginal = _dfecobranca_valororiginal,
    dfecobranca_valordesconto = _dfecobranca_valordesconto,
    dfecobranca_valorliquido = _dfecobranca_valorliquido
  where dfe_id = _dfe_id;
  if not found then
    insert into dfe_cobranca (dfe_id, dfecobranca_numerofatura, dfecobranca_valororiginal, dfecobranca_valordesconto, dfecobranca_valorliquido)
    values (_dfe_id, _dfecobranca_numerofatura, _dfecobranca_valororiginal, _dfecobranca_valordesconto, _dfecobranca_valorliquido);
  end if;
end;
$$ language plpgsql;

-- DfeCobrancaDuplicataAdoPg.Salvar: a new row when _dfecobrancaduplicata_id is 0, otherwise an update of that row; the id comes back in _id.
create or replace function sp_dfe_cobranca_duplicata(_dfecobrancaduplicata_id bigint, _dfe_id bigint, _dfe_numeroduplicata varchar, _dfe_vencimento date, _dfe_valor numeric, OUT _id bigint) as $$
begin
  if coalesce(_dfecobrancaduplicata_id, 0) = 0 then
    insert into dfe_cobranca_duplicata (dfe_id, dfe_numeroduplicata, dfe_vencimento, dfe_valor)
    values (_dfe_id, _dfe_numeroduplicata, _dfe_vencimento, _dfe_valor)
    returning dfecobrancaduplicata_id into _id;
  else
    update dfe_cobranca_duplicata set
      dfe_id = _dfe_id,
      dfe_numeroduplicata = _dfe_numeroduplicata,
      dfe_vencimento = _dfe_vencimento,
      dfe_valor = _dfe_valor
    where dfecobrancaduplicata_id = _dfecobrancaduplicata_id;
    _id := _dfecobrancaduplicata_id;
  end if;
end;
$$ language plpgsql;

-- DfeCompraAdoPg.Salvar: one row per dfe_id, updated when it exists and inserted otherwise.
create or replace function sp_dfe_compra(_dfe_id bigint, _dfecompra_notaempenho varchar, _dfecompra_numeropedido varchar, _dfecompra_contrato varchar) returns void as $$
begin
  update dfe_compra set
    dfecompra_notaempenho = _dfecompra_notaempenho,
    dfecompra_numeropedido = _dfecompra_numeropedido,
    dfecompra_contrato = _dfecompra_contrato
  where dfe_id = _dfe_id;
  if not found then
    insert into dfe_compra (dfe_id, dfecompra_notaempenho, dfecompra_numeropedido, dfecompra_contrato)
    values (_dfe_id, _dfecompra_notaempenho, _dfecompra_numeropedido, _dfecompra_contrato);
  end if;
end;
$$ language plpgsql;

-- DfeConhecimentoTransporteAdoPg.Salvar: one row per dfe_id, conhecimento_id, updated when it exists and inserted otherwise.
create or replace function sp_dfe_conhecimento_transporte(_dfe_id bigint, _conhecimento_id bigint, _dfeconhecimento_valor numeric) returns void as $$
begin
  update dfe_conhecimento_transporte set
    dfeconhecimento_valor = _dfeconhecimento_valor
  where dfe_id = _dfe_id and conhecimento_id = _conhecimento_id;
  if not found then
    insert into dfe_conhecimento_transporte (dfe_id, conhecimento_id, dfeconhecimento_valor)
    values (_dfe_id, _conhecimento_id, _dfeconhecimento_valor);
  end if;
end;
$$ language plpgsql;

-- DfeDoctoReferenciadoAdoPg.Salvar: a new row when _dfedoctoreferenciado_id is 0, otherwise an update of that row; the id comes back in _id.
create or replace function sp_dfe_docto_referenciado(_dfedoctoreferenciado_id bigint, _dfe_id bigint, _dfedoctoreferenciado_modelo smallint, _dfedoctoreferenciado_chavenfe varchar, _dfedoctoreferenciado_nfe_uf varchar, _dfedoctoreferenciado_nfe_anomes varchar, _dfedoctoreferenciado_nfe_cnpj varchar, _dfedoctoreferenciado_nfe_modelo varchar, _dfedoctoreferenciado_nfe_serie integer, _dfedoctoreferenciado_nfe_numero integer, _dfedoctoreferenciado_nfeprodutor_uf varchar, _dfedoctoreferenciado_nfeprodutor_anomes varchar, _dfedoctoreferenciado_nfeprodutor_cnpj varchar, _dfedoctoreferenciado_nfeprodutor_ie varchar, _dfedoctoreferenciado_nfeprodutor_modelo varchar, _dfedoctoreferenciado_nfeprodutor_serie integer, _dfedoctoreferenciado_nfeprodutor_numero integer, _dfedoctoreferenciado_chavecte varchar, _dfedoctoreferenciado_ecf_modelo varchar, _dfedoctoreferenciado_ecf_numero integer, _dfedoctoreferenciado_ecf_numerocoo integer, OUT _id bigint) as $$
begin
  if coalesce(_dfedoctoreferenciado_id, 0) = 0 then
    insert into dfe_docto_referenciado (dfe_id, dfedoctoreferenciado_modelo, dfedoctoreferenciado_chavenfe, dfedoctoreferenciado_nfe_uf, dfedoctoreferenciado_nfe_anomes, dfedoctoreferenciado_nfe_cnpj, dfedoctoreferenciado_nfe_modelo, dfedoctoreferenciado_nfe_serie, dfedoctoreferenciado_nfe_numero, dfedoctoreferenciado_nfeprodutor_uf, dfedoctoreferenciado_nfeprodutor_anomes, dfedoctoreferenciado_nfeprodutor_cnpj, dfedoctoreferenciado_nfeprodutor_ie, dfedoctoreferenciado_nfeprodutor_modelo, dfedoctoreferenciado_nfeprodutor_serie, dfedoctoreferenciado_nfeprodutor_numero, dfedoctoreferenciado_chavecte, dfedoctoreferenciado_ecf_modelo, dfedoctoreferenciado_ecf_numero, dfedoctoreferenciado_ecf_numerocoo)
    values (_dfe_id, _dfedoctoreferenciado_modelo, _dfedoctoreferenciado_chavenfe, _dfedoctoreferenciado_nfe_uf, _dfedoctoreferenciado_nfe_anomes, _dfedoctoreferenciado_nfe_cnpj, _dfedoctoreferenciado_nfe_modelo, _dfedoctoreferenciado_nfe_serie, _dfedoctoreferenciado_nfe_numero, _dfedoctoreferenciado_nfeprodutor_uf, _dfedoctoreferenciado_nfeprodutor_anomes, _dfedoctoreferenciado_nfeprodutor_cnpj, _dfedoctoreferenciado_nfeprodutor_ie, _dfedoctoreferenciado_nfeprodutor_modelo, _dfedoctoreferenciado_nfeprodutor_serie, _dfedoctoreferenciado_nfeprodutor_numero, _dfedoctoreferenciado_chavecte, _dfedoctoreferenciado_ecf_modelo, _dfedoctoreferenciado_ecf_numero, _dfedoctoreferenciado_ecf_numerocoo)
    returning dfedoctoreferenciado_id into _id;
  else
    update dfe_docto_referenciado set
      dfe_id = _dfe_id,
      dfedoctoreferenciado_modelo = _dfedoctoreferenciado_modelo,
      dfedoctoreferenciado_chavenfe = _dfedoctoreferenciado_chavenfe,
      dfedoctoreferenciado_nfe_uf = _dfedoctoreferenciado_nfe_uf,
      dfedoctoreferenciado_nfe_anomes = _dfedoctoreferenciado_nfe_anomes,
      dfedoctoreferenciado_nfe_cnpj = _dfedoctoreferenciado_nfe_cnpj,
      dfedoctoreferenciado_nfe_modelo = _dfedoctoreferenciado_nfe_modelo,
      dfedoctoreferenciado_nfe_serie = _dfedoctoreferenciado_nfe_serie,
      dfedoctoreferenciado_nfe_numero = _dfedoctoreferenciado_nfe_numero,
      dfedoctoreferenciado_nfeprodutor_uf = _dfedoctoreferenciado_nfeprodutor_uf,
      dfedoctoreferenciado_nfeprodutor_anomes = _dfedoctoreferenciado_nfeprodutor_anomes,
      dfedoctoreferenciado_nfeprodutor_cnpj = _dfedoctoreferenciado_nfeprodutor_cnpj,
      dfedoctoreferenciado_nfeprodutor_ie = _dfedoctoreferenciado_nfeprodutor_ie,
      dfedoctoreferenciado_nfeprodutor_modelo = _dfedoctoreferenciado_nfeprodutor_modelo,
      dfedoctoreferenciado_nfeprodutor_serie = _dfedoctoreferenciado_nfeprodutor_serie,
      dfedoctoreferenciado_nfeprodutor_numero = _dfedoctoreferenciado_nfeprodutor_numero,
      dfedoctoreferenciado_chavecte = _dfedoctoreferenciado_chavecte,
      dfedoctoreferenciado_ecf_modelo = _dfedoctoreferenciado_ecf_modelo,
      dfedoctoreferenciado_ecf_numero = _dfedoctoreferenciado_ecf_numero,
      dfedoctoreferenciado_ecf_numerocoo = _dfedoctoreferenciado_ecf_numerocoo
    where dfedoctoreferenciado_id = _dfedoctoreferenciado_id;
    _id := _dfedoctoreferenciado_id;
  end if;
end;
$$ language plpgsql;

-- DfeEnderecoAdoPg.Salvar: one row per dfe_id, dfeendereco_tipo, updated when it exists and inserted otherwise.
create or replace function sp_dfe_endereco(_dfe_id bigint, _dfeendereco_tipo smallint, _dfeendereco_logradouro varchar, _dfeendereco_numero varchar, _dfeendereco_complemento varchar, _dfeendereco_referencia varchar, _dfeendereco_cep varchar, _dfeendereco_bairro varchar, _cidade_id integer, _dfeendereco_cnpj varchar, _dfeendereco_inscricaoestadual varchar, _dfeendereco_razaosocial varchar, _dfeendereco_telefone varchar, _dfeendereco_email varchar) returns void as $$
begin
  update dfe_endereco set
    dfeendereco_logradouro = _dfeendereco_logradouro,
    dfeendereco_numero = _dfeendereco_numero,
    dfeendereco_complemento = _dfeendereco_complemento,
    dfeendereco_referencia = _dfeendereco_referencia,
    dfeendereco_cep = _dfeendereco_cep,
    dfeendereco_bairro = _dfeendereco_bairro,
    cidade_id = _cidade_id,
    dfeendereco_cnpj = _dfeendereco_cnpj,
    dfeendereco_inscricaoestadual = _dfeendereco_inscricaoestadual,
    dfeendereco_razaosocial = _dfeendereco_razaosocial,
    dfeendereco_telefone = _dfeendereco_telefone,
    dfeendereco_email = _dfeendereco_email
  where dfe_id = _dfe_id and dfeendereco_tipo = _dfeendereco_tipo;
  if not found then
    insert into dfe_endereco (dfe_id, dfeendereco_tipo, dfeendereco_logradouro, dfeendereco_numero, dfeendereco_complemento, dfeendereco_referencia, dfeendereco_cep, dfeendereco_bairro, cidade_id, dfeendereco_cnpj, dfeendereco_inscricaoestadual, dfeendereco_razaosocial, dfeendereco_telefone, dfeendereco_email)
    values (_dfe_id, _dfeendereco_tipo, _dfeendereco_logradouro, _dfeendereco_numero, _dfeendereco_complemento, _dfeendereco_referencia, _dfeendereco_cep, _dfeendereco_bairro, _cidade_id, _dfeendereco_cnpj, _dfeendereco_inscricaoestadual, _dfeendereco_razaosocial, _dfeendereco_telefone, _dfeendereco_email);
  end if;
end;
$$ language plpgsql;

-- DfeEntradaEstoqueAdoPg.Salvar: one row per dfe_id, updated when it exists and inserted otherwise.
create or replace function sp_dfe_entrada_estoque(_dfe_id bigint, _dfeentrada_observacao varchar) returns void as $$
begin
  update dfe_entrada_estoque set
    dfeentrada_observacao = _dfeentrada_observacao
  where dfe_id = _dfe_id;
  if not found then
    insert into dfe_entrada_estoque (dfe_id, dfeentrada_observacao)
    values (_dfe_id, _dfeentrada_observacao);
  end if;
end;
$$ language plpgsql;

-- DfeEventoAdoPg.Salvar: one row per dfeevento_chave, updated when it exists and inserted otherwise.
create or replace function sp_dfe_evento(_dfeevento_chave varchar, _dfeevento_chavedfe varchar, _dfeevento_tipoevento bigint, _dfeevento_datahora timestamptz, _dfeevento_motivo varchar) returns void as $$
begin
  update dfe_evento set
    dfeevento_chavedfe = _dfeevento_chavedfe,
    dfeevento_tipoevento = _dfeevento_tipoevento,
    dfeevento_datahora = _dfeevento_datahora,
    dfeevento_motivo = _dfeevento_motivo
  where dfeevento_chave = _dfeevento_chave;
  if not found then
    insert into dfe_evento (dfeevento_chave, dfeevento_chavedfe, dfeevento_tipoevento, dfeevento_datahora, dfeevento_motivo)
    values (_dfeevento_chave, _dfeevento_chavedfe, _dfeevento_tipoevento, _dfeevento_datahora, _dfeevento_motivo);
  end if;
end;
$$ language plpgsql;

-- DfeExportacaoAdoPg.Salvar: one row per dfe_id, updated when it exists and inserted otherwise.
create or replace function sp_dfe_exportacao(_dfe_id bigint, _dfeexportacao_ufsaida varchar, _dfeexportacao_localembarque varchar, _dfeexportacao_localdespacho varchar) returns void as $$
begin
  update dfe_exportacao set
    dfeexportacao_ufsaida = _dfeexportacao_ufsaida,
    dfeexportacao_localembarque = _dfeexportacao_localembarque,
    dfeexportacao_localdespacho = _dfeexportacao_localdespacho
  where dfe_id = _dfe_id;
  if not found then
    insert into dfe_exportacao (dfe_id, dfeexportacao_ufsaida, dfeexportacao_localembarque, dfeexportacao_localdespacho)
    values (_dfe_id, _dfeexportacao_ufsaida, _dfeexportacao_localembarque, _dfeexportacao_localdespacho);
  end if;
end;
$$ language plpgsql;

-- DfeFaturaAdoPg.Salvar: one row per dfe_id, fatura_id, updated when it exists and inserted otherwise.
create or replace function sp_dfe_fatura(_dfe_id bigint, _fatura_id bigint) returns void as $$
begin
  if not exists (select 1 from dfe_fatura where dfe_id = _dfe_id and fatura_id = _fatura_id) then
    insert into dfe_fatura (dfe_id, fatura_id)
    values (_dfe_id, _fatura_id);
  end if;
end;
$$ language plpgsql;

-- DfeInutilizacaoAdoPg.Salvar: a new row when _dfeinutilizacao_id is 0, otherwise an update of that row; the id comes back in _id.
create or replace function sp_dfe_inutilizacao(_dfeinutilizacao_id bigint, _empresa_id integer, _dfeinutilizacao_datahora timestamptz, _dfeinutilizacao_chaveacesso varchar, _dfeinutilizacao_modelo smallint, _dfeinutilizacao_ano integer, _dfeinutilizacao_serie integer, _dfeinutilizacao_numeroinicial bigint, _dfeinutilizacao_numerofinal bigint, _dfeinutilizacao_justificativa varchar, OUT _id bigint) as $$
begin
  if coalesce(_dfeinutilizacao_id, 0) = 0 then
    insert into dfe_inutilizacao (empresa_id, dfeinutilizacao_datahora, dfeinutilizacao_chaveacesso, dfeinutilizacao_modelo, dfeinutilizacao_ano, dfeinutilizacao_serie, dfeinutilizacao_numeroinicial, dfeinutilizacao_numerofinal, dfeinutilizacao_justificativa)
    values (_empresa_id, _dfeinutilizacao_datahora, _dfeinutilizacao_chaveacesso, _dfeinutilizacao_modelo, _dfeinutilizacao_ano, _dfeinutilizacao_serie, _dfeinutilizacao_numeroinicial, _dfeinutilizacao_numerofinal, _dfeinutilizacao_justificativa)
    returning dfeinutilizacao_id into _id;
  else
    update dfe_inutilizacao set
      empresa_id = _empresa_id,
      dfeinutilizacao_datahora = _dfeinutilizacao_datahora,
      dfeinutilizacao_chaveacesso = _dfeinutilizacao_chaveacesso,
      dfeinutilizacao_modelo = _dfeinutilizacao_modelo,
      dfeinutilizacao_ano = _dfeinutilizacao_ano,
      dfeinutilizacao_serie = _dfeinutilizacao_serie,
      dfeinutilizacao_numeroinicial = _dfeinutilizacao_numeroinicial,
      dfeinutilizacao_numerofinal = _dfeinutilizacao_numerofinal,
      dfeinutilizacao_justificativa = _dfeinutilizacao_justificativa
    where dfeinutilizacao_id = _dfeinutilizacao_id;
    _id := _dfeinutilizacao_id;
  end if;
end;
$$ language plpgsql;

-- DfeItemAdoPg.Salvar: a new row when _dfeitem_id is 0, otherwise an update of that row; the id comes back in _id.
create or replace function sp_dfe_item(_dfeitem_id bigint, _dfe_id bigint, _produto_id bigint, _dfeitem_autocalcularimpostos smallint, _dfeitem_numeroitem integer, _dfeitem_produtocodigo varchar, _dfeitem_produtodescricao varchar, _dfeitem_produtoadicionais varchar, _dfeitem_cean varchar, _dfeitem_ncm varchar, _dfeitem_cest varchar, _dfeitem_unidademedida varchar, _dfeitem_cfop integer, _dfeitem_tributosvalor numeric, _dfeitem_quantidade numeric, _dfeitem_valorunitario numeric, _dfeitem_frete numeric, _dfeitem_seguro numeric, _dfeitem_desconto numeric, _dfeitem_outrasdespesas numeric, _dfeitem_comprapedidonumero varchar, _dfeitem_comprapedidoitem varchar, _dfeitem_indicadorescala smallint, _dfeitem_cnpjfabricante varchar, _dfeitem_codigobeneficio varchar, _dfeitem_extipi varchar, _dfeitem_nve varchar, _dfeitem_numerofci varchar, _dfeitem_produtoespecifico smallint, _dfeitem_recopi varchar, _dfeitem_referenciachaveacesso varchar, _dfeitem_referencianumeroitem integer, _dfeitem_isbemmovelusado smallint, OUT _id bigint) as $$
begin
  if coalesce(_dfeitem_id, 0) = 0 then
    insert into dfe_item (dfe_id, produto_id, dfeitem_autocalcularimpostos, dfeitem_numeroitem, dfeitem_produtocodigo, dfeitem_produtodescricao, dfeitem_produtoadicionais, dfeitem_cean, dfeitem_ncm, dfeitem_cest, dfeitem_unidademedida, dfeitem_cfop, dfeitem_tributosvalor, dfeitem_quantidade, dfeitem_valorunitario, dfeitem_frete, dfeitem_seguro, dfeitem_desconto, dfeitem_outrasdespesas, dfeitem_comprapedidonumero, dfeitem_comprapedidoitem, dfeitem_indicadorescala, dfeitem_cnpjfabricante, dfeitem_codigobeneficio, dfeitem_extipi, dfeitem_nve, dfeitem_numerofci, dfeitem_produtoespecifico, dfeitem_recopi, dfeitem_referenciachaveacesso, dfeitem_referencianumeroitem, dfeitem_isbemmovelusado)
    values (_dfe_id, _produto_id, _dfeitem_autocalcularimpostos, _dfeitem_numeroitem, _dfeitem_produtocodigo, _dfeitem_produtodescricao, _dfeitem_produtoadicionais, _dfeitem_cean, _dfeitem_ncm, _dfeitem_cest, _dfeitem_unidademedida, _dfeitem_cfop, _dfeitem_tributosvalor, _dfeitem_quantidade, _dfeitem_valorunitario, _dfeitem_frete, _dfeitem_seguro, _dfeitem_desconto, _dfeitem_outrasdespesas, _dfeitem_comprapedidonumero, _dfeitem_comprapedidoitem, _dfeitem_indicadorescala, _dfeitem_cnpjfabricante, _dfeitem_codigobeneficio, _dfeitem_extipi, _dfeitem_nve, _dfeitem_numerofci, _dfeitem_produtoespecifico, _dfeitem_recopi, _dfeitem_referenciachaveacesso, _dfeitem_referencianumeroitem, _dfeitem_isbemmovelusado)
    returning dfeitem_id into _id;
  else
    update dfe_item set
      dfe_id = _dfe_id,
      produto_id = _produto_id,
      dfeitem_autocalcularimpostos = _dfeitem_autocalcularimpostos,
      dfeitem_numeroitem = _dfeitem_numeroitem,
      dfeitem_produtocodigo = _dfeitem_produtocodigo,
      dfeitem_produtodescricao = _dfeitem_produtodescricao,
      dfeitem_produtoadicionais = _dfeitem_produtoadicionais,
      dfeitem_cean = _dfeitem_cean,
      dfeitem_ncm = _dfeitem_ncm,
      dfeitem_cest = _dfeitem_cest,
      dfeitem_unidademedida = _dfeitem_unidademedida,
      dfeitem_cfop = _dfeitem_cfop,
      dfeitem_tributosvalor = _dfeitem_tributosvalor,
      dfeitem_quantidade = _dfeitem_quantidade,
      dfeitem_valorunitario = _dfeitem_valorunitario,
      dfeitem_frete = _dfeitem_frete,
      dfeitem_seguro = _dfeitem_seguro,
      dfeitem_desconto = _dfeitem_desconto,
      dfeitem_outrasdespesas = _dfeitem_outrasdespesas,
      dfeitem_comprapedidonumero = _dfeitem_comprapedidonumero,
      dfeitem_comprapedidoitem = _dfeitem_comprapedidoitem,
      dfeitem_indicadorescala = _dfeitem_indicadorescala,
      dfeitem_cnpjfabricante = _dfeitem_cnpjfabricante,
      dfeitem_codigobeneficio = _dfeitem_codigobeneficio,
      dfeitem_extipi = _dfeitem_extipi,
      dfeitem_nve = _dfeitem_nve,
      dfeitem_numerofci = _dfeitem_numerofci,
      dfeitem_produtoespecifico = _dfeitem_produtoespecifico,
      dfeitem_recopi = _dfeitem_recopi,
      dfeitem_referenciachaveacesso = _dfeitem_referenciachaveacesso,
      dfeitem_referencianumeroitem = _dfeitem_referencianumeroitem,
      dfeitem_isbemmovelusado = _dfeitem_isbemmovelusado
    where dfeitem_id = _dfeitem_id;
    _id := _dfeitem_id;
  end if;
end;
$$ language plpgsql;

-- DfeItemArmamentoAdoPg.Salvar: a new row when _dfeitemarmamento_id is 0, otherwise an update of that row; the id comes back in _id.
create or replace function sp_dfe_item_armamento(_dfeitemarmamento_id bigint, _dfeitem_id bigint, _dfeitemarmamento_tipo smallint, _dfeitemarmamento_numeroserie varchar, _dfeitemarmamento_numerocano varchar, _dfeitemarmamento_descricao varchar, OUT _id bigint) as $$
begin
  if coalesce(_dfeitemarmamento_id, 0) = 0 then
    insert into dfe_item_armamento (dfeitem_id, dfeitemarmamento_tipo, dfeitemarmamento_numeroserie, dfeitemarmamento_numerocano, dfeitemarmamento_descricao)
    values (_dfeitem_id, _dfeitemarmamento_tipo, _dfeitemarmamento_numeroserie, _dfeitemarmamento_numerocano, _dfeitemarmamento_descricao)
    returning dfeitemarmamento_id into _id;
  else
    update dfe_item_armamento set
      dfeitem_id = _dfeitem_id,
      dfeitemarmamento_tipo = _dfeitemarmamento_tipo,
      dfeitemarmamento_numeroserie = _dfeitemarmamento_numeroserie,
      dfeitemarmamento_numerocano = _dfeitemarmamento_numerocano,
      dfeitemarmamento_descricao = _dfeitemarmamento_descricao
    where dfeitemarmamento_id = _dfeitemarmamento_id;
    _id := _dfeitemarmamento_id;
  end if;
end;
$$ language plpgsql;

-- DfeItemCofinsAdoPg.Salvar: one row per dfeitem_id, updated when it exists and inserted otherwise.
create or replace function sp_dfe_item_cofins(_dfeitem_id bigint, _dfeitemcofins_cst varchar, _dfeitemcofins_basecalculo numeric, _dfeitemcofins_aliquota numeric, _dfeitemcofins_valor numeric, _dfeitemcofins_quantidadevendida numeric, _dfeitemcofins_aliquotaemreais numeric) returns void as $$
begin
  update dfe_item_cofins set
    dfeitemcofins_cst = _dfeitemcofins_cst,
    dfeitemcofins_basecalculo = _dfeitemcofins_basecalculo,
    dfeitemcofins_aliquota = _dfeitemcofins_aliquota,
    dfeitemcofins_valor = _dfeitemcofins_valor,
    dfeitemcofins_quantidadevendida = _dfeitemcofins_quantidadevendida,
    dfeitemcofins_aliquotaemreais = _dfeitemcofins_aliquotaemreais
  where dfeitem_id = _dfeitem_id;
  if not found then
    insert into dfe_item_cofins (dfeitem_id, dfeitemcofins_cst, dfeitemcofins_basecalculo, dfeitemcofins_aliquota, dfeitemcofins_valor, dfeitemcofins_quantidadevendida, dfeitemcofins_aliquotaemreais)
    values (_dfeitem_id, _dfeitemcofins_cst, _dfeitemcofins_basecalculo, _dfeitemcofins_aliquota, _dfeitemcofins_valor, _dfeitemcofins_quantidadevendida, _dfeitemcofins_aliquotaemreais);
  end if;
end;
$$ language plpgsql;

-- DfeItemCofinsStAdoPg.Salvar: one row per dfeitem_id, updated when it exists and inserted otherwise.
create or replace function sp_dfe_item_cofins_st(_dfeitem_id bigint, _dfeitemcofinsst_basecalculo numeric, _dfeitemcofinsst_aliquota numeric, _dfeitemcofinsst_quantidadevendida numeric, _dfeitemcofinsst_aliquotaemreais numeric, _dfeitemcofinsst_valor numeric) returns void as $$
begin
  update dfe_item_cofins_st set
    dfeitemcofinsst_basecalculo = _dfeitemcofinsst_basecalculo,
    dfeitemcofinsst_aliquota = _dfeitemcofinsst_aliquota,
    dfeitemcofinsst_quantidadevendida = _dfeitemcofinsst_quantidadevendida,
    dfeitemcofinsst_aliquotaemreais = _dfeitemcofinsst_aliquotaemreais,
    dfeitemcofinsst_valor = _dfeitemcofinsst_valor
  where dfeitem_id = _dfeitem_id;
  if not found then
    insert into dfe_item_cofins_st (dfeitem_id, dfeitemcofinsst_basecalculo, dfeitemcofinsst_aliquota, dfeitemcofinsst_quantidadevendida, dfeitemcofinsst_aliquotaemreais, dfeitemcofinsst_valor)
    values (_dfeitem_id, _dfeitemcofinsst_basecalculo, _dfeitemcofinsst_aliquota, _dfeitemcofinsst_quantidadevendida, _dfeitemcofinsst_aliquotaemreais, _dfeitemcofinsst_valor);
  end if;
end;
$$ language plpgsql;

-- DfeItemCombustivelAdoPg.Salvar: one row per dfeitem_id, updated when it exists and inserted otherwise.
create or replace function sp_dfe_item_combustivel(_dfeitem_id bigint, _dfeitemcombustivel_codigoanp varchar, _dfeitemcombustivel_descricaoanp varchar, _dfeitemcombustivel_percentualglp numeric, _dfeitemcombustivel_percentualgasnaturalparaglp numeric, _dfeitemcombustivel_percentualgasnaturalnacional numeric, _dfeitemcombustivel_percentualgasnaturalimportado numeric, _dfeitemcombustivel_valorpartida numeric, _dfeitemcombustivel_codigocodif varchar, _dfeitemcombustivel_quantidadetemperaturaambiente numeric, _dfeitemcombustivel_ufconsumo varchar, _dfeitemcombustivel_cidebasecalculo numeric, _dfeitemcombustivel_cidealiquota numeric, _dfeitemcombustivel_cidevalor numeric, _dfeitemcombustivel_encerrantenumerobico integer, _dfeitemcombustivel_encerrantenumerobomba integer, _dfeitemcombustivel_encerrantenumerotanque integer, _dfeitemcombustivel_encerrantevalorinicio numeric, _dfeitemcombustivel_encerrantevalorfim numeric) returns void as $$
begin
  update dfe_item_combustivel set
    dfeitemcombustivel_codigoanp = _dfeitemcombustivel_codigoanp,
    dfeitemcombustivel_descricaoanp = _dfeitemcombustivel_descricaoanp,
    dfeitemcombustivel_percentualglp = _dfeitemcombustivel_percentualglp,
    dfeitemcombustivel_percentualgasnaturalparaglp = _dfeitemcombustivel_percentualgasnaturalparaglp,
    dfeitemcombustivel_percentualgasnaturalnacional = _dfeitemcombustivel_percentualgasnaturalnacional,
    dfeitemcombustivel_percentualgasnaturalimportado = _dfeitemcombustivel_percentualgasnaturalimportado,
    dfeitemcombustivel_valorpartida = _dfeitemcombustivel_valorpartida,
    dfeitemcombustivel_codigocodif = _dfeitemcombustivel_codigocodif,
    dfeitemcombustivel_quantidadetemperaturaambiente = _dfeitemcombustivel_quantidadetemperaturaambiente,
    dfeitemcombustivel_ufconsumo = _dfeitemcombustivel_ufconsumo,
    dfeitemcombustivel_cidebasecalculo = _dfeitemcombustivel_cidebasecalculo,
    dfeitemcombustivel_cidealiquota = _dfeitemcombustivel_cidealiquota,
    dfeitemcombustivel_cidevalor = _dfeitemcombustivel_cidevalor,
    dfeitemcombustivel_encerrantenumerobico = _dfeitemcombustivel_encerrantenumerobico,
    dfeitemcombustivel_encerrantenumerobomba = _dfeitemcombustivel_encerrantenumerobomba,
    dfeitemcombustivel_encerrantenumerotanque = _dfeitemcombustivel_encerrantenumerotanque,
    dfeitemcombustivel_encerrantevalorinicio = _dfeitemcombustivel_encerrantevalorinicio,
    dfeitemcombustivel_encerrantevalorfim = _dfeitemcombustivel_encerrantevalorfim
  where dfeitem_id = _dfeitem_id;
  if not found then
    insert into dfe_item_combustivel (dfeitem_id, dfeitemcombustivel_codigoanp, dfeitemcombustivel_descricaoanp, dfeitemcombustivel_percentualglp, dfeitemcombustivel_percentualgasnaturalparaglp, dfeitemcombustivel_percentualgasnaturalnacional, dfeitemcombustivel_percentualgasnaturalimportado, dfeitemcombustivel_valorpartida, dfeitemcombustivel_codigocodif, dfeitemcombustivel_quantidadetemperaturaambiente, dfeitemcombustivel_ufconsumo, dfeitemcombustivel_cidebasecalculo, dfeitemcombustivel_cidealiquota, dfeitemcombustivel_cidevalor, dfeitemcombustivel_encerrantenumerobico, dfeitemcombustivel_encerrantenumerobomba, dfeitemcombustivel_encerrantenumerotanque, dfeitemcombustivel_encerrantevalorinicio, dfeitemcombustivel_encerrantevalorfim)
    values (_dfeitem_id, _dfeitemcombustivel_codigoanp, _dfeitemcombustivel_descricaoanp, _dfeitemcombustivel_percentualglp, _dfeitemcombustivel_percentualgasnaturalparaglp, _dfeitemcombustivel_percentualgasnaturalnacional, _dfeitemcombustivel_percentualgasnaturalimportado, _dfeitemcombustivel_valorpartida, _dfeitemcombustivel_codigocodif, _dfeitemcombustivel_quantidadetemperaturaambiente, _dfeitemcombustivel_ufconsumo, _dfeitemcombustivel_cidebasecalculo, _dfeitemcombustivel_cidealiquota, _dfeitemcombustivel_cidevalor, _dfeitemcombustivel_encerrantenumerobico, _dfeitemcombustivel_encerrantenumerobomba, _dfeitemcombustivel_encerrantenumerotanque, _dfeitemcombustivel_encerrantevalorinicio, _dfeitemcombustivel_encerrantevalorfim);
  end if;
end;
$$ language plpgsql;

-- DfeItemCompraAdoPg.Salvar: one row per dfeitem_id, updated when it exists and inserted otherwise.
create or replace function sp_dfe_item_compra(_dfeitem_id bigint, _unidademedida_id integer, _dfeitemcompra_conversao numeric, _dfeitemcompra_quantidadeconvertida numeric, _dfeitemcompra_icmsdestacado numeric, _dfeitemcompra_valorunitario2 numeric) returns void as $$
begin
  update dfe_item_compra set
    unidademedida_id = _unidademedida_id,
    dfeitemcompra_conversao = _dfeitemcompra_conversao,
    dfeitemcompra_quantidadeconvertida = _dfeitemcompra_quantidadeconvertida,
    dfeitemcompra_icmsdestacado = _dfeitemcompra_icmsdestacado,
    dfeitemcompra_valorunitario2 = _dfeitemcompra_valorunitario2
  where dfeitem_id = _dfeitem_id;
  if not found then
    insert into dfe_item_compra (dfeitem_id, unidademedida_id, dfeitemcompra_conversao, dfeitemcompra_quantidadeconvertida, dfeitemcompra_icmsdestacado, dfeitemcompra_valorunitario2)
    values (_dfeitem_id, _unidademedida_id, _dfeitemcompra_conversao, _dfeitemcompra_quantidadeconvertida, _dfeitemcompra_icmsdestacado, _dfeitemcompra_valorunitario2);
  end if;
end;
$$ language plpgsql;

-- DfeItemIcmsAdoPg.Salvar: one row per dfeitem_id, updated when it exists and inserted otherwise.
create or replace function sp_dfe_item_icms(_dfeitem_id bigint, _dfeitemicms_origemmercadoria smallint, _dfeitemicms_icmsmodalidadebc smallint, _dfeitemicms_icmscstcsosn varchar, _dfeitemicms_icmsreducao numeric, _dfeitemicms_icmsbasecalculo numeric, _dfeitemicms_icmsaliquota numeric, _dfeitemicms_icmsvalor numeric, _dfeitemicms_icmscreditosnaliquota numeric, _dfeitemicms_icmscreditosnvalor numeric, _dfeitemicms_icmsdiferimentoaliquota numeric, _dfeitemicms_icmsdiferimentovalor numeric, _dfeitemicms_icmsmotivodesoneracao smallint, _dfeitemicms_icmsvalordesonerado numeric, _dfeitemicms_icmssubstituidovalor numeric, _dfeitemicms_icmsstmodalidadebc smallint, _dfeitemicms_icmssstiva numeric, _dfeitemicms_icmsstreducao numeric, _dfeitemicms_icmsstbasecalculo numeric, _dfeitemicms_icmsstaliquota numeric, _dfeitemicms_icmsstvalor numeric, _dfeitemicms_icmsstretidobasecalculo numeric, _dfeitemicms_icmsstretidovalor numeric, _dfeitemicms_fcpbasecalculo numeric, _dfeitemicms_fcpaliquota numeric, _dfeitemicms_fcpvalor numeric, _dfeitemicms_fcpstbasecalculo numeric, _dfeitemicms_fcpstaliquota numeric, _dfeitemicms_fcpstvalor numeric, _dfeitemicms_pst numeric, _dfeitemicms_fcpstretidobasecalculo numeric, _dfeitemicms_fcpstretidoaliquota numeric, _dfeitemicms_fcpstretidovalor numeric) returns void as $$
begin
  update dfe_item_icms set
    dfeitemicms_origemmercadoria = _dfeitemicms_origemmercadoria,
    dfeitemicms_icmsmodalidadebc = _dfeitemicms_icmsmodalidadebc,
    dfeitemicms_icmscstcsosn = _dfeitemicms_icmscstcsosn,
    dfeitemicms_icmsreducao = _dfeitemicms_icmsreducao,
    dfeitemicms_icmsbasecalculo = _dfeitemicms_icmsbasecalculo,
    dfeitemicms_icmsaliquota = _dfeitemicms_icmsaliquota,
    dfeitemicms_icmsvalor = _dfeitemicms_icmsvalor,
    dfeitemicms_icmscreditosnaliquota = _dfeitemicms_icmscreditosnaliquota,
    dfeitemicms_icmscreditosnvalor = _dfeitemicms_icmscreditosnvalor,
    dfeitemicms_icmsdiferimentoaliquota = _dfeitemicms_icmsdiferimentoaliquota,
    dfeitemicms_icmsdiferimentovalor = _dfeitemicms_icmsdiferimentovalor,
    dfeitemicms_icmsmotivodesoneracao = _dfeitemicms_icmsmotivodesoneracao,
    dfeitemicms_icmsvalordesonerado = _dfeitemicms_icmsvalordesonerado,
    dfeitemicms_icmssubstituidovalor = _dfeitemicms_icmssubstituidovalor,
    dfeitemicms_icmsstmodalidadebc = _dfeitemicms_icmsstmodalidadebc,
    dfeitemicms_icmssstiva = _dfeitemicms_icmssstiva,
    dfeitemicms_icmsstreducao = _dfeitemicms_icmsstreducao,
    dfeitemicms_icmsstbasecalculo = _dfeitemicms_icmsstbasecalculo,
    dfeitemicms_icmsstaliquota = _dfeitemicms_icmsstaliquota,
    dfeitemicms_icmsstvalor = _dfeitemicms_icmsstvalor,
    dfeitemicms_icmsstretidobasecalculo = _dfeitemicms_icmsstretidobasecalculo,
    dfeitemicms_icmsstretidovalor = _dfeitemicms_icmsstretidovalor,
    dfeitemicms_fcpbasecalculo = _dfeitemicms_fcpbasecalculo,
    dfeitemicms_fcpaliquota = _dfeitemicms_fcpaliquota,
    dfeitemicms_fcpvalor = _dfeitemicms_fcpvalor,
    dfeitemicms_fcpstbasecalculo = _dfeitemicms_fcpstbasecalculo,
    dfeitemicms_fcpstaliquota = _dfeitemicms_fcpstaliquota,
    dfeitemicms_fcpstvalor = _dfeitemicms_fcpstvalor,
    dfeitemicms_pst = _dfeitemicms_pst,
    dfeitemicms_fcpstretidobasecalculo = _dfeitemicms_fcpstretidobasecalculo,
    dfeitemicms_fcpstretidoaliquota = _dfeitemicms_fcpstretidoaliquota,
    dfeitemicms_fcpstretidovalor = _dfeitemicms_fcpstretidovalor
  where dfeitem_id = _dfeitem_id;
  if not found then
    insert into dfe_item_icms (dfeitem_id, dfeitemicms_origemmercadoria, dfeitemicms_icmsmodalidadebc, dfeitemicms_icmscstcsosn, dfeitemicms_icmsreducao, dfeitemicms_icmsbasecalculo, dfeitemicms_icmsaliquota, dfeitemicms_icmsvalor, dfeitemicms_icmscreditosnaliquota, dfeitemicms_icmscreditosnvalor, dfeitemicms_icmsdiferimentoaliquota, dfeitemicms_icmsdiferimentovalor, dfeitemicms_icmsmotivodesoneracao, dfeitemicms_icmsvalordesonerado, dfeitemicms_icmssubstituidovalor, dfeitemicms_icmsstmodalidadebc, dfeitemicms_icmssstiva, dfeitemicms_icmsstreducao, dfeitemicms_icmsstbasecalculo, dfeitemicms_icmsstaliquota, dfeitemicms_icmsstvalor, dfeitemicms_icmsstretidobasecalculo, dfeitemicms_icmsstretidovalor, dfeitemicms_fcpbasecalculo, dfeitemicms_fcpaliquota, dfeitemicms_fcpvalor, dfeitemicms_fcpstbasecalculo, dfeitemicms_fcpstaliquota, dfeitemicms_fcpstvalor, dfeitemicms_pst, dfeitemicms_fcpstretidobasecalculo, dfeitemicms_fcpstretidoaliquota, dfeitemicms_fcpstretidovalor)
    values (_dfeitem_id, _dfeitemicms_origemmercadoria, _dfeitemicms_icmsmodalidadebc, _dfeitemicms_icmscstcsosn, _dfeitemicms_icmsreducao, _dfeitemicms_icmsbasecalculo, _dfeitemicms_icmsaliquota, _dfeitemicms_icmsvalor, _dfeitemicms_icmscreditosnaliquota, _dfeitemicms_icmscreditosnvalor, _dfeitemicms_icmsdiferimentoaliquota, _dfeitemicms_icmsdiferimentovalor, _dfeitemicms_icmsmotivodesoneracao, _dfeitemicms_icmsvalordesonerado, _dfeitemicms_icmssubstituidovalor, _dfeitemicms_icmsstmodalidadebc, _dfeitemicms_icmssstiva, _dfeitemicms_icmsstreducao, _dfeitemicms_icmsstbasecalculo, _dfeitemicms_icmsstaliquota, _dfeitemicms_icmsstvalor, _dfeitemicms_icmsstretidobasecalculo, _dfeitemicms_icmsstretidovalor, _dfeitemicms_fcpbasecalculo, _dfeitemicms_fcpaliquota, _dfeitemicms_fcpvalor, _dfeitemicms_fcpstbasecalculo, _dfeitemicms_fcpstaliquota, _dfeitemicms_fcpstvalor, _dfeitemicms_pst, _dfeitemicms_fcpstretidobasecalculo, _dfeitemicms_fcpstretidoaliquota, _dfeitemicms_fcpstretidovalor);
  end if;
end;
$$ language plpgsql;

-- DfeItemIcmsUfDestAdoPg.Salvar: one row per dfeitem_id, updated when it exists and inserted otherwise.
create or replace function sp_dfe_item_icms_uf_dest(_dfeitem_id bigint, _dfeitemicmsufdest_aliquotapartilha numeric, _dfeitemicmsufdest_aliquotainterestadual numeric, _dfeitemicmsufdest_ufremetentevalor numeric, _dfeitemicmsufdest_ufdestinobasecalculo numeric, _dfeitemicmsufdest_ufdestinoaliquotainterna numeric, _dfeitemicmsufdest_ufdestvalor numeric, _dfeitemicmsufdest_fcpufdestinobasecalculo numeric, _dfeitemicmsufdest_fcpufdestinoaliquota numeric, _dfeitemicmsufdest_fcpufdestinovalor numeric) returns void as $$
begin
  update dfe_item_icms_uf_dest set
    dfeitemicmsufdest_aliquotapartilha = _dfeitemicmsufdest_aliquotapartilha,
    dfeitemicmsufdest_aliquotainterestadual = _dfeitemicmsufdest_aliquotainterestadual,
    dfeitemicmsufdest_ufremetentevalor = _dfeitemicmsufdest_ufremetentevalor,
    dfeitemicmsufdest_ufdestinobasecalculo = _dfeitemicmsufdest_ufdestinobasecalculo,
    dfeitemicmsufdest_ufdestinoaliquotainterna = _dfeitemicmsufdest_ufdestinoaliquotainterna,
    dfeitemicmsufdest_ufdestvalor = _dfeitemicmsufdest_ufdestvalor,
    dfeitemicmsufdest_fcpufdestinobasecalculo = _dfeitemicmsufdest_fcpufdestinobasecalculo,
    dfeitemicmsufdest_fcpufdestinoaliquota = _dfeitemicmsufdest_fcpufdestinoaliquota,
    dfeitemicmsufdest_fcpufdestinovalor = _dfeitemicmsufdest_fcpufdestinovalor
  where dfeitem_id = _dfeitem_id;
  if not found then
    insert into dfe_item_icms_uf_dest (dfeitem_id, dfeitemicmsufdest_aliquotapartilha, dfeitemicmsufdest_aliquotainterestadual, dfeitemicmsufdest_ufremetentevalor, dfeitemicmsufdest_ufdestinobasecalculo, dfeitemicmsufdest_ufdestinoaliquotainterna, dfeitemicmsufdest_ufdestvalor, dfeitemicmsufdest_fcpufdestinobasecalculo, dfeitemicmsufdest_fcpufdestinoaliquota, dfeitemicmsufdest_fcpufdestinovalor)
    values (_dfeitem_id, _dfeitemicmsufdest_aliquotapartilha, _dfeitemicmsufdest_aliquotainterestadual, _dfeitemicmsufdest_ufremetentevalor, _dfeitemicmsufdest_ufdestinobasecalculo, _dfeitemicmsufdest_ufdestinoaliquotainterna, _dfeitemicmsufdest_ufdestvalor, _dfeitemicmsufdest_fcpufdestinobasecalculo, _dfeitemicmsufdest_fcpufdestinoaliquota, _dfeitemicmsufdest_fcpufdestinovalor);
  end if;
end;
$$ language plpgsql;

-- DfeItemIiAdoPg.Salvar: one row per dfeitem_id, updated when it exists and inserted otherwise.
create or replace function sp_dfe_item_ii(_dfeitem_id bigint, _dfeitemii_basecalculo numeric, _dfeitemii_valor numeric, _dfeitemii_iof numeric, _dfeitemii_despesasaduaneiras numeric) returns void as $$
begin
  update dfe_item_ii set
    dfeitemii_basecalculo = _dfeitemii_basecalculo,
    dfeitemii_valor = _dfeitemii_valor,
    dfeitemii_iof = _dfeitemii_iof,
    dfeitemii_despesasaduaneiras = _dfeitemii_despesasaduaneiras
  where dfeitem_id = _dfeitem_id;
  if not found then
    insert into dfe_item_ii (dfeitem_id, dfeitemii_basecalculo, dfeitemii_valor, dfeitemii_iof, dfeitemii_despesasaduaneiras)
    values (_dfeitem_id, _dfeitemii_basecalculo, _dfeitemii_valor, _dfeitemii_iof, _dfeitemii_despesasaduaneiras);
  end if;
end;
$$ language plpgsql;

-- DfeItemImpostoDevolAdoPg.Salvar: one row per dfeitem_id, updated when it exists and inserted otherwise.
create or replace function sp_dfe_item_imposto_devol(_dfeitem_id bigint, _dfeitemimpostodevol_percentualdevolvido numeric, _dfeitemimpostodevol_ipidevolvidovalor numeric) returns void as $$
begin
  update dfe_item_imposto_devol set
    dfeitemimpostodevol_percentualdevolvido = _dfeitemimpostodevol_percentualdevolvido,
    dfeitemimpostodevol_ipidevolvidovalor = _dfeitemimpostodevol_ipidevolvidovalor
  where dfeitem_id = _dfeitem_id;
  if not found then
    insert into dfe_item_imposto_devol (dfeitem_id, dfeitemimpostodevol_percentualdevolvido, dfeitemimpostodevol_ipidevolvidovalor)
    values (_dfeitem_id, _dfeitemimpostodevol_percentualdevolvido, _dfeitemimpostodevol_ipidevolvidovalor);
  end if;
end;
$$ language plpgsql;

-- DfeItemIpiAdoPg.Salvar: one row per dfeitem_id, updated when it exists and inserted otherwise.
create or replace function sp_dfe_item_ipi(_dfeitem_id bigint, _dfeitemipi_cst varchar, _dfeitemipi_basecalculo numeric, _dfeitemipi_aliquota numeric, _dfeitemipi_valor numeric, _dfeitemipi_quantidadeunidadetributavel numeric, _dfeitemipi_valorunidadetributavel numeric, "_dfeitemipí_classeenquadramento" varchar, "_dfeitemipí_codigoenquadramento" varchar, "_dfeitemipí_cnpjprodutor" varchar, "_dfeitemipí_selocodigo" varchar, "_dfeitemipí_seloquantidade" integer) returns void as $$
begin
  update dfe_item_ipi set
    dfeitemipi_cst = _dfeitemipi_cst,
    dfeitemipi_basecalculo = _dfeitemipi_basecalculo,
    dfeitemipi_aliquota = _dfeitemipi_aliquota,
    dfeitemipi_valor = _dfeitemipi_valor,
    dfeitemipi_quantidadeunidadetributavel = _dfeitemipi_quantidadeunidadetributavel,
    dfeitemipi_valorunidadetributavel = _dfeitemipi_valorunidadetributavel,
    "dfeitemipí_classeenquadramento" = "_dfeitemipí_classeenquadramento",
    "dfeitemipí_codigoenquadramento" = "_dfeitemipí_codigoenquadramento",
    "dfeitemipí_cnpjprodutor" = "_dfeitemipí_cnpjprodutor",
    "dfeitemipí_selocodigo" = "_dfeitemipí_selocodigo",
    "dfeitemipí_seloquantidade" = "_dfeitemipí_seloquantidade"
  where dfeitem_id = _dfeitem_id;
  if not found then
    insert into dfe_item_ipi (dfeitem_id, dfeitemipi_cst, dfeitemipi_basecalculo, dfeitemipi_aliquota, dfeitemipi_valor, dfeitemipi_quantidadeunidadetributavel, dfeitemipi_valorunidadetributavel, "dfeitemipí_classeenquadramento", "dfeitemipí_codigoenquadramento", "dfeitemipí_cnpjprodutor", "dfeitemipí_selocodigo", "dfeitemipí_seloquantidade")
    values (_dfeitem_id, _dfeitemipi_cst, _dfeitemipi_basecalculo, _dfeitemipi_aliquota, _dfeitemipi_valor, _dfeitemipi_quantidadeunidadetributavel, _dfeitemipi_valorunidadetributavel, "_dfeitemipí_classeenquadramento", "_dfeitemipí_codigoenquadramento", "_dfeitemipí_cnpjprodutor", "_dfeitemipí_selocodigo", "_dfeitemipí_seloquantidade");
  end if;
end;
$$ language plpgsql;

-- DfeItemIssqnAdoPg.Salvar: one row per dfeitem_id, updated when it exists and inserted otherwise.
create or replace function sp_dfe_item_issqn(_dfeitem_id bigint, _dfeitemissqn_basecalculodeducaovalor numeric, _dfeitemissqn_basecalculo numeric, _dfeitemissqn_aliquota numeric, _dfeitemissqn_valorissqn numeric, _dfeitemissqn_ibgemunicipiogerador bigint, _dfeitemissqn_itemlistaservico varchar, _dfeitemissqn_descontoincondicionadovalor numeric, _dfeitemissqn_descontocondicionadovalor numeric, _dfeitemissqn_retencaoissqnvalor numeric, _dfeitemissqn_outrasretencoes numeric, _dfeitemissqn_indicadorissqn smallint, _dfeitemissqn_codigoservicomunicipio varchar, _dfeitemissqn_ibgemunicipioincidencia bigint, _dfeitemissqn_paisservico integer, _dfeitemissqn_numeroprocesso varchar, _dfeitemissqn_indicadorincentivofiscal smallint) returns void as $$
begin
  update dfe_item_issqn set
    dfeitemissqn_basecalculodeducaovalor = _dfeitemissqn_basecalculodeducaovalor,
    dfeitemissqn_basecalculo = _dfeitemissqn_basecalculo,
    dfeitemissqn_aliquota = _dfeitemissqn_aliquota,
    dfeitemissqn_valorissqn = _dfeitemissqn_valorissqn,
    dfeitemissqn_ibgemunicipiogerador = _dfeitemissqn_ibgemunicipiogerador,
    dfeitemissqn_itemlistaservico = _dfeitemissqn_itemlistaservico,
    dfeitemissqn_descontoincondicionadovalor = _dfeitemissqn_descontoincondicionadovalor,
    dfeitemissqn_descontocondicionadovalor = _dfeitemissqn_descontocondicionadovalor,
    dfeitemissqn_retencaoissqnvalor = _dfeitemissqn_retencaoissqnvalor,
    dfeitemissqn_outrasretencoes = _dfeitemissqn_outrasretencoes,
    dfeitemissqn_indicadorissqn = _dfeitemissqn_indicadorissqn,
    dfeitemissqn_codigoservicomunicipio = _dfeitemissqn_codigoservicomunicipio,
    dfeitemissqn_ibgemunicipioincidencia = _dfeitemissqn_ibgemunicipioincidencia,
    dfeitemissqn_paisservico = _dfeitemissqn_paisservico,
    dfeitemissqn_numeroprocesso = _dfeitemissqn_numeroprocesso,
    dfeitemissqn_indicadorincentivofiscal = _dfeitemissqn_indicadorincentivofiscal
  where dfeitem_id = _dfeitem_id;
  if not found then
    insert into dfe_item_issqn (dfeitem_id, dfeitemissqn_basecalculodeducaovalor, dfeitemissqn_basecalculo, dfeitemissqn_aliquota, dfeitemissqn_valorissqn, dfeitemissqn_ibgemunicipiogerador, dfeitemissqn_itemlistaservico, dfeitemissqn_descontoincondicionadovalor, dfeitemissqn_descontocondicionadovalor, dfeitemissqn_retencaoissqnvalor, dfeitemissqn_outrasretencoes, dfeitemissqn_indicadorissqn, dfeitemissqn_codigoservicomunicipio, dfeitemissqn_ibgemunicipioincidencia, dfeitemissqn_paisservico, dfeitemissqn_numeroprocesso, dfeitemissqn_indicadorincentivofiscal)
    values (_dfeitem_id, _dfeitemissqn_basecalculodeducaovalor, _dfeitemissqn_basecalculo, _dfeitemissqn_aliquota, _dfeitemissqn_valorissqn, _dfeitemissqn_ibgemunicipiogerador, _dfeitemissqn_itemlistaservico, _dfeitemissqn_descontoincondicionadovalor, _dfeitemissqn_descontocondicionadovalor, _dfeitemissqn_retencaoissqnvalor, _dfeitemissqn_outrasretencoes, _dfeitemissqn_indicadorissqn, _dfeitemissqn_codigoservicomunicipio, _dfeitemissqn_ibgemunicipioincidencia, _dfeitemissqn_paisservico, _dfeitemissqn_numeroprocesso, _dfeitemissqn_indicadorincentivofiscal);
  end if;
end;
$$ language plpgsql;

-- DfeItemPisAdoPg.Salvar: one row per dfeitem_id, updated when it exists and inserted otherwise.
create or replace function sp_dfe_item_pis(_dfeitem_id bigint, _dfeitempis_cst varchar, _dfeitempis_basecalculo numeric, _dfeitempis_aliquota numeric, _dfeitempis_valor numeric, _dfeitempis_quantidadevendida numeric, _dfeitempis_aliquotaemreais numeric) returns void as $$
begin
  update dfe_item_pis set
    dfeitempis_cst = _dfeitempis_cst,
    dfeitempis_basecalculo = _dfeitempis_basecalculo,
    dfeitempis_aliquota = _dfeitempis_aliquota,
    dfeitempis_valor = _dfeitempis_valor,
    dfeitempis_quantidadevendida = _dfeitempis_quantidadevendida,
    dfeitempis_aliquotaemreais = _dfeitempis_aliquotaemreais
  where dfeitem_id = _dfeitem_id;
  if not found then
    insert into dfe_item_pis (dfeitem_id, dfeitempis_cst, dfeitempis_basecalculo, dfeitempis_aliquota, dfeitempis_valor, dfeitempis_quantidadevendida, dfeitempis_aliquotaemreais)
    values (_dfeitem_id, _dfeitempis_cst, _dfeitempis_basecalculo, _dfeitempis_aliquota, _dfeitempis_valor, _dfeitempis_quantidadevendida, _dfeitempis_aliquotaemreais);
  end if;
end;
$$ language plpgsql;

-- DfeItemPisStAdoPg.Salvar: one row per dfeitem_id, updated when it exists and inserted otherwise.
create or replace function sp_dfe_item_pis_st(_dfeitem_id bigint, _dfeitempisst_basecalculo numeric, _dfeitempisst_aliquota numeric, _dfeitempisst_quantidadevendida numeric, _dfeitempisst_aliquotaemreais numeric, _dfeitempisst_valor numeric) returns void as $$
begin
  update dfe_item_pis_st set
    dfeitempisst_basecalculo = _dfeitempisst_basecalculo,
    dfeitempisst_aliquota = _dfeitempisst_aliquota,
    dfeitempisst_quantidadevendida = _dfeitempisst_quantidadevendida,
    dfeitempisst_aliquotaemreais = _dfeitempisst_aliquotaemreais,
    dfeitempisst_valor = _dfeitempisst_valor
  where dfeitem_id = _dfeitem_id;
  if not found then
    insert into dfe_item_pis_st (dfeitem_id, dfeitempisst_basecalculo, dfeitempisst_aliquota, dfeitempisst_quantidadevendida, dfeitempisst_aliquotaemreais, dfeitempisst_valor)
    values (_dfeitem_id, _dfeitempisst_basecalculo, _dfeitempisst_aliquota, _dfeitempisst_quantidadevendida, _dfeitempisst_aliquotaemreais, _dfeitempisst_valor);
  end if;
end;
$$ language plpgsql;

-- DfeItemVeiculoNovoAdoPg.Salvar: one row per dfeitem_id, updated when it exists and inserted otherwise.
create or replace function sp_dfe_item_veiculo_novo(_dfeitem_id bigint, _dfeitemveiculonovo_tipooperacao smallint, _dfeitemveiculonovo_chassi varchar, _dfeitemveiculonovo_codigocor varchar, _dfeitemveiculonovo_descricaocor varchar, _dfeitemveiculonovo_potenciamotorcv varchar, _dfeitemveiculonovo_cilindradas varchar, _dfeitemveiculonovo_pesobruto numeric, _dfeitemveiculonovo_pesoliquido numeric, _dfeitemveiculonovo_numerioserie varchar, _dfeitemveiculonovo_tipocombustivel varchar, _dfeitemveiculonovo_numeromotor varchar, _dfeitemveiculonovo_cmt varchar, _dfeitemveiculonovo_distanciaeixos varchar, _dfeitemveiculonovo_anomodelo integer, _dfeitemveiculonovo_anofabricacao integer, _dfeitemveiculonovo_tipopintura varchar, _dfeitemveiculonovo_tipoveiculo varchar, _dfeitemveiculonovo_especieveiculo varchar, _dfeitemveiculonovo_condicaovin smallint, _dfeitemveiculonovo_condicaoveiculo smallint, _dfeitemveiculonovo_codigomarcamodelo varchar, _dfeitemveiculonovo_codigocordenatram varchar, _dfeitemveiculonovo_capacidadelotacao integer, _dfeitemveiculonovo_tiporestricao smallint) returns void as $$
begin
  update dfe_item_veiculo_novo set
    dfeitemveiculonovo_tipooperacao = _dfeitemveiculonovo_tipooperacao,
    dfeitemveiculonovo_chassi = _dfeitemveiculonovo_chassi,
    dfeitemveiculonovo_codigocor = _dfeitemveiculonovo_codigocor,
    dfeitemveiculonovo_descricaocor = _dfeitemveiculonovo_descricaocor,
    dfeitemveiculonovo_potenciamotorcv = _dfeitemveiculonovo_potenciamotorcv,
    dfeitemveiculonovo_cilindradas = _dfeitemveiculonovo_cilindradas,
    dfeitemveiculonovo_pesobruto = _dfeitemveiculonovo_pesobruto,
    dfeitemveiculonovo_pesoliquido = _dfeitemveiculonovo_pesoliquido,
    dfeitemveiculonovo_numerioserie = _dfeitemveiculonovo_numerioserie,
    dfeitemveiculonovo_tipocombustivel = _dfeitemveiculonovo_tipocombustivel,
    dfeitemveiculonovo_numeromotor = _dfeitemveiculonovo_numeromotor,
    dfeitemveiculonovo_cmt = _dfeitemveiculonovo_cmt,
    dfeitemveiculonovo_distanciaeixos = _dfeitemveiculonovo_distanciaeixos,
    dfeitemveiculonovo_anomodelo = _dfeitemveiculonovo_anomodelo,
    dfeitemveiculonovo_anofabricacao = _dfeitemveiculonovo_anofabricacao,
    dfeitemveiculonovo_tipopintura = _dfeitemveiculonovo_tipopintura,
    dfeitemveiculonovo_tipoveiculo = _dfeitemveiculonovo_tipoveiculo,
    dfeitemveiculonovo_especieveiculo = _dfeitemveiculonovo_especieveiculo,
    dfeitemveiculonovo_condicaovin = _dfeitemveiculonovo_condicaovin,
    dfeitemveiculonovo_condicaoveiculo = _dfeitemveiculonovo_condicaoveiculo,
    dfeitemveiculonovo_codigomarcamodelo = _dfeitemveiculonovo_codigomarcamodelo,
    dfeitemveiculonovo_codigocordenatram = _dfeitemveiculonovo_codigocordenatram,
    dfeitemveiculonovo_capacidadelotacao = _dfeitemveiculonovo_capacidadelotacao,
    dfeitemveiculonovo_tiporestricao = _dfeitemveiculonovo_tiporestricao
  where dfeitem_id = _dfeitem_id;
  if not found then
    insert into dfe_item_veiculo_novo (dfeitem_id, dfeitemveiculonovo_tipooperacao, dfeitemveiculonovo_chassi, dfeitemveiculonovo_codigocor, dfeitemveiculonovo_descricaocor, dfeitemveiculonovo_potenciamotorcv, dfeitemveiculonovo_cilindradas, dfeitemveiculonovo_pesobruto, dfeitemveiculonovo_pesoliquido, dfeitemveiculonovo_numerioserie, dfeitemveiculonovo_tipocombustivel, dfeitemveiculonovo_numeromotor, dfeitemveiculonovo_cmt, dfeitemveiculonovo_distanciaeixos, dfeitemveiculonovo_anomodelo, dfeitemveiculonovo_anofabricacao, dfeitemveiculonovo_tipopintura, dfeitemveiculonovo_tipoveiculo, dfeitemveiculonovo_especieveiculo, dfeitemveiculonovo_condicaovin, dfeitemveiculonovo_condicaoveiculo, dfeitemveiculonovo_codigomarcamodelo, dfeitemveiculonovo_codigocordenatram, dfeitemveiculonovo_capacidadelotacao, dfeitemveiculonovo_tiporestricao)
    values (_dfeitem_id, _dfeitemveiculonovo_tipooperacao, _dfeitemveiculonovo_chassi, _dfeitemveiculonovo_codigocor, _dfeitemveiculonovo_descricaocor, _dfeitemveiculonovo_potenciamotorcv, _dfeitemveiculonovo_cilindradas, _dfeitemveiculonovo_pesobruto, _dfeitemveiculonovo_pesoliquido, _dfeitemveiculonovo_numerioserie, _dfeitemveiculonovo_tipocombustivel, _dfeitemveiculonovo_numeromotor, _dfeitemveiculonovo_cmt, _dfeitemveiculonovo_distanciaeixos, _dfeitemveiculonovo_anomodelo, _dfeitemveiculonovo_anofabricacao, _dfeitemveiculonovo_tipopintura, _dfeitemveiculonovo_tipoveiculo, _dfeitemveiculonovo_especieveiculo, _dfeitemveiculonovo_condicaovin, _dfeitemveiculonovo_condicaoveiculo, _dfeitemveiculonovo_codigomarcamodelo, _dfeitemveiculonovo_codigocordenatram, _dfeitemveiculonovo_capacidadelotacao, _dfeitemveiculonovo_tiporestricao);
  end if;
end;
$$ language plpgsql;

-- DfeItemIbsCbsAdoPg.Salvar: one row per dfeitem_id, updated when it exists and inserted otherwise.
create or replace function sp_dfe_item_ibscbs(_dfeitem_id bigint, _dfeitemibscbs_cst integer, _dfeitemibscbs_classtrib integer, _dfeitemibscbs_basecalculo numeric, _dfeitemibscbs_ibsuf_aliquota numeric, _dfeitemibscbs_ibsuf_valor numeric, _dfeitemibscbs_ibsuf_diferimentoaliquota numeric, _dfeitemibscbs_ibsuf_diferimentovalor numeric, _dfeitemibscbs_ibsuf_reducaoaliquota numeric, _dfeitemibscbs_ibsuf_efetivaaliquota numeric, _dfeitemibscbs_ibsmun_aliquota numeric, _dfeitemibscbs_ibsmun_valor numeric, _dfeitemibscbs_ibsmun_diferimentoaliquota numeric, _dfeitemibscbs_ibsmun_diferimentovalor numeric, _dfeitemibscbs_ibsmun_reducaoaliquota numeric, _dfeitemibscbs_ibsmun_efetivaaliquota numeric, _dfeitemibscbs_cbs_aliquota numeric, _dfeitemibscbs_cbs_valor numeric, _dfeitemibscbs_cbs_diferimentoaliquota numeric, _dfeitemibscbs_cbs_diferimentovalor numeric, _dfeitemibscbs_cbs_reducaoaliquota numeric, _dfeitemibscbs_cbs_efetivaaliquota numeric, _dfeitemibscbs_mono_basecalculoquantidade numeric, _dfeitemibscbs_mono_ibsadrem numeric, _dfeitemibscbs_mono_ibsvalor numeric, _dfeitemibscbs_mono_cbsadrem numeric, _dfeitemibscbs_mono_cbsvalor numeric, _dfeitemibscbs_monoret_basecalculoquantidade numeric, _dfeitemibscbs_monoret_ibsadrem numeric, _dfeitemibscbs_monoret_ibsvalor numeric, _dfeitemibscbs_monoret_cbsadrem numeric, _dfeitemibscbs_monoret_cbsvalor numeric) returns void as $$
begin
  update dfe_item_ibscbs set
    dfeitemibscbs_cst = _dfeitemibscbs_cst,
    dfeitemibscbs_classtrib = _dfeitemibscbs_classtrib,
    dfeitemibscbs_basecalculo = _dfeitemibscbs_basecalculo,
    dfeitemibscbs_ibsuf_aliquota = _dfeitemibscbs_ibsuf_aliquota,
    dfeitemibscbs_ibsuf_valor = _dfeitemibscbs_ibsuf_valor,
    dfeitemibscbs_ibsuf_diferimentoaliquota = _dfeitemibscbs_ibsuf_diferimentoaliquota,
    dfeitemibscbs_ibsuf_diferimentovalor = _dfeitemibscbs_ibsuf_diferimentovalor,
    dfeitemibscbs_ibsuf_reducaoaliquota = _dfeitemibscbs_ibsuf_reducaoaliquota,
    dfeitemibscbs_ibsuf_efetivaaliquota = _dfeitemibscbs_ibsuf_efetivaaliquota,
    dfeitemibscbs_ibsmun_aliquota = _dfeitemibscbs_ibsmun_aliquota,
    dfeitemibscbs_ibsmun_valor = _dfeitemibscbs_ibsmun_valor,
    dfeitemibscbs_ibsmun_diferimentoaliquota = _dfeitemibscbs_ibsmun_diferimentoaliquota,
    dfeitemibscbs_ibsmun_diferimentovalor = _dfeitemibscbs_ibsmun_diferimentovalor,
    dfeitemibscbs_ibsmun_reducaoaliquota = _dfeitemibscbs_ibsmun_reducaoaliquota,
    dfeitemibscbs_ibsmun_efetivaaliquota = _dfeitemibscbs_ibsmun_efetivaaliquota,
    dfeitemibscbs_cbs_aliquota = _dfeitemibscbs_cbs_aliquota,
    dfeitemibscbs_cbs_valor = _dfeitemibscbs_cbs_valor,
    dfeitemibscbs_cbs_diferimentoaliquota = _dfeitemibscbs_cbs_diferimentoaliquota,
    dfeitemibscbs_cbs_diferimentovalor = _dfeitemibscbs_cbs_diferimentovalor,
    dfeitemibscbs_cbs_reducaoaliquota = _dfeitemibscbs_cbs_reducaoaliquota,
    dfeitemibscbs_cbs_efetivaaliquota = _dfeitemibscbs_cbs_efetivaaliquota,
    dfeitemibscbs_mono_basecalculoquantidade = _dfeitemibscbs_mono_basecalculoquantidade,
    dfeitemibscbs_mono_ibsadrem = _dfeitemibscbs_mono_ibsadrem,
    dfeitemibscbs_mono_ibsvalor = _dfeitemibscbs_mono_ibsvalor,
    dfeitemibscbs_mono_cbsadrem = _dfeitemibscbs_mono_cbsadrem,
    dfeitemibscbs_mono_cbsvalor = _dfeitemibscbs_mono_cbsvalor,
    dfeitemibscbs_monoret_basecalculoquantidade = _dfeitemibscbs_monoret_basecalculoquantidade,
    dfeitemibscbs_monoret_ibsadrem = _dfeitemibscbs_monoret_ibsadrem,
    dfeitemibscbs_monoret_ibsvalor = _dfeitemibscbs_monoret_ibsvalor,
    dfeitemibscbs_monoret_cbsadrem = _dfeitemibscbs_monoret_cbsadrem,
    dfeitemibscbs_monoret_cbsvalor = _dfeitemibscbs_monoret_cbsvalor
  where dfeitem_id = _dfeitem_id;
  if not found then
    insert into dfe_item_ibscbs (dfeitem_id, dfeitemibscbs_cst, dfeitemibscbs_classtrib, dfeitemibscbs_basecalculo, dfeitemibscbs_ibsuf_aliquota, dfeitemibscbs_ibsuf_valor, dfeitemibscbs_ibsuf_diferimentoaliquota, dfeitemibscbs_ibsuf_diferimentovalor, dfeitemibscbs_ibsuf_reducaoaliquota, dfeitemibscbs_ibsuf_efetivaaliquota, dfeitemibscbs_ibsmun_aliquota, dfeitemibscbs_ibsmun_valor, dfeitemibscbs_ibsmun_diferimentoaliquota, dfeitemibscbs_ibsmun_diferimentovalor, dfeitemibscbs_ibsmun_reducaoaliquota, dfeitemibscbs_ibsmun_efetivaaliquota, dfeitemibscbs_cbs_aliquota, dfeitemibscbs_cbs_valor, dfeitemibscbs_cbs_diferimentoaliquota, dfeitemibscbs_cbs_diferimentovalor, dfeitemibscbs_cbs_reducaoaliquota, dfeitemibscbs_cbs_efetivaaliquota, dfeitemibscbs_mono_basecalculoquantidade, dfeitemibscbs_mono_ibsadrem, dfeitemibscbs_mono_ibsvalor, dfeitemibscbs_mono_cbsadrem, dfeitemibscbs_mono_cbsvalor, dfeitemibscbs_monoret_basecalculoquantidade, dfeitemibscbs_monoret_ibsadrem, dfeitemibscbs_monoret_ibsvalor, dfeitemibscbs_monoret_cbsadrem, dfeitemibscbs_monoret_cbsvalor)
    values (_dfeitem_id, _dfeitemibscbs_cst, _dfeitemibscbs_classtrib, _dfeitemibscbs_basecalculo, _dfeitemibscbs_ibsuf_aliquota, _dfeitemibscbs_ibsuf_valor, _dfeitemibscbs_ibsuf_diferimentoaliquota, _dfeitemibscbs_ibsuf_diferimentovalor, _dfeitemibscbs_ibsuf_reducaoaliquota, _dfeitemibscbs_ibsuf_efetivaaliquota, _dfeitemibscbs_ibsmun_aliquota, _dfeitemibscbs_ibsmun_valor, _dfeitemibscbs_ibsmun_diferimentoaliquota, _dfeitemibscbs_ibsmun_diferimentovalor, _dfeitemibscbs_ibsmun_reducaoaliquota, _dfeitemibscbs_ibsmun_efetivaaliquota, _dfeitemibscbs_cbs_aliquota, _dfeitemibscbs_cbs_valor, _dfeitemibscbs_cbs_diferimentoaliquota, _dfeitemibscbs_cbs_diferimentovalor, _dfeitemibscbs_cbs_reducaoaliquota, _dfeitemibscbs_cbs_efetivaaliquota, _dfeitemibscbs_mono_basecalculoquantidade, _dfeitemibscbs_mono_ibsadrem, _dfeitemibscbs_mono_ibsvalor, _dfeitemibscbs_mono_cbsadrem, _dfeitemibscbs_mono_cbsvalor, _dfeitemibscbs_monoret_basecalculoquantidade, _dfeitemibscbs_monoret_ibsadrem, _dfeitemibscbs_monoret_ibsvalor, _dfeitemibscbs_monoret_cbsadrem, _dfeitemibscbs_monoret_cbsvalor);
  end if;
end;
$$ language plpgsql;

-- DfeItemCompraAtendimentoAdoPg.Salvar: one row per dfeitem_id, comprapedidoitem_id, updated when it exists and inserted otherwise.
create or replace function sp_dfe_item_compraatendimento(_dfeitem_id bigint, _comprapedidoitem_id bigint, _dfeitematendimento_quantidade numeric) returns void as $$
begin
  update dfe_item_compraatendimento set
    dfeitematendimento_quantidade = _dfeitematendimento_quantidade
  where dfeitem_id = _dfeitem_id and comprapedidoitem_id = _comprapedidoitem_id;
  if not found then
    insert into dfe_item_compraatendimento (dfeitem_id, comprapedidoitem_id, dfeitematendimento_quantidade)
    values (_dfeitem_id, _comprapedidoitem_id, _dfeitematendimento_quantidade);
  end if;
end;
$$ language plpgsql;

-- DfeItemEstoqueAdoPg.Salvar: a new row when _dfeitemestoque_id is 0, otherwise an update of that row.
create or replace function sp_dfe_item_estoque(_dfeitemestoque_id bigint, _dfeitem_id bigint, _deposito_id integer, _dfeitemestoque_lote varchar, _dfeitemestoque_quantidade numeric) returns void as $$
begin
  if coalesce(_dfeitemestoque_id, 0) = 0 then
    insert into dfe_item_estoque (dfeitem_id, deposito_id, dfeitemestoque_lote, dfeitemestoque_quantidade)
    values (_dfeitem_id, _deposito_id, _dfeitemestoque_lote, _dfeitemestoque_quantidade);
  else
    update dfe_item_estoque set
      dfeitem_id = _dfeitem_id,
      deposito_id = _deposito_id,
      dfeitemestoque_lote = _dfeitemestoque_lote,
      dfeitemestoque_quantidade = _dfeitemestoque_quantidade
    where dfeitemestoque_id = _dfeitemestoque_id;
  end if;
end;
$$ language plpgsql;

-- DfeItemExportacaoAdoPg.Salvar: one row per dfeitem_id, dfeitemexportacao_numerodrawback, updated when it exists and inserted otherwise.
create or replace function sp_dfe_item_exportacao(_dfeitem_id bigint, _dfeitemexportacao_numerodrawback varchar, _dfeitemexportacao_numeroregistro varchar, _dfeitemexportacao_chaveacessonferecebida varchar, _dfeitemexportacao_quantidadeitemexportado numeric) returns void as $$
begin
  update dfe_item_exportacao set
    dfeitemexportacao_numeroregistro = _dfeitemexportacao_numeroregistro,
    dfeitemexportacao_chaveacessonferecebida = _dfeitemexportacao_chaveacessonferecebida,
    dfeitemexportacao_quantidadeitemexportado = _dfeitemexportacao_quantidadeitemexportado
  where dfeitem_id = _dfeitem_id and dfeitemexportacao_numerodrawback = _dfeitemexportacao_numerodrawback;
  if not found then
    insert into dfe_item_exportacao (dfeitem_id, dfeitemexportacao_numerodrawback, dfeitemexportacao_numeroregistro, dfeitemexportacao_chaveacessonferecebida, dfeitemexportacao_quantidadeitemexportado)
    values (_dfeitem_id, _dfeitemexportacao_numerodrawback, _dfeitemexportacao_numeroregistro, _dfeitemexportacao_chaveacessonferecebida, _dfeitemexportacao_quantidadeitemexportado);
  end if;
end;
$$ language plpgsql;

-- DfeItemImportacaoAdoPg.Salvar: one row per dfeitem_id, dfeitemimportacao_numerodocumento, updated when it exists and inserted otherwise.
create or replace function sp_dfe_item_importacao(_dfeitem_id bigint, _dfeitemimportacao_numerodocumento varchar, _dfeitemimportacao_dataregistrodocumento date, _dfeitemimportacao_localdesembaraco varchar, _dfeitemimportacao_ufdesembaraco varchar, _dfeitemimportacao_datadesembaraco date, _dfeitemimportacao_tipotransporteinternacional smallint, _dfeitemimportacao_valorafrmm numeric, _dfeitemimportacao_tipointermediacao smallint, _dfeitemimportacao_cnpjadquirente varchar, _dfeitemimportacao_ufadquirente varchar, _dfeitemimportacao_codigoexportador varchar) returns void as $$
begin
  update dfe_item_importacao set
    dfeitemimportacao_dataregistrodocumento = _dfeitemimportacao_dataregistrodocumento,
    dfeitemimportacao_localdesembaraco = _dfeitemimportacao_localdesembaraco,
    dfeitemimportacao_ufdesembaraco = _dfeitemimportacao_ufdesembaraco,
    dfeitemimportacao_datadesembaraco = _dfeitemimportacao_datadesembaraco,
    dfeitemimportacao_tipotransporteinternacional = _dfeitemimportacao_tipotransporteinternacional,
    dfeitemimportacao_valorafrmm = _dfeitemimportacao_valorafrmm,
    dfeitemimportacao_tipointermediacao = _dfeitemimportacao_tipointermediacao,
    dfeitemimportacao_cnpjadquirente = _dfeitemimportacao_cnpjadquirente,
    dfeitemimportacao_ufadquirente = _dfeitemimportacao_ufadquirente,
    dfeitemimportacao_codigoexportador = _dfeitemimportacao_codigoexportador
  where dfeitem_id = _dfeitem_id and dfeitemimportacao_numerodocumento = _dfeitemimportacao_numerodocumento;
  if not found then
    insert into dfe_item_importacao (dfeitem_id, dfeitemimportacao_numerodocumento, dfeitemimportacao_dataregistrodocumento, dfeitemimportacao_localdesembaraco, dfeitemimportacao_ufdesembaraco, dfeitemimportacao_datadesembaraco, dfeitemimportacao_tipotransporteinternacional, dfeitemimportacao_valorafrmm, dfeitemimportacao_tipointermediacao, dfeitemimportacao_cnpjadquirente, dfeitemimportacao_ufadquirente, dfeitemimportacao_codigoexportador)
    values (_dfeitem_id, _dfeitemimportacao_numerodocumento, _dfeitemimportacao_dataregistrodocumento, _dfeitemimportacao_localdesembaraco, _dfeitemimportacao_ufdesembaraco, _dfeitemimportacao_datadesembaraco, _dfeitemimportacao_tipotransporteinternacional, _dfeitemimportacao_valorafrmm, _dfeitemimportacao_tipointermediacao, _dfeitemimportacao_cnpjadquirente, _dfeitemimportacao_ufadquirente, _dfeitemimportacao_codigoexportador);
  end if;
end;
$$ language plpgsql;

-- DfeItemImportacaoAdicaoAdoPg.Salvar: one row per dfeitem_id, dfeitemimportacaoadicao_numerodocumento, dfeitemimportacaoadicao_numeroadicao, updated when it exists and inserted otherwise.
create or replace function sp_dfe_item_importacao_adicao(_dfeitemimportacao_id bigint, _dfeitemimportacaoadicao_numerodocumento varchar, _dfeitemimportacaoadicao_numeroadicao integer, _dfeitemimportacaoadicao_sequencial integer, _dfeitemimportacaoadicao_codigofabricante varchar, _dfeitemimportacaoadicao_valordescontodi numeric, _dfeitemimportacaoadicao_numerodrawback varchar) returns void as $$
begin
  update dfe_item_importacao_adicao set
    dfeitemimportacaoadicao_sequencial = _dfeitemimportacaoadicao_sequencial,
    dfeitemimportacaoadicao_codigofabricante = _dfeitemimportacaoadicao_codigofabricante,
    dfeitemimportacaoadicao_valordescontodi = _dfeitemimportacaoadicao_valordescontodi,
    dfeitemimportacaoadicao_numerodrawback = _dfeitemimportacaoadicao_numerodrawback
  where dfeitem_id = _dfeitemimportacao_id and dfeitemimportacaoadicao_numerodocumento = _dfeitemimportacaoadicao_numerodocumento and dfeitemimportacaoadicao_numeroadicao = _dfeitemimportacaoadicao_numeroadicao;
  if not found then
    insert into dfe_item_importacao_adicao (dfeitem_id, dfeitemimportacaoadicao_numerodocumento, dfeitemimportacaoadicao_numeroadicao, dfeitemimportacaoadicao_sequencial, dfeitemimportacaoadicao_codigofabricante, dfeitemimportacaoadicao_valordescontodi, dfeitemimportacaoadicao_numerodrawback)
    values (_dfeitemimportacao_id, _dfeitemimportacaoadicao_numerodocumento, _dfeitemimportacaoadicao_numeroadicao, _dfeitemimportacaoadicao_sequencial, _dfeitemimportacaoadicao_codigofabricante, _dfeitemimportacaoadicao_valordescontodi, _dfeitemimportacaoadicao_numerodrawback);
  end if;
end;
$$ language plpgsql;

-- DfeItemMedicamentoAdoPg.Salvar: a new row when _dfeitemmedicamento_id is 0, otherwise an update of that row; the id comes back in _id.
create or replace function sp_dfe_item_medicamento(_dfeitemmedicamento_id bigint, _dfeitem_id bigint, _dfeitemmedicamento_codigoanvisa varchar, _dfeitemmedicamento_valormaximoconsumidor numeric, _dfeitemmedicamento_motivoisencao varchar, _dfeitemmedicamento_numerolote varchar, _dfeitemmedicamento_quantidadelote numeric, _dfeitemmedicamento_datafabricacao date, _dfeitemmedicamento_datavalidade date, OUT _id bigint) as $$
begin
  if coalesce(_dfeitemmedicamento_id, 0) = 0 then
    insert into dfe_item_medicamento (dfeitem_id, dfeitemmedicamento_codigoanvisa, dfeitemmedicamento_valormaximoconsumidor, dfeitemmedicamento_motivoisencao, dfeitemmedicamento_numerolote, dfeitemmedicamento_quantidadelote, dfeitemmedicamento_datafabricacao, dfeitemmedicamento_datavalidade)
    values (_dfeitem_id, _dfeitemmedicamento_codigoanvisa, _dfeitemmedicamento_valormaximoconsumidor, _dfeitemmedicamento_motivoisencao, _dfeitemmedicamento_numerolote, _dfeitemmedicamento_quantidadelote, _dfeitemmedicamento_datafabricacao, _dfeitemmedicamento_datavalidade)
    returning dfeitemmedicamento_id into _id;
  else
    update dfe_item_medicamento set
      dfeitem_id = _dfeitem_id,
      dfeitemmedicamento_codigoanvisa = _dfeitemmedicamento_codigoanvisa,
      dfeitemmedicamento_valormaximoconsumidor = _dfeitemmedicamento_valormaximoconsumidor,
      dfeitemmedicamento_motivoisencao = _dfeitemmedicamento_motivoisencao,
      dfeitemmedicamento_numerolote = _dfeitemmedicamento_numerolote,
      dfeitemmedicamento_quantidadelote = _dfeitemmedicamento_quantidadelote,
      dfeitemmedicamento_datafabricacao = _dfeitemmedicamento_datafabricacao,
      dfeitemmedicamento_datavalidade = _dfeitemmedicamento_datavalidade
    where dfeitemmedicamento_id = _dfeitemmedicamento_id;
    _id := _dfeitemmedicamento_id;
  end if;
end;
$$ language plpgsql;

-- DfeItemRastroAdoPg.Salvar: one row per dfeitem_id, dfeitemrastro_numerolote, updated when it exists and inserted otherwise.
create or replace function sp_dfe_item_rastro(_dfeitem_id bigint, _dfeitemrastro_numerolote varchar, _dfeitemrastro_quantidadelote numeric, _dfeitemrastro_datafabricacao date, _dfeitemrastro_datavalidade date, _dfeitemrastro_codigoagregacao varchar) returns void as $$
begin
  update dfe_item_rastro set
    dfeitemrastro_quantidadelote = _dfeitemrastro_quantidadelote,
    dfeitemrastro_datafabricacao = _dfeitemrastro_datafabricacao,
    dfeitemrastro_datavalidade = _dfeitemrastro_datavalidade,
    dfeitemrastro_codigoagregacao = _dfeitemrastro_codigoagregacao
  where dfeitem_id = _dfeitem_id and dfeitemrastro_numerolote = _dfeitemrastro_numerolote;
  if not found then
    insert into dfe_item_rastro (dfeitem_id, dfeitemrastro_numerolote, dfeitemrastro_quantidadelote, dfeitemrastro_datafabricacao, dfeitemrastro_datavalidade, dfeitemrastro_codigoagregacao)
    values (_dfeitem_id, _dfeitemrastro_numerolote, _dfeitemrastro_quantidadelote, _dfeitemrastro_datafabricacao, _dfeitemrastro_datavalidade, _dfeitemrastro_codigoagregacao);
  end if;
end;
$$ language plpgsql;

-- DfeNfeNsuAdoPg.Salvar: a new row when _dfenfensu_id is 0, otherwise an update of that row; the id comes back in _id.
create or replace function sp_dfe_nfensu(_dfenfensu_id bigint, _empresa_id integer, _dfenfensu_nsu bigint, _dfenfensu_datahoraconsulta timestamptz, _dfenfensu_isnfe smallint, _dfenfensu_descricao varchar, _dfenfensu_emitentecnpj varchar, _dfenfensu_emitenterazaosocial varchar, _dfenfensu_nfechave varchar, _dfenfensu_nfenumero bigint, _dfenfensu_nfeemissao date, _dfenfensu_nfevalor numeric, _dfenfensu_nfesituacao smallint, OUT _id bigint) as $$
begin
  if coalesce(_dfenfensu_id, 0) = 0 then
    insert into dfe_nfensu (empresa_id, dfenfensu_nsu, dfenfensu_datahoraconsulta, dfenfensu_isnfe, dfenfensu_descricao, dfenfensu_emitentecnpj, dfenfensu_emitenterazaosocial, dfenfensu_nfechave, dfenfensu_nfenumero, dfenfensu_nfeemissao, dfenfensu_nfevalor, dfenfensu_nfesituacao)
    values (_empresa_id, _dfenfensu_nsu, _dfenfensu_datahoraconsulta, _dfenfensu_isnfe, _dfenfensu_descricao, _dfenfensu_emitentecnpj, _dfenfensu_emitenterazaosocial, _dfenfensu_nfechave, _dfenfensu_nfenumero, _dfenfensu_nfeemissao, _dfenfensu_nfevalor, _dfenfensu_nfesituacao)
    returning dfenfensu_id into _id;
  else
    update dfe_nfensu set
      empresa_id = _empresa_id,
      dfenfensu_nsu = _dfenfensu_nsu,
      dfenfensu_datahoraconsulta = _dfenfensu_datahoraconsulta,
      dfenfensu_isnfe = _dfenfensu_isnfe,
      dfenfensu_descricao = _dfenfensu_descricao,
      dfenfensu_emitentecnpj = _dfenfensu_emitentecnpj,
      dfenfensu_emitenterazaosocial = _dfenfensu_emitenterazaosocial,
      dfenfensu_nfechave = _dfenfensu_nfechave,
      dfenfensu_nfenumero = _dfenfensu_nfenumero,
      dfenfensu_nfeemissao = _dfenfensu_nfeemissao,
      dfenfensu_nfevalor = _dfenfensu_nfevalor,
      dfenfensu_nfesituacao = _dfenfensu_nfesituacao
    where dfenfensu_id = _dfenfensu_id;
    _id := _dfenfensu_id;
  end if;
end;
$$ language plpgsql;

-- DfeNumeracaoAdoPg.Salvar: one row per empresa_id, dfenumeracao_modelo, dfenumeracao_serie, updated when it exists and inserted otherwise.
create or replace function sp_dfe_numeracao(_empresa_id integer, _dfenumeracao_modelo smallint, _dfenumeracao_serie smallint, _dfenumeracao_numero bigint) returns void as $$
begin
  update dfe_numeracao set
    dfenumeracao_numero = _dfenumeracao_numero
  where empresa_id = _empresa_id and dfenumeracao_modelo = _dfenumeracao_modelo and dfenumeracao_serie = _dfenumeracao_serie;
  if not found then
    insert into dfe_numeracao (empresa_id, dfenumeracao_modelo, dfenumeracao_serie, dfenumeracao_numero)
    values (_empresa_id, _dfenumeracao_modelo, _dfenumeracao_serie, _dfenumeracao_numero);
  end if;
end;
$$ language plpgsql;

-- DfePagamentoAdoPg.Salvar: one row per dfe_id, updated when it exists and inserted otherwise.
create or replace function sp_dfe_pagamento(_dfe_id bigint, _dfepagamento_troco numeric) returns void as $$
begin
  update dfe_pagamento set
    dfepagamento_troco = _dfepagamento_troco
  where dfe_id = _dfe_id;
  if not found then
    insert into dfe_pagamento (dfe_id, dfepagamento_troco)
    values (_dfe_id, _dfepagamento_troco);
  end if;
end;
$$ language plpgsql;

-- DfePagamentoDetalheAdoPg.Salvar: a new row when _dfepagamentodetalhe_id is 0, otherwise an update of that row; the id comes back in _id.
create or replace function sp_dfe_pagamento_detalhe(_dfepagamentodetalhe_id bigint, _dfe_id bigint, _dfepagamentodetalhe_tipo smallint, _dfepagamentodetalhe_forma smallint, _dfepagamentodetalhe_valor numeric, _dfepagamentodetalhe_integradoautomacao smallint, _dfepagamentodetalhe_cnpjcredenciadora varchar, _dfepagamentodetalhe_bandeira smallint, _dfepagamentodetalhe_codigoautorizacao varchar, OUT _id bigint) as $$
begin
  if coalesce(_dfepagamentodetalhe_id, 0) = 0 then
    insert into dfe_pagamento_detalhe (dfe_id, dfepagamentodetalhe_tipo, dfepagamentodetalhe_forma, dfepagamentodetalhe_valor, dfepagamentodetalhe_integradoautomacao, dfepagamentodetalhe_cnpjcredenciadora, dfepagamentodetalhe_bandeira, dfepagamentodetalhe_codigoautorizacao)
    values (_dfe_id, _dfepagamentodetalhe_tipo, _dfepagamentodetalhe_forma, _dfepagamentodetalhe_valor, _dfepagamentodetalhe_integradoautomacao, _dfepagamentodetalhe_cnpjcredenciadora, _dfepagamentodetalhe_bandeira, _dfepagamentodetalhe_codigoautorizacao)
    returning dfepagamentodetalhe_id into _id;
  else
    update dfe_pagamento_detalhe set
      dfe_id = _dfe_id,
      dfepagamentodetalhe_tipo = _dfepagamentodetalhe_tipo,
      dfepagamentodetalhe_forma = _dfepagamentodetalhe_forma,
      dfepagamentodetalhe_valor = _dfepagamentodetalhe_valor,
      dfepagamentodetalhe_integradoautomacao = _dfepagamentodetalhe_integradoautomacao,
      dfepagamentodetalhe_cnpjcredenciadora = _dfepagamentodetalhe_cnpjcredenciadora,
      dfepagamentodetalhe_bandeira = _dfepagamentodetalhe_bandeira,
      dfepagamentodetalhe_codigoautorizacao = _dfepagamentodetalhe_codigoautorizacao
    where dfepagamentodetalhe_id = _dfepagamentodetalhe_id;
    _id := _dfepagamentodetalhe_id;
  end if;
end;
$$ language plpgsql;

-- DfeTotalAdoPg.Salvar: one row per dfe_id, updated when it exists and inserted otherwise.
create or replace function sp_dfe_total(_dfe_id bigint, _dfetotal_icmstot_produtosvalor numeric, _dfetotal_icmstot_fretevalor numeric, _dfetotal_icmstot_segurovalor numeric, _dfetotal_icmstot_descontovalor numeric, _dfetotal_icmstot_outrosvalor numeric, _dfetotal_icmstot_icmsbasecalculo numeric, _dfetotal_icmstot_icms numeric, _dfetotal_icmstot_icmsvalordesonerado numeric, _dfetotal_icmstot_icmsstbasecalculo numeric, _dfetotal_icmstot_icmsst numeric, _dfetotal_icmstot_ii numeric, _dfetotal_icmstot_ipi numeric, _dfetotal_icmstot_pis numeric, _dfetotal_icmstot_cofins numeric, _dfetotal_icmstot_fcp numeric, _dfetotal_icmstot_fcpst numeric, _dfetotal_icmstot_fcpuf numeric, _dfetotal_icmstot_fcpstretido numeric, _dfetotal_icmstot_ipidevolucao numeric, _dfetotal_icmstot_icmsufremetente numeric, _dfetotal_icmstot_icmsufdestino numeric, _dfetotal_icmstot_tributos numeric, _dfetotal_icmstot_total numeric, _dfetotal_issqntot_codigoregimeespecial smallint, _dfetotal_issqntot_datacompetencia date, _dfetotal_issqntot_servicovalor numeric, _dfetotal_issqntot_descontoincondicionado numeric, _dfetotal_issqntot_descontocondicionado numeric, _dfetotal_issqntot_retencoesoutro numeric, _dfetotal_issqntot_deducaobasecalculo numeric, _dfetotal_issqntot_issqnbasecalculo numeric, _dfetotal_issqntot_issqnretencao numeric, _dfetotal_issqntot_issqn numeric, _dfetotal_issqntot_issqnpis numeric, _dfetotal_issqntot_issqncofins numeric, _dfetotal_rettotal_pisretido numeric, _dfetotal_rettotal_cofinsretido numeric, _dfetotal_rettotal_csllretido numeric, _dfetotal_rettotal_irrfbasecalculo numeric, _dfetotal_rettotal_irrfretido numeric, _dfetotal_rettotal_previdenciaretidobasecalculo numeric, _dfetotal_rettotal_previdenciaretido numeric, _dfetotal_valor2_total numeric, _dfetotal_icmsdestacado numeric, _dfetotal_ibscbs_ibscbsbasecalculo numeric, _dfetotal_ibscbs_ibsufvalor numeric, _dfetotal_ibscbs_ibsufdifvalor numeric, _dfetotal_ibscbs_ibsmunvalor numeric, _dfetotal_ibscbs_ibsmundifvalor numeric, _dfetotal_ibscbs_cbsvalor numeric, _dfetotal_ibscbs_cbsdifvalor numeric, _dfetotal_ibscbs_ibsmonovalor numeric, _dfetotal_ibscbs_ibsmonoretidovalor numeric, _dfetotal_ibscbs_ibsmonoretencaovalor numeric, _dfetotal_ibscbs_cbsmonovalor numeric, _dfetotal_ibscbs_cbsmonoretidovalor numeric, _dfetotal_ibscbs_cbsmonoretencaovalor numeric) returns void as $$
begin
  update dfe_total set
    dfetotal_icmstot_produtosvalor = _dfetotal_icmstot_produtosvalor,
    dfetotal_icmstot_fretevalor = _dfetotal_icmstot_fretevalor,
    dfetotal_icmstot_segurovalor = _dfetotal_icmstot_segurovalor,
    dfetotal_icmstot_descontovalor = _dfetotal_icmstot_descontovalor,
    dfetotal_icmstot_outrosvalor = _dfetotal_icmstot_outrosvalor,
    dfetotal_icmstot_icmsbasecalculo = _dfetotal_icmstot_icmsbasecalculo,
    dfetotal_icmstot_icms = _dfetotal_icmstot_icms,
    dfetotal_icmstot_icmsvalordesonerado = _dfetotal_icmstot_icmsvalordesonerado,
    dfetotal_icmstot_icmsstbasecalculo = _dfetotal_icmstot_icmsstbasecalculo,
    dfetotal_icmstot_icmsst = _dfetotal_icmstot_icmsst,
    dfetotal_icmstot_ii = _dfetotal_icmstot_ii,
    dfetotal_icmstot_ipi = _dfetotal_icmstot_ipi,
    dfetotal_icmstot_pis = _dfetotal_icmstot_pis,
    dfetotal_icmstot_cofins = _dfetotal_icmstot_cofins,
    dfetotal_icmstot_fcp = _dfetotal_icmstot_fcp,
    dfetotal_icmstot_fcpst = _dfetotal_icmstot_fcpst,
    dfetotal_icmstot_fcpuf = _dfetotal_icmstot_fcpuf,
    dfetotal_icmstot_fcpstretido = _dfetotal_icmstot_fcpstretido,
    dfetotal_icmstot_ipidevolucao = _dfetotal_icmstot_ipidevolucao,
    dfetotal_icmstot_icmsufremetente = _dfetotal_icmstot_icmsufremetente,
    dfetotal_icmstot_icmsufdestino = _dfetotal_icmstot_icmsufdestino,
    dfetotal_icmstot_tributos = _dfetotal_icmstot_tributos,
    dfetotal_icmstot_total = _dfetotal_icmstot_total,
    dfetotal_issqntot_codigoregimeespecial = _dfetotal_issqntot_codigoregimeespecial,
    dfetotal_issqntot_datacompetencia = _dfetotal_issqntot_datacompetencia,
    dfetotal_issqntot_servicovalor = _dfetotal_issqntot_servicovalor,
    dfetotal_issqntot_descontoincondicionado = _dfetotal_issqntot_descontoincondicionado,
    dfetotal_issqntot_descontocondicionado = _dfetotal_issqntot_descontocondicionado,
    dfetotal_issqntot_retencoesoutro = _dfetotal_issqntot_retencoesoutro,
    dfetotal_issqntot_deducaobasecalculo = _dfetotal_issqntot_deducaobasecalculo,
    dfetotal_issqntot_issqnbasecalculo = _dfetotal_issqntot_issqnbasecalculo,
    dfetotal_issqntot_issqnretencao = _dfetotal_issqntot_issqnretencao,
    dfetotal_issqntot_issqn = _dfetotal_issqntot_issqn,
    dfetotal_issqntot_issqnpis = _dfetotal_issqntot_issqnpis,
    dfetotal_issqntot_issqncofins = _dfetotal_issqntot_issqncofins,
    dfetotal_rettotal_pisretido = _dfetotal_rettotal_pisretido,
    dfetotal_rettotal_cofinsretido = _dfetotal_rettotal_cofinsretido,
    dfetotal_rettotal_csllretido = _dfetotal_rettotal_csllretido,
    dfetotal_rettotal_irrfbasecalculo = _dfetotal_rettotal_irrfbasecalculo,
    dfetotal_rettotal_irrfretido = _dfetotal_rettotal_irrfretido,
    dfetotal_rettotal_previdenciaretidobasecalculo = _dfetotal_rettotal_previdenciaretidobasecalculo,
    dfetotal_rettotal_previdenciaretido = _dfetotal_rettotal_previdenciaretido,
    dfetotal_valor2_total = _dfetotal_valor2_total,
    dfetotal_icmsdestacado = _dfetotal_icmsdestacado,
    dfetotal_ibscbs_ibscbsbasecalculo = _dfetotal_ibscbs_ibscbsbasecalculo,
    dfetotal_ibscbs_ibsufvalor = _dfetotal_ibscbs_ibsufvalor,
    dfetotal_ibscbs_ibsufdifvalor = _dfetotal_ibscbs_ibsufdifvalor,
    dfetotal_ibscbs_ibsmunvalor = _dfetotal_ibscbs_ibsmunvalor,
    dfetotal_ibscbs_ibsmundifvalor = _dfetotal_ibscbs_ibsmundifvalor,
    dfetotal_ibscbs_cbsvalor = _dfetotal_ibscbs_cbsvalor,
    dfetotal_ibscbs_cbsdifvalor = _dfetotal_ibscbs_cbsdifvalor,
    dfetotal_ibscbs_ibsmonovalor = _dfetotal_ibscbs_ibsmonovalor,
    dfetotal_ibscbs_ibsmonoretidovalor = _dfetotal_ibscbs_ibsmonoretidovalor,
    dfetotal_ibscbs_ibsmonoretencaovalor = _dfetotal_ibscbs_ibsmonoretencaovalor,
    dfetotal_ibscbs_cbsmonovalor = _dfetotal_ibscbs_cbsmonovalor,
    dfetotal_ibscbs_cbsmonoretidovalor = _dfetotal_ibscbs_cbsmonoretidovalor,
    dfetotal_ibscbs_cbsmonoretencaovalor = _dfetotal_ibscbs_cbsmonoretencaovalor
  where dfe_id = _dfe_id;
  if not found then
    insert into dfe_total (dfe_id, dfetotal_icmstot_produtosvalor, dfetotal_icmstot_fretevalor, dfetotal_icmstot_segurovalor, dfetotal_icmstot_descontovalor, dfetotal_icmstot_outrosvalor, dfetotal_icmstot_icmsbasecalculo, dfetotal_icmstot_icms, dfetotal_icmstot_icmsvalordesonerado, dfetotal_icmstot_icmsstbasecalculo, dfetotal_icmstot_icmsst, dfetotal_icmstot_ii, dfetotal_icmstot_ipi, dfetotal_icmstot_pis, dfetotal_icmstot_cofins, dfetotal_icmstot_fcp, dfetotal_icmstot_fcpst, dfetotal_icmstot_fcpuf, dfetotal_icmstot_fcpstretido, dfetotal_icmstot_ipidevolucao, dfetotal_icmstot_icmsufremetente, dfetotal_icmstot_icmsufdestino, dfetotal_icmstot_tributos, dfetotal_icmstot_total, dfetotal_issqntot_codigoregimeespecial, dfetotal_issqntot_datacompetencia, dfetotal_issqntot_servicovalor, dfetotal_issqntot_descontoincondicionado, dfetotal_issqntot_descontocondicionado, dfetotal_issqntot_retencoesoutro, dfetotal_issqntot_deducaobasecalculo, dfetotal_issqntot_issqnbasecalculo, dfetotal_issqntot_issqnretencao, dfetotal_issqntot_issqn, dfetotal_issqntot_issqnpis, dfetotal_issqntot_issqncofins, dfetotal_rettotal_pisretido, dfetotal_rettotal_cofinsretido, dfetotal_rettotal_csllretido, dfetotal_rettotal_irrfbasecalculo, dfetotal_rettotal_irrfretido, dfetotal_rettotal_previdenciaretidobasecalculo, dfetotal_rettotal_previdenciaretido, dfetotal_valor2_total, dfetotal_icmsdestacado, dfetotal_ibscbs_ibscbsbasecalculo, dfetotal_ibscbs_ibsufvalor, dfetotal_ibscbs_ibsufdifvalor, dfetotal_ibscbs_ibsmunvalor, dfetotal_ibscbs_ibsmundifvalor, dfetotal_ibscbs_cbsvalor, dfetotal_ibscbs_cbsdifvalor, dfetotal_ibscbs_ibsmonovalor, dfetotal_ibscbs_ibsmonoretidovalor, dfetotal_ibscbs_ibsmonoretencaovalor, dfetotal_ibscbs_cbsmonovalor, dfetotal_ibscbs_cbsmonoretidovalor, dfetotal_ibscbs_cbsmonoretencaovalor)
    values (_dfe_id, _dfetotal_icmstot_produtosvalor, _dfetotal_icmstot_fretevalor, _dfetotal_icmstot_segurovalor, _dfetotal_icmstot_descontovalor, _dfetotal_icmstot_outrosvalor, _dfetotal_icmstot_icmsbasecalculo, _dfetotal_icmstot_icms, _dfetotal_icmstot_icmsvalordesonerado, _dfetotal_icmstot_icmsstbasecalculo, _dfetotal_icmstot_icmsst, _dfetotal_icmstot_ii, _dfetotal_icmstot_ipi, _dfetotal_icmstot_pis, _dfetotal_icmstot_cofins, _dfetotal_icmstot_fcp, _dfetotal_icmstot_fcpst, _dfetotal_icmstot_fcpuf, _dfetotal_icmstot_fcpstretido, _dfetotal_icmstot_ipidevolucao, _dfetotal_icmstot_icmsufremetente, _dfetotal_icmstot_icmsufdestino, _dfetotal_icmstot_tributos, _dfetotal_icmstot_total, _dfetotal_issqntot_codigoregimeespecial, _dfetotal_issqntot_datacompetencia, _dfetotal_issqntot_servicovalor, _dfetotal_issqntot_descontoincondicionado, _dfetotal_issqntot_descontocondicionado, _dfetotal_issqntot_retencoesoutro, _dfetotal_issqntot_deducaobasecalculo, _dfetotal_issqntot_issqnbasecalculo, _dfetotal_issqntot_issqnretencao, _dfetotal_issqntot_issqn, _dfetotal_issqntot_issqnpis, _dfetotal_issqntot_issqncofins, _dfetotal_rettotal_pisretido, _dfetotal_rettotal_cofinsretido, _dfetotal_rettotal_csllretido, _dfetotal_rettotal_irrfbasecalculo, _dfetotal_rettotal_irrfretido, _dfetotal_rettotal_previdenciaretidobasecalculo, _dfetotal_rettotal_previdenciaretido, _dfetotal_valor2_total, _dfetotal_icmsdestacado, _dfetotal_ibscbs_ibscbsbasecalculo, _dfetotal_ibscbs_ibsufvalor, _dfetotal_ibscbs_ibsufdifvalor, _dfetotal_ibscbs_ibsmunvalor, _dfetotal_ibscbs_ibsmundifvalor, _dfetotal_ibscbs_cbsvalor, _dfetotal_ibscbs_cbsdifvalor, _dfetotal_ibscbs_ibsmonovalor, _dfetotal_ibscbs_ibsmonoretidovalor, _dfetotal_ibscbs_ibsmonoretencaovalor, _dfetotal_ibscbs_cbsmonovalor, _dfetotal_ibscbs_cbsmonoretidovalor, _dfetotal_ibscbs_cbsmonoretencaovalor);
  end if;
end;
$$ language plpgsql;

-- DfeTransporteAdoPg.Salvar: one row per dfe_id, updated when it exists and inserted otherwise.
create or replace function sp_dfe_transporte(_dfe_id bigint, _dfetransporte_modalidade smallint, _pessoa_transportadora bigint, _dfetransporte_veiculoplaca varchar, _dfetransporte_veiculouf varchar, _dfetransporte_veiculorntrc varchar) returns void as $$
begin
  update dfe_transporte set
    dfetransporte_modalidade = _dfetransporte_modalidade,
    pessoa_transportadora = _pessoa_transportadora,
    dfetransporte_veiculoplaca = _dfetransporte_veiculoplaca,
    dfetransporte_veiculouf = _dfetransporte_veiculouf,
    dfetransporte_veiculorntrc = _dfetransporte_veiculorntrc
  where dfe_id = _dfe_id;
  if not found then
    insert into dfe_transporte (dfe_id, dfetransporte_modalidade, pessoa_transportadora, dfetransporte_veiculoplaca, dfetransporte_veiculouf, dfetransporte_veiculorntrc)
    values (_dfe_id, _dfetransporte_modalidade, _pessoa_transportadora, _dfetransporte_veiculoplaca, _dfetransporte_veiculouf, _dfetransporte_veiculorntrc);
  end if;
end;
$$ language plpgsql;

-- DfeTransporteVolumeAdoPg.Salvar: a new row when _dfetransportevolume_id is 0, otherwise an update of that row; the id comes back in _id.
create or replace function sp_dfe_transporte_volume(_dfetransportevolume_id bigint, _dfe_id bigint, _dfetransportevolume_quantidade integer, _dfetransportevolume_especie varchar, _dfetransportevolume_marca varchar, _dfetransportevolume_numeracao varchar, _dfetransportevolume_pesoliquido numeric, _dfetransportevolume_pesobruto numeric, OUT _id bigint) as $$
begin
  if coalesce(_dfetransportevolume_id, 0) = 0 then
    insert into dfe_transporte_volume (dfe_id, dfetransportevolume_quantidade, dfetransportevolume_especie, dfetransportevolume_marca, dfetransportevolume_numeracao, dfetransportevolume_pesoliquido, dfetransportevolume_pesobruto)
    values (_dfe_id, _dfetransportevolume_quantidade, _dfetransportevolume_especie, _dfetransportevolume_marca, _dfetransportevolume_numeracao, _dfetransportevolume_pesoliquido, _dfetransportevolume_pesobruto)
    returning dfetransportevolume_id into _id;
  else
    update dfe_transporte_volume set
      dfe_id = _dfe_id,
      dfetransportevolume_quantidade = _dfetransportevolume_quantidade,
      dfetransportevolume_especie = _dfetransportevolume_especie,
      dfetransportevolume_marca = _dfetransportevolume_marca,
      dfetransportevolume_numeracao = _dfetransportevolume_numeracao,
      dfetransportevolume_pesoliquido = _dfetransportevolume_pesoliquido,
      dfetransportevolume_pesobruto = _dfetransportevolume_pesobruto
    where dfetransportevolume_id = _dfetransportevolume_id;
    _id := _dfetransportevolume_id;
  end if;
end;
$$ language plpgsql;

-- DfeXmlAdoPg.Salvar: always a new row (the reads take the latest by dfexml_inclusao); the id comes back in _id.
create or replace function sp_dfe_xml(_dfexml_emissaopropria smallint, _dfexml_chave varchar, _dfexml_xmlbytes bytea, OUT _id bigint) as $$
begin
  insert into dfe_xml (dfexml_emissaopropria, dfexml_chave, dfexml_xmlbytes)
  values (_dfexml_emissaopropria, _dfexml_chave, _dfexml_xmlbytes)
  returning dfexml_id into _id;
end;
$$ language plpgsql;


-- AmostraItemLocalizacaoAdoPg.Transferir: the unit (uuid) leaves its current row, which stays as
-- history with isatual = 0, and a new current row is written for the destination company.
create or replace function sp_amostraitem_localizacao_transferir(_amostraitemlocalizacao_uuid uuid, _empresa_id integer, _usuario_id integer, _amostraitemlocalizacao_datahora timestamptz, _amostraitemlocalizacao_observacao varchar, OUT _id bigint) as $$
declare
  _amostraitem_id bigint;
begin
  select amostraitem_id into _amostraitem_id from amostraitem_localizacao
  where amostraitemlocalizacao_uuid = _amostraitemlocalizacao_uuid and amostraitemlocalizacao_isatual = 1
  order by amostraitemlocalizacao_datahora desc, amostraitemlocalizacao_id desc limit 1;
  if _amostraitem_id is null then
    return;
  end if;
  update amostraitem_localizacao set amostraitemlocalizacao_isatual = 0
  where amostraitemlocalizacao_uuid = _amostraitemlocalizacao_uuid and amostraitemlocalizacao_isatual = 1;
  insert into amostraitem_localizacao (amostraitemlocalizacao_uuid, amostraitem_id, empresa_id, usuario_id, amostraitemlocalizacao_datahora, amostraitemlocalizacao_isatual, amostraitemlocalizacao_observacao)
  values (_amostraitemlocalizacao_uuid, _amostraitem_id, _empresa_id, _usuario_id, _amostraitemlocalizacao_datahora, 1, _amostraitemlocalizacao_observacao)
  returning amostraitemlocalizacao_id into _id;
end;
$$ language plpgsql;

-- ContaMovimentacaoAdoPg.CalcularSaldo: select sp_conta_calcularsaldo(@conta_id, @dia).
-- Running balances of the account from that day on, in contamov_datahora, contamov_id order,
-- starting from the balances of the last movement before the day: saldobruto adds every value,
-- saldocompensado only reconciled ones (contamov_isconciliado = 1).
create or replace function sp_conta_calcularsaldo(_conta_id integer, _dia date) returns void as $$
declare
  _bruto numeric;
  _compensado numeric;
  r record;
begin
  select contamov_saldobruto, contamov_saldocompensado into _bruto, _compensado
  from conta_movimentacao
  where conta_id = _conta_id and contamov_datahora < _dia
  order by contamov_datahora desc, contamov_id desc limit 1;
  _bruto := coalesce(_bruto, 0);
  _compensado := coalesce(_compensado, 0);
  for r in select contamov_id, contamov_valor, contamov_isconciliado from conta_movimentacao
           where conta_id = _conta_id and contamov_datahora >= _dia
           order by contamov_datahora, contamov_id loop
    _bruto := _bruto + r.contamov_valor;
    if r.contamov_isconciliado = 1 then
      _compensado := _compensado + r.contamov_valor;
    end if;
    update conta_movimentacao set contamov_saldobruto = _bruto, contamov_saldocompensado = _compensado
    where contamov_id = r.contamov_id;
  end loop;
end;
$$ language plpgsql;
