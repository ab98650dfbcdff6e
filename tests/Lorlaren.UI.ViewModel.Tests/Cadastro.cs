using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Xunit;

namespace Lorlaren.UI.ViewModel.Tests
{
    /// <summary>
    /// The register/list windows share one flow: Inicializar gives a blank record, Salvar refuses
    /// it while a required field is empty, saves it once filled, Pesquisar finds it by the search
    /// text, Inicializar loads it back and Excluir removes it.
    /// </summary>
    public static class Cadastro
    {
        public static T Executar<T>(Base_ViewModel vm, ICommand inicializar, ICommand salvar, ICommand pesquisar, ICommand excluir,
            Func<T> selecionado, string erroEmBranco, Action<T> preencher, Action<T> buscar, Func<IEnumerable<T>> lista, Func<T, long> id)
            where T : class
        {
            if (inicializar != null)
                Comando.Ok(vm, inicializar);
            Comando.Falha(vm, salvar, erroEmBranco);

            var registro = selecionado();
            preencher(registro);
            Comando.Ok(vm, salvar);
            Assert.True(id(selecionado()) > 0);
            long gravado = id(selecionado());

            buscar(selecionado());
            Comando.Ok(vm, pesquisar);
            var achado = lista().Single(r => id(r) == gravado);

            if (excluir != null)
            {
                if (inicializar != null)
                {
                    Comando.Ok(vm, inicializar, achado);
                    Assert.Equal(gravado, id(selecionado()));
                }
                Comando.Ok(vm, excluir);
                Comando.Ok(vm, pesquisar);
                Assert.DoesNotContain(lista(), r => id(r) == gravado);
            }
            return achado;
        }
    }
}
