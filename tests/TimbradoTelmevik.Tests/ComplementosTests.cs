/*
 * Checks the complements that BusinessCfdi writes inside cfdi:Complemento from the
 * bracketed-header text format: local taxes, Pagos 1.0 and foreign trade 1.1. Each test turns
 * input text into an XDocument with the Xml helper and reads back attributes by their SAT names.
 * The assertions pin down how input keys map to output attributes, how repeated headers become
 * repeated elements and which empty values are dropped. Two tests go beyond a single complement.
 * One shows that only the complement whose header comes first is kept. The other shows that an
 * Incoterm outside the catalog makes ProcesaComprobante throw.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using TimbradoTelmevik.Proceso;
using Xunit;
using static TimbradoTelmevik.Tests.Txt;

namespace TimbradoTelmevik.Tests
{
    public class ComplementosTests
    {
        /// <summary>
        /// Namespaces of the three complements. Element lookups match on namespace plus local name,
        /// so these must be exact for the lookups to find anything.
        /// </summary>
        static readonly XNamespace Implocal = "http://www.sat.gob.mx/implocal";
        static readonly XNamespace Pago10 = "http://www.sat.gob.mx/Pagos";
        static readonly XNamespace Cce11 = "http://www.sat.gob.mx/ComercioExterior11";

        /// <summary>
        /// Two payment blocks: the first has two related documents, and the second, in USD, has
        /// one. A raw string literal drops its final newline, so callers joining this with other
        /// text add the newline themselves.
        /// </summary>
        const string PagosTxt = """
            [PAGOS]
            FECHAPAGO;2026-11-15T12:00:00
            FORMADEPAGOP;03
            MONEDAP;MXN
            MONTO;1500.00
            NUMOPERACION;OP-1
            [DOCRELACIONADO]
            IDDOCUMENTO;AAAAAAAA-0000-0000-0000-000000000001
            SERIE;A
            FOLIO;10
            MONEDADR;MXN
            METODODEPAGODR;PPD
            NUMPARCIALIDAD;1
            IMPSALDOANT;1000.00
            IMPPAGADO;1000.00
            IMPSALDOINSOLUTO;0.00
            [DOCRELACIONADO]
            IDDOCUMENTO;AAAAAAAA-0000-0000-0000-000000000002
            IMPPAGADO;500.00
            [PAGOS]
            FECHAPAGO;2026-11-20T08:30:00
            FORMADEPAGOP;01
            MONEDAP;USD
            TIPOCAMBIOP;17.50
            MONTO;100.00
            [DOCRELACIONADO]
            IDDOCUMENTO;AAAAAAAA-0000-0000-0000-000000000003
            TIPOCAMBIODR;1
            IMPPAGADO;100.00
            """;

        /// <summary>
        /// Each bracketed header opens a part, and each key carries a prefix for that part. Every
        /// DESTINATARIOCE is followed by its own DESTINATARIODOMICILIO, so each address must attach
        /// to the latest addressee. In MERCANCIADETALLE a second MARCA starts a new description.
        /// The second MERCANCIA has only an identifier and a dollar value.
        /// </summary>
        const string ComercioExteriorTxt = """
            [COMPLEMENTOCOMERCIOEXTERIOR]
            CCE:TIPOOPERACION;2
            CCE:CLAVEDEPEDIMENTO;A1
            CCE:CERTIFICADOORIGEN;0
            CCE:INCOTERM;FOB
            CCE:SUBDIVISION;0
            CCE:TIPOCAMBIOUSD;17.2500
            CCE:TOTALUSD;1000.00
            [EMISORCE]
            CCEEM:CURP;
            [EMISORDOMICILIO]
            CCEEDOM:CALLE;Av. Juárez
            CCEEDOM:NUMEROEXTERIOR;100
            CCEEDOM:COLONIA;0900
            CCEEDOM:MUNICIPIO;039
            CCEEDOM:ESTADO;JAL
            CCEEDOM:PAIS;MEX
            CCEEDOM:CODIGOPOSTAL;44100
            [PROPIETARIOCE]
            CCPROP:NUMREGIDTRIB;987654321
            CCPROP:RESIDENCIAFISCAL;USA
            [RECEPTORCE]
            CCERE:NUMREGIDTRIB;123456789
            [RECEPTORDOMICILIO]
            CCERDOM:CALLE;Main St
            CCERDOM:ESTADO;TX
            CCERDOM:PAIS;USA
            CCERDOM:CODIGOPOSTAL;75001
            [DESTINATARIOCE]
            CCEDES:NUMREGIDTRIB;111
            CCEDES:NOMBRE;Destino Uno
            [DESTINATARIODOMICILIO]
            CCEDDOM:CALLE;First Ave
            CCEDDOM:PAIS;USA
            CCEDDOM:CODIGOPOSTAL;90001
            [DESTINATARIOCE]
            CCEDES:NUMREGIDTRIB;222
            CCEDES:NOMBRE;Destino Dos
            [DESTINATARIODOMICILIO]
            CCEDDOM:CALLE;Second Ave
            CCEDDOM:CODIGOPOSTAL;10001
            [MERCANCIA]
            CCEMER:NO.IDENTIFICACION;M1
            CCEMER:FRACCIONARANCELARIA;8471300100
            CCEMER:CANTIDAD;2
            CCEMER:UNIDAD;06
            CCEMER:V.UNIT;250.00
            CCEMER:V.DOLARES;500.00
            [MERCANCIADETALLE]
            CCEDMER:MARCA;Marca A
            CCEDMER:MODELO;X1
            CCEDMER:MARCA;Marca B
            CCEDMER:NUMERODESERIE;SN-2
            [MERCANCIA]
            CCEMER:NO.IDENTIFICACION;M2
            CCEMER:V.DOLARES;500.00
            """;

        /// <summary>
        /// Returns the Complemento child of the root, or null if none was written; in that case the
        /// test's next chained Element call fails with a null reference.
        /// </summary>
        static XElement Complemento(string txt)
        {
            return Xml(txt).Root.Element(Cfdi + "Complemento");
        }

        /// <summary>
        /// Only a traslado section is given, so no RetencionesLocales may appear. Attribute names
        /// follow SAT spelling, such as TotaldeTraslados.
        /// </summary>
        [Fact]
        public void ImpuestoLocalTrasladadoSoloCreaElComplemento()
        {
            XElement locales = Complemento("""
                [IMPUESTOS_LOCALES]
                TOTALDETRASLADOS;30.00
                [IMPUESTO_LOCAL_TRASLADO]
                IMPLOCTRASLADO;ISH
                TASADETRASLADO;3.00
                IMPORTE;30.00
                """).Element(Implocal + "ImpuestosLocales");

            Assert.Equal("1.0", locales.Attr("version"));
            Assert.Equal("30.00", locales.Attr("TotaldeTraslados"));
            Assert.Empty(locales.Elements(Implocal + "RetencionesLocales"));
            XElement traslado = locales.Element(Implocal + "TrasladosLocales");
            Assert.Equal("ISH", traslado.Attr("ImpLocTrasladado"));
            Assert.Equal("3.00", traslado.Attr("TasadeTraslado"));
            Assert.Equal("30.00", traslado.Attr("Importe"));
        }

        /// <summary>
        /// Each IMPUESTO_LOCAL_RETENIDO header yields its own RetencionesLocales element, in input
        /// order. The second block lacks a rate and still produces an element.
        /// </summary>
        [Fact]
        public void ImpuestosLocalesRetenidosUnoPorEncabezado()
        {
            XElement locales = Complemento("""
                [IMPUESTOS_LOCALES]
                TOTALDERETENCIONES;35.00
                [IMPUESTO_LOCAL_RETENIDO]
                IMPLOCRETENIDO;Cedular
                TASADERETENCION;2.50
                IMPORTE;25.00
                [IMPUESTO_LOCAL_RETENIDO]
                IMPLOCRETENIDO;Obra
                IMPORTE;10.00
                """).Element(Implocal + "ImpuestosLocales");

            Assert.Equal("35.00", locales.Attr("TotaldeRetenciones"));
            Assert.Equal(new[] { "Cedular:25.00", "Obra:10.00" },
                locales.Elements(Implocal + "RetencionesLocales").Select(r => r.Attr("ImpLocRetenido") + ":" + r.Attr("Importe")));
            Assert.Empty(locales.Elements(Implocal + "TrasladosLocales"));
        }

        /// <summary>
        /// Each PAGOS header yields one Pago, and each DOCRELACIONADO attaches to the latest Pago.
        /// A key absent from a block gives no attribute rather than an empty one, for example
        /// TIPOCAMBIOP in the first payment or IMPSALDOANT in the second document.
        /// </summary>
        [Fact]
        public void PagosVersionUnoUnPagoPorBloque()
        {
            XElement pagos = Complemento(PagosTxt).Element(Pago10 + "Pagos");

            Assert.Equal("1.0", pagos.Attr("Version"));
            XElement[] pago = pagos.Elements(Pago10 + "Pago").ToArray();
            Assert.Equal(2, pago.Length);
            Assert.Equal("2026-11-15T12:00:00", pago[0].Attr("FechaPago"));
            Assert.Equal("1500.00", pago[0].Attr("Monto"));
            Assert.Null(pago[0].Attribute("TipoCambioP"));
            Assert.Equal("17.50", pago[1].Attr("TipoCambioP"));
            XElement[] doctos = pago[0].Elements(Pago10 + "DoctoRelacionado").ToArray();
            Assert.Equal(new[] { "AAAAAAAA-0000-0000-0000-000000000001", "AAAAAAAA-0000-0000-0000-000000000002" }, doctos.Select(d => d.Attr("IdDocumento")));
            Assert.Equal("PPD", doctos[0].Attr("MetodoDePagoDR"));
            Assert.Equal("0.00", doctos[0].Attr("ImpSaldoInsoluto"));
            Assert.Null(doctos[1].Attribute("ImpSaldoAnt"));
            Assert.Equal("1", pago[1].Element(Pago10 + "DoctoRelacionado").Attr("TipoCambioDR"));
        }

        /// <summary>
        /// Checks the order of the children and that each address lands under the part whose header
        /// precedes it. It also checks that Colonia keeps its leading zero, because that value
        /// stays text.
        /// </summary>
        [Fact]
        public void ComercioExteriorConDomiciliosPropietarioDestinatariosYMercancias()
        {
            XElement cce = Complemento(ComercioExteriorTxt).Element(Cce11 + "ComercioExterior");

            Assert.Equal("1.1", cce.Attr("Version"));
            Assert.Equal("FOB", cce.Attr("Incoterm"));
            Assert.Equal("A1", cce.Attr("ClaveDePedimento"));
            Assert.Equal("17.2500", cce.Attr("TipoCambioUSD"));
            Assert.Equal("1000.00", cce.Attr("TotalUSD"));
            Assert.Equal(new[] { "Emisor", "Propietario", "Receptor", "Destinatario", "Destinatario", "Mercancias" },
                cce.Elements().Select(e => e.Name.LocalName));

            XElement emisorDomicilio = cce.Element(Cce11 + "Emisor").Element(Cce11 + "Domicilio");
            Assert.Equal("Av. Juárez", emisorDomicilio.Attr("Calle"));
            Assert.Equal("0900", emisorDomicilio.Attr("Colonia"));
            Assert.Equal("44100", emisorDomicilio.Attr("CodigoPostal"));
            Assert.Equal("USA", cce.Element(Cce11 + "Propietario").Attr("ResidenciaFiscal"));
            Assert.Equal("123456789", cce.Element(Cce11 + "Receptor").Attr("NumRegIdTrib"));
            Assert.Equal("Main St", cce.Element(Cce11 + "Receptor").Element(Cce11 + "Domicilio").Attr("Calle"));

            XElement[] destinatarios = cce.Elements(Cce11 + "Destinatario").ToArray();
            Assert.Equal(new[] { "Destino Uno", "Destino Dos" }, destinatarios.Select(d => d.Attr("Nombre")));
            Assert.Equal(new[] { "First Ave", "Second Ave" }, destinatarios.Select(d => d.Element(Cce11 + "Domicilio").Attr("Calle")));

            XElement[] mercancias = cce.Element(Cce11 + "Mercancias").Elements(Cce11 + "Mercancia").ToArray();
            Assert.Equal(new[] { "M1", "M2" }, mercancias.Select(m => m.Attr("NoIdentificacion")));
            Assert.Equal("8471300100", mercancias[0].Attr("FraccionArancelaria"));
            Assert.Equal("250.00", mercancias[0].Attr("ValorUnitarioAduana"));
            // The first description has no serial number and the second no model, so joining the
            // three attributes shows exactly which fields each MARCA-led group received.
            Assert.Equal(new[] { "Marca A/X1/", "Marca B//SN-2" },
                mercancias[0].Elements(Cce11 + "DescripcionesEspecificas").Select(d => d.Attr("Marca") + "/" + d.Attr("Modelo") + "/" + d.Attr("NumeroSerie")));
            // The second goods line set no flagged field and no details, so it has no children and
            // no FraccionArancelaria.
            Assert.Empty(mercancias[1].Elements());
            Assert.Null(mercancias[1].Attribute("FraccionArancelaria"));
        }

        /// <summary>
        /// A DOCRELACIONADO whose only key is empty produces no DoctoRelacionado, whether that key
        /// is IDDOCUMENTO or IMPPAGADO. Of the three blocks, only the one with a value survives.
        /// </summary>
        [Fact]
        public void PagosVersionUnoOmiteDocumentosRelacionadosSinValores()
        {
            XElement pago = Complemento("""
                [PAGOS]
                MONTO;100.00
                [DOCRELACIONADO]
                IDDOCUMENTO;
                [DOCRELACIONADO]
                IDDOCUMENTO;AAAAAAAA-0000-0000-0000-000000000004
                [DOCRELACIONADO]
                IMPPAGADO;
                """).Element(Pago10 + "Pagos").Element(Pago10 + "Pago");

            Assert.Equal(new[] { "AAAAAAAA-0000-0000-0000-000000000004" }, pago.Elements(Pago10 + "DoctoRelacionado").Select(d => d.Attr("IdDocumento")));
        }

        /// <summary>
        /// Appending a DATOSADICIONALES section with a client number must not drop or replace the
        /// receiver's address. The leading newline is needed because the raw literal ends without
        /// one.
        /// </summary>
        [Fact]
        public void ComercioExteriorConNumeroDeClienteConservaElDomicilioDelReceptor()
        {
            XElement receptor = Complemento(ComercioExteriorTxt + "\n[DATOSADICIONALES]\nADIREC:NoCliente;C-1")
                .Element(Cce11 + "ComercioExterior").Element(Cce11 + "Receptor");

            Assert.Equal("Main St", receptor.Element(Cce11 + "Domicilio").Attr("Calle"));
        }

        /// <summary>
        /// With both Pagos and foreign-trade text in one input, Complemento ends up with exactly
        /// one child, named after whichever header came first.
        /// </summary>
        [Theory]
        [InlineData(true, "Pagos")]
        [InlineData(false, "ComercioExterior")]
        public void GanaElComplementoCuyoEncabezadoVienePrimero(bool pagosPrimero, string esperado)
        {
            string txt = pagosPrimero ? PagosTxt + "\n" + ComercioExteriorTxt : ComercioExteriorTxt + "\n" + PagosTxt;

            Assert.Equal(new[] { esperado }, Complemento(txt).Elements().Select(e => e.Name.LocalName));
        }

        /// <summary>
        /// ProcesaComprobante is called directly on Lineas rather than through Xml. Assert.Throws
        /// accepts only ArgumentException itself, not a derived exception type.
        /// </summary>
        [Fact]
        public void IncotermFueraDelCatalogoEsUnError()
        {
            string txt = ComercioExteriorTxt.Replace("CCE:INCOTERM;FOB", "CCE:INCOTERM;XYZ");

            Assert.Throws<ArgumentException>(() => new BusinessCfdi().ProcesaComprobante(Lineas(txt)));
        }
    }
}
