namespace TimbradoTelmevik.V33
{
    /// <summary>
    /// Un complemento listo para colocarse dentro de cfdi:Complemento: el objeto a serializar,
    /// con el prefijo y el espacio de nombres que lleva su elemento.
    /// </summary>
    public class ComplementoSat
    {
        public object Complemento;
        public string NameSpace;
        public string Prefix;
    }
}
