namespace ZALREBEX.Properties {

// El freeware Visual Studio Community no permite traducir a varios idiomas.
// Esta vía lo permite equiparando este código para que aproveche todas las
// opciones que proporciona Visual Studio Enterprise
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
[System.Diagnostics.DebuggerNonUserCodeAttribute()]
public class TextosPaginaSinoptico {

    private static System.Resources.ResourceManager resourceMan;

    private static System.Globalization.CultureInfo resourceCulture;

    // Código para que funcione como en el código generado por la constructora
    // de recursos fuertemente tipados para cada caso nuevo
    // Esta constructora hay que añadirla siempre que se quiera usar un nuevo fichero
    // de recursos con este esquema.
    internal TextosPaginaSinoptico() {
    }

    /// <summary>
    ///   Returns the cached ResourceManager instance used by this class.
    /// </summary>
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
    public static System.Resources.ResourceManager ResourceManager {
        get {
            if (object.ReferenceEquals(resourceMan, null)) {
                System.Resources.ResourceManager temp = new System.Resources.ResourceManager("ZALREBEX.Properties.TextosPaginaSinoptico", typeof(TextosPaginaSinoptico).Assembly);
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
    ///   Looks up a localized string similar to Zoom.
    /// </summary>
    public static string lblZoom {
        get {
            return ResourceManager.GetString("lblZoom", resourceCulture);
        }
    }

    /// <summary>
    ///   Looks up a localized string similar to Borrar.
    /// </summary>
    public static string MEI_Borrar {
        get {
            return ResourceManager.GetString("MEI_Borrar", resourceCulture);
        }
    }

    /// <summary>
    ///   Looks up a localized string similar to Copiar.
    /// </summary>
    public static string MEI_Copiar {
        get {
            return ResourceManager.GetString("MEI_Copiar", resourceCulture);
        }
    }

    /// <summary>
    ///   Looks up a localized string similar to Editar.
    /// </summary>
    public static string MEI_Editar {
        get {
            return ResourceManager.GetString("MEI_Editar", resourceCulture);
        }
    }

    /// <summary>
    ///   Looks up a localized string similar to Editar forma....
    /// </summary>
    public static string MEI_EditarVertices {
        get {
            return ResourceManager.GetString("MEI_EditarVertices", resourceCulture);
        }
    }

    /// <summary>
    ///   Looks up a localized string similar to Mover.
    /// </summary>
    public static string MEI_Mover {
        get {
            return ResourceManager.GetString("MEI_Mover", resourceCulture);
        }
    }

    /// <summary>
    ///   Looks up a localized string similar to Mover icono....
    /// </summary>
    public static string MEI_MoverIcono {
        get {
            return ResourceManager.GetString("MEI_MoverIcono", resourceCulture);
        }
    }

    /// <summary>
    ///   Looks up a localized string similar to Mover etiqueta.
    /// </summary>
    public static string MEI_MoverNombre {
        get {
            return ResourceManager.GetString("MEI_MoverNombre", resourceCulture);
        }
    }

    /// <summary>
    ///   Looks up a localized string similar to Pegar.
    /// </summary>
    public static string MFE_Pegar {
        get {
            return ResourceManager.GetString("MFE_Pegar", resourceCulture);
        }
    }

    /// <summary>
    ///   Looks up a localized string similar to Abrir.
    /// </summary>
    public static string MI_Abrir {
        get {
            return ResourceManager.GetString("MI_Abrir", resourceCulture);
        }
    }
    

    /// <summary>
    ///   Looks up a localized string similar to Borrar el indicador &quot;{0}&quot;.
    ///
    ///¡Esto no se podrá deshacer!
    ///
    ///¿Estás seguro?.
    /// </summary>
    public static string msgBorrarIndicador {
        get {
            return ResourceManager.GetString("msgBorrarIndicador", resourceCulture);
        }
    }

    /// <summary>
    ///   Looks up a localized string similar to Se ha producido un error al crear un indicador..
    /// </summary>
    public static string msgErrorAñadirIndicador {
        get {
            return ResourceManager.GetString("msgErrorAñadirIndicador", resourceCulture);
        }
    }

    /// <summary>
    ///   Looks up a localized string similar to No ha sido posible copiar el indicador {0}..
    /// </summary>
    public static string msgErrorIndicadorNoCopiado {
        get {
            return ResourceManager.GetString("msgErrorIndicadorNoCopiado", resourceCulture);
        }
    }

    /// <summary>
    ///   Looks up a localized string similar to Escalar al 100%.
    /// </summary>
    public static string ttipBtnZomm100 {
        get {
            return ResourceManager.GetString("ttipBtnZomm100", resourceCulture);
        }
    }

    /// <summary>
    ///   Looks up a localized string similar to Ajustar a la ventana disponible.
    /// </summary>
    public static string ttipBtnZoomAjustar {
        get {
            return ResourceManager.GetString("ttipBtnZoomAjustar", resourceCulture);
        }
    }
}
}
