using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using ZALREBEX.Avisos;
using ZALREBEX.Commands;

namespace ZALREBEX.ViewModel
{
    /// <summary>
    /// Base de los view models de diálogos de configuración: la vista se asigna en View y engancha su
    /// Closing a View_Closing. Aceptar guarda los datos (GuardaDatos) y cierra; cancelar o cerrar con
    /// cambios sin guardar pide confirmación.
    /// </summary>
    public abstract class DialogoConfigBaseViewModel : BaseViewModel
    {
        public Window View { get; set; }

        private bool mDatosCambiados;
        public bool DatosCambiados
        {
            get => mDatosCambiados;
            set
            {
                if (mDatosCambiados != value)
                {
                    mDatosCambiados = value;
                    NotifyPropertyChanged(nameof(DatosCambiados));
                }
            }
        }

        /// <summary>
        /// True cuando el diálogo se cerró aceptando y GuardaDatos se ejecutó.
        /// </summary>
        public bool DatosGuardados { get; protected set; }

        private bool mInicializado;
        public bool Inicializado
        {
            get => mInicializado;
            set
            {
                if (mInicializado != value)
                {
                    mInicializado = value;
                    NotifyPropertyChanged(nameof(Inicializado));
                }
            }
        }

        private bool mHayErroresEnDialogo;
        public bool HayErroresEnDialogo
        {
            get => mHayErroresEnDialogo;
            set
            {
                if (mHayErroresEnDialogo != value)
                {
                    mHayErroresEnDialogo = value;
                    NotifyPropertyChanged(nameof(HayErroresEnDialogo));
                }
            }
        }

        public List<string> ErroresEnDialogo { get; } = new List<string>();

        /// <summary>
        /// Guarda los datos del diálogo; se llama al aceptar.
        /// </summary>
        public virtual void GuardaDatos()
        {
        }

        private bool Cerrando;

        private RelayCommand mCmdAceptar;
        public RelayCommand CmdAceptar
        {
            get
            {
                if (mCmdAceptar == null)
                {
                    mCmdAceptar = new RelayCommand(o =>
                    {
                        GuardaDatos();
                        DatosGuardados = true;
                        Cerrando = true;
                        View?.Close();
                    },
                    o => !HayErroresEnDialogo);
                }
                return mCmdAceptar;
            }
        }

        private RelayCommand mCmdCancelar;
        public RelayCommand CmdCancelar
        {
            get
            {
                if (mCmdCancelar == null)
                {
                    mCmdCancelar = new RelayCommand(o => View?.Close());
                }
                return mCmdCancelar;
            }
        }

        /// <summary>
        /// Al cerrar sin aceptar, si hay cambios, pregunta antes de descartarlos; responder que no
        /// deja el diálogo abierto.
        /// </summary>
        public void View_Closing(object sender, CancelEventArgs e)
        {
            if (!Cerrando && DatosCambiados && !DatosGuardados)
            {
                if (!Avisador.PreguntaBool(Properties.TextosGenerales.msgConfirmacionCerrar, true, View))
                {
                    e.Cancel = true;
                }
            }
            Cerrando = false;
        }
    }
}
