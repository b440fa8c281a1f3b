/*
 * Configuration dialog model that edits a working copy of the configured devices and the remote
 * events of each. Inicializa can first run a network search, then copies each device from
 * DatosConfig.Equipos into EquiposBD_Temp, adding its stored events and, after a search, whether
 * it was found. Searching, manual adding and deleting change only that copy, and GuardaDatos
 * replaces DatosConfig.Equipos and DatosConfig.EventosRemotos with it and saves both. The events
 * tab tracks its device by serial number, the index is derived from it, and the navigation, copy
 * and paste commands act on that device.
 */
using ZALREBEX.AccesoDatosConfig;
using ZALREBEX.Avisos;
using ZALREBEX.BusquedaEquipos;
using ZALREBEX.Commands;
using ZALREBEX.Definiciones;
using ZALREBEX.Dialogos.View;
using ZALREBEX.Dialogos.ViewModels;
using ZALREBEX.Equipo;
using ZALREBEX.Log;
using ZALREBEX.Properties;
using ZALREBEX.ViewModel;
using ZENMEDEX.Properties;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace ZENMEDEX.ViewModels
{
  public class DialogoConfigEquiposEventosViewModel : DialogoConfigBaseViewModel
  {
    #region Fields
    /// <summary>
    /// Starts true, so a dialog whose Inicializa is called without an argument searches at startup.
    /// </summary>
    private bool mBuscarAlInicio = true;
    private bool mComprobacionTerminada;
    private bool mBtnBuscarHabilitado;
    private string mTxtNumEquipos;
    private string mNumSerEquipoSelEdEventos;
    private RelayCommand mCmdSeleccionCambiada;
    private RelayCommand mCmdBorrarEquipos;
    private RelayCommand mCmdBuscarEquipos;
    private RelayCommand mCmdAgregarEquipoManual;
    private RelayCommand mCmdSelEquipoPrimero;
    private RelayCommand mCmdSelEquipoAnterior;
    private RelayCommand mCmdSelEquipoSiguiente;
    private RelayCommand mCmdSelEquipoUltimo;
    private RelayCommand mCmdCopiarEventos;
    private RelayCommand mCmdPegarEventos;
    private RelayCommand mCmdPegarEventosTodos;

    /// <summary>
    /// -1 means no device is selected in the events tab; it is only changed through the
    /// NumSerEquipoSelEdEventos setter.
    /// </summary>
    private int mIndiceEquipoSeleccionado = -1;
    /// <summary>
    /// Filled only when Inicializa searches at startup and otherwise stays null; it is used only to
    /// set Encontrado on the copied devices.
    /// </summary>
    private List<DefEquipoAmpliada> EquiposEncontrados;
    #endregion

    #region Constructors
    public DialogoConfigEquiposEventosViewModel() : base()
    {
      // LogId is a get-only auto-property, so this assigns its backing field, with the same value
      // as the initializer.
      LogId = "DialogoConfigEquiposViewModel";
    }
    #endregion

    #region Properties    
    /// <summary>
    /// Overrides the base identifier used by the log.
    /// </summary>
    public override string LogId { get; } = "DialogoConfigEquiposViewModel";

    // Texto con el nombre de la aplicación en el título de los cuadros de diálogo
    public string NombreAplicación { get; set; } = DatosConfig.TituloDialogos;


    /// <summary>
    /// Buscar equipos al mostrar el diálogo
    /// </summary>
    public bool BuscarAlInicio
    {
      get => mBuscarAlInicio;
      set
      {
        if (mBuscarAlInicio != value)
        {
          mBuscarAlInicio = value;
          NotifyPropertyChanged();
        }
      }
    }

    /// <summary>
    /// Lista de equipos editada por el diálogo
    /// </summary>
    public ObservableCollection<DatosEquipoBDConEventos> EquiposBD_Temp { get; private set; } = new ObservableCollection<DatosEquipoBDConEventos>();


    // Número máximo de equipos que se mostrarán en la búsqueda. -1 sin límite
    public int NumMaxEquipos { get; set; } = -1;

    /// <summary>
    /// Indica si se ha terminado la comprobacioón de equipos
    /// </summary>
    public bool ComprobacionTerminada
    {
      get => mComprobacionTerminada;
      set
      {
        if (mComprobacionTerminada != value)
        {
          mComprobacionTerminada = value;
          NotifyPropertyChanged();
        }
      }
    }

    /// <summary>
    /// Indica si se puede activar el botón de Buscar Equipos
    /// </summary>
    public bool BtnBuscarHabilitado
    {
      get => mBtnBuscarHabilitado;
      set
      {
        if (mBtnBuscarHabilitado != value)
        {
          mBtnBuscarHabilitado = value;
          NotifyPropertyChanged();
        }
      }
    }

    /// <summary>
    /// Total de equipos existentes en la selección de la ventana
    /// </summary>
    public string TxtNumEquipos
    {
      get => mTxtNumEquipos;
      set
      {
        if (mTxtNumEquipos != value)
        {
          mTxtNumEquipos = value;
          NotifyPropertyChanged();
        }
      }
    }

    /// <summary>
    /// Si hay equipos en la lista
    /// </summary>
    public bool HayEquipos => EquiposBD_Temp.Count > 0;

    /// <summary>
    /// Número de serie del equipo que se muestra en la pestaña de eventos
    /// </summary>
    public string NumSerEquipoSelEdEventos
    {
      get => mNumSerEquipoSelEdEventos;
      set
      {
        if (mNumSerEquipoSelEdEventos != value)
        {
          mNumSerEquipoSelEdEventos = value;
          // The index is updated only when the serial exists in the list; for a serial not in the
          // list the index keeps its previous value, e.g. list [A, B] with index 1 and serial set
          // to Z leaves index 1. A null or empty serial, or an empty list, gives -1.
          if (EquiposBD_Temp.Count > 0 && !string.IsNullOrEmpty(NumSerEquipoSelEdEventos))
          {
            // Busca indice
            DatosEquipoBDConEventos E = EquiposBD_Temp.FirstOrDefault(e => e.NumeroSerie == NumSerEquipoSelEdEventos);
            if (E != null) IndiceEquipoSeleccionado = EquiposBD_Temp.IndexOf(E);
          }
          else IndiceEquipoSeleccionado = -1;
          // Both are raised because EquipoSelEdEventos is computed from the serial and has no
          // field of its own.
          NotifyPropertyChanged(nameof(NumSerEquipoSelEdEventos));
          NotifyPropertyChanged(nameof(EquipoSelEdEventos));
        }
      }
    }

    /// <summary>
    /// Equipo seleccionado en la pestaña de eventos
    /// </summary>
    public DatosEquipoBDConEventos EquipoSelEdEventos
    {
      get
      {
        if (NumSerEquipoSelEdEventos != null)
        {
          // Returns the first device with that serial, or null when the serial is not in the list.
          return EquiposBD_Temp.FirstOrDefault(e => e.NumeroSerie == NumSerEquipoSelEdEventos);
        }
        else return null;
      }
    }

    /// <summary>
    /// Índice del equipo seleccionado en la pestaña de eventos
    /// </summary>
    public int IndiceEquipoSeleccionado
    {
      get => mIndiceEquipoSeleccionado;
      // Private so the index cannot drift from the selected serial.
      private set
      {
        if (mIndiceEquipoSeleccionado != value)
        {
          mIndiceEquipoSeleccionado = value;
          NotifyPropertyChanged();
        }
      }
    }
    #endregion

    #region Commands  
    #region CmdSeleccionCambiada
    public RelayCommand CmdSeleccionCambiada
    {
      get
      {
        if (mCmdSeleccionCambiada == null)
        {
          mCmdSeleccionCambiada = new RelayCommand(
            (object Seleccion) =>
            {
              // With a multiple selection only the first selected device is shown in the events
              // tab. If the list is also empty the serial is left unchanged.
              List<DatosEquipoBD> LstSel = ((System.Collections.IList)Seleccion).Cast<DatosEquipoBD>()?.ToList();
              if (LstSel != null && LstSel.Count > 0)
              {
                NumSerEquipoSelEdEventos = LstSel[0].NumeroSerie;
              }
              else if (EquiposBD_Temp.Count > 0)  // si no hay nada seleccionado seleccionamos el primero
              {
                NumSerEquipoSelEdEventos = EquiposBD_Temp[0].NumeroSerie;
              }
            }
          );
        }
        return mCmdSeleccionCambiada;
      }
    }
    #endregion

    #region CmdBorrarEquipos
    public RelayCommand CmdBorrarEquipos
    {
      get
      {
        if (mCmdBorrarEquipos == null)
        {
          mCmdBorrarEquipos = new RelayCommand(
            (object o) =>
            {
              // Deletion asks for confirmation inside BorrarEquipos.
              BorrarEquipos(o);
            },
            (object o) =>
            {
              // Enabled only while the bound selection has at least one item.
              return CmdBorrarCanExecute(o);
            }
          );
        }
        return mCmdBorrarEquipos;
      }
    }
    #endregion

    #region CmdBuscarEquipos  
    public RelayCommand CmdBuscarEquipos
    {
      get
      {
        if (mCmdBuscarEquipos == null)
        {
          mCmdBuscarEquipos = new RelayCommand(
            (o) =>
            {
              // Opens the search dialog; BuscarEquipos disables the button itself while it runs.
              BuscarEquipos();
            }
          );
        }
        return mCmdBuscarEquipos;
      }
    }
    #endregion

    #region CmdAgregarEquipoManual  
    public RelayCommand CmdAgregarEquipoManual
    {
      get
      {
        if (mCmdAgregarEquipoManual == null)
        {
          mCmdAgregarEquipoManual = new RelayCommand(
            (o) =>
            {
              AgregarEquipoManual();
            }
          );
        }
        return mCmdAgregarEquipoManual;
      }
    }
    #endregion

    #region CmdSelEquipoPrimero  
    public RelayCommand CmdSelEquipoPrimero
    {
      get
      {
        if (mCmdSelEquipoPrimero == null)
        {
          mCmdSelEquipoPrimero = new RelayCommand(
            (o) =>
            {
              // Does nothing on an empty list, so the serial is never set from an empty
              // collection.
              if (EquiposBD_Temp.Count > 0)
              {
                NumSerEquipoSelEdEventos = EquiposBD_Temp[0].NumeroSerie;
              }
            },
            (o) =>
            {
              // La comprobación se hace diferente al resto por si acaso el número de serie del equipo en la pestaña
              // no existe en la lista. En ese caso si que se activa el botón.
              return !string.IsNullOrEmpty(NumSerEquipoSelEdEventos) && EquiposBD_Temp.Count > 0 &&
                NumSerEquipoSelEdEventos != EquiposBD_Temp[0].NumeroSerie;
            }
          );
        }
        return mCmdSelEquipoPrimero;
      }
    }
    #endregion

    #region CmdSelEquipoAnterior  
    public RelayCommand CmdSelEquipoAnterior
    {
      get
      {
        if (mCmdSelEquipoAnterior == null)
        {
          mCmdSelEquipoAnterior = new RelayCommand(
            (o) =>
            {
              // Works from the derived index, e.g. index 2 selects the item at index 1; with index
              // 0 or -1 nothing moves.
              int Indice = IndiceEquipoSeleccionado;
              if (Indice > 0)
              {
                NumSerEquipoSelEdEventos = EquiposBD_Temp[Indice - 1].NumeroSerie;
              }
            },
            (o) =>
            {
              return IndiceEquipoSeleccionado > 0;
            }
          );
        }
        return mCmdSelEquipoAnterior;
      }
    }
    #endregion  
    #region CmdSelEquipoSiguiente  
    public RelayCommand CmdSelEquipoSiguiente
    {
      get
      {
        if (mCmdSelEquipoSiguiente == null)
        {
          mCmdSelEquipoSiguiente = new RelayCommand(
            (o) =>
            {
              int Indice = IndiceEquipoSeleccionado;
              // With 3 devices, index 1 moves to index 2 and index 2 stays put. With index -1 and
              // at least one device it selects the first device.
              if (Indice < EquiposBD_Temp.Count - 1)
              {
                NumSerEquipoSelEdEventos = EquiposBD_Temp[Indice + 1].NumeroSerie;
              }
            },
            (o) =>
            {
              // Also true when nothing is selected (-1) and the list has devices, matching the
              // execute branch that then selects the first device.
              return IndiceEquipoSeleccionado < EquiposBD_Temp.Count - 1;
            }
          );
        }
        return mCmdSelEquipoSiguiente;
      }
    }
    #endregion
    #region CmdSelEquipoUltimo  
    public RelayCommand CmdSelEquipoUltimo
    {
      get
      {
        if (mCmdSelEquipoUltimo == null)
        {
          mCmdSelEquipoUltimo = new RelayCommand(
            (o) =>
            {
              if (EquiposBD_Temp.Count > 0)
              {
                // Selects the device at Count - 1; does nothing on an empty list.
                NumSerEquipoSelEdEventos = EquiposBD_Temp[EquiposBD_Temp.Count - 1].NumeroSerie;
              }
            },
            (o) =>
            {
              // La comprobación se hace diferente al resto por si acaso el número de serie del equipo en la pestaña
              // no existe en la lista. En ese caso si que se activa el botón.
              return !string.IsNullOrEmpty(NumSerEquipoSelEdEventos) && EquiposBD_Temp.Count > 0 && 
                NumSerEquipoSelEdEventos != EquiposBD_Temp[EquiposBD_Temp.Count - 1].NumeroSerie;
            }
          );
        }
        return mCmdSelEquipoUltimo;
      }
    }
    #endregion

    #region CmdCopiarEventos  
    public RelayCommand CmdCopiarEventos
    {
      get
      {
        if (mCmdCopiarEventos == null)
        {
          mCmdCopiarEventos = new RelayCommand(
            (o) =>
            {
              // Copies only when the selected device has events; the clipboard gets the text
              // produced by EventosToString.
              if (EquipoSelEdEventos != null && EquipoSelEdEventos.TieneEventos)
              {
                Clipboard.SetText(EquipoSelEdEventos.EventosToString());
              }
            },
            (o) =>
            {
              return EquipoSelEdEventos != null ? EquipoSelEdEventos.TieneEventos : false;
            }
          );
        }
        return mCmdCopiarEventos;
      }
    }
    #endregion
    #region CmdPegarEventos
    public RelayCommand CmdPegarEventos
    {
      get
      {
        if (mCmdPegarEventos == null)
        {
          mCmdPegarEventos = new RelayCommand(
            (o) =>
            {
              // The clipboard text is validated with DefEventosValida before ImportaEventos, and
              // is read again for the import itself.
              if (EquipoSelEdEventos != null && Clipboard.ContainsText() && DatosEquipoBDConEventos.DefEventosValida(Clipboard.GetText()))
              {
                EquipoSelEdEventos.ImportaEventos(Clipboard.GetText());
              }              
            },
            (o) =>
            {
              // Re-evaluated each time the command state is queried, so it reads and validates the
              // clipboard on every check.
              return EquipoSelEdEventos != null && Clipboard.ContainsText() && DatosEquipoBDConEventos.DefEventosValida(Clipboard.GetText());
            }
          );
        }
        return mCmdPegarEventos;
      }
    }
    #endregion
    #region CmdPegarEventosTodos
    public RelayCommand CmdPegarEventosTodos
    {
      get
      {
        if (mCmdPegarEventosTodos == null)
        {
          mCmdPegarEventosTodos = new RelayCommand(
            (o) =>
            {
              // Short-circuit order means the confirmation is only asked when the clipboard holds
              // valid event text. On acceptance the same text is imported into every device in the
              // working list, whatever it held before.
              if (Clipboard.ContainsText() && DatosEquipoBDConEventos.DefEventosValida(Clipboard.GetText()) &&
                Avisador.PreguntaBool(Properties.TextosConfigEquiposEventos.txtConfirmarPegadoEventosTodos, true, View))
              {
                foreach (var x in EquiposBD_Temp)
                {
                  x.ImportaEventos(Clipboard.GetText());
                }
              }
            },
            (o) =>
            {
              return Clipboard.ContainsText() && DatosEquipoBDConEventos.DefEventosValida(Clipboard.GetText());
            }
          );
        }
        return mCmdPegarEventosTodos;
      }
    }
    #endregion


    #endregion

    #region Methods 
    /// <summary>
    /// Must run before the dialog is used: it attaches the collection handler, fills the working
    /// list and sets Inicializado, ComprobacionTerminada and BtnBuscarHabilitado at its end.
    /// </summary>
    public async Task Inicializa(bool BuscarAlInicio = true)
    {
      // Attached before the list is filled, so the first Add below selects the first device
      // through the handler.
      EquiposBD_Temp.CollectionChanged += EquiposBD_Temp_CollectionChanged;
      this.BuscarAlInicio = BuscarAlInicio;
      if (BuscarAlInicio)
      {
        AvisadorProgeso Espera = new AvisadorProgeso(View, TextosGenerales.msgEsperaBusqueda);
        // Not awaited, so the progress window stays visible while the search below runs.
        Espera.MuestraAsync();
        // La primera vez se hace búsqueda inicial al mostrar
        Mouse.OverrideCursor = Cursors.Wait;
        // BuscadorEquipos.ListaEquipos is read only after this await completes.
        await BuscadorEquipos.BuscaEquiposAsync();
        EquiposEncontrados = new List<DefEquipoAmpliada>();
        for (int i = 0; i < BuscadorEquipos.ListaEquipos.Count; i++)
        {
          DefEquipoAmpliada EqA = new DefEquipoAmpliada(BuscadorEquipos.ListaEquipos[i], TiposAplicacion.RemoteEventSender);
          // EnBaseDatos is only looked up for devices that report a serial number; the dictionary
          // lookup needs a non-null key.
          if (EqA.NúmeroSerie != null)
          {
            EqA.EnBaseDatos = DatosConfig.Equipos.ContainsKey(EqA.NúmeroSerie);
          }
          EquiposEncontrados.Add(EqA);
        }
        Mouse.OverrideCursor = null;
        Espera.Close();        
      }
      // Recorremos todos los equipos de la lista orignial, en la búsqueda nos quedamos con los que fueron o están seleccionados
      foreach (DatosEquipoBD x in DatosConfig.Equipos.Values)
      {
        // A NumMaxEquipos of zero or less means no limit; with 3 as the limit and 5 configured
        // devices only the first 3 in dictionary enumeration order are copied.
        if (NumMaxEquipos > 0 && EquiposBD_Temp.Count >= NumMaxEquipos) break; // ya hemos alacanzado el límite y no añadimos más
        // A new object is built per device, so edits in the dialog do not touch the configured
        // entries until GuardaDatos.
        DatosEquipoBDConEventos E = new DatosEquipoBDConEventos
        {
          Alias = x.Alias,
          Comentario = x.Comentario,
          DirIp = x.DirIp,
          Encontrado = x.Encontrado,
          IdIndicador = x.IdIndicador,
          Modelo = x.Modelo,
          Modo = x.Modo,
          Nombre = x.Nombre,
          NumeroSerie = x.NumeroSerie,
          Orden = x.Orden,
          Simulado = x.Simulado,
          VersionFirmware = x.VersionFirmware
        };        
        if(BuscarAlInicio)
        {
          // After a search the stored Encontrado value is replaced by whether the serial appeared
          // in the results; without a search the stored value is kept.
          E.Encontrado = EquiposEncontrados.Find(Eq => Eq.NúmeroSerie == E.NumeroSerie) != null;
        }  
        // Eventos existentes
        IEnumerable<DatosEventoRemotoBD> LstEv = DatosConfig.EventosRemotos.Where(Ev => Ev.NumSerieEquipo == E.NumeroSerie);
        if (LstEv != null)
        {
          foreach (DatosEventoRemotoBD Ev in LstEv)
          {
            // NumEvento is 1-based, so event 1 goes to Eventos[0]; a NumEvento outside the range
            // of Eventos throws here.
            E.Eventos[Ev.NumEvento - 1].TextoBoton = Ev.TextoAcción;
            E.Eventos[Ev.NumEvento - 1].Confirmar = Ev.Confirmar;
          }
        } 
        // Se añade a la lista de equipos que aparecerán en esta ventana
        E.PropertyChanged += Equipo_PropertyChanged;
        EquiposBD_Temp.Add(E);
      }
      ActualizaTextoNumEquipos();
      // Set only after the list is complete, so bindings on these flags see the filled list.
      Inicializado = true;
      ComprobacionTerminada = true;
      BtnBuscarHabilitado = true;
    }

    private void EquiposBD_Temp_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      NotifyPropertyChanged(nameof(HayEquipos));
      // Only an Add that takes the list from empty to one device selects it; later adds keep the
      // current selection.
      if (e.Action == NotifyCollectionChangedAction.Add && EquiposBD_Temp.Count == 1) // Solo hay un equipo seleccionamos
      {
        NumSerEquipoSelEdEventos = EquiposBD_Temp[0].NumeroSerie;
      }
    }

    /// <summary>
    /// Se produce al cambiar una propiedad de un equipo en la lista
    /// </summary>
    private void Equipo_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // ¿El usuario ha pedido modificación de alguno(s) equipo(s)?      
      DatosCambiados = true;
    }

    /// <summary>
    /// Runs only if the user confirms; removal happens on the working list and is saved only by
    /// GuardaDatos.
    /// </summary>
    private void BorrarEquipos(object EquiposSeleccionados)
    {
      if (Avisador.PreguntaBool(TextosVentanaBúsqueda.msgConfirmacionBorrar))
      {
        try
        {
          // Cast is lazy; items are cast to DatosEquipoBDConEventos below, and a selected item of
          // another type throws there, the catch logs it and nothing is removed.
          IEnumerable<DatosEquipoBD> LstSel = ((System.Collections.IList)EquiposSeleccionados).Cast<DatosEquipoBD>();

          // Para no borrar durante la enumeraión creamos una lista
          List<DatosEquipoBDConEventos> LstBorrar = new List<DatosEquipoBDConEventos>();
          foreach (var x in LstSel)
          {
            LstBorrar.Add((DatosEquipoBDConEventos)x);
          }
          // Borrar equipos
          foreach (DatosEquipoBDConEventos x in LstBorrar)
          {
            EquiposBD_Temp.Remove(x);
          }          
          // Marked as changed only after the removals succeed.
          DatosCambiados = true;
        }
        catch (Exception ex)
        {
          Logger.Log(this, ex, "BorrarEquipos");
        }
      }
    }

    private bool CmdBorrarCanExecute(object EquiposSeleccionados)
    {
      try
      {
        // A null selection gives false; a selection that is not an IList throws, is logged and
        // also gives false.
        if (EquiposSeleccionados != null && ((System.Collections.IList)EquiposSeleccionados)?.Count > 0)
        {
          return true;
        }
        else return false;
      }
      catch (Exception ex)
      {
        Logger.Log(this, ex, "CmdBorrarCanExecute");
        return false;
      }
    }

    /// <summary>
    /// Runs as async void from the command; the button is disabled first so a second search cannot
    /// start while this one is open.
    /// </summary>
    private async void BuscarEquipos()
    {      
      BtnBuscarHabilitado = false;
      DialogoConfigBuscarEquiposViewModel ViewModel = new DialogoConfigBuscarEquiposViewModel        
        {
          TituloDialogo = Properties.TextosConfigEquiposEventos.lblTituloDialogoBuscar,
          NumerosSerieEnBD = new List<string>(),
          MaxNumEquipos = NumMaxEquipos
        };
      
      // The serials already in the working list are passed so the search dialog knows which
      // devices are present.
      foreach (DatosEquipoBD x in EquiposBD_Temp) // Para inicializar la búsqueda inicial
      {
        ViewModel.NumerosSerieEnBD.Add(x.NumeroSerie);
      }

      DialogoConfigBuscarEquipos View = new DialogoConfigBuscarEquipos();

      // Awaited before ShowDialog so the dialog opens with its initial data ready.
      await ViewModel.Inicializa(); // ************** espera a la inicialización *************

      View.DataContext = ViewModel;
      View.ShowDialog();
      // Devices are added only when the search dialog saved its data; on cancel the list is left
      // as it was.
      if (ViewModel.DatosGuardados)
      {
        int Orden = 0; // Número de orden para añadir a la lista de la ventana
        if (EquiposBD_Temp.Count > 0) // Copiamos el máximo existente
        {
          // New devices continue after the highest existing Orden, e.g. a max of 4 and two
          // selected devices give 5 and 6; an empty list starts at 1.
          Orden = EquiposBD_Temp.Max(x => x.Orden);
        }
        foreach (DefEquipoAmpliada x in ViewModel.EquiposEncontrados)
        {
          // Only devices ticked in the search and not flagged EnBaseDatos are added, each marked
          // Encontrado.
          if (x.Seleccionado && !x.EnBaseDatos)
          {
            Orden++;
            DatosEquipoBDConEventos Y = new DatosEquipoBDConEventos
            {
              Nombre = x.Nombre,
              NumeroSerie = x.NúmeroSerie,
              Alias = x.Nombre,
              DirIp = x.DirIP,
              Encontrado = true,
              Modelo = x.Modelo,
              Modo = x.Modo,
              VersionFirmware = x.VersiónFirmware.ToString(),
              Orden = Orden,
              Simulado = x.Simulado,
            };
            EquiposBD_Temp.Add(Y);
          }
        }
        // Set whenever the search dialog saved, even if no device was added.
        DatosCambiados = true;
      }      
      ActualizaTextoNumEquipos();
      BtnBuscarHabilitado = true;
    }

    /// <summary>
    /// Guarda los datos en el fichero de configuración
    /// </summary>
    public override void GuardaDatos()
    {
      // The progress window and wait cursor cover both saves; any exception is shown as an error
      // message and the remaining steps are skipped.
      try
      {
        Mouse.OverrideCursor = Cursors.Wait;
        AvisadorProgeso Espera = new AvisadorProgeso(View, TextosGenerales.msgGuardando);
        Espera.MuestraAsync();
        // The configured list is emptied and refilled in Orden order; a duplicate serial makes the
        // dictionary Add throw and ends up in the catch.
        DatosConfig.Equipos.Clear(); // Vaciamoas la lista original
        // Lista ordenada
        List <DatosEquipoBDConEventos> LstOrdenado = EquiposBD_Temp.OrderBy(x => x.Orden).ToList();
        // Copiamos la lista en la lista de acceso a datos que usará solo el interfaz ZALREBEX y se guardará en los ficheros
        foreach (DatosEquipoBDConEventos x in LstOrdenado)
        {
          // The stored objects are the working-copy instances themselves.
          DatosConfig.Equipos.Add(x.NumeroSerie, x);
        }
        DatosConfig.GuardaEquipos(); // Guarda en el fichero

        // Ahora eventos remotos
        DatosConfig.EventosRemotos.Clear();
        // Every device writes 8 rows whether or not they are used, e.g. 3 devices give 24 rows;
        // Usado is false when the button text is empty.
        foreach (DatosEquipoBDConEventos X in EquiposBD_Temp)
        {
          // Cada equipo tiene asociado 8 acciones
          for (int i = 0; i < 8; i++)
          { 
            DatosConfig.EventosRemotos.Add(new DatosEventoRemotoBD
            {
              NumEvento = i + 1,
              Usado = !string.IsNullOrEmpty(X.Eventos[i].TextoBoton),
              NumSerieEquipo = X.NumeroSerie,
              TextoAcción = X.Eventos[i].TextoBoton,
              Confirmar = X.Eventos[i].Confirmar
            });
          }
        }        
        DatosConfig.GuardaEventosRemotos();
        Espera.Close();
        
      }
      catch(Exception e)
      {
        Avisador.AvisaError(e.Message, false);
      }
      // Outside the try, so the wait cursor is cleared on success and after an error.
      Mouse.OverrideCursor = null;
    }

    /// <summary>
    /// Agrega un equipo manualmente
    /// </summary>
    private void AgregarEquipoManual()
    {
      // The connection window is owned by this dialog's view and titled with the application name.
      VentanaDatosConexionEquipo V = new VentanaDatosConexionEquipo();
      V.Owner = View;
      V.Title = NombreAplicación;
      V.ShowDialog();
      // Only a window closed with a true result and filled device data leads to an add.
      if (V.DialogResult == true && V.DatosEquipo != null)
      {
        int Orden = 0;
        bool Existe = false; // Que el equipo ya esté en la lista
        if (EquiposBD_Temp.Count > 0) // Copiamos el máximo existente
        {
          Orden = EquiposBD_Temp.Max(x => x.Orden);
          // The duplicate check compares serial numbers against the working list.
          Existe = EquiposBD_Temp.ToList().Find(x => x.NumeroSerie == V.DatosEquipo.NúmeroSerie) != null;
        }
        // With an empty list the new device gets Orden 1; otherwise the highest existing Orden
        // plus 1.
        Orden++;
        if (!Existe)
        {
          EquiposBD_Temp.Add(new DatosEquipoBDConEventos
          {
            NumeroSerie = V.DatosEquipo.NúmeroSerie,
            Nombre = V.DatosEquipo.Nombre,
            DirIp = V.DatosEquipo.DirIP,
            Modelo = V.DatosEquipo.Modelo,
            Modo = V.DatosEquipo.Modo,              
            VersionFirmware = V.DatosEquipo.VersiónFirmware.ToString(),
            Orden = Orden
          }); DatosCambiados = true;
        }
        else
        {
          // A repeated serial is reported with the serial in the message and nothing is added.
          Avisador.AvisaError(string.Format(TextosVentanaBúsqueda.msgEquipoRepetido, V.DatosEquipo.NúmeroSerie), false);
        }
      }
      // Refreshed whether or not a device was added.
      ActualizaTextoNumEquipos();
    }

    private void ActualizaTextoNumEquipos()
    {
      string Txt;
      // The text with the limit is used only when NumMaxEquipos is positive, e.g. 3 devices and a
      // limit of 10 format "3" and "10"; otherwise only the count is formatted.
      if(NumMaxEquipos > 0)
      {
        Txt = string.Format(TextosVentanaBúsqueda.txtNumEquiposEnBDConLimite, EquiposBD_Temp.Count.ToString(), NumMaxEquipos.ToString()); 
      }
      else
      {
        Txt = string.Format(TextosVentanaBúsqueda.txtNumEquiposEnBD, EquiposBD_Temp.Count.ToString());
      }
      TxtNumEquipos = Txt;
    }
    #endregion
  }
}
