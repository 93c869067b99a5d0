// Stand-in: the stamping service's web reference (TimbradoTelmevik.WS) and its answer (Respuesta),
// which can't be had here. Only the members that src/Timbrado.cs uses; nothing here talks to a
// service.
namespace TimbradoTelmevik.WS
{
    public class comprobante
    {
    }

    public class emisor
    {
    }

    public class receptor
    {
    }

    public class datosExtra
    {
    }

    public class concepto
    {
        public double Cantidad;
        public string Unidad;
        public string NoIdentificacion;
        public string Descripcion;
        public double Precio;
        public double Importe;
        public string NumDocAduanero;
        public string FechaAduanera;
        public string Aduana;
    }

    public class impuesto
    {
        public string Nombre;
        public double Tasa;
        public double Importe;
        public string Tipo;
    }
}

namespace TimbradoTelmevik
{
    public class Respuesta
    {
    }
}
