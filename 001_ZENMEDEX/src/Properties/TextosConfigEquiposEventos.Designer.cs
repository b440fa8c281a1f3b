namespace ZENMEDEX.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class TextosConfigEquiposEventos {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal TextosConfigEquiposEventos() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    resourceMan = new global::System.Resources.ResourceManager("ZENMEDEX.Properties.TextosConfigEquiposEventos", typeof(TextosConfigEquiposEventos).Assembly);
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        /// <summary>
        ///   Busca una cadena traducida similar a ¿Enviar el evento «{0}» al equipo {1}?.
        /// </summary>
        public static string txtConfirmarEnvio {
            get {
                return ResourceManager.GetString("txtConfirmarEnvio", resourceCulture);
            }
        }

        /// <summary>
        ///   Busca una cadena traducida similar a Los eventos de todos los equipos se sustituirán por los copiados. ¿Continuar?.
        /// </summary>
        public static string txtConfirmarPegadoEventosTodos {
            get {
                return ResourceManager.GetString("txtConfirmarPegadoEventosTodos", resourceCulture);
            }
        }

        /// <summary>
        ///   Busca una cadena traducida similar a Buscar equipos.
        /// </summary>
        public static string lblTituloDialogoBuscar {
            get {
                return ResourceManager.GetString("lblTituloDialogoBuscar", resourceCulture);
            }
        }

        /// <summary>
        ///   Busca una cadena traducida similar a Configuración de equipos y eventos.
        /// </summary>
        public static string txtTitulo {
            get {
                return ResourceManager.GetString("txtTitulo", resourceCulture);
            }
        }

        /// <summary>
        ///   Busca una cadena traducida similar a Equipo.
        /// </summary>
        public static string txtEquipo {
            get {
                return ResourceManager.GetString("txtEquipo", resourceCulture);
            }
        }

        /// <summary>
        ///   Busca una cadena traducida similar a Dirección IP.
        /// </summary>
        public static string txtUrlIp {
            get {
                return ResourceManager.GetString("txtUrlIp", resourceCulture);
            }
        }

        /// <summary>
        ///   Busca una cadena traducida similar a N.º de serie.
        /// </summary>
        public static string txtSerie {
            get {
                return ResourceManager.GetString("txtSerie", resourceCulture);
            }
        }

        /// <summary>
        ///   Busca una cadena traducida similar a Eventos.
        /// </summary>
        public static string txtTieneEventos {
            get {
                return ResourceManager.GetString("txtTieneEventos", resourceCulture);
            }
        }

        /// <summary>
        ///   Busca una cadena traducida similar a Descripción de los eventos.
        /// </summary>
        public static string txtDescripcionEv {
            get {
                return ResourceManager.GetString("txtDescripcionEv", resourceCulture);
            }
        }

        /// <summary>
        ///   Busca una cadena traducida similar a Buscar equipos....
        /// </summary>
        public static string txtBuscarEquipos {
            get {
                return ResourceManager.GetString("txtBuscarEquipos", resourceCulture);
            }
        }

        /// <summary>
        ///   Busca una cadena traducida similar a Busca equipos en la red para añadirlos.
        /// </summary>
        public static string txtTooltipBuscar {
            get {
                return ResourceManager.GetString("txtTooltipBuscar", resourceCulture);
            }
        }

        /// <summary>
        ///   Busca una cadena traducida similar a Añadir manualmente....
        /// </summary>
        public static string txtAgregarManualmente {
            get {
                return ResourceManager.GetString("txtAgregarManualmente", resourceCulture);
            }
        }

        /// <summary>
        ///   Busca una cadena traducida similar a Añade un equipo dando su dirección IP.
        /// </summary>
        public static string txtTooltipAgregarManual {
            get {
                return ResourceManager.GetString("txtTooltipAgregarManual", resourceCulture);
            }
        }

        /// <summary>
        ///   Busca una cadena traducida similar a No hay equipos: búsquelos o añádalos manualmente..
        /// </summary>
        public static string txtBdVacia {
            get {
                return ResourceManager.GetString("txtBdVacia", resourceCulture);
            }
        }

        /// <summary>
        ///   Busca una cadena traducida similar a Aceptar.
        /// </summary>
        public static string txtAceptar {
            get {
                return ResourceManager.GetString("txtAceptar", resourceCulture);
            }
        }

        /// <summary>
        ///   Busca una cadena traducida similar a Guarda los cambios y cierra.
        /// </summary>
        public static string txtTooltipAceptar {
            get {
                return ResourceManager.GetString("txtTooltipAceptar", resourceCulture);
            }
        }

        /// <summary>
        ///   Busca una cadena traducida similar a Cancelar.
        /// </summary>
        public static string txtCancelar {
            get {
                return ResourceManager.GetString("txtCancelar", resourceCulture);
            }
        }

        /// <summary>
        ///   Busca una cadena traducida similar a Cierra sin guardar los cambios.
        /// </summary>
        public static string txtTooltipCancelar {
            get {
                return ResourceManager.GetString("txtTooltipCancelar", resourceCulture);
            }
        }
    }
}
