using System;
using System.Xml.Serialization;

namespace Telmevik.ComplementoPagos
{
    /// <summary>
    /// Complemento de recepción de pagos 1.0 del SAT (http://www.sat.gob.mx/Pagos), que
    /// BusinessCfdi.ProcesaPagos llena.
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = "http://www.sat.gob.mx/Pagos")]
    [XmlRoot(Namespace = "http://www.sat.gob.mx/Pagos", IsNullable = false)]
    public class Pagos
    {
        /// <summary>
        /// There is no wrapper element: each array item is written as its own Pago element, and a
        /// null array writes none.
        /// </summary>
        [XmlElement("Pago")]
        public PagosPago[] Pago;
        /// <summary>
        /// Defaults to "1.0" and is written as long as it is not null.
        /// </summary>
        [XmlAttribute]
        public string Version = "1.0";
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.sat.gob.mx/Pagos")]
    public class PagosPago
    {
        [XmlElement("DoctoRelacionado")]
        public PagosPagoDoctoRelacionado[] DoctoRelacionado;
        /// <summary>
        /// The serializer writes a DateTime attribute in xs:dateTime form.
        /// </summary>
        [XmlAttribute]
        public DateTime FechaPago;
        [XmlAttribute]
        public string FormaDePagoP;
        [XmlAttribute]
        public string MonedaP;
        [XmlAttribute]
        public decimal TipoCambioP;
        [XmlIgnore]
        public bool TipoCambioPSpecified;
        /// <summary>
        /// Monto has no Specified partner, so it is always written, as "0" when it was never set.
        /// </summary>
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
        [XmlAttribute]
        public string TipoCadPago;
        /// <summary>
        /// This flag pairs with a string attribute, so even a non-null TipoCadPago stays out of the
        /// XML until the flag is true.
        /// </summary>
        [XmlIgnore]
        public bool TipoCadPagoSpecified;
        [XmlAttribute]
        public string CertPago;
        [XmlAttribute]
        public string CadPago;
        [XmlAttribute]
        public string SelloPago;
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.sat.gob.mx/Pagos")]
    public class PagosPagoDoctoRelacionado
    {
        [XmlAttribute]
        public string IdDocumento;
        [XmlAttribute]
        public string Serie;
        [XmlAttribute]
        public string Folio;
        [XmlAttribute]
        public string MonedaDR;
        [XmlAttribute]
        public decimal TipoCambioDR;
        [XmlIgnore]
        public bool TipoCambioDRSpecified;
        [XmlAttribute]
        public string MetodoDePagoDR;
        [XmlAttribute]
        public string NumParcialidad;
        /// <summary>
        /// Unlike Monto, the three saldo amounts appear only when their Specified flags are set.
        /// </summary>
        [XmlAttribute]
        public decimal ImpSaldoAnt;
        [XmlIgnore]
        public bool ImpSaldoAntSpecified;
        [XmlAttribute]
        public decimal ImpPagado;
        [XmlIgnore]
        public bool ImpPagadoSpecified;
        [XmlAttribute]
        public decimal ImpSaldoInsoluto;
        [XmlIgnore]
        public bool ImpSaldoInsolutoSpecified;
    }
}
