/*
 * Console driver. Main passes every line of the file named by its first argument to
 * BusinessCfdi.ProcesaComprobante. It prints the XML from ObtenXml, then the extra data gathered
 * in that same BusinessCfdi instance, then the result of Timbrado.Convierte for Total. ObtenXml
 * folds each extra complemento into Complemento.Any before writing, and Serializa turns both the
 * complementos and the comprobante into indented UTF-8 text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using TimbradoTelmevik.Comprobante40;
using TimbradoTelmevik.Proceso;

namespace TimbradoTelmevik.Ejemplo
{
    /// <summary>
    /// Lee el TXT que se indica, arma el Comprobante con BusinessCfdi y escribe su XML, los datos
    /// adicionales y el total en letra.
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            BusinessCfdi business = new BusinessCfdi();
            // args[0] is read without a check, so running with no argument throws
            // IndexOutOfRangeException.
            Comprobante comprobante = business.ProcesaComprobante(File.ReadAllLines(args[0]).ToList());
            Console.WriteLine(ObtenXml(comprobante));
            // The pairs are read from the same instance after ProcesaComprobante, so they belong
            // to the comprobante just built.
            foreach (KeyValuePair<string, string> dato in business._DatosAdicionales.ListaGlobal)
            {
                Console.WriteLine(dato.Key + ": " + dato.Value);
            }
            for (int i = 0; i < business._DatosAdicionales.ListaConceptos.Count; i++)
            {
                foreach (KeyValuePair<string, string> dato in business._DatosAdicionales.ListaConceptos[i])
                {
                    // i + 1 gives a 1-based label, so the first list prints as "Concepto 1 ...".
                    Console.WriteLine("Concepto " + (i + 1) + " " + dato.Key + ": " + dato.Value);
                }
            }
            Console.WriteLine(new Timbrado().Convierte(comprobante.Total));
        }

        /// <summary>
        /// Coloca cada complemento de ListaComplementos dentro de Complemento.Any, después de los
        /// que ya tenga (los impuestos locales), y regresa el XML del comprobante.
        /// </summary>
        public static string ObtenXml(Comprobante comprobante)
        {
            if (comprobante.ListaComplementos != null)
            {
                List<XmlElement> elementos = new List<XmlElement>();
                // The elements Any already holds are copied first, so they stay ahead of the new
                // ones.
                if (comprobante.Complemento != null && comprobante.Complemento.Any != null) elementos.AddRange(comprobante.Complemento.Any);
                foreach (V33.ComplementoSat complemento in comprobante.ListaComplementos)
                {
                    XmlDocument documento = new XmlDocument();
                    // Each complement is serialized with its own prefix and namespace, then parsed
                    // again so its root can sit in Any as an XmlElement.
                    documento.LoadXml(Serializa(complemento.Complemento, complemento.Prefix, complemento.NameSpace));
                    elementos.Add(documento.DocumentElement);
                }
                // ListaComplementos is left as is, so calling ObtenXml twice on one comprobante
                // appends the same complementos again.
                comprobante.Complemento = new ComprobanteComplemento();
                comprobante.Complemento.Any = elementos.ToArray();
            }
            return Serializa(comprobante, "cfdi", "http://www.sat.gob.mx/cfd/4");
        }

        static string Serializa(object objeto, string prefijo, string espacio)
        {
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
            ns.Add(prefijo, espacio);
            using (MemoryStream memoryStream = new MemoryStream())
            {
                // UTF8Encoding(false) writes no byte order mark, so the returned string starts
                // with the XML declaration.
                using (XmlWriter writer = XmlWriter.Create(memoryStream, new XmlWriterSettings() { Indent = true, Encoding = new UTF8Encoding(false) }))
                {
                    // GetType() picks the runtime type, so each complement class uses its own
                    // XmlRoot namespace, and ns supplies the one prefix declared for it.
                    new XmlSerializer(objeto.GetType()).Serialize(writer, objeto, ns);
                }
                // The writer is disposed before ToArray is called, which flushes its buffered
                // output into the stream.
                return Encoding.UTF8.GetString(memoryStream.ToArray());
            }
        }
    }
}
