using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace TimbradoTelmevik.Comprobante40
{
    /// <summary>
    /// CFDI 4.0 del SAT (http://www.sat.gob.mx/cfd/4), con los miembros que BusinessCfdi llena.
    /// Cada miembro "Specified" en false deja fuera del XML al atributo que acompaña.
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = "http://www.sat.gob.mx/cfd/4")]
    [XmlRoot(Namespace = "http://www.sat.gob.mx/cfd/4", IsNullable = false)]
    public class Comprobante
    {
        /// <summary>
        /// There is no wrapper element: each entry writes its own CfdiRelacionados element with its
        /// own TipoRelacion.
        /// </summary>
        [XmlElement("CfdiRelacionados")]
        public ComprobanteCfdiRelacionados[] CfdiRelacionados;
        public ComprobanteEmisor Emisor;
        public ComprobanteReceptor Receptor;
        /// <summary>
        /// XmlArrayItem wraps the items: a single Conceptos element holds one Concepto per item,
        /// and a null array writes no Conceptos element.
        /// </summary>
        [XmlArrayItem("Concepto", IsNullable = false)]
        public ComprobanteConcepto[] Conceptos;
        public ComprobanteImpuestos Impuestos;
        /// <summary>
        /// Holds XML elements that are already built. ObtenXml replaces it with a new one that
        /// keeps the existing Any elements, followed by each ListaComplementos entry.
        /// </summary>
        public ComprobanteComplemento Complemento;
        /// <summary>
        /// Complementos que el llamador coloca dentro de Complemento; no se serializa.
        /// </summary>
        [XmlIgnore]
        public List<V33.ComplementoSat> ListaComplementos;
        /// <summary>
        /// Defaults to "4.0" and, since it is not null, is always written.
        /// </summary>
        [XmlAttribute]
        public string Version = "4.0";
        [XmlAttribute]
        public string Serie;
        [XmlAttribute]
        public string Folio;
        /// <summary>
        /// Fecha is a string, so it is written exactly as assigned, with no date formatting by the
        /// serializer.
        /// </summary>
        [XmlAttribute]
        public string Fecha;
        /// <summary>
        /// String attributes without a Specified flag, such as Sello or Certificado, are left out
        /// only while they are null.
        /// </summary>
        [XmlAttribute]
        public string Sello;
        [XmlAttribute]
        public string FormaPago;
        /// <summary>
        /// Even when FormaPago holds a value, it is written only once this flag is true.
        /// </summary>
        [XmlIgnore]
        public bool FormaPagoSpecified;
        [XmlAttribute]
        public string NoCertificado;
        [XmlAttribute]
        public string Certificado;
        [XmlAttribute]
        public string CondicionesDePago;
        /// <summary>
        /// SubTotal and Total have no Specified flag and are always written, as "0" if never set.
        /// </summary>
        [XmlAttribute]
        public decimal SubTotal;
        /// <summary>
        /// Descuento appears only when DescuentoSpecified is true, so a zero discount is either
        /// omitted or written as "0" depending on the flag.
        /// </summary>
        [XmlAttribute]
        public decimal Descuento;
        [XmlIgnore]
        public bool DescuentoSpecified;
        [XmlAttribute]
        public string Moneda;
        [XmlAttribute]
        public decimal TipoCambio;
        [XmlIgnore]
        public bool TipoCambioSpecified;
        [XmlAttribute]
        public decimal Total;
        [XmlAttribute]
        public string TipoDeComprobante;
        [XmlAttribute]
        public string Exportacion;
        [XmlAttribute]
        public string MetodoPago;
        [XmlIgnore]
        public bool MetodoPagoSpecified;
        [XmlAttribute]
        public string LugarExpedicion;
        [XmlAttribute]
        public string Confirmacion;
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.sat.gob.mx/cfd/4")]
    public class ComprobanteCfdiRelacionados
    {
        [XmlElement("CfdiRelacionado")]
        public ComprobanteCfdiRelacionadosCfdiRelacionado[] CfdiRelacionado;
        [XmlAttribute]
        public string TipoRelacion;
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.sat.gob.mx/cfd/4")]
    public class ComprobanteCfdiRelacionadosCfdiRelacionado
    {
        [XmlAttribute]
        public string UUID;
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.sat.gob.mx/cfd/4")]
    public class ComprobanteEmisor
    {
        [XmlAttribute]
        public string Rfc;
        [XmlAttribute]
        public string Nombre;
        [XmlAttribute]
        public string RegimenFiscal;
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.sat.gob.mx/cfd/4")]
    public class ComprobanteReceptor
    {
        [XmlAttribute]
        public string Rfc;
        [XmlAttribute]
        public string Nombre;
        [XmlAttribute]
        public string DomicilioFiscalReceptor;
        [XmlAttribute]
        public string ResidenciaFiscal;
        /// <summary>
        /// ResidenciaFiscal is written only when this flag is true, while NumRegIdTrib, a plain
        /// string, is written whenever it is not null.
        /// </summary>
        [XmlIgnore]
        public bool ResidenciaFiscalSpecified;
        [XmlAttribute]
        public string NumRegIdTrib;
        [XmlAttribute]
        public string RegimenFiscalReceptor;
        [XmlAttribute]
        public string UsoCFDI;
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.sat.gob.mx/cfd/4")]
    public class ComprobanteConcepto
    {
        /// <summary>
        /// Declared first, so each Concepto writes its Impuestos before any InformacionAduanera
        /// elements.
        /// </summary>
        public ComprobanteConceptoImpuestos Impuestos;
        [XmlElement("InformacionAduanera")]
        public ComprobanteConceptoInformacionAduanera[] InformacionAduanera;
        [XmlAttribute]
        public string ClaveProdServ;
        [XmlAttribute]
        public string NoIdentificacion;
        [XmlAttribute]
        public decimal Cantidad;
        [XmlAttribute]
        public string ClaveUnidad;
        [XmlAttribute]
        public string Unidad;
        [XmlAttribute]
        public string Descripcion;
        [XmlAttribute]
        public decimal ValorUnitario;
        /// <summary>
        /// Cantidad, ValorUnitario and Importe are always written, and a value such as 2.500m keeps
        /// its scale and is written as "2.500".
        /// </summary>
        [XmlAttribute]
        public decimal Importe;
        [XmlAttribute]
        public decimal Descuento;
        [XmlIgnore]
        public bool DescuentoSpecified;
        [XmlAttribute]
        public string ObjetoImp;
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.sat.gob.mx/cfd/4")]
    public class ComprobanteConceptoInformacionAduanera
    {
        [XmlAttribute]
        public string NumeroPedimento;
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.sat.gob.mx/cfd/4")]
    public class ComprobanteConceptoImpuestos
    {
        /// <summary>
        /// Within a concepto, Traslados is declared before Retenciones and is written first; at the
        /// comprobante level the order is reversed.
        /// </summary>
        [XmlArrayItem("Traslado", IsNullable = false)]
        public ComprobanteConceptoImpuestosTraslado[] Traslados;
        [XmlArrayItem("Retencion", IsNullable = false)]
        public ComprobanteConceptoImpuestosRetencion[] Retenciones;
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.sat.gob.mx/cfd/4")]
    public class ComprobanteConceptoImpuestosTraslado
    {
        [XmlAttribute]
        public decimal Base;
        [XmlAttribute]
        public string Impuesto;
        [XmlAttribute]
        public string TipoFactor;
        [XmlAttribute]
        public decimal TasaOCuota;
        [XmlIgnore]
        public bool TasaOCuotaSpecified;
        [XmlAttribute]
        public decimal Importe;
        /// <summary>
        /// A traslado's TasaOCuota and Importe appear only when their flags are set, so a traslado
        /// can carry just Base, Impuesto and TipoFactor.
        /// </summary>
        [XmlIgnore]
        public bool ImporteSpecified;
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.sat.gob.mx/cfd/4")]
    public class ComprobanteConceptoImpuestosRetencion
    {
        [XmlAttribute]
        public decimal Base;
        [XmlAttribute]
        public string Impuesto;
        [XmlAttribute]
        public string TipoFactor;
        [XmlAttribute]
        public decimal TasaOCuota;
        [XmlAttribute]
        public decimal Importe;
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.sat.gob.mx/cfd/4")]
    public class ComprobanteImpuestos
    {
        /// <summary>
        /// Declared before Traslados, so the comprobante's Retenciones element comes before its
        /// Traslados element.
        /// </summary>
        [XmlArrayItem("Retencion", IsNullable = false)]
        public ComprobanteImpuestosRetencion[] Retenciones;
        [XmlArrayItem("Traslado", IsNullable = false)]
        public ComprobanteImpuestosTraslado[] Traslados;
        [XmlAttribute]
        public decimal TotalImpuestosRetenidos;
        /// <summary>
        /// Each total is written only when its flag is set, so a comprobante with only traslados
        /// can leave out TotalImpuestosRetenidos.
        /// </summary>
        [XmlIgnore]
        public bool TotalImpuestosRetenidosSpecified;
        [XmlAttribute]
        public decimal TotalImpuestosTrasladados;
        [XmlIgnore]
        public bool TotalImpuestosTrasladadosSpecified;
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.sat.gob.mx/cfd/4")]
    public class ComprobanteImpuestosRetencion
    {
        [XmlAttribute]
        public string Impuesto;
        [XmlAttribute]
        public decimal Importe;
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.sat.gob.mx/cfd/4")]
    public class ComprobanteImpuestosTraslado
    {
        [XmlAttribute]
        public decimal Base;
        [XmlAttribute]
        public string Impuesto;
        [XmlAttribute]
        public string TipoFactor;
        [XmlAttribute]
        public decimal TasaOCuota;
        [XmlIgnore]
        public bool TasaOCuotaSpecified;
        [XmlAttribute]
        public decimal Importe;
        [XmlIgnore]
        public bool ImporteSpecified;
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.sat.gob.mx/cfd/4")]
    public class ComprobanteComplemento
    {
        /// <summary>
        /// XmlAnyElement writes each element as it is, together with the namespace declarations it
        /// carries, directly inside Complemento.
        /// </summary>
        [XmlAnyElement]
        public XmlElement[] Any;
    }
}
