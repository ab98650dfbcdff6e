/*
 * Static helpers and extension methods shared across the program: text cleanup and formatting,
 * CPF/CNPJ, barcode and key check-digit validation, culture-aware parsing with defaults, numeric
 * and date utilities, symmetric string encryption and a background file logger. Most members stand
 * alone. GetEnumDescription and Decrypt call GravarLog when they fail, and the locker object
 * serializes those log writes. OnlyNumber and IsNull normalize input for several of the validators
 * and formatters. Encrypt and Decrypt read the same key fields and must agree on them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace Lorlaren.Tools
{
    public static class Funcoes
    {
        /// <summary>
        /// Encrypt and Decrypt both derive the key from PasswordHash and SaltKey and use VIKey as
        /// the IV, so changing any of them makes earlier ciphertext undecryptable; VIKey must
        /// encode to exactly 16 ASCII bytes, one AES block.
        /// </summary>
        private static readonly string PasswordHash = "CHANGE_ME_PASSWORD";
        private static readonly string SaltKey = "CHANGE_ME_SALT_KEY";
        private static readonly string VIKey = "CHANGE_ME_IV_16B";
        /// <summary>
        /// Serializes every write made through GravarLog, since each runs on its own thread-pool
        /// task and they append to the same daily file.
        /// </summary>
        private static object locker = new object();

        /// <summary>
        /// Set by the caller before logging; switches GravarLog to a single Logs folder under the
        /// local application data directory.
        /// </summary>
        public static bool IsMobile { get; set; } = false;

        /// <summary>
        /// Only the first inner exception's message is logged; deeper inner exceptions and their
        /// stack traces are left out.
        /// </summary>
        public static void GravarLog(this Exception ex)
        {
            GravarLog($"Message:{ex.Message}{Environment.NewLine}" +
                      $"Inner:{ex.InnerException?.Message}{Environment.NewLine}" +
                      $"Stack Trace: {ex.StackTrace}");
        }

        public static void GravarLog(string texto)
        {
            // Fire-and-forget: the caller returns at once and never sees I/O errors, which stay
            // inside the unawaited task, and entries from separate calls can be written in any
            // order.
            Task.Run(() =>
            {
                lock (locker)
                {
                    string caminho;
                    if (IsMobile)
                    {
                        // No month folder on this path, so the same day number from different
                        // months appends to one file.
                        caminho = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                        caminho = Path.Combine(caminho, "Logs");
                    }
                    else
                    {
                        // The desktop path rotates by month folder and day file, e.g. a write on
                        // the 5th goes to Logs, then the yyyy-MM folder, then 05.log under the
                        // application base directory.
                        caminho = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs",
                                               DateTime.Today.ToString("yyyy-MM"));
                    }
                    if (!Directory.Exists(caminho))
                    {
                        Directory.CreateDirectory(caminho);
                    }

                    caminho = Path.Combine(caminho, $"{DateTime.Today:dd}.log");
                    // Append creates the file when it is missing; FileShare.Read lets another
                    // process read the log while it is being written.
                    using (var fileStream = new FileStream(caminho, FileMode.Append, FileAccess.Write, FileShare.Read))
                    using (var textWriter = new StreamWriter(fileStream, Encoding.UTF8))
                    {
                        textWriter.Write($"[{DateTime.Now.ToString("HH:mm:ss.zzzzzz")}]" +
                            $"{Environment.NewLine}" +
                            $"{texto}{Environment.NewLine}" +
                            "===============================" + Environment.NewLine);
                    }
                }
            });
        }

        /// <summary>
        /// Deletes a tree bottom-up because Directory.Delete without recursion only succeeds on an
        /// empty directory; a missing path is a no-op. A read-only or locked file makes Delete
        /// throw and leaves the tree partly removed.
        /// </summary>
        public static void ExcluirDiretorio(string diretorio)
        {
            if (Directory.Exists(diretorio) == false) { return; }
            DirectoryInfo di = new DirectoryInfo(diretorio);

            foreach (FileInfo file in di.GetFiles())
            {
                file.Delete();
            }
            foreach (DirectoryInfo dir in di.GetDirectories())
            {
                ExcluirDiretorio(dir.FullName);
                // The recursive call has already removed the subdirectory, so the existence check
                // avoids a second delete that would throw.
                if (Directory.Exists(dir.FullName)) { dir.Delete(); }
            }

            Directory.Delete(diretorio);
        }

        /// <summary>
        /// True for null, empty and whitespace-only strings; it can be called on a null receiver
        /// because an extension method is a static call.
        /// </summary>
        public static bool IsNull(this string _str)
        {
            return string.IsNullOrEmpty(_str) || string.IsNullOrWhiteSpace(_str) || string.IsNullOrEmpty(_str.Trim());
        }

        public static bool IsNotNull(this string _str)
        {
            return !_str.IsNull();
        }

        /// <summary>
        /// Returns null rather than empty for blank input, otherwise the trimmed text, so ' ab '
        /// becomes 'ab' and '   ' becomes null.
        /// </summary>
        public static string TrimOrNull(this string _str)
        {
            if (_str.IsNull()) { return null; }
            return _str.Trim();
        }

        /// <summary>
        /// Returns the DescriptionAttribute text of the enum member, falling back to its name. A
        /// value that names no single member, such as an undefined number or a flags combination,
        /// makes GetField return null; the resulting exception is logged and an empty string is
        /// returned.
        /// </summary>
        public static string GetEnumDescription(this Enum value)
        {
            if (value == null) { return string.Empty; }
            try
            {
                var memberinfo = value.GetType().GetField(value.ToString());
                var desc = memberinfo.GetCustomAttributes(typeof(DescriptionAttribute), false)
                    .SingleOrDefault() as DescriptionAttribute;

                return desc == null ? value.ToString() : desc.Description;
            }
            catch (Exception ex)
            {
                GravarLog(ex);
                GravarLog($"Tipo: {value.GetType()} Valor: {value}");
                return string.Empty;
            }
        }

        /// <summary>
        /// Reverse of GetEnumDescription: a field with a DescriptionAttribute matches only on its
        /// description, one without matches on its name, both case-sensitively. The first match in
        /// reflection order wins; a non-enum T throws InvalidOperationException and no match throws
        /// ArgumentException.
        /// </summary>
        public static T GetValueFromDescription<T>(string description)
        {
            var type = typeof(T);
            if (!type.IsEnum) { throw new InvalidOperationException(); }
            foreach (var field in type.GetFields())
            {
                if (Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute)) is DescriptionAttribute attribute)
                {
                    if (attribute.Description == description)
                        return (T)field.GetValue(null);
                }
                else
                {
                    if (field.Name == description)
                        return (T)field.GetValue(null);
                }
            }
            throw new ArgumentException("Not found.", nameof(description));
        }

        /// <summary>
        /// Keeps only ASCII digits and letters, so accented letters are dropped rather than
        /// converted, e.g. 'Ação 1' becomes 'Ao1'; null gives an empty string. A call with just the
        /// string binds to this overload rather than the one with the optional flag.
        /// </summary>
        public static string SomenteAlfaNumerico(this string value)
        {
            var valoresPermitidos = new List<char>("1234567890" + "abcdefghijklmnopqrstuvwxyz" + "ABCDEFGHIJKLMNOPQRSTUVWXYZ");
            string valorTratado = string.Empty;
            if (string.IsNullOrEmpty(value))
            {
                return valorTratado;
            }

            for (int i = 0; i < value.Length; i++)
            {
                if (valoresPermitidos.Contains(value[i]))
                {
                    valorTratado += value[i].ToString();
                }
            }
            return valorTratado;
        }


        /// <summary>
        /// Keeps digits and, when asked, the comma and the minus sign; a dot is never kept. For
        /// example '-1.234,56' gives '123456' by default and '-1234,56' with both flags. Null or
        /// empty input gives an empty string, which lets the validators pass null through it.
        /// </summary>
        public static string OnlyNumber(this string value, bool decimalsperator = false, bool negative = false)
        {
            var valoresPermitidos = new List<char>("1234567890");

            if (decimalsperator) { valoresPermitidos.Add(','); }
            if (negative) { valoresPermitidos.Add('-'); }

            string valorTratado = string.Empty;
            if (string.IsNullOrEmpty(value))
            {
                return valorTratado;
            }

            for (int i = 0; i < value.Length; i++)
            {
                bool isValid = false;
                for (int a = 0; a < valoresPermitidos.Count; a++)
                {
                    if (value[i] == valoresPermitidos[a])
                    {
                        isValid = true;
                        break;
                    }
                }
                if (isValid)
                {
                    valorTratado += value[i].ToString();
                }
            }
            return valorTratado;
        }

        /// <summary>
        /// Uses long.TryParse with the current culture, so surrounding white space and a leading
        /// sign are accepted, while decimals, group separators and values outside the long range
        /// return false.
        /// </summary>
        public static bool IsNumeric(this string s)
        {
            return long.TryParse(s, out _);
        }

        /// <summary>
        /// Cuts to max_size characters before trimming, so the result can be shorter than max_size;
        /// texto must not be null and max_size must not be negative.
        /// </summary>
        public static string LimitarString(this string texto, int max_size)
        {
            if (texto.Length > max_size) { texto = texto.Substring(0, max_size); }
            return texto.Trim();
        }

        /// <summary>
        /// Decomposes to FormD and drops the combining marks, so 'ação' becomes 'acao'. Blank input
        /// is returned untouched and untrimmed, while other text is trimmed first.
        /// </summary>
        public static string RemoverAcentos(this string str, bool removerEspeciais = false)
        {
            if (IsNull(str))
            {
                return str;
            }
            str = str.Trim();
            StringBuilder sbReturn = new StringBuilder();
            var arrayText = str.Normalize(NormalizationForm.FormD).ToCharArray();
            foreach (char letra in arrayText)
            {
                if (CharUnicodeInfo.GetUnicodeCategory(letra) != UnicodeCategory.NonSpacingMark)
                    sbReturn.Append(letra);
            }
            var retStr = sbReturn.ToString();
            // Optional second pass swaps & and | for letters and angle or square brackets for
            // parentheses, and strips quotes, braces, colons, backticks, acute accents and ordinal
            // and degree signs.
            if (removerEspeciais)
            {
                retStr = retStr.Replace('&', 'E');
                retStr = retStr.Replace('|', 'I');
                retStr = retStr.Replace("\"", string.Empty);
                retStr = retStr.Replace("{", string.Empty);
                retStr = retStr.Replace("}", string.Empty);
                retStr = retStr.Replace(":", string.Empty);
                retStr = retStr.Replace("´", string.Empty);
                retStr = retStr.Replace("`", string.Empty);
                retStr = retStr.Replace("“", string.Empty);
                retStr = retStr.Replace('<', '(');
                retStr = retStr.Replace('>', ')');
                retStr = retStr.Replace('[', '(');
                retStr = retStr.Replace(']', ')');
                retStr = retStr.Replace("º", string.Empty);
                retStr = retStr.Replace("ª", string.Empty);
                retStr = retStr.Replace("°", string.Empty);
            }
            return retStr;
        }

        /// <summary>
        /// Uppercases the first character of each space-separated word; with outrasletras the rest
        /// is lowercased first, so ('RUA DAS FLORES', true) gives 'Rua Das Flores', while with
        /// false existing capitals stay. Runs of spaces survive, and '#%' is removed after
        /// capitalizing.
        /// </summary>
        public static string InitCap(string str, bool outrasletras)
        {
            if (outrasletras)
                str = str.ToLower();
            string[] palavras = str.Split(' ');
            for (int i = 0; i < palavras.Length; ++i)
            {
                string s = palavras[i];
                if (!s.IsNull())
                {
                    var array = s.ToCharArray();
                    array[0] = char.ToUpper(array[0]);
                    palavras[i] = new string(array);
                }
            }

            return string.Join(" ", palavras).Replace("#%", string.Empty);
        }

        /// <summary>
        /// Pattern match in the manner of SQL LIKE: blank or '%' matches anything, a pattern
        /// without % is a plain substring test, and with % each non-blank piece must appear in
        /// campo in order, with no anchoring at either end. With ptbr both sides are lowercased,
        /// trimmed and stripped of accents. campo must not be null.
        /// </summary>
        public static bool Like(this string campo, string valor, bool ptbr = true)
        {
            if (string.IsNullOrEmpty(valor) || valor == '%'.ToString())
                return true;
            if (ptbr)
            {
                campo = campo.ToLower();
                valor = valor.ToLower();
                valor = valor.RemoverAcentos();
                campo = campo.RemoverAcentos();
            }
            if (valor.Contains('%'))
            {
                // Trace for campo 'rua das flores' and valor 'ru%flor': 'ru' is found at 0, the
                // search for 'flor' then starts at 0 + 2 and finds it at 6 in the rest, giving 8;
                // every piece is found, so the result is true.
                var split = valor.Split('%');
                var iindex = 0;
                var sizep = 0;
                foreach (string p in split)
                {
                    if (!string.IsNullOrEmpty(p.Trim()))
                    {
                        int index;
                        if (sizep > 0)
                        {
                            if(campo.Length > iindex + sizep)
                            {
                                index = campo.Substring(iindex + sizep).IndexOf(p);
                                if (index > -1) { index = index + iindex + sizep; }
                            }
                            else { index = -1; }
                        }
                        else { index = campo.IndexOf(p); }
                        if (index == -1) { return false; }
                        // After an empty piece, as in 'a%%b', sizep is 0 and the search restarts
                        // at the beginning, so this check rejects a match that lies before the
                        // previous piece.
                        if (iindex > index) { return false; }
                        iindex = index;
                    }
                    sizep = p.Length;
                }
                return true;
            }
            else
                return campo.Contains(valor);
        }

        /// <summary>
        /// Checks a mod-10 check digit for 8- or 13-digit codes after removing non-digits. For 13
        /// digits the first twelve are weighted 1,3,1,3…; example '4006381333931' sums to 89, 10 -
        /// 9 = 1, which matches the last digit.
        /// </summary>
        public static bool ValidarBarras(string barras)
        {
            barras = barras.OnlyNumber();
            if (barras.Length != 13 && barras.Length != 8)
                return false;

            int digit = int.Parse(barras[barras.Length - 1].ToString());

            int soma = 0;

            if (barras.Length == 13)
            {
                var ean13 = barras.Substring(0, barras.Length - 1);
                for (int i = 0; i <= ean13.Length - 1; i++)
                {
                    soma += int.Parse(ean13[i].ToString())
                        * int.Parse("131313131313"[i].ToString());
                }
            }
            else if (barras.Length == 8)
            {
                // Eight digits weight positions 0, 2, 4 and 6 by 3 and positions 1, 3 and 5 by 1:
                // for '96385074', (9+3+0+7)×3 = 57, plus 6+8+5 gives 76, and 10 - 6 = 4 equals the
                // last digit.
                soma = ((int.Parse(barras[0].ToString())
                        + int.Parse(barras[2].ToString())
                        + int.Parse(barras[4].ToString())
                        + int.Parse(barras[6].ToString())) * 3);

                soma = soma
                    + int.Parse(barras[1].ToString())
                    + int.Parse(barras[3].ToString())
                    + int.Parse(barras[5].ToString());
            }

            // calcula o próximo múltiplo de 10 maior que a soma encontrado
            int digito_final = 10 - (soma % 10);

            // caso o último digito seja 1, a diferença encontrada será 10
            // caso isso ocorra usamos digito_final = 0
            if (digito_final == 10)
                digito_final = 0;

            return digit == digito_final;
        }

        /// <summary>
        /// Same filter as the one-argument overload, plus spaces when permiteEspaco is true, e.g.
        /// 'Ação 1' gives 'Ao 1'.
        /// </summary>
        public static string SomenteAlfaNumerico(this string value, bool permiteEspaco = false)
        {
            var valoresPermitidos = new List<char>("1234567890" + "abcdefghijklmnopqrstuvwxyz" + "ABCDEFGHIJKLMNOPQRSTUVWXYZ");
            string valorTratado = string.Empty;
            if (string.IsNullOrEmpty(value))
            {
                return valorTratado;
            }

            for (int i = 0; i < value.Length; i++)
            {
                if (permiteEspaco)
                {
                    if (value[i].ToString() == " ")
                    {
                        valorTratado += value[i].ToString();
                        continue;
                    }
                }
                if (valoresPermitidos.Contains(value[i]))
                {
                    valorTratado += value[i].ToString();
                }
            }
            return valorTratado;
        }

        #region Cep, Telefone, Cpf e Cnpj

        /// <summary>
        /// Formats eight digits as '12.345-678'; any other digit count returns the original input
        /// unchanged.
        /// </summary>
        public static string FormatoCep(this string cep)
        {
            var cep_ = cep.OnlyNumber().Trim();
            if (cep_.IsNull() || cep_.Length != 8)
                return cep;
            return cep_.Substring(0, 2) + "." + cep_.Substring(2, 3) + "-" + cep_.Substring(5, 3);
        }

        /// <summary>
        /// Ten digits become '(11) 2345-6789' and eleven become '(11) 98765-4321'; other lengths
        /// return the input as given.
        /// </summary>
        public static string FormatoTelefone(this string fone)
        {
            var fone_ = fone.OnlyNumber().Trim();
            if (fone_.Length == 10)
                return "(" + fone_.Substring(0, 2) + ") " + fone_.Substring(2, 4) + "-" + fone_.Substring(6, 4);
            else if (fone_.Length == 11)
                return "(" + fone_.Substring(0, 2) + ") " + fone_.Substring(2, 5) + "-" + fone_.Substring(7, 4);
            else
                return fone;
        }

        /// <summary>
        /// Going through UInt64 and a custom format keeps leading zeros: '01234567890' gives
        /// '012.345.678-90'; fourteen digits get the CNPJ mask, and other lengths return the input.
        /// </summary>
        public static string FormatoCpfCnpj(this string documento)
        {
            var documento_ = documento.OnlyNumber().Trim();
            if (documento_.Length == 11)
                return (Convert.ToUInt64(documento_)).ToString(@"000\.000\.000\-00");
            else if (documento_.Length == 14)
                return (Convert.ToUInt64(documento_)).ToString(@"00\.000\.000\/0000\-00");
            else
                return documento;
        }

        /// <summary>
        /// Validates CPF (11 digits) or CNPJ (14 digits) check digits after stripping non-digits.
        /// Empty or null input counts as valid when vazio is true; with permiteIguais false the
        /// listed repeated-digit numbers are rejected. Any other length returns false.
        /// </summary>
        public static bool ValidarCpfCnpj(this string cpfCnpj, bool vazio = true, bool permiteIguais = true)
        {
            cpfCnpj = cpfCnpj.OnlyNumber();

            if (string.IsNullOrEmpty(cpfCnpj.Trim()) & vazio)
                return true;

            if (!permiteIguais)
                if (new string[]{"00000000000","11111111111","22222222222","33333333333","44444444444", "55555555555"
                , "66666666666", "77777777777","88888888888","99999999999","00000000000000"}.Contains(cpfCnpj))
                    return false;

            int[] multiplicador1;
            int[] multiplicador2;
            string tempCpfCnpj;
            string digito;
            int soma;
            int resto;
            int crescente;

            // Both digits are mod 11 with weights falling to 2: a remainder below 2 gives 0,
            // otherwise 11 minus the remainder. For 111444777 the first sum is 162, 162 % 11 = 8,
            // digit 3; the second sum over 1114447773 is 204, 204 % 11 = 6, digit 5, so the number
            // must end in 35.
            if (cpfCnpj.Length == 11)
            {
                multiplicador1 = new int[9] { 10, 9, 8, 7, 6, 5, 4, 3, 2 };
                multiplicador2 = new int[10] { 11, 10, 9, 8, 7, 6, 5, 4, 3, 2 };
                cpfCnpj = cpfCnpj.Trim();
                cpfCnpj = cpfCnpj.Replace(".", "").Replace("-", "");
                if (cpfCnpj.Length != 11) { return false; }

                tempCpfCnpj = cpfCnpj.Substring(0, 9);
                soma = 0;
                for (crescente = 0; crescente < 9; crescente++)
                {
                    soma += int.Parse(tempCpfCnpj[crescente].ToString()) * multiplicador1[crescente];
                }
                resto = soma % 11;
                if (resto < 2) { resto = 0; } else { resto = 11 - resto; }
                digito = resto.ToString();
                tempCpfCnpj = tempCpfCnpj + digito;
                soma = 0;
                for (crescente = 0; crescente < 10; crescente++)
                {
                    soma += int.Parse(tempCpfCnpj[crescente].ToString()) * multiplicador2[crescente];
                }
                resto = soma % 11;
                if (resto < 2) { resto = 0; } else { resto = 11 - resto; }
                digito = digito + resto.ToString();
                // EndsWith on the eleven-digit string compares exactly the two computed check
                // digits.
                return cpfCnpj.EndsWith(digito);
            }

            if (cpfCnpj.Length == 14)
            {
                int[] numeros, digitos, somas;
                int digitoTemp;
                // The weight table is read at two offsets: the first digit uses
                // 5,4,3,2,9,8,7,6,5,4,3,2 over the first twelve digits, and the second uses
                // 6,5,4,3,2,9,8,7,6,5,4,3,2 over the first thirteen, so the given first check
                // digit is part of the second sum.
                const string crescenteBase = "6543298765432";
                var Cnpj_ = new bool[2];

                try
                {
                    numeros = new int[14];
                    somas = new int[2] { 0, 0 };
                    for (digitoTemp = 0; digitoTemp < 14; digitoTemp++)
                    {
                        numeros[digitoTemp] = int.Parse(cpfCnpj.Substring(digitoTemp, 1));
                        if (digitoTemp <= 11)
                            somas[0] += numeros[digitoTemp] * int.Parse(crescenteBase.Substring(digitoTemp + 1, 1));
                        if (digitoTemp <= 12)
                            somas[1] += numeros[digitoTemp] * int.Parse(crescenteBase.Substring(digitoTemp, 1));
                    }

                    digitos = new int[2];

                    for (digitoTemp = 0; digitoTemp < 2; ++digitoTemp)
                    {
                        digitos[digitoTemp] = somas[digitoTemp] % 11;
                        // A remainder of 0 or 1 requires a check digit of 0; otherwise the digit
                        // must be 11 minus the remainder.
                        if (digitos[digitoTemp] == 0 || digitos[digitoTemp] == 1)
                            Cnpj_[digitoTemp] = numeros[12 + digitoTemp] == 0;
                        else
                            Cnpj_[digitoTemp] = numeros[12 + digitoTemp] == 11 - digitos[digitoTemp];
                    }
                    return Cnpj_[0] && Cnpj_[1];
                }
                catch { return false; }
            }

            return false;
        }

        public static bool ValidarEmail(string email)
        {
            try
            {
                var addr = new MailAddress(email);
                return addr.Address == email;
            }
            catch { return false; }
        }

        /// <summary>
        /// The literal 'sem e-mail', in any case and with spaces around it, is accepted. Otherwise
        /// the trimmed text needs a local part of letters, digits and ._%+-, an @, a domain, and a
        /// final dot followed by at least two letters.
        /// </summary>
        public static bool ValidarEmailRegex(this string email)
        {
            if (email?.Trim().ToLower() == "sem e-mail")
                return true;
            if (IsNull(email)) { return false; }
            email = email.Trim();
            if (email.Length < 5) { return false; }
            string regexMatch = @"^[a-zA-Z0-9._%+-]+@[a-zA-Z0-9.-]+\.[a-zA-Z]{2,}$";
            if (Regex.IsMatch(email, regexMatch) == false)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Mod 11 check over a 44-digit key: the first 43 digits get weights cycling 2 to 9 from
        /// the right, and the last weight is 0, so the check digit itself adds nothing. A result of
        /// 10 or 11, from remainders 1 or 0, becomes 0.
        /// </summary>
        public static bool ValidarChaveDfe(string chave)
        {
            var pesos = new int[44] {
                4, 3, 2, 9, 8, 7, 6, 5, 4, 3,
                2, 9, 8, 7, 6, 5, 4, 3, 2, 9,
                8, 7, 6, 5, 4, 3, 2, 9, 8, 7,
                6, 5, 4, 3, 2, 9, 8, 7, 6, 5,
                4, 3, 2, 0
            };
            chave = OnlyNumber(chave);
            if (chave.Length != 44)
                return false;
            int soma = 0;
            for (int a = 0; a < pesos.Count(); a++)
            {
                // Subtracting '0' gives the digit value, and OnlyNumber has left only digits in
                // chave.
                soma += (chave[a] - '0') * pesos[a];
            }

            int dv = 11 - soma % 11;
            if (dv > 9) { dv = 0; }

            return int.Parse(chave[43].ToString()) == dv;
        }

        #endregion Cep, Telefone, Cpf e Cnpj

        #region Conversoes segura

        /// <summary>
        /// Parses with the current culture and returns defaultValue for null, empty, non-numeric or
        /// out-of-range text; the other StrTo helpers follow the same pattern, returning null or a
        /// default.
        /// </summary>
        public static int StrToIntDef(this string value, int defaultValue = 0)
        {
            int z = 0;
            if (string.IsNullOrEmpty(value))
                return defaultValue;
            else if (int.TryParse(value, out z) == false)
                return defaultValue;
            else
                return int.Parse(value);
        }

        public static int? StrToIntNull(this string value)
        {
            int z = 0;
            if (string.IsNullOrEmpty(value))
                return null;
            else if (int.TryParse(value, out z) == false)
                return null;
            else
                return int.Parse(value);
        }

        public static long StrToLongDef(this string value, long defaultValue = 0)
        {
            long z = 0;
            if (string.IsNullOrEmpty(value))
                return defaultValue;
            else if (long.TryParse(value, out z) == false)
                return defaultValue;
            else
                return long.Parse(value);
        }

        /// <summary>
        /// Parsing uses the current culture, so under pt-BR '1,5' gives 1.5.
        /// </summary>
        public static decimal StrToDecimalDef(this string value, decimal defaultValue = 0)
        {
            decimal z = 0;
            if (string.IsNullOrEmpty(value))
                return defaultValue;
            else if (decimal.TryParse(value, out z) == false)
                return defaultValue;
            else
                return decimal.Parse(value);
        }

        /// <summary>
        /// The accepted date format depends on the current culture, and any time part in the text
        /// is kept.
        /// </summary>
        public static DateTime StrToDateDef(string value, DateTime defaultValue)
        {
            DateTime z = DateTime.MinValue;
            if (string.IsNullOrEmpty(value))
                return defaultValue;
            else if (DateTime.TryParse(value, out z) == false)
                return defaultValue;
            else
                return DateTime.Parse(value);
        }

        public static DateTime? StrToDateNull(string value)
        {
            DateTime z = DateTime.MinValue;
            if (string.IsNullOrEmpty(value))
                return null;
            else if (DateTime.TryParse(value, out z) == false)
                return null;
            else
                return DateTime.Parse(value);
        }

        /// <summary>
        /// Zero and negative values map to null, so only strictly positive values survive.
        /// </summary>
        public static decimal? MaiorQueZeroOrNull(this decimal value)
        {
            return value > 0 ? value : (decimal?)null;
        }

        public static int? MaiorQueZeroOrNull(this int value)
        {
            return value > 0 ? value : (int?)null;
        }


        /// <summary>
        /// Negatives are multiplied by -1; zero and positives are returned as they are.
        /// </summary>
        public static decimal ForcaPositivo(this decimal value)
        {
            return value > 0 ? value : value * -1;
        }
        public static int ForcaPositivo(this int value)
        {
            return value > 0 ? value : value * -1;
        }

        #endregion Conversoes segura

        /// <summary>
        /// Encrypts the UTF-8 bytes with AES-256 in CBC mode, using a key from PBKDF2
        /// (Rfc2898DeriveBytes with default iterations) over PasswordHash and SaltKey, the fixed IV
        /// VIKey and zero padding, and returns Base64. plainText must not be null.
        /// </summary>
        public static string Encrypt(this string plainText)
        {
            byte[] plainTextBytes = Encoding.UTF8.GetBytes(plainText);

            var keyBytes = new Rfc2898DeriveBytes(PasswordHash, Encoding.ASCII.GetBytes(SaltKey)).GetBytes(32);
            var symmetricKey = new RijndaelManaged() { Mode = CipherMode.CBC, Padding = PaddingMode.Zeros };
            var encryptor = symmetricKey.CreateEncryptor(keyBytes, Encoding.ASCII.GetBytes(VIKey));

            byte[] cipherTextBytes;

            using (MemoryStream memoryStream = new MemoryStream())
            {
                using (CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                {
                    cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);
                    // FlushFinalBlock must run before ToArray, otherwise the last padded block
                    // would be missing from the output.
                    cryptoStream.FlushFinalBlock();
                    cipherTextBytes = memoryStream.ToArray();
                    cryptoStream.Close();
                }
                memoryStream.Close();
            }
            return Convert.ToBase64String(cipherTextBytes);
        }

        public static string Decrypt(string encryptedText)
        {
            try
            {
                byte[] cipherTextBytes = Convert.FromBase64String(encryptedText);
                byte[] keyBytes = new Rfc2898DeriveBytes(PasswordHash, Encoding.ASCII.GetBytes(SaltKey)).GetBytes(32);
                // Padding None pairs with Encrypt's zero padding: the zero bytes come back as data
                // and are trimmed as trailing NUL characters, which also strips any NUL characters
                // the original text ended with.
                var symmetricKey = new RijndaelManaged() { Mode = CipherMode.CBC, Padding = PaddingMode.None };

                var decryptor = symmetricKey.CreateDecryptor(keyBytes, Encoding.ASCII.GetBytes(VIKey));
                var memoryStream = new MemoryStream(cipherTextBytes);
                var cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read);

                byte[] plainTextBytes = new byte[cipherTextBytes.Length];
                int decryptedByteCount = 0;
                int lidos;
                // Read may return fewer bytes than asked, so the loop continues until the buffer
                // is full or the stream ends; with no padding the plaintext is never longer than
                // the ciphertext.
                while (decryptedByteCount < plainTextBytes.Length &&
                       (lidos = cryptoStream.Read(plainTextBytes, decryptedByteCount, plainTextBytes.Length - decryptedByteCount)) > 0)
                {
                    decryptedByteCount += lidos;
                }
                memoryStream.Close();
                cryptoStream.Close();
                return Encoding.UTF8.GetString(plainTextBytes, 0, decryptedByteCount).TrimEnd("\0".ToCharArray());
            }
            catch (Exception ex)
            {
                // Any failure, such as text that isn't Base64 or a length that isn't a whole
                // number of blocks, is logged and the input is returned unchanged.
                GravarLog(ex);
                return encryptedText;
            }
        }

        /// <summary>
        /// Returns the first IPv4 address that the DNS lookup of this host lists, which can belong
        /// to any adapter; an empty string when there is none.
        /// </summary>
        public static string GetLocalIPAddress()
        {
            var host = Dns.GetHostEntry(Dns.GetHostName());
            foreach (var ip in host.AddressList)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    return ip.ToString();
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Midpoint values round away from zero, so 2.345 gives 2.35 and -2.345 gives -2.35, where
        /// the default banker's rounding would give 2.34.
        /// </summary>
        public static decimal Arredondar(this decimal valor, int casasdecimais = 2)
        {
            return Math.Round(valor, casasdecimais, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Inclusive by default; a start greater than end makes every item fail.
        /// </summary>
        public static bool IsBetween(this int item, int start, int end, bool inclusive = true)
        {
            if (!inclusive)
            {
                return item > start && item < end;
            }
            return item >= start && item <= end;
        }

        public static bool IsBetween(this long item, long start, long end, bool inclusive = true)
        {
            if (!inclusive)
            {
                return item > start && item < end;
            }
            return item >= start && item <= end;
        }

        public static bool IsBetween(this decimal item, decimal start, decimal end, bool inclusive = true)
        {
            if (!inclusive)
            {
                return item > start && item < end;
            }
            return item >= start && item <= end;
        }

        /// <summary>
        /// Builds a new List&lt;T&gt; from each item's Clone(); how deep each copy goes depends on
        /// the item's ICloneable implementation, and a null item throws.
        /// </summary>
        public static IList<T> Clone<T>(this IList<T> listToClone) where T : ICloneable
        {
            return listToClone.Select(item => (T)item.Clone()).ToList();
        }

        /// <summary>
        /// Uses the default equality comparer for T, e.g. 3.IsIn(1, 2, 3) is true.
        /// </summary>
        public static bool IsIn<T>(this T t, params T[] values)
        {
            return values.Contains(t);
        }

        /// <summary>
        /// Kills every running process with that name, given without extension, and waits 1.5
        /// seconds after each kill; no match does nothing.
        /// </summary>
        public static void MatarAplicacao(string processoNome)
        {
            foreach (Process clsProcess in Process.GetProcessesByName(processoNome))
            {
                clsProcess.Kill();
                Thread.Sleep(1500);
            }
        }

        /// <summary>
        /// Always inclusive at both ends, comparing full date and time.
        /// </summary>
        public static bool IsBetween(this DateTime input, DateTime date1, DateTime date2)
        {
            return (input >= date1 && input <= date2);
        }

        /// <summary>
        /// Months between two dates as a decimal: whole months first, then the leftover days
        /// divided by the length of the month where the last whole month lands. From 31 Jan to 15
        /// Mar of a non-leap year, 2 months would land on 31 Mar, past the end, so it drops to 1
        /// and lands on 28 Feb; 15 days remain over 28, giving about 1.5357.
        /// </summary>
        public static decimal CalcularMesesFracionados(DateTime inicio, DateTime fim)
        {
            if (fim < inicio)
            {
                throw new ArgumentException("Data final menor que inicial");
            }
            // Calcula meses inteiros exatos
            int mesesInteiros = (fim.Year - inicio.Year) * 12 + (fim.Month - inicio.Month);

            // Gera uma data baseada em inicio + meses inteiros
            DateTime dataBase = inicio.AddMonths(mesesInteiros);

            // Se a data base passou do fim, ajusta (perfeito pra 31 de janeiro -> fevereiro)
            if (dataBase > fim)
            {
                mesesInteiros--;
                dataBase = inicio.AddMonths(mesesInteiros);
            }

            // Calcula os dias que sobraram no mês atual
            int diasNoMes = DateTime.DaysInMonth(dataBase.Year, dataBase.Month);
            // Days drops any leftover hours, so time-of-day differences under a day add nothing.
            decimal diasRestantes = (fim - dataBase).Days;

            // Calcula a fração do mês
            decimal fracao = diasRestantes / diasNoMes;

            return mesesInteiros + fracao;
        }

        /// <summary>
        /// Mod 11 check digit for a three-digit code, weighting the digits 2, 3, 4 from the right;
        /// results 10 and 11 become 0. For '237', 7×2 + 3×3 + 2×4 = 31, 31 % 11 = 9 and 11 - 9 = 2,
        /// so '2'. Blank input or any other length gives '0', and a non-digit character makes
        /// int.Parse throw.
        /// </summary>
        public static string CalcularCodigoDVBanco(string codigoBanco)
        {
            //cod. barras Banco
            if (string.IsNullOrWhiteSpace(codigoBanco) || codigoBanco.Length != 3)
                return "0";

            int peso = 2;
            int somatoria = 0;

            for (int i = codigoBanco.Length - 1; i >= 0; i--)
            {
                int valor = int.Parse(codigoBanco[i].ToString());
                somatoria += valor * peso;
                peso++;
                if (peso > 9)
                    peso = 2;
            }

            int resto = somatoria % 11;
            int dv = 11 - resto;

            if (dv == 10)
                dv = 0;

            if (dv == 11)
                dv = 0;

            return $"{dv}";
        }
    }
}
