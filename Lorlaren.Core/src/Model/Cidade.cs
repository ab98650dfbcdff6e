/*
 * City model whose setters raise change notifications through ModelBase only when the value
 * actually changes. NomeComUf is built from Nome and Uf, so setting either of those also announces
 * NomeComUf.
 */
namespace Lorlaren.Core.Model {
  using System;
  using System.Collections.Generic;

  public class Cidade : ModelBase {
    private int id;

    private string nome;

    private UnidadeFederativa uf;

    private long ibge;

    public int Id {
      get {
        return this.id;
      }
      set {
        Cidade model = this;

        if (this.id == value) {
          return;
        }

        this.id = value;
        model.Lorlaren_NotifyPropertyChanged(nameof(Id));
        return;
      }
    }

    public string Nome {
      get {
        return this.nome;
      }
      set {
        Cidade model = this;

        // Ordinal comparison makes a case-only edit, such as "campinas" to "Campinas", count as a
        // change.
        if (string.Equals(this.nome, value, StringComparison.Ordinal)) {
          return;
        }

        this.nome = value;
        model.Lorlaren_NotifyPropertyChanged(nameof(NomeComUf));
        model.Lorlaren_NotifyPropertyChanged(nameof(Nome));
        return;
      }
    }

    public UnidadeFederativa Uf {
      get {
        return this.uf;
      }
      set {
        Cidade model = this;

        if (this.uf == value) {
          return;
        }

        this.uf = value;
        model.Lorlaren_NotifyPropertyChanged(nameof(NomeComUf));
        model.Lorlaren_NotifyPropertyChanged(nameof(Uf));
        return;
      }
    }

    public long Ibge {
      get {
        return this.ibge;
      }
      set {
        Cidade model = this;

        if (this.ibge == value) {
          return;
        }

        this.ibge = value;
        model.Lorlaren_NotifyPropertyChanged(nameof(Ibge));
        return;
      }
    }

    public string NomeComUf {
      get {
        // Uf is formatted by its enum name, so Campinas with Uf SP gives "Campinas - SP".
        return string.Format("{0} - {1}", (object)this.Nome, (object)this.Uf);
      }
    }

    /// <summary>
    /// Defaults are set through the properties, so any that differ from the field's initial value
    /// also fire a notification, as Nome does going from null to empty.
    /// </summary>
    public Cidade() {
      this.Id = 0;
      this.Nome = string.Empty;
      this.Uf = UnidadeFederativa.SP;
      this.Ibge = (long)0;
    }
  }
}
