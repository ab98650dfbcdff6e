using System;
using System.Text;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;

namespace Lorlaren.Business
{
    public static partial class OcorrenciaBll
    {
        /// <summary>
        /// Person, product and a quantity above zero are required; a stored occurrence can only
        /// be changed while it is open. All problems are reported together.
        /// </summary>
        public static void Validar(this Ocorrencia ocorrencia, Conexao conexao)
        {
            StringBuilder erros = new();

            if (ocorrencia.Pessoa == null || ocorrencia.Pessoa.Id == 0)
                erros.AppendLine("A pessoa não foi selecionada");

            if (ocorrencia.Produto == null || ocorrencia.Produto.Id == 0)
                erros.AppendLine("O produto não foi selecionado");

            if (ocorrencia.Quantidade <= 0)
                erros.AppendLine("A quantidade deve ser maior que zero");

            if (ocorrencia.Id > 0)
            {
                Ocorrencia o = new OcorrenciaDal(conexao).Carregar(ocorrencia.Id);
                if (o != null && o.Status != OcorrenciaStatus.Aberto)
                    erros.AppendLine("Só é possível alterar uma ocorrência pendente");
            }

            if (erros.Length > 0)
                throw new ArgumentException(erros.ToString().Trim());
        }
    }
}
