/*
 * Declares user persistence: save, delete, load by id or by name, filtered listing, and a separate
 * password change that takes the new senha apart from the Usuario object.
 */
using System.Collections.Generic;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
    internal interface IUsuarioAdo
    {
        void Salvar(Usuario usuario);
        void Excluir(int id);
        Usuario Carregar(int id);
        Usuario Carregar(string nome);
        List<Usuario> Listar(string nome, AtivoInativo? status, CargaBusca carga);
        void AlterarSenha(Usuario usuario, string senha);
    }
}
