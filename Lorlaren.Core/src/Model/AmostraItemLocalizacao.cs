/*
 * Models one location record of an AmostraItem: which Empresa and Usuario it is tied to, when it
 * was recorded, whether it is the current one, and a note. Every setter compares the new value
 * with the stored one and returns early when they match, so Lorlaren_NotifyPropertyChanged is
 * called only on a real change. Setters whose value feeds a computed or proxy property also report
 * that dependent name. Both constructors fill every field through these setters, one with fresh
 * defaults and one by copying another instance.
 */
namespace Lorlaren.Core.Model {
  using System;

  public sealed class AmostraItemLocalizacao : ModelBase {
    private long id;

    private Guid uuid;

    private AmostraItem item;

    private Empresa empresa;

    private Usuario usuario;

    private DateTimeOffset dataHora;

    private bool isAtual;

    private string observacao;

    public long Id {
      get {
        return this.id;
      }
      set {
        if (this.id == value) {
          return;
        }

        this.id = value;
        this.Lorlaren_NotifyPropertyChanged(nameof(Id));
        return;
      }
    }

    public Guid Uuid {
      get {
        return this.uuid;
      }
      set {
        if (this.uuid == value) {
          return;
        }

        this.uuid = value;
        // UuidCurtoProxy is computed from Uuid, so its name is reported along with Uuid.
        this.Lorlaren_NotifyPropertyChanged(nameof(UuidCurtoProxy));
        this.Lorlaren_NotifyPropertyChanged(nameof(Uuid));
        return;
      }
    }

    public AmostraItem Item {
      get {
        return this.item;
      }
      set {
        if (object.Equals(this.item, value)) {
          return;
        }

        this.item = value;
        this.Lorlaren_NotifyPropertyChanged(nameof(Item));
        return;
      }
    }

    public Empresa Empresa {
      get {
        return this.empresa;
      }
      set {
        if (object.Equals(this.empresa, value)) {
          return;
        }

        this.empresa = value;
        this.Lorlaren_NotifyPropertyChanged(nameof(Empresa));
        return;
      }
    }

    public Usuario Usuario {
      get {
        return this.usuario;
      }
      set {
        if (object.Equals(this.usuario, value)) {
          return;
        }

        this.usuario = value;
        this.Lorlaren_NotifyPropertyChanged(nameof(Usuario));
        return;
      }
    }

    public DateTimeOffset DataHora {
      get {
        return this.dataHora;
      }
      set {
        // DateTimeOffset.Equals compares the UTC instant, so the same moment written with a
        // different offset counts as unchanged and is not stored.
        if (DateTimeOffset.Equals(this.dataHora, value)) {
          return;
        }

        this.dataHora = value;
        this.Lorlaren_NotifyPropertyChanged(nameof(DataHoraProxy));
        this.Lorlaren_NotifyPropertyChanged(nameof(DataHora));
        return;
      }
    }

    public bool IsAtual {
      get {
        return this.isAtual;
      }
      set {
        if (this.isAtual == value) {
          return;
        }

        this.isAtual = value;
        this.Lorlaren_NotifyPropertyChanged(nameof(SituacaoProxy));
        this.Lorlaren_NotifyPropertyChanged(nameof(IsAtual));
        return;
      }
    }

    public string Observacao {
      get {
        return this.observacao;
      }
      set {
        if (string.Equals(this.observacao, value, StringComparison.Ordinal)) {
          return;
        }

        this.observacao = value;
        this.Lorlaren_NotifyPropertyChanged(nameof(Observacao));
        return;
      }
    }

    /// <summary>
    /// Exposes DataHora as its clock time with the offset dropped. Assigning converts the DateTime
    /// back to a DateTimeOffset and stores it through DataHora; the conversion takes the local
    /// offset for Local or Unspecified kinds and zero for Utc.
    /// </summary>
    public DateTime DataHoraProxy {
      get {
        return this.DataHora.DateTime;
      }

      set {
        if (DateTime.Equals(this.DataHoraProxy, value)) {
          return;
        }

        this.DataHora = (DateTimeOffset)value;
        this.Lorlaren_NotifyPropertyChanged(nameof(DataHoraProxy));
        return;
      }
    }

    public string UuidCurtoProxy {
      get {
        // Default Guid text is hyphen-separated hex groups, so the first 8 characters are the
        // whole first group, e.g. 1a2b3c4d-... becomes 1A2B3C4D.
        return this.Uuid.ToString().Substring(0, 8).ToUpper();
      }
    }

    public string SituacaoProxy {
      get {
        // Reads IsAtual, which is why the IsAtual setter also reports SituacaoProxy.
        if (!this.IsAtual) {
          return "Saiu";
        }

        return "Está aqui";
      }
    }

    public AmostraItemLocalizacao() {
      this.Id = (long)0;
      this.Uuid = Guid.NewGuid();
      this.Item = null;
      this.Empresa = null;
      this.Usuario = null;
      // The cast applies the machine's local offset to DateTime.Now.
      this.DataHora = (DateTimeOffset)DateTime.Now;
      this.IsAtual = true;
      this.Observacao = null;
    }

    /// <summary>
    /// Shallow copy: Item, Empresa and Usuario refer to the same objects as the source, and Uuid is
    /// kept, so both instances share one identity; a null argument throws NullReferenceException.
    /// </summary>
    public AmostraItemLocalizacao(AmostraItemLocalizacao localizacao) {
      this.Id = localizacao.Id;
      this.Uuid = localizacao.Uuid;
      this.Item = localizacao.Item;
      this.Empresa = localizacao.Empresa;
      this.Usuario = localizacao.Usuario;
      this.DataHora = localizacao.DataHora;
      this.IsAtual = localizacao.IsAtual;
      this.Observacao = localizacao.Observacao;
    }
  }
}
