namespace ZALREBEX.Properties {


// El freeware Visual Studio Community no permite traducir a varios idiomas.
// Esta vía lo permite equiparando este código para que aproveche todas las
// opciones que proporciona Visual Studio Enterprise
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
[System.Diagnostics.DebuggerNonUserCodeAttribute()]
public class TextosEquipo {
    
    private static System.Resources.ResourceManager resourceMan;
    
    private static System.Globalization.CultureInfo resourceCulture;

    // Código para que funcione como en el código generado por la constructora
    // de recursos fuertemente tipados para cada caso nuevo
    // Esta constructora hay que añadirla siempre que se quiera usar un nuevo fichero
    // de recursos con este esquema.
    internal TextosEquipo() {
    }
    
    /// <summary>
    ///   Returns the cached ResourceManager instance used by this class.
    /// </summary>
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
    public static System.Resources.ResourceManager ResourceManager {
        get {
            if (object.ReferenceEquals(resourceMan, null)) {
                System.Resources.ResourceManager temp = new System.Resources.ResourceManager("ZALREBEX.Properties.TextosEquipo", typeof(TextosEquipo).Assembly);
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
    ///   Looks up a localized string similar to Clic para volver a la pantalla ACTUAL.
    /// </summary>
    public static string btnAbrirVentanaEquipoToolTip {
        get {
            return ResourceManager.GetString("btnAbrirVentanaEquipoToolTip", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to General.
    /// </summary>
    public static string ctrlVolGeneral {
        get {
            return ResourceManager.GetString("ctrlVolGeneral", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to {0} x.
    /// </summary>
    public static string ctrlVolVoIPMulti_x {
        get {
            return ResourceManager.GetString("ctrlVolVoIPMulti_x", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to No se han podido consultar las operaciones remotas en el tiempo estipulado..
    /// </summary>
    public static string errTimeoutAbriendoCarpetas {
        get {
            return ResourceManager.GetString("errTimeoutAbriendoCarpetas", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Abrir su interface web web en la misma ventana.
    /// </summary>
    public static string mnuAbrirWebEquipo {
        get {
            return ResourceManager.GetString("mnuAbrirWebEquipo", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Abre un navegador con la interfaz web del controlador MIS.
    /// </summary>
    public static string mnuAbrirWebEquipoToolTip {
        get {
            return ResourceManager.GetString("mnuAbrirWebEquipoToolTip", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Reiniciar equipo.
    /// </summary>
    public static string mnuReiniciarEquipo {
        get {
            return ResourceManager.GetString("mnuReiniciarEquipo", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Reinicia por completo. Equivale a encenderlo desde cero..
    /// </summary>
    public static string mnuReiniciarEquipoToolTip {
        get {
            return ResourceManager.GetString("mnuReiniciarEquipoToolTip", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Reiniciar servicios.
    /// </summary>
    public static string mnuReiniciarServicios {
        get {
            return ResourceManager.GetString("mnuReiniciarServicios", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Reinicia sólo el proceso o los procesos de aplicación del equipo..
    /// </summary>
    public static string mnuReiniciarServiciosToolTip {
        get {
            return ResourceManager.GetString("mnuReiniciarServiciosToolTip", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Conectando...
    /// </summary>
    public static string msgConectando {
        get {
            return ResourceManager.GetString("msgConectando", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Se va a REINICIAR el equipo {0}. Todas las comunicaciones se interrumpirán durante al menos un minuto..
    /// </summary>
    public static string msgConfirmReiniciarEquipo {
        get {
            return ResourceManager.GetString("msgConfirmReiniciarEquipo", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Se van a reiniciar los servicios del equipo {0}. Todas las comunicaciones se interrumpirán durante unos segundos..
    /// </summary>
    public static string msgConfirmReiniciarServicios {
        get {
            return ResourceManager.GetString("msgConfirmReiniciarServicios", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Equipo {0} reiniciándose...
    /// </summary>
    public static string msgEquipoReiniciado {
        get {
            return ResourceManager.GetString("msgEquipoReiniciado", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Error reiniciando el equipo.
    /// </summary>
    public static string msgErrorReiniciandoEquipo {
        get {
            return ResourceManager.GetString("msgErrorReiniciandoEquipo", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Error reiniciando los servicios.
    /// </summary>
    public static string msgErrorReiniciandoServicios {
        get {
            return ResourceManager.GetString("msgErrorReiniciandoServicios", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Comenzando el reinicio de los servicios del equipo ...
    /// </summary>
    public static string msgInicioReinicioServicios {
        get {
            return ResourceManager.GetString("msgInicioReinicioServicios", resourceCulture);
        }
    }

    /// <summary>
    ///   Looks up a localized string similar to Reiniciando.
    /// </summary>
    public static string msgReiniciando {
        get {
            return ResourceManager.GetString("msgReiniciando", resourceCulture);
        }
    }

    /// <summary>
    ///   Looks up a localized string similar to Reiniciando el servicio ....
    /// </summary>
    public static string msgReiniciandoServicio {
        get {
            return ResourceManager.GetString("msgReiniciandoServicio", resourceCulture);
        }
    }

    /// <summary>
    ///   Looks up a localized string similar to Reinicio realizado con éxito...
    /// </summary>
    public static string msgServiciosReiniciados {
        get {
            return ResourceManager.GetString("msgServiciosReiniciados", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Airplay.
    /// </summary>
    public static string SrvAirPlay {
        get {
            return ResourceManager.GetString("SrvAirPlay", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Ent. analógica.
    /// </summary>
    public static string SrvAnalogInput {
        get {
            return ResourceManager.GetString("SrvAnalogInput", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to AudioLink Client.
    /// </summary>
    public static string SrvAudioLinkClient {
        get {
            return ResourceManager.GetString("SrvAudioLinkClient", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Bluetooth.
    /// </summary>
    public static string SrvBluetooth {
        get {
            return ResourceManager.GetString("SrvBluetooth", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Ent. control.
    /// </summary>
    public static string SrvConsola {
        get {
            return ResourceManager.GetString("SrvConsola", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Desconocido.
    /// </summary>
    public static string SrvDesconocido {
        get {
            return ResourceManager.GetString("SrvDesconocido", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to ICECAST.
    /// </summary>
    public static string SrvIcecast {
        get {
            return ResourceManager.GetString("SrvIcecast", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Mixer.
    /// </summary>
    public static string SrvMixer {
        get {
            return ResourceManager.GetString("SrvMixer", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Ninguno.
    /// </summary>
    public static string SrvNone {
        get {
            return ResourceManager.GetString("SrvNone", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Paging.
    /// </summary>
    public static string SrvPaging {
        get {
            return ResourceManager.GetString("SrvPaging", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Conm. telefónico.
    /// </summary>
    public static string SrvPBX {
        get {
            return ResourceManager.GetString("SrvPBX", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Player MIS.
    /// </summary>
    public static string SrvPlayer {
        get {
            return ResourceManager.GetString("SrvPlayer", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Web Player.
    /// </summary>
    public static string SrvRemoteClient {
        get {
            return ResourceManager.GetString("SrvRemoteClient", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Scheduler.
    /// </summary>
    public static string SrvScheduler {
        get {
            return ResourceManager.GetString("SrvScheduler", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Serv. Mandos MIS.
    /// </summary>
    public static string SrvServidorMandos {
        get {
            return ResourceManager.GetString("SrvServidorMandos", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Supervisor.
    /// </summary>
    public static string SrvSupervisor {
        get {
            return ResourceManager.GetString("SrvSupervisor", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to VoIP multi.
    /// </summary>
    public static string SrvVoIPMulti {
        get {
            return ResourceManager.GetString("SrvVoIPMulti", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to VoIP General.
    /// </summary>
    public static string SrvVoIPMultiGeneral {
        get {
            return ResourceManager.GetString("SrvVoIPMultiGeneral", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to VoIP SIP.
    /// </summary>
    public static string SrvVoIPSIP {
        get {
            return ResourceManager.GetString("SrvVoIPSIP", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Alias.
    /// </summary>
    public static string txtAlias {
        get {
            return ResourceManager.GetString("txtAlias", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Comentario.
    /// </summary>
    public static string txtComentario {
        get {
            return ResourceManager.GetString("txtComentario", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Conexión.
    /// </summary>
    public static string txtConexión {
        get {
            return ResourceManager.GetString("txtConexión", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Error interno.
    /// </summary>
    public static string txtErrorInterno {
        get {
            return ResourceManager.GetString("txtErrorInterno", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Estado.
    /// </summary>
    public static string txtEstado {
        get {
            return ResourceManager.GetString("txtEstado", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Conectado.
    /// </summary>
    public static string txtEstadoConectado {
        get {
            return ResourceManager.GetString("txtEstadoConectado", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Conectando.
    /// </summary>
    public static string txtEstadoConectando {
        get {
            return ResourceManager.GetString("txtEstadoConectando", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Desconectado.
    /// </summary>
    public static string txtEstadoDesconectado {
        get {
            return ResourceManager.GetString("txtEstadoDesconectado", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Error al conectar.
    /// </summary>
    public static string txtEstadoErrorConexión {
        get {
            return ResourceManager.GetString("txtEstadoErrorConexión", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Esperando reinicio.
    /// </summary>
    public static string txtEstadoEsperandoReinicio {
        get {
            return ResourceManager.GetString("txtEstadoEsperandoReinicio", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to No accesible.
    /// </summary>
    public static string txtEstadoInaccesible {
        get {
            return ResourceManager.GetString("txtEstadoInaccesible", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Reiniciando.
    /// </summary>
    public static string txtEstadoReiniciando {
        get {
            return ResourceManager.GetString("txtEstadoReiniciando", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Versión inválida.
    /// </summary>
    public static string txtEstadoVersionInvalida {
        get {
            return ResourceManager.GetString("txtEstadoVersionInvalida", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to fallo!.
    /// </summary>
    public static string txtFalloAmpli {
        get {
            return ResourceManager.GetString("txtFalloAmpli", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Fallo línea 136X.
    /// </summary>
    public static string txtFalloLinea136X {
        get {
            return ResourceManager.GetString("txtFalloLinea136X", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to línea 136X no calibrada.
    /// </summary>
    public static string txtFalloLinea136XNoCalibrada {
        get {
            return ResourceManager.GetString("txtFalloLinea136XNoCalibrada", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Fallo speaker 160X.
    /// </summary>
    public static string txtFalloSpeaker160X {
        get {
            return ResourceManager.GetString("txtFalloSpeaker160X", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Conectado.
    /// </summary>
    public static string txtModeloModo {
        get {
            return ResourceManager.GetString("txtModeloModo", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Reposo.
    /// </summary>
    public static string txtReposo {
        get {
            return ResourceManager.GetString("txtReposo", resourceCulture);
        }
    }
}
}
