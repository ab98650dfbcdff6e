// Stand-in for FiscalBr: the shared part of the SPED files (the |REG|field|...| line writer, the
// block 990 and Bloco 9 totals, the file writer) and the indicator enums that Lorlaren.Sped uses.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace FiscalBr.Common
{
    public enum IndMovimento
    {
        ComDados = 0,
        SemDados = 1
    }

    public enum IndCodFinalidadeArquivo
    {
        Original = 0
    }

    public enum IndPerfilArquivo
    {
        [Description("A")] A = 0,
        [Description("B")] B = 1,
        [Description("C")] C = 2
    }

    public enum IndTipoAtividade
    {
        IndustrialOuEquiparado = 0,
        Outros = 1
    }

    /// <summary>Código da situação do documento (tabela 4.1.2).</summary>
    public enum IndCodSitDoc
    {
        Normal = 0
    }

    public enum SimOuNao
    {
        [Description("S")] Sim,
        [Description("N")] Nao
    }
}

namespace FiscalBr.Common.Sped
{
    public class SpedEventArgs : EventArgs
    {
        public string Linha { get; set; }
    }

    /// <summary>Position of a field in the register's line (REG is 1) and, optionally, its format.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    internal sealed class CampoAttribute : Attribute
    {
        public CampoAttribute(int ordem, string formato = null)
        {
            Ordem = ordem;
            Formato = formato;
        }

        public int Ordem { get; }
        public string Formato { get; }
    }

    /// <summary>
    /// A register: its code comes from the class name (RegistroC100 writes C100), its fields from
    /// the properties marked with Campo, its child registers from the properties holding registers
    /// or lists of them, written after it in code order.
    /// </summary>
    public abstract class RegistroSped
    {
        static readonly NumberFormatInfo Numero = new NumberFormatInfo { NumberDecimalSeparator = ",", NumberGroupSeparator = "" };
        readonly int _campos;

        protected RegistroSped(int campos)
        {
            _campos = campos;
        }

        internal string Reg => Codigo(GetType());

        internal static string Codigo(Type tipo) => tipo.Name.Substring("Registro".Length);

        internal string Linha()
        {
            var campos = new string[_campos];
            campos[0] = Reg;
            foreach (var p in GetType().GetProperties())
            {
                var campo = p.GetCustomAttribute<CampoAttribute>();
                if (campo != null)
                    campos[campo.Ordem - 1] = Formatar(p.GetValue(this), campo.Formato);
            }
            return "|" + string.Join("|", campos.Select(c => c ?? string.Empty)) + "|";
        }

        internal IEnumerable<RegistroSped> Filhos()
        {
            var filhos = new List<(string Codigo, object Valor)>();
            foreach (var p in GetType().GetProperties())
            {
                var tipo = TipoRegistro(p.PropertyType);
                if (tipo != null)
                    filhos.Add((Codigo(tipo), p.GetValue(this)));
            }
            foreach (var filho in filhos.OrderBy(f => f.Codigo, StringComparer.Ordinal))
            {
                if (filho.Valor is RegistroSped registro)
                    yield return registro;
                else if (filho.Valor is IEnumerable lista)
                    foreach (var item in lista.OfType<RegistroSped>())
                        yield return item;
            }
        }

        internal static Type TipoRegistro(Type tipo)
        {
            if (typeof(RegistroSped).IsAssignableFrom(tipo))
                return tipo;
            if (tipo.IsGenericType && tipo.GetGenericTypeDefinition() == typeof(List<>) && typeof(RegistroSped).IsAssignableFrom(tipo.GetGenericArguments()[0]))
                return tipo.GetGenericArguments()[0];
            return null;
        }

        static string Formatar(object valor, string formato)
        {
            switch (valor)
            {
                case null:
                    return string.Empty;
                case string texto:
                    return texto;
                case DateTime data:
                    return data.ToString(formato ?? "ddMMyyyy", CultureInfo.InvariantCulture);
                case decimal numero:
                    return numero.ToString(formato ?? "0.00", Numero);
                case Enum enumerado:
                    var descricao = enumerado.GetType().GetField(enumerado.ToString())?.GetCustomAttribute<DescriptionAttribute>();
                    return descricao?.Description ?? Convert.ToInt32(enumerado).ToString(formato, CultureInfo.InvariantCulture);
                case IFormattable outro:
                    return outro.ToString(formato, CultureInfo.InvariantCulture);
                default:
                    return valor.ToString();
            }
        }
    }

    /// <summary>
    /// A SPED file: its blocks in file order, the lines they give, Bloco 9 and the writing.
    /// </summary>
    public abstract class ArquivoSped
    {
        public List<string> Linhas { get; } = new List<string>();

        public event EventHandler<SpedEventArgs> AoProcessarLinha;

        protected abstract IEnumerable<object> Blocos();

        /// <summary>
        /// Writes every block in order: its registers with their children, closed by its X990
        /// line holding the number of lines of the block (X001 to X990 inclusive).
        /// </summary>
        public void GerarLinhas()
        {
            Linhas.Clear();
            foreach (var bloco in Blocos().Where(b => b != null))
            {
                var inicio = Linhas.Count;
                var registros = bloco.GetType().GetProperties()
                    .Where(p => typeof(RegistroSped).IsAssignableFrom(p.PropertyType))
                    .OrderBy(p => RegistroSped.Codigo(p.PropertyType), StringComparer.Ordinal);
                foreach (var p in registros)
                    Escrever((RegistroSped)p.GetValue(bloco));
                var letra = bloco.GetType().Name.Substring("Bloco".Length);
                Adicionar("|" + letra + "990|" + (Linhas.Count - inicio + 1) + "|");
            }
        }

        /// <summary>
        /// Appends Bloco 9: 9001, one 9900 per register code with its number of lines (9900 itself
        /// and the 9990/9999 closers included), 9990 with the lines of Bloco 9 and 9999 with the
        /// lines of the whole file. With substituir, a Bloco 9 already present is dropped first.
        /// </summary>
        public void CalcularBloco9(bool substituir)
        {
            if (substituir)
                Linhas.RemoveAll(l => l.StartsWith("|9", StringComparison.Ordinal));
            var contagem = new List<KeyValuePair<string, int>>();
            foreach (var grupo in Linhas.GroupBy(l => l.Split('|')[1]))
                contagem.Add(new KeyValuePair<string, int>(grupo.Key, grupo.Count()));
            var registros9900 = contagem.Count + 4;
            contagem.Add(new KeyValuePair<string, int>("9001", 1));
            contagem.Add(new KeyValuePair<string, int>("9900", registros9900));
            contagem.Add(new KeyValuePair<string, int>("9990", 1));
            contagem.Add(new KeyValuePair<string, int>("9999", 1));

            var inicio = Linhas.Count;
            Adicionar("|9001|0|");
            foreach (var c in contagem)
                Adicionar("|9900|" + c.Key + "|" + c.Value + "|");
            Adicionar("|9990|" + (Linhas.Count - inicio + 2) + "|");
            Adicionar("|9999|" + (Linhas.Count + 1) + "|");
        }

        /// <summary>Writes the lines to path, ISO-8859-1, one per CRLF-ended line.</summary>
        public void Escrever(string path)
        {
            var texto = new StringBuilder();
            foreach (var linha in Linhas)
                texto.Append(linha).Append("\r\n");
            File.WriteAllText(path, texto.ToString(), Encoding.Latin1);
        }

        void Escrever(RegistroSped registro)
        {
            if (registro == null)
                return;
            Adicionar(registro.Linha());
            foreach (var filho in registro.Filhos())
                Escrever(filho);
        }

        void Adicionar(string linha)
        {
            Linhas.Add(linha);
            AoProcessarLinha?.Invoke(this, new SpedEventArgs { Linha = linha });
        }
    }
}
