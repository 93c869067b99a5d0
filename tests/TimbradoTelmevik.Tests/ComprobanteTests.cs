/*
 * Checks the main cfdi:Comprobante that BusinessCfdi builds from bracketed-header text. The tests
 * cover the SAT attribute name each input key ends up under, the order of child elements and how
 * concept and document taxes are grouped. They also cover which zero or empty values are left out
 * and how multi-valued fields are split. Most tests pass partial input and look only at the part
 * they target. The last one also reads state left on the BusinessCfdi instance, through the Xml
 * overload with an out parameter.
 */
using System.Linq;
using System.Xml.Linq;
using TimbradoTelmevik.Proceso;
using Xunit;
using static TimbradoTelmevik.Tests.Txt;

namespace TimbradoTelmevik.Tests
{
    public class ComprobanteTests
    {
        /// <summary>
        /// In this full invoice the input keys differ from the output names. RAZONSOCIAL becomes
        /// Nombre, PRECIO becomes ValorUnitario and the receiver's REGIMENFISCAL and
        /// DOMICILIOFISCAL gain a Receptor suffix. CODIGO or IMPUESTO both become Impuesto. The
        /// figures agree: 300.00 subtotal plus 48.00 transferred minus 4.00 withheld gives 344.00.
        /// </summary>
        [Fact]
        public void FacturaCompletaSeEscribeConNombresDelSat()
        {
            XDocument xml = Xml("""
                [CFD]
                SERIE;B
                FOLIO;77
                FECHA;2026-11-02T09:15:00
                FORMADEPAGO;01
                SUBTOTAL;300.00
                MONEDA;MXN
                TOTAL;344.00
                TIPODECOMPROBANTE;I
                EXPORTACION;01
                METODODEPAGO;PUE
                LUGAREXPEDICION;45050
                [CFDIRELACIONADOS]
                TIPORELACION;07
                TIPORELACIONUUID;11111111-2222-3333-4444-555555555555
                [EMISOR]
                RFC;AAA010101AAA
                NOMBRE;EMISORA
                REGIMENFISCAL;601
                [RECEPTOR]
                RFC;XEXX010101000
                RAZONSOCIAL;CLIENTE EXTRANJERO
                DOMICILIOFISCAL;45050
                RESIDENCIAFISCAL;USA
                NUMREGIDTRIB;123456789
                REGIMENFISCAL;616
                USOCFDI;S01
                [CONCEPTOS]
                CLAVEPRODSERV;01010101
                NOIDENTIFICACION;A1
                CANTIDAD;1
                CLAVEUNIDAD;H87
                UNIDAD;Pieza
                DESCRIPCION;Tornillo
                PRECIO;100.00
                IMPORTE;100.00
                OBJETOIMP;02
                NUMEROPEDIMENTO;21  47  3807  8003832
                [IMPUESTO_DETALLE_TRASLADO]
                BASE;100.00
                CODIGO;002
                TIPOFACTOR;Tasa
                TASAOCUOTA;0.160000
                IMPORTE;16.00
                [CONCEPTOS]
                CLAVEPRODSERV;80101500
                CANTIDAD;1
                CLAVEUNIDAD;E48
                DESCRIPCION;Asesoría
                PRECIO;200.00
                IMPORTE;200.00
                OBJETOIMP;02
                [IMPUESTO_DETALLE_TRASLADO]
                BASE;200.00
                CODIGO;002
                TIPOFACTOR;Tasa
                TASAOCUOTA;0.160000
                IMPORTE;32.00
                [IMPUESTO_DETALLE_RETENIDO]
                BASE;200.00
                IMPUESTO;002
                TIPOFACTOR;Tasa
                TASAOCUOTA;0.020000
                IMPORTE;4.00
                [IMPUESTO_TOTAL_TRASLADADOS]
                BASE;300.00
                CODIGO;002
                TIPOFACTOR;Tasa
                TASAOCUOTA;0.160000
                IMPORTE;48.00
                TOTAL;48.00
                [IMPUESTO_TOTAL_RETENIDOS]
                CODIGO;002
                IMPORTE;4.00
                TOTAL;4.00
                """);

            XElement comprobante = xml.Root;
            Assert.Equal(Cfdi + "Comprobante", comprobante.Name);
            Assert.Equal("4.0", comprobante.Attr("Version"));
            Assert.Equal("B", comprobante.Attr("Serie"));
            Assert.Equal("77", comprobante.Attr("Folio"));
            Assert.Equal("2026-11-02T09:15:00", comprobante.Attr("Fecha"));
            Assert.Equal("01", comprobante.Attr("FormaPago"));
            Assert.Equal("300.00", comprobante.Attr("SubTotal"));
            Assert.Equal("344.00", comprobante.Attr("Total"));
            Assert.Equal("PUE", comprobante.Attr("MetodoPago"));
            Assert.Equal("45050", comprobante.Attr("LugarExpedicion"));
            // With no complement section there is no Complemento child, and the list fixes the
            // order of the five children.
            Assert.Equal(new[] { "CfdiRelacionados", "Emisor", "Receptor", "Conceptos", "Impuestos" },
                comprobante.Elements().Select(e => e.Name.LocalName));

            XElement relacionados = comprobante.Element(Cfdi + "CfdiRelacionados");
            Assert.Equal("07", relacionados.Attr("TipoRelacion"));
            Assert.Equal("11111111-2222-3333-4444-555555555555", relacionados.Element(Cfdi + "CfdiRelacionado").Attr("UUID"));
            Assert.Equal("EMISORA", comprobante.Element(Cfdi + "Emisor").Attr("Nombre"));
            XElement receptor = comprobante.Element(Cfdi + "Receptor");
            Assert.Equal("CLIENTE EXTRANJERO", receptor.Attr("Nombre"));
            Assert.Equal("USA", receptor.Attr("ResidenciaFiscal"));
            Assert.Equal("616", receptor.Attr("RegimenFiscalReceptor"));
            Assert.Equal("45050", receptor.Attr("DomicilioFiscalReceptor"));

            XElement[] conceptos = comprobante.Element(Cfdi + "Conceptos").Elements(Cfdi + "Concepto").ToArray();
            Assert.Equal(2, conceptos.Length);
            Assert.Equal("100.00", conceptos[0].Attr("ValorUnitario"));
            // The doubled spaces in the pedimento number survive unchanged; only commas split it,
            // as a later test shows.
            Assert.Equal("21  47  3807  8003832", conceptos[0].Element(Cfdi + "InformacionAduanera").Attr("NumeroPedimento"));
            Assert.Equal("16.00", conceptos[0].Descendants(Cfdi + "Traslado").Single().Attr("Importe"));
            // The second concept's retention comes from a block keyed IMPUESTO rather than CODIGO.
            // It lands under that concept's own Impuestos, Retenciones and Retencion elements.
            XElement retencion = conceptos[1].Element(Cfdi + "Impuestos").Element(Cfdi + "Retenciones").Element(Cfdi + "Retencion");
            Assert.Equal("002", retencion.Attr("Impuesto"));
            Assert.Equal("0.020000", retencion.Attr("TasaOCuota"));

            // Document totals and the single Traslado with base 300.00 come from the
            // IMPUESTO_TOTAL sections. Here 48.00 equals 16.00 plus 32.00 from the two concepts.
            XElement impuestos = comprobante.Element(Cfdi + "Impuestos");
            Assert.Equal("48.00", impuestos.Attr("TotalImpuestosTrasladados"));
            Assert.Equal("4.00", impuestos.Attr("TotalImpuestosRetenidos"));
            Assert.Equal("300.00", impuestos.Element(Cfdi + "Traslados").Element(Cfdi + "Traslado").Attr("Base"));
            Assert.Equal("4.00", impuestos.Element(Cfdi + "Retenciones").Element(Cfdi + "Retencion").Attr("Importe"));
        }

        /// <summary>
        /// A withheld-totals section placed before the transferred one must survive when the
        /// transferred section follows. Both totals and the withheld Impuesto code remain.
        /// </summary>
        [Fact]
        public void TotalesRetenidosAntesDeTrasladadosConservanAmbos()
        {
            XElement impuestos = Xml("""
                [IMPUESTO_TOTAL_RETENIDOS]
                CODIGO;001
                IMPORTE;10.00
                TOTAL;10.00
                [IMPUESTO_TOTAL_TRASLADADOS]
                BASE;100.00
                CODIGO;002
                TIPOFACTOR;Tasa
                TASAOCUOTA;0.160000
                IMPORTE;16.00
                TOTAL;16.00
                """).Root.Element(Cfdi + "Impuestos");

            Assert.Equal("10.00", impuestos.Attr("TotalImpuestosRetenidos"));
            Assert.Equal("16.00", impuestos.Attr("TotalImpuestosTrasladados"));
            Assert.Equal("001", impuestos.Element(Cfdi + "Retenciones").Element(Cfdi + "Retencion").Attr("Impuesto"));
        }

        /// <summary>
        /// Sections that carry only TOTAL still set the document totals. The first Traslado found
        /// comes from the later full section, so a total-only section adds no empty Traslado ahead
        /// of it.
        /// </summary>
        [Fact]
        public void SeccionesDeTotalesConSoloElTotalNoInterrumpenLasDemas()
        {
            XElement impuestos = Xml("""
                [IMPUESTO_TOTAL_RETENIDOS]
                TOTAL;10.00
                [IMPUESTO_TOTAL_TRASLADADOS]
                TOTAL;16.00
                [IMPUESTO_TOTAL_TRASLADADOS]
                BASE;100.00
                CODIGO;002
                IMPORTE;16.00
                """).Root.Element(Cfdi + "Impuestos");

            Assert.Equal("10.00", impuestos.Attr("TotalImpuestosRetenidos"));
            Assert.Equal("16.00", impuestos.Attr("TotalImpuestosTrasladados"));
            Assert.Equal("002", impuestos.Element(Cfdi + "Traslados").Element(Cfdi + "Traslado").Attr("Impuesto"));
        }

        /// <summary>
        /// Headers with a trailing space are still recognized. A plain string with \n escapes is
        /// used so that the spaces after the brackets are kept.
        /// </summary>
        [Fact]
        public void EncabezadoDeConceptoConEspacioFinalConservaSusCampos()
        {
            XElement concepto = Xml("[CONCEPTOS] \nCLAVEPRODSERV;01010101\nIMPORTE;5.00\n[IMPUESTO_DETALLE_TRASLADO] \nBASE;5.00\nCODIGO;002\n")
                .Root.Element(Cfdi + "Conceptos").Element(Cfdi + "Concepto");

            Assert.Equal("01010101", concepto.Attr("ClaveProdServ"));
            Assert.Equal("5.00", concepto.Descendants(Cfdi + "Traslado").Single().Attr("Base"));
        }

        /// <summary>
        /// Zero amounts are left out both on the comprobante and on a concept, whether written 0.00
        /// or 0. A non-zero discount on another concept is kept as given.
        /// </summary>
        [Fact]
        public void DescuentoOTipoDeCambioEnCeroQuedanFueraDelXml()
        {
            XElement comprobante = Xml("""
                [CFD]
                DESCUENTO;0.00
                TIPODECAMBIO;0
                [CONCEPTOS]
                CLAVEPRODSERV;01010101
                DESCUENTO;0
                [CONCEPTOS]
                CLAVEPRODSERV;01010102
                DESCUENTO;2.50
                """).Root;

            Assert.Null(comprobante.Attribute("Descuento"));
            Assert.Null(comprobante.Attribute("TipoCambio"));
            XElement[] conceptos = comprobante.Descendants(Cfdi + "Concepto").ToArray();
            Assert.Null(conceptos[0].Attribute("Descuento"));
            Assert.Equal("2.50", conceptos[1].Attr("Descuento"));
        }

        /// <summary>
        /// Commas split the pedimento field into one InformacionAduanera per number. Spaces around
        /// each number are trimmed, and the trailing comma adds no empty entry.
        /// </summary>
        [Fact]
        public void NumeroPedimentoSeparadoPorComasDaUnaEntradaPorNumero()
        {
            XElement concepto = Xml("[CONCEPTOS]\nCLAVEPRODSERV;01010101\nNUMEROPEDIMENTO;21 47 3807 8003832, 21 47 3807 8003833,\n")
                .Root.Descendants(Cfdi + "Concepto").Single();

            Assert.Equal(new[] { "21 47 3807 8003832", "21 47 3807 8003833" },
                concepto.Elements(Cfdi + "InformacionAduanera").Select(e => e.Attr("NumeroPedimento")));
        }

        /// <summary>
        /// Each CFDIRELACIONADOS header starts a new group with its own TipoRelacion. Every
        /// TIPORELACIONUUID line adds a CfdiRelacionado to the latest group, giving two in the
        /// first group and one in the second.
        /// </summary>
        [Fact]
        public void DosGruposDeCfdiRelacionados()
        {
            XElement[] grupos = Xml("""
                [CFDIRELACIONADOS]
                TIPORELACION;01
                TIPORELACIONUUID;AAAAAAAA-0000-0000-0000-000000000001
                TIPORELACIONUUID;AAAAAAAA-0000-0000-0000-000000000002
                [CFDIRELACIONADOS]
                TIPORELACION;04
                TIPORELACIONUUID;BBBBBBBB-0000-0000-0000-000000000003
                """).Root.Elements(Cfdi + "CfdiRelacionados").ToArray();

            Assert.Equal(new[] { "01", "04" }, grupos.Select(g => g.Attr("TipoRelacion")));
            Assert.Equal(2, grupos[0].Elements(Cfdi + "CfdiRelacionado").Count());
            Assert.Equal("BBBBBBBB-0000-0000-0000-000000000003", grupos[1].Element(Cfdi + "CfdiRelacionado").Attr("UUID"));
        }

        /// <summary>
        /// The input has two addresses separated by a double semicolon, with spaces around the
        /// first. They come back trimmed, with the empty entry dropped and each address followed by
        /// a semicolon. The same text is stored on Emailenvia and under the emailr key of the
        /// global additional data.
        /// </summary>
        [Fact]
        public void EmailConVariasDireccionesSeGuardaComoDatoGlobal()
        {
            BusinessCfdi business;
            Xml("[RECEPTOR]\nRFC;XAXX010101000\nEMAIL; uno@ejemplo.mx ;;dos@ejemplo.mx\n", out business);

            Assert.Equal("uno@ejemplo.mx;dos@ejemplo.mx;", business.Emailenvia);
            Assert.Contains(business._DatosAdicionales.ListaGlobal, d => d.Key == "emailr" && d.Value == "uno@ejemplo.mx;dos@ejemplo.mx;");
        }
    }
}
