/*
 * Turns section-structured text lines into a pagos 2.0 object tree. GeneraPagos keeps one current
 * object for each section kind. A header line creates a new object and attaches it under the
 * current pago or document, and the key;value lines that follow are routed by the last header to
 * LlenaTotales, LlenaPago, LlenaDoctoRelacionado or an inline switch. Arrays grow one element at a
 * time through Agrega, which keeps input order, and numbers are parsed by Convert using the
 * current culture.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmevik.ComplementoPagos20;

namespace TimbradoTelmevik.Proceso
{
    /// <summary>
    /// Parser del complemento de pagos 2.0. Recibe las líneas que ParseTexto junta en
    /// ContenidoComplementos, con sus encabezados: [PAGOS], [TOTALES], [PAGO], [DOCRELACIONADO],
    /// [RETENCIONDR], [TRASLADODR], [RETENCIONP] y [TRASLADOP].
    /// </summary>
    public class ProcesoPagos
    {
        /// <summary>
        /// Cada [PAGO] abre un pago; cada [DOCRELACIONADO] un documento del pago en curso;
        /// [RETENCIONDR]/[TRASLADODR] un impuesto del documento en curso y [RETENCIONP]/[TRASLADOP]
        /// un impuesto del pago en curso. Las claves son los nombres del SAT en cualquier caso y
        /// una línea sin valor se omite. Regresa null cuando no se leyó ningún pago.
        /// </summary>
        public Pagos GeneraPagos(List<string> lineas)
        {
            // Empty until the first header, so key;value lines that come before any header match
            // no case and are ignored.
            string encabezado = string.Empty;
            string nombre = string.Empty;
            string valor = string.Empty;
            // The root is created up front but is returned only after the loop finds at least one
            // pago.
            Pagos pagos = new Pagos();
            List<PagosPago> listapagos = new List<PagosPago>();
            // These current-object variables survive across headers. A new [PAGO] does not reset
            // docto, so [RETENCIONDR] and [TRASLADODR] attach to whichever document was opened
            // last.
            PagosPago pago = null;
            PagosPagoDoctoRelacionado docto = null;
            PagosPagoDoctoRelacionadoImpuestosDRRetencionDR retenciondr = null;
            PagosPagoDoctoRelacionadoImpuestosDRTrasladoDR trasladodr = null;
            PagosPagoImpuestosPRetencionP retencionp = null;
            PagosPagoImpuestosPTrasladoP trasladop = null;
            foreach (string line in lineas)
            {
                // Any line whose trimmed text starts with '[' is treated as a header, and
                // uppercasing it makes "[pago]" match "[PAGO]".
                if (line.Trim().StartsWith("["))
                {
                    encabezado = line.Trim().ToUpper();
                    switch (encabezado)
                    {
                        // A second [TOTALES] header replaces the first object and discards the
                        // values already read into it.
                        case "[TOTALES]":
                            pagos.Totales = new PagosTotales();
                            break;
                        case "[PAGO]":
                            pago = new PagosPago();
                            // The pago is added to the list at once, so later lines fill the same
                            // object already held in listapagos.
                            listapagos.Add(pago);
                            break;
                        case "[DOCRELACIONADO]":
                            docto = new PagosPagoDoctoRelacionado();
                            // Expects a [PAGO] earlier in the input, because pago is used directly
                            // here.
                            pago.DoctoRelacionado = Agrega(pago.DoctoRelacionado, docto);
                            break;
                        case "[RETENCIONDR]":
                            retenciondr = new PagosPagoDoctoRelacionadoImpuestosDRRetencionDR();
                            // ImpuestosDR is created by whichever of [RETENCIONDR] or [TRASLADODR]
                            // comes first and is then shared by both.
                            if (docto.ImpuestosDR == null) docto.ImpuestosDR = new PagosPagoDoctoRelacionadoImpuestosDR();
                            docto.ImpuestosDR.RetencionesDR = Agrega(docto.ImpuestosDR.RetencionesDR, retenciondr);
                            break;
                        case "[TRASLADODR]":
                            trasladodr = new PagosPagoDoctoRelacionadoImpuestosDRTrasladoDR();
                            if (docto.ImpuestosDR == null) docto.ImpuestosDR = new PagosPagoDoctoRelacionadoImpuestosDR();
                            docto.ImpuestosDR.TrasladosDR = Agrega(docto.ImpuestosDR.TrasladosDR, trasladodr);
                            break;
                        case "[RETENCIONP]":
                            retencionp = new PagosPagoImpuestosPRetencionP();
                            // ImpuestosP is created the same way on the current pago.
                            if (pago.ImpuestosP == null) pago.ImpuestosP = new PagosPagoImpuestosP();
                            pago.ImpuestosP.RetencionesP = Agrega(pago.ImpuestosP.RetencionesP, retencionp);
                            break;
                        case "[TRASLADOP]":
                            trasladop = new PagosPagoImpuestosPTrasladoP();
                            if (pago.ImpuestosP == null) pago.ImpuestosP = new PagosPagoImpuestosP();
                            pago.ImpuestosP.TrasladosP = Agrega(pago.ImpuestosP.TrasladosP, trasladop);
                            break;
                    }
                    // Headers not listed, such as [PAGOS], still become encabezado, so the lines
                    // under them reach no case below and are dropped.
                    continue;
                }
                // Only the first two fields are used: "Monto;150.00;x" gives nombre "monto" and
                // valor "150.00", and a line with no ';' yields a single field.
                string[] campos = line.Split(';');
                if (campos.Length < 2 || string.IsNullOrEmpty(campos[1].Trim())) continue;
                // Keys are lowercased so they match the lowercase cases whatever their casing in
                // the input.
                nombre = campos[0].Trim().ToLower();
                valor = campos[1].Trim();
                switch (encabezado)
                {
                    case "[TOTALES]":
                        // This needs pagos.Totales, which only a [TOTALES] header creates.
                        LlenaTotales(pagos.Totales, nombre, valor);
                        break;
                    case "[PAGO]":
                        LlenaPago(pago, nombre, valor);
                        break;
                    case "[DOCRELACIONADO]":
                        LlenaDoctoRelacionado(docto, nombre, valor);
                        break;
                    case "[RETENCIONDR]":
                        switch (nombre)
                        {
                            // Retention fields have no Specified flags, so they are assigned alone
                            // and are always serialized.
                            case "basedr": retenciondr.BaseDR = Convert.ToDecimal(valor); break;
                            case "impuestodr": retenciondr.ImpuestoDR = valor; break;
                            case "tipofactordr": retenciondr.TipoFactorDR = valor; break;
                            case "tasaocuotadr": retenciondr.TasaOCuotaDR = Convert.ToDecimal(valor); break;
                            case "importedr": retenciondr.ImporteDR = Convert.ToDecimal(valor); break;
                        }
                        break;
                    case "[TRASLADODR]":
                        switch (nombre)
                        {
                            case "basedr": trasladodr.BaseDR = Convert.ToDecimal(valor); break;
                            case "impuestodr": trasladodr.ImpuestoDR = valor; break;
                            case "tipofactordr": trasladodr.TipoFactorDR = valor; break;
                            // Setting the flag together with the value is what makes the attribute
                            // appear.
                            case "tasaocuotadr": trasladodr.TasaOCuotaDR = Convert.ToDecimal(valor); trasladodr.TasaOCuotaDRSpecified = true; break;
                            case "importedr": trasladodr.ImporteDR = Convert.ToDecimal(valor); trasladodr.ImporteDRSpecified = true; break;
                        }
                        break;
                    case "[RETENCIONP]":
                        switch (nombre)
                        {
                            case "impuestop": retencionp.ImpuestoP = valor; break;
                            case "importep": retencionp.ImporteP = Convert.ToDecimal(valor); break;
                        }
                        break;
                    case "[TRASLADOP]":
                        switch (nombre)
                        {
                            case "basep": trasladop.BaseP = Convert.ToDecimal(valor); break;
                            case "impuestop": trasladop.ImpuestoP = valor; break;
                            case "tipofactorp": trasladop.TipoFactorP = valor; break;
                            case "tasaocuotap": trasladop.TasaOCuotaP = Convert.ToDecimal(valor); trasladop.TasaOCuotaPSpecified = true; break;
                            case "importep": trasladop.ImporteP = Convert.ToDecimal(valor); trasladop.ImportePSpecified = true; break;
                        }
                        break;
                }
            }
            // Any [TOTALES] data read is discarded along with the root here.
            if (listapagos.Count == 0) return null;
            // The pagos keep the order in which their [PAGO] headers appeared.
            pagos.Pago = listapagos.ToArray();
            return pagos;
        }

        private void LlenaTotales(PagosTotales totales, string nombre, string valor)
        {
            // The value is parsed before the key is checked, so every non-empty value under
            // [TOTALES], even one with an unknown key, must be a number or FormatException is
            // thrown. Under a culture that uses '.' as the decimal separator, "1500.00" parses
            // with scale 2.
            decimal importe = Convert.ToDecimal(valor);
            switch (nombre)
            {
                case "totalretencionesiva": totales.TotalRetencionesIVA = importe; totales.TotalRetencionesIVASpecified = true; break;
                case "totalretencionesisr": totales.TotalRetencionesISR = importe; totales.TotalRetencionesISRSpecified = true; break;
                case "totalretencionesieps": totales.TotalRetencionesIEPS = importe; totales.TotalRetencionesIEPSSpecified = true; break;
                case "totaltrasladosbaseiva16": totales.TotalTrasladosBaseIVA16 = importe; totales.TotalTrasladosBaseIVA16Specified = true; break;
                case "totaltrasladosimpuestoiva16": totales.TotalTrasladosImpuestoIVA16 = importe; totales.TotalTrasladosImpuestoIVA16Specified = true; break;
                case "totaltrasladosbaseiva8": totales.TotalTrasladosBaseIVA8 = importe; totales.TotalTrasladosBaseIVA8Specified = true; break;
                case "totaltrasladosimpuestoiva8": totales.TotalTrasladosImpuestoIVA8 = importe; totales.TotalTrasladosImpuestoIVA8Specified = true; break;
                case "totaltrasladosbaseiva0": totales.TotalTrasladosBaseIVA0 = importe; totales.TotalTrasladosBaseIVA0Specified = true; break;
                case "totaltrasladosimpuestoiva0": totales.TotalTrasladosImpuestoIVA0 = importe; totales.TotalTrasladosImpuestoIVA0Specified = true; break;
                case "totaltrasladosbaseivaexento": totales.TotalTrasladosBaseIVAExento = importe; totales.TotalTrasladosBaseIVAExentoSpecified = true; break;
                // No flag is set, because MontoTotalPagos has no Specified partner.
                case "montototalpagos": totales.MontoTotalPagos = importe; break;
            }
        }

        private void LlenaPago(PagosPago pago, string nombre, string valor)
        {
            // Unknown keys fall through every case and are ignored, here and in
            // LlenaDoctoRelacionado.
            switch (nombre)
            {
                // Convert.ToDateTime parses with the current culture and throws FormatException on
                // text it cannot read.
                case "fechapago": pago.FechaPago = Convert.ToDateTime(valor); break;
                case "formadepagop": pago.FormaDePagoP = valor; break;
                case "monedap": pago.MonedaP = valor; break;
                // The flag and the value are set together, so TipoCambioP is written only when the
                // input gave it.
                case "tipocambiop": pago.TipoCambioP = Convert.ToDecimal(valor); pago.TipoCambioPSpecified = true; break;
                case "monto": pago.Monto = Convert.ToDecimal(valor); break;
                case "numoperacion": pago.NumOperacion = valor; break;
                case "rfcemisorctaord": pago.RfcEmisorCtaOrd = valor; break;
                case "nombancoordext": pago.NomBancoOrdExt = valor; break;
                case "ctaordenante": pago.CtaOrdenante = valor; break;
                case "rfcemisorctaben": pago.RfcEmisorCtaBen = valor; break;
                case "ctabeneficiario": pago.CtaBeneficiario = valor; break;
                case "tipocadpago": pago.TipoCadPago = valor; break;
                case "certpago": pago.CertPago = valor; break;
                case "cadpago": pago.CadPago = valor; break;
                case "sellopago": pago.SelloPago = valor; break;
            }
        }

        private void LlenaDoctoRelacionado(PagosPagoDoctoRelacionado docto, string nombre, string valor)
        {
            switch (nombre)
            {
                case "iddocumento": docto.IdDocumento = valor; break;
                case "serie": docto.Serie = valor; break;
                case "folio": docto.Folio = valor; break;
                case "monedadr": docto.MonedaDR = valor; break;
                // EquivalenciaDR is the only document field with a flag, and the other amounts are
                // always written.
                case "equivalenciadr": docto.EquivalenciaDR = Convert.ToDecimal(valor); docto.EquivalenciaDRSpecified = true; break;
                case "numparcialidad": docto.NumParcialidad = valor; break;
                // Amounts go through Convert.ToDecimal, so a non-numeric value throws
                // FormatException and stops the whole parse.
                case "impsaldoant": docto.ImpSaldoAnt = Convert.ToDecimal(valor); break;
                case "imppagado": docto.ImpPagado = Convert.ToDecimal(valor); break;
                case "impsaldoinsoluto": docto.ImpSaldoInsoluto = Convert.ToDecimal(valor); break;
                case "objetoimpdr": docto.ObjetoImpDR = valor; break;
            }
        }

        /// <summary>
        /// Regresa el arreglo con el elemento agregado al final.
        /// </summary>
        private static T[] Agrega<T>(T[] arreglo, T elemento)
        {
            // A new array is built on each call by copying the old items: three appends produce
            // arrays of 1, 2 and 3 items, the last holding them in input order.
            List<T> lista = arreglo == null ? new List<T>() : arreglo.ToList();
            lista.Add(elemento);
            return lista.ToArray();
        }
    }
}
