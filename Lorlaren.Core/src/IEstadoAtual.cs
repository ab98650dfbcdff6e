using System;

namespace Lorlaren.Core
{
    /// <summary>
    /// Indica uma classe que possui um campo EstadoAtual.
    /// Esse campo deve retorna um texto com um resumo do estado atual da entidade.
    /// Exemplo: A Cheque retorna o valor, o status (cedido ou não) e data de baixa, se houver.
    /// </summary>
    public interface IEstadoAtual
    {
        /// <summary>
        /// Texto de um resumo do estado atual da entidade.
        /// </summary>
        string EstadoAtual { get; set; }

        /// <summary>
        /// Dispara um evento indicando que o estado atual mudou.
        /// </summary>
        event EventHandler<EventArgs> EstadoAtualChanged;
    }
}
