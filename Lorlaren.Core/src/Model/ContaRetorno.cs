/*
 * Holds one bank return file received for an account, with its time, raw bytes and a text report.
 * Each setter stores the new value and raises a change notification only when the value actually
 * differs.
 */
using System;
#nullable enable

namespace Lorlaren.Core.Model;

public sealed class ContaRetorno : ModelBase
{
    private int _id;
    private Conta? _conta;
    private DateTimeOffset _dataHora;
    private byte[]? _arquivo;
    private string? _relatorio;

    public int Id
    {
        get => _id;
        set
        {
            if (_id == value) return;
            _id = value;
            Lorlaren_NotifyPropertyChanged(nameof(Id));
        }
    }

    public Conta? Conta
    {
        get => _conta;
        set
        {
            if (Equals(_conta, value)) return;
            _conta = value;
            Lorlaren_NotifyPropertyChanged(nameof(Conta));
        }
    }

    public DateTimeOffset DataHora
    {
        get => _dataHora;
        set
        {
            if (Equals(_dataHora, value)) return;
            _dataHora = value;
            Lorlaren_NotifyPropertyChanged(nameof(DataHora));
        }
    }

    /// <summary>
    /// Arquivo de retorno do banco informando as configuraes dos seus boletos emitido [ZIP / CRIPTOGRAFADO]
    /// </summary>
    public byte[]? Arquivo
    {
        get => _arquivo;
        set
        {
            // Byte arrays compare by reference here, so a different array with identical contents
            // still notifies, while editing bytes inside the current array raises nothing.
            if (Equals(_arquivo, value)) return;
            _arquivo = value;
            Lorlaren_NotifyPropertyChanged(nameof(Arquivo));
        }
    }

    public string? Relatorio
    {
        get => _relatorio;
        set
        {
            if (string.Equals(_relatorio, value)) return;
            _relatorio = value;
            Lorlaren_NotifyPropertyChanged(nameof(Relatorio));
        }
    }

    public ContaRetorno()
    {
        Id = 0;
        // Starts with a fresh Conta rather than null, so Conta is non-null until a caller sets it;
        // DateTime.Now converts implicitly to a DateTimeOffset carrying the local offset.
        Conta = new Conta();
        DataHora = DateTime.Now;
        Arquivo = null;
        Relatorio = string.Empty;
    }
}
