/*
 * Holds a payment condition's Id, Status, Nome, Parcelas, Juros and two flags, and raises
 * Lorlaren_NotifyPropertyChanged from ModelBase only when a setter receives a value different from
 * the stored one. Each setter compares first and returns before writing the field, so assigning an
 * equal value leaves the field untouched and raises nothing. The constructor goes through these
 * same setters, so only assignments that differ from a field's starting value notify.
 */
using System;
using System.Runtime.CompilerServices;

namespace Lorlaren.Core.Model
{
    /// <summary>
    /// Payment condition, with a change notification on every real change.
    /// </summary>
    public sealed class CondicaoPagamento : ModelBase
    {
        #region Properties

        private int _Id;
        public int Id
        {
            get => _Id;
            set
            {
                if (_Id == value)
                    return;

                _Id = value;
                Lorlaren_NotifyPropertyChanged(nameof(Id));
            }
        }

        private AtivoInativo _Status;
        public AtivoInativo Status
        {
            get => _Status;
            set
            {
                if (_Status == value)
                    return;

                _Status = value;
                Lorlaren_NotifyPropertyChanged(nameof(Status));
            }
        }

        private string _Nome;
        public string Nome
        {
            get => _Nome;
            set
            {
                // Ordinal comparison treats a case difference as a change, and null versus empty
                // as a change too, so writing string.Empty over a null name notifies.
                if (string.Equals(_Nome, value, StringComparison.Ordinal))
                    return;

                _Nome = value;
                Lorlaren_NotifyPropertyChanged(nameof(Nome));
            }
        }

        /// <summary>
        /// Kept as text. Nothing in this class parses or checks its format.
        /// </summary>
        private string _Parcelas;
        public string Parcelas
        {
            get => _Parcelas;
            set
            {
                if (string.Equals(_Parcelas, value, StringComparison.Ordinal))
                    return;

                _Parcelas = value;
                Lorlaren_NotifyPropertyChanged(nameof(Parcelas));
            }
        }

        /// <summary>
        /// No range is enforced on the interest value.
        /// </summary>
        private decimal _Juros;
        public decimal Juros
        {
            get => _Juros;
            set
            {
                // decimal equality ignores scale, so setting 1.00 when 1.0 is stored counts as
                // equal: nothing is raised and the stored 1.0 keeps its scale.
                if (decimal.Equals(_Juros, value))
                    return;

                _Juros = value;
                Lorlaren_NotifyPropertyChanged(nameof(Juros));
            }
        }

        private bool _ExibeNaVenda;
        public bool ExibeNaVenda
        {
            get => _ExibeNaVenda;
            set
            {
                if (_ExibeNaVenda == value)
                    return;

                _ExibeNaVenda = value;
                Lorlaren_NotifyPropertyChanged(nameof(ExibeNaVenda));
            }
        }

        private bool _PermitePromocao;
        public bool PermitePromocao
        {
            get => _PermitePromocao;
            set
            {
                if (_PermitePromocao == value)
                    return;

                _PermitePromocao = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermitePromocao));
            }
        }

        #endregion

        public CondicaoPagamento()
        {
            // Id, Juros and both flags already hold these defaults, so their assignments return
            // early without notifying.
            Id = 0;
            // New conditions start active, hidden from sales and without promotions.
            Status = AtivoInativo.Ativo;
            // The string fields start null, so these empty-string assignments pass the check and
            // each raises a notification.
            Nome = string.Empty;
            Parcelas = string.Empty;
            Juros = 0;
            ExibeNaVenda = false;
            PermitePromocao = false;
        }
    }
}
