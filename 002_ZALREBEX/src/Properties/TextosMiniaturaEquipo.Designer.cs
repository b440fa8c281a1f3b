namespace ZALREBEX.Properties {

// El freeware Visual Studio Community no permite traducir a varios idiomas.
// Esta vía lo permite equiparando este código para que aproveche todas las
// opciones que proporciona Visual Studio Enterprise
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
[System.Diagnostics.DebuggerNonUserCodeAttribute()]
public class TextosMiniaturaEquipo {
    
    private static System.Resources.ResourceManager resourceMan;
    
    private static System.Globalization.CultureInfo resourceCulture;
    
    [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
    internal TextosMiniaturaEquipo() {
    }
    
    /// <summary>
    ///   Returns the cached ResourceManager instance used by this class.
    /// </summary>
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
    public static System.Resources.ResourceManager ResourceManager {
        get {
            if (object.ReferenceEquals(resourceMan, null)) {
                System.Resources.ResourceManager temp = new System.Resources.ResourceManager("ZALREBEX.Properties.TextosMiniaturaEquipo", typeof(TextosMiniaturaEquipo).Assembly);
                resourceMan = temp;
            }
            return resourceMan;
        }
    }
    
    /// <summary>
    ///   Overrides the current thread's CurrentUICulture property for all
    ///   resource lookups using this strongly typed resource class.
    /// </summary>
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
    public static System.Globalization.CultureInfo Culture {
        get {
            return resourceCulture;
        }
        set {
            resourceCulture = value;
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Configuración del equipo.
    /// </summary>
    public static string btnAbrirConfiguracionToolTip {
        get {
            return ResourceManager.GetString("btnAbrirConfiguracionToolTip", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Ver web.
    /// </summary>
    public static string btnAbrirWeb {
        get {
            return ResourceManager.GetString("btnAbrirWeb", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Abrir web player....
    /// </summary>
    public static string btnAbrirWebPlayer {
        get {
            return ResourceManager.GetString("btnAbrirWebPlayer", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Abrir interface del Web Player y conectar con este equipo..
    /// </summary>
    public static string btnAbrirWebPlayerToolTip {
        get {
            return ResourceManager.GetString("btnAbrirWebPlayerToolTip", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Abrir en el navegador el interface de ajustes del equipo..
    /// </summary>
    public static string btnAbrirWebToolTip {
        get {
            return ResourceManager.GetString("btnAbrirWebToolTip", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Abrir los sonidos y controlar el almacenamiento del equipo..
    /// </summary>
    public static string btnAccederCarpetasToolTip {
        get {
            return ResourceManager.GetString("btnAccederCarpetasToolTip", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Ayuda.
    /// </summary>
    public static string btnAyudaToolTip {
        get {
            return ResourceManager.GetString("btnAyudaToolTip", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Red....
    /// </summary>
    public static string btnCambiarRed {
        get {
            return ResourceManager.GetString("btnCambiarRed", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Cambiar IP y máscara de subred.
    ///
    ///Se mostrarán nuevos campos para poder indicar la IP y máscara a las que se conectará la próxima vez. Esta utilidad no ha de usarse si el equipo se encuentra correctamente instalado y conectado.
    ///
    ///ADVERTENCIA: Cambiar este parámetros puede provocar una pérdida de conexión con el equipo durante algún tiempo y es posible que requiera cambiar la dirección de este equipo en su PC o red..
    /// </summary>
    public static string btnCambiarRedToolTip {
        get {
            return ResourceManager.GetString("btnCambiarRedToolTip", resourceCulture);
        }
    }


    /// <summary>
    ///   Looks up a localized string similar to Enviar.
    /// </summary>
    public static string btnEnviarVolumen {
        get {
            return ResourceManager.GetString("btnEnviarVolumen", resourceCulture);
        }
    }


    /// <summary>
    ///   Looks up a localized string similar to Pulse para conectarse a los interfaces Web de los IOs..
    /// </summary>
    public static string btnIOsToolTip {
        get {
            return ResourceManager.GetString("btnIOsToolTip", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Silenciar.
    /// </summary>
    public static string btnMuteToolTip_mute {
        get {
            return ResourceManager.GetString("btnMuteToolTip_mute", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Quitar silencio.
    /// </summary>
    public static string btnMuteToolTip_unmute {
        get {
            return ResourceManager.GetString("btnMuteToolTip_unmute", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Poner a cero.
    /// </summary>
    public static string btnOnOffToolTip_Off {
        get {
            return ResourceManager.GetString("btnOnOffToolTip_Off", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Restaurar.
    /// </summary>
    public static string btnOnOffToolTip_On {
        get {
            return ResourceManager.GetString("btnOnOffToolTip_On", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Pulse para probar la línea 136X de cada zona..
    /// </summary>
    public static string btnTestLinea136XToolTip {
        get {
            return ResourceManager.GetString("btnTestLinea136XToolTip", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Pulse para probar los altavoces 160X de cada zona..
    /// </summary>
    public static string btnTestSpeaker160XToolTip {
        get {
            return ResourceManager.GetString("btnTestSpeaker160XToolTip", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Ver niveles de entrada y salida de audio..
    /// </summary>
    public static string btnVerVolumenesToolTip {
        get {
            return ResourceManager.GetString("btnVerVolumenesToolTip", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Falló la comprobación de continuidad de audio de la línea 136X de {0}. Inténtelo de nuevo. Si se vuelve a producir, revise la instalación..
    /// </summary>
    public static string imgEstadoToolTipFalloComunicación {
        get {
            return ResourceManager.GetString("imgEstadoToolTipFalloComunicación", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Equipo no accesible. Compruebe la IP y estado del equipo..
    /// </summary>
    public static string imgEstadoToolTipNoAccesible {
        get {
            return ResourceManager.GetString("imgEstadoToolTipNoAccesible", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Equipo no configurado correctamente, Indique los IOs que usa y pulse &quot;Guardar y reiniciar&quot;.  Recuerde encender el resto de los equipos del sistema antes de reiniciar cualquiera de ellos..
    /// </summary>
    public static string imgEstadoToolTipNoencontrado {
        get {
            return ResourceManager.GetString("imgEstadoToolTipNoencontrado", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to El equipo {0} ha sido desconectado del servidor. Revise su configuración.
    ///Recuerde encender el resto de los equipos del sistema antes de reiniciar ninguno..
    /// </summary>
    public static string imgEstadoToolTipNoEnServidor {
        get {
            return ResourceManager.GetString("imgEstadoToolTipNoEnServidor", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Equipo en marcha..
    /// </summary>
    public static string imgEstadoToolTipOk {
        get {
            return ResourceManager.GetString("imgEstadoToolTipOk", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Equipo en marcha, usando Protocolo 4.0..
    /// </summary>
    public static string imgEstadoToolTipOkConProtocolo {
        get {
            return ResourceManager.GetString("imgEstadoToolTipOkConProtocolo", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Reiniciando equipo, espere...
    /// </summary>
    public static string imgEstadoToolTipReiniciando {
        get {
            return ResourceManager.GetString("imgEstadoToolTipReiniciando", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Si este indicador anaranjado pulsa, el equipo está transmitiendo audio en ese instante..
    /// </summary>
    public static string IndicadorActividadToolTip {
        get {
            return ResourceManager.GetString("IndicadorActividadToolTip", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to !Silenciado!.
    /// </summary>
    public static string lblEstadoSilenciado {
        get {
            return ResourceManager.GetString("lblEstadoSilenciado", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to !On/Off!.
    /// </summary>
    public static string lblEstadoZoneOff {
        get {
            return ResourceManager.GetString("lblEstadoZoneOff", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Activo.
    /// </summary>
    public static string lblindicadorActividad {
        get {
            return ResourceManager.GetString("lblindicadorActividad", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Volumen.
    /// </summary>
    public static string lblVolumen {
        get {
            return ResourceManager.GetString("lblVolumen", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Error accediendo a las carpetas de sonidos remotas..
    /// </summary>
    public static string msgErrorAccesoCarpetas {
        get {
            return ResourceManager.GetString("msgErrorAccesoCarpetas", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Este equipo debe actualizarse antes de poder usar todas sus opciones..
    /// </summary>
    public static string tltpActualizacionFirmware {
        get {
            return ResourceManager.GetString("tltpActualizacionFirmware", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to No se ha podido acceder al manual online.
    ///
    ///Compruebe que está conectado a internet e inténtelo de nuevo. Si sigue sin acceder, indíquelo a su distribuidor..
    /// </summary>
    public static string txtErrorAccesoManualUsuario {
        get {
            return ResourceManager.GetString("txtErrorAccesoManualUsuario", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to No se ha activado el Web Player en este equipo. Asegúrese que el equipo está licenciado MIS_Player y esté marcada la casilla &quot;Mini&quot; en este programa.
    ///
    ///Si no se corrige, contacte con su distribuidor y proporciónele número y modelo de equipo..
    /// </summary>
    public static string txtErrorActivarWebPlayer {
        get {
            return ResourceManager.GetString("txtErrorActivarWebPlayer", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Error conectando con la consola.
    /// </summary>
    public static string txtErrorConexionConsola {
        get {
            return ResourceManager.GetString("txtErrorConexionConsola", resourceCulture);
        }
    }
}
}
