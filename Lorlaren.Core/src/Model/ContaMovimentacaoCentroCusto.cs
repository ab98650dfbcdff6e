using Lorlaren.Tools;

namespace Lorlaren.Core.Model;

/// <summary>
/// One cost-centre share of an entry, with Porcentagem given in percent (25 means 25%). Valor
/// is zero while Movimentacao is null. Example: an entry of -200.00 at 25% gives a Valor of 50.00,
/// always positive.
/// </summary>
public sealed class ContaMovimentacaoCentroCusto : ModelBase
{
    private ContaMovimentacao? _movimentacao;
    private CentroCusto? _centroCusto;
    private decimal _porcentagem;

    public ContaMovimentacao? Movimentacao
    {
        get => _movimentacao;
        set
        {
            if (Equals(_movimentacao, value)) return;
            _movimentacao = value;
            // Valor depends on the entry, so views bound to it are told to re-read.
            Lorlaren_NotifyPropertyChanged(nameof(Valor));
            Lorlaren_NotifyPropertyChanged(nameof(Movimentacao));
        }
    }
        
    public CentroCusto? CentroCusto
    {
        get => _centroCusto;
        set
        {
            if (Equals(_centroCusto, value)) return;
            _centroCusto = value;
            Lorlaren_NotifyPropertyChanged(nameof(CentroCusto));
        }
    }
        
    public decimal Porcentagem
    {
        get => _porcentagem;
        set
        {
            if (Equals(_porcentagem, value)) return;
            _porcentagem = value;
            // Valor is derived from Porcentagem, so it is notified along with it.
            Lorlaren_NotifyPropertyChanged(nameof(Valor));
            Lorlaren_NotifyPropertyChanged(nameof(Porcentagem));
        }
    }
    /// <summary>
    /// Retorna o valor em valor absoluto do percentual <see cref="Porcentagem"/> sobre o valor da movimentao <see cref="Movimentacao"/>.
    /// </summary>
    public decimal Valor => Funcoes.ForcaPositivo(Movimentacao?.Valor ?? 0m) * (Porcentagem / 100m);

    public ContaMovimentacaoCentroCusto()
    {
        Movimentacao = null;
        CentroCusto = null;
        Porcentagem = decimal.Zero;
    }
}
