namespace ZENMEDEX.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Textos {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Textos() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    resourceMan = new global::System.Resources.ResourceManager("ZENMEDEX.Properties.Textos", typeof(Textos).Assembly);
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
        ///   Busca una cadena traducida similar a ZENMEDEX.
        /// </summary>
        public static string NombreAplicación {
            get {
                return ResourceManager.GetString("NombreAplicación", resourceCulture);
            }
        }

        /// <summary>
        ///   Busca una cadena traducida similar a No se puede acceder al fichero de configuración. La aplicación se cerrará..
        /// </summary>
        public static string msgErrFicheroConfig {
            get {
                return ResourceManager.GetString("msgErrFicheroConfig", resourceCulture);
            }
        }

        /// <summary>
        ///   Busca una cadena traducida similar a Error en {0}: {1}.
        /// </summary>
        public static string msgError {
            get {
                return ResourceManager.GetString("msgError", resourceCulture);
            }
        }

        /// <summary>
        ///   Busca una cadena traducida similar a Inicializando....
        /// </summary>
        public static string txtEstadoInicializando {
            get {
                return ResourceManager.GetString("txtEstadoInicializando", resourceCulture);
            }
        }

        /// <summary>
        ///   Busca una cadena traducida similar a No hay equipos configurados. Añádalos en Configuración &gt; Equipos..
        /// </summary>
        public static string txtEstadoSinEquipos {
            get {
                return ResourceManager.GetString("txtEstadoSinEquipos", resourceCulture);
            }
        }

        /// <summary>
        ///   Busca una cadena traducida similar a El tiempo del modo demo ha terminado. La aplicación se cerrará..
        /// </summary>
        public static string msgDemoExpirada {
            get {
                return ResourceManager.GetString("msgDemoExpirada", resourceCulture);
            }
        }

        /// <summary>
        ///   Busca una cadena traducida similar a MODO DEMO: la aplicación se cerrará en {0}.
        /// </summary>
        public static string msgDemoProgreso {
            get {
                return ResourceManager.GetString("msgDemoProgreso", resourceCulture);
            }
        }

        /// <summary>
        ///   Busca una cadena traducida similar a Buscando equipos....
        /// </summary>
        public static string txtEstadoBuscandoEquipos {
            get {
                return ResourceManager.GetString("txtEstadoBuscandoEquipos", resourceCulture);
            }
        }

        /// <summary>
        ///   Busca una cadena traducida similar a Comprobando los equipos en la red....
        /// </summary>
        public static string msgEsperaComprobación {
            get {
                return ResourceManager.GetString("msgEsperaComprobación", resourceCulture);
            }
        }

        /// <summary>
        ///   Busca una cadena traducida similar a No se ha encontrado ningún equipo en la red..
        /// </summary>
        public static string msgNingúnEquipoEncontrado {
            get {
                return ResourceManager.GetString("msgNingúnEquipoEncontrado", resourceCulture);
            }
        }

        /// <summary>
        ///   Busca una cadena traducida similar a {0} equipos de la configuración no se han encontrado en la red..
        /// </summary>
        public static string msgEquiposNoEncontrados {
            get {
                return ResourceManager.GetString("msgEquiposNoEncontrados", resourceCulture);
            }
        }

        /// <summary>
        ///   Busca una cadena traducida similar a {0} equipos conectados.
        /// </summary>
        public static string txtEstadoRunningNormal {
            get {
                return ResourceManager.GetString("txtEstadoRunningNormal", resourceCulture);
            }
        }

        /// <summary>
        ///   Busca una cadena traducida similar a {0} equipos conectados, {1} sin conexión.
        /// </summary>
        public static string txtEstadoRunningErrores {
            get {
                return ResourceManager.GetString("txtEstadoRunningErrores", resourceCulture);
            }
        }
    }
}
