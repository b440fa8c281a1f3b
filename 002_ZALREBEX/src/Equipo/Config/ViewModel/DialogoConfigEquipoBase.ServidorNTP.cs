/*
 * View-model for one NTP server entry in the device configuration dialog: it holds an address, the
 * device whose configurator runs the test, and two flags with the last test result. Setting a new
 * address clears both flags, so a result is never shown against a different address. The test
 * command then sets the flags from the asynchronous check.
 */
using System;

using System.Windows;
using System.Windows.Input;

using NodaTime;
using Microsoft.Win32;

using ZALREBEX.Avisos;
using ZALREBEX.Commands;
using ZALREBEX.ViewModel;


namespace ZALREBEX.Equipo.Config.ViewModel
{
    /// <summary>
    /// Definición de la clase base que utilizaremos para la configuración de equipo
    /// </summary>
    public abstract partial class DialogoConfigEquipoBaseViewModel
    {
        public class ServidorNTP: NotifyPropertyChangedBase
        {
            public string Direccion
            {
                get => mDireccion;
                set
                {
                    // Assigning the same address again does nothing, so an earlier test result
                    // survives.
                    if (mDireccion != value)
                    {
                        mDireccion = value;
                        Contesta = false;
                        NoContesta = false;
                        NotifyPropertyChanged("Direccion");
                    }
                }
            }
            private string mDireccion;

            public EquipoBase Equipo
            {
                get => mEquipo;
                set
                {
                    // No change notification is raised here, so bindings to Equipo do not refresh
                    // when it is replaced.
                    if (value != mEquipo)
                    {
                        mEquipo = value;
                    }
                }
            }
            private EquipoBase mEquipo;

            //Comandos
            /// <summary>
            /// Probamos a pedirle la hora a ese servidor NTP
            /// </summary>
            public RelayCommand CmdPedirHora
            {
                get
                {
                    // The command is built once on first read and the same instance is returned
                    // afterwards.
                    if (mCmdPedirHora == null)
                    {
                        // Each test sets both flags from its own result, so at most one of them
                        // is true.
                        mCmdPedirHora = new RelayCommand(async o =>
                        {
                            Mouse.OverrideCursor = Cursors.Wait;
                            // With no device set, the test is skipped and both flags keep their
                            // values, which after an address change means both stay false.
                            if (Equipo != null)
                            {
                                bool Ok = await Equipo.Configurador.CheckNTPDateAsync(Direccion);
                                Contesta = Ok;
                                NoContesta = !Ok;
                            }
                            Mouse.OverrideCursor = null;
                        });
                    }
                    return mCmdPedirHora;
                }
            }
            private RelayCommand mCmdPedirHora;

            public bool Contesta
            {
                get => mContesta;
                set
                {
                    if (mContesta != value)
                    {
                        mContesta = value;
                        NotifyPropertyChanged("Contesta");
                    }
                }
            }
            private bool mContesta;
            /// <summary>
            /// Both flags false means the current address has not been tested yet; this is why
            /// NoContesta is stored separately rather than computed as the opposite of Contesta.
            /// </summary>
            public bool NoContesta
            {
                get => mNoContesta;
                set
                {
                    if (mNoContesta != value)
                    {
                        mNoContesta = value;
                        NotifyPropertyChanged("NoContesta");
                    }
                }
            }
            private bool mNoContesta;
        }


    }
}
