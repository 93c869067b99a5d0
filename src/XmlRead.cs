/*
 * Reads values from the XML string stored at construction. Every lookup method except
 * getAttributeXML builds a fresh XmlReader over XML and stores it in the reader field, so lookups
 * do not share a read position and can be called in any order. getAttributeXML reads from a reader
 * the caller passes in and moves it forward. checaDecimales and extraeCambios instead load whole
 * XmlDocuments with XmlResolver set to null, so no external resources are resolved. The
 * reader-based lookups compare qualified names exactly, so any prefix must be part of the name
 * that is asked for.
 */
#define TRACE
using System;
using System.Collections.Generic;
using System.Web;
using System.Xml;

namespace TimbradoTelmevik
{
    class XmlRead
    {
        /// <summary>
        /// Each reader-based lookup replaces this field. After a call it holds that call's reader,
        /// left wherever the call stopped reading.
        /// </summary>
        public XmlReader reader = null;
        public string XML = "";
        /// <summary>
        /// Only stores the string. Parse errors therefore come from whichever method first reads
        /// XML.
        /// </summary>
        public XmlRead(string xml)
        {
            this.XML = xml;
        }

        /// <summary>
        /// Returns false as soon as any checked attribute has more than six digits after its last
        /// dot, and true otherwise. It checks the children of the first cfdi:Conceptos element,
        /// then those of the first cfdi:Traslados and cfdi:Retenciones blocks if they exist.
        /// </summary>
        public Boolean checaDecimales()
        {
            XmlDocument miXml = new XmlDocument();
            miXml.XmlResolver = null;
            miXml.LoadXml(XML);
            XmlElement nodeCuerpo = (XmlElement)miXml.GetElementsByTagName("cfdi:Conceptos").Item(0);
            XmlNodeList nodes = nodeCuerpo.ChildNodes;
            for (int i = 0; i < nodes.Count; i++)
            {
                XmlElement nodo = (XmlElement)nodes.Item(i);
                // GetAttribute returns an empty string for a missing attribute. LastIndexOf then
                // gives -1, so a missing value passes the check.
                String importeVal = nodo.GetAttribute("importe");
                String valorUnitarioVal = nodo.GetAttribute("valorUnitario");
                String cantidadVal = nodo.GetAttribute("cantidad");

                // Counts the characters after the last dot. "12.123456" leaves "123456" (6) and
                // passes, while "12.1234567" leaves 7 and makes the method return false. A value
                // with no dot, such as "100", always passes.
                if ((importeVal != null && importeVal.LastIndexOf(".") > -1 && importeVal.Substring(importeVal.LastIndexOf(".") + 1).Length > 6) ||
                    (valorUnitarioVal != null && valorUnitarioVal.LastIndexOf(".") > -1 && valorUnitarioVal.Substring(valorUnitarioVal.LastIndexOf(".") + 1).Length > 6) ||
                    (cantidadVal != null && cantidadVal.LastIndexOf(".") > -1 && cantidadVal.Substring(cantidadVal.LastIndexOf(".") + 1).Length > 6)) {
                    return false;
                }
            }

            // Only the first Traslados element is examined. For tax lines the tasa attribute is
            // checked as well as importe.
            nodeCuerpo = (XmlElement)miXml.GetElementsByTagName("cfdi:Traslados").Item(0);
            if (nodeCuerpo != null) {
                nodes = nodeCuerpo.ChildNodes;
                for (int i = 0; i < nodes.Count; i++) {
                    XmlElement nodo = (XmlElement)nodes.Item(i);
                    String importeVal = nodo.GetAttribute("importe");
                    String tasaVal = nodo.GetAttribute("tasa");

                    if ((importeVal != null && importeVal.LastIndexOf(".") > -1 && importeVal.Substring(importeVal.LastIndexOf(".") + 1).Length > 6) ||
                        (tasaVal != null && tasaVal.LastIndexOf(".") > -1 && tasaVal.Substring(tasaVal.LastIndexOf(".") + 1).Length > 6)) {
                        return false;
                    }
                }
            }

            // Only importe is checked for withholdings, and again only in the first Retenciones
            // element.
            nodeCuerpo = (XmlElement)miXml.GetElementsByTagName("cfdi:Retenciones").Item(0);
            if (nodeCuerpo != null) {
                nodes = nodeCuerpo.ChildNodes;
                for (int i = 0; i < nodes.Count; i++) {
                    XmlElement nodo = (XmlElement)nodes.Item(i);
                    String importeVal = nodo.GetAttribute("importe");

                    if (importeVal != null && importeVal.LastIndexOf(".") > -1 && importeVal.Substring(importeVal.LastIndexOf(".") + 1).Length > 6) {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Merges one element of XML into the document xmlBase and returns the merged markup.
        /// Attributes of the first element called name overwrite same-named attributes of
        /// Comprobante/name in the base, and attributes the base lacks are not added. Each child is
        /// then either merged attribute by attribute or imported whole.
        /// </summary>
        public String extraeCambios(String xmlBase, String name) {
            XmlDocument miXml = new XmlDocument();
            miXml.XmlResolver = null;
            miXml.LoadXml(this.XML);
            XmlDocument miXml2 = new XmlDocument();
            miXml2.XmlResolver = null;
            miXml2.LoadXml(xmlBase);
            try {
                // Takes the first element with this qualified name in XML. If there is none, the
                // null dereference below is caught and the base comes back unchanged.
                XmlElement nodeEmisor = (XmlElement)miXml.GetElementsByTagName(name).Item(0);
                for (int i = 0; i < nodeEmisor.Attributes.Count; i++) {
                    XmlAttribute nodoEmisor_attr = nodeEmisor.Attributes[i];
                    // This XPath has no namespace manager, so it matches only unprefixed,
                    // unnamespaced elements, starting from a root element named Comprobante.
                    XmlNode nodexmlbase = miXml2.SelectSingleNode("Comprobante/" + name);
                    if (nodexmlbase != null) {
                        for (int j = 0; j < nodexmlbase.Attributes.Count; j++) {
                            if (nodexmlbase.Attributes[j].Name.Equals(nodoEmisor_attr.Name)) {
                                nodexmlbase.Attributes[j].Value = nodoEmisor_attr.Value;
                            }
                        }

                    }
                }

                XmlNodeList emisorHijos = nodeEmisor.ChildNodes;
                // Holds the names of children already imported in this call. When a later child
                // has one of these names, the lookup is skipped so it is appended again rather
                // than merged into the copy just added.
                List<string> importados = new List<string>();
                for (int i = 0; i < emisorHijos.Count; i++) {
                    XmlElement nodoEmisor_hijo = (XmlElement)emisorHijos.Item(i);
                    //Verificamos si en el xmlBase existe este nodo, de existir, sobreescribimos sus atributos, sino, lo importamos
                    XmlNode nodoEmisorHijo_xb = importados.Contains(nodoEmisor_hijo.Name) ? null : miXml2.SelectSingleNode("Comprobante/" + name + "/" + nodoEmisor_hijo.Name);
                    // A child missing from the base is copied whole, with all its descendants,
                    // under Comprobante/name, and so is each later child of the same name. A child
                    // that already exists only has its matching attributes overwritten.
                    if (nodoEmisorHijo_xb == null) {
                        //El nodo no existe
                        nodoEmisorHijo_xb = miXml2.SelectSingleNode("Comprobante/" + name);
                        importados.Add(nodoEmisor_hijo.Name);
                        // Clone is deep, and ImportNode with true copies the whole subtree into
                        // the base document before it is appended.
                        XmlNode importnode = nodoEmisor_hijo.Clone();
                        XmlNode newNode = miXml2.ImportNode(importnode, true);
                        nodoEmisorHijo_xb.AppendChild(newNode);
                    }
                    else {
                        //Existe este nodo del xml principal en el xmlBase
                        for (int j = 0; j < nodoEmisor_hijo.Attributes.Count; j++) {
                            XmlAttribute nodoEmisorHijo_attr = nodoEmisor_hijo.Attributes[j];
                            // Always resolves to the first base element with this name. If XML has
                            // several children of one name that all exist in the base, each writes
                            // into that same element and the last one's values remain.
                            XmlNode nodexmlbase = miXml2.SelectSingleNode("Comprobante/" + name + "/" + nodoEmisor_hijo.Name);
                            if (nodexmlbase != null) {
                                for (int l = 0; l < nodexmlbase.Attributes.Count; l++) {
                                    if (nodexmlbase.Attributes[l].Name.Equals(nodoEmisorHijo_attr.Name)) {
                                        nodexmlbase.Attributes[l].Value = nodoEmisorHijo_attr.Value;
                                    }
                                }
                            }
                        }
                    }
                }
            } catch (Exception) {

            }

            // Includes whatever changes were made before any exception, because the catch block
            // lets execution reach this line.
            return miXml2.InnerXml;
        }

        /// <summary>
        /// Advances the caller's reader until it reaches an element named node that carries the
        /// attribute, and returns that value. The reader is left on that element, so a second call
        /// continues after it. Matching elements that lack the attribute are passed over. If the
        /// end is reached, it returns an empty string.
        /// </summary>
        public string getAttributeXML(XmlReader reader2, string node, string atribute)
        {
            String value = "";
            while (reader2.Read())
            {
                switch (reader2.NodeType)
                {
                    case XmlNodeType.Element:
                        if (reader2.Name.Equals(node))
                        {
                            if (reader2.GetAttribute(atribute) != null)
                            {
                                value = reader2.GetAttribute(atribute);
                                return value;
                            }
                        }
                        break;
                }
            }

            return "";
        }

        /// <summary>
        /// Scans the whole document and keeps overwriting the value, so the last matching element
        /// wins. For example, &lt;a x="1"/&gt;&lt;a x="2"/&gt; with node "a" and atribute "x" gives
        /// "2". It returns "" when no element has the attribute.
        /// </summary>
        public string getAttribute(string node, string atribute)
        {
            String value = "";
            reader = XmlReader.Create(new System.IO.StringReader(XML));
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (reader.Name.Equals(node))
                        {
                            if (reader.GetAttribute(atribute) != null)
                            {
                                value = reader.GetAttribute(atribute);
                            }
                        }

                        break;
                }
            }
            return value;
        }

        /// <summary>
        /// Like getAttribute, the whole document is scanned and the last element named node decides
        /// the result. ReadString returns that element's text up to its first child markup, or ""
        /// when nothing matches.
        /// </summary>
        public string getNodeValue(string node)
        {
            String value = "";
            reader = XmlReader.Create(new System.IO.StringReader(XML));
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (reader.Name.Equals(node))
                        {
                            value = reader.ReadString();
                        }

                        break;
                }
            }
            return value;
        }

        public List<Dictionary<string, string>> getChildrenNodes(string node)
        {
            List<Dictionary<string, string>> list = new List<Dictionary<string, string>>();
            String value = "";
            reader = XmlReader.Create(new System.IO.StringReader(XML));
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (reader.Name.Equals(node))
                        {
                            value = reader.ReadString();
                        }
                        break;
                }
            }
            return list;
        }


        /// <summary>
        /// ReadToFollowing compares the qualified name, so only an element named exactly Addenda
        /// matches. If none exists, the reader ends at end of file, and ReadInnerXml yields an
        /// empty string that Trim leaves empty.
        /// </summary>
        public string getAddenda()
        {
            String value = "";
            reader = XmlReader.Create(new System.IO.StringReader(XML));
            reader.ReadToFollowing("Addenda");
            value = reader.ReadInnerXml().Trim();
            return value;

        }

        /// <summary>
        /// Reads only the first element with this qualified name. Namespace declarations on it
        /// appear as attributes too, so xmlns entries can be among the keys. It returns an empty
        /// dictionary when the element is absent or has no attributes.
        /// </summary>
        public Dictionary<string, string> getAttributes(String node)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            reader = XmlReader.Create(new System.IO.StringReader(XML));
            reader.ReadToFollowing(node);
            if (reader.HasAttributes)
            {
                while (reader.MoveToNextAttribute())
                {
                    if (!values.ContainsKey(reader.Name))
                        values.Add(reader.Name, reader.Value);
                }
            }
            return values;
        }
        /// <summary>
        /// Turns the children of the first VentaDetalle into one dictionary per Detalle row. For
        /// example, &lt;Detalle a="1"&gt;&lt;DetalleGrafico b="2"&gt;&lt;Aduana
        /// c="3"/&gt;&lt;/DetalleGrafico&gt;&lt;/Detalle&gt;&lt;Detalle a="4"/&gt; gives [{a:1,
        /// DG_b:2, DG_c:3}, {a:4}]. Within a row the first value for a key is kept.
        /// </summary>
        public List<Dictionary<string, string>> getDetails()
        {
            List<Dictionary<string, string>> values = new List<Dictionary<string, string>>();
            Dictionary<string, string> tmpDictionary = null;
            reader = XmlReader.Create(new System.IO.StringReader(XML));
            // If VentaDetalle is absent, the reader is at end of file. The first Read then returns
            // false, and the result is an empty list.
            reader.ReadToFollowing("VentaDetalle");
            bool isGraph = false;
            bool isEnd = false;
            while (isEnd == false)
            {
                if (reader.Read() == false)
                {
                    break;
                }

                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        // A new Detalle closes the previous row. That row is added only if it
                        // collected at least one key, so a Detalle with no attributes anywhere
                        // beneath it is dropped.
                        if (reader.Name.Equals("Detalle"))
                        {
                            if (tmpDictionary != null && tmpDictionary.Count > 0)
                            {
                                isGraph = false;
                                values.Add(tmpDictionary);
                            }
                            tmpDictionary = new Dictionary<string, string>();
                            if (reader.HasAttributes)
                            {
                                while (reader.MoveToNextAttribute())
                                {
                                    if (!tmpDictionary.ContainsKey(reader.Name))
                                        tmpDictionary.Add(reader.Name, reader.Value);
                                }
                            }
                        }

                        else if (reader.Name.Equals("DetalleGrafico"))
                        {
                            // Attributes of a graphic detail get the DG_ prefix so they cannot
                            // collide with the row's own attribute names.
                            isGraph = true;
                            if (reader.HasAttributes)
                            {
                                while (reader.MoveToNextAttribute())
                                {
                                    if (!tmpDictionary.ContainsKey("DG_" + reader.Name))
                                        tmpDictionary.Add("DG_" + reader.Name, reader.Value);
                                }
                            }

                        }
                        else if (reader.Name.Equals("Aduana") && isGraph)
                        {
                            // An Aduana is prefixed only after a DetalleGrafico in the same row.
                            // Otherwise it falls through to the plain branch below and keeps its
                            // bare names.
                            if (reader.HasAttributes)
                            {
                                while (reader.MoveToNextAttribute())
                                {
                                    if (!tmpDictionary.ContainsKey("DG_" + reader.Name))
                                        tmpDictionary.Add("DG_" + reader.Name, reader.Value);
                                }
                            }

                        }
                        else
                        {
                            // Any other element inside the section adds its attributes to the
                            // current row unprefixed. A name already present in the row keeps its
                            // earlier value.
                            if (reader.HasAttributes)
                            {
                                while (reader.MoveToNextAttribute())
                                {
                                    if (!tmpDictionary.ContainsKey(reader.Name))
                                        tmpDictionary.Add(reader.Name, reader.Value);
                                }
                            }
                        }
                        break;
                    // Reading stops at the closing VentaDetalle tag, so elements after the section
                    // are ignored.
                    case XmlNodeType.EndElement:
                        if (reader.Name.Equals("VentaDetalle"))
                        {
                            isEnd = true;
                        }
                        break;

                }

            }

            //added for last row
            if (tmpDictionary != null && tmpDictionary.Count > 0)
            {
                // The loop adds a row only when the next Detalle begins, so the last row is added
                // here after the section ends.
                isGraph = false;
                values.Add(tmpDictionary);
            }


            return values;

        }

        /// <summary>
        /// For every element named parentNode, visits its first descendant named node and then that
        /// descendant's same-level siblings with the same name. Several node names build keys from
        /// the numero attribute. For example, &lt;Etiqueta numero="1" encabezado="A" valor="B"/&gt;
        /// gives encabezadoEtiqueta1=A and valorEtiqueta1=B.
        /// </summary>
        public Dictionary<string, string> getNodeValue(String parentNode, String node)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            reader = XmlReader.Create(new System.IO.StringReader(XML));
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:

                        if (reader.Name.Equals(parentNode))
                        {
                            // ReadToDescendant finds the first match at any depth.
                            // ReadToNextSibling then stays at that depth, so matches nested deeper
                            // are not visited.
                            if (reader.ReadToDescendant(node))
                            {
                                do
                                {

                                    // These named branches call Add directly. A repeated numero,
                                    // or a second parentNode with the same numbers, makes Add
                                    // throw. A missing numero adds nothing to the key, because
                                    // concatenating null adds no text.
                                    if (node.Equals("Etiqueta"))
                                    {
                                        values.Add("encabezado" + node + reader.GetAttribute("numero"), reader.GetAttribute("encabezado"));
                                        values.Add("valor" + node + reader.GetAttribute("numero"), reader.GetAttribute("valor"));

                                    }
                                    else if (node.Equals("EtiquetasTotales"))
                                    {
                                        values.Add("etiquetaTotales" + reader.GetAttribute("numero"), reader.GetAttribute("valor"));

                                    }
                                    else if (node.Equals("Sucursal"))
                                    {
                                        values.Add(node + reader.GetAttribute("numero"), reader.GetAttribute("valor"));

                                    }
                                    else if (node.Equals("Banco"))
                                    {
                                        values.Add("referenciasBancos" + reader.GetAttribute("numero"), reader.GetAttribute("valor"));

                                    }
                                    else
                                    {
                                        // For any other node name, attributes from all matching
                                        // elements are merged into one dictionary, and the first
                                        // occurrence of each name wins.
                                        if (reader.HasAttributes)
                                        {
                                            while (reader.MoveToNextAttribute())
                                            {
                                                if (!values.ContainsKey(reader.Name))
                                                    values.Add(reader.Name, reader.Value);
                                            }
                                        }
                                    }

                                } while (reader.ReadToNextSibling(node));
                            }
                        }

                        break;
                }
            }
            // After the inner loop the reader sits at the end of the parent element. The outer
            // loop therefore goes on and handles later parentNode elements too.
            return values;
        }
    }
}
