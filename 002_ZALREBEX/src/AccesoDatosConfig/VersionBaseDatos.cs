using ZALREBEX.Definiciones;
using System;

namespace ZALREBEX.AccesoDatosConfig
{
    //Las versiones de base de datos que se han ido creando son:
    //Lite_V1 - MIS Lite
    //Pro_V2 - MIS Pro vieja (que fue Pro_1.4.2284.0)
    //Pro_CLIENT_V3 y Pro_SERVER_V3 - MIS Pro nueva
    public class VersionBaseDatos :
        IEquatable<VersionBaseDatos>
    {
        /// <summary>
        /// Se lanza excepción si el tipo de aplicación es un txto extraño
        /// </summary>
        /// <param name="strVersion"></param>
        public VersionBaseDatos(string strVersion)
        {
            // The string is upper-cased first, so "_v" is accepted as well as "_V", and the last
            // marker wins. Example: "Pro_CLIENT_V3" puts the marker at 10, the number at "3" and
            // the name at "PRO_CLIENT".
            int PosMinusculaQueMarcaLaVersion = strVersion.ToUpper().LastIndexOf("_V");
            if (PosMinusculaQueMarcaLaVersion == -1)
            {
                throw new ArgumentException("Valor no válido para strVersion. Debe terminar en _Vx");
            }

            int version;
            // Int32.TryParse also accepts a sign and surrounding spaces, so "LITE_V-1" yields -1.
            // An empty tail or any other text throws.
            if (!Int32.TryParse(strVersion.Substring(PosMinusculaQueMarcaLaVersion + 2, strVersion.Length - PosMinusculaQueMarcaLaVersion - 2), out version))
            {
                throw new ArgumentException("Valor no válido para strVersion. Tras _V sólo puede aparecer un entero");
            }
            Version = version;

            // The name is matched in upper case, so "Lite_V1" and "LITE_V1" give the same
            // TipoAplicacion.
            string Nombre = strVersion.ToUpper().Substring(0, PosMinusculaQueMarcaLaVersion);
            switch (Nombre)
            {
                case "LITE":
                    TipoAplicacion = TiposAplicacion.Lite;
                    break;

                case "PRO":
                    TipoAplicacion = TiposAplicacion.ProVieja;
                    break;

                case "PRO_SERVER":
                    TipoAplicacion = TiposAplicacion.ProServer;
                    break;

                case "PRO_CLIENT":
                    TipoAplicacion = TiposAplicacion.ProClient;
                    break;

                //Para los muestreadores pequeños remotos que sólo generan eventos
                case "RES":
                    TipoAplicacion = TiposAplicacion.RemoteEventSender;
                    break;

                default:
                    throw new ArgumentException("Valor no válido para strVersion. Tipo de aplicación " + Nombre + " no contemplado");
            }
        }

        public TiposAplicacion TipoAplicacion { get; private set; }
        public int Version { get; private set; }

        /// <summary>
        /// Deduce si en su base de datos hay sinopticos o no en función de Tipo de aplicación y versión
        /// </summary>
        public bool TieneSinoptico
        {
            get
            {
                // Only the application type decides this. Version is not consulted.
                return this.TipoAplicacion == TiposAplicacion.ProVieja || this.TipoAplicacion == TiposAplicacion.ProClient;
            }
        }

        /// <summary>
        /// Deduce si en su base de datos hay eventos remotos o no en función del tipo de aplicación
        /// </summary>
        public bool TieneEventosRemotos
        {
            get
            {
                return this.TipoAplicacion == TiposAplicacion.RemoteEventSender;
            }
        }

        #region IEquatable<VersionBaseDatos>

        //IEquatable<VersionBaseDatos>
        public override bool Equals(object obj)
        {
            // Any object that is not a VersionBaseDatos becomes null here and compares unequal.
            return Equals(obj as VersionBaseDatos);
        }

        /// <summary>
        /// Equality rests on type and number together. The XOR hash uses the same two fields, so
        /// equal instances get equal hashes.
        /// </summary>
        public bool Equals(VersionBaseDatos other)
        {
            if ((object)other == null)
            {
                return false;
            }
            else
            {
                return (other.TipoAplicacion == this.TipoAplicacion) && (other.Version == this.Version);
            }
        }

        public override int GetHashCode()
        {
            return TipoAplicacion.GetHashCode() ^ Version.GetHashCode();
        }

        /// <summary>
        /// Compares by value, not by reference. Two nulls are equal, and one null is not. The casts
        /// to object keep the null tests from calling this operator again.
        /// </summary>
        public static bool operator ==(VersionBaseDatos Una, VersionBaseDatos Otra)
        {
            if ((object)Una == null && (object)Otra == null)
            {
                return true;
            }
            else if ((object)Una == null || (object)Otra == null)
            {
                return false;
            }
            else
            {
                return (Una.TipoAplicacion == Otra.TipoAplicacion) && (Una.Version == Otra.Version);
            }
        }

        public static bool operator !=(VersionBaseDatos Una, VersionBaseDatos Otra)
        {
            return !(Una == Otra);
        }

        #endregion
    }
}
