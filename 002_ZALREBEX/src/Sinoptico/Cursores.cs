/*
 * Builds four cursors once, on first use of the class, from cursor bytes in the project resources;
 * if a resource cannot be read as a cursor, first use throws TypeInitializationException.
 */
using System.IO;
using System.Windows.Input;

namespace ZALREBEX.Sinoptico
{
    public static class  Cursores
    {
        public static Cursor CurVertice = new Cursor(new MemoryStream(Properties.Resources.curVertice));
        public static Cursor CurVerticeAñadir = new Cursor(new MemoryStream(Properties.Resources.curVertice_añadir));
        public static Cursor CurVerticeBorrar = new Cursor(new MemoryStream(Properties.Resources.curVertice_Borrar));
        public static Cursor CurVerticeMover = new Cursor(new MemoryStream(Properties.Resources.curVertice_Mover));
    }
}
