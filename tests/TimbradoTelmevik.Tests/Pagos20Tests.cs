/*
 * Runs a payment-type TXT through the shared Txt helper and checks the Pagos 2.0 complement it
 * produces. The test covers totals, two Pago nodes, their related documents with per-document
 * taxes, and per-payment taxes. Section order in the TXT decides nesting. DOCRELACIONADO attaches
 * to the latest PAGO, TRASLADODR/RETENCIONDR to the latest DOCRELACIONADO, and
 * TRASLADOP/RETENCIONP back to the current PAGO. Most assertions check that empty or missing input
 * gives no attribute or element, and that child elements come out in a fixed order.
 */
using System.Linq;
using System.Xml.Linq;
using Xunit;
using static TimbradoTelmevik.Tests.Txt;

namespace TimbradoTelmevik.Tests
{
    public class Pagos20Tests
    {
        /// <summary>
        /// Namespace for every Pagos 2.0 element queried below. Lookups without it return null.
        /// </summary>
        static readonly XNamespace Pago20 = "http://www.sat.gob.mx/Pagos20";

        [Fact]
        public void PagosVersionDosConDocumentosEImpuestos()
        {
            XElement pagos = Xml("""
                [CFD]
                TIPODECOMPROBANTE;P
                [PAGOS]
                VERSION;2.0
                [TOTALES]
                TOTALTRASLADOSBASEIVA16;1000.00
                TOTALTRASLADOSIMPUESTOIVA16;160.00
                TOTALRETENCIONESIVA;
                MONTOTOTALPAGOS;1450.00
                [PAGO]
                FECHAPAGO;2026-11-15T12:00:00
                FORMADEPAGOP;03
                MONEDAP;MXN
                MONTO;1160.00
                numoperacion;OP-9
                [DOCRELACIONADO]
                IDDOCUMENTO;AAAAAAAA-0000-0000-0000-000000000001
                SERIE;A
                FOLIO;10
                MONEDADR;MXN
                EQUIVALENCIADR;1
                NUMPARCIALIDAD;1
                IMPSALDOANT;580.00
                IMPPAGADO;580.00
                IMPSALDOINSOLUTO;0.00
                OBJETOIMPDR;02
                [TRASLADODR]
                BASEDR;500.00
                IMPUESTODR;002
                TIPOFACTORDR;Tasa
                TASAOCUOTADR;0.160000
                IMPORTEDR;80.00
                [RETENCIONDR]
                BASEDR;500.00
                IMPUESTODR;001
                TIPOFACTORDR;Tasa
                TASAOCUOTADR;0.100000
                IMPORTEDR;50.00
                [DOCRELACIONADO]
                IDDOCUMENTO;AAAAAAAA-0000-0000-0000-000000000002
                IMPPAGADO;580.00
                OBJETOIMPDR;02
                [TRASLADODR]
                BASEDR;500.00
                IMPUESTODR;002
                TIPOFACTORDR;Exento
                [TRASLADOP]
                BASEP;1000.00
                IMPUESTOP;002
                TIPOFACTORP;Tasa
                TASAOCUOTAP;0.160000
                IMPORTEP;160.00
                [RETENCIONP]
                IMPUESTOP;001
                IMPORTEP;50.00
                [PAGO]
                FECHAPAGO;2026-11-20T08:30:00
                FORMADEPAGOP;01
                MONEDAP;USD
                TIPOCAMBIOP;17.50
                MONTO;290.00
                [DOCRELACIONADO]
                IDDOCUMENTO;AAAAAAAA-0000-0000-0000-000000000003
                IMPPAGADO;290.00
                OBJETOIMPDR;01
                """).Root.Element(Cfdi + "Complemento").Element(Pago20 + "Pagos");

            Assert.Equal("2.0", pagos.Attr("Version"));
            XElement totales = pagos.Element(Pago20 + "Totales");
            Assert.Equal("1450.00", totales.Attr("MontoTotalPagos"));
            Assert.Equal("160.00", totales.Attr("TotalTrasladosImpuestoIVA16"));
            // TOTALRETENCIONESIVA is present but empty in the TXT. An empty value must produce no
            // attribute, not an empty one.
            Assert.Null(totales.Attribute("TotalRetencionesIVA"));

            XElement[] pago = pagos.Elements(Pago20 + "Pago").ToArray();
            Assert.Equal(2, pago.Length);
            Assert.Equal("2026-11-15T12:00:00", pago[0].Attr("FechaPago"));
            // The TXT key is lowercase "numoperacion", yet it still maps to NumOperacion, so key
            // matching must ignore case.
            Assert.Equal("OP-9", pago[0].Attr("NumOperacion"));
            // Only the second payment supplies TIPOCAMBIOP, so the first must have no such
            // attribute.
            Assert.Null(pago[0].Attribute("TipoCambioP"));
            Assert.Equal("17.50", pago[1].Attr("TipoCambioP"));
            // Both DoctoRelacionado nodes must come before ImpuestosP, even though TRASLADOP and
            // RETENCIONP appear after the documents in the TXT.
            Assert.Equal(new[] { "DoctoRelacionado", "DoctoRelacionado", "ImpuestosP" }, pago[0].Elements().Select(e => e.Name.LocalName));

            XElement[] doctos = pago[0].Elements(Pago20 + "DoctoRelacionado").ToArray();
            Assert.Equal("1", doctos[0].Attr("EquivalenciaDR"));
            Assert.Equal("0.00", doctos[0].Attr("ImpSaldoInsoluto"));
            XElement impuestosDR = doctos[0].Element(Pago20 + "ImpuestosDR");
            // RetencionesDR must precede TrasladosDR, although the TXT lists the transfer first.
            Assert.Equal(new[] { "RetencionesDR", "TrasladosDR" }, impuestosDR.Elements().Select(e => e.Name.LocalName));
            Assert.Equal("50.00", impuestosDR.Element(Pago20 + "RetencionesDR").Element(Pago20 + "RetencionDR").Attr("ImporteDR"));
            Assert.Equal("80.00", impuestosDR.Element(Pago20 + "TrasladosDR").Element(Pago20 + "TrasladoDR").Attr("ImporteDR"));
            // The second document's only transfer is Exento with no rate or amount given. It must
            // emit neither ImporteDR nor TasaOCuotaDR.
            XElement exento = doctos[1].Descendants(Pago20 + "TrasladoDR").Single();
            Assert.Equal("Exento", exento.Attr("TipoFactorDR"));
            Assert.Null(exento.Attribute("ImporteDR"));
            Assert.Null(exento.Attribute("TasaOCuotaDR"));

            XElement impuestosP = pago[0].Element(Pago20 + "ImpuestosP");
            Assert.Equal("50.00", impuestosP.Element(Pago20 + "RetencionesP").Element(Pago20 + "RetencionP").Attr("ImporteP"));
            XElement trasladoP = impuestosP.Element(Pago20 + "TrasladosP").Element(Pago20 + "TrasladoP");
            Assert.Equal("1000.00", trasladoP.Attr("BaseP"));
            Assert.Equal("0.160000", trasladoP.Attr("TasaOCuotaP"));
            // The second payment has no TRASLADOP or RETENCIONP section, so no empty ImpuestosP is
            // written.
            Assert.Null(pago[1].Element(Pago20 + "ImpuestosP"));
        }
    }
}
