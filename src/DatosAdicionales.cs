using System.Collections.Generic;

namespace TimbradoTelmevik
{
    /// <summary>
    /// Datos adicionales del comprobante, en pares nombre/valor: los globales en el orden en que se
    /// agregan, y una lista por cada concepto que CierraConcepto cerró, en orden, de modo que
    /// ListaConceptos va a la par de Comprobante.Conceptos.
    /// </summary>
    public class DatosAdicionales
    {
        public List<KeyValuePair<string, string>> ListaGlobal = new List<KeyValuePair<string, string>>();
        public List<List<KeyValuePair<string, string>>> ListaConceptos = new List<List<KeyValuePair<string, string>>>();
        List<KeyValuePair<string, string>> conceptoActual = new List<KeyValuePair<string, string>>();

        /// <summary>
        /// Empieza un concepto nuevo; uno que nunca se cerró se descarta.
        /// </summary>
        public void AbreConcepto()
        {
            conceptoActual = new List<KeyValuePair<string, string>>();
        }

        public void CierraConcepto()
        {
            ListaConceptos.Add(conceptoActual);
            conceptoActual = new List<KeyValuePair<string, string>>();
        }

        public void AgregaDatoAdicionalConcepto(string nombre, string valor)
        {
            conceptoActual.Add(new KeyValuePair<string, string>(nombre, valor));
        }

        public void AgregaDatoAdicionalGlobal(string nombre, string valor)
        {
            ListaGlobal.Add(new KeyValuePair<string, string>(nombre, valor));
        }
    }
}
