/*
 * A WPF dialog that collects a start time, an end time and a period, validates the two times
 * through IDataErrorInfo, and reports in Aceptado whether the user confirmed. Bindings call the
 * indexer for each field, which returns that field's message and also recomputes ErrorGeneral. The
 * accept command's CanExecute reads ErrorGeneral, so Aceptar is enabled only while it is empty.
 * Periodo gets no validation here.
 */
using ZALREBEX.Commands;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace ZALREBEX.Equipo.Config.View
{
  /// <summary>
  /// Lógica de interacción para DialogoConfigEventoHorasGenerar.xaml
  /// </summary>
  public partial class DialogoConfigEventoHorasGenerar : Window,IDataErrorInfo
  {
    /// <summary>
    /// Both commands are created on first access and reused after that.
    /// </summary>
    RelayCommand mCmdAceptar;
    RelayCommand mCmdCancelar;
    public bool Aceptado { get; set; }
    public string HoraInicio { get; set; } = "00:00";
    public string HoraFinal { get; set; } = "23:59";
    public int Periodo { get; set; } = 60;

    public DialogoConfigEventoHorasGenerar()
    {
      InitializeComponent();
    }
    public RelayCommand CmdAceptar
    {
      get
      {
        if (mCmdAceptar == null)
        {
          mCmdAceptar = new RelayCommand(
            a => {
              // Aceptado is set before Close so the caller can read the result once the dialog
              // returns.
              Aceptado = true;
              this.Close();
            },
            p => String.IsNullOrEmpty(ErrorGeneral));
        }
        return mCmdAceptar;
      }
    }
    public RelayCommand CmdCancelar
    {
      get
      {
        if (mCmdCancelar == null)
        {
          mCmdCancelar = new RelayCommand(a => {
              Aceptado = false;
              this.Close();
            });
        }
        return mCmdCancelar;
      }
    }


    public string this[string columnName]
    {
      get
      {
        string error = "";

        switch (columnName)
        {
          case "HoraInicio":
            // A format error takes precedence, and the interval check runs only when this field is
            // well formed.
            error = Validacion.ValidaHoraMinutos(HoraInicio);
            if(String.IsNullOrEmpty(error))
              error = ValidaIntervalo();
            break;
          case "HoraFinal":
            error = Validacion.ValidaHoraMinutos(HoraFinal);
            if (String.IsNullOrEmpty(error))
              error = ValidaIntervalo();
            break;
        }
        // The indexer runs per bound property, so ErrorGeneral is recomputed from every field
        // on each call and Aceptar stays disabled while any field is invalid.
        string general = Validacion.ValidaHoraMinutos(HoraInicio);
        if (String.IsNullOrEmpty(general))
          general = Validacion.ValidaHoraMinutos(HoraFinal);
        if (String.IsNullOrEmpty(general))
          general = ValidaIntervalo();
        ErrorGeneral = general;
        return error;
      }
    }

    /// <summary>
    /// Returns the interval message only when the start is later than the end. For example, 22:00
    /// to 06:00 fails, while equal times pass. If either string fails to parse it returns empty,
    /// leaving that error to ValidaHoraMinutos.
    /// </summary>
    private string ValidaIntervalo()
    {
      string error = "";
      DateTime inicio;
      DateTime final;

      if (DateTime.TryParse(HoraInicio, out inicio) &&
        DateTime.TryParse(HoraFinal, out final))
      {
        if(inicio>final)
        {
          return Properties.DialogoConfigEvento.errIntervaloHoras;
        }
      }
      return error;
    }
    /// <summary>
    /// Null until the indexer first runs, which the accept check treats as no error.
    /// </summary>
    string ErrorGeneral;
    /// <summary>
    /// The object-level error just mirrors the last computed ErrorGeneral.
    /// </summary>
    public string Error
    {
      get
      {
        return ErrorGeneral;
      }
    }
  }
  
}
