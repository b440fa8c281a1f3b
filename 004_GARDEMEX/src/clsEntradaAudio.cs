/*
 * Wraps one active capture endpoint and collects the active audio sessions of each active render
 * endpoint whose friendly name equals the capture device's, as AppSessionInfo items bound to the
 * view. Each AppSessionInfo reads its session's volume and mute state when created and writes
 * later volume changes straight back to the session. Its command toggles the session's mute and
 * then mirrors the result. The list is filled by CargaDatos, which the constructor calls.
 */
using NAudio.CoreAudioApi;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;

namespace GARDEMEX
{
    /// <summary>
    /// Representa a una entrada de audio
    /// </summary>
    class clsEntradaAudio : INotifyPropertyChanged
    {
        #region Propiedades    
        /// <summary>
        /// Set only in the constructor, after the device passes validation.
        /// </summary>
        public MMDevice Dispositivo { get; private set; }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        // Datos recogidos
        public ObservableCollection<AppSessionInfo> InformacionAplicaciones { get; private set; } = new ObservableCollection<AppSessionInfo>();
        #endregion

        #region Public Classes
        public class AppSessionInfo: INotifyPropertyChanged
        {
            /// <summary>
            /// The session volume runs from 0 to 1 and is shown as a percentage. Because the
            /// CurrentVolume setter writes back, construction also sets the session to the value it
            /// just read; for example, 0.6 becomes 60 and writes 0.6.
            /// </summary>
            public AppSessionInfo(AudioSessionControl audioSessionControl, string name, ImageSource icon)
            {
                AudioSessionControl = audioSessionControl;
                Icono = icon;
                Nombre = name;
                Muteado = AudioSessionControl.SimpleAudioVolume.Mute;
                CurrentVolume = AudioSessionControl.SimpleAudioVolume.Volume * 100;
            }

            public ImageSource Icono { get; set; }

            public string Nombre { get; set; }

            public AudioSessionControl AudioSessionControl { get; set; }

            public event PropertyChangedEventHandler PropertyChanged;

            protected virtual void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }

            private float currentVolume;
            /// <summary>
            /// Notifies on every set and writes value / 100 to the session, so 75 sets the session
            /// volume to 0.75.
            /// </summary>
            public float CurrentVolume
            {
                get { return currentVolume; }
                set
                {
                    currentVolume = value;
                    NotifyPropertyChanged("CurrentVolume");
                    AudioSessionControl.SimpleAudioVolume.Volume = value / 100;
                }
            }

            private bool mMuteado;

            /// <summary>
            /// Only mirrors the state for the view; setting it does not change the session's mute,
            /// which only CmdMuteUnMute does.
            /// </summary>
            public bool Muteado
            {
                get { return mMuteado; }
                set
                {
                    if (mMuteado != value)
                    {
                        mMuteado = value;
                        NotifyPropertyChanged("Muteado");
                    }
                }
            }

            private ZALREBEX.Commands.RelayCommand mCmdMuteUnMute;

            public ZALREBEX.Commands.RelayCommand CmdMuteUnMute
            {
                get
                {
                    if (mCmdMuteUnMute == null)
                        mCmdMuteUnMute = new ZALREBEX.Commands.RelayCommand((o) => { AudioSessionControl.SimpleAudioVolume.Mute = !AudioSessionControl.SimpleAudioVolume.Mute; Muteado = AudioSessionControl.SimpleAudioVolume.Mute; });
                    return mCmdMuteUnMute;
                }
            }
        }
        #endregion
        public clsEntradaAudio(MMDevice Dispositivo)
        {
            // The null check comes first, so the short-circuit avoids reading DataFlow or State
            // from a null device.
            if ((Dispositivo   == null)||(Dispositivo.DataFlow != DataFlow.Capture)|| Dispositivo.State != DeviceState.Active)
                throw new Exception("Error en el parámetro. No es un dispositivo de captura activo");
            this.Dispositivo = Dispositivo;
            CargaDatos();
        }

        // Carga los datos e inicializa los elementos necesarios para ir refrescando los valores
        private void CargaDatos()
        {
            // Clearing first keeps a repeated call from adding duplicate entries.
            InformacionAplicaciones.Clear();
            var enumerator = new MMDeviceEnumerator();
           
            for (uint n = 0; n < Dispositivo.DeviceTopology.ConnectorCount; n++)
            {
                var conector = Dispositivo.DeviceTopology.GetConnector(n);
            }
            foreach (var endpoint in enumerator.EnumerateAudioEndPoints(DataFlow.Render, DeviceState.Active))
            {
                // Compruebo los conectores 
                for (uint n = 0; n < endpoint.DeviceTopology.ConnectorCount; n++)
                {
                    var conector = endpoint.DeviceTopology.GetConnector(n);
                }
               
                // Render endpoints are linked to the capture device by DeviceFriendlyName. A
                // capture device with no render endpoint of the same name gives an empty list.
                if ((Dispositivo != null )&& (endpoint.DeviceFriendlyName == Dispositivo.DeviceFriendlyName))
                {
                    
                    var sessions = endpoint.AudioSessionManager.Sessions;
                    for (int i = 0; i < sessions.Count; i++)
                    {
                        AudioSessionControl session = sessions[i];
                        // Only active sessions are listed; inactive or expired ones are skipped.
                        if (session.State == NAudio.CoreAudioApi.Interfaces.AudioSessionState.AudioSessionStateActive)
                        {
                            Process p = Process.GetProcessById((int)session.GetProcessID);
                            try
                            {
                                // Añadimos la sesion-proceso y su información
                                ImageSource icon = BuscadorIconos.GetProcessIcon(p);
                                // When no icon is found, the entry gets the generic name
                                // "SoundApp" and the NotasMusicales image from the application
                                // resources.
                                if (icon != null)
                                {
                                    InformacionAplicaciones.Add(new AppSessionInfo(sessions[i], p.ProcessName, icon));
                                }
                                else
                                {
                                    InformacionAplicaciones.Add(new AppSessionInfo(sessions[i], "SoundApp", (Application.Current.Resources["NotasMusicales"] as ImageSource)));
                                }
                            }
                            catch
                            {
                                // Any failure while reading the icon or the process name falls
                                // back to the generic name and image, so one session does not stop
                                // the others from loading.
                                var icon = Application.Current.Resources["NotasMusicales"] as ImageSource;
                                InformacionAplicaciones.Add(new AppSessionInfo(sessions[i], "SoundApp", icon));
                            }
                        }


                    }

                }
 
            }
        }
    }
}
