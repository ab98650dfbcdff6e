-- Rows the program needs to start.
-- MainWindow compares Configuracao.VersaoApp (185, Model/Configuracao.cs) with the database
-- version ConfiguracaoBll.Carregar reads from the "versaosistema" row: a newer app is refused and
-- an older one is sent to the updater. Every other setting falls back to its default when its
-- row is missing. Access levels and modules are enums in the code, so no lookup rows are needed;
-- the first company is registered from the start window and the first login is the sysadmin one.
insert into configuracao (configuracao_chave, configuracao_valor) values ('versaosistema', '185');
-- The sysadmin login (Login_ViewModel) is user 0, "SysAdmin": its row lets the lists that join
-- usuario show what the sysadmin did. Inactive and with no company, so no login can use it.
insert into usuario (usuario_id, usuario_status, usuario_nome) values (0, 0, 'SysAdmin');
