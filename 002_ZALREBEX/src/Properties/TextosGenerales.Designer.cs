namespace ZALREBEX.Properties {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class TextosGenerales {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal TextosGenerales() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ZALREBEX.Properties.TextosGenerales", typeof(TextosGenerales).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        public static string Apagado {
            get {
                return ResourceManager.GetString("Apagado", resourceCulture);
            }
        }

        public static string btnAceptar {
            get {
                return ResourceManager.GetString("btnAceptar", resourceCulture);
            }
        }

        public static string btnActualizar {
            get {
                return ResourceManager.GetString("btnActualizar", resourceCulture);
            }
        }

        public static string btnCambiar {
            get {
                return ResourceManager.GetString("btnCambiar", resourceCulture);
            }
        }

        public static string btnCancelar {
            get {
                return ResourceManager.GetString("btnCancelar", resourceCulture);
            }
        }

        public static string btnEliminar {
            get {
                return ResourceManager.GetString("btnEliminar", resourceCulture);
            }
        }

        public static string btnExportar {
            get {
                return ResourceManager.GetString("btnExportar", resourceCulture);
            }
        }

        public static string btnImportar {
            get {
                return ResourceManager.GetString("btnImportar", resourceCulture);
            }
        }

        public static string btnNo {
            get {
                return ResourceManager.GetString("btnNo", resourceCulture);
            }
        }

        public static string btnSi {
            get {
                return ResourceManager.GetString("btnSi", resourceCulture);
            }
        }

        public static string Cualquiera {
            get {
                return ResourceManager.GetString("Cualquiera", resourceCulture);
            }
        }

        public static string Domingo {
            get {
                return ResourceManager.GetString("Domingo", resourceCulture);
            }
        }

        public static string errEquipoNoEncontradoPorNumSerie {
            get {
                return ResourceManager.GetString("errEquipoNoEncontradoPorNumSerie", resourceCulture);
            }
        }

        public static string Horas {
            get {
                return ResourceManager.GetString("Horas", resourceCulture);
            }
        }

        public static string Jueves {
            get {
                return ResourceManager.GetString("Jueves", resourceCulture);
            }
        }

        public static string lblActualizacionDisponible {
            get {
                return ResourceManager.GetString("lblActualizacionDisponible", resourceCulture);
            }
        }

        public static string lblEquipo {
            get {
                return ResourceManager.GetString("lblEquipo", resourceCulture);
            }
        }

        public static string lblZoom {
            get {
                return ResourceManager.GetString("lblZoom", resourceCulture);
            }
        }

        public static string Lunes {
            get {
                return ResourceManager.GetString("Lunes", resourceCulture);
            }
        }

        public static string Martes {
            get {
                return ResourceManager.GetString("Martes", resourceCulture);
            }
        }

        public static string Maxima {
            get {
                return ResourceManager.GetString("Maxima", resourceCulture);
            }
        }

        public static string Miercoles {
            get {
                return ResourceManager.GetString("Miercoles", resourceCulture);
            }
        }

        public static string Milisegundos {
            get {
                return ResourceManager.GetString("Milisegundos", resourceCulture);
            }
        }

        public static string Minima {
            get {
                return ResourceManager.GetString("Minima", resourceCulture);
            }
        }

        public static string Minutos {
            get {
                return ResourceManager.GetString("Minutos", resourceCulture);
            }
        }

        public static string msgActualizacionObligatoria {
            get {
                return ResourceManager.GetString("msgActualizacionObligatoria", resourceCulture);
            }
        }

        public static string msgConfirmacionCerrar {
            get {
                return ResourceManager.GetString("msgConfirmacionCerrar", resourceCulture);
            }
        }

        public static string msgErrorDirIP {
            get {
                return ResourceManager.GetString("msgErrorDirIP", resourceCulture);
            }
        }

        public static string msgErrorFicheroNoExiste {
            get {
                return ResourceManager.GetString("msgErrorFicheroNoExiste", resourceCulture);
            }
        }

        public static string msgErrorIdIndicador {
            get {
                return ResourceManager.GetString("msgErrorIdIndicador", resourceCulture);
            }
        }

        public static string msgErrorLeyendoFichero {
            get {
                return ResourceManager.GetString("msgErrorLeyendoFichero", resourceCulture);
            }
        }

        public static string msgEsperaBusqueda {
            get {
                return ResourceManager.GetString("msgEsperaBusqueda", resourceCulture);
            }
        }

        public static string msgGuardando {
            get {
                return ResourceManager.GetString("msgGuardando", resourceCulture);
            }
        }

        public static string msgPerderCambios {
            get {
                return ResourceManager.GetString("msgPerderCambios", resourceCulture);
            }
        }

        public static string NivelAccesoAdmin {
            get {
                return ResourceManager.GetString("NivelAccesoAdmin", resourceCulture);
            }
        }

        public static string NivelAccesoDesarrollador {
            get {
                return ResourceManager.GetString("NivelAccesoDesarrollador", resourceCulture);
            }
        }

        public static string NivelAccesoDesconocido {
            get {
                return ResourceManager.GetString("NivelAccesoDesconocido", resourceCulture);
            }
        }

        public static string NivelAccesoUsuario {
            get {
                return ResourceManager.GetString("NivelAccesoUsuario", resourceCulture);
            }
        }

        public static string NoSeleccionadoConParentesis {
            get {
                return ResourceManager.GetString("NoSeleccionadoConParentesis", resourceCulture);
            }
        }

        public static string NoUtilizadoConParentesis {
            get {
                return ResourceManager.GetString("NoUtilizadoConParentesis", resourceCulture);
            }
        }

        public static string Sabado {
            get {
                return ResourceManager.GetString("Sabado", resourceCulture);
            }
        }

        public static string Segundos {
            get {
                return ResourceManager.GetString("Segundos", resourceCulture);
            }
        }

        public static string ttipBtnZomm100 {
            get {
                return ResourceManager.GetString("ttipBtnZomm100", resourceCulture);
            }
        }

        public static string ttipBtnZoomAjustar {
            get {
                return ResourceManager.GetString("ttipBtnZoomAjustar", resourceCulture);
            }
        }

        public static string txtAceptar {
            get {
                return ResourceManager.GetString("txtAceptar", resourceCulture);
            }
        }

        public static string txtCancelar {
            get {
                return ResourceManager.GetString("txtCancelar", resourceCulture);
            }
        }

        public static string txtCerrar {
            get {
                return ResourceManager.GetString("txtCerrar", resourceCulture);
            }
        }

        public static string txtDesconocido {
            get {
                return ResourceManager.GetString("txtDesconocido", resourceCulture);
            }
        }

        public static string Viernes {
            get {
                return ResourceManager.GetString("Viernes", resourceCulture);
            }
        }
    }
}
