/*
 * Wraps a radio station as a bindable name and stream URL that raises PropertyChanged only when
 * either value actually changes. It is built from a UCI section's "name" and "uri" options or from
 * plain strings, and turns back into a new "station" section holding those two options.
 */
using ZALREBEX.Equipo.Config.UCI;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ZALREBEX.Equipo.Config.ViewModel
{

    public class Radio : INotifyPropertyChanged
    {
        private string mNombre;
        private string mURL;
        public string Nombre
        {
            get
            {
                return mNombre;
            }
            set
            {
                // Comparing first means assigning an equal value raises no event, so bound views
                // don't refresh needlessly.
                if (mNombre != value)
                {
                    mNombre = value;
                    NotifyPropertyChanged();
                }
            }
        }
        public string URL
        {
            get
            {
                return mURL;
            }
            set
            {
                if (mURL != value)
                {
                    mURL = value;
                    NotifyPropertyChanged();
                }
            }
        }
        public Radio(UCI_Section DefRadio)
        {
            Nombre = DefRadio.Options["name"].Value;
            URL = DefRadio.Options["uri"].Value;
        }

        public Radio(string _Nombre, string _URL)
        {
            Nombre = _Nombre;
            URL = _URL;
        }

        public UCI_Section ToUCI_Section()
        {
            // Each call builds a fresh section, so later edits to this radio don't alter sections
            // already returned.
            UCI_Section NuevaRadio = new UCI_Section() { Type = "station" };
            NuevaRadio.AñadeOpcion("name", Nombre);
            NuevaRadio.AñadeOpcion("uri", URL);
            return NuevaRadio;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, for example "URL" when called
        /// from the URL setter.
        /// </summary>
        protected virtual void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
