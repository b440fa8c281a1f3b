/*
 * Holds an hour and minute as editable text for data binding, raising change notifications and
 * reporting per-field errors through IDataErrorInfo. Validation checks each field's range and,
 * when ListaHoras is set, rejects a time whose normalized "HH:mm" text matches another entry.
 * ToString produces that normalized text, and ToDateTime parses it back into a DateTime.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace ZALREBEX.Equipo.Config.ViewModel;

public class HoraViewModel : INotifyPropertyChanged, IDataErrorInfo
{
    /// <summary>
    /// As strings, these fields can hold non-numeric input, which Valida then reports.
    /// </summary>
    private string mHora;
    private string mMinuto;
    #region Propiedades

    public string Hora
    {
        get => mHora;
        set
        {
            if (mHora != value)
            {
                mHora = value;
                NotifyPropertyChanged();
            }
        }
    }
    public string Minuto
    {
        get => mMinuto;
        set
        {
            if (mMinuto != value)
            {
                mMinuto = value;
                NotifyPropertyChanged();
            }
        }
    }

    /// <summary>
    /// Sibling entries used only by the duplicate check; null turns that check off.
    /// </summary>
    public IEnumerable<HoraViewModel> ListaHoras { get; set; }
    #endregion
    #region Constructor
    public HoraViewModel()
    {
        Hora = "00";
        Minuto = "00";
    }
    /// <summary>
    /// Only the time of day is kept, zero-padded: 9:05 gives "09" and "05".
    /// </summary>
    public HoraViewModel(DateTime D)
    {
        Hora = D.Hour.ToString("00");
        Minuto = D.Minute.ToString("00");
    }
    #endregion


    #region INotifyPropertyChanged Members
    public event PropertyChangedEventHandler PropertyChanged;
    protected virtual void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
    #endregion

    #region IDataErrorInfo Members
    private string mError = "";
    public string Error
    {
        get => mError;
        set
        {
            if (mError != value)
            {
                mError = value;
                NotifyPropertyChanged("Error");
            }
        }
    }
    /// <summary>
    /// Any column other than Hora or Minuto yields an empty message. Error is overwritten on every
    /// lookup, so it reflects the last field queried.
    /// </summary>
    public string this[string columnName]
    {
        get
        {
            Error = "";
            if (columnName == nameof(Hora))
            {
                Error = Valida(Hora, 23);
            }
            if (columnName == nameof(Minuto))
            {
                Error = Valida(Minuto, 59);
            }
            return Error;
        }
    }
    #endregion

    #region Métodos

    /// <summary>
    /// Checks run in order: empty, not an integer, outside 0..ValorMaximo, then duplicate. The
    /// first failure wins, and "" means valid.
    /// </summary>
    private string Valida(string Campo, int ValorMaximo)
    {
        if (string.IsNullOrEmpty(Campo)) return ZALREBEX.Properties.Validacion.msgErrorVacio;
        if (!int.TryParse(Campo, out int valor)) return ZALREBEX.Properties.Validacion.msgErrorFormatoEntero;
        if (valor < 0 || valor > ValorMaximo) return ZALREBEX.Properties.Validacion.msgErrorEnteroFueraRango;
        if (ListaHoras != null)
        {
            foreach (HoraViewModel h in ListaHoras)
            {
                // The hash comparison skips this instance. The test compares the whole time, so
                // either field can report the duplicate.
                if (GetHashCode() != h.GetHashCode() && h.ToString() == ToString())
                {
                    return ZALREBEX.Properties.Validacion.msgErrorNoDuplicados;
                }
            }
        }
        return "";
    }

    /// <summary>
    /// The format has no date, so parsing fills in the current date. A failed parse, such as
    /// "25:00", returns DateTime.MinValue.
    /// </summary>
    public DateTime ToDateTime()
    {
        DateTime D = DateTime.MinValue;
        DateTime.TryParseExact(this.ToString(), "HH:mm", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out D);
        return D;
    }

    /// <summary>
    /// Unparseable fields count as 0, so "7" and "x" give "07:00".
    /// </summary>
    public override string ToString()
    {
        int h = 0;
        int m = 0;
        int.TryParse(Hora, out h);
        int.TryParse(Minuto, out m);

        return h.ToString("00") + ":" + m.ToString("00");
    }
    #endregion
}
