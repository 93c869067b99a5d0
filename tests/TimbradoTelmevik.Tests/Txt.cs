/*
 * Shared helpers for the tests. They split TXT text into lines, run it through ProcesaComprobante
 * and Program.ObtenXml, and parse the result as XML. Attr gives null-tolerant access to attribute
 * values.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using TimbradoTelmevik.Ejemplo;
using TimbradoTelmevik.Proceso;

namespace TimbradoTelmevik.Tests
{
    /// <summary>
    /// Runs a TXT through BusinessCfdi.ProcesaComprobante and writes it as the example does.
    /// </summary>
    static class Txt
    {
        public static readonly XNamespace Cfdi = "http://www.sat.gob.mx/cfd/4";

        public static List<string> Lineas(string txt)
        {
            // Splits on LF and trims a trailing CR, so raw strings with either line ending give
            // the same lines.
            return txt.Split('\n').Select(l => l.TrimEnd('\r')).ToList();
        }

        public static XDocument Xml(string txt, out BusinessCfdi business)
        {
            business = new BusinessCfdi();
            return XDocument.Parse(Program.ObtenXml(business.ProcesaComprobante(Lineas(txt))));
        }

        public static XDocument Xml(string txt)
        {
            // Discards the BusinessCfdi for tests that only inspect the XML.
            return Xml(txt, out _);
        }

        public static string Attr(this XElement element, string name)
        {
            // The explicit string cast yields null when the attribute is absent, instead of
            // throwing.
            return (string)element.Attribute(name);
        }
    }
}
