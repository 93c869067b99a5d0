using System;
using System.Xml.Serialization;

namespace Telmevik.ComplementoPagos20
{
    /// <summary>
    /// Complemento para recepción de pagos 2.0 del SAT (http://www.sat.gob.mx/Pagos20), que
    /// ProcesoPagos.GeneraPagos llena.
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = "http://www.sat.gob.mx/Pagos20")]
    [XmlRoot(Namespace = "http://www.sat.gob.mx/Pagos20", IsNullable = false)]
    public class Pagos
    {
        /// <summary>
        /// A null Totales writes no Totales element, and ProcesoPagos.GeneraPagos creates it only
        /// when a [TOTALES] header appears.
        /// </summary>
        public PagosTotales Totales;
        /// <summary>
        /// Declared after Totales, so the Pago elements follow it; each array item becomes its own
        /// Pago element with no wrapper.
        /// </summary>
        [XmlElement("Pago")]
        public PagosPago[] Pago;
        /// <summary>
        /// Defaults to "2.0", and GeneraPagos never assigns it.
        /// </summary>
        [XmlAttribute]
        public string Version = "2.0";
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.sat.gob.mx/Pagos20")]
    public class PagosTotales
    {
        [XmlAttribute]
        public decimal TotalRetencionesIVA;
        /// <summary>
        /// ProcesoPagos.LlenaTotales sets each total below together with its flag, so totals
        /// missing from the input stay out of the XML.
        /// </summary>
        [XmlIgnore]
        public bool TotalRetencionesIVASpecified;
        [XmlAttribute]
        public decimal TotalRetencionesISR;
        [XmlIgnore]
        public bool TotalRetencionesISRSpecified;
        [XmlAttribute]
        public decimal TotalRetencionesIEPS;
        [XmlIgnore]
        public bool TotalRetencionesIEPSSpecified;
        [XmlAttribute]
        public decimal TotalTrasladosBaseIVA16;
        [XmlIgnore]
        public bool TotalTrasladosBaseIVA16Specified;
        [XmlAttribute]
        public decimal TotalTrasladosImpuestoIVA16;
        [XmlIgnore]
        public bool TotalTrasladosImpuestoIVA16Specified;
        [XmlAttribute]
        public decimal TotalTrasladosBaseIVA8;
        [XmlIgnore]
        public bool TotalTrasladosBaseIVA8Specified;
        [XmlAttribute]
        public decimal TotalTrasladosImpuestoIVA8;
        [XmlIgnore]
        public bool TotalTrasladosImpuestoIVA8Specified;
        [XmlAttribute]
        public decimal TotalTrasladosBaseIVA0;
        [XmlIgnore]
        public bool TotalTrasladosBaseIVA0Specified;
        [XmlAttribute]
        public decimal TotalTrasladosImpuestoIVA0;
        [XmlIgnore]
        public bool TotalTrasladosImpuestoIVA0Specified;
        [XmlAttribute]
        public decimal TotalTrasladosBaseIVAExento;
        [XmlIgnore]
        public bool TotalTrasladosBaseIVAExentoSpecified;
        /// <summary>
        /// This field has no Specified partner, so it is written whenever Totales exists, as "0" if
        /// the input never gave it.
        /// </summary>
        [XmlAttribute]
        public decimal MontoTotalPagos;
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.sat.gob.mx/Pagos20")]
    public class PagosPago
    {
        [XmlElement("DoctoRelacionado")]
        public PagosPagoDoctoRelacionado[] DoctoRelacionado;
        /// <summary>
        /// Declared after DoctoRelacionado, so ImpuestosP follows the documents inside each Pago.
        /// </summary>
        public PagosPagoImpuestosP ImpuestosP;
        [XmlAttribute]
        public DateTime FechaPago;
        [XmlAttribute]
        public string FormaDePagoP;
        [XmlAttribute]
        public string MonedaP;
        /// <summary>
        /// Written only when TipoCambioPSpecified is true, and GeneraPagos sets that flag together
        /// with the value.
        /// </summary>
        [XmlAttribute]
        public decimal TipoCambioP;
        [XmlIgnore]
        public bool TipoCambioPSpecified;
        [XmlAttribute]
        public decimal Monto;
        [XmlAttribute]
        public string NumOperacion;
        [XmlAttribute]
        public string RfcEmisorCtaOrd;
        [XmlAttribute]
        public string NomBancoOrdExt;
        [XmlAttribute]
        public string CtaOrdenante;
        [XmlAttribute]
        public string RfcEmisorCtaBen;
        [XmlAttribute]
        public string CtaBeneficiario;
        /// <summary>
        /// Unlike pagos 1.0, TipoCadPago has no Specified flag here and is left out only while it
        /// is null.
        /// </summary>
        [XmlAttribute]
        public string TipoCadPago;
        [XmlAttribute]
        public string CertPago;
        [XmlAttribute]
        public string CadPago;
        [XmlAttribute]
        public string SelloPago;
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.sat.gob.mx/Pagos20")]
    public class PagosPagoDoctoRelacionado
    {
        /// <summary>
        /// Declared first, so ImpuestosDR is the first child of DoctoRelacionado.
        /// </summary>
        public PagosPagoDoctoRelacionadoImpuestosDR ImpuestosDR;
        [XmlAttribute]
        public string IdDocumento;
        [XmlAttribute]
        public string Serie;
        [XmlAttribute]
        public string Folio;
        [XmlAttribute]
        public string MonedaDR;
        [XmlAttribute]
        public decimal EquivalenciaDR;
        [XmlIgnore]
        public bool EquivalenciaDRSpecified;
        [XmlAttribute]
        public string NumParcialidad;
        /// <summary>
        /// ImpSaldoAnt, ImpPagado and ImpSaldoInsoluto have no Specified flag and are always
        /// written. A decimal parsed from "150.00" keeps its scale and is written as "150.00".
        /// </summary>
        [XmlAttribute]
        public decimal ImpSaldoAnt;
        [XmlAttribute]
        public decimal ImpPagado;
        [XmlAttribute]
        public decimal ImpSaldoInsoluto;
        [XmlAttribute]
        public string ObjetoImpDR;
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.sat.gob.mx/Pagos20")]
    public class PagosPagoDoctoRelacionadoImpuestosDR
    {
        /// <summary>
        /// XmlArrayItem wraps the items: RetencionesDR is written as a container holding one
        /// RetencionDR per item, and a null array writes no container. RetencionesDR comes before
        /// TrasladosDR.
        /// </summary>
        [XmlArrayItem("RetencionDR", IsNullable = false)]
        public PagosPagoDoctoRelacionadoImpuestosDRRetencionDR[] RetencionesDR;
        [XmlArrayItem("TrasladoDR", IsNullable = false)]
        public PagosPagoDoctoRelacionadoImpuestosDRTrasladoDR[] TrasladosDR;
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.sat.gob.mx/Pagos20")]
    public class PagosPagoDoctoRelacionadoImpuestosDRRetencionDR
    {
        [XmlAttribute]
        public decimal BaseDR;
        [XmlAttribute]
        public string ImpuestoDR;
        [XmlAttribute]
        public string TipoFactorDR;
        /// <summary>
        /// With no Specified flag, TasaOCuotaDR is written as "0" when it was not set.
        /// </summary>
        [XmlAttribute]
        public decimal TasaOCuotaDR;
        [XmlAttribute]
        public decimal ImporteDR;
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.sat.gob.mx/Pagos20")]
    public class PagosPagoDoctoRelacionadoImpuestosDRTrasladoDR
    {
        [XmlAttribute]
        public decimal BaseDR;
        [XmlAttribute]
        public string ImpuestoDR;
        [XmlAttribute]
        public string TipoFactorDR;
        [XmlAttribute]
        public decimal TasaOCuotaDR;
        /// <summary>
        /// This flag is set only when a tasaocuotadr line is read, so a traslado without that line
        /// omits TasaOCuotaDR; ImporteDR works the same way.
        /// </summary>
        [XmlIgnore]
        public bool TasaOCuotaDRSpecified;
        [XmlAttribute]
        public decimal ImporteDR;
        [XmlIgnore]
        public bool ImporteDRSpecified;
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.sat.gob.mx/Pagos20")]
    public class PagosPagoImpuestosP
    {
        /// <summary>
        /// Wrapped the same way as ImpuestosDR: RetencionesP holds the RetencionP items and comes
        /// before TrasladosP.
        /// </summary>
        [XmlArrayItem("RetencionP", IsNullable = false)]
        public PagosPagoImpuestosPRetencionP[] RetencionesP;
        [XmlArrayItem("TrasladoP", IsNullable = false)]
        public PagosPagoImpuestosPTrasladoP[] TrasladosP;
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.sat.gob.mx/Pagos20")]
    public class PagosPagoImpuestosPRetencionP
    {
        [XmlAttribute]
        public string ImpuestoP;
        [XmlAttribute]
        public decimal ImporteP;
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.sat.gob.mx/Pagos20")]
    public class PagosPagoImpuestosPTrasladoP
    {
        [XmlAttribute]
        public decimal BaseP;
        [XmlAttribute]
        public string ImpuestoP;
        [XmlAttribute]
        public string TipoFactorP;
        [XmlAttribute]
        public decimal TasaOCuotaP;
        /// <summary>
        /// TasaOCuotaP and ImporteP appear only after GeneraPagos reads them and sets these flags.
        /// </summary>
        [XmlIgnore]
        public bool TasaOCuotaPSpecified;
        [XmlAttribute]
        public decimal ImporteP;
        [XmlIgnore]
        public bool ImportePSpecified;
    }
}
