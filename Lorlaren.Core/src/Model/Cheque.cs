/*
 * Models a Cheque: its bank data, holder, dates, value, status and links to a PlanoConta and a
 * Conta, plus ChequeCentroCusto entries that split the cheque's value across CentroCusto records
 * by percentage. As in the other models, every setter returns early on an equal value and
 * otherwise calls Lorlaren_NotifyPropertyChanged. Clonar copies another cheque into the current
 * instance field by field. Each ChequeCentroCusto computes its share on read from the Cheque it
 * points to, so that Cheque must be set before its Valor is read.
 */
namespace Lorlaren.Core.Model {
  using System;
  using System.Collections.Generic;

  public sealed class Cheque : ModelBase {
    private long id;

    private int idEmpresa;

    private Pessoa pessoa;

    /// <summary>
    /// Lancamento keeps an offset, while DataCheque and Vencimento are plain DateTime values
    /// without one.
    /// </summary>
    private DateTimeOffset lancamento;

    private DateTime dataCheque;

    private DateTime vencimento;

    /// <summary>
    /// The three nullable timestamps are null on a new Cheque; Nullable.Equals treats two nulls as
    /// equal and null versus a value as different.
    /// </summary>
    private DateTimeOffset? dataHoraBaixa;

    private DateTimeOffset? dataHoraDevolucao;

    private DateTimeOffset? dataHoraCompensado;

    private decimal valor;

    private StatusCheque status;

    private string bancoNumero;

    private string agencia;

    private string numeroConta;

    private string titularNome;

    private string titularCnpj;

    private string numero;

    private string observacao;

    private bool isFiscal;

    private PlanoConta planoConta;

    private Conta caixaLocalizacao;

    private List<ChequeCentroCusto> centrosCusto;

    public long Id {
      get {
        return this.id;
      }
      set {
        Cheque model = this;

        if (this.id == value) {
          return;
        }

        this.id = value;
        model.Lorlaren_NotifyPropertyChanged(nameof(Id));
        return;
      }
    }

    public int IdEmpresa {
      get {
        return this.idEmpresa;
      }
      set {
        Cheque model = this;

        if (this.idEmpresa == value) {
          return;
        }

        this.idEmpresa = value;
        model.Lorlaren_NotifyPropertyChanged(nameof(IdEmpresa));
        return;
      }
    }

    public Pessoa Pessoa {
      get {
        return this.pessoa;
      }
      set {
        Cheque model = this;

        if (object.Equals((object)this.pessoa, (object)value)) {
          return;
        }

        this.pessoa = value;
        model.Lorlaren_NotifyPropertyChanged(nameof(Pessoa));
        return;
      }
    }

    public DateTimeOffset Lancamento {
      get {
        return this.lancamento;
      }
      set {
        Cheque model = this;

        if (DateTimeOffset.Equals(this.lancamento, value)) {
          return;
        }

        this.lancamento = value;
        model.Lorlaren_NotifyPropertyChanged(nameof(Lancamento));
        return;
      }
    }

    public DateTime DataCheque {
      get {
        return this.dataCheque;
      }
      set {
        Cheque model = this;

        // DateTime.Equals compares ticks only and ignores Kind, so the same clock time with a
        // different Kind counts as unchanged.
        if (DateTime.Equals(this.dataCheque, value)) {
          return;
        }

        this.dataCheque = value;
        model.Lorlaren_NotifyPropertyChanged(nameof(DataCheque));
        return;
      }
    }

    public DateTime Vencimento {
      get {
        return this.vencimento;
      }
      set {
        Cheque model = this;

        if (DateTime.Equals(this.vencimento, value)) {
          return;
        }

        this.vencimento = value;
        model.Lorlaren_NotifyPropertyChanged(nameof(Vencimento));
        return;
      }
    }

    public DateTimeOffset? DataHoraBaixa {
      get {
        return this.dataHoraBaixa;
      }
      set {
        Cheque model = this;

        if (Nullable.Equals(this.dataHoraBaixa, value)) {
          return;
        }

        this.dataHoraBaixa = value;
        model.Lorlaren_NotifyPropertyChanged(nameof(DataHoraBaixa));
        return;
      }
    }

    public DateTimeOffset? DataHoraDevolucao {
      get {
        return this.dataHoraDevolucao;
      }
      set {
        Cheque model = this;

        if (Nullable.Equals(this.dataHoraDevolucao, value)) {
          return;
        }

        this.dataHoraDevolucao = value;
        model.Lorlaren_NotifyPropertyChanged(nameof(DataHoraDevolucao));
        return;
      }
    }

    public DateTimeOffset? DataHoraCompensado {
      get {
        return this.dataHoraCompensado;
      }
      set {
        Cheque model = this;

        if (Nullable.Equals(this.dataHoraCompensado, value)) {
          return;
        }

        this.dataHoraCompensado = value;
        model.Lorlaren_NotifyPropertyChanged(nameof(DataHoraCompensado));
        return;
      }
    }

    public decimal Valor {
      get {
        return this.valor;
      }
      set {
        Cheque model = this;

        if (decimal.Equals(this.valor, value)) {
          return;
        }

        // Only Valor is reported; ChequeCentroCusto entries compute their Valor from this amount
        // but receive no notification from here.
        this.valor = value;
        model.Lorlaren_NotifyPropertyChanged(nameof(Valor));
        return;
      }
    }

    public StatusCheque Status {
      get {
        return this.status;
      }
      set {
        Cheque model = this;

        // Status is an enum compared by value, so reassigning the current status reports nothing.
        if (this.status == value) {
          return;
        }

        this.status = value;
        model.Lorlaren_NotifyPropertyChanged(nameof(Status));
        return;
      }
    }

    public string BancoNumero {
      get {
        return this.bancoNumero;
      }
      set {
        Cheque model = this;

        // Ordinal comparison: text that differs only in case counts as a change.
        if (string.Equals(this.bancoNumero, value, StringComparison.Ordinal)) {
          return;
        }

        this.bancoNumero = value;
        model.Lorlaren_NotifyPropertyChanged(nameof(BancoNumero));
        return;
      }
    }

    public string Agencia {
      get {
        return this.agencia;
      }
      set {
        Cheque model = this;

        if (string.Equals(this.agencia, value, StringComparison.Ordinal)) {
          return;
        }

        this.agencia = value;
        model.Lorlaren_NotifyPropertyChanged(nameof(Agencia));
        return;
      }
    }

    public string NumeroConta {
      get {
        return this.numeroConta;
      }
      set {
        Cheque model = this;

        if (string.Equals(this.numeroConta, value, StringComparison.Ordinal)) {
          return;
        }

        this.numeroConta = value;
        model.Lorlaren_NotifyPropertyChanged(nameof(NumeroConta));
        return;
      }
    }

    public string TitularNome {
      get {
        return this.titularNome;
      }
      set {
        Cheque model = this;

        if (string.Equals(this.titularNome, value, StringComparison.Ordinal)) {
          return;
        }

        this.titularNome = value;
        model.Lorlaren_NotifyPropertyChanged(nameof(TitularNome));
        return;
      }
    }

    public string TitularCnpj {
      get {
        return this.titularCnpj;
      }
      set {
        Cheque model = this;

        if (string.Equals(this.titularCnpj, value, StringComparison.Ordinal)) {
          return;
        }

        this.titularCnpj = value;
        model.Lorlaren_NotifyPropertyChanged(nameof(TitularCnpj));
        return;
      }
    }

    public string Numero {
      get {
        return this.numero;
      }
      set {
        Cheque model = this;

        if (string.Equals(this.numero, value, StringComparison.Ordinal)) {
          return;
        }

        this.numero = value;
        model.Lorlaren_NotifyPropertyChanged(nameof(Numero));
        return;
      }
    }

    public string Observacao {
      get {
        return this.observacao;
      }
      set {
        Cheque model = this;

        if (string.Equals(this.observacao, value, StringComparison.Ordinal)) {
          return;
        }

        this.observacao = value;
        model.Lorlaren_NotifyPropertyChanged(nameof(Observacao));
        return;
      }
    }

    public bool IsFiscal {
      get {
        return this.isFiscal;
      }
      set {
        Cheque model = this;

        if (this.isFiscal == value) {
          return;
        }

        this.isFiscal = value;
        model.Lorlaren_NotifyPropertyChanged(nameof(IsFiscal));
        return;
      }
    }

    public PlanoConta PlanoConta {
      get {
        return this.planoConta;
      }
      set {
        Cheque model = this;

        if (object.Equals((object)this.planoConta, (object)value)) {
          return;
        }

        this.planoConta = value;
        model.Lorlaren_NotifyPropertyChanged(nameof(PlanoConta));
        return;
      }
    }

    public Conta CaixaLocalizacao {
      get {
        return this.caixaLocalizacao;
      }
      set {
        Cheque model = this;

        if (object.Equals((object)this.caixaLocalizacao, (object)value)) {
          return;
        }

        this.caixaLocalizacao = value;
        model.Lorlaren_NotifyPropertyChanged(nameof(CaixaLocalizacao));
        return;
      }
    }

    public List<ChequeCentroCusto> CentrosCusto {
      get {
        return this.centrosCusto;
      }
      set {
        Cheque model = this;

        // Reference comparison for the list, so changes made inside the current list report
        // nothing.
        if (object.Equals((object)this.centrosCusto, (object)value)) {
          return;
        }

        this.centrosCusto = value;
        model.Lorlaren_NotifyPropertyChanged(nameof(CentrosCusto));
        return;
      }
    }

    public Cheque() {
      this.Id = (long)0;
      this.IdEmpresa = (int)0;
      this.Pessoa = null;
      // The cast applies the local offset at construction time.
      this.Lancamento = (DateTimeOffset)DateTime.Now;
      // DateTime.Today is local midnight with Kind Local.
      this.DataCheque = DateTime.Today;
      this.Vencimento = DateTime.Today;
      this.DataHoraBaixa = null;
      this.DataHoraDevolucao = null;
      this.DataHoraCompensado = null;
      this.Valor = decimal.Zero;
      this.Status = StatusCheque.Aberto;
      this.BancoNumero = string.Empty;
      this.Agencia = string.Empty;
      this.NumeroConta = string.Empty;
      this.TitularNome = string.Empty;
      this.TitularCnpj = string.Empty;
      this.Numero = string.Empty;
      this.Observacao = string.Empty;
      // New cheques start Aberto with IsFiscal true; Pessoa, PlanoConta and CaixaLocalizacao start
      // null, while the strings start empty and CentrosCusto starts as an empty list.
      this.IsFiscal = true;
      this.PlanoConta = null;
      this.CaixaLocalizacao = null;
      this.CentrosCusto = new List<ChequeCentroCusto>();
    }

    /// <summary>
    /// Overwrites this instance with every value of cheque and returns this, so new
    /// Cheque().Clonar(original) yields a copy in one expression. The copy is shallow: Pessoa,
    /// PlanoConta, CaixaLocalizacao and the CentrosCusto list are the same objects, so an entry
    /// added through one cheque shows in the other, and each entry still points to the Cheque it
    /// was built with. Only fields that differ raise notifications; a null cheque throws
    /// NullReferenceException.
    /// </summary>
    public Cheque Clonar(Cheque cheque) {
      this.Id = cheque.Id;
      this.IdEmpresa = cheque.IdEmpresa;
      this.Pessoa = cheque.Pessoa;
      this.Lancamento = cheque.Lancamento;
      this.DataCheque = cheque.DataCheque;
      this.Vencimento = cheque.Vencimento;
      this.DataHoraBaixa = cheque.DataHoraBaixa;
      this.DataHoraDevolucao = cheque.DataHoraDevolucao;
      this.DataHoraCompensado = cheque.DataHoraCompensado;
      this.Valor = cheque.Valor;
      this.Status = cheque.Status;
      this.BancoNumero = cheque.BancoNumero;
      this.Agencia = cheque.Agencia;
      this.NumeroConta = cheque.NumeroConta;
      this.TitularNome = cheque.TitularNome;
      this.TitularCnpj = cheque.TitularCnpj;
      this.Numero = cheque.Numero;
      this.Observacao = cheque.Observacao;
      this.IsFiscal = cheque.IsFiscal;
      this.PlanoConta = cheque.PlanoConta;
      this.CaixaLocalizacao = cheque.CaixaLocalizacao;
      this.CentrosCusto = cheque.CentrosCusto;
      return this;
    }
  }

  /// <summary>
  /// Links one Cheque to one CentroCusto with a Porcentagem of the cheque's value; Valor is
  /// derived, so the Cheque and Porcentagem setters report it as well.
  /// </summary>
  public sealed class ChequeCentroCusto : ModelBase {
    private Cheque cheque;

    private CentroCusto centroCusto;

    private decimal porcentagem;

    public Cheque Cheque {
      get {
        return this.cheque;
      }
      set {
        ChequeCentroCusto model = this;

        if (object.Equals((object)this.cheque, (object)value)) {
          return;
        }

        this.cheque = value;
        // Valor reads through Cheque, so replacing the reference reports it; a change to the
        // referenced cheque's own Valor is not seen here.
        model.Lorlaren_NotifyPropertyChanged(nameof(Valor));
        model.Lorlaren_NotifyPropertyChanged(nameof(Cheque));
        return;
      }
    }

    public CentroCusto CentroCusto {
      get {
        return this.centroCusto;
      }
      set {
        ChequeCentroCusto model = this;

        if (object.Equals((object)this.centroCusto, (object)value)) {
          return;
        }

        this.centroCusto = value;
        model.Lorlaren_NotifyPropertyChanged(nameof(CentroCusto));
        return;
      }
    }

    public decimal Porcentagem {
      get {
        return this.porcentagem;
      }
      set {
        ChequeCentroCusto model = this;

        // decimal.Equals compares numeric value, so 40 and 40.00 count as equal and the new value
        // is not stored.
        if (decimal.Equals(this.porcentagem, value)) {
          return;
        }

        this.porcentagem = value;
        model.Lorlaren_NotifyPropertyChanged(nameof(Valor));
        model.Lorlaren_NotifyPropertyChanged(nameof(Porcentagem));
        return;
      }
    }

    public decimal Valor {
      get {
        // Porcentagem is on a 0 to 100 scale: a cheque of 250 with Porcentagem 40 gives 250 × 0.40
        // = 100. Nothing bounds it, so 150 gives 375. Reading this while Cheque is null, as after
        // the parameterless constructor, throws NullReferenceException.
        return this.Cheque.Valor * (this.Porcentagem / new decimal(100));
      }
    }

    public ChequeCentroCusto() {
      // Cheque and CentroCusto start null and must be assigned before Valor can be read.
      this.Cheque = null;
      this.CentroCusto = null;
      this.Porcentagem = decimal.Zero;
    }
  }
}
