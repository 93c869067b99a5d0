/*
 * Checks how BusinessCfdi fills _DatosAdicionales. ListaGlobal holds invoice-wide key=value pairs.
 * ListaConceptos holds one list per concept. The first test goes through the full
 * ProcesaComprobante path. The second calls ParseTexto and then Genera_DatosExtra directly.
 */
using System.Collections.Generic;
using System.Linq;
using TimbradoTelmevik.Proceso;
using Xunit;
using static TimbradoTelmevik.Tests.Txt;

namespace TimbradoTelmevik.Tests
{
    public class DatosAdicionalesTests
    {
        /// <summary>
        /// Turns each pair into "key=value" so a whole list compares as one ordered sequence in a
        /// single assertion.
        /// </summary>
        static IEnumerable<string> Pares(List<KeyValuePair<string, string>> lista)
        {
            return lista.Select(p => p.Key + "=" + p.Value);
        }

        [Fact]
        public void DatosGlobalesYPorConceptoAlineadosConLosConceptos()
        {
            BusinessCfdi business;
            Xml("""
                [RECEPTOR]
                EMAIL;cliente@ejemplo.mx
                [CONCEPTOS]
                CLAVEPRODSERV;01010101
                OBSERVACIONESCONCEP;Frágil
                [CONCEPTOS]
                CLAVEPRODSERV;01010102
                [CONCEPTOS]
                CLAVEPRODSERV;01010103
                LOTE;L-7
                [DATOSADICIONALES]
                ORDENCOMPRA;OC-1
                FECHADOCUMENTOR;UUID-1
                FECHADOCUMENTOR;UUID-2
                """, out business);

            // Expected global order is receptor email, then ORDENCOMPRA, then both FECHADOCUMENTOR
            // values merged into one uuidsrelacionados entry. Each value there is preceded by the
            // same fixed marker, all joined by pipes.
            Assert.Equal(new[] { "emailr=cliente@ejemplo.mx;", "ordencompra=OC-1", "uuidsrelacionados=PAGODA|UUID-1|PAGODA|UUID-2" },
                Pares(business._DatosAdicionales.ListaGlobal));
            List<List<KeyValuePair<string, string>>> conceptos = business._DatosAdicionales.ListaConceptos;
            Assert.Equal(business.comprobante.Conceptos.Length, conceptos.Count);
            Assert.Contains("ObConcepto=Frágil", Pares(conceptos[0]));
            // The second concept has no extra fields but still gets an empty list. This keeps
            // ListaConceptos index-aligned with comprobante.Conceptos, as the count check above
            // requires.
            Assert.Empty(conceptos[1]);
            Assert.Equal(new[] { "lote=L-7" }, Pares(conceptos[2]));
        }

        [Fact]
        public void GeneraDatosExtraDeDatosAddProducto()
        {
            BusinessCfdi business = new BusinessCfdi();
            // In DATOSADDPRODUCTO each CLAVEPRODSERV opens a new concept list, and the product
            // keys after it go to that concept in lowercase. ALMACEN is expected in the global
            // list instead, even though it follows the second concept.
            business.ParseTexto(Lineas("""
                [DATOSADDPRODUCTO]
                CLAVEPRODSERV;01010101
                CANTIDAD;3
                PIEZAS;12
                UNIDAD;Caja
                CLAVEPRODSERV;01010102
                KILOS;4.5
                UNIDAD;Saco
                ALMACEN;Norte
                """));
            // ParseTexto only reads the lines. The lists asserted below exist only after this
            // call.
            business.Genera_DatosExtra();

            List<List<KeyValuePair<string, string>>> conceptos = business._DatosAdicionales.ListaConceptos;
            Assert.Equal(new[] { "claveprodserv=01010101", "cantidad=3", "piezas=12", "unidad=Caja" }, Pares(conceptos[0]));
            Assert.Equal(new[] { "claveprodserv=01010102", "kilos=4.5", "unidad=Saco" }, Pares(conceptos[1]));
            Assert.Equal(new[] { "almacen=Norte" }, Pares(business._DatosAdicionales.ListaGlobal));
        }
    }
}
