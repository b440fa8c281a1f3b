/*
 * Backs a WPF image-library dialog for a Fototeca: the view binds to the list, the selected image
 * and a set of commands that import, replace, delete or export images through file dialogs. When
 * the library belongs to a Sinoptico, the background files of its pages and the icon paths of
 * their indicators refer to images by file name. Replacing or deleting an image therefore also
 * rewrites or clears those references so they stay in step with the library. Accept and Cancel
 * close the window with a DialogResult so the caller can read ImagenSeleccionada afterwards.
 */
using ZALREBEX.Avisos;
using ZALREBEX.Commands;
using ZALREBEX.Properties;
using ZALREBEX.Sinoptico;
using Microsoft.Win32;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media.Imaging;

namespace ZALREBEX.Sinoptico
{
  public class FototecaViewModel : INotifyPropertyChanged
  {
    private Fototeca mFototeca = null;
    private ImagenEnMemoria mImagenSeleccionada;
    /// <summary>
    /// The generic title stays until CreaTitulo finds a Sinoptico parent.
    /// </summary>
    private string mTítuloVentana = TextosDiagFototeca.lblTituloVacio;
    private bool mListaIsFocused = false;
    private RelayCommand mCmdImportar;
    private RelayCommand mCmdCambiar;
    private RelayCommand mCmdBorrar;
    private RelayCommand mCmdExportar;
    private RelayCommand<Window> mCmdAceptar;
    private RelayCommand<Window> mCmdCancelar;

    public Fototeca Fototeca
    {
      get => mFototeca;
      set
      {
        if(mFototeca != value)
        {
          mFototeca = value;
          NotifyPropertyChanged("Fototeca");
        }
      }
    }
    public string TítuloVentana
    {
      get => mTítuloVentana;
      set
      {
        if(mTítuloVentana !=  value)
        {
          mTítuloVentana = value;
          NotifyPropertyChanged("TítuloVentana");
        }
      }
    }
    /// <summary>
    /// Builds a new list from the dictionary values on every read, so raising ListaImagenes after a
    /// change makes bindings pick up a fresh snapshot. It returns null while no library is set.
    /// </summary>
    public List<ImagenEnMemoria> ListaImagenes
    {
      get
      {
        if(mFototeca != null)
        {
          return mFototeca.Imagenes.Values.ToList();
        }
        return null;
      }
    }
    /// <summary>
    /// BitmapSeleccionado and HayImagenSeleccionada are computed from this field, so the setter
    /// also raises change events for them.
    /// </summary>
    public ImagenEnMemoria ImagenSeleccionada
    {
      get => mImagenSeleccionada;
      set
      {
        if(mImagenSeleccionada != value)
        {
          mImagenSeleccionada = value;
          NotifyPropertyChanged("ImagenSeleccionada");
          NotifyPropertyChanged("BitmapSeleccionado");
          NotifyPropertyChanged("HayImagenSeleccionada");
        }
      }
    }
    public string ArchivoSeleccionado => ImagenSeleccionada.NombreArchivo;
    public BitmapImage BitmapSeleccionado => mImagenSeleccionada != null ? mImagenSeleccionada.Bitmap : null;
    public bool HayImagenSeleccionada => ImagenSeleccionada != null;
    /// <summary>
    /// Set to true after each operation so a binding can move focus back to the list.
    /// </summary>
    public bool ListaIsFocused
    {
      get => mListaIsFocused;
      private set
      {
        if(mListaIsFocused != value)
        {
          mListaIsFocused = value;
          NotifyPropertyChanged("ListaIsFocused");
        }
      }
    }

    /// <summary>
    /// Each command is created on first read and then reused. Change, Delete, Export and Accept can
    /// only run while an image is selected.
    /// </summary>
    public RelayCommand CmdImportar
    {
      get
      {
        if(mCmdImportar == null)
        {
          mCmdImportar =  new RelayCommand(o => ImportaImágenes());
        }
        return mCmdImportar;
      }
    }
    public RelayCommand CmdCambiar
    {
      get
      {
        if(mCmdCambiar == null)
        {
          mCmdCambiar = new RelayCommand(o => CambiaImagen(), o => ImagenSeleccionada != null);
        }
        return mCmdCambiar;
      }
    }
    public RelayCommand CmdBorrar
    {
      get
      {
        if(mCmdBorrar == null)
        {
          mCmdBorrar = new RelayCommand(o => BorraImagenSeleccionada(), o => ImagenSeleccionada != null);
        }
        return mCmdBorrar;
      }
    }
    public RelayCommand CmdExportar
    {
      get
      {
        if(mCmdExportar == null)
        {
          mCmdExportar = new RelayCommand(o => ExportaImagenSeleccionada(), o => ImagenSeleccionada != null);
        }
        return mCmdExportar;
      }
    }
    public RelayCommand<Window> CmdAceptar
    {
      get
      {
        if(mCmdAceptar == null)
        {
          mCmdAceptar = new RelayCommand<Window>(w => CierraVentana(w, true), w => ImagenSeleccionada != null);
        }
        return mCmdAceptar;
      }
    }
    public RelayCommand<Window> CmdCancelar
    {
      get
      {
        if(mCmdCancelar == null)
        {
          mCmdCancelar = new RelayCommand<Window>(w => CierraVentana(w, false));
        }
        return mCmdCancelar;
      }
    }


    /// <summary>
    /// With this constructor Fototeca stays null, so the list is null and selection helpers do
    /// nothing until Fototeca is assigned.
    /// </summary>
    public FototecaViewModel()
    {
    }
    /// <summary>
    /// CreaTitulo reads mFototeca.Padre, so these constructors expect a non-null fototeca.
    /// </summary>
    public FototecaViewModel(Fototeca fototeca)
    {
      Fototeca = fototeca;
      CreaTitulo();
    }

    /// <summary>
    /// If the file name is not a key of the library, nothing is selected.
    /// </summary>
    public FototecaViewModel(Fototeca fototeca, string ArchivoSeleccionado)
    {
      Fototeca = fototeca;
      CreaTitulo();
      SeleccionaImagen(ArchivoSeleccionado);
    }

    /// <summary>
    /// Writes the field without raising a change event, which is enough because it only runs from
    /// constructors before any binding exists.
    /// </summary>
    private void CreaTitulo()
    {
      if(mFototeca.Padre != null && mFototeca.Padre is Sinoptico)
      {
        mTítuloVentana = string.Format(TextosDiagFototeca.lblTituloNombreSinoptico, (mFototeca.Padre as Sinoptico).Nombre);
      }
    }

    public event PropertyChangedEventHandler PropertyChanged;
    /// <summary>
    /// CallerMemberName fills in the caller's name, but every call here passes an explicit name
    /// because several events fire from one setter.
    /// </summary>
    private void NotifyPropertyChanged([CallerMemberName] string Propiedad = "")
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(Propiedad));
    }

    /// <summary>
    /// A plain property with no change event, so it must be set before the view binds.
    /// </summary>
    public bool MostrarBotonCancelar { get; set; } = true;

    /// <summary>
    /// Selecciona una imagen dentro de la fototeca
    /// </summary>
    /// <param name="NombreArchivo">Imagen a seleccionar (Si no es una imagen de la fototeca no se hace nada)</param>
    public void SeleccionaImagen(string NombreArchivo)
    {
      // The dictionary key is the bare file name, the same value held in NombreArchivo.
      if(Fototeca != null && !string.IsNullOrEmpty(NombreArchivo) && Fototeca.Imagenes.ContainsKey(NombreArchivo))
      {
        ImagenSeleccionada = Fototeca.Imagenes[NombreArchivo];
      }
    }
    /// <summary>
    /// Selecciona la primera imagen de la fototeca
    /// </summary>
    public void SeleccionaPrimeraImagen()
    {
      if(Fototeca != null && Fototeca.Imagenes.Count > 0)
      {
        // Count > 0 guarantees FirstOrDefault returns a real entry, so Value is not null. Which
        // entry comes first follows the dictionary's enumeration order.
        ImagenSeleccionada = Fototeca.Imagenes.FirstOrDefault().Value;
      }
    }


    /// <summary>
    /// Several files can be imported in one go. Afterwards the image whose name matches FileName is
    /// selected; with multiselect that is the first chosen file. If any import or the lookup
    /// throws, the loop stops and the same error message is shown.
    /// </summary>
    private void ImportaImágenes()
    {
      OpenFileDialog AbreDiag = new OpenFileDialog();
      AbreDiag.Filter = TextosSinoptico.txtFiltroImagenes;
      AbreDiag.Multiselect = true;
      if(AbreDiag.ShowDialog() == true)
      {
        try
        {
          foreach(var archivo in AbreDiag.FileNames)
          {
            Fototeca.Importa(archivo);
          }
          NotifyPropertyChanged("ListaImagenes");
          ImagenSeleccionada = Fototeca.Imagenes[System.IO.Path.GetFileName(AbreDiag.FileName)];
          ListaIsFocused = true;
        }
        catch
        {
          Avisador.AvisaError(TextosSinoptico.msgErrorImagenNoValida, false);
        }
      }
    }
    private void CambiaImagen()
    {
      bool Confirm = true;
      // The name is captured before the dialog because the selection may be replaced during the
      // steps below.
      string NombreArchivoSeleccionado = ImagenSeleccionada.NombreArchivo;
      if(ImagenUsadaEnPadre(ImagenSeleccionada.NombreArchivo))
      {
        Confirm = Avisador.PreguntaBool(TextosSinoptico.msgSustituirImagen, true, null);
      }
      if(Confirm)
      {
        OpenFileDialog AbreDiag = new OpenFileDialog();
        AbreDiag.Filter = TextosSinoptico.txtFiltroImagenes;
        if(AbreDiag.ShowDialog() == true)
        {
          string NuevoArchivo = System.IO.Path.GetFileName(AbreDiag.FileName);
          try
          {
            // The new file is imported before any reference is rewritten. If the import throws,
            // the Sinoptico and the old image are left unchanged.
            Fototeca.Importa(AbreDiag.FileName);
            CambiaImagenEnPadre(NombreArchivoSeleccionado, NuevoArchivo);
            // If the new file has the same name as the old one, the entry is not removed: the old
            // key now names the imported image.
            if(NombreArchivoSeleccionado != NuevoArchivo)
            {
              Fototeca.Quita(NombreArchivoSeleccionado);
            }
            NotifyPropertyChanged("ListaImagenes");
            ImagenSeleccionada = Fototeca.Imagenes[NuevoArchivo];
            ListaIsFocused = true;
          }
          catch
          {
            Avisador.AvisaError(TextosSinoptico.msgErrorImagenNoValida, false);
          }
        }
      }
    }
    private void BorraImagenSeleccionada()
    {
      // The confirmation text changes depending on whether any page or indicator uses the image.
      if(Avisador.PreguntaBool(
        ImagenUsadaEnPadre(ImagenSeleccionada.NombreArchivo) ? TextosSinoptico.msgConfirmBorrarImagenUsada : TextosSinoptico.msgConfirmBorrarImagen,
        true, null))
      {
        // References are cleared before the image is removed from the library. Clearing the
        // selection afterwards disables the commands that need one.
        BorraImagenEnPadre(ImagenSeleccionada.NombreArchivo);
        Fototeca.Quita(ImagenSeleccionada);
        ImagenSeleccionada = null;
        NotifyPropertyChanged("ListaImagenes");
        ListaIsFocused = true;
      }
    }
    private void ExportaImagenSeleccionada()
    {
      SaveFileDialog GuardaDiag = new SaveFileDialog();
      GuardaDiag.Filter = TextosSinoptico.txtFiltroImagenes;
      GuardaDiag.FileName = ImagenSeleccionada.NombreArchivo;
      GuardaDiag.OverwritePrompt = true;
      if(GuardaDiag.ShowDialog() == true)
      {
        try
        {
          bool Confirm = true;
          // The comparison is case-sensitive, so exporting "logo.png" as "logo.PNG" also asks for
          // confirmation. If the user declines, nothing is written but focus still returns to the
          // list.
          if(System.IO.Path.GetExtension(GuardaDiag.FileName) != System.IO.Path.GetExtension(ImagenSeleccionada.NombreArchivo) &&
            !Avisador.PreguntaBool(TextosSinoptico.msgConfirmExportImgExtensionCambiada, false, null))
          {
            Confirm = false;
          }
          if(Confirm)
          {
            Fototeca.Exporta(ImagenSeleccionada.NombreArchivo, GuardaDiag.FileName);
          }
          ListaIsFocused = true;
        }
        catch
        {
          Avisador.AvisaError(TextosSinoptico.msgErrorImagenNoValida, false);
        }
      }
    }
    /// <summary>
    /// WPF throws when DialogResult is set on a window that was not opened with ShowDialog, so this
    /// needs a modal window.
    /// </summary>
    private void CierraVentana(Window Ventana, bool Aceptada)
    {
      Ventana.DialogResult = Aceptada;
      Ventana.Close();
    }
    /// <summary>
    /// Scans the pages in order and stops at the first match, checking the background first and
    /// then the three icon paths of each indicator. Example: if page 2's indicator has
    /// PathIconoError equal to "alarma.png", the scan stops there and returns true. It returns
    /// false when the parent is not a Sinoptico.
    /// </summary>
    private bool ImagenUsadaEnPadre(string NombreImagen)
    {
      bool Encontrada = false;
      if(Fototeca.Padre != null && Fototeca.Padre is Sinoptico)
      {
        foreach(var PagSnx in (Fototeca.Padre as Sinoptico).Paginas)
        {
          if(PagSnx.ArchivoFondo == NombreImagen)
          {
            Encontrada = true;
          }
          if(!Encontrada)
          {
            foreach(var Indicador in PagSnx.Indicadores)
            {
              if(Indicador.PathIconoActivo == NombreImagen ||
                Indicador.PathIconoReposo == NombreImagen ||
                Indicador.PathIconoError == NombreImagen)
              {
                Encontrada = true;
                break;
              }
            }
          }
          if(Encontrada)
          {
            break;
          }
        }
      }
      return Encontrada;
    }
    /// <summary>
    /// Unlike the search, this visits every page and indicator, because the same image can be used
    /// in many places. Each match is set to an empty string.
    /// </summary>
    private void BorraImagenEnPadre(string NombreImagen)
    {
      if(Fototeca.Padre != null && Fototeca.Padre is Sinoptico)
      {
        foreach(var PagSnx in (Fototeca.Padre as Sinoptico).Paginas)
        {
          if(PagSnx.ArchivoFondo == NombreImagen)
          {
            PagSnx.ArchivoFondo = "";
          }
          foreach(var Indicador in PagSnx.Indicadores)
          {
            if(Indicador.PathIconoActivo == NombreImagen)
            {
              Indicador.PathIconoActivo = "";
            }
            if(Indicador.PathIconoReposo == NombreImagen)
            {
              Indicador.PathIconoReposo = "";
            }
            if(Indicador.PathIconoError == NombreImagen)
            {
              Indicador.PathIconoError = "";
            }
          }
        }
      }
    }
    /// <summary>
    /// Rewrites every background and icon path equal to ArchivoAnterior so it points to
    /// NuevoArchivo.
    /// </summary>
    private void CambiaImagenEnPadre(string ArchivoAnterior, string NuevoArchivo)
    {
      if(Fototeca.Padre != null && Fototeca.Padre is Sinoptico)
      {
        foreach(var PagSnx in (Fototeca.Padre as Sinoptico).Paginas)
        {
          if(PagSnx.ArchivoFondo == ArchivoAnterior)
          {
            // When the names are equal, the value is first set to an empty string and then back to
            // the same name, so it still goes through a change.
            if(ArchivoAnterior == NuevoArchivo)
            {
              PagSnx.ArchivoFondo = "";
            }
            PagSnx.ArchivoFondo = NuevoArchivo;
          }
          foreach(var Indicador in PagSnx.Indicadores)
          {
            if(Indicador.PathIconoReposo == ArchivoAnterior)
            {
              if(ArchivoAnterior == NuevoArchivo)
              {
                Indicador.PathIconoReposo = "";
              }
              Indicador.PathIconoReposo = NuevoArchivo;
            }
            if(Indicador.PathIconoActivo == ArchivoAnterior)
            {
              if(ArchivoAnterior == NuevoArchivo)
              {
                Indicador.PathIconoActivo = "";
              }
              Indicador.PathIconoActivo = NuevoArchivo;
            }
            if(Indicador.PathIconoError == ArchivoAnterior)
            {
              if(ArchivoAnterior == NuevoArchivo)
              {
                Indicador.PathIconoError = "";
              }
              Indicador.PathIconoError = NuevoArchivo;
            }
          }
        }
      }
    }
  }
}
