using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

// El servidor guarda su estado en estaticos: todas las pruebas van en esta clase,
// que xunit ejecuta una tras otra, y cada modulo responde con los mismos valores.
public class ServidorTests
{
    // una foto es un JPEG: bytes que no son ASCII
    static readonly byte[] Foto = new byte[] { 0xFF, 0xD8, 0xFF, 0xE0 }
        .Concat(Enumerable.Range(0, 3000).Select(i => (byte)(i * 7 % 256)))
        .Concat(new byte[] { 0xFF, 0xD9 }).ToArray();

    // lo que el usuario recibe de un modulo que ha reportado 21.5, 22, 10, 30 y la foto
    static readonly byte[] Estado = Bytes("Clave correcta!<EOF1>21.5<EOF2>22<EOF3>10<EOF4>30<EOF5>").Concat(Foto).Concat(Bytes("<EOF6>")).ToArray();

    static ServidorTests()
    {
        // arrancamos el programa por su propio Main, en un thread de fondo
        new Thread(() => AsynchronousSocketListener.Main(new string[0])) { IsBackground = true }.Start();
    }

    static byte[] Bytes(string texto) => Encoding.UTF8.GetBytes(texto);

    static byte[] Reporte(string id, string clave) =>
        Bytes("MODULO:" + id + "<EOF1>" + clave + "<EOF2>21.5<EOF3>22<EOF4>10<EOF5>30<EOF6>").Concat(Foto).Concat(Bytes("<EOF7>")).ToArray();

    static byte[] Consulta(string id, string clave, string consigna, string horas, string minutos) =>
        Bytes("USUARIO:" + id + "<EOF1>" + clave + "<EOF2>" + consigna + "<EOF3>" + horas + "<EOF4>" + minutos + "<EOF5>");

    // envia las piezas con una pausa entre ellas y lee la respuesta hasta que el servidor cierra
    static byte[] Enviar(params byte[][] piezas)
    {
        TcpClient cliente = null;
        for (int intento = 0; cliente == null; intento++)
        {
            try { cliente = new TcpClient(Dns.GetHostName(), 8888); }
            catch (SocketException) when (intento < 50) { Thread.Sleep(200); }
        }
        using (cliente)
        {
            cliente.ReceiveTimeout = 5000;
            NetworkStream stream = cliente.GetStream();
            for (int i = 0; i < piezas.Length; i++)
            {
                if (i > 0) Thread.Sleep(300);
                stream.Write(piezas[i], 0, piezas[i].Length);
            }
            MemoryStream respuesta = new MemoryStream();
            stream.CopyTo(respuesta);
            return respuesta.ToArray();
        }
    }

    static string Texto(byte[] datos) => Encoding.UTF8.GetString(datos);

    [Theory]
    [InlineData("ID1")]
    [InlineData("ID2")]
    [InlineData("ID3")]
    [InlineData("ID4")]
    [InlineData("ID5")]
    public void ElModuloRecibeSuConsignaYHora(string id)
    {
        Assert.Equal("22$10%30&", Texto(Enviar(Reporte(id, "clave" + id.Substring(2)))));
    }

    [Fact]
    public void ElUsuarioLeeElEstadoYLaFotoDelModulo()
    {
        Enviar(Reporte("ID1", "clave1"));

        Assert.Equal(Estado, Enviar(Consulta("ID1", "clave1", "22", "10", "30")));
    }

    [Fact]
    public void ElUsuarioFijaConsignaYHoraDelModulo()
    {
        Enviar(Reporte("ID2", "clave2"));
        Enviar(Consulta("ID2", "clave2", "25", "7", "45"));

        Assert.Equal("25$7%45&", Texto(Enviar(Reporte("ID2", "clave2"))));
        // luego el modulo vuelve a mandar con sus propios valores
        Assert.Equal("22$10%30&", Texto(Enviar(Reporte("ID2", "clave2"))));
    }

    [Fact]
    public void ClaveIncorrecta()
    {
        Enviar(Reporte("ID3", "clave3"));
        // otro cliente que se hace pasar por el modulo con otra clave no la cambia
        Assert.Equal("Clave incorrecta! Vuelva a introducir la clave.<EOF1>", Texto(Enviar(Reporte("ID3", "otra"))));
        Assert.Equal("Clave incorrecta! Vuelva a introducir la clave.<EOF1>", Texto(Enviar(Consulta("ID3", "otra", "25", "7", "45"))));

        // como en un servidor recien arrancado, el modulo ID5 aun no ha reportado
        AsynchronousSocketListener.Modulo5Password = null;
        Assert.Equal("Clave incorrecta! Vuelva a introducir la clave.<EOF1>", Texto(Enviar(Consulta("ID5", "", "25", "7", "45"))));
    }

    [Fact]
    public void UnMensajeEnDosPiezasSeRespondeAlLlegarElFinal()
    {
        byte[] reporte = Reporte("ID4", "clave4");
        byte[] primera = reporte.Take(reporte.Length - 6).ToArray();

        Assert.Equal("22$10%30&", Texto(Enviar(primera, Bytes("<EOF7>"))));

        // la foto llega entera, y la consulta del usuario tambien espera a su final
        byte[] consulta = Consulta("ID4", "clave4", "25", "7", "45");
        Assert.Equal(Estado, Enviar(consulta.Take(consulta.Length - 6).ToArray(), Bytes("<EOF5>")));
        Assert.Equal("25$7%45&", Texto(Enviar(Reporte("ID4", "clave4"))));
    }
}
