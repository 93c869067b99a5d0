/*
 * Turns a semicolon-separated text layout with bracketed section headers into a CFDI Comprobante
 * object. ProcesaComprobante drops blank lines and lets ParseTexto sort every line into
 * per-section list fields by the last header seen. It then runs the fillers in a fixed order:
 * header data, related CFDIs, issuer, receiver, concepts with their taxes, tax totals, local
 * taxes, the payments or foreign-trade complement, and extra data. Each data line is read as
 * name;value, with names compared in lower case, and side data outside the XML nodes goes into
 * _DatosAdicionales. The section lists other than ContenidoComplementos are never emptied, so a
 * second call on one instance also processes the first call's lines.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using TimbradoTelmevik;
using TimbradoTelmevik.Comprobante40;
using Telmevik.ComplementoPagos;

namespace TimbradoTelmevik.Proceso
{
  /// <summary>
  /// Holds the parsing state for one document: the section buckets, the shared Encabezado header
  /// field, and the Comprobante and emitter objects that the fillers write into.
  /// </summary>
  public class BusinessCfdi{
        public string usuario="";
        public string password="";
        public string salida="";
        public string salidaPdf="";
        public string salidaAbb="";
        public string salidaRespaldo="";
        public string addendaNorvitec="";
        /// <summary>
        /// Current section header. ParseTexto leaves it at the last header of the whole file,
        /// lowercased and trimmed, and LLenaDatosImpuestosTotales then reads and overwrites it,
        /// also removing spaces, while it groups the tax totals.
        /// </summary>
        string Encabezado="";
        /// <summary>
        /// Section buckets filled by ParseTexto. Each keeps the header line that opened the section
        /// followed by that section's lines, in file order and with their original casing; the
        /// fillers rely on those stored header lines to split records.
        /// </summary>
        List<string> ContenidoComprobante = new List<string>();
        List<string> ContenidoCfdiRelacionados=new List<string>();
        List<string> ContenidoEmisor = new List<string>();
        List<string> ContenidoReceptor = new List<string>();
        List<string> ContenidoConcepto = new List<string>();
        List<string> ContenidoComplementos = new List<string>();
        List<string> ContenidoComExt = new List<string>();
        List<string> ContenidoTotales = new List<string>();
        List<string> ContenidoAddenda3M = new List<string>();
        List<string> ContenidoAddendaMars = new List<string>();
        List<string> ContenidoAddendaIxnonor = new List<string>();
        List<string> ContenidoAddendaPrivanex = new List<string>();
        /// <summary>
        /// Collects concept lines, [DATOSADDPRODUCTO] lines and [DATOSADICIONALES] lines together,
        /// so each reader of this list tracks headers to skip the lines that belong to the other
        /// sections.
        /// </summary>
        List<string> ContenidoDatos_Add = new List<string>();
        List<string> ContenidoImpuestosLocales = new List<string>();
        List<string> ContenidoImpuestosLocalesRetenidos = new List<string>();
        List<string> ContenidoImpuestosLocalesTrasladados = new List<string>();
        List<string> ContenidoAddendaDalviLin = new List<string>();
        List<string> ContenidoAddendaDalvolio = new List<string>();
        List<string> AddendaVelledexLines = new List<string>();
        List<string> AddendaInstLines = new List<string>();
        List<string> AddendaVALNELINLines = new List<string>();
        /// <summary>
        /// Receives name/value pairs that are not written as CFDI nodes. ProcesaConcepto and
        /// Genera_DatosExtra bracket concept-level pairs with AbreConcepto and CierraConcepto;
        /// everything else goes through AgregaDatoAdicionalGlobal.
        /// </summary>
        public DatosAdicionales _DatosAdicionales = new DatosAdicionales();
        /// <summary>
        /// The object every filler writes into and ProcesaComprobante returns. It is created once
        /// per instance, so repeated calls write into the same object.
        /// </summary>
        public Comprobante comprobante = new Comprobante();
        /// <summary>
        /// Filled by LLenaDatosEmisor and then assigned to comprobante.Emisor. It is public, and
        /// LLenaDatosEmisor only overwrites the fields whose lines have a value, so fields set on
        /// it before the call remain when the text leaves them out.
        /// </summary>
        public ComprobanteEmisor emisor = new ComprobanteEmisor();
        /// <summary>
        /// Receiver email list taken from the last Email line of [RECEPTOR], in the joined form
        /// built by LLenaDatosReceptor, for example a@x;b@y; with a trailing semicolon.
        /// </summary>
        public string Emailenvia="";

        /// <summary>
        /// Returns the key of a name;value line, lowercased and trimmed, or an empty string when
        /// the line has no semicolon. 'ClaveProdServ ;X' gives 'claveprodserv' and a header such as
        /// '[CFD]' gives '', which is why every comparison against its result in this class uses
        /// lowercase labels.
        /// </summary>
        string getName(string line)
        {
            string resultado = "";
            string[] linea = line.ToLower().Split(';');
            if (linea.Length >= 2)
            {
                resultado = linea[0].Trim();
            }
            return resultado;
        }

        /// <summary>
        /// Returns only the second field, untrimmed and with its case kept. 'Email;a@x;b@y' gives
        /// 'a@x', so later fields are dropped, and 'Rfc;' gives '', which the callers treat as a
        /// missing value.
        /// </summary>
        string getValue(string line)
        {
            string resultado = "";
            string[] linea = line.Split(';');
            if (linea.Length > 1)
            {
                resultado = linea[1];
            }
            return resultado;
        }

        /// <summary>
        /// Returns everything after the key, later semicolons included, trimmed. It removes every
        /// occurrence of 'key;' in the line, not only the leading one: 'Nota;uno;dos' gives
        /// 'uno;dos'.
        /// </summary>
        string getValueCompleto(string line)
        {
            string resultado = "";
            string encabezado = "";
            string[] linea = line.Split(';');
            if (linea.Length >= 2)
            {
                encabezado = linea[0] + ";";
                resultado = line.Replace(encabezado, "").Trim();
            }
            return resultado;
        }

        /// <summary>
        /// Copies ContenidoDatos_Add into _DatosAdicionales, so ParseTexto must have filled that
        /// list first. In concept mode each claveprodserv line opens a concept and each unidad line
        /// closes it, so every concept is delimited by those two keys; names not listed below go to
        /// the global set. The returned string is always empty; the effect is only on
        /// _DatosAdicionales.
        /// </summary>
        public string Genera_DatosExtra()
        {
            string resultado = "";
            string name = "";
            string value = "";
            string encabezado = "";
            foreach (string line in ContenidoDatos_Add)
            {
                // Header matching here is exact and case-sensitive. Any other header, such as
                // [DATOSADICIONALES], leaves the mode unchanged, so the lines after it are read in
                // whatever mode was active before.
                switch (line)
                {
                    case "[CONCEPTOS]":
                    case "[DATOSADDPRODUCTO]":
                        encabezado = "Cocep";
                        break;
                    case "[DATOS_ADICIONALES]":
                        encabezado = "DatExt";
                        break;
                }
                switch (encabezado)
                {
                    case "Cocep":
                        name = getName(line);
                        value = getValue(line);
                        // Header lines have no semicolon, so getName gives an empty name and they
                        // are skipped here without touching _DatosAdicionales.
                        if (!string.IsNullOrEmpty(name))
                        {
                            switch (name)
                            {
                                case "claveprodserv":
                                    _DatosAdicionales.AbreConcepto();
                                    _DatosAdicionales.AgregaDatoAdicionalConcepto(name, value);
                                    break;
                                case "cantidad":
                                case "claveunidad":
                                case "descripcion":
                                case "precio":
                                case "descuento":
                                case "piezas":
                                case "importe":
                                case "kilos":
                                    _DatosAdicionales.AgregaDatoAdicionalConcepto(name, value);
                                    break;
                                case "unidad":
                                    _DatosAdicionales.AgregaDatoAdicionalConcepto(name, value);
                                    _DatosAdicionales.CierraConcepto();
                                    break;
                                default:
                                    _DatosAdicionales.AgregaDatoAdicionalGlobal(name, value);
                                    break;
                            }
                        }
                        break;
                    case "DatExt":
                        name = getName(line);
                        value = getValue(line);
                        if (!string.IsNullOrEmpty(name)) _DatosAdicionales.AgregaDatoAdicionalGlobal(name, value);
                        break;
                    default:
                        break;
                }
            }
            return resultado;
        }

        /// <summary>
        /// Runs the whole conversion. Several fillers add to _DatosAdicionales, so concept entries
        /// reach it before the global extra data from LlenaDatosAdicionales. LLenaImpuestosLocales
        /// sets comprobante.Complemento while LLenaDatosPagos sets ListaComplementos, so the
        /// local-taxes complement and the payments or foreign-trade complement do not overwrite
        /// each other.
        /// </summary>
        public Comprobante ProcesaComprobante(List<string> txtLines)
        {
            // Trim is used only for the test: kept lines keep their spaces, so a header written
            // with leading spaces fails ParseTexto's StartsWith check. Because blank lines are
            // removed here, the empty-line checks in ParseTexto reject nothing on this path.
            List<string> lineasfinal = txtLines.Where(l => !string.IsNullOrEmpty(l.Trim())).ToList();
            ParseTexto(lineasfinal);
            LLenaDatosComprobante(ContenidoComprobante);
            LLenaCFDIRelacionados(ContenidoCfdiRelacionados);
            LLenaDatosEmisor(ContenidoEmisor);
            LLenaDatosReceptor(ContenidoReceptor);
            LLenaDatosConceptos(ContenidoConcepto);
            LLenaDatosImpuestosTotales(ContenidoTotales);
            LLenaImpuestosLocales();
            LLenaDatosPagos(ContenidoComplementos);
            LlenaDatosAdicionales(ContenidoDatos_Add);
            return comprobante;
        }

        /// <summary>
        /// Builds the local-taxes complement from three lists: totals, withheld taxes and
        /// transferred taxes. A complement is added only when withholdings or transfers exist or
        /// either total is above zero.
        /// </summary>
        private void LLenaImpuestosLocales()
        {
            ImpuestosLocales impuesto=new ImpuestosLocales();
            ImpuestosLocalesRetencionesLocales retencion = new ImpuestosLocalesRetencionesLocales();
            ImpuestosLocalesTrasladosLocales traslado = new ImpuestosLocalesTrasladosLocales();
            List<ImpuestosLocalesRetencionesLocales> listaret=new List<ImpuestosLocalesRetencionesLocales>();
            List<ImpuestosLocalesTrasladosLocales> listatras = new List<ImpuestosLocalesTrasladosLocales>();
            // Only TotaldeRetenciones and TotaldeTraslados are read from [IMPUESTOS_LOCALES].
            // decimal.Parse follows the current culture and throws on text that is not a number;
            // nothing here catches it, so the whole ProcesaComprobante call stops.
            foreach (string line in ContenidoImpuestosLocales) {
                if ((getValue(line) != "")){
                    if ((getName(line) == "totalderetenciones")){
                        impuesto.TotaldeRetenciones = decimal.Parse(getValue(line));
                    }else if ((getName(line) == "totaldetraslados")){
                        impuesto.TotaldeTraslados = decimal.Parse(getValue(line));
                    }else{}
                }else{}
            }

            // A line holding '[' or ']' marks a record boundary: the record built so far is kept
            // only if it has a tax name or a positive amount, and a fresh one is started. The
            // header line itself has no semicolon and sets nothing. A record with
            // TasadeRetencion;3 and Importe;0 but no ImpLocRetenido is therefore dropped.
            foreach (string line in ContenidoImpuestosLocalesRetenidos) {
                if (line.Contains("[") || line.Contains("]"))
                {
                    //Agregamos el nodo al listado de nodos
                    if (!string.IsNullOrEmpty(retencion.ImpLocRetenido) || retencion.Importe>0)
                    {
                        listaret.Add(retencion);
                        retencion = null;
                        retencion = new ImpuestosLocalesRetencionesLocales();
                    }
                    else
                    {
                        retencion = new ImpuestosLocalesRetencionesLocales();
                    }
                }
                // Keys go through getName, so their case in the file does not matter; the rate and
                // amount go through decimal.Parse with the same failure behaviour as the totals.
                if ((getValue(line) != ""))
                {
                    if ((getName(line) == "implocretenido"))
                    {
                        retencion.ImpLocRetenido = getValue(line);
                    }
                    else if (getName(line) == "tasaderetencion")
                    {
                        retencion.TasadeRetencion = decimal.Parse(getValue(line));
                    }
                    else if (getName(line) == "importe")
                    {
                        retencion.Importe = decimal.Parse(getValue(line));
                    }
                    else { }
                }
                else { }
            }

            // Transferred local taxes follow the same boundary and keep rules; the key for the tax
            // name is imploctraslado.
            foreach (string line in ContenidoImpuestosLocalesTrasladados) {
                if (line.Contains("[") || line.Contains("]"))
                {
                    //Agregamos el nodo al listado de nodos
                    if (!string.IsNullOrEmpty(traslado.ImpLocTrasladado) || traslado.Importe > 0)
                    {
                        listatras.Add(traslado);
                        traslado = null;
                        traslado = new ImpuestosLocalesTrasladosLocales();
                    }
                    else
                    {
                        traslado = new ImpuestosLocalesTrasladosLocales();
                    }
                }
                if ((getValue(line) != ""))
                {
                    if ((getName(line) == "imploctraslado"))
                    {
                        traslado.ImpLocTrasladado = getValue(line);
                    }
                    else if (getName(line) == "tasadetraslado")
                    {
                        traslado.TasadeTraslado = decimal.Parse(getValue(line));
                    }
                    else if (getName(line) == "importe")
                    {
                        traslado.Importe = decimal.Parse(getValue(line));
                    }
                    else { }
                }
                else { }
            }

            // The last record of each list has no header after it, so it is flushed here with the
            // same keep rule.
            if (!string.IsNullOrEmpty(retencion.ImpLocRetenido) || retencion.Importe > 0)
            {
                listaret.Add(retencion);
                retencion = null;
            }
            if (!string.IsNullOrEmpty(traslado.ImpLocTrasladado) || traslado.Importe > 0)
            {
                listatras.Add(traslado);
                traslado = null;
            }
            // Empty lists leave the arrays unset, so the serializer writes no element for them.
            if (listaret.Count > 0) {
                impuesto.RetencionesLocales = listaret.ToArray();
            } 
            if (listatras.Count > 0) { 
                impuesto.TrasladosLocales = listatras.ToArray(); 
            }

            // The complement is created when there are withholdings or transfers, or either total
            // is above zero.
            if ((listaret.Count > 0) || (listatras.Count > 0) || (impuesto.TotaldeRetenciones>0) || (impuesto.TotaldeTraslados>0))
            {
                // The local-taxes object is serialized on its own and attached as a raw XmlElement
                // in Complemento.Any; this replaces any Complemento set earlier on this
                // comprobante.
                List<XmlElement> anyElements = new List<XmlElement>();
                //Pasamos nuestro objeto XML a un string y creamos un objeto XmlDocument para
                //parsearlo
                string xmlString = ObtenXmlLocales(impuesto);
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.LoadXml(xmlString);
                anyElements.Add(xmlDocument.DocumentElement);

                comprobante.Complemento = new ComprobanteComplemento();
                comprobante.Complemento.Any = anyElements.ToArray();
            }
        }

        /// <summary>
        /// Serializes the local-taxes object with XmlSerializer, binding the implocal prefix to the
        /// local-taxes namespace and writing UTF-8 without indentation, then returns the XML as a
        /// string for LLenaImpuestosLocales to load into an XmlDocument.
        /// </summary>
        public string ObtenXmlLocales(ImpuestosLocales imp)
        {
            XmlSerializer xmlSerializer = new XmlSerializer(imp.GetType());
            using (MemoryStream memoryStream = new MemoryStream())
            {
                //Serializamos el objeto y lo cargamos a un objeto StringWriter
                using (StreamWriter streamWriter = new StreamWriter(memoryStream, new UTF8Encoding(false)))
                {
                    XmlWriterSettings writerSettings = new System.Xml.XmlWriterSettings()
                    {
                        Indent = false,
                        Encoding = new UTF8Encoding(false)
                    };

                    using (System.Xml.XmlWriter writer = System.Xml.XmlWriter.Create(streamWriter, writerSettings))
                    {
                        XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                        ns.Add("implocal", "http://www.sat.gob.mx/implocal");
                        xmlSerializer.Serialize(writer, imp, ns);
                        //Convertimos el StringWriter a string y eliminamos los caracteres que
                        //pueden generar problemas(BOM). Devolvemos el XML como string
                        string result = Encoding.UTF8.GetString(memoryStream.GetBuffer()).TrimEnd('\0');
                        return result;
                    }
                }
            }
        }

        /// <summary>
        /// Takes only the lines after a [DATOSADICIONALES] header, matched without case, out of
        /// ContenidoDatos_Add, skipping the concept and product lines stored in the same list. Each
        /// ordinary line becomes a global pair keyed by its lowercase name. The 'FECHADOCUMENTOR;'
        /// test is case-sensitive, so only lines written that way are joined into one
        /// uuidsrelacionados value; others are stored as ordinary pairs.
        /// </summary>
        private void LlenaDatosAdicionales(List<string> lines) {
            string encabezado=string.Empty;
            string uuids = string.Empty;
            List<string> contenidoDatosAdi=new List<string>();

            foreach (string line in lines) {
                if (line.Contains("[")) {
                    encabezado = line.Trim();
                }else if (encabezado.ToLower().Trim().Equals("[datosadicionales]")) contenidoDatosAdi.Add(line);
            }
            //Primero agregamos aquellas claves que no son la fecha del documento relacionado
            foreach (string line in contenidoDatosAdi.Where(l => !l.Contains("FECHADOCUMENTOR;"))) {
                _DatosAdicionales.AgregaDatoAdicionalGlobal(getName(line), getValue(line));
            }
            //ahora buscamos las fechas de los documentos relacionados y los agregamos como UUIDSRELACIONADOS
            foreach (string line in contenidoDatosAdi.Where(l => l.Contains("FECHADOCUMENTOR;"))) {
                // Values are trimmed and each gets a PAGODA prefix: two lines with values A and B
                // build 'PAGODA|A|PAGODA|B|', and the TrimEnd below turns it into
                // 'PAGODA|A|PAGODA|B'.
                uuids = uuids + "PAGODA|" + getValue(line).Trim() + "|";
            }
            //Quitamos el ultimo caracter si no esta vacio para no generar errores en el timbrado
            uuids = uuids.TrimEnd(new char[] { '|' });
            // The pair is added only when at least one date line existed; with none, uuids is
            // still an empty string.
            if (!string.IsNullOrEmpty(uuids)) _DatosAdicionales.AgregaDatoAdicionalGlobal("uuidsrelacionados", uuids);
            contenidoDatosAdi.Clear();
            contenidoDatosAdi = null;
        }

        /// <summary>
        /// Splits the [CFDIRELACIONADOS] lines into groups, each starting at a header line, and
        /// builds one relation node per group. A header closes the previous group only when that
        /// group has lines, so the first header simply starts the first group. Null nodes are
        /// filtered out and the property is always assigned, as an empty array when the file has no
        /// such section.
        /// </summary>
        private void LLenaCFDIRelacionados(List<string> contenidoCfdiRelacionados)
        {
            List<string> ContenidoCFDIRelacionado = null;
            List<ComprobanteCfdiRelacionados> listacfdirelacionado = null;
            try
            {
                ContenidoCFDIRelacionado = new List<string>();
                listacfdirelacionado = new List<ComprobanteCfdiRelacionados>();
                foreach (string line in contenidoCfdiRelacionados)
                {
                    //Validamos que la linea no empiece con el encabezado indicado
                    if (line.ToLower().Trim().Equals("[cfdirelacionados]") && ContenidoCFDIRelacionado.Count > 0) {
                        //Procesamos el contenido encontrado en la string list
                        listacfdirelacionado.Add(procesaCFDIRelacionados(ContenidoCFDIRelacionado));
                        ContenidoCFDIRelacionado = new List<string>();
                        ContenidoCFDIRelacionado.Add(line);
                    } else {
                        ContenidoCFDIRelacionado.Add(line);
                    }
                }
                if (ContenidoCFDIRelacionado.Count > 0) { 
                    // The last group has no header after it and is processed here.
                    listacfdirelacionado.Add(procesaCFDIRelacionados(ContenidoCFDIRelacionado));
                    ContenidoCFDIRelacionado = new List<string>();
                }
                comprobante.CfdiRelacionados = listacfdirelacionado.Where(cc => cc != null).ToArray();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (ContenidoCFDIRelacionado != null)
                {
                    ContenidoCFDIRelacionado.Clear();
                    ContenidoCFDIRelacionado = null;
                }
            }
        }

        /// <summary>
        /// Builds one relation node from a group: the last TipoRelacion value wins and each
        /// TipoRelacionUUID line adds one related UUID in file order. A header, TipoRelacion;X and
        /// two UUID lines give one node with two entries. It returns null only for an empty list; a
        /// group with no recognised value still gives a node with no TipoRelacion.
        /// </summary>
        public ComprobanteCfdiRelacionados procesaCFDIRelacionados(List<string> ContenidoCFDIRelacionado)
        {
            ComprobanteCfdiRelacionados cfdirelacionado = new ComprobanteCfdiRelacionados();
            List<ComprobanteCfdiRelacionadosCfdiRelacionado> cfdis = new List<ComprobanteCfdiRelacionadosCfdiRelacionado>();
            ComprobanteCfdiRelacionadosCfdiRelacionado cfdi = new ComprobanteCfdiRelacionadosCfdiRelacionado();
            int cant = 0;

           
                if (ContenidoCFDIRelacionado.Count != 0)
                {
                    foreach (string line in ContenidoCFDIRelacionado)
                    {
                        String name = "";
                        String value = "";

                        name = getName(line);
                        value = getValue(line);
                        // Lines with an empty value, including the header, are skipped before the
                        // name is checked.
                        if (!string.IsNullOrEmpty(value))
                        {
                            switch (name)
                            {
                                case "tiporelacion":
                                    cfdirelacionado.TipoRelacion = value;
                                    cant++;
                                    break;
                                case "tiporelacionuuid":
                                    cfdi = new ComprobanteCfdiRelacionadosCfdiRelacionado();
                                    cfdi.UUID = value;
                                    cfdis.Add(cfdi);
                                    cant++;
                                    break;

                            }

                        }

                    }
                    // The UUID array stays unset, rather than empty, when no UUID line was found.
                    if (cfdis.Count > 0)
                    {
                        cfdirelacionado.CfdiRelacionado = cfdis.ToArray();
                    }
                return cfdirelacionado;
            }
                else { return null; }
           
        }

        /// <summary>
        /// Picks one complement by the first line containing '[PAGOS]' or
        /// '[COMPLEMENTOCOMERCIOEXTERIOR]'; the check is case-sensitive and only the first kind
        /// found is built. Payments use the 2.0 builder in ProcesoPagos when some line is exactly
        /// 'VERSION;2.0', and ProcesaPagos for 1.0 otherwise, so 'Version;2.0' takes the 1.0 path.
        /// ListaComplementos is set only when a complement was produced.
        /// </summary>
        private void LLenaDatosPagos(List<string> ContenidoComplementos)
        {
            int cant=0;
            string encabezado = string.Empty;
            List<string> lineaspago=null;
            List<V33.ComplementoSat> listacomplementos = null;
            try {
                listacomplementos = new List<V33.ComplementoSat>();
                for (int x = 0; x < ContenidoComplementos.Count; x++) {
                    if (ContenidoComplementos[x].Contains("[PAGOS]"))
                    {
                        encabezado = "Pagos";
                        break;
                    }
                    else if(ContenidoComplementos[x].Contains("[COMPLEMENTOCOMERCIOEXTERIOR]"))
                    {
                        encabezado = "CComerExt";
                        break;
                    }
                }
                // lineaspago refers to the ContenidoComplementos list itself. The branches below
                // point it at a new list, but when neither header is found it still refers to the
                // field, so the finally block clears ContenidoComplementos.
                lineaspago = ContenidoComplementos;
                switch(encabezado)
                {
                    case "Pagos":
                        if (lineaspago.Count > 0) {
                            // Either builder gets the whole list, including lines from [PAGO],
                            // [TOTALES], [DOCRELACIONADO] and the payment tax sections that
                            // ParseTexto also routes here.
                            if (lineaspago.Contains("VERSION;2.0"))
                            {
                                ProcesoPagos procesopagos = new ProcesoPagos();
                                V33.ComplementoSat complemento = new V33.ComplementoSat();
                                complemento.Complemento = procesopagos.GeneraPagos(lineaspago);
                                complemento.NameSpace = "http://www.sat.gob.mx/Pagos20";
                                complemento.Prefix = "pago20";
                                // A builder that returns null adds nothing and leaves cant at
                                // zero, so ListaComplementos is not touched.
                                if (complemento.Complemento != null){
                                    listacomplementos.Add(complemento);
                                    cant++;
                                }
                            }
                            else{
                                V33.ComplementoSat complemento = new V33.ComplementoSat();
                                complemento.Complemento = ProcesaPagos(lineaspago);
                                complemento.NameSpace = "http://www.sat.gob.mx/Pagos";
                                complemento.Prefix = "pago10";
                                if (complemento.Complemento != null){
                                    listacomplementos.Add(complemento);
                                    cant++;
                                }
                            }
                            lineaspago = new List<string>();
                        }
                        break;
                    // The lines of every foreign-trade section go to ProcesaComExt together, along
                    // with any payment lines that ParseTexto routed to the same list.
                    case "CComerExt":
                        if (lineaspago.Count > 0) {
                            V33.ComplementoSat complemento = new V33.ComplementoSat();
                            complemento.Complemento = ProcesaComExt(lineaspago);
                            complemento.NameSpace = "http://www.sat.gob.mx/ComercioExterior11";
                            complemento.Prefix = "cce11";
                            if(complemento.Complemento != null) {
                                listacomplementos.Add(complemento);
                                cant++;
                            }
                            lineaspago = new List<string>();
                        }
                        break;
                    default:
                        break;
                }
                if (cant > 0) comprobante.ListaComplementos = listacomplementos.ToList();
            } catch (Exception ex) {
                throw ex;
            } finally {
                if (lineaspago != null) {
                    lineaspago.Clear();
                    lineaspago = null;
                }
            }
        }

        /// <summary>
        /// Builds the foreign-trade 1.1 complement in one pass. Each data line is read two ways:
        /// its bare name, with any 'prefix:' removed, sets the root attributes, and its full
        /// upper-case tag, such as CCERDOM:CALLE, sets receiver, owner and issuer fields. Recipient
        /// and goods lines are copied aside by section and built afterwards by ProcesaDestinarios
        /// and ProcesaMercancias. Receiver, issuer and owner nodes are always attached, even when
        /// empty.
        /// </summary>
        private V33.ComercioExterior11 ProcesaComExt(List<string> DatComExt)
        {
            V33.ComercioExterior11 ComercioExterior = new V33.ComercioExterior11();
            V33.ComercioExteriorEmisor11 Emisor = new V33.ComercioExteriorEmisor11();
            V33.ComercioExteriorEmisorDomicilio Domicilio = new V33.ComercioExteriorEmisorDomicilio();
            V33.ComercioExteriorReceptorDomicilio DomicilioReceptor = new V33.ComercioExteriorReceptorDomicilio();
            List<V33.ComercioExteriorMercancia> Mercancias = new List<V33.ComercioExteriorMercancia>();
            V33.ComercioExteriorReceptor11 Receptor = new V33.ComercioExteriorReceptor11();
            V33.ComercioExteriorPropietario Propietario = new V33.ComercioExteriorPropietario();
            List<V33.ComercioExteriorPropietario> PropietarioList = new List<V33.ComercioExteriorPropietario>();
            List<V33.ComercioExteriorDestinatario11> DestinatarioList = new List<V33.ComercioExteriorDestinatario11>();
            List<String> DatosMercancias = new List<string>();
            List<String> DatosDestinatarios = new List<string>();
            string name = "";
            string value = "";
            string ordenlineas = "";
            string etiqueta = "";
            List<String> ListaDir =null;
            foreach (string line in DatComExt)
            {
                value = "";
                name = "";
                // Routing compares the stored header line exactly, so these headers must be upper
                // case with no extra spaces. The header line itself is copied too, and
                // ProcesaDestinarios uses the [DESTINATARIOCE] copies to split recipients.
                if (line.Contains("[")) ordenlineas = line;
                switch (ordenlineas) {
                    case "[DESTINATARIOCE]":
                    case "[DESTINATARIODOMICILIO]":
                        DatosDestinatarios.Add(line);
                        break;
                    case "[MERCANCIA]":
                    case "[MERCANCIADETALLE]":
                        DatosMercancias.Add(line);
                        break;
                }

                name = getName(line);
                // For 'cce11:Incoterm;X' the name becomes 'incoterm'; only the part right after
                // the first colon is kept.
                if (name.Contains(":"))
                {
                    string[] componenete = name.Split(':');
                    name = componenete[1];
                }
                // Lines without a semicolon, such as headers, keep an empty value and are skipped
                // below.
                if (line.Contains(";")) {
                    value = getValue(line).Trim();
                    etiqueta = obtenEtiqueta(line);
                }

                // Numeric and enum fields throw on text they cannot parse: Convert.ToInt32 and
                // Convert.ToDecimal follow the current culture, and Enum.Parse needs an exact,
                // case-sensitive c_INCOTERM member name. TotalUSD is kept as text.
                if (!string.IsNullOrEmpty(value)) {
                   
                    switch (name)
                    {
                        case "certificadoorigen":
                            ComercioExterior.CertificadoOrigen = Convert.ToInt32(value); 
                            ComercioExterior.CertificadoOrigenSpecified = true;
                            break;
                        case "clavedepedimento":
                            ComercioExterior.ClaveDePedimento = value;
                            ComercioExterior.ClaveDePedimentoSpecified = true;
                            break;
                        case "incoterm":
                            ComercioExterior.Incoterm = (V33.c_INCOTERM)Enum.Parse(typeof(V33.c_INCOTERM), value); 
                            ComercioExterior.IncotermSpecified = true;
                            break;
                        case "motivotraslado":
                            ComercioExterior.MotivoTraslado = value; 
                            ComercioExterior.MotivoTrasladoSpecified = true;
                            break;
                        case "numcertificadoorigen":
                            ComercioExterior.NumCertificadoOrigen = value; 
                            break;
                        case "numeroexportadorconfiable":
                            ComercioExterior.NumeroExportadorConfiable = value; 
                            break;
                        case "observaciones":
                            ComercioExterior.Observaciones = value; 
                            break;
                        case "subdivision":
                            ComercioExterior.Subdivision = Convert.ToInt32(value); 
                            ComercioExterior.SubdivisionSpecified = true;
                            break;
                        case "tipocambiousd":
                            ComercioExterior.TipoCambioUSD = Convert.ToDecimal(value);
                            // The rate is stored in any case, but its Specified flag is set only
                            // when it is positive, so a rate of 0 leaves the attribute out of the
                            // XML.
                            if(ComercioExterior.TipoCambioUSD>0) { ComercioExterior.TipoCambioUSDSpecified = true; }
                            
                            break;
                        case "tipooperacion":
                            ComercioExterior.TipoOperacion = value; 
                            break;
                        case "totalusd":
                            ComercioExterior.TotalUSD = value; 
                            ComercioExterior.TotalUSDSpecified = true;
                            break;
                    }

                    // The tag switches run for every line with a value, but a full tag only
                    // matches its own case, so a line sets at most one field in each group.
                    switch (etiqueta) {
                        case "CCERE:NUMREGIDTRIB":
                            Receptor.NumRegIdTrib = value; 
                            break;
                        case "CCERDOM:CALLE":
                            DomicilioReceptor.Calle = value; 
                            break;
                        case "CCERDOM:CODIGOPOSTAL":
                            DomicilioReceptor.CodigoPostal = value; 
                            break;
                        case "CCERDOM:COLONIA":
                            DomicilioReceptor.Colonia = value; 
                            break;
                        case "CCERDOM:ESTADO":
                            DomicilioReceptor.Estado = value; 
                            break;
                        case "CCERDOM:LOCALIDAD":
                            DomicilioReceptor.Localidad = value; 
                            break;
                        case "CCERDOM:MUNICIPIO":
                            DomicilioReceptor.Municipio = value; 
                            break;
                        case "CCERDOM:NUMEROEXTERIOR":
                            DomicilioReceptor.NumeroExterior = value; 
                            break;
                        case "CCERDOM:NUMEROINTERIOR":
                            DomicilioReceptor.NumeroInterior = value; 
                            break;
                        case "CCERDOM:PAIS":
                            DomicilioReceptor.Pais = value; 
                            break;
                        case "CCERDOM:REFERENCIA":
                            DomicilioReceptor.Referencia = value; 
                            break;
                    }

                    // Each RESIDENCIAFISCAL line closes the current owner and starts a new one, so
                    // an owner's NUMREGIDTRIB must come before its RESIDENCIAFISCAL; an owner with
                    // no RESIDENCIAFISCAL line is not added.
                    switch (etiqueta) {
                        case "CCPROP:NUMREGIDTRIB":
                            Propietario.NumRegIdTrib = value; 
                            break;
                        case "CCPROP:RESIDENCIAFISCAL":
                            Propietario.ResidenciaFiscal = value;
                            PropietarioList.Add(Propietario);
                            Propietario = new V33.ComercioExteriorPropietario();
                            break;      
                    }

                    // Colonia, Localidad and Municipio also set their Specified flags, so the
                    // serializer writes them only when a value was given.
                    switch (etiqueta) {
                        case "CCEEM:CURP":
                            Emisor.Curp = value; 
                            break;
                        case "CCEEDOM:CALLE":
                            Domicilio.Calle = value; 
                            break;
                        case "CCEEDOM:CODIGOPOSTAL":
                            Domicilio.CodigoPostal = value; 
                            break;
                        case "CCEEDOM:COLONIA":
                            Domicilio.Colonia = value; 
                            Domicilio.ColoniaSpecified = true;
                            break;
                        case "CCEEDOM:ESTADO":
                           Domicilio.Estado = value;
                            break;
                        case "CCEEDOM:LOCALIDAD":
                            Domicilio.Localidad = value; 
                            Domicilio.LocalidadSpecified = true;
                            break;
                        case "CCEEDOM:MUNICIPIO":
                            Domicilio.Municipio = value; 
                            Domicilio.MunicipioSpecified = true;
                            break;
                        case "CCEEDOM:NUMEROEXTERIOR":
                            Domicilio.NumeroExterior = value; 
                            break;
                        case "CCEEDOM:NUMEROINTERIOR":
                            Domicilio.NumeroInterior = value; 
                            break;
                        case "CCEEDOM:PAIS":
                            Domicilio.Pais = value;
                            break;
                        case "CCEEDOM:REFERENCIA":
                            Domicilio.Referencia = value; 
                            break;
                    }
                }
            }

            // Recipients and goods are attached only when lines from their sections were
            // collected; otherwise those arrays stay unset.
            if (DatosDestinatarios.Count > 0) { 
               
                DestinatarioList = ProcesaDestinarios(DatosDestinatarios);
                ComercioExterior.Destinatario = DestinatarioList.ToArray(); 
            
            }
            if (DatosMercancias.Count > 0) { 
                Mercancias = ProcesaMercancias(DatosMercancias);
                ComercioExterior.Mercancias = Mercancias.ToArray(); 
            }

            // No address list is loaded here, so a customer number finds no address and the
            // receptor's address from the TXT is kept.
            ListaDir= new List<String>();
           
            //recorriendo datos addend
            foreach (string line in this.ContenidoDatos_Add)
            {
                // Directory entries are split on '|', with the customer number at index 0 and
                // street, exterior number, state, neighbourhood, postal code and country at
                // indexes 2 to 7. The outer loop stops at the first ADIREC:NoCliente line whether
                // or not a match was found.
                if (line.Contains("ADIREC:NoCliente")) {
                    string[] valor = line.Split(';');
                    foreach (String direc in ListaDir) {
                        String[] miDirec=direc.Split('|');
                        if (valor[1] == miDirec[0])
                        {
                            DomicilioReceptor.Calle = miDirec[2];
                            DomicilioReceptor.NumeroExterior= miDirec[3];
                            DomicilioReceptor.Estado=miDirec[4];
                            DomicilioReceptor.Colonia=miDirec[5]; 
                            DomicilioReceptor.CodigoPostal=miDirec[6];
                            DomicilioReceptor.Pais=miDirec[7];
                            break;
                            
                        }
                    }
                    break;
                }
            }


            Receptor.Domicilio = DomicilioReceptor;
            ComercioExterior.Receptor = Receptor;
            Emisor.Domicilio = Domicilio;
            ComercioExterior.Emisor = Emisor;
            // Propietario is always set, as an empty array when no owner was closed.
            ComercioExterior.Propietario = PropietarioList.ToArray();
            return ComercioExterior;
        }

        /// <summary>
        /// Groups goods lines into Mercancia nodes. CCEMER:NO.IDENTIFICACION starts a new item,
        /// closing the previous one if it had any field, and CCEDMER:MARCA starts a new specific
        /// description the same way. NO.IDENTIFICACION A, CANTIDAD 2, MARCA M1, MARCA M2,
        /// NO.IDENTIFICACION B gives item A with two descriptions, then item B. Fields seen before
        /// the first identification form an item of their own.
        /// </summary>
        private List<V33.ComercioExteriorMercancia> ProcesaMercancias(List<string> listaDatosMercancias) {
            List<V33.ComercioExteriorMercancia> Mercancias = new List<V33.ComercioExteriorMercancia>();
            V33.ComercioExteriorMercancia Mercancia = new V33.ComercioExteriorMercancia();
            V33.ComercioExteriorMercanciaDescripcionesEspecificas DescripcionEspecificas = new V33.ComercioExteriorMercanciaDescripcionesEspecificas();
            List<V33.ComercioExteriorMercanciaDescripcionesEspecificas> DescripcionesEspecificasList = new List<V33.ComercioExteriorMercanciaDescripcionesEspecificas>();
            string valor = "";
            string etiqueta = "";
            int definicion = 0;
            int definicionEscpecifica = 0;

            foreach (string line in listaDatosMercancias) {
                valor = "";
                etiqueta = "";
                if (line.Contains(";"))
                {
                    valor = getValue(line).Trim();
                    etiqueta = obtenEtiqueta(line);
                }
                if (!string.IsNullOrEmpty(valor)) {
                    switch (etiqueta)
                    {
                        case "CCEMER:NO.IDENTIFICACION":
                            // The pending description is flushed first, so it ends up on the item
                            // being closed and not on the new one.
                            if(definicion != 0) {
                                if(definicionEscpecifica != 0) { DescripcionesEspecificasList.Add(DescripcionEspecificas); DescripcionEspecificas = new V33.ComercioExteriorMercanciaDescripcionesEspecificas(); definicionEscpecifica = 0; }
                                if(DescripcionesEspecificasList.Count != 0) { Mercancia.DescripcionesEspecificas = DescripcionesEspecificasList.ToArray(); DescripcionesEspecificasList = new List<V33.ComercioExteriorMercanciaDescripcionesEspecificas>(); }
                                Mercancias.Add(Mercancia);
                                Mercancia = new V33.ComercioExteriorMercancia();
                                definicion = 0;
                            }
                            Mercancia.NoIdentificacion = valor;
                            definicion++;
                            break;
                        case "CCEMER:FRACCIONARANCELARIA":
                            Mercancia.FraccionArancelaria = valor;
                            Mercancia.FraccionArancelariaSpecified = true;
                            definicion++;
                            break;
                        case "CCEMER:CANTIDAD":
                            Mercancia.CantidadAduana = Convert.ToDecimal(valor);
                            Mercancia.CantidadAduanaSpecified = true;
                            definicion++;
                            break;
                        case "CCEMER:UNIDAD":
                            Mercancia.UnidadAduana = valor;
                            Mercancia.UnidadAduanaSpecified = true;
                            definicion++;
                            break;
                        case "CCEMER:V.UNIT":
                            Mercancia.ValorUnitarioAduana = Convert.ToDecimal(valor);
                            Mercancia.ValorUnitarioAduanaSpecified = true;
                            definicion++;
                            break;
                        case "CCEMER:V.DOLARES":
                            Mercancia.ValorDolares = Convert.ToDecimal(valor);
                            definicion++;
                            break;
                    }
                    switch(etiqueta) {
                        case "CCEDMER:MARCA":
                            if(definicionEscpecifica != 0)
                            {
                                DescripcionesEspecificasList.Add(DescripcionEspecificas);
                                DescripcionEspecificas = new V33.ComercioExteriorMercanciaDescripcionesEspecificas();
                                definicionEscpecifica = 0;
                            }
                            DescripcionEspecificas.Marca = valor;
                            definicionEscpecifica++;
                            break;
                        case "CCEDMER:MODELO":
                            DescripcionEspecificas.Modelo = valor;
                            definicionEscpecifica++;
                            break;
                        case "CCEDMER:SUBMODELO":
                            DescripcionEspecificas.SubModelo = valor;
                            definicionEscpecifica++;
                            break;
                        case "CCEDMER:NUMERODESERIE":
                            DescripcionEspecificas.NumeroSerie = valor;
                            definicionEscpecifica++;
                            break;
                    }
                }
            }
            // After the last line the open description and item are flushed; an item is added only
            // when one of its own fields was set, so descriptions alone do not create one.
            if (definicionEscpecifica != 0) { DescripcionesEspecificasList.Add(DescripcionEspecificas); DescripcionEspecificas = new V33.ComercioExteriorMercanciaDescripcionesEspecificas(); definicionEscpecifica = 0; }
            if (definicion != 0)
            {
                if(DescripcionesEspecificasList.Count != 0) { Mercancia.DescripcionesEspecificas = DescripcionesEspecificasList.ToArray(); DescripcionesEspecificasList = new List<V33.ComercioExteriorMercanciaDescripcionesEspecificas>(); }
                Mercancias.Add(Mercancia);
                Mercancia = new V33.ComercioExteriorMercancia();
                definicion = 0;
            }
            return Mercancias;
        }

        /// <summary>
        /// Groups recipient lines into Destinatario nodes, one per [DESTINATARIOCE] header. When a
        /// new header arrives and the current recipient or its address has data, the address is
        /// attached and the recipient added. At the end the rule differs: the address is attached
        /// only if it has fields, and the recipient is added only if NUMREGIDTRIB or NOMBRE was
        /// set.
        /// </summary>
        private List<V33.ComercioExteriorDestinatario11> ProcesaDestinarios(List<string> listaDatosDestinatarios)
        {
            List<V33.ComercioExteriorDestinatario11> DestinatarioList = new List<V33.ComercioExteriorDestinatario11>();
            V33.ComercioExteriorDestinatario11 Destinatario = new V33.ComercioExteriorDestinatario11();
            V33.ComercioExteriorDestinatarioDomicilio11 DestinatarioDomicilio = new V33.ComercioExteriorDestinatarioDomicilio11();
            string valor = "";
            string orden = "";
            string etiqueta = "";
            int definicion = 0;
            int definicionDomicilio = 0;
            foreach (string line in listaDatosDestinatarios) {
                valor = "";
                etiqueta = "";
                if (line.Contains("[")) {
                    orden = line;
                    switch (orden)
                    {
                        case "[DESTINATARIOCE]":
                            // A recipient closed here always gets a Domicilio object, empty when
                            // no CCEDDOM line was read; the [DESTINATARIODOMICILIO] header closes
                            // nothing, its lines just fill the current address.
                            if(definicion != 0 || definicionDomicilio != 0)
                            {
                                Destinatario.Domicilio = DestinatarioDomicilio;
                                DestinatarioDomicilio = new V33.ComercioExteriorDestinatarioDomicilio11();
                                definicionDomicilio = 0;
                                DestinatarioList.Add(Destinatario);
                                Destinatario = new V33.ComercioExteriorDestinatario11();
                                definicion = 0;
                            }
                            break;
                    }
                }
                if (line.Contains(";")) { 
                    valor = getValue(line).Trim();
                    etiqueta = obtenEtiqueta(line);
                }
                if (!string.IsNullOrEmpty(valor)) { 
                    switch (etiqueta)
                    {
                        case "CCEDES:NUMREGIDTRIB":
                            Destinatario.NumRegIdTrib = valor;
                            definicion++;
                            break;
                        case "CCEDES:NOMBRE":
                            Destinatario.Nombre = valor;
                            definicion++;
                            break;
                    }
                    switch (etiqueta) {
                        case "CCEDDOM:CALLE":
                            DestinatarioDomicilio.Calle = valor;
                            definicionDomicilio++;
                            break;
                        case "CCEDDOM:NUMEROEXTERIOR":
                            DestinatarioDomicilio.NumeroExterior = valor;
                            definicionDomicilio++;
                            break;
                        case "CCEDDOM:NUMEROINTERIOR":
                            DestinatarioDomicilio.NumeroInterior = valor;
                            definicionDomicilio++;
                            break;
                        case "CCEDDOM:COLONIA":
                            DestinatarioDomicilio.Colonia = valor;
                            definicionDomicilio++;
                            break;
                        case "CCEDDOM:LOCALIDAD":
                            DestinatarioDomicilio.Localidad = valor;
                            definicionDomicilio++;
                            break;
                        case "CCEDDOM:REFERENCIA":
                            DestinatarioDomicilio.Referencia = valor;
                            definicionDomicilio++;
                            break;
                        case "CCEDDOM:MUNICIPIO":
                            DestinatarioDomicilio.Municipio = valor;
                            definicionDomicilio++;
                            break;
                        case "CCEDDOM:ESTADO":
                            DestinatarioDomicilio.Estado = valor;
                            definicionDomicilio++;
                            break;
                        case "CCEDDOM:PAIS":
                            DestinatarioDomicilio.Pais = valor;
                            definicionDomicilio++;
                            break;
                        case "CCEDDOM:CODIGOPOSTAL":
                            DestinatarioDomicilio.CodigoPostal = valor;
                            definicionDomicilio++;
                            break;
                    }
                }
            }
            if (definicionDomicilio != 0)
            {
                Destinatario.Domicilio = DestinatarioDomicilio;
                DestinatarioDomicilio = new V33.ComercioExteriorDestinatarioDomicilio11();
                definicionDomicilio = 0;
            }
            if (definicion != 0)
            {
                DestinatarioList.Add(Destinatario);
                Destinatario = new V33.ComercioExteriorDestinatario11();
                definicion = 0;
            }
            return DestinatarioList;
        }

        /// <summary>
        /// Returns the first field upper-cased and trimmed, keeping any 'prefix:' so tags like
        /// CCEMER:V.UNIT are matched whole; a line without a semicolon gives ''.
        /// </summary>
        private string obtenEtiqueta(string linea) {
            if (linea.Contains(";")) {
               return linea.Split(';')[0].ToUpper().Trim();
            } else return "";
        }
    
        /// <summary>
        /// Builds the payments 1.0 complement. The lines are cut at every line equal to [PAGOS]
        /// after trimming, in any case, and each slice becomes one PagosPago; lines before the
        /// first such header are ignored. Returns null when no slice exists.
        /// </summary>
        private Pagos ProcesaPagos(List<String> LineasPagos)
        {
            int cantpagos = 0;
            string encabezado = string.Empty;
            string nombre = string.Empty;
            string valor = string.Empty;
            Pagos pag = null;
            List<int> posencabezado = null;
            List<List<String>> pagos = null;
            List<PagosPago> listapagos = null;
            try
            {
                pag = new Pagos();
                posencabezado= new List<int>();
                listapagos = new List<PagosPago>();
                pagos= new List<List<string>>();
                //Buscamos en que oposiciones de la lista comienza cada complemento de pago
                for (int y = 0; y < LineasPagos.Count; y++){ if (LineasPagos[y].Trim().ToLower()=="[pagos]") posencabezado.Add(y); }
                //Agregamos la posicion final de la lista de contenido
                posencabezado.Add(LineasPagos.Count);
                //Creamos la lista que contendra los contenidos de los complementos de pagos
                for (int x = 0; x < posencabezado.Count-1; x++) {
                    // With headers at positions 0 and 7 in a 12-line list, posencabezado is [0, 7,
                    // 12] and the slices are GetRange(0, 7) and GetRange(7, 5).
                    pagos.Add(LineasPagos.GetRange(posencabezado[x], (posencabezado[x + 1] - posencabezado[x])));
                }
                //ForEach para procesar el contenido de cada complemento de pagos
                foreach (List<string> p in pagos)
                {
                    // The doc-related buffer and list are fresh for each payment, while encabezado
                    // carries over between payments; each slice starts with its [PAGOS] line,
                    // which resets it before any field is read.
                    PagosPago Pago = new PagosPago();
                    List<string> ContenidoDocRel = new List<string>();
                    List<PagosPagoDoctoRelacionado> Docrel = new List<PagosPagoDoctoRelacionado>();
                    foreach (string line in p)
                    {
                        if (line.Contains("["))
                        {
                            //La linea a procesar contiene el encabezado de los docrelacionados, estos hay que procesarlos
                            if (encabezado == "[DOCRELACIONADO]" && ContenidoDocRel.Count > 0)
                            {
                                //Procesamos los campos de los doctorelacionados
                                Docrel.AddRange(ProcesaDoctoRelacionados(ContenidoDocRel));
                                //Creamos un nuevo listado para nuevos registros
                                ContenidoDocRel = new List<string>();                    }
                                //Se cambia el encabezado al actual
                                encabezado=line;
                        }
                        // Unlike the slicing, these labels are compared exactly, so fields are
                        // read only under headers written as [PAGOS] and [DOCRELACIONADO]; lines
                        // under other headers such as [PAGO] or [TOTALES] are ignored.
                        switch (encabezado) {
                            case "[PAGOS]":
                                nombre = getName(line);
                                valor = getValue(line);
                                if (!string.IsNullOrEmpty(valor))
                                {
                                    if (nombre == "cadpago")
                                    {
                                        Pago.CadPago = valor;
                                    }

                                    if (nombre == "certpago")
                                    {
                                        Pago.CertPago = valor;
                                    }

                                    if (nombre == "ctabeneficiario")
                                    {
                                        Pago.CtaBeneficiario = valor;
                                    }

                                    if (nombre == "ctaordenante")
                                    {
                                        Pago.CtaOrdenante = valor;
                                    }

                                    // FechaPago and the decimal fields go through Convert, which
                                    // follows the current culture and throws on text it cannot
                                    // read; nothing below catches it for good.
                                    if (nombre == "fechapago")
                                    {
                                        Pago.FechaPago = Convert.ToDateTime(valor);
                                    }

                                    if (nombre == "formadepagop")
                                    {
                                        Pago.FormaDePagoP = valor;
                                    }

                                    if (nombre == "monedap")
                                    {
                                        Pago.MonedaP = valor;
                                    }

                                    if (nombre == "monto")
                                    {
                                        Pago.Monto = Convert.ToDecimal(valor);
                                    }

                                    if (nombre == "nombancoordext")
                                    {
                                        Pago.NomBancoOrdExt = valor;
                                    }

                                    if (nombre == "numoperacion")
                                    {
                                        Pago.NumOperacion = valor;
                                    }

                                    if (nombre == "rfcemisorctaben")
                                    {
                                        Pago.RfcEmisorCtaBen = valor;
                                    }

                                    if (nombre == "rfcemisorctaord")
                                    {
                                        Pago.RfcEmisorCtaOrd = valor;
                                    }

                                    if (nombre == "sellopago")
                                    {
                                        Pago.SelloPago = valor;
                                    }

                                    // TipoCadPago and TipoCambioP are optional attributes, so
                                    // their Specified flags are set only when a value appears.
                                    if (nombre == "tipocadpago")
                                    {
                                        Pago.TipoCadPago = valor;
                                        Pago.TipoCadPagoSpecified = true;
                                    }

                                    if (nombre == "tipocambiop")
                                    {
                                        Pago.TipoCambioP = Convert.ToDecimal(valor);
                                        Pago.TipoCambioPSpecified = true;
                                    }
                                    cantpagos++;
                                }
                                break;
                            case "[DOCRELACIONADO]":
                                // The [DOCRELACIONADO] header line is buffered too, because
                                // encabezado is set before this switch; ProcesaDoctoRelacionados
                                // needs it to read the lines that follow.
                                ContenidoDocRel.Add(line);
                                break;
                        }
                    }
                    //Procesamos los campos de los doctorelacionados
                    if (ContenidoDocRel.Count > 0)
                    {
                        Docrel.AddRange(ProcesaDoctoRelacionados(ContenidoDocRel));
                        //Creamos un nuevo listado para nuevos registros
                        ContenidoDocRel = new List<string>();
                    } 
                    // DoctoRelacionado is always assigned, as an empty array for a payment with no
                    // related documents.
                    Pago.DoctoRelacionado = Docrel.ToArray();
                    listapagos.Add(Pago);
                }

                pag.Pago = listapagos.ToArray();
                // pag becomes null only when no [PAGOS] slice existed, and LLenaDatosPagos then
                // adds no complement.
                if (listapagos.Count == 0) pag = null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally { 
                if(pagos!=null) { pagos.Clear(); pagos=null; }
               
            }
            return pag;
        }

        /// <summary>
        /// Builds a single related document from its lines. Repeated keys overwrite earlier ones,
        /// so one call gives at most one entry. Returns an empty list when no field had a value.
        /// </summary>
        private List<PagosPagoDoctoRelacionado> ProcesaDoctoRelacionados(List<string> Datosdocto) { 
            List<PagosPagoDoctoRelacionado> ListaDocRelacionados = new List<PagosPagoDoctoRelacionado>();
            PagosPagoDoctoRelacionado DocumentoRelacionado = new PagosPagoDoctoRelacionado();
            string encabezado = "";
            string name = "";
            string value = "";
            int definicion = 0;
            foreach (string line in Datosdocto)  
            {
                if (line.Contains("[")) 
                    encabezado = line;
                // Only lines under a header written exactly as [DOCRELACIONADO] are read; the
                // buffer starts with that header line, whose empty value is skipped.
                switch (encabezado) 
                {
                    case "[DOCRELACIONADO]":
                        name = getName(line);
                        value = getValue(line);
                        if (!string.IsNullOrEmpty(value)) 
                        { 
                            if (name == "folio")
                            {
                                DocumentoRelacionado.Folio = value;
                                definicion++;
                            }
                            if (name == "iddocumento")
                            {
                                DocumentoRelacionado.IdDocumento = value;
                                definicion++;
                            }
                            if (name == "imppagado")
                            {
                                // Each amount sets its Specified flag with the value so the
                                // serializer writes that attribute; definicion counts every field
                                // assigned.
                                DocumentoRelacionado.ImpPagado = Convert.ToDecimal(value);
                                DocumentoRelacionado.ImpPagadoSpecified = true;
                                definicion++;
                            }

                            if (name == "impsaldoant")
                            {
                                DocumentoRelacionado.ImpSaldoAnt = Convert.ToDecimal(value);
                                DocumentoRelacionado.ImpSaldoAntSpecified = true;
                                definicion++;
                            }

                            if (name == "impsaldoinsoluto")
                            {
                                DocumentoRelacionado.ImpSaldoInsoluto = Convert.ToDecimal(value);
                                DocumentoRelacionado.ImpSaldoInsolutoSpecified = true;
                                definicion++;
                            }

                            if (name == "metododepagodr")
                            {
                                DocumentoRelacionado.MetodoDePagoDR = value;
                                definicion++;
                            }

                            if (name == "monedadr")
                            {
                                DocumentoRelacionado.MonedaDR = value;
                                definicion++;
                            }

                            if (name == "numparcialidad")
                            {
                                DocumentoRelacionado.NumParcialidad = value;
                                definicion++;
                            }

                            if (name == "serie")
                            {
                                DocumentoRelacionado.Serie = value;
                                definicion++;
                            }

                            if (name == "tipocambiodr")
                            {
                                DocumentoRelacionado.TipoCambioDR = Convert.ToDecimal(value);
                                DocumentoRelacionado.TipoCambioDRSpecified = true;
                                definicion++;
                            }
                        }
                        break;
                }
            }
            
            if (definicion > 0)
            {
                ListaDocRelacionados.Add(DocumentoRelacionado);
                return ListaDocRelacionados;
            }else return ListaDocRelacionados;
        }

        /// <summary>
        /// Sorts lines into the section lists by the last header seen. A header is a line starting
        /// with '[', compared lowercased and trimmed, and the header line itself is stored in its
        /// section. Lines before the first header and lines of unknown sections are dropped.
        /// Concept lines go to both ContenidoConcepto and ContenidoDatos_Add, and all payment and
        /// foreign-trade sections share ContenidoComplementos.
        /// </summary>
        public void ParseTexto(List<string> Lineas)
        {
            foreach (string line in Lineas)
            {
                // StartsWith runs on the untrimmed line, so an indented header is stored as a data
                // line of the current section.
                if (line.StartsWith("[")) Encabezado = line.Trim().ToLower();
                switch (Encabezado) {
                    case "[cfd]":
                        if (!string.IsNullOrEmpty(line)) ContenidoComprobante.Add(line);
                        break;
                    case "[cfdirelacionados]":
                        // This section adds lines without the empty check that the other sections
                        // use.
                        ContenidoCfdiRelacionados.Add(line);
                        break;
                    case "[emisor]":
                        if (!string.IsNullOrEmpty(line)) {
                            ContenidoEmisor.Add(line);
                        }
                        break;
                    case "[receptor]":
                        if (!string.IsNullOrEmpty(line)) {
                            ContenidoReceptor.Add(line);
                        }
                        break;
                    case "[conceptos]":
                    case "[concepto]":
                        if (!string.IsNullOrEmpty(line)) {
                            ContenidoConcepto.Add(line);
                            ContenidoDatos_Add.Add(line);
                        }
                        break;
                    case "[datosaddproducto]":
                        if (!string.IsNullOrEmpty(line)) {
                            ContenidoDatos_Add.Add(line);
                        }
                        break;
                    // Tax detail lines go into ContenidoConcepto right after their concept's
                    // lines, so LLenaDatosConceptos keeps them with the concept that precedes
                    // them.
                    case "[impuesto_detalle_traslado]":
                        if (!string.IsNullOrEmpty(line)) {
                            ContenidoConcepto.Add(line);
                        }
                        break;
                    case "[impuesto_detalle_retenido]":
                        if (!string.IsNullOrEmpty(line)) {
                            ContenidoConcepto.Add(line);
                        }
                        break;
                    case "[impuesto_total_trasladados]":
                        if (!string.IsNullOrEmpty(line)) {
                            ContenidoTotales.Add(line);
                        }
                        break;
                    case "[impuesto_total_retenidos]":
                        if (!string.IsNullOrEmpty(line)) {
                            ContenidoTotales.Add(line);
                        }
                        break;
                    case "[datosadicionales]":
                        if (!string.IsNullOrEmpty(line)){
                            ContenidoDatos_Add.Add(line);
                        }
                        break;
                    case "[pagos]":
                        if (!string.IsNullOrEmpty(line)){
                            ContenidoComplementos.Add(line);
                        }
                        break;
                    case "[totales]":
                        if (!string.IsNullOrEmpty(line)){
                            ContenidoComplementos.Add(line);
                        }
                        break;
                    case "[pago]":
                        if (!string.IsNullOrEmpty(line)){
                            ContenidoComplementos.Add(line);
                        }
                        break;
                    case "[retenciondr]":
                        if (!string.IsNullOrEmpty(line)){
                            ContenidoComplementos.Add(line);
                        }
                        break;
                    case "[trasladodr]":
                        if (!string.IsNullOrEmpty(line)){
                            ContenidoComplementos.Add(line);
                        }
                        break;
                    case "[retencionp]":
                        if (!string.IsNullOrEmpty(line)){
                            ContenidoComplementos.Add(line);
                        }
                        break;
                    case "[trasladop]":
                        if (!string.IsNullOrEmpty(line)){
                            ContenidoComplementos.Add(line);
                        }
                        break;
                    case "[docrelacionado]":
                        if (!string.IsNullOrEmpty(line)){
                            ContenidoComplementos.Add(line);
                        }
                        break;
                    // All foreign-trade sections land in one list; ProcesaComExt separates them
                    // again by header and tag.
                    case "[complementocomercioexterior]":
                    case "[emisorce]":
                    case "[emisordomicilio]":
                    case "[propietarioce]":
                    case "[receptorce]":
                    case "[receptordomicilio]":
                    case "[destinatarioce]":
                    case "[destinatariodomicilio]":
                    case "[mercancia]":
                    case "[mercanciadetalle]":
                        if (!string.IsNullOrEmpty(line)) ContenidoComplementos.Add(line);
                        break;
                    // The three local-tax sections keep separate lists, and LLenaImpuestosLocales
                    // reads each one with its own key set.
                    case "[impuesto_local_retenido]":
                        if (!string.IsNullOrEmpty(line))
                        {
                            ContenidoImpuestosLocalesRetenidos.Add(line);
                        }
                        break;
                    case "[impuesto_local_traslado]":
                        if (!string.IsNullOrEmpty(line))
                        {
                            ContenidoImpuestosLocalesTrasladados.Add(line);
                        }
                        break;
                    case "[impuestos_locales]":
                        if (!string.IsNullOrEmpty(line))
                        {
                            ContenidoImpuestosLocales.Add(line);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Builds the document-level Traslados and Retenciones from the
        /// [IMPUESTO_TOTAL_TRASLADADOS] and [IMPUESTO_TOTAL_RETENIDOS] lines. Every header closes
        /// the section before it, so each section yields at most one tax entry, and its Total line
        /// also writes the matching total into comprobante.Impuestos. The Encabezado field serves
        /// as the current header here and is compared without spaces.
        /// </summary>
        public void LLenaDatosImpuestosTotales(List<string> lines) {
            List<string> retenciones=new List<string>();
            List<string> traslados=new List<string>();
            List<ComprobanteImpuestosTraslado> listatrasladados=new List<ComprobanteImpuestosTraslado>();
            List<ComprobanteImpuestosRetencion> listRetenciones=new List<ComprobanteImpuestosRetencion>();
            foreach (string line in lines)
            {
                //Hacemos la comparacion con el contenido de la linea para evitar generar un error con CAT O PMENOR
                if (line.Contains("[")) {
                    // The check uses the previous header, still in Encabezado, before it is
                    // replaced below; at the first line both lists are empty, so the value
                    // ParseTexto left there has no effect.
                    if (Encabezado.Equals("[impuesto_total_trasladados]") && traslados.Count > 0){
                        // The list builders return null when no section produced an entry, hence
                        // the fallback to an empty list.
                        listatrasladados.AddRange(ListaimpuestosTrasladados(traslados) ?? new List<ComprobanteImpuestosTraslado>());
                        traslados= new List<string>();
                    }
                    if (Encabezado.Equals("[impuesto_total_retenidos]") && retenciones.Count > 0){
                        listRetenciones.AddRange(ListaimpuestosRetenidos(retenciones) ?? new List<ComprobanteImpuestosRetencion>());
                        retenciones= new List<string>();
                    }
                    Encabezado = line.ToLower().Trim().Replace(" ", "");
                }
                switch (Encabezado)
                {
                    case "[impuesto_total_trasladados]":
                        traslados.Add(line);
                        break;
                    case "[impuesto_total_retenidos]":
                        retenciones.Add(line);
                        break;
                }
            }
            // The last section has no header after it and is flushed here.
            if (Encabezado.Equals("[impuesto_total_trasladados]") && traslados.Count > 0){
                List<ComprobanteImpuestosTraslado> Lsttras = ListaimpuestosTrasladados(traslados);
                if (Lsttras != null){
                    listatrasladados.AddRange(Lsttras);
                }
                traslados=new List<string>();
            }
            if (Encabezado.Equals("[impuesto_total_retenidos]") && retenciones.Count > 0){
                List<ComprobanteImpuestosRetencion> Lstret = ListaimpuestosRetenidos(retenciones);
                if (Lstret != null){
                    listRetenciones.AddRange(Lstret);
                }
                retenciones=new List<string>();
            }
            
            // The arrays are assigned after all parsing, on the Impuestos object that the "total"
            // lines may already have created.
            if (listatrasladados.Count > 0) {
                if (comprobante.Impuestos == null) {
                    comprobante.Impuestos = new ComprobanteImpuestos();
                }
                comprobante.Impuestos.Traslados = listatrasladados.ToArray();
            }
             
            if (listRetenciones.Count > 0)
            {
                if (comprobante.Impuestos == null)
                {
                    comprobante.Impuestos = new ComprobanteImpuestos();
                }
                comprobante.Impuestos.Retenciones = listRetenciones.ToArray();
            }
        }

        /// <summary>
        /// Adds each OBSERVACIONESCONCEP line of a concept, matched without case, as an
        /// 'ObConcepto' pair on the concept ProcesaConcepto has just opened. When its value is not
        /// empty the same line also reaches ProcesaConcepto's default case, which adds it again
        /// under the key observacionesconcep.
        /// </summary>
        private void AddDatoAdicionalConceptos(List<string> ConceptosLines)
        {
            foreach (string line in ConceptosLines.Where(l => l.Trim().ToUpper().Contains("OBSERVACIONESCONCEP;")))
            {
                _DatosAdicionales.AgregaDatoAdicionalConcepto("ObConcepto", getValue(line));
            }
        }

        /// <summary>
        /// Splits a block at each header and turns every section into one Traslado through
        /// Procesatrasladados, skipping sections that give null. Returns null rather than an empty
        /// list when no entry came out.
        /// </summary>
        private List<ComprobanteImpuestosTraslado> ListaimpuestosTrasladados(List<string> trasladoList) {
            List<string> tras = new List<string>();
            List<ComprobanteImpuestosTraslado> lstTraslado = new List<ComprobanteImpuestosTraslado>();
            ComprobanteImpuestosTraslado Traslado = new ComprobanteImpuestosTraslado();
            int cantreg = 0;
            foreach (string linea in trasladoList)
            {
                if ((linea.Contains("[") && tras.Count > 0))
                {
                    Traslado = Procesatrasladados(tras);
                    if (Traslado != null) {
                        lstTraslado.Add(Traslado);
                        cantreg++;
                    }
                    tras = new List<string>();
                    tras.Add(linea);
                }
                else
                {
                    tras.Add(linea);
                }
            }
            if (tras.Count > 0){
                Traslado = Procesatrasladados(tras);
                if (Traslado != null){
                    lstTraslado.Add(Traslado);
                    cantreg++;
                }
                tras=new List<string>();
            }
            if (cantreg > 0) {
                return lstTraslado;
            } else {
                return null;
            }
        }

        /// <summary>
        /// Reads one transferred-tax totals section. Codigo, TipoFactor, TasaOCuota, Importe and
        /// Base fill the entry and are counted; Total is not counted, so a section holding only
        /// Total;16 updates the document total but returns null and adds no entry.
        /// </summary>
        private ComprobanteImpuestosTraslado Procesatrasladados(List<string> tras)
        {
            ComprobanteImpuestosTraslado Traslado=new ComprobanteImpuestosTraslado();
            string encabezado = "";
            string impuestoname = "";
            string valor = "";
            int cantreg=0;
            
            foreach (String linea in tras)
            {
                if (linea.Contains("["))
                {
                    // The header is lowercased, trimmed and stripped of all spaces, so
                    // '[Impuesto_Total_Trasladados ]' still matches.
                    encabezado = linea.ToLower().Trim().Replace(" ", "");
                }

                switch (encabezado){
                    case "[impuesto_total_trasladados]":
                        impuestoname = getName(linea);
                        valor = getValue(linea);
                        if (impuestoname == "codigo") {
                            if (!string.IsNullOrEmpty(valor)) {
                                Traslado.Impuesto = valor;
                                cantreg ++;
                            }
                        }

                        if (impuestoname == "tipofactor") {
                            if (!string.IsNullOrEmpty(valor)){
                                Traslado.TipoFactor = valor;
                                cantreg ++;
                            }
                        }

                        // TasaOCuota and Importe set their Specified flags so the serializer
                        // writes them only when given.
                        if (impuestoname == "tasaocuota") {
                            if (!string.IsNullOrEmpty(valor)){
                                Traslado.TasaOCuota = Convert.ToDecimal(valor);
                                Traslado.TasaOCuotaSpecified = true;
                                cantreg ++;
                            }
                        }

                        if (impuestoname == "importe") {
                            if (!string.IsNullOrEmpty(valor)){
                                Traslado.Importe = Convert.ToDecimal(valor);
                                Traslado.ImporteSpecified = true;
                                cantreg ++;
                            }
                        }

                        if (impuestoname == "base"){
                            if (!string.IsNullOrEmpty(valor)){
                                Traslado.Base = Convert.ToDecimal(valor);
                                cantreg ++;
                            }
                        }

                        if (impuestoname == "total"){
                            if (!string.IsNullOrEmpty(valor)){
								// The total is stored on the existing ComprobanteImpuestos, which
								// is created only if none exists yet, so earlier values are kept.
								ComprobanteImpuestos cIm = comprobante.Impuestos ?? new ComprobanteImpuestos();
								cIm.TotalImpuestosTrasladados = Convert.ToDecimal(valor);
								cIm.TotalImpuestosTrasladadosSpecified=true;
								comprobante.Impuestos = cIm;
                            }
                        }
                        break;
                }
            }

            if (cantreg > 0) {
                return Traslado;
            } else {
                return null;
            }
        }

        /// <summary>
        /// Same splitting as ListaimpuestosTrasladados, for withheld taxes through
        /// Procesaretencion; returns null when no entry came out.
        /// </summary>
        private List<ComprobanteImpuestosRetencion> ListaimpuestosRetenidos(List<string> retencionList) {
            List<string> tras = new List<string>();
            List<ComprobanteImpuestosRetencion> lstRetencion = new List<ComprobanteImpuestosRetencion>();
            ComprobanteImpuestosRetencion Retencion = new ComprobanteImpuestosRetencion();
            int cantreg = 0;
            foreach (string linea in retencionList)
            {
                if ((linea.Contains("[") && tras.Count > 0))
                {
                    Retencion = Procesaretencion(tras);
                    if (Retencion != null) {
                        lstRetencion.Add(Retencion);
                        cantreg++;
                    }
                    tras = new List<string>();
                    tras.Add(linea);
                }
                else
                {
                    tras.Add(linea);
                }
            }
            if (tras.Count > 0){
                Retencion = Procesaretencion(tras);
                if (Retencion != null) {
                    lstRetencion.Add(Retencion);
                    cantreg++;
                }
                tras=new List<string>();
            }
            if (cantreg > 0) {
                return lstRetencion;
            } else {
                return null;
            }
        }

        /// <summary>
        /// Reads one withheld-tax totals section: Codigo and Importe fill the entry, and Total sets
        /// TotalImpuestosRetenidos on comprobante.Impuestos, creating that object if needed. As
        /// with transfers, a section holding only Total returns null.
        /// </summary>
        private ComprobanteImpuestosRetencion Procesaretencion(List<string> reten)
        {
            ComprobanteImpuestosRetencion Retencion=new ComprobanteImpuestosRetencion();
            string encabezado = "";
            string retenidoname = "";
            string valor = "";
            int cantreg = 0;
            foreach (String linea in reten)
            {
                if (linea.Contains("["))
                {
                    encabezado = linea.ToLower().Trim().Replace(" ", "");
                }

                switch (encabezado)
                {
                    case "[impuesto_total_retenidos]":
                        retenidoname = getName(linea);
                        valor = getValue(linea);
                        if (retenidoname == "codigo") {
                            if (!string.IsNullOrEmpty(valor)) {
                                Retencion.Impuesto = valor;
                                cantreg++;
                            }
                        }

                        if (retenidoname == "importe") {
                            if (!string.IsNullOrEmpty(valor)) {
                                Retencion.Importe = Convert.ToDecimal(valor);
                                cantreg++;
                            }
                        }

                        if (retenidoname == "total") {
                            if (!string.IsNullOrEmpty(valor)) {
                                if (comprobante.Impuestos == null) {
                                    comprobante.Impuestos = new ComprobanteImpuestos();
                                }
                                comprobante.Impuestos.TotalImpuestosRetenidos = Convert.ToDecimal(valor);
                                comprobante.Impuestos.TotalImpuestosRetenidosSpecified = true;
                            }
                        }
                        break;
                }
            }
            if (cantreg > 0) {
                return Retencion;
            } else {
                return null;
            }
        }

        /// <summary>
        /// Builds one Conceptos entry from a block that starts with its concept header and may hold
        /// [IMPUESTO_DETALLE_TRASLADO] and [IMPUESTO_DETALLE_RETENIDO] sections. It opens a concept
        /// in _DatosAdicionales before parsing and closes it afterwards, and concept keys it does
        /// not map go into that open concept. Each tax section yields at most one tax entry.
        /// </summary>
        private ComprobanteConcepto ProcesaConcepto(List<string> conceptolist)
        {
            string encabezado = string.Empty;
            string valorname = string.Empty;
            string numpedimento = string.Empty;
            ComprobanteConcepto concep = null;
            List<ComprobanteConceptoInformacionAduanera> ListaInformacionAduanera = null;
            ComprobanteConceptoImpuestosRetencion itemretencion = null;
            ComprobanteConceptoImpuestosTraslado itemtraslado = null;
            List<String> retenidolist = null;
            List<String> trasladadolist = null;
            List<ComprobanteConceptoImpuestosTraslado> listatrasladados = null;
            List<ComprobanteConceptoImpuestosRetencion> listretenido = null;
            _DatosAdicionales.AbreConcepto();
            AddDatoAdicionalConceptos(conceptolist);
            try {
                concep = new ComprobanteConcepto();
                itemretencion = new ComprobanteConceptoImpuestosRetencion();
                itemtraslado = new ComprobanteConceptoImpuestosTraslado();
                ListaInformacionAduanera = new List<ComprobanteConceptoInformacionAduanera>();
                retenidolist = new List<String>();
                trasladadolist = new List<String>();
                listatrasladados = new List<ComprobanteConceptoImpuestosTraslado> { };
                listretenido = new List<ComprobanteConceptoImpuestosRetencion> { };
                if (conceptolist != null) {
                    // A one-line block holds only the header; it returns null from inside the try,
                    // so the CierraConcepto call at the end is not reached for it, and
                    // LLenaDatosConceptos filters the null out.
                    if (conceptolist.Count == 1) return null;
                }
                foreach (string linea in conceptolist) {
                //Se cambia comparación con contenido por Contains para evitar que genero un error con contenido CAT O PMENOR
                if (linea.Contains("["))
                {
                    //Validamos que al cambiar de nodo ya se ha leido alguna linea del nodo de impuestos
                    //Solo procesamos esta información si la lista contiene algún registro para evitar errores 
                    //no previstos con la lista
                    if (encabezado.Equals("[impuesto_detalle_traslado]") && trasladadolist.Count > 0)
                    {
                        // A tax section is flushed when the next header arrives; encabezado still
                        // names the previous section at this point.
                        itemtraslado = ProcesaTrasladados(trasladadolist);
                        if (itemtraslado != null) listatrasladados.Add(itemtraslado);
                        trasladadolist= new List<string>();
                    }
                    if (encabezado.Equals("[impuesto_detalle_retenido]") && retenidolist.Count > 0)
                    {
                        itemretencion = ProcesaRetenciones(retenidolist);
                        if (itemretencion != null) listretenido.Add(itemretencion);
                        retenidolist = new List<string>();
                    }
                    // Lowercased and trimmed, like every other header read.
                    encabezado = linea.ToLower().Trim();
                }
                switch (encabezado) {
                    case "[conceptos]":
                    case "[concepto]":
                        valorname = getName(linea);
                        // getValue is called again for each field, and values keep their spaces,
                        // except the pedimento parts, which are trimmed.
                        if (!string.IsNullOrEmpty(getValue(linea))) {
                            switch (valorname) {
                                case "claveprodserv":
                                    concep.ClaveProdServ = getValue(linea);
                                    break;
                                case "noidentificacion":
                                    concep.NoIdentificacion = getValue(linea);
                                    break;
                                case "cantidad":
                                    concep.Cantidad = Convert.ToDecimal(getValue(linea));
                                    break;
                                case "claveunidad":
                                    concep.ClaveUnidad = getValue(linea);
                                    break;
                                case "unidad":
                                    concep.Unidad = getValue(linea);
                                    break;
                                case "descripcion":
                                    concep.Descripcion = getValue(linea);
                                    break;
                                case "precio":
                                    concep.ValorUnitario = Convert.ToDecimal(getValue(linea));
                                    break;
                                case "importe":
                                    concep.Importe = Convert.ToDecimal(getValue(linea));
                                    break;
                                case "objetoimp":
                                    concep.ObjetoImp = getValue(linea);
                                    break;
                                case "descuento":
                                    // Descuento is stored only when positive; zero or a negative
                                    // value clears the flag, so the attribute is left out.
                                    if(Convert.ToDecimal(getValue(linea)) > 0) {
                                        concep.Descuento = Convert.ToDecimal(getValue(linea));
                                        concep.DescuentoSpecified = true;
                                    } else concep.DescuentoSpecified = false;
                                    break;
                                case "numeropedimento":
                                    // 'P1, P2,' becomes two InformacionAduanera entries, P1 and
                                    // P2, after trimming, dropping the trailing comma and
                                    // splitting on commas.
                                    numpedimento = getValue(linea);
                                    foreach (string np in numpedimento.Trim().TrimEnd(',').Split(',')){
                                        ListaInformacionAduanera.Add
                                            (
                                                new ComprobanteConceptoInformacionAduanera() { NumeroPedimento=np.Trim() }
                                            );                              
                                    }
                                    break;
                                default:
                                    //Se agrego para considerar datos adiciones fuera de concepto a nivel concepto y en el Xml
                                    //lo coloco a nivel cabecera del mismo, siempre y cuando coincidan con los tags contemplados
                                    //estos deben ser ingresados en el primer concepto
                                    _DatosAdicionales.AgregaDatoAdicionalConcepto
                                        (
                                        getName(linea),
                                        getValue(linea)
                                        );
                                    break;
                            }
                        }
                        break;
                    case "[impuesto_detalle_traslado]":
                        trasladadolist.Add(linea);
                        break;
                    case "[impuesto_detalle_retenido]":
                        retenidolist.Add(linea);
                        break;
                }
            }

            if (trasladadolist.Count != 0) {
                itemtraslado = ProcesaTrasladados(trasladadolist);
                if (itemtraslado != null) listatrasladados.Add(itemtraslado);
                trasladadolist= new List<string>();
            }
            if (retenidolist.Count != 0) {
                itemretencion = ProcesaRetenciones(retenidolist);
                if (itemretencion != null) listretenido.Add(itemretencion);
                retenidolist= new List<string>();
            }
            // Retentions create the Impuestos node and transfers reuse it when it exists, so both
            // lists end up on the same node.
            if (listretenido.Count > 0)
            {
                concep.Impuestos = new ComprobanteConceptoImpuestos();
                concep.Impuestos.Retenciones = listretenido.ToArray();
            }
            if (listatrasladados.Count > 0){
                if(concep.Impuestos == null) {
                    concep.Impuestos = new ComprobanteConceptoImpuestos();
                }
                concep.Impuestos.Traslados = listatrasladados.ToArray();
            }
            if (ListaInformacionAduanera.Count > 0) concep.InformacionAduanera = ListaInformacionAduanera.ToArray();
            }catch (Exception ex){
                throw ex;
            }finally{
                numpedimento = null;
                if (retenidolist != null){
                    retenidolist.Clear();
                    retenidolist= null;
                }
                if (trasladadolist != null){
                    trasladadolist.Clear();
                    trasladadolist=null;
                }
            }
            //Cerramos nodo de concepto
            _DatosAdicionales.CierraConcepto();
            return concep;
        }

        /// <summary>
        /// Splits ContenidoConcepto into one block per [CONCEPTOS] or [CONCEPTO] header, in any
        /// case, and runs ProcesaConcepto on each, so tax detail lines stay with the concept before
        /// them. Null results are dropped and Conceptos is always assigned, empty when there are no
        /// concept lines.
        /// </summary>
        public void LLenaDatosConceptos(List<string> lines){
            List<string> ContenidoXConcepto = null;
            List<ComprobanteConcepto> ListaConceptos = null;
            try{
                ContenidoXConcepto = new List<string>();
                ListaConceptos = new List<ComprobanteConcepto>();
                foreach (string line in lines){
                    //Validamos que la linea no empiece con el encabezado indicado
                    if ((line.ToLower().Trim().Equals("[conceptos]") || line.ToLower().Trim().Equals("[concepto]")) && ContenidoXConcepto.Count > 0){
                        //Procesamos el contenido encontrado en la string list
                        ListaConceptos.Add(ProcesaConcepto(ContenidoXConcepto));
                        ContenidoXConcepto = new List<string>();
                        ContenidoXConcepto.Add(line);
                    }else ContenidoXConcepto.Add(line);
                }
                //Proceso para agregar el ultimo concepto de la cadena de lineas
                if (ContenidoXConcepto.Count > 0)
                {
                    ListaConceptos.Add(ProcesaConcepto(ContenidoXConcepto));
                    ContenidoXConcepto = new List<string>();
                }
                comprobante.Conceptos = ListaConceptos.Where(cc => cc != null).ToArray();
            }
            catch(Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (ContenidoXConcepto != null)
                {
                    ContenidoXConcepto.Clear();
                    ContenidoXConcepto = null;
                }
            }
        }

        /// <summary>
        /// Builds one concept-level retention: either 'impuesto' or 'codigo' sets the tax code, and
        /// the entry is returned only when some field had a value. The header line has no value and
        /// is skipped.
        /// </summary>
        private ComprobanteConceptoImpuestosRetencion ProcesaRetenciones(List<string> retenidolist)
        {
            ComprobanteConceptoImpuestosRetencion retenc = new ComprobanteConceptoImpuestosRetencion();
            string nombre = "";
            string valor = "";
            int cantReg = 0;
            foreach (String item in retenidolist)
            {
                nombre = getName(item);
                valor = getValue(item);
                if (!string.IsNullOrEmpty(valor)) {
                    switch (nombre){
                        case "base":
                            retenc.Base = Convert.ToDecimal(getValue(item));
                            cantReg++;
                            break;
                        case "importe":
                            retenc.Importe = Convert.ToDecimal(getValue(item));
                            cantReg++;
                            break;
                        case "impuesto":
                        case "codigo":
                            retenc.Impuesto = getValue(item);
                            cantReg++;
                            break;
                        case "tasaocuota":
                            retenc.TasaOCuota = Convert.ToDecimal(valor);
                            cantReg++;
                            break;
                        case "tipofactor":
                            retenc.TipoFactor = getValue(item);
                            cantReg++;
                            break;
                    }
                }
            }
            if (cantReg != 0) {
                return retenc;
            } else {
                return null;
            }
        }

        /// <summary>
        /// Builds one concept-level transfer the same way, but only 'codigo' sets the tax code, and
        /// Importe and TasaOCuota also set their Specified flags so they are written only when
        /// given.
        /// </summary>
        private ComprobanteConceptoImpuestosTraslado ProcesaTrasladados(List<string> trasladadolist){
            ComprobanteConceptoImpuestosTraslado trasl = new ComprobanteConceptoImpuestosTraslado();
            string nombre = "";
            string valor = "";
            int cantReg = 0;

            foreach (String item in trasladadolist) {
                nombre = getName(item);
                valor = getValue(item);
                if (!string.IsNullOrEmpty(valor)) {
                    switch (nombre) {
                        case "base":
                            trasl.Base = Convert.ToDecimal(valor);
                            cantReg++;
                            break;
                        case "importe":
                            trasl.Importe = Convert.ToDecimal(valor);
                            trasl.ImporteSpecified = true;
                            cantReg++;
                            break;
                        case "codigo":
                            trasl.Impuesto = valor;
                            cantReg++;
                            break;
                        case "tasaocuota":
                            trasl.TasaOCuota = Convert.ToDecimal(valor);
                            trasl.TasaOCuotaSpecified = true;
                            cantReg++;
                            break;
                        case "tipofactor":
                            trasl.TipoFactor = valor;
                            cantReg++;
                            break;
                    }
                }
            }

            if (cantReg != 0) {
                return trasl;
            } else {
                return null;
            }
        }

        /// <summary>
        /// Fills a new receiver from the [RECEPTOR] lines and always assigns it, even when there
        /// were none. razonsocial maps to Nombre and unknown keys are ignored.
        /// </summary>
        private void LLenaDatosReceptor(List<string> lines) {
            ComprobanteReceptor Receptor = new ComprobanteReceptor();
            foreach (string line in lines){
                if ((getValue(line) != "")){
                    if ((getName(line) == "rfc")){
                        Receptor.Rfc = getValue(line);
                    }else if ((getName(line) == "razonsocial")){
                        Receptor.Nombre = getValue(line);
                    }else if ((getName(line) == "residenciafiscal")){
                        // The outer check already requires a non-empty value, so this branch ends
                        // with ResidenciaFiscalSpecified set to true.
                        Receptor.ResidenciaFiscal = getValue(line);
                        if (string.IsNullOrEmpty(Receptor.ResidenciaFiscal)){
                            Receptor.ResidenciaFiscal=null;
                            Receptor.ResidenciaFiscalSpecified=false;
                        }
                        if (!string.IsNullOrEmpty(Receptor.ResidenciaFiscal)){
                            Receptor.ResidenciaFiscalSpecified=true;
                        }
                    }else if ((getName(line) == "numregidtrib")){
                        Receptor.NumRegIdTrib = getValue(line);
                    }else if ((getName(line) == "usocfdi")){
                        Receptor.UsoCFDI = getValue(line);
                    }else if ((getName(line) == "regimenfiscal")) {
                        Receptor.RegimenFiscalReceptor= getValue(line);
                    }else if ((getName(line) == "domiciliofiscal")) {
                        Receptor.DomicilioFiscalReceptor= getValue(line);
                    }else if ((getName(line) == "email")){
                        //Obtenemos el contenido de la linea, quitamos espacios en blanco y separamos por punto y coma para obtener 
                        //los emails que existen en la misma.
                        string[] email=line.Trim().Split(';');
                        string emails = "";
                        int i = 0;
                        //Recorremos la lista de emails omitiendo el nombre de la clave y unimos los correos separados por punto y coma.
                        //Agregamos los datos adicionales
                        foreach (string correo in email) {
                            i++;
                            if (i == 1) { continue; }
                            if (!string.IsNullOrEmpty(correo)) {
                                emails = emails + correo.Trim() + ";";
                            }
                        }
                        // The list is stored both as the emailr pair and in Emailenvia; a later
                        // Email line replaces Emailenvia.
                        _DatosAdicionales.AgregaDatoAdicionalGlobal("emailr", emails);
                        Emailenvia=emails;
                    }else{}
                }else{}
            }
            comprobante.Receptor = Receptor;
        }

        /// <summary>
        /// Reads only rfc, nombre and regimenfiscal, overwriting the emisor field only for lines
        /// that have a value, and then assigns that field to comprobante.Emisor.
        /// </summary>
        private void LLenaDatosEmisor(List<string> lines) {
            foreach (string line in lines){
                if ((getValue(line) != "")){
                    if ((getName(line) == "rfc")){
                        emisor.Rfc = getValue(line);
                    }else if ((getName(line) == "nombre")){
                        emisor.Nombre = getValue(line);
                    }else if ((getName(line) == "regimenfiscal")){
                        emisor.RegimenFiscal = getValue(line);
                    }else{}
                }else{}
            }
            comprobante.Emisor = emisor;
        }

        /// <summary>
        /// Maps [CFD] keys onto comprobante attributes; the header line and empty values are
        /// skipped and unknown keys are ignored. Fecha is kept as text, while SubTotal, Descuento,
        /// TipoCambio and Total go through Convert.ToDecimal, which follows the current culture and
        /// throws on text it cannot read.
        /// </summary>
        private void LLenaDatosComprobante(List<string> lines) {
            foreach (string line in lines){
                if ((getValue(line) != "")){
                    if ((getName(line) == "serie")){
                        comprobante.Serie = getValue(line);
                    }else if ((getName(line) == "folio")){
                        comprobante.Folio = getValue(line);
                    }else if ((getName(line) == "fecha")){
                        comprobante.Fecha = getValue(line);
                    }else if (getName(line) == "sello"){
                        comprobante.Sello = getValue(line);
                    }else if ((getName(line) == "formadepago")){
                        // The outer check guarantees a value, so FormaPagoSpecified ends up true
                        // here; MetodoPago below follows the same pattern.
                        comprobante.FormaPago = getValue(line);
                        if (string.IsNullOrEmpty(comprobante.FormaPago)){
                            comprobante.FormaPago=null;
                            comprobante.FormaPagoSpecified=false;
                        }
                        if (!string.IsNullOrEmpty(comprobante.FormaPago)){
                            comprobante.FormaPagoSpecified=true;
                        }
                    }else if ((getName(line) == "nocertificado")){
                        comprobante.NoCertificado = getValue(line);
                    }else if ((getName(line) == "certificado")){
                        comprobante.Certificado = getValue(line);
                    }else if ((getName(line) == "condicionesdepago")){
                        comprobante.CondicionesDePago = getValue(line);
                    }else if ((getName(line) == "subtotal")){
                        comprobante.SubTotal = Convert.ToDecimal(getValue(line));
                    }else if ((getName(line) == "descuento")){
                        comprobante.Descuento = Convert.ToDecimal(getValue(line));
                        // Descuento and TipoCambio are flagged only when positive, so a value of 0
                        // is stored but the attribute is left out of the XML.
                        if (comprobante.Descuento <= 0){
                            comprobante.DescuentoSpecified=false;
                        }
                        if (comprobante.Descuento > 0){
                            comprobante.DescuentoSpecified=true;
                        }
                    }else if ((getName(line) == "moneda")){
                        comprobante.Moneda = getValue(line);
                    }else if ((getName(line) == "tipodecambio")){
                        comprobante.TipoCambio = Convert.ToDecimal(getValue(line));
                        if (comprobante.TipoCambio <= 0){
                            comprobante.TipoCambioSpecified=false;
                        }
                        if (comprobante.TipoCambio > 0){
                            comprobante.TipoCambioSpecified=true;
                        }
                    }else if ((getName(line) == "total")){
                        comprobante.Total = Convert.ToDecimal(getValue(line));
                    }else if ((getName(line) == "tipodecomprobante")){
                        comprobante.TipoDeComprobante = getValue(line);
                    }else if ((getName(line) == "metododepago")) {
                        comprobante.MetodoPago= getValue(line);
                        if (string.IsNullOrEmpty(comprobante.MetodoPago)) {
                            comprobante.MetodoPago=null;
                            comprobante.MetodoPagoSpecified=false;
                        }
                        if (!string.IsNullOrEmpty(comprobante.MetodoPago)) {
                            comprobante.MetodoPagoSpecified=true;
                        }
                    }else if ((getName(line) == "lugarexpedicion")){
                        comprobante.LugarExpedicion = getValue(line);
                    }else if ((getName(line) == "confirmacion")) {
                        comprobante.Confirmacion= getValue(line);
                    }else if ((getName(line) == "exportacion")) {
                        comprobante.Exportacion= getValue(line);
                    }else{}
                }else{}
            }
        }
	}
}
