namespace ZALREBEX.Properties {

// El freeware Visual Studio Community no permite traducir a varios idiomas.
// Esta vía lo permite equiparando este código para que aproveche todas las
// opciones que proporciona Visual Studio Enterprise
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
[System.Diagnostics.DebuggerNonUserCodeAttribute()]
public class TextosDiagFototeca {
    
    private static System.Resources.ResourceManager resourceMan;
    
    private static System.Globalization.CultureInfo resourceCulture;
    
    [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
    internal TextosDiagFototeca() {
    }
    
    /// <summary>
    ///   Returns the cached ResourceManager instance used by this class.
    /// </summary>
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
    public static System.Resources.ResourceManager ResourceManager {
        get {
            if (object.ReferenceEquals(resourceMan, null)) {
                System.Resources.ResourceManager temp = new System.Resources.ResourceManager("ZALREBEX.Properties.TextosDiagFototeca", typeof(TextosDiagFototeca).Assembly);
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
    ///   Looks up a localized string similar to Fototeca del sinóptico '{0}'.
    /// </summary>
    public static string lblTituloNombreSinoptico {
        get {
            return ResourceManager.GetString("lblTituloNombreSinoptico", resourceCulture);
        }
    }

    /// <summary>
    ///   Looks up a localized string similar to Fototeca.
    /// </summary>
    public static string lblTituloVacio {
        get {
            return ResourceManager.GetString("lblTituloVacio", resourceCulture);
        }
    }
}
}
