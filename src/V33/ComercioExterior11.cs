/*
 * Models the SAT foreign-trade complement, version 1.1, as plain fields that XmlSerializer writes
 * as attributes and child elements in the ComercioExterior11 namespace. ComercioExterior11 is the
 * root and holds the issuer, owners, receiver, addressees and goods, each with its own address or
 * detail type. Many optional members pair with an ignored bool ending in Specified. XmlSerializer
 * writes such a member only while that flag is true, so code filling these objects must set the
 * flag as well as the value. Strings without a flag are left out when null.
 */
using System.Xml.Serialization;

namespace TimbradoTelmevik.V33
{
    /// <summary>
    /// Catálogo de INCOTERMS del SAT.
    /// </summary>
    [XmlType(Namespace = "http://www.sat.gob.mx/ComercioExterior11")]
    public enum c_INCOTERM
    {
        /// <summary>
        /// XmlSerializer writes and reads each member by its name, so the attribute text is exactly
        /// CFR, FOB and so on. The tests expect an input value outside these names to raise
        /// ArgumentException.
        /// </summary>
        CFR,
        CIF,
        CPT,
        CIP,
        DAF,
        DAP,
        DAT,
        DDP,
        DDU,
        DEQ,
        DES,
        EXW,
        FAS,
        FCA,
        FOB,
    }

    /// <summary>
    /// Complemento de comercio exterior 1.1 del SAT (http://www.sat.gob.mx/ComercioExterior11),
    /// que BusinessCfdi.ProcesaComExt llena.
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = "http://www.sat.gob.mx/ComercioExterior11")]
    [XmlRoot("ComercioExterior", Namespace = "http://www.sat.gob.mx/ComercioExterior11", IsNullable = false)]
    public class ComercioExterior11
    {
        /// <summary>
        /// The tests expect the children in this order: Emisor, every Propietario, Receptor, every
        /// Destinatario and last Mercancias. That matches the order of these fields, so keep it
        /// when adding or moving members.
        /// </summary>
        public ComercioExteriorEmisor11 Emisor;
        /// <summary>
        /// XmlElement on an array writes one Propietario element per entry straight under
        /// ComercioExterior, with no wrapping element. A null array writes nothing.
        /// </summary>
        [XmlElement("Propietario")]
        public ComercioExteriorPropietario[] Propietario;
        public ComercioExteriorReceptor11 Receptor;
        [XmlElement("Destinatario")]
        public ComercioExteriorDestinatario11[] Destinatario;
        /// <summary>
        /// Unlike XmlElement, XmlArrayItem wraps the entries in a Mercancias element that holds one
        /// Mercancia per item.
        /// </summary>
        [XmlArrayItem("Mercancia", IsNullable = false)]
        public ComercioExteriorMercancia[] Mercancias;
        /// <summary>
        /// Initialized so that every serialized complement carries Version 1.1 without the caller
        /// setting it.
        /// </summary>
        [XmlAttribute]
        public string Version = "1.1";
        [XmlAttribute]
        public string MotivoTraslado;
        [XmlIgnore]
        public bool MotivoTrasladoSpecified;
        [XmlAttribute]
        public string TipoOperacion;
        [XmlAttribute]
        public string ClaveDePedimento;
        [XmlIgnore]
        public bool ClaveDePedimentoSpecified;
        /// <summary>
        /// Left at zero with the flag false, the attribute is not written at all.
        /// </summary>
        [XmlAttribute]
        public int CertificadoOrigen;
        [XmlIgnore]
        public bool CertificadoOrigenSpecified;
        [XmlAttribute]
        public string NumCertificadoOrigen;
        [XmlAttribute]
        public string NumeroExportadorConfiable;
        [XmlAttribute]
        public c_INCOTERM Incoterm;
        [XmlIgnore]
        public bool IncotermSpecified;
        [XmlAttribute]
        public int Subdivision;
        [XmlIgnore]
        public bool SubdivisionSpecified;
        [XmlAttribute]
        public string Observaciones;
        /// <summary>
        /// The tests feed 17.2500 and expect 17.2500 back, so the decimal's trailing zeros carry
        /// through to the attribute. The same holds for the decimal amounts on Mercancia.
        /// </summary>
        [XmlAttribute]
        public decimal TipoCambioUSD;
        [XmlIgnore]
        public bool TipoCambioUSDSpecified;
        /// <summary>
        /// Kept as text, unlike the per-line ValorDolares, so it is written exactly as given, and
        /// only while TotalUSDSpecified is true.
        /// </summary>
        [XmlAttribute]
        public string TotalUSD;
        [XmlIgnore]
        public bool TotalUSDSpecified;
    }

    /// <summary>
    /// Issuer part: an optional CURP attribute and a nested Domicilio element.
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = "http://www.sat.gob.mx/ComercioExterior11")]
    public class ComercioExteriorEmisor11
    {
        public ComercioExteriorEmisorDomicilio Domicilio;
        [XmlAttribute]
        public string Curp;
    }

    /// <summary>
    /// Colonia, Localidad and Municipio appear only when their flags are set, even if a value is
    /// present. The other strings appear whenever they are not null.
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = "http://www.sat.gob.mx/ComercioExterior11")]
    public class ComercioExteriorEmisorDomicilio
    {
        [XmlAttribute]
        public string Calle;
        [XmlAttribute]
        public string NumeroExterior;
        [XmlAttribute]
        public string NumeroInterior;
        [XmlAttribute]
        public string Colonia;
        [XmlIgnore]
        public bool ColoniaSpecified;
        [XmlAttribute]
        public string Localidad;
        [XmlIgnore]
        public bool LocalidadSpecified;
        [XmlAttribute]
        public string Referencia;
        [XmlAttribute]
        public string Municipio;
        [XmlIgnore]
        public bool MunicipioSpecified;
        [XmlAttribute]
        public string Estado;
        [XmlAttribute]
        public string Pais;
        [XmlAttribute]
        public string CodigoPostal;
    }

    /// <summary>
    /// One owner entry; the root can hold several, each serialized as its own Propietario element.
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = "http://www.sat.gob.mx/ComercioExterior11")]
    public class ComercioExteriorPropietario
    {
        [XmlAttribute]
        public string NumRegIdTrib;
        [XmlAttribute]
        public string ResidenciaFiscal;
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.sat.gob.mx/ComercioExterior11")]
    public class ComercioExteriorReceptor11
    {
        public ComercioExteriorReceptorDomicilio Domicilio;
        [XmlAttribute]
        public string NumRegIdTrib;
    }

    /// <summary>
    /// No member here has a Specified flag, so each attribute is written exactly when its string is
    /// not null.
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = "http://www.sat.gob.mx/ComercioExterior11")]
    public class ComercioExteriorReceptorDomicilio
    {
        [XmlAttribute]
        public string Calle;
        [XmlAttribute]
        public string NumeroExterior;
        [XmlAttribute]
        public string NumeroInterior;
        [XmlAttribute]
        public string Colonia;
        [XmlAttribute]
        public string Localidad;
        [XmlAttribute]
        public string Referencia;
        [XmlAttribute]
        public string Municipio;
        [XmlAttribute]
        public string Estado;
        [XmlAttribute]
        public string Pais;
        [XmlAttribute]
        public string CodigoPostal;
    }

    /// <summary>
    /// One addressee; several can follow each other, each with its own Domicilio and Nombre.
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = "http://www.sat.gob.mx/ComercioExterior11")]
    public class ComercioExteriorDestinatario11
    {
        public ComercioExteriorDestinatarioDomicilio11 Domicilio;
        [XmlAttribute]
        public string NumRegIdTrib;
        [XmlAttribute]
        public string Nombre;
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.sat.gob.mx/ComercioExterior11")]
    public class ComercioExteriorDestinatarioDomicilio11
    {
        [XmlAttribute]
        public string Calle;
        [XmlAttribute]
        public string NumeroExterior;
        [XmlAttribute]
        public string NumeroInterior;
        [XmlAttribute]
        public string Colonia;
        [XmlAttribute]
        public string Localidad;
        [XmlAttribute]
        public string Referencia;
        [XmlAttribute]
        public string Municipio;
        [XmlAttribute]
        public string Estado;
        [XmlAttribute]
        public string Pais;
        [XmlAttribute]
        public string CodigoPostal;
    }

    /// <summary>
    /// FraccionArancelaria, CantidadAduana, UnidadAduana and ValorUnitarioAduana appear only when
    /// flagged. ValorDolares has no flag and is always written, as zero when unset. A line given
    /// only NoIdentificacion and ValorDolares, as in the tests, has no child elements and no tariff
    /// attribute.
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = "http://www.sat.gob.mx/ComercioExterior11")]
    public class ComercioExteriorMercancia
    {
        /// <summary>
        /// Flattened like Propietario: each entry is a DescripcionesEspecificas element directly
        /// inside Mercancia.
        /// </summary>
        [XmlElement("DescripcionesEspecificas")]
        public ComercioExteriorMercanciaDescripcionesEspecificas[] DescripcionesEspecificas;
        [XmlAttribute]
        public string NoIdentificacion;
        [XmlAttribute]
        public string FraccionArancelaria;
        [XmlIgnore]
        public bool FraccionArancelariaSpecified;
        [XmlAttribute]
        public decimal CantidadAduana;
        [XmlIgnore]
        public bool CantidadAduanaSpecified;
        [XmlAttribute]
        public string UnidadAduana;
        [XmlIgnore]
        public bool UnidadAduanaSpecified;
        [XmlAttribute]
        public decimal ValorUnitarioAduana;
        [XmlIgnore]
        public bool ValorUnitarioAduanaSpecified;
        [XmlAttribute]
        public decimal ValorDolares;
    }

    /// <summary>
    /// Brand, model, submodel and serial number for one specific item. Members left null are not
    /// written.
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = "http://www.sat.gob.mx/ComercioExterior11")]
    public class ComercioExteriorMercanciaDescripcionesEspecificas
    {
        [XmlAttribute]
        public string Marca;
        [XmlAttribute]
        public string Modelo;
        [XmlAttribute]
        public string SubModelo;
        [XmlAttribute]
        public string NumeroSerie;
    }
}
