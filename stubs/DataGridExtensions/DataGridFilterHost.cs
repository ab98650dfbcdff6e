// Stand-in for DataGridExtensions' DataGridFilterHost: keeps the filter text of each column of one
// DataGrid, filters the grid's rows by it, and tells when the filter changed.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace DataGridExtensions
{
    /// <summary>
    /// Keeps one text box per bound column of one grid and sets the grid's Items.Filter to a
    /// case-insensitive match against every filled box, raising FilterChanged after each change.
    /// </summary>
    public sealed class DataGridFilterHost
    {
        private readonly DataGrid _Grade;
        private readonly Dictionary<DataGridColumn, TextBox> _Filtros = new Dictionary<DataGridColumn, TextBox>();
        private bool _Ativo;

        internal DataGridFilterHost(DataGrid dataGrid)
        {
            _Grade = dataGrid;
        }

        public event EventHandler FilterChanged;

        /// <summary>Empties every column filter, showing all rows again.</summary>
        public void Clear()
        {
            foreach (var caixa in _Filtros.Values)
                caixa.Text = string.Empty;
            Aplicar();
        }

        internal void Ativar()
        {
            if (_Ativo)
                return;
            _Ativo = true;
            if (_Grade.IsLoaded)
                MontarCabecalhos();
            else
                _Grade.Loaded += (s, e) => MontarCabecalhos();
            _Grade.Columns.CollectionChanged += (s, e) => MontarCabecalhos();
        }

        private void MontarCabecalhos()
        {
            foreach (var coluna in _Grade.Columns.Where(c => !_Filtros.ContainsKey(c) && Caminho(c) != null))
            {
                var caixa = new TextBox { MinWidth = 30, Margin = new Thickness(0, 2, 0, 0) };
                caixa.TextChanged += (s, e) => Aplicar();
                _Filtros[coluna] = caixa;
                var painel = new StackPanel();
                painel.Children.Add(new ContentControl { Content = coluna.Header, ContentTemplate = coluna.HeaderTemplate });
                painel.Children.Add(caixa);
                coluna.HeaderTemplate = null;
                coluna.Header = painel;
            }
        }

        private static string Caminho(DataGridColumn coluna)
        {
            if (coluna is DataGridBoundColumn ligada && ligada.Binding is Binding b && !string.IsNullOrEmpty(b.Path?.Path))
                return b.Path.Path;
            return string.IsNullOrEmpty(coluna.SortMemberPath) ? null : coluna.SortMemberPath;
        }

        private void Aplicar()
        {
            var ativos = _Filtros.Where(f => !string.IsNullOrEmpty(f.Value.Text)).Select(f => (Caminho: Caminho(f.Key), Texto: f.Value.Text)).ToList();
            _Grade.Items.Filter = ativos.Count == 0 ? null : (Predicate<object>)(item => ativos.All(f => Valor(item, f.Caminho).IndexOf(f.Texto, StringComparison.CurrentCultureIgnoreCase) >= 0));
            FilterChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Follows a dotted property path from the row item and gives its value as text.</summary>
        private static string Valor(object item, string caminho)
        {
            object atual = item;
            foreach (var nome in caminho.Split('.'))
            {
                if (atual == null)
                    break;
                atual = atual.GetType().GetProperty(nome)?.GetValue(atual);
            }
            return Convert.ToString(atual, CultureInfo.CurrentCulture) ?? string.Empty;
        }
    }
}
