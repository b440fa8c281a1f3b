namespace ZALREBEX.Properties {

// El freeware Visual Studio Community no permite traducir a varios idiomas.
// Esta vía lo permite equiparando este código para que aproveche todas las
// opciones que proporciona Visual Studio Enterprise
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
[System.Diagnostics.DebuggerNonUserCodeAttribute()]
public class TextosDiagPropsInd {
    
    private static System.Resources.ResourceManager resourceMan;
    
    private static System.Globalization.CultureInfo resourceCulture;
    
    [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
    internal TextosDiagPropsInd() {
    }
    
    /// <summary>
    ///   Returns the cached ResourceManager instance used by this class.
    /// </summary>
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
    public static System.Resources.ResourceManager ResourceManager {
        get {
            if (object.ReferenceEquals(resourceMan, null)) {
                System.Resources.ResourceManager temp = new System.Resources.ResourceManager("ZALREBEX.Properties.TextosDiagPropsInd", typeof(TextosDiagPropsInd).Assembly);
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
    ///   Looks up a localized string similar to Quitar icono.
    /// </summary>
    public static string btnQuitarIcono {
        get {
            return ResourceManager.GetString("btnQuitarIcono", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Seleccionar icono....
    /// </summary>
    public static string btnSeleccionarIcono {
        get {
            return ResourceManager.GetString("btnSeleccionarIcono", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Alto.
    /// </summary>
    public static string lblAlto {
        get {
            return ResourceManager.GetString("lblAlto", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Ancho.
    /// </summary>
    public static string lblAncho {
        get {
            return ResourceManager.GetString("lblAncho", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Apariencia.
    /// </summary>
    public static string lblApariencia {
        get {
            return ResourceManager.GetString("lblApariencia", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Color contorno.
    /// </summary>
    public static string lblColorcontorno {
        get {
            return ResourceManager.GetString("lblColorcontorno", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Color relleno.
    /// </summary>
    public static string lblColorRelleno {
        get {
            return ResourceManager.GetString("lblColorRelleno", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Cuadrado.
    /// </summary>
    public static string lblCuadrado {
        get {
            return ResourceManager.GetString("lblCuadrado", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Estado.
    /// </summary>
    public static string lblEstado {
        get {
            return ResourceManager.GetString("lblEstado", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Activo.
    /// </summary>
    public static string lblEstadoActivo {
        get {
            return ResourceManager.GetString("lblEstadoActivo", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Error.
    /// </summary>
    public static string lblEstadoError {
        get {
            return ResourceManager.GetString("lblEstadoError", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Reposo.
    /// </summary>
    public static string lblEstadoReposo {
        get {
            return ResourceManager.GetString("lblEstadoReposo", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Etiqueta.
    /// </summary>
    public static string lblEtiqueta {
        get {
            return ResourceManager.GetString("lblEtiqueta", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Fondo.
    /// </summary>
    public static string lblFondo {
        get {
            return ResourceManager.GetString("lblFondo", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Grosor contorno.
    /// </summary>
    public static string lblGrosorContorno {
        get {
            return ResourceManager.GetString("lblGrosorContorno", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Icono.
    /// </summary>
    public static string lblIcono {
        get {
            return ResourceManager.GetString("lblIcono", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Identificador.
    /// </summary>
    public static string lblIdentificador {
        get {
            return ResourceManager.GetString("lblIdentificador", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Polígono.
    /// </summary>
    public static string lblPolígono {
        get {
            return ResourceManager.GetString("lblPolígono", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Tamaño.
    /// </summary>
    public static string lblTamaño {
        get {
            return ResourceManager.GetString("lblTamaño", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Texto.
    /// </summary>
    public static string lblTexto {
        get {
            return ResourceManager.GetString("lblTexto", resourceCulture);
        }
    }

    /// <summary>
    ///   Looks up a localized string similar to Se ha producido un error al cargar una imagen. En caso de usar una imagen personalizada, compruebe que su tamaño sea adecuado; si es inferior a 50px * 50px en horizontal y vertical, su calidad no será la óptima. Se recomienda el uso de imágenes de tamaño 200px * 200px o superior..
    /// </summary>
    public static string msgTamañoImagenExcesivo {
        get {
            return ResourceManager.GetString("msgTamañoImagenExcesivo", resourceCulture);
        }
    }

    /// <summary>
    ///   Looks up a localized string similar to Identificador y Etiqueta de referencia.
    /// </summary>
    public static string Titulo {
        get {
            return ResourceManager.GetString("Titulo", resourceCulture);
        }
    }
}
}
