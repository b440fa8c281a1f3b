/*
 * A WPF dialog edits a clone of an Indicador, so that every change can be thrown away on cancel.
 * The text boxes and images bind to the clone through DataContext. Accept checks the identifier
 * through the parent's Sinoptico and copies the clone back into the original. Cancel asks for
 * confirmation when the clone's DiseñoModificado flag is set. The icon buttons and images pass
 * their Tag ("Reposo", "Activo" or "Error") to pick which of the three icon paths is chosen from
 * the Fototeca or cleared.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ZALREBEX.Avisos;
using ZALREBEX.Properties;

namespace ZALREBEX.Sinoptico.Views
{
    /// <summary>
    /// Lógica de interacción para DialogoPropsIndicador.xaml
    /// </summary>
    public partial class DialogoPropsIndicador : Window
    {
        // Referencia al Indicador origen
        private Indicador IndicadorOrig;
        // Clon del Indicador para manejar posibles cambios y cancelarlos si procede
        private Indicador IndicadorTmp;

        public DialogoPropsIndicador(Indicador Ind)
        {
            InitializeComponent();

            // Guardo referencias
            IndicadorOrig = Ind;
            // Edits go to this clone. The original is only written by CopiaA when the user
            // accepts.
            IndicadorTmp = Ind.Clone();
            // The flag is reset so that Cancel only asks for confirmation about edits made in this
            // dialog, not about any flag the clone carried over.
            IndicadorTmp.DiseñoModificado = false;
            // Binding to the clone keeps the original untouched while the user types.
            DataContext = IndicadorTmp;
        }

        #region Eventos

        private void BtnAceptar_Click(object sender, RoutedEventArgs e)
        {
            // Compruebo que no exista otro indicador con el mismo ID 
            if (IndicadorOrig.Padre.Sinoptico.CompruebaIdIdentificador(IndicadorOrig, IndicadorTmp.Identificador) == true)
            {
                // * Antes de cerrar, se copian los nuevos datos al Indicador original *
                IndicadorTmp.CopiaA(IndicadorOrig);

                // Setting DialogResult to true tells the caller of ShowDialog that the original
                // now holds the new data.
                DialogResult = true;
                Close();
            }
            else
            {
                // On a duplicate identifier the dialog stays open with the clone unchanged, so the
                // user can correct the value.
                Avisador.AvisaError(TextosGenerales.msgErrorIdIndicador);
            }
        }

        private void BtnCancelar_Click(object sender, RoutedEventArgs e)
        {
            // Compruebo si el usuario ha efectuado algún cambio en el diálogo
            bool Correcto = true;
            // In this file, only the two TextChanged handlers set this flag.
            if (IndicadorTmp.DiseñoModificado == true)
            {
                Correcto = Avisador.PreguntaBool(TextosGenerales.msgPerderCambios, false, this);
            }

            // If the user declines to lose the changes, the dialog stays open and the clone keeps
            // its edits.
            if (Correcto == true)
            {   // Sin cambios, se cierra el diálogo
                DialogResult = false;
                Close();
            }
            else
            {
                e.Handled = true;   // Hago que no se cierre de momento
            }
        }

        #region Eventos defin. en botones propios de la imagel p. ej. p. ej. "Quitar..."

        private void BtnSelecIcono_Click(object sender, RoutedEventArgs e)
        {
            var Boton = sender as Button;
            // The button's Tag names the icon slot. Any value other than the three known ones
            // leaves Etiqueta empty and assigns no path.
            SeleccionaIcono((string)Boton.Tag);
        }

        private void SeleccionaIcono(string TipoIcono)
        {
            // El segundo parámetro indica el nombre-clave del archivo de imagen actualmente seleccionado en cada caso
            var Etiqueta = "";
            switch (TipoIcono)
            {
                case "Reposo":
                    Etiqueta = IndicadorTmp.PathIconoReposo;
                    break;
                case "Activo":
                    Etiqueta = IndicadorTmp.PathIconoActivo;
                    break;
                case "Error":
                    Etiqueta = IndicadorTmp.PathIconoError;
                    break;
            }

            // The current path of the chosen slot is passed along with the indicator's Fototeca.
            // For example, Tag "Activo" passes PathIconoActivo.
            var FotoTeVM = new FototecaViewModel(IndicadorTmp.Fototeca, Etiqueta);
            var DFototeca = new DialogoFototeca()
            {
                DataContext = FotoTeVM,
                Owner = Window.GetWindow(this)
            };
            DFototeca.ShowDialog();

            // A cancelled Fototeca dialog changes nothing.
            if (DFototeca.DialogResult == true)
            {
                // Verifico un tamaño máximo de las imágenes de los iconos, para evitar el bloqueo de la app.
                bool Correcto = true;
                // An image of 120x80 exceeds the 100-pixel limit on width, so the user is asked.
                // Answering no keeps the slot's previous path.
                if (FotoTeVM.BitmapSeleccionado.Width > 100 || FotoTeVM.BitmapSeleccionado.Height > 100)
                {
                    if (Avisador.PreguntaBool(String.Format(TextosDiagPropsInd.msgTamañoImagenExcesivo, 100.ToString())) == false)
                    {
                        Correcto = false;
                    }
                }

                if (Correcto == true)
                {
                    switch (TipoIcono)
                    {
                        case "Reposo":
                            IndicadorTmp.PathIconoReposo = FotoTeVM.ArchivoSeleccionado;
                            break;
                        case "Activo":
                            IndicadorTmp.PathIconoActivo = FotoTeVM.ArchivoSeleccionado;
                            break;
                        case "Error":
                            IndicadorTmp.PathIconoError = FotoTeVM.ArchivoSeleccionado;
                            break;
                    }
                }
            }
        }

        private void BtnQuitarIcono_Click(object sender, RoutedEventArgs e)
        {
            var Boton = sender as Button;
            switch ((string)Boton.Tag)
            {
                case "Reposo":
                    // Clearing sets an empty string, not null, which matches the initial value
                    // used in SeleccionaIcono.
                    IndicadorTmp.PathIconoReposo = "";
                    break;
                case "Activo":
                    IndicadorTmp.PathIconoActivo = "";
                    break;
                case "Error":
                    IndicadorTmp.PathIconoError = "";
                    break;
            }
        }

        private void Icono_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var ImgIcono = sender as Image;
            SeleccionaIcono((string)ImgIcono.Tag);
        }
        #endregion

        #region Eventos génericos de los controles del diálogo

        private void TbIdentificador_TextChanged(object sender, TextChangedEventArgs e)
        {
            // TextChanged also fires while bindings fill the boxes during loading. Without this
            // check, just opening the dialog would mark it as modified.
            if (IsLoaded == true)
            {
                IndicadorTmp.DiseñoModificado = true;
            }
        }

        private void tbEtiqueta_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (IsLoaded == true)
            {
                IndicadorTmp.DiseñoModificado = true;
            }
        }

        #endregion
        #endregion
    }
}
