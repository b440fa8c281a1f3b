/*
 * Loads the configured devices from DatosConfig a page at a time and shows each one twice: as a
 * thumbnail in ContenedorEquipos and as a row of dgListaEquipos. Both views share one
 * EquipoViewModelV2 per device. Before a page is built, the window can check which devices are
 * present on the network. Changes raised by a device flow back through Equipo_PropertyChanged,
 * either into the status bar or into the stored configuration. A background task started by the
 * constructor checks the published application version and fetches the latest firmware list, and
 * it reaches the UI through joinableTaskContext. The buscandoEquipos flag, the one-based page
 * number and the page size are shared by the load, the presence check and the paging buttons.
 */
using ZALREBEX.AccesoDatosConfig;
using ZALREBEX.Avisos;
using ZALREBEX.BusquedaEquipos;
using ZALREBEX.Codigo_fuente.Actualizador;
using ZALREBEX.Controles;
using ZALREBEX.Dialogos.Views;
using ZALREBEX.Equipo;
using ZALREBEX.Equipo.FirmwareUpdate;
using ZALREBEX.Equipo.ViewModels;
using ZALREBEX.Equipo.Views;
using ZALREBEX.Log;
using AldeNia.Properties;
using Microsoft.VisualStudio.Threading;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Xml;
using System.Xml.Serialization;

namespace AldeNia
{
  /// <summary>
  /// Interaction logic for MainWindow.xaml
  /// </summary>
  public partial class VentanaPrincipal : Window, INotifyPropertyChanged
  {

    #region " Propiedades "

    /// <summary>
    /// Backing field for the demo countdown text. It is set to an empty string when the demo
    /// expires.
    /// </summary>
    private string mTextoModoDemo;

    /// <summary>
    /// Shows the initialising text until the first load replaces it.
    /// </summary>
    private string mTextoBarraEstado = Textos.txtEstadoInicializando;

    /// <summary>
    /// Holds the thumbnail controls of the current page only. EliminaEquipos empties it on every
    /// reload, and Window_Closing disposes the view model behind each entry.
    /// </summary>
    private ObservableCollection<MiniaturaEquipoV2> ListaMiniaturas = new ObservableCollection<MiniaturaEquipoV2>();

    /// <summary>
    /// Holds the same view models as the thumbnails, in the same order. It is the ItemsSource of
    /// the list view and is the collection that ActualizaNumEquiposConectados counts.
    /// </summary>
    private ObservableCollection<EquipoViewModelV2> ListaViewModelsEquipo = new ObservableCollection<EquipoViewModelV2>();
    /// <summary>
    /// The change notification fires only when the text actually differs, so repeated identical
    /// status updates from device events do not refresh the binding.
    /// </summary>
    public string TextoBarraEstado
    {
      get => mTextoBarraEstado;
      set
      {
        if(mTextoBarraEstado != value)
        {
          mTextoBarraEstado = value;
          NotifyPropertyChanged(nameof(TextoBarraEstado));
        }
      }
    }

    public string TextoModoDemo
    {
      get => mTextoModoDemo;
      set
      {
        if (mTextoModoDemo != value)
        {
          mTextoModoDemo = value;
          NotifyPropertyChanged(nameof(TextoModoDemo));
        }
      }
    }

    #endregion

    #region " Eventos "

    public event PropertyChangedEventHandler PropertyChanged;

    private void NotifyPropertyChanged([CallerMemberName] string Propiedad = "")
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(Propiedad));
    }

    #endregion

    #region " Campos "

    /// <summary>
    /// Each view mode keeps its own zoom. SldEscala_ValorCambiado stores the value for the visible
    /// mode, and VerComo_Checked puts it back on the slider when the mode changes.
    /// </summary>
    private double ZoomMiniaturas = 1;
    private double ZoomLista = 1;
    private VentanaAcercaDe ventanaAcercaDe;
    /// <summary>
    /// Guards against overlapping loads. CargaEquiposAsync returns at once while it is set, and the
    /// paging buttons and the filter combo do nothing while it is set.
    /// </summary>
    private bool buscandoEquipos = false;
    /// <summary>
    /// Stays true until the first CargaEquiposAsync finishes. Until then
    /// ComboBoxFiltros_SelectionChanged ignores changes, including the one the first load itself
    /// causes by setting SelectedIndex to 0.
    /// </summary>
    private bool esPrimeraBusqueda = true;
    /// <summary>
    /// One-based page number. With ZonasMaximasMostradas at 40, page 1 covers positions 0–39 and
    /// page 2 covers positions 40–79.
    /// </summary>
    private int IndiceZonasMostradas = 1;
    private int ZonasMaximasMostradas = 40;
    /// <summary>
    /// Written by GetLastFirmwareInfo on a background thread and null until that finishes, or for
    /// good if it fails. While it is null, loads skip the firmware check and only write a console
    /// message.
    /// </summary>
    private FirmwareCollection lastFirmwares;
    /// <summary>
    /// True only while the firmware wizard dialog is open. Licencia_DemoExpirada reads it to
    /// postpone shutdown until the wizard closes.
    /// </summary>
    private bool FirmwareUpdaterAbierto = false;
    /// <summary>
    /// The field initialiser runs inside the constructor on the UI thread, so this context takes
    /// that thread as the main thread that SwitchToMainThreadAsync returns to.
    /// </summary>
    private JoinableTaskContext joinableTaskContext = new JoinableTaskContext();

    #endregion

    /// <summary>
    /// Any access level above zero shows the configuration, firmware updater and installation
    /// buttons. Only the developer level shows the log window button.
    /// </summary>
    public VentanaPrincipal()
    {
      InitializeComponent();
      System.Windows.Application.Current.MainWindow = this;
      lblSinEquipos.Visibility = Visibility.Collapsed;
      BtnConfiguración.Visibility = App.NivelAcceso > 0 ? Visibility.Visible : Visibility.Collapsed;
      BtnVerVentanaLog.Visibility = (App.NivelAcceso == ZALREBEX.Definiciones.NivelesAcceso.Desarrollador) ? Visibility.Visible : Visibility.Collapsed;
      BtnFirmwareUpdater.Visibility = App.NivelAcceso > 0 ? Visibility.Visible : Visibility.Collapsed;
      BtnInstalacion.Visibility = App.NivelAcceso > 0 ? Visibility.Visible : Visibility.Collapsed;

      var osVersionInfo = Environment.OSVersion;
      // On OS version 6.1 the ServicePointManager settings force TLS 1.2 before the background
      // task below makes its web requests, so these lines must stay ahead of Task.Run.
      if (osVersionInfo.Version.Major == 6 && osVersionInfo.Version.Minor == 1)
      {
        ServicePointManager.Expect100Continue = true;
        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
      }

      // The version check and the firmware list download run one after the other on a thread-pool
      // thread, which keeps network latency off the UI thread. Because of this, lastFirmwares may
      // still be null when the first device load runs.
      Task.Run(() =>
      {
        CheckVersion();
        GetLastFirmwareInfo();
      });
      // Fills the filter combo before any load. The load logic depends on index 0 being the "no
      // filter" entry that ActualizaFiltros always puts first.
      ActualizaFiltros();
    }

    #region " Eventos de Controles "

    /// <summary>
    /// Opens the log window for developers and starts the demo countdown when the licence is not
    /// valid. It then starts the first load without awaiting it; the BuscarEquiposAlArrancar
    /// setting, default true, decides whether presence is checked first.
    /// </summary>
    private void Window_ContentRendered(object sender, EventArgs e)
    {
      if(App.VLog != null && App.NivelAcceso == ZALREBEX.Definiciones.NivelesAcceso.Desarrollador)
      {
        App.VLog.Show();
      }
      if(!App.Licencia.Valida)
      {
        App.Licencia.SegundoPasado += Licencia_SegundoPasado;
        App.Licencia.DemoExpirada += Licencia_DemoExpirada;
        lblModoDemo.Visibility = Visibility.Visible;
        // Called once by hand so the remaining time appears at once, instead of after the first
        // tick of SegundoPasado.
        Licencia_SegundoPasado(null, EventArgs.Empty);

      }

      CargaEquiposAsync(DatosConfig.ParámetroBool("BuscarEquiposAlArrancar", true));
    }

    /// <summary>
    /// Shuts down straight away unless the firmware wizard is open. In that case it only shows a
    /// waiting message, and BtnFirmwareUpdater_Click repeats the expiry check after the wizard
    /// closes.
    /// </summary>
    private void Licencia_DemoExpirada(object sender, EventArgs e)
    {
      if (!FirmwareUpdaterAbierto)
      {
        TextoModoDemo = "";
        Avisador.AvisaInfo(this, Textos.msgDemoExpirada);
        App.Current.Shutdown();
      }
      else
        TextoModoDemo = Textos.msgDemoExpiradaEsperaFirmwareUpdater;
    }

    /// <summary>
    /// Uses hh:mm:ss once at least an hour remains and mm:ss otherwise. For example, 1 h 5 min
    /// gives "01:05:00" and 4 min 30 s gives "04:30".
    /// </summary>
    private void Licencia_SegundoPasado(object sender, EventArgs e)
    {
      string Tiempo;
      if (App.Licencia.TiempoRestante.Hours> 0)
        Tiempo = App.Licencia.TiempoRestante.ToString(@"hh\:mm\:ss");
      else
        Tiempo = App.Licencia.TiempoRestante.ToString(@"mm\:ss");
      TextoModoDemo = string.Format(Textos.msgDemoProgreso, Tiempo);
    }

    /// <summary>
    /// Disposes the view model of every thumbnail, stops the logger, and sets ForzarCierre on the
    /// log window before closing it. Only then does it shut the application down.
    /// </summary>
    private void Window_Closing(object sender, CancelEventArgs e)
    {
      foreach(var l in ListaMiniaturas)
      {
        (l.DataContext as EquipoViewModelV2).Dispose();
      }
      Logger.Log(NivelesLog.Aplicacion, "Aplicación cerrada");
      Logger.Stop();
      if(App.VLog != null)
      {
        App.VLog.ViewModel.ForzarCierre = true;
        App.VLog.Close();
      }
      App.Current.Shutdown();
    }

    #endregion

    #region " Métodos "

    #region " Botones "

    /// <summary>
    /// Rebuilds the current page. It drops the old devices, optionally checks presence, then
    /// creates a thumbnail and view model for each device on the page, either from all devices or
    /// from those carrying the selected filter. It also decides whether the page navigator is
    /// shown.
    /// </summary>
    private async Task CargaEquiposAsync(bool ComprobarPresencia = false)
    {
      // A load requested while another is running is dropped, not queued.
      if (buscandoEquipos) return;

      try
      {
        buscandoEquipos = true;
        TextoBarraEstado = Textos.txtEstadoBuscandoEquipos;
        // Disposes the previous page's view models and devices before new ones are created.
        EliminaEquipos();
        if (DatosConfig.Equipos.Count > 0)
        {
          if(ComprobarPresencia)
          {
            await CompruebaPresenciaEquiposAsync();
          }

          TextoBarraEstado = Textos.txtEstadoInicializando;
          lblSinEquipos.Visibility = Visibility.Collapsed;
          //Si no tiene filtro por defecto pone 0
          if (ComboBoxFiltros.SelectedIndex < 0)
            ComboBoxFiltros.SelectedIndex = 0;

          //Si tiene selecionado un filtro recarga solo equipos con ese filtro
          if(ComboBoxFiltros.SelectedIndex !=0)
          {
            // pos counts only the devices that match the filter. A device is added only when pos
            // falls inside the current page window.
            string FiltroSeleccionado = ComboBoxFiltros.SelectedItem.ToString();
            int pos = 0;
            foreach (var ed in DatosConfig.Equipos.Values)
            {
              // The filter list is split on commas without trimming, so in "A, B" the second entry
              // is " B" and does not match "B".
              if(ed.Filtros.Split(',').Contains(FiltroSeleccionado))
              {
                if(pos < IndiceZonasMostradas * ZonasMaximasMostradas)
                {
                  if(pos >= (IndiceZonasMostradas -1) * ZonasMaximasMostradas)
                  {
                    if(lastFirmwares != null)
                      ed.FirmwareActualizado = IsFirmwareUpdated(ed.Modelo.ToString(), ed.VersionFirmware);
                    else
                      Console.WriteLine("No se ha podido comprobar si el firmware es la ultima version");
                    AgregaNuevoEquipo(ed);
                  }
                  pos++;
                }
                else
                {
                  pos++;
                  // Stops at the first matching device past the page end. The extra increment lets
                  // the check below tell that more matches exist.
                  break;
                }
              }

            }
            // Trace with 45 matches on page 1: devices 0–39 are added, the 41st match sets pos to
            // 41 and breaks, and since 41 > 40 the navigator is shown. With exactly 40 matches pos
            // ends at 40 and the navigator stays hidden.
            if (IndiceZonasMostradas == 1 && pos <= ZonasMaximasMostradas)
              NavegadorFiltros.Visibility = Visibility.Collapsed;
            else
              NavegadorFiltros.Visibility = Visibility.Visible;
          }
          else
          {
            // Page 3 runs i from 80 to 119. Indices at or beyond the device count are skipped, so
            // a last page may hold fewer than 40 devices.
            for (int i = (IndiceZonasMostradas - 1) * ZonasMaximasMostradas; i < IndiceZonasMostradas * ZonasMaximasMostradas; i++)
            {
              if(i < DatosConfig.Equipos.Values.Count)
              {
                // Positions follow the enumeration order of DatosConfig.Equipos.Values, the same
                // order the filtered branch walks.
                var ed = DatosConfig.Equipos.Values.ElementAt(i);
                if (lastFirmwares != null)
                  ed.FirmwareActualizado = IsFirmwareUpdated(ed.Modelo.ToString(), ed.VersionFirmware);
                else
                  Console.WriteLine("No se ha podido comprobar si el firmware es la ultima version");
                AgregaNuevoEquipo(ed);
              }
            }
            if (DatosConfig.Equipos.Values.Count > ZonasMaximasMostradas)
              NavegadorFiltros.Visibility = Visibility.Visible;
            else
              NavegadorFiltros.Visibility = Visibility.Collapsed;
          }
          // The same collection instance is set again after it has been refilled.
          dgListaEquipos.ItemsSource = ListaViewModelsEquipo;
        }
        else
        {
          lblSinEquipos.Visibility = Visibility.Visible;
          TextoBarraEstado = Textos.txtEstadoSinEquipos;
        }
      }
      catch (Exception ex)
      {
        // Logged through OnLog, so the text starts with "CargaEquiposAsync-->". The flags below
        // are still reset after an exception.
        OnLog(NivelesLog.Error, "Excepción: " + ex.Message);
      }

      esPrimeraBusqueda = false;
      buscandoEquipos = false;
    }

    /// <summary>
    /// Builds the device, its view model and its thumbnail. It wires the device's property changes,
    /// network-change events and log events back to this window, then registers the view model in
    /// both views.
    /// </summary>
    private void AgregaNuevoEquipo(DatosEquipoBD EquipoBD)
    {
      var Eq = new EquipoIP(EquipoBD);
      Eq.PropertyChanged += Equipo_PropertyChanged;

      var WDC = new EquipoViewModelV2(Eq);
      WDC.Actualizado = EquipoBD.FirmwareActualizado;

      WDC.PermisoAdmin = App.NivelAcceso > 0;
      WDC.OnConfiguraciónRedCambiada += Equipo_OnConfiguracionCambiadaV2;
      WDC.OnLog += MiniaturaEquipo_OnLog;
      
      var M = new MiniaturaEquipoV2();
      M.DataContext = WDC;
      M.Margin = new Thickness(5);
      M.VerticalAlignment = VerticalAlignment.Top;
      ContenedorEquipos.Children.Add(M);
      ListaMiniaturas.Add(M);
      ListaViewModelsEquipo.Add(WDC);

      // The view model gets its View before Start is called.
      WDC.View = M;
      WDC.Start();
    }

    /// <summary>
    /// Builds the combo items from the comma-separated Filtros of every device, skipping empty ones
    /// and duplicates. Items keep the order in which they are first met. The "no filter" text is
    /// always first, at index 0.
    /// </summary>
    public void ActualizaFiltros()
    {
      List<string> filtros = new List<string>();

      filtros.Add(Textos.txtSinFiltro);

      foreach (DatosEquipoBD ed in DatosConfig.Equipos.Values)
      {
        if(ed.Filtros != "")
        { 
          if (ed.Filtros.Contains(','))
          {
            List<string> listaFiltros = new List<string>();
            foreach (var fil in ed.Filtros.Split(',').ToList())
            {
              if (!filtros.Contains(fil))
                filtros.Add(fil);
            }
          }
          else
          {
            if(!filtros.Contains(ed.Filtros))
              filtros.Add(ed.Filtros);
          }
        }
      }
      ComboBoxFiltros.ItemsSource = filtros;
    }

    /// <summary>
    /// Counts devices whose Filtros contains the given filter as an exact item. The break counts
    /// each device at most once, even if it lists the same filter twice. ButtonNext_Click uses this
    /// count to decide whether another page exists.
    /// </summary>
    public int DevuelveResultadosFiltro(string filtro)
    {
      int x = 0;
      foreach (DatosEquipoBD ed in DatosConfig.Equipos.Values)
      {
        if (ed.Filtros != "")
        {
          if (ed.Filtros.Contains(','))
          {
            List<string> listaFiltros = new List<string>();
            foreach (var fil in ed.Filtros.Split(',').ToList())
            {
              if (filtro == fil)
              {
                x++;
                break;
              }
            }
          }
          else
          {
            if (filtro == ed.Filtros)
            {
              x++;
            }
          }
        }
      }
      return x;
    }

    /// <summary>
    /// Disposes both the view model and its EquipoIP for every thumbnail in the container, then
    /// empties the container and both lists.
    /// </summary>
    private void EliminaEquipos()
    {
      ListaViewModelsEquipo.Clear();
      foreach (var c in ContenedorEquipos.Children)
      {
        // Only thumbnails are disposed. Any other child of the container is just removed by the
        // Clear below.
        if (c.GetType() == typeof(MiniaturaEquipoV2))
        {
          var vm = (c as MiniaturaEquipoV2).DataContext as EquipoViewModelV2;
          vm.Dispose();
          vm.Equipo.Dispose();
        }
      }
      ContenedorEquipos.Children.Clear();
      ListaMiniaturas.Clear();
    }

    /// <summary>
    /// Shows a progress notice and a wait cursor while BuscadorEquipos checks the devices of the
    /// current page. Afterwards it warns if none were found, or says how many stored devices were
    /// not found.
    /// </summary>
    private async Task CompruebaPresenciaEquiposAsync()
    {
      var Espera = new AvisadorProgeso(this, Textos.NombreAplicación, Textos.msgEsperaComprobación);
      Espera.MuestraAsync();
      Mouse.OverrideCursor = Cursors.Wait;
      if (ComboBoxFiltros.SelectedIndex < 0)
        ComboBoxFiltros.SelectedIndex = 0;
      //Si tiene selecionado un filtro recarga solo equipos con ese filtro
      if (ComboBoxFiltros.SelectedIndex != 0)
      {
        // With a filter, the page number and page size are passed. Without one, the start position
        // is passed instead: for page 3 that is 80, with a count of 40.
        await BuscadorEquipos.CompruebaEquiposAsync(ComboBoxFiltros.SelectedItem.ToString(), IndiceZonasMostradas, ZonasMaximasMostradas);
      }
      else
      {
        await BuscadorEquipos.CompruebaEquiposAsync((IndiceZonasMostradas - 1)*ZonasMaximasMostradas, ZonasMaximasMostradas);
      }
      Espera.Close();

      Mouse.OverrideCursor = null;

      if (BuscadorEquipos.NingunoEncontrado)
      {
        Avisador.AvisaWarning(this, Textos.msgNingúnEquipoEncontrado);
      }
      else
      {
        if (BuscadorEquipos.EnBDNoEncontrados > 0)
          Avisador.AvisaWarning(string.Format(Textos.msgEquiposNoEncontrados, BuscadorEquipos.EnBDNoEncontrados));
      }
    }

    /// <summary>
    /// Counts the view models whose device is connected and those that are not. With 5 connected
    /// and 0 not connected the normal text is shown with 5. With 5 and 2 the error text is shown
    /// with both numbers.
    /// </summary>
    private void ActualizaNumEquiposConectados()
    {
      int conectados = 0;
      int conError = 0;
      int Tot = ListaMiniaturas.Count;

      foreach (EquipoViewModelV2 l in ListaViewModelsEquipo)
      {
        if (l.Equipo.Conectado)
          conectados++;
        else
          conError++;
      }
      string resumen;
      if (conError == 0)
        resumen = string.Format(Textos.txtEstadoRunningNormal, conectados);
      else
        resumen = string.Format(Textos.txtEstadoRunningErrores, conectados, conError);

      TextoBarraEstado = resumen;      
    }

    /// <summary>
    /// Copies name, IP, mode and firmware version into the stored entry keyed by serial number,
    /// then saves all devices. A device whose serial is not stored is ignored.
    /// </summary>
    private void ActualizaEquipoEnBaseDatos(EquipoIP Equipo)
    {
      if (DatosConfig.Equipos.ContainsKey(Equipo.NúmeroSerie))
      {
        DatosConfig.Equipos[Equipo.NúmeroSerie].Nombre = Equipo.Nombre;
        DatosConfig.Equipos[Equipo.NúmeroSerie].DirIp = Equipo.DirIP;
        DatosConfig.Equipos[Equipo.NúmeroSerie].Modo = Equipo.Modo;
        DatosConfig.Equipos[Equipo.NúmeroSerie].VersionFirmware = Equipo.VersionFirmware.ToString();
        DatosConfig.GuardaEquipos();
        Logger.Log(NivelesLog.LowDebug, "Actualizados cambios en BD para el equipo " + Equipo.Nombre);
      }
    }

    #endregion

    #region " Eventos de Miniatura Equipo "

    private void Equipo_OnConfiguracionCambiadaV2(object sender, EventArgs e)
    {
      // The progress notice is started without awaiting it. Its wait time comes from
      // TiempoEsperaRecargaTrasCambiosRed, default -1, and the reload below starts at once
      // alongside it.
      new AvisadorProgeso(this, Textos.NombreAplicación, Textos.msgConfigRedCambiada, DatosConfig.ParámetroInt("TiempoEsperaRecargaTrasCambiosRed", -1)).MuestraAsync();
      Logger.Log(NivelesLog.LowDebug, "Reinicio de búsqueda de equipos por cambio en configuración de red de alguno de ellos");
      CargaEquiposAsync(true);
    }

    /// <summary>
    /// A change to Conectado refreshes the status bar. Changes to name, mode, IP or firmware
    /// version are written back to the configuration. Every other property is ignored.
    /// </summary>
    private void Equipo_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      switch (e.PropertyName)
      {
        case nameof(EquipoIP.Conectado):
          ActualizaNumEquiposConectados();
          break;
        case nameof(EquipoIP.Nombre):
        case nameof(EquipoIP.Modo):
        case nameof(EquipoIP.DirIP):
        case nameof(EquipoIP.VersionFirmware):
          ActualizaEquipoEnBaseDatos(sender as EquipoIP);
          break;
        default:
          break;
      }
    }

    #endregion

    #region " Eventos de ventana principal "

    /// <summary>
    /// The search dialog is modal. The page reloads with a presence check and the filter list is
    /// rebuilt only if the dialog reports changed data.
    /// </summary>
    private void MnuBuscar_Click(object sender, RoutedEventArgs e)
    {
      VentanaBusquedaEdicionEquipos VentanaBusquedaEquipos = new VentanaBusquedaEdicionEquipos(false)
      {
        NumMaxEquipos = Parámetros.NumMaxEquipos,
        Owner = this
      };

      VentanaBusquedaEquipos.ShowDialog();

      if (VentanaBusquedaEquipos.DatosCambiados)
      {
        CargaEquiposAsync(true);
        ActualizaFiltros();
      }
    }

    private void MnuSalir_Click(object sender, RoutedEventArgs e)
    {
      this.Close();
    }

    private void BtnRefrescar_Click(object sender, RoutedEventArgs e)
    {
      CargaEquiposAsync(true);
    }

    private void BtnConfiguración_Click(object sender, RoutedEventArgs e)
    {
      var Config = new VentanaConfiguración();
      
      Config.OnLog += VentanaConfiguracion_OnLog;
      Config.Owner = this;
      Config.ShowDialog();
    }

    private void BtnInstalacion_Click(object sender, RoutedEventArgs e)
    {
      var Config = new VentanaInstalacion();
      Config.OnLog += VentanaInstalacion_OnLog;
      Config.Owner = this;
      Config.ShowDialog();
    }

    /// <summary>
    /// Works like the search menu, but in edit mode. It also resets paging to page 1, because the
    /// edits can change how many devices and filters exist.
    /// </summary>
    private void BtnEditar_Click(object sender, RoutedEventArgs e)
    {
      VentanaBusquedaEdicionEquipos VentanaBusquedaEquipos = new VentanaBusquedaEdicionEquipos(true)
      {
        NumMaxEquipos = Parámetros.NumMaxEquipos,
        Owner = this
      };

      VentanaBusquedaEquipos.ShowDialog();

      if (VentanaBusquedaEquipos.DatosCambiados)
      {
        IndiceZonasMostradas = 1;
        PageIndexLbl.Content = 1;
        CargaEquiposAsync(true);
        ActualizaFiltros();
      }
    }

    /// <summary>
    /// Opens the firmware wizard modally with FirmwareUpdaterAbierto set for its whole duration. If
    /// the demo ran out meanwhile, the shutdown that Licencia_DemoExpirada postponed happens here.
    /// </summary>
    private void BtnFirmwareUpdater_Click(object sender, RoutedEventArgs e)
    {
      WizardActualización Firmware = new WizardActualización()
      {
        Title = Textos.NombreAplicación,
        PathTemporal = App.Settings.PathDatos + @"\FwuTmp",
        Owner = this,
        WindowStartupLocation = WindowStartupLocation.CenterOwner
      };
      Firmware.OnLog += WizardFirmwareUpdater_OnLog;
      
      FirmwareUpdaterAbierto = true;
      Firmware.ShowDialog();
      FirmwareUpdaterAbierto = false;

      if(App.Licencia.TiempoDemoExpirado)
      {
        TextoModoDemo = "";
        Avisador.AvisaInfo(this, Textos.msgDemoExpirada);
        App.Current.Shutdown();
      }

    }

    private void WizardFirmwareUpdater_OnLog(object Sender, NivelesLog Nivel, string Mensaje)
    {
      OnLog(Nivel, Mensaje, "FirmwareUpdater");
    }

    /// <summary>
    /// Toggles the log window between shown and hidden. Nothing happens when no log window exists.
    /// </summary>
    private void BtnVerVentanaLog_Click(object sender, RoutedEventArgs e)
    {
      if (App.VLog != null)
      {
        if (!App.VLog.IsVisible)
        {
          App.VLog.Show();
          return;
        }
        else
        {
          App.VLog.Hide();
          return;
        }
      }
    }

    /// <summary>
    /// The null checks are needed because Checked can fire while the XAML is still loading, before
    /// the other named elements exist.
    /// </summary>
    private void VerComo_Checked(object sender, RoutedEventArgs e)
    {
      if (scrlContenedorEquipos != null)
        scrlContenedorEquipos.Visibility = (rbVerMiniaturas.IsChecked == true) ? Visibility.Visible : Visibility.Hidden;
      if (dgListaEquipos != null)
        dgListaEquipos.Visibility = (rbVerLista.IsChecked == true) ? Visibility.Visible : Visibility.Hidden;
      if(sldZoom !=null)
      {
        if(rbVerMiniaturas.IsChecked == true)
          sldZoom.ValorZoom = ZoomMiniaturas;
        if (rbVerLista.IsChecked == true)
          sldZoom.ValorZoom = ZoomLista;
      }
    }

    private void SldEscala_ValorCambiado(object sender, EventArgs e)
    {
      if (rbVerMiniaturas.IsChecked == true)
        ZoomMiniaturas = sldZoom.ValorZoom;
      if (rbVerLista.IsChecked == true)
        ZoomLista = sldZoom.ValorZoom;
    }

    private void Discover_OnLog(object Sender, NivelesLog Nivel, string Mensaje)
    {
      Logger.Log(Nivel, Mensaje);
    }

    private void Finder_OnLog(object Sender, NivelesLog Nivel, string Mensaje)
    {
      Logger.Log(Nivel, Mensaje);
    }

    private void MiniaturaEquipo_OnLog(object Sender, NivelesLog Nivel, string Mensaje)
    {
      Logger.Log(Nivel, Mensaje);
    }

    /// <summary>
    /// CallerMemberName supplies the calling method's name when no origin is given. A message "x"
    /// from CargaEquiposAsync is logged as "CargaEquiposAsync--&gt;x". An explicit empty origin
    /// logs the message bare.
    /// </summary>
    private void OnLog(NivelesLog Nivel, string Mensaje, [CallerMemberName]string Origen = "")
    {
      string Texto;
      if (Origen != "")
        Texto = Origen + "-->" + Mensaje;
      else
        Texto = Mensaje;

      Logger.Log(Nivel, Texto);
    }

    private void VentanaConfiguracion_OnLog(object Sender, NivelesLog Nivel, string Mensaje)
    {
      Logger.Log(Nivel, "Config-->" + Mensaje);
    }

    private void VentanaInstalacion_OnLog(object Sender, NivelesLog Nivel, string Mensaje)
    {
      Logger.Log(Nivel, "ConfigIns-->" + Mensaje);
    }
    #endregion

    #region " Eventos de MiniaturaDataGrid "

    /// <summary>
    /// Points the view model at a new thumbnail for the modal window, then restores the original
    /// View once ShowDialog returns. The page thumbnail keeps its DataContext throughout.
    /// </summary>
    private void BtnVerEquipoLista_Click(object sender, RoutedEventArgs e)
    {
      var DataCont = (sender as Button).DataContext as EquipoViewModelV2;
      var OldMin = DataCont.View as MiniaturaEquipoV2;
      var NewMin = new MiniaturaEquipoV2()
      {
        DataContext = DataCont
      };
      DataCont.View = NewMin;
      AbreVentanaMiniatura(NewMin);
      DataCont.View = OldMin;
    }
    
    /// <summary>
    /// Same swap as BtnVerEquipoLista_Click, started by double-clicking a grid row.
    /// </summary>
    private void DataGridRow_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
      var DataCont = (sender as DataGridRow).DataContext as EquipoViewModelV2;
      var OldMin = DataCont.View as MiniaturaEquipoV2;
      var NewMin = new MiniaturaEquipoV2()
      {
        DataContext = DataCont
      };
      DataCont.View = NewMin;
      AbreVentanaMiniatura(NewMin);
      DataCont.View = OldMin;
    }


    private void AbreVentanaMiniatura(MiniaturaEquipoV2 M)
    {
      var VM = new VentanaMiniaturaUnEquipo()
      {
        Title = Textos.NombreAplicación,
        Owner = this
      };

      VM.PonMiniatura(M);
      VM.ShowDialog();
    }

    #endregion



    #endregion

    /// <summary>
    /// Creates a new About window for every click and shows it modally.
    /// </summary>
    private void BtnVerVentanaAyuda_Click(object sender, RoutedEventArgs e)
    {
      if(ventanaAcercaDe != null)
      {
        ventanaAcercaDe = null;
      }
      ventanaAcercaDe = new VentanaAcercaDe();
      ventanaAcercaDe.Owner = this;
      ventanaAcercaDe.ShowDialog();
    }

    /// <summary>
    /// Opens the link's absolute URI with the shell and marks the event handled so the hyperlink
    /// does no navigation of its own.
    /// </summary>
    private void LnkLogo_RequestNavigate(object sender, RequestNavigateEventArgs e)
    {
      Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
      e.Handled = true;
    }

    /// <summary>
    /// Moves forward only while the end of the current page is below the total. For example, with
    /// 85 devices page 2 ends at 80 &lt; 85, so page 3 loads; page 3 ends at 120, so it goes no
    /// further. With a filter, the total is the filter's match count.
    /// </summary>
    private void ButtonNext_Click(object sender, RoutedEventArgs e)
    {
      if(!buscandoEquipos)
      {
        if (ComboBoxFiltros.SelectedIndex != 0)
        {
          int resultados = DevuelveResultadosFiltro(ComboBoxFiltros.SelectedItem.ToString());
          if (IndiceZonasMostradas * ZonasMaximasMostradas < resultados)
          {
            //Sube el n pagina antes de carga, así en caso de estar en la ultima pagina, y pulsa rapido, no lo hace dos veces
            IndiceZonasMostradas = IndiceZonasMostradas + 1;
            PageIndexLbl.Content = IndiceZonasMostradas;
            CargaEquiposAsync(true);
          }
        }
        else
        {
          if (IndiceZonasMostradas * ZonasMaximasMostradas < DatosConfig.Equipos.Values.Count)
          {
            //Sube el n pagina antes de carga, así en caso de estar en la ultima pagina, y pulsa rapido, no lo hace dos veces
            IndiceZonasMostradas = IndiceZonasMostradas + 1;
            PageIndexLbl.Content = IndiceZonasMostradas;
            CargaEquiposAsync(true);
          }
        }
      }
      
    }

    /// <summary>
    /// Moves back one page, never below page 1, and reloads with a presence check.
    /// </summary>
    private void ButtonPrev_Click(object sender, RoutedEventArgs e)
    {
      if(!buscandoEquipos)
      {
        if (IndiceZonasMostradas > 1)
        {
          IndiceZonasMostradas = IndiceZonasMostradas - 1;
          PageIndexLbl.Content = IndiceZonasMostradas;
          CargaEquiposAsync(true);
        }
      }
    }

    /// <summary>
    /// Any real filter change restarts at page 1 with a presence check.
    /// </summary>
    private void ComboBoxFiltros_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      if (esPrimeraBusqueda || buscandoEquipos) return;

      IndiceZonasMostradas = 1;
      PageIndexLbl.Content = 1;
      CargaEquiposAsync(true);
    }

    /// <summary>
    /// Shows a progress notice that refreshes every 100 ms with one decimal place.
    /// </summary>
    private void BtnTestEspera_Click(object sender, RoutedEventArgs e)
    {
      var prog = new AvisadorProgeso(this, Textos.NombreAplicación, "Probando {0}", 2);
      prog.TiempoRefresco = 100;
      prog.FormatoMuestraTiempo = "0.0";
      prog.MuestraAsync();

    }

    private void BtnTestDialogos_Click(object sender, RoutedEventArgs e)
    {
      Avisador.PreguntaBool("Hola, probando", true, SystemIcons.Hand);
    }

    private void BtnTestAvisoError_Click(object sender, RoutedEventArgs e)
    {
      Avisador.AvisaError(this, "Error desde UI");
      Avisador.AvisaWarning(this, "Warning desde UI");
      Avisador.AvisaInfo(this, "Info desde UI");
      Avisador.MuestraAyuda(this, "Ayuda desde UI");

      // Each notice kind is raised once from the UI thread above and once from its own new thread.
      var th1 = new Thread(()=>Avisador.AvisaError(this, "Error desde otro thread"));
      th1.Start();
      var th2 = new Thread(() => Avisador.AvisaWarning(this, "Warning desde otro thread"));
      th2.Start();
      var th3 = new Thread(() => Avisador.AvisaInfo(this, "Info desde otro thread"));
      th3.Start();
      var th4 = new Thread(() => Avisador.MuestraAyuda(this, "Ayuda desde otro thread"));
      th4.Start();

    }

    /// <summary>
    /// Reads the remote version XML and takes the first text node as the version and the second as
    /// the download link. It compares major, then minor, against this assembly's version. A newer
    /// major downloads with a forced-update warning; a newer minor only downloads. Any failure is
    /// written to the console.
    /// </summary>
    private void CheckVersion()
    {
      string VersionPath = @"https://www.vendor.example/wp-content/uploads/appinfo/1810.xml";
      XmlTextReader reader = null;

      try
      {
        reader = new XmlTextReader(VersionPath);
        reader.WhitespaceHandling = WhitespaceHandling.None;
        reader.DtdProcessing = DtdProcessing.Ignore;

        string strVersion = null;
        string downloadLink = null;
        int count = 0;
        while (reader.Read())
        {
          if (reader.NodeType == XmlNodeType.Text)
          {
            if (count == 0)
            {
              strVersion = reader.Value;
              Console.WriteLine(strVersion);
            }
            else if (count == 1)
            {
              downloadLink = reader.Value;
              Console.WriteLine(downloadLink);
            }
            count++;
          }
        }

        if (strVersion != null)
        {
          // Assumes every dot-separated part is numeric; int.Parse throws otherwise, which lands
          // in the catch.
          var myVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString().Split('.').Select(s => int.Parse(s)).ToArray();
          var lastVersion = strVersion.Split('.').Select(s => int.Parse(s)).ToArray();

          if (lastVersion[0] > myVersion[0])
          {
            ShowLblActualizacion();
            Task.Run(() =>
            {
              DownloadNewVersion(downloadLink, true);
            });
            MuestraMensajeActualizar();
          }
          else if (lastVersion[0] == myVersion[0] && lastVersion[1] > myVersion[1])
          {
            ShowLblActualizacion();
            Task.Run(() =>
            {
              DownloadNewVersion(downloadLink, false);
            });
          }
        }
      }
      catch (Exception Ex)
      {
        Console.WriteLine(Ex);
      }
      finally
      {
        if (reader != null)
          reader.Close();
      }
    }

    /// <summary>
    /// Downloads the installer to the temp folder under a fixed file name, which is the same path
    /// UpdateVersion launches. It holds its thread-pool thread until DownloadFileCompleted sets the
    /// event.
    /// </summary>
    private void DownloadNewVersion(string downloadLink, bool forceUpdate)
    {
      WebClient web1 = new WebClient();
      Uri uri = new Uri(downloadLink, UriKind.Absolute);
      AutoResetEvent completed = new AutoResetEvent(false);

      var tempPath = System.IO.Path.GetTempPath();

      web1.DownloadFileAsync(uri, tempPath + "NORVEZA-1810-MIS_Lite_Setup.msi");
      web1.DownloadProgressChanged += (s, ev) =>
      {
        Console.WriteLine("Download status: {0}%.", ev.ProgressPercentage);
      };

      web1.DownloadFileCompleted += (s, ev) =>
      {
        completed.Set();
        // Sólo una descarga completa ofrece instalar
        if (ev.Error != null || ev.Cancelled)
          return;
        // BtnActualizar is only shown after a download that was not cancelled and raised no error.
        // The visibility change is marshalled to the UI thread.
        JoinableTaskFactory joinableTaskFactory = new JoinableTaskFactory(joinableTaskContext);
        joinableTaskFactory.Run(async delegate
        {
          await joinableTaskFactory.SwitchToMainThreadAsync();
          BtnActualizar.Visibility = Visibility.Visible;
        });
      };

      completed.WaitOne();
    }

    /// <summary>
    /// Launches the downloaded installer and closes the window. Window_Closing then shuts the
    /// application down.
    /// </summary>
    private void UpdateVersion()
    {
      var tempPath = System.IO.Path.GetTempPath();
      Process.Start(tempPath + "NORVEZA-1810-MIS_Lite_Setup.msi");
      this.Close();
    }

    private void BtnActualizar_Click(object sender, RoutedEventArgs e)
    {
      UpdateVersion();
    }

    /// <summary>
    /// Runs on a background thread. JoinableTaskFactory.Run blocks it until the UI thread has shown
    /// the label.
    /// </summary>
    void ShowLblActualizacion()
    {
      JoinableTaskFactory joinableTaskFactory = new JoinableTaskFactory(joinableTaskContext);
      joinableTaskFactory.Run(async delegate
      {
        await joinableTaskFactory.SwitchToMainThreadAsync();
        lblActualizacion.Visibility = Visibility.Visible;
      });
    }

    void MuestraMensajeActualizar()
    {
      JoinableTaskFactory joinableTaskFactory = new JoinableTaskFactory(joinableTaskContext);
      joinableTaskFactory.Run(async delegate
      {
        await joinableTaskFactory.SwitchToMainThreadAsync();
        Avisador.AvisaWarning(ZALREBEX.Properties.TextosGenerales.msgActualizacionObligatoria);
      });
    }

    /// <summary>
    /// Resets the list to null first, so after a failed download or deserialisation it stays null
    /// and loads skip firmware marking.
    /// </summary>
    private void GetLastFirmwareInfo()
    {
      lastFirmwares = null;
      try
      {
        string xmlPath = @"https://www.vendor.example/wp-content/uploads/appinfo/firmwares.xml";
        XmlSerializer serializer = new XmlSerializer(typeof(FirmwareCollection));
        XmlReader reader = XmlReader.Create(xmlPath);
        lastFirmwares = (FirmwareCollection)serializer.Deserialize(reader);
        reader.Close();
      }
      catch(Exception Ex)
      {
        Console.WriteLine(Ex);
      }
    }

    /// <summary>
    /// Returns false only when the model appears in a firmware entry whose version is newer. An
    /// unparseable version, or a model in no entry, counts as up to date. The first entry that
    /// lists the model decides.
    /// </summary>
    private bool IsFirmwareUpdated(string model, string version)
    {
      // Turns an enum name such as "Mod_1601" into "1601" so it can match the device names in the
      // list.
      model = model.Replace("Mod_", "");
      // Una versión vacía o no numérica no se puede comparar: no se marca como desactualizada
      if (!System.Version.TryParse(version, out _))
        return true;
      foreach (var firmware in lastFirmwares.Firmwares)
      {
        foreach (var device in firmware.Devices)
        {
          if (model == device)
          {
            if (IsLessThanLastVersion(version, firmware.Version))
            {
              return false;
            }
            else
            {              
              return true;
            }
          }
        }
      }
      return true;
    }

    /// <summary>
    /// Compares only the first two numeric parts. Remote "2.0" against local "1.9" gives true.
    /// "2.3.9" against "2.3.5" gives false, since major and minor are equal.
    /// </summary>
    public bool IsLessThanLastVersion(string myVersion, string lastVersion)
    {
      var myV = myVersion.Split('.').Select(s => int.Parse(s)).ToArray();
      var lastV = lastVersion.Split('.').Select(s => int.Parse(s)).ToArray();

      if (lastV[0] > myV[0])
      {
        return true;
      }
      else if (lastV[0] == myV[0])
      {
        if (lastV[1] > myV[1])
        {
          return true;
        }
        else
        {
          return false;
        }
      }
      else
      {
        return false;
      }
    }
  }
}
