/*
 * Lists every editor menu command, grouped by prefix into file, photo library, page, indicator and
 * test commands.
 */
namespace ZALREBEX.Sinoptico.Views
{
    /// <summary>
    /// Values run from 0 in declaration order, so inserting a member shifts every value after it.
    /// </summary>
    public enum AccionesMenu
    {
        ArchivoNombreSinóptico,
        ArchivoNuevo,
        ArchivoAbrir,
        ArchivoGuardar,
        ArchivoGuardarComo,
        ArchivoEditar,
        ArchivoFinEdición,
        ArchivoSalir,
        FototecaAbrir,
        PaginaNombre,
        PaginaFondo,
        PaginaNueva,
        PaginaBorrar,
        PaginaOrdenMas,
        PaginaOrdenMenos,
        IndicadorNuevo,
        IndicadorBorrar,
        IndicadorEditar,
        IndicadorEditarVertices,
        IndicadorMover,
        IndicadorMoverEtiqueta,
        IndicadorMoverIcono,
        IndicadorCopiar,
        IndicadorPegar,
        PruebasActivar,
        PruebasEstadoReposo,
        PruebasEstadoActivo,
        PruebasEstadoError
    }
}
