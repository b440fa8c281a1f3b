using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace ZALREBEX.Sinoptico
{
    /// <summary>
    /// Conjunto ordenado de objetos que pueden pintarse sobre una imagen. La ordenación determina el orden de Zeta (por
    /// ejemplo, si están definidas en un panel, el último en la lista quedará por encima de los otros).
    /// </summary>
    public class CapaVisual
    {
        /// <summary>
        /// Lista de objetos visibles en la capa.
        /// </summary>
        public List<UIElement> Objetos { get; private set; } = new List<UIElement>();

        /// <summary>
        /// Nombre de la capa.
        /// </summary>
        public string Nombre { get; set; }

        // Orden al que pertenece la capa.
        private int mOrden = -1;
        /// <summary>
        /// Orden en el que se están mostrando las capas (el último que pinte se mostrará encima del resto).
        /// </summary>
        public int Orden
        {
            get
            {
                return mOrden;
            }
            set
            {
                // Raising the event only on a real change keeps listeners that re-sort layers from
                // reacting to repeated assignments of the same value.
                if (value != mOrden)
                {
                    mOrden = value;
                    OrdenCambiado?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Si la capa aparece visible o no.
        /// </summary>
        public bool Visible { get; private set; }

        /// <summary>
        /// Panel en el que se pintan los componentes de la capa.
        /// </summary>
        public Panel Contenedor { get; set; }

        /// <summary>
        /// Evento que salta cuando se cambia el orden.
        /// </summary>
        public event EventHandler OrdenCambiado;

        /// <summary>
        /// Retira todos los objetos de la capa.
        /// </summary>
        public void Borra()
        {
            // Only elements still present in the panel are removed, so clearing a hidden layer is
            // harmless; the list is emptied only after the loop, because clearing it first would
            // leave the drawn elements in the panel.
            foreach (UIElement u in Objetos)
            {
                // Si está en el subyacente lo saco.
                if (Contenedor.Children.Contains(u))
                {
                    Contenedor.Children.Remove(u);
                }
            }
            Objetos.Clear();
        }

        /// <summary>
        /// Añade el UIElement indicado a la capa. Si el elemento no estaba en el contenedor lo añade, si no, no lo modifica.
        /// </summary>
        public void Añade(UIElement Elemento)
        {
            // Both checks are independent, so adding an element twice neither duplicates it in the
            // list nor throws for a second parent, and it also puts a hidden layer's element back
            // on screen.
            if (!Objetos.Contains(Elemento))
            {
                Objetos.Add(Elemento);
            }
            if (!Contenedor.Children.Contains(Elemento))
            {
                Contenedor.Children.Add(Elemento);
            }
        }

        /// <summary>
        /// Elimina el UIElement indicado de la capa (si estaba añadido). Si está en la capa y en el contenedor, lo saca de ambos
        /// lugares, si sólo está en la capa, lo saca y si no lo encuentra, no hace nada
        /// </summary>
        /// <param name="Elemento"></param>
        public void Quita(UIElement Elemento)
        {
            // Removal from the panel comes first and is checked separately, so an element that is
            // only in the list, or only in the panel, is still taken out cleanly.
            if (Contenedor.Children.Contains(Elemento))
            {
                Contenedor.Children.Remove(Elemento);
            }
            if (Objetos.Contains(Elemento))
            {
                Objetos.Remove(Elemento);
            }
        }

        /// <summary>
        /// Muestra todos los objetos de la capa.
        /// </summary>
        public void Muestra()
        {
            // Añado al contenedor los elementos de la capa que no estén ya en él.
            foreach (UIElement u in Objetos)
            {
                // Elements already in the panel keep their place, so showing twice does not change
                // the Z order; new ones are appended on top.
                if (!Contenedor.Children.Contains(u))
                {
                    Contenedor.Children.Add(u);
                }
            }
            // Marco como visible.
            Visible = true;
        }

        /// <summary>
        /// Retira los objetos de la capa del elemento contenedor.
        /// </summary>
        public void Oculta()
        {
            // The list is left untouched so a later Muestra can put the same elements back.
            foreach (UIElement u in Objetos)
            {
                if (Contenedor.Children.Contains(u))
                {
                    Contenedor.Children.Remove(u);
                }
            }
            // Marco como no visible.
            Visible = false;
        }

        /// <summary>
        /// Devuelve si en la capa está contenido el elemento indicado.
        /// </summary>
        /// <param name="Elemento"></param>
        /// <returns></returns>
        public bool Contiene(UIElement Elemento)
        {
            return Objetos.Contains(Elemento);
        }
    }
}
