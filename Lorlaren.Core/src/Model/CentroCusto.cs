/*
 * Models a CentroCusto as an int Id and a Nome; each setter calls Lorlaren_NotifyPropertyChanged
 * only on a real change, and names are compared ordinally, so a difference in case alone counts as
 * a change.
 */
namespace Lorlaren.Core.Model {
  using System;

  public sealed class CentroCusto : ModelBase {
    private int id;

    private string nome;

    public int Id {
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

    public string Nome {
      get {
        return this.nome;
      }
      set {
        if (string.Equals(this.nome, value, StringComparison.Ordinal)) {
          return;
        }

        this.nome = value;
        this.Lorlaren_NotifyPropertyChanged(nameof(Nome));
        return;
      }
    }

    public CentroCusto() {
      this.Id = 0;
      this.Nome = string.Empty;
    }
  }
}
