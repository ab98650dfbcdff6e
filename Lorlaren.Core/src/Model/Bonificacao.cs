/*
 * Models a Bonificacao header and its BonificacaoItem lines. The header holds a company id,
 * client, time, note, issued flag, status and a List of lines, and each line holds product,
 * deposit, lot, quantity and unit price. A line's Total is Quantidade times ValorUnitario, and the
 * header's Total sums the line totals on every read. Setters skip equal values and otherwise call
 * Lorlaren_NotifyPropertyChanged, naming the derived Total as well where it depends on the changed
 * value. A line points to a header through its Bonificacao property, but nothing here keeps that
 * link and the header's list in step.
 */
namespace Lorlaren.Core.Model {
  using System;
  using System.Collections.Generic;
  using System.Linq;

  public sealed class Bonificacao : ModelBase {
    private long id;

    private int idEmpresa;

    private Pessoa cliente;

    private DateTimeOffset dataHora;

    private string observacao;

    private bool isEmitido;

    private StatusBonificacao status;

    private List<BonificacaoItem> itens;

    public long Id {
      get {
        return this.id;
      }
      set {
        Bonificacao model = this;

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
        Bonificacao model = this;

        if (this.idEmpresa == value) {
          return;
        }

        this.idEmpresa = value;
        model.Lorlaren_NotifyPropertyChanged(nameof(IdEmpresa));
        return;
      }
    }

    public Pessoa Cliente {
      get {
        return this.cliente;
      }
      set {
        Bonificacao model = this;

        // object.Equals returns true for the same reference or two nulls and otherwise defers to
        // Pessoa's own Equals, so that method decides what counts as a change.
        if (object.Equals((object)this.cliente, (object)value)) {
          return;
        }

        this.cliente = value;
        model.Lorlaren_NotifyPropertyChanged(nameof(Cliente));
        return;
      }
    }

    public DateTimeOffset DataHora {
      get {
        return this.dataHora;
      }
      set {
        Bonificacao model = this;

        if (DateTimeOffset.Equals(this.dataHora, value)) {
          return;
        }

        this.dataHora = value;
        model.Lorlaren_NotifyPropertyChanged(nameof(DataHoraProxy));
        model.Lorlaren_NotifyPropertyChanged(nameof(DataHora));
        return;
      }
    }

    public string Observacao {
      get {
        return this.observacao;
      }
      set {
        Bonificacao model = this;

        if (string.Equals(this.observacao, value, StringComparison.Ordinal)) {
          return;
        }

        this.observacao = value;
        model.Lorlaren_NotifyPropertyChanged(nameof(Observacao));
        return;
      }
    }

    public bool IsEmitido {
      get {
        return this.isEmitido;
      }
      set {
        Bonificacao model = this;

        if (this.isEmitido == value) {
          return;
        }

        this.isEmitido = value;
        model.Lorlaren_NotifyPropertyChanged(nameof(IsEmitido));
        return;
      }
    }

    public StatusBonificacao Status {
      get {
        return this.status;
      }
      set {
        Bonificacao model = this;

        if (this.status == value) {
          return;
        }

        this.status = value;
        model.Lorlaren_NotifyPropertyChanged(nameof(Status));
        return;
      }
    }

    public List<BonificacaoItem> Itens {
      get {
        return this.itens;
      }
      set {
        Bonificacao model = this;

        // For a List, object.Equals is reference equality, so only assigning a different list
        // instance reports Total and Itens; adding, removing or editing items inside the current
        // list reports nothing from here.
        if (object.Equals((object)this.itens, (object)value)) {
          return;
        }

        this.itens = value;
        model.Lorlaren_NotifyPropertyChanged(nameof(Total));
        model.Lorlaren_NotifyPropertyChanged(nameof(Itens));
        return;
      }
    }

    public decimal Total {
      get {
        // Recomputed on each read: an empty list gives 0, and a null Itens makes Sum throw
        // ArgumentNullException. Example: lines totalling 7.50 and 2.00 give 9.50.
        return this.Itens.Sum<BonificacaoItem>(((Func<BonificacaoItem, decimal>)((BonificacaoItem x) => x.Total)));
      }
    }

    public DateTime DataHoraProxy {
      get {
        // Unlike DataHora, this returns the UTC clock time, so 09:00 at offset -03:00 reads as
        // 12:00.
        return this.DataHora.UtcDateTime;
      }
    }

    public Bonificacao() {
      this.Id = (long)0;
      this.IdEmpresa = (int)0;
      // Cliente starts as a new Pessoa rather than null, and Itens as an empty list, so Total
      // reads 0 on a fresh instance.
      this.Cliente = new Pessoa();
      this.DataHora = DateTimeOffset.Now;
      this.Observacao = string.Empty;
      this.IsEmitido = false;
      this.Status = StatusBonificacao.Pendente;
      this.Itens = new List<BonificacaoItem>();
    }
  }

  public class BonificacaoItem : ModelBase {
    private long id;

    private Bonificacao bonificacao;

    private Produto produto;

    private Deposito deposito;

    private string lote;

    private decimal quantidade;

    private decimal valorUnitario;

    public long Id {
      get {
        return this.id;
      }
      set {
        BonificacaoItem model = this;

        if (this.id == value) {
          return;
        }

        this.id = value;
        model.Lorlaren_NotifyPropertyChanged(nameof(Id));
        return;
      }
    }

    public Bonificacao Bonificacao {
      get {
        return this.bonificacao;
      }
      set {
        BonificacaoItem model = this;

        if (object.Equals((object)this.bonificacao, (object)value)) {
          return;
        }

        this.bonificacao = value;
        model.Lorlaren_NotifyPropertyChanged(nameof(Bonificacao));
        return;
      }
    }

    public Produto Produto {
      get {
        return this.produto;
      }
      set {
        BonificacaoItem model = this;

        if (object.Equals((object)this.produto, (object)value)) {
          return;
        }

        this.produto = value;
        model.Lorlaren_NotifyPropertyChanged(nameof(Produto));
        return;
      }
    }

    public Deposito Deposito {
      get {
        return this.deposito;
      }
      set {
        BonificacaoItem model = this;

        if (object.Equals((object)this.deposito, (object)value)) {
          return;
        }

        this.deposito = value;
        model.Lorlaren_NotifyPropertyChanged(nameof(Deposito));
        return;
      }
    }

    public string Lote {
      get {
        return this.lote;
      }
      set {
        BonificacaoItem model = this;

        if (string.Equals(this.lote, value, StringComparison.Ordinal)) {
          return;
        }

        this.lote = value;
        model.Lorlaren_NotifyPropertyChanged(nameof(Lote));
        return;
      }
    }

    public decimal Quantidade {
      get {
        return this.quantidade;
      }
      set {
        BonificacaoItem model = this;

        if (decimal.Equals(this.quantidade, value)) {
          return;
        }

        this.quantidade = value;
        // Total depends on Quantidade, so its name is reported too.
        model.Lorlaren_NotifyPropertyChanged(nameof(Total));
        model.Lorlaren_NotifyPropertyChanged(nameof(Quantidade));
        return;
      }
    }

    public decimal ValorUnitario {
      get {
        return this.valorUnitario;
      }
      set {
        BonificacaoItem model = this;

        if (decimal.Equals(this.valorUnitario, value)) {
          return;
        }

        this.valorUnitario = value;
        model.Lorlaren_NotifyPropertyChanged(nameof(Total));
        model.Lorlaren_NotifyPropertyChanged(nameof(ValorUnitario));
        return;
      }
    }

    public decimal Total {
      get {
        // Recomputed on each read, e.g. Quantidade 3 and ValorUnitario 2.50 give 7.50; decimal
        // multiplication throws OverflowException if the product exceeds the decimal range.
        return this.Quantidade * this.ValorUnitario;
      }
    }

    public BonificacaoItem() {
      this.Id = (long)0;
      // Each new line gets its own blank Bonificacao, which does not hold this line in its Itens.
      // The Bonificacao constructor creates no lines, so this does not recurse.
      this.Bonificacao = new Bonificacao();
      this.Produto = new Produto();
      this.Deposito = new Deposito();
      this.Lote = string.Empty;
      this.Quantidade = decimal.Zero;
      this.ValorUnitario = decimal.Zero;
    }

    /// <summary>
    /// Shallow copy: Bonificacao, Produto and Deposito refer to the same objects as the source; a
    /// null argument throws NullReferenceException.
    /// </summary>
    public BonificacaoItem(BonificacaoItem item) {
      this.Id = item.Id;
      this.Bonificacao = item.Bonificacao;
      this.Produto = item.Produto;
      this.Deposito = item.Deposito;
      this.Lote = item.Lote;
      this.Quantidade = item.Quantidade;
      this.ValorUnitario = item.ValorUnitario;
    }
  }
}
