/*
 * Reaches two private instance methods of Timbrado through reflection. One test checks that the
 * genera addenda output escapes XML-special characters in its pipe-separated input. The other
 * checks that generaCO reads the XSLT file beside the assembly again after a failed attempt, using
 * the same instance.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Xunit;

namespace TimbradoTelmevik.Tests
{
    /// <summary>
    /// The addenda and the original chain are private to Timbrado, so they are called by name.
    /// </summary>
    public class TimbradoTests
    {
        /// <summary>
        /// GetMethod returns null for an unknown name, which makes Invoke fail. Exceptions thrown
        /// inside the method arrive wrapped in TargetInvocationException.
        /// </summary>
        static object Privado(Timbrado timbrado, string metodo, params object[] argumentos)
        {
            return typeof(Timbrado).GetMethod(metodo, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(timbrado, argumentos);
        }

        [Fact]
        public void AddendaDetallistaEscapaLosValores()
        {
            XNamespace detallista = "http://www.sat.gob.mx/detallista";
            // The "&" in the first string and the angle brackets in the second must come back
            // unchanged after parsing, which proves they were escaped.
            string addenda = (string)Privado(new Timbrado(), "genera", "ENT|100|OC&1", "G1|1|B|Tornillos <M8>|2|10|9");
            // The fragment uses the detallista prefix without declaring it. This wrapper declares
            // it so XElement.Parse accepts the fragment.
            XElement xml = XElement.Parse("<a xmlns:detallista=\"" + detallista + "\">" + addenda + "</a>");

            Assert.Equal("OC&1", xml.Descendants(detallista + "referenceIdentification").First().Value);
            Assert.Equal("Tornillos <M8>", xml.Descendants(detallista + "longText").Single().Value);
        }

        [Fact]
        public void CadenaOriginalCargaDeNuevoLaHojaQueNoCompilo()
        {
            string ruta = Path.GetDirectoryName(typeof(Timbrado).Assembly.Location) + "\\cadenaoriginal_3_2.xslt";
            Timbrado timbrado = new Timbrado();
            try
            {
                File.WriteAllText(ruta, "no es una hoja de estilos");
                // ThrowsAny is used because the failure arrives wrapped by reflection, and
                // Assert.Throws would need the exact type.
                Assert.ThrowsAny<Exception>(() => Privado(timbrado, "generaCO", "<Comprobante Folio=\"7\"/>"));
                File.WriteAllText(ruta, "<xsl:stylesheet version=\"1.0\" xmlns:xsl=\"http://www.w3.org/1999/XSL/Transform\"><xsl:output method=\"text\"/>"
                    + "<xsl:template match=\"/\">||<xsl:value-of select=\"Comprobante/@Folio\"/>||</xsl:template></xsl:stylesheet>");
                // The same instance must now succeed with the rewritten sheet, so the failed load
                // above cannot have been kept.
                Assert.Equal("||7||", Privado(timbrado, "generaCO", "<Comprobante Folio=\"7\"/>"));
            }
            finally
            {
                // The sheet is deleted in finally so a failing assertion does not leave it for
                // later runs.
                File.Delete(ruta);
            }
        }
    }
}
