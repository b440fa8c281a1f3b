/*
 * Holds the record for one device: identity fields (serial number, model, name, IP, firmware,
 * mode), the user-editable alias, comment and order, and some runtime flags. Alias, Comentario,
 * Orden and IdIndicador raise PropertyChanged through NotifyPropertyChanged when their value
 * actually changes. The read-only display properties pass the stored values to Conversiones and
 * DefModelos. Clone builds a new instance by assigning every property through its setter.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

using ZALREBEX.Definiciones;

namespace ZALREBEX.AccesoDatosConfig
{
    public class DatosEquipoBD : INotifyPropertyChanged,
        ICloneable
    {
        #region campos privados

        private string mAlias;
        private string mComentario;
        private int mOrden;
        #endregion

        #region campos propios de la BD

        public string NumeroSerie { get; set; }
        public IdsModelo Modelo { get; set; }
        public string Nombre { get; set; }
        public string DirIp { get; set; }
        public string VersionFirmware { get; set; }
        public ModosTrabajo Modo { get; set; }
        public string Alias
        {
            get
            {
                return mAlias;
            }
            set
            {
                // Comparing first means assigning the value already held raises no
                // PropertyChanged, so bound views are not refreshed for nothing.
                if (mAlias != value)
                {
                    mAlias = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public string Comentario
        {
            get
            {
                return mComentario;
            }
            set
            {
                if (mComentario != value)
                {
                    mComentario = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public int Orden
        {
            get
            {
                return mOrden;
            }
            set
            {
                if (mOrden != value)
                {
                    mOrden = value;
                    NotifyPropertyChanged();
                }
            }
        }


        #endregion

        #region campos que no guarda la BD

        public bool Encontrado { get; set; }
        public bool Simulado { get; set; }
        /// <summary>
        /// Starts as true, so a new instance counts as having current firmware until something sets
        /// it to false.
        /// </summary>
        public bool FirmwareActualizado { get; set; } = true;

        public string Filtros
        {
            get
            {
                return filtros;
            }
            set
            {
                // The comparison is against the stored quote-free text, so assigning "a'b" when
                // "ab" is stored still runs the strip and leaves "ab". Unlike the notifying
                // properties, this setter raises no PropertyChanged.
                if (filtros != value)
                {
                    // Single and double quotes are removed, for example "x'y\"z" is stored as
                    // "xyz".
                    filtros = value.Replace("'", "");
                    filtros = filtros.Replace("\"", "");
                }
            }
        }
        #endregion

        #region propiedades auxiliares

        public string ModoTraducido
        {
            get
            {
                return Conversiones.ModoTrabajoTraducido(Modo);
            }
        }

        public string ModeloTraducido
        {
            get
            {
                return DefModelos.TextoEnPantallaModelo(Modelo, Nombre, true);
            }
        }

        public string DirIpOVacía
        {
            get
            {
                return Conversiones.DirIpOVacía(DirIp);
            }
        }
        public string NombreOVacío
        {
            get
            {
                return Conversiones.NombreOVacío(Nombre);
            }
        }

        public string IdIndicador
        {
            get
            {
                return mIdIndicador;
            }
            set
            {
                if (mIdIndicador != value)
                {
                    mIdIndicador = value;
                    NotifyPropertyChanged();
                }
            }
        }



        private string mIdIndicador = "";


        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so the setters pass no argument.
        /// With no subscribers the null check makes this do nothing.
        /// </summary>
        protected virtual void NotifyPropertyChanged([CallerMemberName] String propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        /// <summary>
        /// The copy gets none of the original's PropertyChanged subscribers, so the notifying
        /// setters used here raise nothing. Filtros goes through its setter again, which changes
        /// nothing because the stored text is already quote-free.
        /// </summary>
        public object Clone()
        {
            return new DatosEquipoBD()
            {
                Alias = this.Alias,
                Comentario = this.Comentario,
                DirIp = this.DirIp,
                Encontrado = this.Encontrado,
                IdIndicador = this.IdIndicador,
                Modelo = this.Modelo,
                Modo = this.Modo,
                Nombre = this.Nombre,
                NumeroSerie = this.NumeroSerie,
                Orden = this.Orden,
                VersionFirmware = this.VersionFirmware,
                Simulado = this.Simulado,
                FirmwareActualizado = this.FirmwareActualizado,
                Filtros = this.Filtros
            };
        }

        #region Campos privados

        /// <summary>
        /// Backing field for Filtros, holding the text after quotes have been stripped.
        /// </summary>
        private string filtros;

        #endregion

    }
}
