/*
 * Validates an address as an extension on Endereco. The void overload collects every failure and
 * throws one ArgumentException, and the bool overload turns that exception into false with its
 * message in resposta.
 */
using System;
using System.Text;
using Lorlaren.Core.Model;
using Lorlaren.Tools;

namespace Lorlaren.Business
{
    public static class EnderecoBll
    {
        public static bool Validar(this Endereco endereco, ref string resposta)
        {
            try
            {
                Validar(endereco);
                return true;
            }
            catch (Exception erro)
            {
                // Unlike the Validar wrappers in the Dfe item classes, nothing is logged here;
                // only the message reaches the caller.
                resposta = erro.Message;
                return false;
            }
        }

        /// <summary>
        /// Street, number, district, city and an 8-digit CEP are required; all missing fields are
        /// reported together.
        /// </summary>
        public static void Validar(this Endereco endereco)
        {
            var sb = new StringBuilder();
            if (endereco.Logradouro.IsNull())
                sb.AppendLine("O logradouro não foi preenchido");
            if (endereco.Numero.IsNull())
                sb.AppendLine("O número não foi preenchido");
            if (endereco.Bairro.IsNull())
                sb.AppendLine("O bairro não foi preenchido");
            if (endereco.Cidade == null || endereco.Cidade.Id == 0)
                sb.AppendLine("A cidade não foi selecionada");
            // Only the length of the OnlyNumber result is checked, so a CEP is accepted on its
            // digit count alone.
            if (endereco.Cep.OnlyNumber().Length != 8)
                sb.AppendLine("O CEP deve ter 8 dígitos");

            var resposta = sb.ToString().Trim();
            if (!resposta.IsNull())
                throw new ArgumentException(resposta);
        }
    }
}
