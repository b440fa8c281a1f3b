using System;
using System.Windows.Media;
using System.Xml.Serialization;
using System.Windows;
using System.Globalization;
using ZALREBEX.Log;

namespace ZALREBEX.Sinoptico
{
    public static class XmlSerHelper
    {

        /// <summary>
        /// Serializable Color class.
        /// </summary>
        public class XmlColor
        {
            /// <summary>
            /// Initializes a new instance of the XmlColor class.
            /// </summary>
            public XmlColor()
            {
            }

            /// <summary>
            /// Initializes a new instance of the XmlColor class.
            /// </summary>
            /// <param name="c">Color to set value to.</param>
            public XmlColor(Color c)
            {
                Col = c;
            }

            //======================================================

            /// <summary>
            /// Returns the current XmlColor as a Color.
            /// </summary>
            /// <returns>Color</returns>
            public Color ToColor()
            {
                return Col;
            }

            /// <summary>
            /// Sets the current XmlColor from a Color.
            /// </summary>
            /// <param name="c">A Color to convert into an XmlColor.</param>
            public void FromColor(Color c)
            {
                Col = c;
            }

            /// <summary>
            /// Default is black when the attribute is missing from the XML.
            /// </summary>
            private Color Col = Colors.Black;

            /// <summary>
            /// Converts an XmlColor to a Color implicitly.
            /// </summary>
            public static implicit operator Color(XmlColor x)
            {
                return x.ToColor();
            }

            /// <summary>
            /// Converts a Color to an XmlColor implicitly.
            /// </summary>
            public static implicit operator XmlColor(Color c)
            {
                return new XmlColor(c);
            }

            /// <summary>
            /// Gets or sets the ColorHex value.
            /// </summary>
            [XmlAttribute("Color")]
            public string ColorHex
            {
                // Color.ToString gives the #AARRGGBB form, which ColorConverter parses back, so a
                // colour written here reads back the same.
                get => Col.ToString();
                // An invalid or null string throws. Unlike XmlPoint, nothing here catches the
                // error, so deserialization fails.
                set => Col = (Color) ColorConverter.ConvertFromString(value);
            }
        }


        //=======================================================

        public class XmlPoint
        {
            private Point P= new Point(0, 0);

            /// <summary>
            /// Initializes a new instance of the XmlPoint class.
            /// </summary>
            public XmlPoint()
            {
            }

            /// <summary>
            /// Initializes a new instance of the XmlPoint class.
            /// </summary>
            /// <param name="p">Point with which to initialize the current instance.</param>
            public XmlPoint(Point p)
            {
                P = p;
            }

            //-----------------------------------
            /// <summary>
            /// Returns the current XmlPoint as a Point.
            /// </summary>
            /// <returns>Point</returns>
            public Point ToPoint()
            {
                return P;
            }

            /// <summary>
            /// Sets the current XmlPoint from a Point.
            /// </summary>
            /// <param name="p">A Point to convert into an XmlPoint.</param>
            public void FromPoint(Point p)
            {
                P = p;
            }

            //---------------------------------------
            /// <summary>
            /// Converts an XmlPoint to a Point implicitly.
            /// </summary>
            public static implicit operator Point(XmlPoint x)
            {
                return x.ToPoint();
            }

            /// <summary>
            /// Converts a point to an XmlPoint implicitly.
            /// </summary>
            public static implicit operator XmlPoint(Point p)
            {
                return new XmlPoint(p);
            }

            /// <summary>
            /// Gets or sets the X value.
            /// </summary>
            [XmlAttribute]
            public string X
            {
                get
                {

                    // Double.MinValue marks an undefined coordinate. It is written as "NoDef"
                    // instead of a number.
                    if (P.X > Double.MinValue)
                        return P.X.ToString(CultureInfo.InvariantCulture);
                    return "NoDef";
                }
                set
                {
                    try
                    {
                        // "NoDef" is matched in any letter case. A null value throws inside the
                        // try and also ends as undefined.
                        if (value.ToUpper() == "NODEF")
                            P.X = Double.MinValue;
                        else
                            P.X = Double.Parse(value, CultureInfo.InvariantCulture);
                    }
                    catch
                    {
                        P.X = Double.MinValue;
                        ZALREBEX.Log.Logger.Log(this,NivelesLog.Error,value+" no es un valor no válido para un double" , "X");
                    }
                }
                
            }

            /// <summary>
            /// Gets or sets the Y value.
            /// </summary>
            [XmlAttribute]
            public string Y
            {
                get
                {
                    // Same rule as X: Double.MinValue round-trips as "NoDef".
                    if (P.Y > Double.MinValue)
                        return P.Y.ToString(CultureInfo.InvariantCulture);
                    return "NoDef";
                }
                set
                {
                    try
                    {
                      if (value.ToUpper() == "NODEF")
                        P.Y = Double.MinValue;
                      else
                        P.Y = Double.Parse(value, CultureInfo.InvariantCulture);
                    }
                    catch
                    {
                        P.Y = Double.MinValue;
                        ZALREBEX.Log.Logger.Log(this,NivelesLog.Error,value + " no es un valor no válido para un double", "Y");
                    }
                }
            }
        } // Fin clase XmlPoint


    }
}
