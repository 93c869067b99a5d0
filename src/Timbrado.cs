/*
 * Turns CFDI invoice XML and delimited text into three things: the original chain produced by the
 * tax authority's stylesheet, lists of concept and tax objects read from the XML, and a detallista
 * addenda built as a string. genera drives the addenda path. It splits a pipe-delimited header
 * string and item string, procesaEncabezado and procesaDetalle map the fields by position into
 * Detallista and Detalle objects, and detalle writes the markup, calling Convierte to spell the
 * total in Spanish words. Convierte passes fixed defaults to letras, which spells the integer part
 * in three-digit groups from the lowest group up and then appends the cents. The compiled
 * stylesheet is the one piece of state kept between calls, and each instance keeps its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Telmevik.ComplementoPagos;
using System.Xml;
using System.Xml.Serialization;
using System.Reflection;
using System.IO;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Xml.Schema;
using System.Xml.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Net;
using System.Security;


namespace TimbradoTelmevik

{
    public class Timbrado
    {
        #region Diccionarios
        /// <summary>
        /// _matriz[row, digit] gives the word for that digit in the role the row stands for. Every
        /// word starts with a space, so the pieces join into spaced text. Null cells are cases the
        /// code spells another way: zero units, the tens for ten and twenty, and the regular
        /// hundreds, which are built from the UNI row.
        /// </summary>
        private static string[,] _matriz = new string[,] {
            { null, " uno"             , " dos"        , " tres"     , " cuatro"  , " cinco"  , " seis"   , " siete"    , " ocho"    , " nueve"     },
            { " diez"            , " once"             , " doce"       , " trece"    , " catorce" , " quince" , " dieciséis" , " diecisiete" , " dieciocho", " diecinueve" },
            { null               , null                , null          , " treinta"  , " cuarenta", " cincuenta", " sesenta"  , " setenta"   , " ochenta"  , " noventa"    },
            { null               , null                , null          , null        , null       , " quinientos", null        , " setecientos", null        , " novecientos"}
        };
        /// <summary>
        /// Row indexes into _matriz.
        /// </summary>
        private const Int32 UNI = 0; private const Int32 DIECI = 1; private const Int32 DECENA = 2; private const Int32 CENTENA = 3;
        #endregion
        #region Constantes
        /// <summary>
        /// Defaults that Convierte passes to letras. The mask is a .NET custom numeric format
        /// string, and it is applied to the cents when the mask is numeric.
        /// </summary>
        public const String SeparadorDecimalSalidaDefault = ""; 
        public const String MascaraSalidaDecimalDefault = "pesos 00'/100'";
        public const Int32 DecimalesDefault = 2;
        public const Boolean LetraCapitalDefault = false;
        public const Boolean ConvertirDecimalesDefault = false;
        public const Boolean ApocoparUnoParteEnteraDefault = false;
        public const Boolean ApocoparUnoParteDecimalDefault = false;
        #endregion
        #region Variables Globales

         XNamespace cfdi = "http://www.sat.gob.mx/cfd/2";
        string _cfdi = "";


        // generales

        WS.comprobante comprobante = null;
        WS.emisor emisor = null;
        WS.receptor receptor = null;
        WS.datosExtra datos = null;
        List<WS.concepto> conceptos = null;
        List<WS.impuesto> impuestos = null;
        string addenda = "";

        Respuesta result = null;
        #endregion
        #region constructores
        public Timbrado()
        {
        }


        #endregion
        #region métodos private

        //---------- xlst  
        XslCompiledTransform xsltCadenaOriginal = null;
        /// <summary>
        /// The download runs over HTTPS and returns once the file is written; any exception is
        /// swallowed, and a failed download leaves no file behind for the caller to load.
        /// </summary>
        private static void descargaXslts(string xsltPath)
        {
            try
            {
                using (var wc = new WebClient())
                {
                    wc.DownloadFile(new Uri("https://www.sat.gob.mx/sitio_internet/cfd/3/cadenaoriginal_3_2/cadenaoriginal_3_2.xslt"), xsltPath);
                    wc.Dispose();
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Produces the invoice's original chain by running the tax authority's stylesheet over the
        /// XML. The compiled stylesheet is cached in xsltCadenaOriginal, so only the first call
        /// that loads it touches the disk or the network; after a failed load the next call
        /// tries again.
        /// </summary>
        private string generaCO(string xml)
        {
            // A failed Load leaves a new instance that was never loaded, which is why
            // OutputSettings is tested as well as null.
            if (xsltCadenaOriginal == null || xsltCadenaOriginal.OutputSettings == null)
            {
                // The local copy sits next to the executing assembly and is named after the last
                // segment of the URL, cadenaoriginal_3_2.xslt. A download is attempted only when
                // that file is absent.
                string _xsltPathLocalC = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\" + Path.GetFileName("http://www.sat.gob.mx/sitio_internet/cfd/3/cadenaoriginal_3_2/cadenaoriginal_3_2.xslt");
                if (!File.Exists(_xsltPathLocalC)) descargaXslts(_xsltPathLocalC);

                xsltCadenaOriginal = new XslCompiledTransform();
                // The arguments turn the document() function and embedded script off.
                XsltSettings settings = new XsltSettings(false, false);
                // OutputSettings stays null until a Load succeeds. A failing Load throws out of
                // the method rather than repeating, and the resolver lets any xsl:include or
                // xsl:import in the stylesheet be fetched.
                while (xsltCadenaOriginal.OutputSettings == null)
                    xsltCadenaOriginal.Load(_xsltPathLocalC, settings, new XmlUrlResolver());
            }

            using (StringReader sr = new StringReader(xml))
            using (XmlReader xr = XmlReader.Create(sr))
            using (StringWriter sw = new StringWriter())
            {
                // No XSLT arguments are passed; the whole text output is returned as the chain.
                xsltCadenaOriginal.Transform(xr, null, sw);
                return sw.ToString();
            }
        }

        /// <summary>
        /// Turns every Concepto under the first Conceptos element into one WS.concepto, in document
        /// order. The xmlr parameter is not read here.
        /// </summary>
        private List<WS.concepto> procesaconceptos(string xml, XmlRead xmlr)
        {
            List<WS.concepto> lista = new List<WS.concepto>();
            XmlDocument xmldoc = new XmlDocument();
            // With no resolver, loading fetches no external DTD or entity.
            xmldoc.XmlResolver = null;
            xmldoc.LoadXml(xml);
            // GetElementsByTagName compares the qualified name, so only elements written exactly
            // as Conceptos match. When there is none, conceptos[0] is null and the cast call
            // throws NullReferenceException.
            XmlNodeList conceptos = xmldoc.GetElementsByTagName("Conceptos");
            XmlNodeList cs = ((XmlElement)conceptos[0]).GetElementsByTagName("Concepto");


            foreach (XmlElement element in cs)
            {
                WS.concepto concepto = new WS.concepto();
                // An absent attribute reads as an empty string, so the matching property keeps its
                // default. Numeric attributes go through double.Parse under the current culture,
                // which throws FormatException on text that is not a number.
                if (element.GetAttribute("cantidad") != "")
                {
                    concepto.Cantidad = double.Parse(element.GetAttribute("cantidad"));
                }
                if (element.GetAttribute("unidad") != "")
                {
                    concepto.Unidad = element.GetAttribute("unidad");
                }
                if (element.GetAttribute("noIdentificacion") != "")
                {
                    concepto.NoIdentificacion = element.GetAttribute("noIdentificacion");
                }
                if (element.GetAttribute("descripcion") != "")
                {
                    concepto.Descripcion = element.GetAttribute("descripcion");
                }

                if (element.GetAttribute("valorUnitario") != "")
                {
                    concepto.Precio = double.Parse(element.GetAttribute("valorUnitario"));
                }

                if (element.GetAttribute("importe") != "")
                {
                    concepto.Importe = double.Parse(element.GetAttribute("importe"));
                }


                // informacion aduanera                
                if (element.InnerXml != "")
                {
                    // The concept's child markup is parsed as a single element, so it must hold
                    // exactly one child element; XElement.Parse throws on several roots. Customs
                    // data is read from that element's numero, fecha and aduana attributes,
                    // whatever the element is called.
                    XElement elementAduana = XElement.Parse(element.InnerXml);

                    if (elementAduana.Attribute("numero") != null)
                    {
                        concepto.NumDocAduanero = elementAduana.Attribute("numero").Value;

                    }

                    // With no fecha attribute, the customs date falls back to the current local
                    // time, formatted with the current culture.
                    if (elementAduana.Attribute("fecha") != null)
                    {
                        concepto.FechaAduanera = elementAduana.Attribute("fecha").Value;
                    }
                    else
                    { concepto.FechaAduanera = DateTime.Now.ToString(); }

                    if (elementAduana.Attribute("aduana") != null)
                    {
                        concepto.Aduana = elementAduana.Attribute("aduana").Value;
                    }


                }
                lista.Add(concepto);
            }

            
            return lista;

        }
        /// <summary>
        /// Reads every Traslado below the first Impuestos element into an impuesto tagged Tipo "T".
        /// A tasa below 1 is taken as a fraction and scaled to a percentage: 0.16 becomes 16, while
        /// 16 stays 16. As with concepts, a missing Impuestos element ends in
        /// NullReferenceException, and absent attributes leave their defaults.
        /// </summary>
        private List<WS.impuesto> procesaimpuestosT(string xml, XmlRead xmlr)
        {
            List<WS.impuesto> lista = new List<WS.impuesto>();
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.XmlResolver = null;
            xmldoc.LoadXml(xml);
            XmlNodeList nodosImpuestos = xmldoc.GetElementsByTagName("Impuestos");
            XmlNodeList traslados = ((XmlElement)nodosImpuestos[0]).GetElementsByTagName("Traslado");

            foreach (XmlElement element in traslados)
            {
                WS.impuesto impuesto = new WS.impuesto();
                if (element.GetAttribute("impuesto") != "")
                {
                    impuesto.Nombre = element.GetAttribute("impuesto");
                }
                if (element.GetAttribute("tasa") != "")
                {
                    impuesto.Tasa = double.Parse(element.GetAttribute("tasa")) < 1 ? double.Parse(element.GetAttribute("tasa")) * 100 : double.Parse(element.GetAttribute("tasa"));
                }
                if (element.GetAttribute("importe") != "")
                {
                    impuesto.Importe = double.Parse(element.GetAttribute("importe"));
                }
                impuesto.Tipo = "T";
                lista.Add(impuesto);
            }
            return lista;

        }

        /// <summary>
        /// Works like procesaimpuestosT for Retencion elements and tags each with Tipo "R". A
        /// retained tax named IVA, in any letter case and with surrounding spaces, is renamed IVAR,
        /// which sets it apart from a transferred IVA by name as well as by Tipo.
        /// </summary>
        private List<WS.impuesto> procesaimpuestosR(string xml, XmlRead xmlr)
        {
            List<WS.impuesto> lista = new List<WS.impuesto>();
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.XmlResolver = null;
            xmldoc.LoadXml(xml);
            XmlNodeList nodosImpuestos = xmldoc.GetElementsByTagName("Impuestos");
            XmlNodeList retenciones = ((XmlElement)nodosImpuestos[0]).GetElementsByTagName("Retencion");

            foreach (XmlElement element in retenciones)
            {
                WS.impuesto impuesto = new WS.impuesto();
                if (element.GetAttribute("impuesto") != "")
                {
                    impuesto.Nombre = element.GetAttribute("impuesto");
                    if (impuesto.Nombre.ToUpper().Trim().Equals("IVA"))
                    {
                        impuesto.Nombre = "IVAR";
                    }
                }
                if (element.GetAttribute("tasa") != "")
                {
                    impuesto.Tasa = double.Parse(element.GetAttribute("tasa")) < 1 ? double.Parse(element.GetAttribute("tasa")) * 100 : double.Parse(element.GetAttribute("tasa"));
                }
                if (element.GetAttribute("importe") != "")
                {
                    impuesto.Importe = double.Parse(element.GetAttribute("importe"));
                }
                impuesto.Tipo = "R";
                lista.Add(impuesto);
            }
            return lista;

        }

        /// <summary>
        /// Detaches a direct child named Addenda in no namespace, which changes the XElement the
        /// caller passed in, and returns the element serialized. Without such a child the text
        /// comes back unchanged. An Addenda whose XName carries a namespace does not match this
        /// plain name.
        /// </summary>
        private static string quitarAddenda(XElement xml)
        {

            XElement nodoAddenda = xml.Element("Addenda");

            if (nodoAddenda != null)
            {
                nodoAddenda.Remove();

                return xml.ToString();
            }
            else
                return xml.ToString();
        }

        /// <summary>
        /// Reports connectivity by resolving a host name through DNS: true when resolution
        /// succeeds, false on any exception. Only name resolution is checked; no connection is
        /// opened.
        /// </summary>
        private bool accesoInternet()
        {
            try
            {
                Dns.GetHostEntry("www.google.com");
                return true;
            }
            catch (Exception)
            {
                return false;
            }

        }

        private string genera(string Encabezado, string Items)
        {//procesa todo lo de encabezado y detalle para generar el xml de la addenda
            // Split keeps empty fields, so every value stays at its position. The header must
            // follow the order procesaEncabezado reads, and the items must come in groups of
            // seven.
            string[] datosEncabezado = Encabezado.Split(new char[] { '|' });
            string[] datosItems = Items.Split(new char[] { '|' });

            Detallista mDetallista = procesaEncabezado(datosEncabezado);

            List<Detalle> mDetalle = procesaDetalle(datosItems);

            return detalle(mDetallista, mDetalle);

        }

        /// <summary>
        /// Maps header fields by position: 0 entityType, 1 totalAmount, 2 purchase order, 3 its
        /// date, 4 reference code, 5 internal folio, 6 receipt date, 7 and 8 buyer GLN and
        /// identifier, 9 and 10 seller GLN and identifier, 11 discount, 13 subtotal, 14 total, 15
        /// concept count, 16 currency. Nothing reads field 12. A shorter array leaves later
        /// properties null or zero, and fields past 16 are ignored.
        /// </summary>
        private Detallista procesaEncabezado(string[] Encabezado)
        {
            Detallista mDetallista = new Detallista();
            for (int X = 0; X < Encabezado.Count(); X++)
            {
                if (X == 0)
                {
                    mDetallista.entityType = Encabezado[X];
                }
                if (X == 1)
                {
                    // Convert.ToDecimal uses the current culture and throws FormatException on an
                    // empty or non-numeric field, so a numeric position that is present must hold
                    // a number.
                    mDetallista.totalAmount = Convert.ToDecimal(Encabezado[X]);
                }
                if (X == 2)
                {
                    mDetallista.ordenCompra = Encabezado[X];
                }
                if (X == 3)
                {
                    mDetallista.fechaOrdenCompra = Encabezado[X];
                }
                if (X == 4)
                {
                    mDetallista.codigoReferencia = Encabezado[X];
                }
                if (X == 5)
                {
                    mDetallista.folioPedimentoInterno = Encabezado[X];
                }
                if (X == 6)
                {
                    mDetallista.fechaRecibo = Encabezado[X];
                }
                if (X == 7)
                {
                    mDetallista.glnComprador = Encabezado[X];
                }
                if (X == 8)
                {
                    mDetallista.IndentificadorComprador = Encabezado[X];
                }
                if (X == 9)
                {
                    mDetallista.glnVendedor = Encabezado[X];
                }
                if (X == 10)
                {
                    mDetallista.IndentificadorVendedor = Encabezado[X];
                }
                if (X == 11)
                {
                    mDetallista.descuento = Encabezado[X];
                }
                if (X == 13)
                {
                    mDetallista.subTotal = Convert.ToDecimal(Encabezado[X]);
                }
                if (X == 14)
                {
                    mDetallista.total = Convert.ToDecimal(Encabezado[X]);
                }
                if (X == 15)
                {
                    // Convert.ToInt16 throws OverflowException for counts above 32767.
                    mDetallista.noConceptos = Convert.ToInt16(Encabezado[X]);
                }
                if (X == 16)
                {
                    // The currency code MN is written as MXN; any other value passes through
                    // unchanged.
                    if (Encabezado[X] == "MN")
                    {
                        mDetallista.Moneda = "MXN";
                    }
                    else
                    {
                        mDetallista.Moneda = Encabezado[X];
                    }
                }
            }
            return mDetallista;

        }

        /// <summary>
        /// Consumes the fields seven at a time: gtin, sequence number, additional identifier, long
        /// text, quantity, gross price, net price. noItem is the position within the current group.
        /// For example, 14 fields give two items: the first is stored when the eighth field
        /// arrives, the second after the loop. An item whose sequence number is 0 is dropped, so an
        /// empty Items string, which splits into one empty field, yields an empty list.
        /// </summary>
        private List<Detalle> procesaDetalle(string[] cadena)
        {
            var noItem = 1;
            List<Detalle> mDetalle = new List<Detalle>();
            Detalle Item = new Detalle();
            for (int Y = 0; Y < cadena.Count(); Y++)
            {
                // A group is stored only when the next group begins, before that group's first
                // field is assigned. The check after the loop stores the last group, and a
                // trailing partial group is kept only if its sequence number was set.
                if (noItem == 8)
                {
                    if (Item.numeroSecuencial != 0)
                        mDetalle.Add(Item);
                    noItem = 1;
                    Item = new Detalle();
                }
                if (noItem == 1)
                {
                    Item.gtin = cadena[Y];
                }
                if (noItem == 2)
                {
                    Item.numeroSecuencial = Convert.ToDouble(cadena[Y]);
                }
                if (noItem == 3)
                {
                    Item.noIndentificacionAdicional = cadena[Y];
                }
                if (noItem == 4)
                {
                    Item.logtext = cadena[Y];
                }
                if (noItem == 5)
                {
                    Item.cantidad = Convert.ToDecimal(cadena[Y]);
                }
                if (noItem == 6)
                {
                    Item.price = Convert.ToDecimal(cadena[Y]);
                }
                if (noItem == 7)
                {
                    Item.priceneto = Convert.ToDecimal(cadena[Y]);
                }
                noItem = noItem + 1;
            }
            if (Item.numeroSecuencial != 0)
                mDetalle.Add(Item);

            return mDetalle;
        }

        /// <summary>
        /// Builds the detallista addenda by string concatenation. Text field values are escaped
        /// before they are inserted into the markup. Optional header values that are null leave
        /// out their elements, but the wrapper elements are always written.
        /// </summary>
        private string detalle(Detallista detallista, List<Detalle> detalles)
        {
            // Set before writing, so the specialInstruction element always carries this code
            // whatever the header held.
            detallista.code = "ZZZ";

            string cadena = "";
            cadena = cadena + "<detallista:detallista type=\"SimpleInvoiceType\" documentStructureVersion=\"AMC8.1\" documentStatus=\"ORIGINAL\" contentVersion=\"1.3.1\">\n\t\t";
            if (detallista.entityType != null)
            { cadena = cadena + "<detallista:requestForPaymentIdentification><detallista:entityType>" + SecurityElement.Escape(detallista.entityType) + "</detallista:entityType></detallista:requestForPaymentIdentification>\n\t\t"; }
            //-----------------specialinstruction---------
            cadena = cadena + "<detallista:specialInstruction ";
            // The code attribute is written as the value alone, giving code="ZZZ".
            cadena = cadena + (detallista.code != null ? "code=\"" + detallista.code + "\"" : "");
            // The words come from the header's totalAmount, uppercased. For 1234.50 the text reads
            // (UN MIL DOSCIENTOS TREINTA Y CUATRO  PESOS 50/100 MXN.), keeping the double space
            // that Convierte leaves before the cents.
            cadena = cadena + "><detallista:text>(" + Convierte(detallista.totalAmount).ToUpper() + " " + SecurityElement.Escape(detallista.Moneda) + ".)</detallista:text></detallista:specialInstruction>\n\t\t";


            // -----------------------orderIdentification
            if (detallista.ordenCompra != null)
            {
                // The order date is written only inside an order block, so a date given without an
                // order number is dropped.
                if (detallista.fechaOrdenCompra != null)
                {
                    cadena = cadena + "<detallista:orderIdentification>\n\t\t<detallista:referenceIdentification type=\"ON\">" + SecurityElement.Escape(detallista.ordenCompra) + "</detallista:referenceIdentification>\n\t\t<detallista:ReferenceDate>" + SecurityElement.Escape(detallista.fechaOrdenCompra) + "</detallista:ReferenceDate>\n\t\t</detallista:orderIdentification>\n\t\t";
                }
                else
                {
                    cadena = cadena + "<detallista:orderIdentification>\n\t\t<detallista:referenceIdentification type=\"ON\">" + SecurityElement.Escape(detallista.ordenCompra) + "</detallista:referenceIdentification>\n\t\t</detallista:orderIdentification>\n\t\t";
                }
            }
            //----------------------AdditionalInformation-------------
            if (detallista.codigoReferencia != null)
            {
                cadena = cadena + "<detallista:AdditionalInformation>\n\t\t<detallista:referenceIdentification type=\"DQ\">" + SecurityElement.Escape(detallista.codigoReferencia) + "</detallista:referenceIdentification></detallista:AdditionalInformation>\n\t\t";
            }
            //-----------------DeliveryNote--------------------
            cadena = cadena + "<detallista:DeliveryNote>\n\t\t";
            if (detallista.folioPedimentoInterno != null)
            {
                cadena = cadena + "<detallista:referenceIdentification>" + SecurityElement.Escape(detallista.folioPedimentoInterno) + "</detallista:referenceIdentification>\n\t\t";
            }
            if (detallista.fechaRecibo != null)
            {
                cadena = cadena + "<detallista:ReferenceDate>" + SecurityElement.Escape(detallista.fechaRecibo) + "</detallista:ReferenceDate>\n\t\t";
            }
            cadena = cadena + "</detallista:DeliveryNote>\n\t\t";
            //----------------buyer-------------------
            cadena = cadena + "<detallista:buyer>\n\t\t";
            if (detallista.glnComprador != null)
            {
                cadena = cadena + "<detallista:gln>" + SecurityElement.Escape(detallista.glnComprador) + "</detallista:gln>\n\t\t";
            }
            cadena = cadena + "<detallista:contactInformation>\n\t\t";
            if (detallista.IndentificadorComprador != null)
            {
                cadena = cadena + "<detallista:personOrDepartmentName><detallista:text>" + SecurityElement.Escape(detallista.IndentificadorComprador) + "</detallista:text></detallista:personOrDepartmentName>\n\t\t";
            }
            cadena = cadena + "</detallista:contactInformation>\n\t\t";
            cadena = cadena + "</detallista:buyer>\n\t\t";

            //-------------------- seller---------------
            cadena = cadena + "<detallista:seller>\n\t\t";
            if (detallista.glnVendedor != null)
            {
                cadena = cadena + "<detallista:gln>" + SecurityElement.Escape(detallista.glnVendedor) + "</detallista:gln>\n\t\t";
            }
            if (detallista.IndentificadorVendedor != null)
            {
                cadena = cadena + "<detallista:alternatePartyIdentification type=\"SELLER_ASSIGNED_IDENTIFIER_FOR_A_PARTY\">" + SecurityElement.Escape(detallista.IndentificadorVendedor) + "</detallista:alternatePartyIdentification>\n\t\t";
            }
            cadena = cadena + "</detallista:seller>\n\t\t";
            // ---------------allowanceCharge--------------------
            cadena = cadena + "<detallista:allowanceCharge allowanceChargeType=\"ALLOWANCE_GLOBAL\" settlementType=\"OFF_INVOICE\">\n\t\t";
            cadena = cadena + "<detallista:specialServicesType>AJ</detallista:specialServicesType>\n\t\t";
            cadena = cadena + "<detallista:monetaryAmountOrPercentage>\n\t\t";
            cadena = cadena + "<detallista:rate base=\"INVOICE_VALUE\">\n\t\t";
            if (detallista.descuento != null)
            {
                // descuento is the raw header text, so the percentage appears exactly as it was
                // supplied.
                cadena = cadena + "<detallista:percentage>" + SecurityElement.Escape(detallista.descuento.ToString()) + "</detallista:percentage>\n\t\t";
            }

            cadena = cadena + "</detallista:rate>\n\t\t";
            cadena = cadena + "</detallista:monetaryAmountOrPercentage>\n\t\t";
            cadena = cadena + "</detallista:allowanceCharge>\n\t\t";


            // One lineItem per Detalle, in list order. The numbers in this block are not escaped;
            // they are written by string concatenation with the current culture.
            foreach (Detalle DET in detalles)
            {
                cadena = cadena + "<detallista:lineItem type=\"SimpleInvoiceLineItemType\" number=\"" + DET.numeroSecuencial + "\">\n\t\t";
                cadena = cadena + "<detallista:tradeItemIdentification>\n\t\t";
                if (DET.gtin != null)
                {
                    cadena = cadena + "<detallista:gtin>" + SecurityElement.Escape(DET.gtin) + "</detallista:gtin>\n\t\t";
                }
                cadena = cadena + "</detallista:tradeItemIdentification>\n\t\t";
                if (DET.noIndentificacionAdicional != null)
                {
                    cadena = cadena + "<detallista:alternateTradeItemIdentification type=\"BUYER_ASSIGNED\">" + SecurityElement.Escape(DET.noIndentificacionAdicional) + "</detallista:alternateTradeItemIdentification>\n\t\t";
                }
                cadena = cadena + "<detallista:tradeItemDescriptionInformation language=\"ES\">\n\t\t";
                if (DET.logtext != null)
                {
                    cadena = cadena + "<detallista:longText>" + SecurityElement.Escape(DET.logtext) + "</detallista:longText>\n\t\t";
                }

                cadena = cadena + "</detallista:tradeItemDescriptionInformation>\n\t\t";

                // A decimal keeps its scale when written, so a quantity parsed from 2.00 prints as
                // 2.00.
                cadena = cadena + "<detallista:invoicedQuantity unitOfMeasure=\"NA\">" + DET.cantidad + "</detallista:invoicedQuantity>\n\t\t";
                cadena = cadena + "<detallista:grossPrice>\n\t\t";
                cadena = cadena + "<detallista:Amount>" + DET.price + "</detallista:Amount>\n\t\t";
                cadena = cadena + "</detallista:grossPrice>\n\t\t";
                cadena = cadena + "<detallista:netPrice>\n\t\t";
                cadena = cadena + "<detallista:Amount>" + DET.priceneto + "</detallista:Amount>\n\t\t";
                cadena = cadena + "</detallista:netPrice>\n\t\t";
                cadena = cadena + "<detallista:totalLineAmount>\n\t\t";
                cadena = cadena + "<detallista:grossAmount>";
                // Line totals are computed here rather than read from the input: quantity 2 and
                // price 10.50 give a gross amount of 21.00, and the net amount uses priceneto the
                // same way.
                cadena = cadena + "<detallista:Amount>" + (DET.cantidad * DET.price) + "</detallista:Amount>\n\t\t";
                cadena = cadena + "</detallista:grossAmount>\n\t\t";
                cadena = cadena + "<detallista:netAmount>\n\t\t";
                cadena = cadena + "<detallista:Amount>" + (DET.cantidad * DET.priceneto) + "</detallista:Amount>\n\t\t";
                cadena = cadena + "</detallista:netAmount>\n\t\t";
                cadena = cadena + "</detallista:totalLineAmount>\n\t\t";
                cadena = cadena + "</detallista:lineItem>\n\t\t";

            }

            // totalAmount takes the header subtotal (field 13), and the allowance amount takes the
            // header total (field 14). The header's own totalAmount field feeds only the text in
            // words.
            cadena = cadena + "<detallista:totalAmount>\n\t\t";
            cadena = cadena + "<detallista:Amount>" + detallista.subTotal + "</detallista:Amount>\n\t\t";
            cadena = cadena + "</detallista:totalAmount>\n\t\t";
            cadena = cadena + "<detallista:TotalAllowanceCharge allowanceOrChargeType=\"ALLOWANCE\">\n\t\t";
            cadena = cadena + "<detallista:specialServicesType>AJ</detallista:specialServicesType>\n\t\t";
            cadena = cadena + "<detallista:Amount>" + detallista.total + "</detallista:Amount>\n\t\t";
            cadena = cadena + "</detallista:TotalAllowanceCharge>\n\t\t";
            cadena = cadena + "</detallista:detallista>\n\t\t";

            return cadena;
        }

        #endregion
        #region métodos public
        /// <summary>
        /// Spells an amount in Spanish with fixed defaults: two decimals, a numeric mask, no
        /// capital letter and no apocope flags. The cents are printed as digits through the format
        /// pesos 00'/100', where 00 pads to two digits and the quoted part is literal. For example,
        /// 1234.05 gives "un mil doscientos treinta y cuatro  pesos 05/100".
        /// </summary>
        public string Convierte(Decimal Numero)
        {
            return letras(Numero, DecimalesDefault, SeparadorDecimalSalidaDefault, Timbrado.MascaraSalidaDecimalDefault, true, LetraCapitalDefault, ConvertirDecimalesDefault, ApocoparUnoParteEnteraDefault, ApocoparUnoParteDecimalDefault);
        }

        /// <summary>
        /// Builds the text in sbRes, with every word carrying a leading space. The loop takes the
        /// integer part three digits at a time from the right, spells each group, adds its scale
        /// word and inserts the result at the front. The decimal part is then appended and the
        /// first space is dropped. Only the magnitude of the integer part is spelled, so no minus
        /// sign is ever written.
        /// </summary>
        private string letras(Decimal Numero
            , Int32 Decimales
            , String SeparadorDecimalSalida
            , String MascaraSalidaDecimal
            , Boolean EsMascaraNumerica
            , Boolean LetraCapital
            , Boolean ConvertirDecimales
            , Boolean ApocoparUnoParteEntera
            , Boolean ApocoparUnoParteDecimal
            )
        {
            Int64 Num;
            Int32 x, y, cen, dec, uni;
            String letras;
            //Variables para almacenar el resultado
            System.Text.StringBuilder sbRes = new StringBuilder();

            //Valor absoluto de la parte entera del número a convertir (el método sólo acepta números menores a 1.000.000.000.000)
            Num = (Int64)Math.Abs(Numero);
            // An integer part of one trillion or more raises ArgumentException.
            if (Num >= 1000000000000 | Num < 0) throw new ArgumentException("El número '" + Numero + "' excedió los límites del conversor: [0;1.000.000.000.000)");

            if (Num == 0)
            {
                //Si el número es cero escribo la palabra "cero"
                sbRes.Append(" cero");
            }
            else
            {
                // y numbers the groups: 1 for units, 2 for thousands, 3 for millions, 4 for
                // thousands of millions. When the last two digits of a group are 00, no tens
                // branch applies and the group starts empty, so 200 reads doscientos and an
                // all-zero group adds no digit words.
                y = 0;
                while (Num > 0)
                {
                    // In the apocope tests, | binds tighter than &&. From the second group on, a
                    // final uno is shortened: 21,000 reads veintiún mil, and 1, 31 or 101 become
                    // un, treinta y un, ciento un; 11 is left alone. The first group is shortened
                    // only with ApocoparUnoParteEntera. The accents for 22, 23 and 26 are added in
                    // every group.
                    y = y + 1;
                    letras = String.Empty;
                    //Este ciclo se repite hasta que se hayan convertido todas las cifras del número original
                    //en cada pasada la variable y se incrementa en 1 (y empieza valiendo 0 en cada llamada al método) y el número en 1000 unidades (miles)
                    //cada iteración convierte en texto a los números que resultan de los grupos enteros de centenas

                    x = (Int32)(Num % 1000);
                    //x es la centena a convertir en texto
                    //la primera vez es el modulo de 1000 (las tres ultimas cifras) y luego se le va quitando los últimos tres digitos en cada pasada
                    cen = (x / 100);
                    //obtengo las centenas
                    dec = (x % 100);
                    //obtengo los dos últimos dígitos del número
                    uni = x % 10;
                    //obtengo el último dígito del número


                    //Voy a convertir (x) a texto
                    //LA PARTE DE LAS DECENAS SE CONVIERTE A TEXTO CON LA M.1
                    //verifico que el número (dec) esté en el rango [1;9] ya que los números comprendidos en el intervalo (0;1) y (9;10) tienen una forma especial de escribirse
                    if (dec > 0 && dec < 10)
                        //Como el número (dec) está entre 1 y 9 lo escribo
                        letras = _matriz[UNI, uni] + letras;
                    //Sino verifico que (dec) esté en el rango [10; 19]
                    else if (dec >= 10 && dec < 20)
                        //Si (dec) está en el rango [10;19] lo escribo según la regla establecida por la M.1
                        letras = letras + _matriz[DIECI, uni];
                    //Sino si (dec) vale 20 escribo "veinte"
                    else if (dec == 20)
                        letras = letras + " veinte";
                    //Sino si (dec) está entre (20;29)
                    else if (dec > 20 && dec < 30)
                        //Si el número está en el rango (20;30) concateno (veinti) y le resto la decena a (dec) -- 2X = "veinti"+(X1)
                        letras = " veinti" + _matriz[UNI, uni].Substring(1);
                    //Sino si (dec) está en el rango [30;99]
                    else if (dec >= 30 && dec < 100)
                        //Se concatena (y ) y se cambian los demás dígitos igual que en el caso de las unidades
                        if (uni != 0)
                            letras = _matriz[DECENA, dec / 10] + " y" + _matriz[UNI, uni] + letras;
                        else
                            //En el caso de las decenas exactas se escribe solo la decena (treinta-cincuenta-etc)
                            letras = letras + _matriz[DECENA, dec / 10];

                    //LA PARTE DE LAS CENTENAS SE ESCRIBE CON LA M.2
                    switch (cen)
                    {
                        //Si las centenas son 100 concateno (to) ya que se escribe "ciento"
                        case 1:
                            // Exactly 100 in the group reads cien; 101 to 199 read ciento followed
                            // by the tens, as in 115, ciento quince.
                            if (dec > 0)
                                letras = " ciento" + letras;
                            else
                                letras = " cien" + letras;
                            break;
                        //Si las centenas son {5,7,9} convierto la centena en quinientos-setecientos-novecientos
                        //sino escribo las centenas con la posición 0 y concateno cientos(doscientos-trecientos-cuatrocientos-etc) y el resto del número 
                        case 5:
                        // Only 5, 7 and 9 hundreds have irregular forms, and those are kept in the
                        // CENTENA row.
                        case 7:
                        case 9:
                            letras = _matriz[CENTENA, x / 100] + letras;
                            break;
                        default:
                            // Other hundreds join the digit word with cientos: 3 gives " tres" +
                            // "cientos", that is " trescientos". A group under 100 gets no
                            // hundreds word.
                            if (x / 100 > 1) letras = _matriz[UNI, x / 100] + "cientos" + letras;
                            break;
                    }
                    //Apocopes
                    if (y > 1 | ApocoparUnoParteEntera && dec == 21)
                        letras = letras.Replace("veintiuno", "veintiún");
                    else if (y > 1 | ApocoparUnoParteEntera && uni == 1 && !(dec == 11))
                        letras = letras.Substring(0, letras.Length - 1);
                    else if (dec == 22)
                        letras = letras.Replace("veintidos", "veintidós");
                    else if (dec == 23)
                        letras = letras.Replace("veintitres", "veintitrés");
                    else if (dec == 26)
                        letras = letras.Replace("veintiseis", "veintiséis");
                    //Miles y millones
                    switch (y)
                    {
                        // By the third group the number is at least one million, so the choice is
                        // millón below two million and millones otherwise. The suffix is added
                        // even when this group is zero: 1,000,000,000 reads un mil millones.
                        case 3:
                            if (Numero < 999)
                                letras += " cientos";
                            else if (Numero < 999999)
                                letras += " miles";
                            else if (Numero < 2000000)
                                letras += " millón";
                            else
                                letras += " millones";
                            break;
                        case 2:
                        case 4:
                            // Thousands are named only for a non-zero group, so 1,000,000 does not
                            // read mil.
                            if (x > 0) letras += " mil";
                            break;
                    }
                    //Reemplazo cada bloque de 3 cifras a traducir en su equivalente en letras
                    sbRes.Insert(0, letras);
                    //Quito las tres últimas cifras
                    Num /= 1000;
                }
            }

            // With Decimales at 0, as in the recursive call, no decimal part is added.
            if (Decimales > 0)
            {
                // With the default empty separator this leaves two spaces between the integer
                // words and the cents.
                sbRes.Append(" " + SeparadorDecimalSalida + " ");
                if (ConvertirDecimales)
                {
                    Boolean UsarMascaraDefault = MascaraSalidaDecimal == Timbrado.MascaraSalidaDecimalDefault;
                    // The fraction is scaled by 10 to the power Decimales and rounded half to even
                    // by Math.Round. For example, 0.125 with two decimals gives 12.5, which rounds
                    // to 12.
                    Int32 dcm = (Int32)(Math.Round((Double)((Numero - (Int64)Numero) * (Decimal)Math.Pow(10, Decimales)), 0));
                    // The cents are spelled by calling letras again with no decimals and no
                    // capital letter. The mask follows them unless the mask is numeric.
                    sbRes.Append("" + this.letras(dcm, 0, null, null, EsMascaraNumerica, false, false, ApocoparUnoParteDecimal && !EsMascaraNumerica, false) + " " + ((EsMascaraNumerica) ? "" : MascaraSalidaDecimal));
                }
                else
                    if (EsMascaraNumerica)
                        sbRes.Append(((Int32)(Math.Round((Double)((Numero - (Int64)Numero) * (Decimal)Math.Pow(10, Decimales)), 0))).ToString(MascaraSalidaDecimal));
                    else
                        sbRes.Append(((Int32)(Math.Round((Double)((Numero - (Int64)Numero) * (Decimal)Math.Pow(10, Decimales)), 0))).ToString() + " " + MascaraSalidaDecimal);
            }

            // sbRes starts with a space, so index 1 holds the first letter and the rest begins at
            // index 2.
            if (LetraCapital)
                //Retorno el número capitalizado
                return sbRes[1].ToString().ToUpper() + sbRes.ToString(2, sbRes.Length - 2);
            else
                //Retorno el número en minúsculas
                return sbRes.ToString().Substring(1);
        }


        #endregion
     
    }
}
