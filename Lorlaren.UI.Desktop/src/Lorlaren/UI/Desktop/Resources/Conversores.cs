using Lorlaren.Business;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Lorlaren.UI.Desktop.Resources
{
    /// <summary>A text with content is Visible; null or empty is Collapsed.</summary>
    public class StringToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => string.IsNullOrEmpty(value as string) ? Visibility.Collapsed : Visibility.Visible;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => Binding.DoNothing;
    }

    /// <summary>Negates a bool, both ways.</summary>
    public class InverseBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => !(value is bool b && b);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => !(value is bool b && b);
    }

    /// <summary>The text brush of a button's caption: black while enabled, grey while disabled.</summary>
    public class EnabledToBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => value is bool habilitado && habilitado ? Brushes.Black : Brushes.Gray;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => Binding.DoNothing;
    }

    /// <summary>Every value of the given value's enum type, to fill a combo box.</summary>
    public class EnumValueDescriptionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => value is Enum valor ? Enum.GetValues(valor.GetType()) : null;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => Binding.DoNothing;
    }

    /// <summary>
    /// True only when every value is true: a bool, a non-zero number or the text "1"/"true".
    /// </summary>
    public class MultiBooleanAndConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
            => values.All(Verdadeiro);

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
            => null;

        internal static bool Verdadeiro(object valor)
        {
            switch (valor)
            {
                case bool b: return b;
                case string s: return s == "1" || string.Equals(s, "true", StringComparison.OrdinalIgnoreCase);
                case IConvertible c when !(valor is DateTime): return System.Convert.ToDecimal(c, CultureInfo.InvariantCulture) != 0;
                default: return false;
            }
        }
    }

    /// <summary>
    /// Whether a form's button is enabled from its values: the form code and whether changes are
    /// blocked. It is disabled only while the block is on.
    /// </summary>
    public class FormularioHabilitadoConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
            => !(values.Length > 1 && values[1] is bool bloqueado && bloqueado);

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
            => null;
    }

    /// <summary>Lists that views load through ObjectDataProvider.</summary>
    public static class ListasDesktop
    {
        /// <summary>The warehouses of the session's company.</summary>
        public static List<Deposito> Depositos()
        {
            using (var conexao = new Conexao())
            {
                return new DepositoDal(conexao).Listar(Sessao.Current.Acesso.Empresa, null);
            }
        }

        /// <summary>The active companies, for the company filters.</summary>
        public static List<Empresa> Empresas()
        {
            using (var conexao = new Conexao())
            {
                return new EmpresaDal(conexao).Listar(AtivoInativo.Ativo, CargaBusca.Simples);
            }
        }

        /// <summary>Every unit of measure, for the unit columns of the supplier grids.</summary>
        public static List<UnidadeMedida> UnidadesMedida()
        {
            using (var conexao = new Conexao())
            {
                return new UnidadeMedidaDal(conexao).Listar(null);
            }
        }
    }
}
