/*
 * A WPF user control that builds an editing panel for the boolean options and integer parameters
 * of the package held by a FirmwareUpdater, and writes the user's edits back into that updater's
 * value dictionaries. Assigning FWU subscribes to the updater's change events, rebuilds the panel
 * and raises notifications. A later change of the updater's package rebuilds the panel again. Each
 * generated control is a copy of a sample element from the XAML, tagged with the option or
 * parameter name so the handlers can find the matching entry.
 */
using System.Management;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.ComponentModel;

namespace ZALREBEX.Equipo.FirmwareUpdate
{
    /// <summary>
    /// Lógica de interacción para CtrlActualizadorFirmware.xaml
    /// </summary>
    public partial class CtrlActualizadorFirmware : UserControl, INotifyPropertyChanged
    {

        FirmwareUpdater mFWU;
        public FirmwareUpdater FWU
        {
            get => mFWU;

            set
            {
                //  Suscribe a cambios en el FirmwareUpdater y
                //  notifica que ha cambiado FWU.
                if (mFWU != null)
                {
                    // Detaches from the previous updater so its changes no longer rebuild this
                    // control.
                    mFWU.PropertyChanged -= FWU_PropertyChanged;
                }

                mFWU = value;

                mFWU.PropertyChanged += FWU_PropertyChanged;

                ActualizaOpciones();

                NotifyPropertyChanged();
                // The two visibility properties are computed from the updater, so bindings only
                // refresh them when they are raised by name.
                NotifyPropertyChanged(nameof(OpcionesVisibles));
                NotifyPropertyChanged(nameof(EstadoVisible));
            }
        }

        bool mVerConfig = true;

        public bool VerConfig
        {
            get => mVerConfig;
            set
            {
                mVerConfig = value;
                NotifyPropertyChanged();
                // OpcionesVisibles reads mVerConfig, so it has to be re-announced along with
                // VerConfig.
                NotifyPropertyChanged(nameof(OpcionesVisibles));
            }
        }

        bool mVerEstado = true;
        public bool VerEstado
        {
            get => mVerEstado;
            set
            {
                mVerEstado = value;
                NotifyPropertyChanged();
                NotifyPropertyChanged(nameof(EstadoVisible));
            }
        }

        public bool OpcionesVisibles
        {
            get
            {
                // Comparing with true makes the result false unless every flag is exactly true.
                // For example, VerConfig true with PaqueteValido false hides the options.
                return FWU != null &&
                    mVerConfig == true &&
                    FWU.PaqueteValido == true &&
                    FWU.Aplicable == true;
            }
        }

        public bool EstadoVisible
        {
            get
            {
                return FWU != null &&
                    mVerEstado == true &&
                    FWU.PaqueteValido == true &&
                    FWU.Aplicable == true;
            }
        }
        #region INotifyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        void NotifyPropertyChanged([CallerMemberName] string Propiedad = "")
        {
            // With no argument, CallerMemberName fills in the name of the calling property setter.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(Propiedad));
        }

        #endregion


        public CtrlActualizadorFirmware()
        {
            InitializeComponent();
            ContenedorOpcionesMuestra.Visibility = Visibility.Collapsed;
        }

        void ActualizaOpciones()
        {
            //  Regenera la interfaz de opciones a partir
            //  del paquete cargado en el FirmwareUpdater.

            if (FWU.Paquete != null)
            {
                //  Elimina las opciones actuales
                ContenedorOpcionesPaquete.Children.Clear();

                //  Genera la interfaz de las opciones booleanas
                foreach (OpcionBool opc in FWU.Paquete.OpcionesBool.Values)
                {
                    // Saving the sample to XAML and parsing it back gives an independent copy with
                    // the sample's properties. XamlWriter does not save event handlers, so the
                    // handlers are attached below.
                    Label lbl = XamlReader.Parse(XamlWriter.Save(lblMuestraOpcionBool)) as Label;
                    lbl.Content = opc.TextoInterfaz.Texto;
                    if (opc.TextoInterfaz.TieneToolTip)
                    {
                        lbl.ToolTip = opc.TextoInterfaz.ToolTip;
                    }
                    ContenedorOpcionesPaquete.Children.Add(lbl);

                    CheckBox chk = XamlReader.Parse(XamlWriter.Save(cbMuestra)) as CheckBox;
                    if (opc.TextoInterfaz.TieneToolTip)
                    {
                        chk.ToolTip = opc.TextoInterfaz.ToolTip;
                    }
                    chk.IsChecked = opc.ValorPorDefecto;
                    // The option name in Tag is the key OpcionBool_Click uses in
                    // ValoresOpcionesBool.
                    chk.Tag = opc.Nombre;
                    chk.Click += OpcionBool_Click;
                    ContenedorOpcionesPaquete.Children.Add(chk);
                }

                //  Genera la interfaz de los ajustes de valor entero
                foreach (ParametroInt par in FWU.Paquete.ParametrosInt.Values)
                {
                    Label lbl = XamlReader.Parse(XamlWriter.Save(lblMuestraValorInt)) as Label;
                    lbl.Content = par.TextoInterfaz.Texto;
                    if (par.TextoInterfaz.TieneToolTip)
                    {
                        lbl.ToolTip = par.TextoInterfaz.ToolTip;
                    }
                    ContenedorOpcionesPaquete.Children.Add(lbl);

                    TextBox iud = XamlReader.Parse(XamlWriter.Save(iudMuestra)) as TextBox;
                    // Only the text is set here; the updater's value is written when the text
                    // changes.
                    iud.Text = par.ValorInicial.ToString();
                    iud.Tag = par.Nombre;
                    iud.PreviewTextInput += Iud_PreviewTextInput;
                    iud.TextChanged += Iud_TextChanged;
                    ContenedorOpcionesPaquete.Children.Add(iud);
                }
            }
        }

        private void Iud_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            int Valor = 0;

            // Empty input is let through without checks.
            if (e.Text == "")    //  El UP de la flecha no debe entrar por aquí
            {
                return;
            }

            // Each typed chunk must parse as an integer on its own. "7" passes, but "a" and a lone
            // "-" are rejected, so negative numbers cannot be typed character by character.
            if (!int.TryParse(e.Text, out Valor))
            {
                e.Handled = true;
            }
        }

        private void Iud_TextChanged(object sender, TextChangedEventArgs e)
        {
            int Valor = 0;

            TextBox iud = sender as TextBox;

            string Nombre = iud.Tag as string;

            // A failed parse leaves Valor at 0, so emptied text is treated as 0.
            int.TryParse(iud.Text, out Valor);

            if (FWU.Paquete.ParametrosInt.ContainsKey(Nombre))
            {
                ParametroInt par = FWU.Paquete.ParametrosInt[Nombre];

                // Out-of-range text is not stored, and the updater keeps its previous value. With
                // a range of 1 to 10, "7" is stored but "15" is not.
                if (Valor >= par.ValorMinimo &&
                    Valor <= par.ValorMaximo)
                {
                    FWU.ValoresParametrosInt[Nombre] = Valor;
                }
            }
        }

        private void OpcionBool_Click(object sender, RoutedEventArgs e)
        {
            CheckBox ChkOpcion = sender as CheckBox;

            // Only names already present in the dictionary are updated; any other tag is ignored.
            if (FWU.ValoresOpcionesBool.ContainsKey((string)(ChkOpcion.Tag)))
            {
                FWU.ValoresOpcionesBool[(string)(ChkOpcion.Tag)] = ChkOpcion.IsChecked.Value;
            }
        }

        void FWU_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change of the package rebuilds the panel and re-evaluates the visibility
            // properties.
            if (e.PropertyName == nameof(FWU.Paquete))
            {
                ActualizaOpciones();
                NotifyPropertyChanged(nameof(OpcionesVisibles));
                NotifyPropertyChanged(nameof(EstadoVisible));
            }
            // Every change in the updater is re-raised as a change of FWU, so bindings through FWU
            // refresh.
            NotifyPropertyChanged(nameof(FWU));
        }
    }

}
