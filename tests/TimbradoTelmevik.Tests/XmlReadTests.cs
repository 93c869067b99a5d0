/*
 * Checks that XmlRead.extraeCambios merges the named node into the base document it was built
 * with. The base attributes are kept, and children the base has but the changes lack are carried
 * into the result.
 */
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace TimbradoTelmevik.Tests
{
    public class XmlReadTests
    {
        [Fact]
        public void ExtraeCambiosImportaCadaHijoQueFaltaEnLaBase()
        {
            // The base has Rfc "A" and two Regimen children, while the changes have Rfc "B" and
            // none. The result must keep "A" and both regimes, in order.
            string xml = new XmlRead("<Comprobante><Emisor Rfc=\"A\"><Regimen Clave=\"601\"/><Regimen Clave=\"612\"/></Emisor></Comprobante>")
                .extraeCambios("<Comprobante><Emisor Rfc=\"B\"/></Comprobante>", "Emisor");
            XElement emisor = XElement.Parse(xml).Element("Emisor");

            Assert.Equal("A", emisor.Attr("Rfc"));
            Assert.Equal(new[] { "601", "612" }, emisor.Elements("Regimen").Select(r => r.Attr("Clave")));
        }
    }
}
