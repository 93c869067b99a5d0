/*
 * Plain data holders for the detallista addenda. Detallista carries the header values and Detalle
 * carries one line item; both use public fields and have no XML serialization attributes.
 */
namespace TimbradoTelmevik
{
    /// <summary>
    /// Encabezado de la addenda detallista que arma Timbrado.genera.
    /// </summary>
    public class Detallista
    {
        public string entityType;
        public decimal totalAmount;
        public string ordenCompra;
        public string fechaOrdenCompra;
        public string codigoReferencia;
        public string folioPedimentoInterno;
        public string fechaRecibo;
        public string glnComprador;
        public string IndentificadorComprador;
        public string glnVendedor;
        public string IndentificadorVendedor;
        public string descuento;
        public decimal subTotal;
        public decimal total;
        /// <summary>
        /// This field is a short, so the number of conceptos stored here can be at most 32767.
        /// </summary>
        public short noConceptos;
        public string Moneda;
        public string code;
    }

    /// <summary>
    /// Una partida de la addenda detallista.
    /// </summary>
    public class Detalle
    {
        public string gtin;
        /// <summary>
        /// This field is a double, unlike the decimal amounts beside it.
        /// </summary>
        public double numeroSecuencial;
        public string noIndentificacionAdicional;
        public string logtext;
        public decimal cantidad;
        public decimal price;
        public decimal priceneto;
    }
}
