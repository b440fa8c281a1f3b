/*
 * Holds one page of a synoptic: an optional background image and a list of Indicador objects,
 * serialized to XML, with the XmlIgnore members rebuilt afterwards. The image store (Fototeca) is
 * not serialized; the owning Sinoptico pushes it down, and the page copies it to each indicator
 * and lazily loads the background bitmap and its pixel size from it. Changes to the name,
 * background or indicator list, and changes reported by indicators, set DiseñoModificado. That
 * flag raises OnDiseñoModificado only on its false-to-true transition, and clearing it cascades
 * down to the indicators. After XML loading, ActualizaTrasDeserialización must be called to
 * restore parent links and event subscriptions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;

namespace ZALREBEX.Sinoptico
{
    public class PaginaSinoptico : INotifyPropertyChanged, ZALREBEX.Log.ILoggerable
    {
        #region Eventos
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills Propiedad with the calling property's name, so setters can call
        /// this without arguments.
        /// </summary>
        private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string Propiedad = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(Propiedad));
        }

        /// <summary>
        /// Raised when DiseñoModificado goes from false to true; the owning Sinoptico subscribes to
        /// it to mark unsaved changes.
        /// </summary>
        public event EventHandler OnDiseñoModificado;
        #endregion

        #region Propiedades

        [XmlIgnore]
        public Sinoptico Sinoptico { get; set; }

        private Fototeca mFototeca;
        [XmlIgnore]
        public Fototeca Fototeca
        {
            get => mFototeca;
            set
            {
                // Raises PropertyChanged for Fondo rather than Fototeca so bindings re-read Fondo,
                // whose getter can now load the background from the new store; the same store is
                // handed to each indicator.
                if (mFototeca != value)
                {
                    mFototeca = value;
                    NotifyPropertyChanged("Fondo");
                    foreach (Indicador Ind in Indicadores)
                    {
                        Ind.Fototeca = value;
                    }
                }
            }
        }

        String mNombre = "";
        [XmlAttribute]
        public string Nombre
        {
            get => mNombre;
            set
            {
                if (mNombre != value)
                {
                    mNombre = value;
                    DiseñoModificado = true;
                    NotifyPropertyChanged("Nombre");
                }
            }
        }

        private String mPathfondo;
        public string ArchivoFondo
        {
            get => mPathfondo;
            // ArchivoFondo is serialized, but during XML loading Fototeca is still null, so only
            // the path is stored and the bitmap is loaded later by the Fondo getter.
            set
            {
                if (mPathfondo != value)
                {
                    mPathfondo = value;
                    // If the bitmap lookup throws, the error is shown and logged and Fondo is
                    // reset to null, while the new path stays stored.
                    try
                    {
                        if (Fototeca != null)
                        {
                            Fondo = Fototeca.Bitmap(mPathfondo);
                            // A null bitmap makes the width and height fall back to 0.
                            AnchoFondo = Fototeca.Bitmap(mPathfondo)?.PixelWidth ?? 0;
                            AltoFondo = Fototeca.Bitmap(mPathfondo)?.PixelHeight ?? 0;
                            NotifyPropertyChanged();
                            DiseñoModificado = true;
                        }
                    }
                    catch (Exception e)
                    {
                        ZALREBEX.Avisos.Avisador.AvisaError(this, e.Message, "ArchivoFondo");
                        ZALREBEX.Log.Logger.Log(this, ZALREBEX.Log.NivelesLog.Error, e.Message, "ArchivoFondo");
                        Fondo = null;
                    }
                }
            }
        }

        private System.Windows.Media.ImageSource mFondo;
        [XmlIgnore]
        public System.Windows.Media.ImageSource Fondo
        {
            get {
                if (mFondo == null) //Si no se ha calculado pero hay ruta de imagen a cargar
                {
                    if ((Fototeca != null) && !String.IsNullOrEmpty(mPathfondo))
                    {
                        // The result is cached in mFondo, so the store is consulted again only
                        // while the bitmap is still null, for example when the path is empty or
                        // the store returned null.
                        mFondo = Fototeca.Bitmap(mPathfondo);
                        AnchoFondo = Fototeca.Bitmap(mPathfondo)?.PixelWidth ?? 0; //Actualizamos ancho y alto de la página según el fondo
                        AltoFondo = Fototeca.Bitmap(mPathfondo)?.PixelHeight ?? 0;
                    }
                }
                return mFondo; }
            private set { mFondo = value; }
        }

        private double mAnchoFondo;
        [XmlIgnore]
        public double AnchoFondo
        {
            get => mAnchoFondo;
            private set
            {
                if (mAnchoFondo != value)
                {
                    mAnchoFondo = value;
                    NotifyPropertyChanged();
                }
            }
        }
        private double mAltoFondo;
        [XmlIgnore]
        public double AltoFondo
        {
            get => mAltoFondo;
            private set
            {
                if (mAltoFondo != value)
                {
                    mAltoFondo = value;
                    NotifyPropertyChanged();
                }
            }
        }

        private bool mDiseñoModificado;
        [XmlIgnore]
        public bool DiseñoModificado
        {
            get => mDiseñoModificado;
            set
            {
                // Acting only on a real transition means repeated edits raise a single
                // OnDiseñoModificado until the flag is cleared, as Sinoptico does after saving or
                // loading.
                if (mDiseñoModificado != value)
                {
                    mDiseñoModificado = value;
                    NotifyPropertyChanged();
                    if (!mDiseñoModificado) //Si está a false, todos estos también. Para evitar múltiples eventos innecesarios.
                    {
                        foreach (Indicador I in Indicadores)
                        {
                            I.DiseñoModificado = false;
                        }
                    }
                    else
                    {
                        // Setting the flag to true leaves the indicators untouched and only
                        // notifies the page's owner.
                        OnDiseñoModificado?.Invoke(this, EventArgs.Empty);
                    }
                }
            }
        }
        [XmlIgnore]
        public Indicador IndicadorSeleccionado { get; set; }
        [XmlIgnore]
        public string LogId { get { return (Nombre != "") ? GetType().Name + "[" + Nombre + "]" : GetType().Name; } }
        /// <summary>
        /// On load, the indicators arrive without Padre, Fototeca or a change subscription, and
        /// ActualizaTrasDeserialización supplies all three.
        /// </summary>
        public List<Indicador> Indicadores { get; set; } = new List<Indicador>();
        #endregion
        #region Constructores
        public PaginaSinoptico()
        {
            
        }
        #endregion

        #region Funciones públicas

        #region Indicadores
        /// <summary>
        /// Wires the new indicator the same way as AñadeIndicador: it subscribes to its changes,
        /// sets this page as its parent, shares the image store and marks the page modified.
        /// </summary>
        public Indicador NuevoIndicador()
        {
            Indicador I = new Indicador();
            Indicadores.Add(I);
            I.OnDiseñoModificado += Indicador_DiseñoModificadoSetted;
            I.Padre = this;
            I.Fototeca = Fototeca;
            NotifyPropertyChanged("Indicadores");
            DiseñoModificado = true;
            return I;
        }
        /// <summary>
        /// Adding the same indicator twice stores it twice and subscribes the handler twice.
        /// </summary>
        public void AñadeIndicador(Indicador I)
        {
            Indicadores.Add(I);
            I.OnDiseñoModificado += Indicador_DiseñoModificadoSetted;
            I.Padre = this;
            I.Fototeca = Fototeca;
            NotifyPropertyChanged("Indicadores");
            DiseñoModificado = true;
        }
        /// <summary>
        /// Returns false and changes nothing when the indicator is not on the page; a removed
        /// indicator keeps its Padre and Fototeca.
        /// </summary>
        public bool BorraIndicador(Indicador I)
        {
            if (Indicadores.Contains(I))
            {
                I.OnDiseñoModificado -= Indicador_DiseñoModificadoSetted;
                Indicadores.Remove(I);
                NotifyPropertyChanged("Indicadores");
                DiseñoModificado = true;
                return true;
            }
            else return false;
        }
        #endregion

        #endregion

        #region Funciones privadas
        /// <summary>
        /// Bubbles an indicator change up to the page flag, which in turn notifies the Sinoptico.
        /// </summary>
        void Indicador_DiseñoModificadoSetted(object sender, EventArgs e)
        {
            DiseñoModificado = true;
        }
        #endregion

        /// <summary>
        /// Sinoptico.Carga calls this for each page before assigning the final image store. That
        /// store reaches the indicators later through the Fototeca setter. Calling this twice
        /// subscribes the handler twice.
        /// </summary>
        public void ActualizaTrasDeserialización(Sinoptico Padre)
        {
            this.Sinoptico = Padre;
            foreach (Indicador I in Indicadores)
            {
                I.Padre = this;
                I.Fototeca = Fototeca;
                I.OnDiseñoModificado += Indicador_DiseñoModificadoSetted;
            }
        }
    }
}
