using System.Xml.Serialization;

namespace TimbradoTelmevik
{
    /// <summary>
    /// Complemento de impuestos locales del SAT (http://www.sat.gob.mx/implocal), que
    /// BusinessCfdi.LLenaImpuestosLocales llena y ObtenXmlLocales serializa.
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = "http://www.sat.gob.mx/implocal")]
    [XmlRoot(Namespace = "http://www.sat.gob.mx/implocal", IsNullable = false)]
    public class ImpuestosLocales
    {
        /// <summary>
        /// There is no wrapper element: each array item is written as its own element, and a null
        /// array writes none. The field order puts retenciones before traslados.
        /// </summary>
        [XmlElement("RetencionesLocales")]
        public ImpuestosLocalesRetencionesLocales[] RetencionesLocales;
        [XmlElement("TrasladosLocales")]
        public ImpuestosLocalesTrasladosLocales[] TrasladosLocales;
        /// <summary>
        /// The attribute name is the lowercase "version", taken from the field name as written.
        /// </summary>
        [XmlAttribute]
        public string version = "1.0";
        /// <summary>
        /// Neither total has a Specified flag, so both are always written, as "0" when not set.
        /// </summary>
        [XmlAttribute]
        public decimal TotaldeRetenciones;
        [XmlAttribute]
        public decimal TotaldeTraslados;
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.sat.gob.mx/implocal")]
    public class ImpuestosLocalesRetencionesLocales
    {
        [XmlAttribute]
        public string ImpLocRetenido;
        [XmlAttribute]
        public decimal TasadeRetencion;
        [XmlAttribute]
        public decimal Importe;
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.sat.gob.mx/implocal")]
    public class ImpuestosLocalesTrasladosLocales
    {
        [XmlAttribute]
        public string ImpLocTrasladado;
        [XmlAttribute]
        public decimal TasadeTraslado;
        [XmlAttribute]
        public decimal Importe;
    }
}
