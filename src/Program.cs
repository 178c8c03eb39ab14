/*
 * Runs a TCP server on port 8888 that relays data between thermostat hardware modules and user
 * clients, keyed by five fixed IDs. Each connection is accepted, read until a complete message has
 * arrived, answered once, and then closed. A module message stores its reading, time and photo in
 * per-ID static fields, and the reply tells the module its setpoint and time. A user message with
 * the matching password gets back the stored reading and photo, and leaves a new setpoint and time
 * to be forwarded on the module's next report. All module fields and the shared DataToSend buffer
 * are used from thread-pool callbacks, so ReadCallback works on them only while holding
 * BloqueoDatos.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

// State object for reading client data asynchronously
public class StateObject
{
    // Client  socket.
    public Socket workSocket = null;

    // varaible byte memory stream, nos permite manejar el buffer de recepcion de forma
    // dinamica, y asi siempre poder recibir la totalidad de datos, de esta forma no importa mucho el 
    // tamaño de los datos.
    public System.IO.MemoryStream MyStream = new System.IO.MemoryStream();

    // Streaming data buffer, read asynchronous.
    public byte[] buffer = new byte[65000];
}

/// <summary>
/// Every member is static. There is one set of fields per module ID, written by module messages and
/// read by user messages, both on thread-pool callback threads, so an instance carries nothing of
/// its own.
/// </summary>
public class AsynchronousSocketListener
{
    /// <summary>
    /// A message names one of these five IDs in the text between its first colon and &lt;EOF1&gt;.
    /// The switch statements compare it exactly and case-sensitively, and any other ID closes the
    /// connection without a reply.
    /// </summary>
    const string Modulo1ID = "ID1", Modulo2ID = "ID2", Modulo3ID = "ID3", Modulo4ID = "ID4", Modulo5ID = "ID5";
    /// <summary>
    /// Starts as null, so the first module message for ID1 is accepted with any password, and that
    /// password is stored here. Later module messages must repeat it, and user requests are checked
    /// against it. A parsed password is never null, so no user request for ID1 can succeed until
    /// the module has reported once.
    /// </summary>
    public static string Modulo1Password { get; set; }
    /// <summary>
    /// Same first-message rule as Modulo1Password, applied to ID2; the ID3 to ID5 passwords below
    /// work the same way.
    /// </summary>
    public static string Modulo2Password { get; set; }
    public static string Modulo3Password { get; set; }
    public static string Modulo4Password { get; set; }
    public static string Modulo5Password { get; set; }

    /// <summary>
    /// Treal, Horas and Minutos hold the module's latest report, though Horas and Minutos can be
    /// overwritten by a user value. SetTconsig, SetHoras and SetMinutos hold the latest user
    /// request. Each Aux field records the user value last pushed to the module, so every user
    /// change is forwarded only once. All of them start empty, so each Aux equals its Set field
    /// until the first user request arrives.
    /// </summary>
    public static string Modulo1Treal=String.Empty, Modulo1SetTconsig=String.Empty, Modulo1TconsigAux=String.Empty, Modulo1SetHoras=String.Empty, Modulo1SetHorasAux=String.Empty, Modulo1SetMinutosAux=String.Empty, Modulo1SetMinutos=String.Empty, Modulo1Horas = String.Empty, Modulo1Minutos = String.Empty;
    /// <summary>
    /// Holds the latest photo bytes from module ID1, and only the first Modulo1LengthFoto bytes are
    /// meaningful. A photo longer than 64000 bytes makes the copy into this array throw, and the
    /// catch in ReadCallback turns that into a closed connection.
    /// </summary>
    public static byte[] Modulo1Foto = new byte[64000];
    /// <summary>
    /// Count of valid bytes in Modulo1Foto. It stays zero until the first module report, so an
    /// earlier successful user request gets a reply with nothing between &lt;EOF5&gt; and
    /// &lt;EOF6&gt;.
    /// </summary>
    public static int Modulo1LengthFoto;

    public static string Modulo2Treal = String.Empty, Modulo2SetTconsig = String.Empty, Modulo2TconsigAux=String.Empty, Modulo2SetHoras = String.Empty, Modulo2SetHorasAux = String.Empty, Modulo2SetMinutosAux = String.Empty, Modulo2SetMinutos = String.Empty, Modulo2Horas = String.Empty, Modulo2Minutos = String.Empty;
    public static byte[] Modulo2Foto = new byte[64000];
    public static int Modulo2LengthFoto;

    public static string Modulo3Treal = String.Empty, Modulo3SetTconsig = String.Empty, Modulo3TconsigAux = String.Empty, Modulo3SetHoras = String.Empty, Modulo3SetHorasAux = String.Empty, Modulo3SetMinutosAux = String.Empty, Modulo3SetMinutos = String.Empty, Modulo3Horas = String.Empty, Modulo3Minutos = String.Empty;
    public static byte[] Modulo3Foto = new byte[64000];
    public static int Modulo3LengthFoto;

    public static string Modulo4Treal = String.Empty, Modulo4SetTconsig = String.Empty, Modulo4TconsigAux = String.Empty, Modulo4SetHoras = String.Empty, Modulo4SetHorasAux = String.Empty, Modulo4SetMinutosAux = String.Empty, Modulo4SetMinutos = String.Empty, Modulo4Horas = String.Empty, Modulo4Minutos = String.Empty;
    public static byte[] Modulo4Foto = new byte[64000];
    public static int Modulo4LengthFoto;

    public static string Modulo5Treal = String.Empty, Modulo5SetTconsig = String.Empty, Modulo5TconsigAux = String.Empty, Modulo5SetHoras = String.Empty, Modulo5SetHorasAux = String.Empty, Modulo5SetMinutosAux = String.Empty, Modulo5SetMinutos = String.Empty, Modulo5Horas = String.Empty, Modulo5Minutos = String.Empty;
    public static byte[] Modulo5Foto = new byte[64000];
    public static int Modulo5LengthFoto;

    /// <summary>
    /// Shared staging area where every reply is assembled before being copied into an array of
    /// exact size. All connections share it, so it is written only while BloqueoDatos is held, and
    /// a reply built in it must fit in 65000 bytes.
    /// </summary>
    public static byte[] DataToSend = new byte[65000];

    // cerrojo del buffer de envio y de los datos de los modulos, compartidos por todos los threads
    static readonly object BloqueoDatos = new object();

    // todos los threads utilizan este manejador de eventos.
    public static ManualResetEvent allDone = new ManualResetEvent(false);

    /// <summary>
    /// Empty, because all members are static and no code needs an instance.
    /// </summary>
    public AsynchronousSocketListener()
    {
    }

    /// <summary>
    /// Runs the accept loop on the calling thread and never returns through the loop. Each pass
    /// posts one asynchronous accept and then blocks on allDone until AcceptCallback signals it. At
    /// most one accept is pending at any moment, while connections that are already accepted are
    /// served on callback threads.
    /// </summary>
    public static void StartListening()
    {
        // establecemos la escucha en un puerto dado
        IPHostEntry ipHostInfo = Dns.Resolve(Dns.GetHostName());
        // The listener binds only to this single address of the host, the first one the host name
        // resolves to, rather than to every interface.
        IPAddress ipAddress = ipHostInfo.AddressList[0];
        IPEndPoint localEndPoint = new IPEndPoint(ipAddress, 8888);

        // se crea el socket para aceptar las conexiones del termostato
        Socket listener = new Socket(AddressFamily.InterNetwork,
                    SocketType.Stream, ProtocolType.Tcp);

        // intentamos poner el socket en a la escucha, y en el caso de exito, entonces
        // de manera asincrona aceptamos las conexiones de los Clientes.
        try
        {
            listener.Bind(localEndPoint);
            // Backlog of 100 pending connections waiting for BeginAccept; beyond that the
            // operating system may refuse new clients.
            listener.Listen(100);

            // The loop has no break, so only an exception thrown by Bind, Listen or BeginAccept
            // leaves it, through the catch below.
            while (true)
            {
                // iniciamos la escucha, pero solo recibimos 1 conexion entrante dada
                // por el metodo Beginaccept de manera asincrona, el resultado o lo 
                // recibido lo procesamos en el metodo AcceptCallback()
                allDone.Reset();
                //una vez echo esto esperamos 
                Console.WriteLine("Esperando a una conexion...");
                // The listener is passed as the async state so AcceptCallback can call EndAccept
                // on this same socket.
                listener.BeginAccept(new AsyncCallback(AcceptCallback), listener);

                // bloquea el thread actual hasta que una conexion del cliente 
                // sea recibida.
                allDone.WaitOne();
            }

        }
        catch (Exception e1)
        {
            Console.WriteLine(e1.ToString());
            listener.Close();// cerramos la conexion del listener
            Console.WriteLine("Se ha cerrado la conexion.");
            // Starts over with a new socket by calling itself. The failed call stays on the stack
            // until the new listener returns, so each failure adds one nested frame.
            StartListening();
        }


        // Reached only after the catch block has run, because the loop above never breaks.
        Console.WriteLine("\nPresione ENTER para continuar...");
        Console.Read();

    }


    /// <summary>
    /// Called on a pool thread when a client connects. It releases the accept loop first, so the
    /// next client can be accepted while this one is served. It then gives the connection its own
    /// StateObject and starts the first read, so partial data from different clients never mixes.
    /// </summary>
    public static void AcceptCallback(IAsyncResult ar)
    {
        try
        {
            // Ponemos el evento como señalado
            // y el thread principal puede continuar.
            allDone.Set();

            // Obtenemos del socket la maquina de estado del objeto.
            Socket listener = (Socket)ar.AsyncState;

            // Terminamos el accept.
            Socket handler = listener.EndAccept(ar);

            // creamos la maquina de estados
            StateObject state = new StateObject();
            // The socket travels inside the state so that ReadCallback, and later Send, reply on
            // the same connection.
            state.workSocket = handler;

            // Iniciamos la recepcion asincrona
            handler.BeginReceive(state.buffer, 0, 65000, 0,
                new AsyncCallback(ReadCallback), state);
        }
        catch (SocketException s)
        {
            // A failed accept is only logged. StartListening has already been released by
            // allDone.Set and keeps accepting other clients.
            Console.WriteLine(s.ToString());
        }

    }

    /// <summary>
    /// Handles every completed read. It appends the new bytes to the connection's MemoryStream,
    /// decodes everything received so far as UTF-8, and looks for a complete message. A user
    /// message is complete at &lt;EOF5&gt; and a module message at &lt;EOF7&gt;. Until one of them
    /// arrives, it posts another read into the same buffer and is called again. A complete message
    /// produces exactly one reply, after which SendCallback closes the socket, and an unknown ID
    /// closes it with no reply.
    /// </summary>
    public static void ReadCallback(IAsyncResult ar)
    {
        // All bytes received so far on this connection, not only those from the last read. The
        // photo offsets below index into this array.
        byte[] bytesRead;
        // Decoded from the start of the stream on every read, so markers split across two reads
        // are still found once both halves have arrived.
        String content = String.Empty;

        // obtener bien la maquina de estados
        StateObject state = (StateObject)ar.AsyncState;
        Socket handler = state.workSocket;

        //instanciamos la clase utf8
        UTF8Encoding encoding = new UTF8Encoding();

        // declaramos variables locales
        string ReciveIDCliente = null, ReciveIDModulo = null, ReceivedPass = null;

        // Setpoint parsed from a module message. It may be replaced by a pending user setpoint
        // before it is echoed back to the module.
        String ReceivedSetTconsig;

        // Any exception raised while parsing or copying lands in the catch at the end and closes
        // the connection. For example, a missing marker makes IndexOf return -1, which gives
        // Substring a negative length.
        try
        {
            // Realizamos la lectura del buffer en el socket
            // del estado, esto me debera retornar los bytes
            // leidos del cliente
            int bytesLeidos = handler.EndReceive(ar);
            // Zero bytes means the peer closed its side, which the else branch below handles. The
            // lock that follows covers the whole if/else chain, including the call that posts
            // another read. The USUARIO test runs first, so a message containing both the word
            // USUARIO and <EOF5> is always handled as a user request.
            if (bytesLeidos > 0)
            {
                // la variable de memorystream, es necesaria, para poder alojar el buffer de recepcion
                // en caso de no realizar esto, no podriamos recibir todos los bytes que el cliente mando
                // y muchos de ellos, se perderan.
                state.MyStream.Write(state.buffer, 0, bytesLeidos);

                //transferimos los bytes recibidos, ya en el objeto state.MyStream, esto lo copiamos a un arreglo de bytes
                bytesRead = state.MyStream.ToArray();

                //transformamos los bytes recibidos en un objeto String y nos quedamos con la primera parte de la information
                content = encoding.GetString(bytesRead);

                //un solo cliente a la vez lee y escribe los datos de los modulos y el buffer de envio
                lock (BloqueoDatos)
                //preguntamos si es el termostato USUARIO el que se esta comunicando
                if (content.Contains("USUARIO") && content.Contains("<EOF5>"))
                {
                    //obtenemos el ID del termostato USUARIO
                    ReciveIDCliente = content.Substring(content.IndexOf(":") + 1, content.IndexOf("<EOF1>") - (content.IndexOf(":") + 1));

                    //obtenemos el password del termostato USUARIO
                    ReceivedPass = content.Substring(content.IndexOf("<EOF1>") + 6, content.IndexOf("<EOF2>") - (content.IndexOf("<EOF1>") + 6));

                    //console writeline del termostato USAURIO ID Y PASS
                    Console.WriteLine("El numero de ID recibido del USUARIO es '" + ReciveIDCliente + "'\nEl password recibido de USUARIO es: ********");

                    //comparamos con que ID de termostato, se esta comunicando el termostrato HARDWARE
                    switch (ReciveIDCliente)
                    {
                        // User request for ID1, laid out as
                        // USUARIO…:ID1<EOF1>password<EOF2>setpoint<EOF3>hours<EOF4>minutes<EOF5>.
                        case Modulo1ID:
                            // Plain string comparison with the password the module registered. It
                            // is always false while Modulo1Password is still null.
                            if (ReceivedPass == Modulo1Password)
                            {
                                //si la clave es correcta, enviamos los Bytes de la tempertura real al termostato usuario
                                    Buffer.BlockCopy(encoding.GetBytes("Clave correcta!<EOF1>" + Modulo1Treal + "<EOF2>" + Modulo1SetTconsig + "<EOF3>" + Modulo1Horas + "<EOF4>" + Modulo1Minutos + "<EOF5>"), 0, DataToSend, 0, encoding.GetBytes("Clave correcta!<EOF1>" + Modulo1Treal + "<EOF2>" + Modulo1SetTconsig + "<EOF3>" + Modulo1Horas + "<EOF4>" + Modulo1Minutos + "<EOF5>").Length);
                                    // The photo goes right after the text header, whose byte
                                    // length comes from encoding the same string again. With Treal
                                    // 21.5, SetTconsig 22, Horas 7 and Minutos 30, the header is
                                    // 54 bytes, so the photo starts at offset 54.
                                    Buffer.BlockCopy(Modulo1Foto, 0, DataToSend, encoding.GetBytes("Clave correcta!<EOF1>" + Modulo1Treal + "<EOF2>" + Modulo1SetTconsig + "<EOF3>" + Modulo1Horas + "<EOF4>" + Modulo1Minutos + "<EOF5>").Length, Modulo1LengthFoto);
                                    // <EOF6> closes the photo. With the 54-byte header and a
                                    // 1000-byte photo, it fills bytes 1054 to 1059.
                                    Buffer.BlockCopy(encoding.GetBytes("<EOF6>"), 0, DataToSend, encoding.GetBytes("Clave correcta!<EOF1>" + Modulo1Treal + "<EOF2>" + Modulo1SetTconsig + "<EOF3>" + Modulo1Horas + "<EOF4>" + Modulo1Minutos + "<EOF5>").Length + Modulo1LengthFoto, 6);
                                // Exact reply size is header plus photo plus 6, so 1060 bytes in
                                // that example, and only the filled part of DataToSend is sent.
                                var BytesToSend = new byte[encoding.GetBytes("Clave correcta!<EOF1>" + Modulo1Treal + "<EOF2>" + Modulo1SetTconsig + "<EOF3>" + Modulo1Horas + "<EOF4>" + Modulo1Minutos + "<EOF5>").Length + Modulo1LengthFoto + 6];
                                // A private copy is sent because the next request overwrites
                                // DataToSend once the lock is released, while the asynchronous
                                // send may still be reading its buffer.
                                Buffer.BlockCopy(DataToSend, 0, BytesToSend, 0, BytesToSend.Length);
                                // The reply carries the values stored before this request. The
                                // user's new setpoint and time, stored just below, go to the
                                // module on its next report and are not echoed here.
                                Send(handler, BytesToSend);
                                // The setpoint, hour and minutes come from the text between <EOF2>
                                // and <EOF5>. Once they differ from the Aux fields, the next ID1
                                // module report forwards them.
                                Modulo1SetTconsig = content.Substring(content.IndexOf("<EOF2>") + 6, content.IndexOf("<EOF3>") - (content.IndexOf("<EOF2>") + 6));
                                Modulo1SetHoras = content.Substring(content.IndexOf("<EOF3>") + 6, content.IndexOf("<EOF4>") - (content.IndexOf("<EOF3>") + 6));
                                Modulo1SetMinutos = content.Substring(content.IndexOf("<EOF4>") + 6, content.IndexOf("<EOF5>") - (content.IndexOf("<EOF4>") + 6));
                                Console.WriteLine("La clave envida por el USUARIO es correcta.\nSe ha enviado la Temperatura real: " + Modulo1Treal + "\nLa temperatura de referencia del USUARIO es: " + Modulo1SetTconsig);
                            }
                            else
                            {
                                // The rejection also goes through Send, so this connection is
                                // closed after the reply, just as after a successful one.
                                Send(handler, encoding.GetBytes("Clave incorrecta! Vuelva a introducir la clave.<EOF1>"));
                                Console.WriteLine("La clave envida por el USUARIO es incorrecta.");
                            }
                            break;
                        // Same handling as the ID1 case, reading and writing the Modulo2 fields.
                        case Modulo2ID:
                            if (ReceivedPass == Modulo2Password)
                            {
                                //si la clave es correcta, enviamos los Bytes de la tempertura real al termostato usuario
                                Buffer.BlockCopy(encoding.GetBytes("Clave correcta!<EOF1>" + Modulo2Treal + "<EOF2>" + Modulo2SetTconsig + "<EOF3>" + Modulo2Horas + "<EOF4>" + Modulo2Minutos + "<EOF5>"), 0, DataToSend, 0, encoding.GetBytes("Clave correcta!<EOF1>" + Modulo2Treal + "<EOF2>" + Modulo2SetTconsig + "<EOF3>" + Modulo2Horas + "<EOF4>" + Modulo2Minutos + "<EOF5>").Length);
                                Buffer.BlockCopy(Modulo2Foto, 0, DataToSend, encoding.GetBytes("Clave correcta!<EOF1>" + Modulo2Treal + "<EOF2>" + Modulo2SetTconsig + "<EOF3>" + Modulo2Horas + "<EOF4>" + Modulo2Minutos + "<EOF5>").Length, Modulo2LengthFoto);
                                Buffer.BlockCopy(encoding.GetBytes("<EOF6>"), 0, DataToSend, encoding.GetBytes("Clave correcta!<EOF1>" + Modulo2Treal + "<EOF2>" + Modulo2SetTconsig + "<EOF3>" + Modulo2Horas + "<EOF4>" + Modulo2Minutos + "<EOF5>").Length + Modulo2LengthFoto, 6);
                                var BytesToSend = new byte[encoding.GetBytes("Clave correcta!<EOF1>" + Modulo2Treal + "<EOF2>" + Modulo2SetTconsig + "<EOF3>" + Modulo2Horas + "<EOF4>" + Modulo2Minutos + "<EOF5>").Length + Modulo2LengthFoto + 6];
                                Buffer.BlockCopy(DataToSend, 0, BytesToSend, 0, BytesToSend.Length);
                                Send(handler, BytesToSend);
                                Modulo2SetTconsig = content.Substring(content.IndexOf("<EOF2>") + 6, content.IndexOf("<EOF3>") - (content.IndexOf("<EOF2>") + 6));
                                Modulo2SetHoras = content.Substring(content.IndexOf("<EOF3>") + 6, content.IndexOf("<EOF4>") - (content.IndexOf("<EOF3>") + 6));
                                Modulo2SetMinutos = content.Substring(content.IndexOf("<EOF4>") + 6, content.IndexOf("<EOF5>") - (content.IndexOf("<EOF4>") + 6));
                                Console.WriteLine("La clave envida por el USUARIO es correcta.\nSe ha enviado la Temperatura real: " + Modulo2Treal + "\nLa temperatura de referencia del USUARIO es: " + Modulo2SetTconsig);
                            }
                            else
                            {
                                Send(handler, encoding.GetBytes("Clave incorrecta! Vuelva a introducir la clave.<EOF1>"));
                                Console.WriteLine("La clave envida por el USUARIO es incorrecta.");
                            }
                            break;
                        // Same handling as the ID1 case, reading and writing the Modulo3 fields.
                        case Modulo3ID:
                            if (ReceivedPass == Modulo3Password)
                            {
                                //si la clave es correcta, enviamos los Bytes de la tempertura real al termostato usuario
                                Buffer.BlockCopy(encoding.GetBytes("Clave correcta!<EOF1>" + Modulo3Treal + "<EOF2>" + Modulo3SetTconsig + "<EOF3>" + Modulo3Horas + "<EOF4>" + Modulo3Minutos + "<EOF5>"), 0, DataToSend, 0, encoding.GetBytes("Clave correcta!<EOF1>" + Modulo3Treal + "<EOF2>" + Modulo3SetTconsig + "<EOF3>" + Modulo3Horas + "<EOF4>" + Modulo3Minutos + "<EOF5>").Length);
                                Buffer.BlockCopy(Modulo3Foto, 0, DataToSend, encoding.GetBytes("Clave correcta!<EOF1>" + Modulo3Treal + "<EOF2>" + Modulo3SetTconsig + "<EOF3>" + Modulo3Horas + "<EOF4>" + Modulo3Minutos + "<EOF5>").Length, Modulo3LengthFoto);
                                Buffer.BlockCopy(encoding.GetBytes("<EOF6>"), 0, DataToSend, encoding.GetBytes("Clave correcta!<EOF1>" + Modulo3Treal + "<EOF2>" + Modulo3SetTconsig + "<EOF3>" + Modulo3Horas + "<EOF4>" + Modulo3Minutos + "<EOF5>").Length + Modulo3LengthFoto, 6);
                                var BytesToSend = new byte[encoding.GetBytes("Clave correcta!<EOF1>" + Modulo3Treal + "<EOF2>" + Modulo3SetTconsig + "<EOF3>" + Modulo3Horas + "<EOF4>" + Modulo3Minutos + "<EOF5>").Length + Modulo3LengthFoto + 6];
                                Buffer.BlockCopy(DataToSend, 0, BytesToSend, 0, BytesToSend.Length);
                                Send(handler, BytesToSend);
                                Modulo3SetTconsig = content.Substring(content.IndexOf("<EOF2>") + 6, content.IndexOf("<EOF3>") - (content.IndexOf("<EOF2>") + 6));
                                Modulo3SetHoras = content.Substring(content.IndexOf("<EOF3>") + 6, content.IndexOf("<EOF4>") - (content.IndexOf("<EOF3>") + 6));
                                Modulo3SetMinutos = content.Substring(content.IndexOf("<EOF4>") + 6, content.IndexOf("<EOF5>") - (content.IndexOf("<EOF4>") + 6));
                                Console.WriteLine("La clave envida por el USUARIO es correcta.\nSe ha enviado la Temperatura real: " + Modulo3Treal + "\nLa temperatura de referencia del USUARIO es: " + Modulo3SetTconsig);
                            }
                            else
                            {
                                Send(handler, encoding.GetBytes("Clave incorrecta! Vuelva a introducir la clave.<EOF1>"));
                                Console.WriteLine("La clave envida por el USUARIO es incorrecta.");
                            }
                            break;
                        // Same handling as the ID1 case, reading and writing the Modulo4 fields.
                        case Modulo4ID:
                            if (ReceivedPass == Modulo4Password)
                            {
                                //si la clave es correcta, enviamos los Bytes de la tempertura real al termostato usuario
                                Buffer.BlockCopy(encoding.GetBytes("Clave correcta!<EOF1>" + Modulo4Treal + "<EOF2>" + Modulo4SetTconsig + "<EOF3>" + Modulo4Horas + "<EOF4>" + Modulo4Minutos + "<EOF5>"), 0, DataToSend, 0, encoding.GetBytes("Clave correcta!<EOF1>" + Modulo4Treal + "<EOF2>" + Modulo4SetTconsig + "<EOF3>" + Modulo4Horas + "<EOF4>" + Modulo4Minutos + "<EOF5>").Length);
                                Buffer.BlockCopy(Modulo4Foto, 0, DataToSend, encoding.GetBytes("Clave correcta!<EOF1>" + Modulo4Treal + "<EOF2>" + Modulo4SetTconsig + "<EOF3>" + Modulo4Horas + "<EOF4>" + Modulo4Minutos + "<EOF5>").Length, Modulo4LengthFoto);
                                Buffer.BlockCopy(encoding.GetBytes("<EOF6>"), 0, DataToSend, encoding.GetBytes("Clave correcta!<EOF1>" + Modulo4Treal + "<EOF2>" + Modulo4SetTconsig + "<EOF3>" + Modulo4Horas + "<EOF4>" + Modulo4Minutos + "<EOF5>").Length + Modulo4LengthFoto, 6);
                                var BytesToSend = new byte[encoding.GetBytes("Clave correcta!<EOF1>" + Modulo4Treal + "<EOF2>" + Modulo4SetTconsig + "<EOF3>" + Modulo4Horas + "<EOF4>" + Modulo4Minutos + "<EOF5>").Length + Modulo4LengthFoto + 6];
                                Buffer.BlockCopy(DataToSend, 0, BytesToSend, 0, BytesToSend.Length);
                                Send(handler, BytesToSend);
                                Modulo4SetTconsig = content.Substring(content.IndexOf("<EOF2>") + 6, content.IndexOf("<EOF3>") - (content.IndexOf("<EOF2>") + 6));
                                Modulo4SetHoras = content.Substring(content.IndexOf("<EOF3>") + 6, content.IndexOf("<EOF4>") - (content.IndexOf("<EOF3>") + 6));
                                Modulo4SetMinutos = content.Substring(content.IndexOf("<EOF4>") + 6, content.IndexOf("<EOF5>") - (content.IndexOf("<EOF4>") + 6));
                                Console.WriteLine("La clave envida por el USUARIO es correcta.\nSe ha enviado la Temperatura real: " + Modulo4Treal + "\nLa temperatura de referencia del USUARIO es: " + Modulo4SetTconsig);
                            }
                            else
                            {
                                Send(handler, encoding.GetBytes("Clave incorrecta! Vuelva a introducir la clave.<EOF1>"));
                                Console.WriteLine("La clave envida por el USUARIO es incorrecta.");
                            }
                            break;
                        // Same handling as the ID1 case, reading and writing the Modulo5 fields.
                        case Modulo5ID:
                            if (ReceivedPass == Modulo5Password)
                            {
                                //si la clave es correcta, enviamos los Bytes de la tempertura real al termostato usuario
                                Buffer.BlockCopy(encoding.GetBytes("Clave correcta!<EOF1>" + Modulo5Treal + "<EOF2>" + Modulo5SetTconsig + "<EOF3>" + Modulo5Horas + "<EOF4>" + Modulo5Minutos + "<EOF5>"), 0, DataToSend, 0, encoding.GetBytes("Clave correcta!<EOF1>" + Modulo5Treal + "<EOF2>" + Modulo5SetTconsig + "<EOF3>" + Modulo5Horas + "<EOF4>" + Modulo5Minutos + "<EOF5>").Length);
                                Buffer.BlockCopy(Modulo5Foto, 0, DataToSend, encoding.GetBytes("Clave correcta!<EOF1>" + Modulo5Treal + "<EOF2>" + Modulo5SetTconsig + "<EOF3>" + Modulo5Horas + "<EOF4>" + Modulo5Minutos + "<EOF5>").Length, Modulo5LengthFoto);
                                Buffer.BlockCopy(encoding.GetBytes("<EOF6>"), 0, DataToSend, encoding.GetBytes("Clave correcta!<EOF1>" + Modulo5Treal + "<EOF2>" + Modulo5SetTconsig + "<EOF3>" + Modulo5Horas + "<EOF4>" + Modulo5Minutos + "<EOF5>").Length + Modulo5LengthFoto, 6);
                                var BytesToSend = new byte[encoding.GetBytes("Clave correcta!<EOF1>" + Modulo5Treal + "<EOF2>" + Modulo5SetTconsig + "<EOF3>" + Modulo5Horas + "<EOF4>" + Modulo5Minutos + "<EOF5>").Length + Modulo5LengthFoto + 6];
                                Buffer.BlockCopy(DataToSend, 0, BytesToSend, 0, BytesToSend.Length);
                                Send(handler, BytesToSend);
                                Modulo5SetTconsig = content.Substring(content.IndexOf("<EOF2>") + 6, content.IndexOf("<EOF3>") - (content.IndexOf("<EOF2>") + 6));
                                Modulo5SetHoras = content.Substring(content.IndexOf("<EOF3>") + 6, content.IndexOf("<EOF4>") - (content.IndexOf("<EOF3>") + 6));
                                Modulo5SetMinutos = content.Substring(content.IndexOf("<EOF4>") + 6, content.IndexOf("<EOF5>") - (content.IndexOf("<EOF4>") + 6));
                                Console.WriteLine("La clave envida por el USUARIO es correcta.\nSe ha enviado la Temperatura real: " + Modulo5Treal + "\nLa temperatura de referencia del USUARIO es: " + Modulo5SetTconsig);
                            }
                            else
                            {
                                Send(handler, encoding.GetBytes("Clave incorrecta! Vuelva a introducir la clave.<EOF1>"));
                                Console.WriteLine("La clave envida por el USUARIO es incorrecta.");
                            }
                            break;
                        // Closed with no reply. No Send was posted, so SendCallback never runs for
                        // this connection.
                        default:
                            //ID desconocido: cerramos la conexion con el cliente
                            handler.Close();
                            break;
                    }
                }
                //preguntamos si es el termostato HARDWARE el que se esta comunicando
                else if (content.Contains("MODULO") && content.Contains("<EOF7>"))
                {
                    //Obtenemos el ID del cliente
                    ReciveIDModulo = content.Substring(content.IndexOf(":") + 1, content.IndexOf("<EOF1>") - (content.IndexOf(":") + 1));
                    //obtenemos la clave del MODULO
                    ReceivedPass = content.Substring(content.IndexOf("<EOF1>") + 6, content.IndexOf("<EOF2>") - (content.IndexOf("<EOF1>") + 6));
                    //realizamos la comparación que ID de cliente es el que se a comunicado
                    switch (ReciveIDModulo)
                    {
                        // Module report for ID1, laid out as MODULO…:ID1<EOF1>password<EOF2>real
                        // temperature<EOF3>setpoint<EOF4>hours<EOF5>minutes<EOF6>photo bytes. The
                        // final 6 bytes are treated as the <EOF7> terminator.
                        case Modulo1ID:
                            //si el modulo ya nos dio su clave, solo aceptamos mensajes con esa misma clave
                            if (Modulo1Password != null && ReceivedPass != Modulo1Password)
                            {
                                // A mismatch leaves every Modulo1 field unchanged and only sends
                                // the rejection text.
                                Send(handler, encoding.GetBytes("Clave incorrecta! Vuelva a introducir la clave.<EOF1>"));
                                Console.WriteLine("La clave envida por el MODULO es incorrecta.");
                                break;
                            }
                            //Obtenemos la clave, la temperatura real, y por ultimo obtenemos el id
                            Modulo1Password = ReceivedPass;
                            // The reported reading, hours and minutes overwrite the stored ones.
                            // Hours and minutes may then be replaced just below by a pending user
                            // value.
                            Modulo1Treal = content.Substring(content.IndexOf("<EOF2>") + 6, content.IndexOf("<EOF3>") - (content.IndexOf("<EOF2>") + 6));
                            Modulo1Horas = content.Substring(content.IndexOf("<EOF4>") + 6, content.IndexOf("<EOF5>") - (content.IndexOf("<EOF4>") + 6));
                            Modulo1Minutos = content.Substring(content.IndexOf("<EOF5>") + 6, content.IndexOf("<EOF6>") - (content.IndexOf("<EOF5>") + 6));
                            //obtenemos la estado de referencia del USUARIO
                            ReceivedSetTconsig = content.Substring(content.IndexOf("<EOF3>") + 6, content.IndexOf("<EOF4>") - (content.IndexOf("<EOF3>") + 6));
                            // Forwards a user-set hour only once. Example: with SetHoras 8 and
                            // SetHorasAux empty, Horas becomes 8 and SetHorasAux becomes 8. On the
                            // next report the two match, so the module's own hour is kept.
                            if(Modulo1SetHorasAux!=Modulo1SetHoras)
                            {
                                Modulo1Horas = Modulo1SetHoras;
                                Modulo1SetHorasAux = Modulo1SetHoras;
                            }
                            // Same one-time forwarding for minutes. With SetMinutos 30 and
                            // SetMinutosAux 15, the reply carries 30 once, and later reports keep
                            // the module's value.
                            if(Modulo1SetMinutosAux!=Modulo1SetMinutos)
                            {
                                Modulo1Minutos = Modulo1SetMinutos;
                                Modulo1SetMinutosAux = Modulo1SetMinutos;
                            }
                            // A pending user setpoint takes priority. With SetTconsig 23 and
                            // TconsigAux 22, the reply to the module carries 23 even if the module
                            // reported 22.
                            if(Modulo1TconsigAux!=Modulo1SetTconsig)
                            {
                                //si la referencia del module es diferente a la del USUARIO, lo asignamos
                                ReceivedSetTconsig = Modulo1SetTconsig;
                                Modulo1TconsigAux= Modulo1SetTconsig;
                            }
                            else
                            {
                                // No user change is pending, so the module's setpoint becomes the
                                // stored value users see. If the module reports 20, SetTconsig and
                                // TconsigAux both become 20.
                                Modulo1SetTconsig = ReceivedSetTconsig;
                                Modulo1TconsigAux= Modulo1SetTconsig;
                            }
                            //revisamos la extracción del tamaño de la foto en bytes
                            int InitialEOF6 = bytesRead.Length - 6;
                            // Position just past <EOF6>. It is a character index in the decoded
                            // string but is used as a byte offset into bytesRead, and the two
                            // agree only while everything before <EOF6> is single-byte UTF-8 text.
                            int FinalEOF6 = content.IndexOf("<EOF6>") + 6;
                            //extraemos un arreglo de bytes correspondiente al buffer que recibimos que corresponde a la foto
                            Buffer.BlockCopy(bytesRead,FinalEOF6, Modulo1Foto, 0, InitialEOF6 - FinalEOF6);
                            // Photo length is the total byte count minus the 6-byte terminator
                            // minus the header. With 1100 bytes received and <EOF6> starting at
                            // character 80, the photo runs from 86 to 1094, so 1008 bytes are
                            // stored.
                            Modulo1LengthFoto = InitialEOF6 - FinalEOF6;
                            Console.WriteLine("Tamaño de foto: " + Convert.ToString(Modulo1LengthFoto) + " bytes");

                            Console.WriteLine("El numero de ID recibido del MODULO es '" + ReciveIDModulo + "'\nEl password recibido del MODULO es: ********\nLa temperatura real recibida del MODULO es: " + Modulo1Treal);

                            // The reply to the module is the setpoint, hours and minutes joined by
                            // $, % and &, for example 22$8%30&. That is eight bytes, with no <EOF>
                            // marker.
                            Buffer.BlockCopy(Encoding.UTF8.GetBytes(ReceivedSetTconsig + "$" + Modulo1Horas + "%" + Modulo1Minutos + "&"), 0, DataToSend, 0, Encoding.UTF8.GetBytes(ReceivedSetTconsig + "$" + Modulo1Horas + "%" + Modulo1Minutos + "&").Length);
                            // The array is sized exactly, so leftover bytes from an earlier,
                            // longer reply still in DataToSend are not sent.
                            byte[] BytesToSend10 = new byte[Encoding.UTF8.GetBytes(ReceivedSetTconsig + "$" + Modulo1Horas + "%" + Modulo1Minutos + "&").Length];
                            Buffer.BlockCopy(DataToSend, 0, BytesToSend10, 0, BytesToSend10.Length);
                            // SendCallback closes the connection after this reply, so every module
                            // report needs a new connection.
                            Send(handler, BytesToSend10);
                            break;
                        // Same handling as the ID1 module case, using the Modulo2 fields.
                        case Modulo2ID:
                            //si el modulo ya nos dio su clave, solo aceptamos mensajes con esa misma clave
                            if (Modulo2Password != null && ReceivedPass != Modulo2Password)
                            {
                                Send(handler, encoding.GetBytes("Clave incorrecta! Vuelva a introducir la clave.<EOF1>"));
                                Console.WriteLine("La clave envida por el MODULO es incorrecta.");
                                break;
                            }
                            //Obtenemos la clave, la temperatura real, y por ultimo obtenemos el id
                            Modulo2Password = ReceivedPass;
                            Modulo2Treal = content.Substring(content.IndexOf("<EOF2>") + 6, content.IndexOf("<EOF3>") - (content.IndexOf("<EOF2>") + 6));
                            Modulo2Horas = content.Substring(content.IndexOf("<EOF4>") + 6, content.IndexOf("<EOF5>") - (content.IndexOf("<EOF4>") + 6));
                            Modulo2Minutos = content.Substring(content.IndexOf("<EOF5>") + 6, content.IndexOf("<EOF6>") - (content.IndexOf("<EOF5>") + 6));
                            //obtenemos la estado de referencia del USUARIO
                            ReceivedSetTconsig = content.Substring(content.IndexOf("<EOF3>") + 6, content.IndexOf("<EOF4>") - (content.IndexOf("<EOF3>") + 6));
                            if (Modulo2SetHorasAux != Modulo2SetHoras)
                            {
                                Modulo2Horas = Modulo2SetHoras;
                                Modulo2SetHorasAux = Modulo2SetHoras;
                            }
                            if (Modulo2SetMinutosAux != Modulo2SetMinutos)
                            {
                                Modulo2Minutos = Modulo2SetMinutos;
                                Modulo2SetMinutosAux = Modulo2SetMinutos;
                            }
                            if (Modulo2TconsigAux != Modulo2SetTconsig)
                            {
                                //si la referencia del module es diferente a la del USUARIO, lo asignamos
                                ReceivedSetTconsig = Modulo2SetTconsig;
                                Modulo2TconsigAux = Modulo2SetTconsig;
                            }
                            else
                            {
                                Modulo2SetTconsig = ReceivedSetTconsig;
                                Modulo2TconsigAux = Modulo2SetTconsig;
                            }
                            //revisamos la extracción del tamaño de la foto en bytes
                            InitialEOF6 = bytesRead.Length - 6;
                            FinalEOF6 = content.IndexOf("<EOF6>") + 6;
                            //extraemos un arreglo de bytes correspondiente al buffer que recibimos que corresponde a la foto
                            Buffer.BlockCopy(bytesRead, FinalEOF6, Modulo2Foto, 0, InitialEOF6 - FinalEOF6);
                            Modulo2LengthFoto = InitialEOF6 - FinalEOF6;
                            Console.WriteLine("Tamaño de foto: " + Convert.ToString(Modulo2LengthFoto) + " bytes");

                            Console.WriteLine("El numero de ID recibido del MODULO es '" + ReciveIDModulo + "'\nEl password recibido del MODULO es: ********\nLa temperatura real recibida del MODULO es: " + Modulo2Treal);

                            Buffer.BlockCopy(Encoding.UTF8.GetBytes(ReceivedSetTconsig + "$" + Modulo2Horas + "%" + Modulo2Minutos + "&"), 0, DataToSend, 0, Encoding.UTF8.GetBytes(ReceivedSetTconsig + "$" + Modulo2Horas + "%" + Modulo2Minutos + "&").Length);
                            byte[] BytesToSend20 = new byte[Encoding.UTF8.GetBytes(ReceivedSetTconsig + "$" + Modulo2Horas + "%" + Modulo2Minutos + "&").Length];
                            Buffer.BlockCopy(DataToSend, 0, BytesToSend20, 0, BytesToSend20.Length);
                            Send(handler, BytesToSend20);
                            break;
                        // Same handling as the ID1 module case, using the Modulo3 fields.
                        case Modulo3ID:
                            //si el modulo ya nos dio su clave, solo aceptamos mensajes con esa misma clave
                            if (Modulo3Password != null && ReceivedPass != Modulo3Password)
                            {
                                Send(handler, encoding.GetBytes("Clave incorrecta! Vuelva a introducir la clave.<EOF1>"));
                                Console.WriteLine("La clave envida por el MODULO es incorrecta.");
                                break;
                            }
                            //Obtenemos la clave, la temperatura real, y por ultimo obtenemos el id
                            Modulo3Password = ReceivedPass;
                            Modulo3Treal = content.Substring(content.IndexOf("<EOF2>") + 6, content.IndexOf("<EOF3>") - (content.IndexOf("<EOF2>") + 6));
                            Modulo3Horas = content.Substring(content.IndexOf("<EOF4>") + 6, content.IndexOf("<EOF5>") - (content.IndexOf("<EOF4>") + 6));
                            Modulo3Minutos = content.Substring(content.IndexOf("<EOF5>") + 6, content.IndexOf("<EOF6>") - (content.IndexOf("<EOF5>") + 6));
                            //obtenemos la estado de referencia del USUARIO
                            ReceivedSetTconsig = content.Substring(content.IndexOf("<EOF3>") + 6, content.IndexOf("<EOF4>") - (content.IndexOf("<EOF3>") + 6));
                            if (Modulo3SetHorasAux != Modulo3SetHoras)
                            {
                                Modulo3Horas = Modulo3SetHoras;
                                Modulo3SetHorasAux = Modulo3SetHoras;
                            }
                            if (Modulo3SetMinutosAux != Modulo3SetMinutos)
                            {
                                Modulo3Minutos = Modulo3SetMinutos;
                                Modulo3SetMinutosAux = Modulo3SetMinutos;
                            }
                            if (Modulo3TconsigAux != Modulo3SetTconsig)
                            {
                                //si la referencia del module es diferente a la del USUARIO, lo asignamos
                                ReceivedSetTconsig = Modulo3SetTconsig;
                                Modulo3TconsigAux = Modulo3SetTconsig;
                            }
                            else
                            {
                                Modulo3SetTconsig = ReceivedSetTconsig;
                                Modulo3TconsigAux = Modulo3SetTconsig;
                            }
                            //revisamos la extracción del tamaño de la foto en bytes
                            InitialEOF6 = bytesRead.Length - 6;
                            FinalEOF6 = content.IndexOf("<EOF6>") + 6;
                            //extraemos un arreglo de bytes correspondiente al buffer que recibimos que corresponde a la foto
                            Buffer.BlockCopy(bytesRead, FinalEOF6, Modulo3Foto, 0, InitialEOF6 - FinalEOF6);
                            Modulo3LengthFoto = InitialEOF6 - FinalEOF6;
                            Console.WriteLine("Tamaño de foto: " + Convert.ToString(Modulo3LengthFoto) + " bytes");

                            Console.WriteLine("El numero de ID recibido del MODULO es '" + ReciveIDModulo + "'\nEl password recibido del MODULO es: ********\nLa temperatura real recibida del MODULO es: " + Modulo3Treal);

                            Buffer.BlockCopy(Encoding.UTF8.GetBytes(ReceivedSetTconsig + "$" + Modulo3Horas + "%" + Modulo3Minutos + "&"), 0, DataToSend, 0, Encoding.UTF8.GetBytes(ReceivedSetTconsig + "$" + Modulo3Horas + "%" + Modulo3Minutos + "&").Length);
                            byte[] BytesToSend30 = new byte[Encoding.UTF8.GetBytes(ReceivedSetTconsig + "$" + Modulo3Horas + "%" + Modulo3Minutos + "&").Length];
                            Buffer.BlockCopy(DataToSend, 0, BytesToSend30, 0, BytesToSend30.Length);
                            Send(handler, BytesToSend30);
                            break;
                        // Same handling as the ID1 module case, using the Modulo4 fields.
                        case Modulo4ID:
                            //si el modulo ya nos dio su clave, solo aceptamos mensajes con esa misma clave
                            if (Modulo4Password != null && ReceivedPass != Modulo4Password)
                            {
                                Send(handler, encoding.GetBytes("Clave incorrecta! Vuelva a introducir la clave.<EOF1>"));
                                Console.WriteLine("La clave envida por el MODULO es incorrecta.");
                                break;
                            }
                            //Obtenemos la clave, la temperatura real, y por ultimo obtenemos el id
                            Modulo4Password = ReceivedPass;
                            Modulo4Treal = content.Substring(content.IndexOf("<EOF2>") + 6, content.IndexOf("<EOF3>") - (content.IndexOf("<EOF2>") + 6));
                            Modulo4Horas = content.Substring(content.IndexOf("<EOF4>") + 6, content.IndexOf("<EOF5>") - (content.IndexOf("<EOF4>") + 6));
                            Modulo4Minutos = content.Substring(content.IndexOf("<EOF5>") + 6, content.IndexOf("<EOF6>") - (content.IndexOf("<EOF5>") + 6));
                            //obtenemos la estado de referencia del USUARIO
                            ReceivedSetTconsig = content.Substring(content.IndexOf("<EOF3>") + 6, content.IndexOf("<EOF4>") - (content.IndexOf("<EOF3>") + 6));
                            if (Modulo4SetHorasAux != Modulo4SetHoras)
                            {
                                Modulo4Horas = Modulo4SetHoras;
                                Modulo4SetHorasAux = Modulo4SetHoras;
                            }
                            if (Modulo4SetMinutosAux != Modulo4SetMinutos)
                            {
                                Modulo4Minutos = Modulo4SetMinutos;
                                Modulo4SetMinutosAux = Modulo4SetMinutos;
                            }
                            if (Modulo4TconsigAux != Modulo4SetTconsig)
                            {
                                //si la referencia del module es diferente a la del USUARIO, lo asignamos
                                ReceivedSetTconsig = Modulo4SetTconsig;
                                Modulo4TconsigAux = Modulo4SetTconsig;
                            }
                            else
                            {
                                Modulo4SetTconsig = ReceivedSetTconsig;
                                Modulo4TconsigAux = Modulo4SetTconsig;
                            }
                            //revisamos la extracción del tamaño de la foto en bytes
                            InitialEOF6 = bytesRead.Length - 6;
                            FinalEOF6 = content.IndexOf("<EOF6>") + 6;
                            //extraemos un arreglo de bytes correspondiente al buffer que recibimos que corresponde a la foto
                            Buffer.BlockCopy(bytesRead, FinalEOF6, Modulo4Foto, 0, InitialEOF6 - FinalEOF6);
                            Modulo4LengthFoto = InitialEOF6 - FinalEOF6;
                            Console.WriteLine("Tamaño de foto: " + Convert.ToString(Modulo4LengthFoto) + " bytes");

                            Console.WriteLine("El numero de ID recibido del MODULO es '" + ReciveIDModulo + "'\nEl password recibido del MODULO es: ********\nLa temperatura real recibida del MODULO es: " + Modulo4Treal);

                            Buffer.BlockCopy(Encoding.UTF8.GetBytes(ReceivedSetTconsig + "$" + Modulo4Horas + "%" + Modulo4Minutos + "&"), 0, DataToSend, 0, Encoding.UTF8.GetBytes(ReceivedSetTconsig + "$" + Modulo4Horas + "%" + Modulo4Minutos + "&").Length);
                            byte[] BytesToSend40 = new byte[Encoding.UTF8.GetBytes(ReceivedSetTconsig + "$" + Modulo4Horas + "%" + Modulo4Minutos + "&").Length];
                            Buffer.BlockCopy(DataToSend, 0, BytesToSend40, 0, BytesToSend40.Length);
                            Send(handler, BytesToSend40);
                            break;
                        // Same handling as the ID1 module case, using the Modulo5 fields.
                        case Modulo5ID:
                            //si el modulo ya nos dio su clave, solo aceptamos mensajes con esa misma clave
                            if (Modulo5Password != null && ReceivedPass != Modulo5Password)
                            {
                                Send(handler, encoding.GetBytes("Clave incorrecta! Vuelva a introducir la clave.<EOF1>"));
                                Console.WriteLine("La clave envida por el MODULO es incorrecta.");
                                break;
                            }
                            //Obtenemos la clave, la temperatura real, y por ultimo obtenemos el id
                            Modulo5Password = ReceivedPass;
                            Modulo5Treal = content.Substring(content.IndexOf("<EOF2>") + 6, content.IndexOf("<EOF3>") - (content.IndexOf("<EOF2>") + 6));
                            Modulo5Horas = content.Substring(content.IndexOf("<EOF4>") + 6, content.IndexOf("<EOF5>") - (content.IndexOf("<EOF4>") + 6));
                            Modulo5Minutos = content.Substring(content.IndexOf("<EOF5>") + 6, content.IndexOf("<EOF6>") - (content.IndexOf("<EOF5>") + 6));
                            //obtenemos la estado de referencia del USUARIO
                            ReceivedSetTconsig = content.Substring(content.IndexOf("<EOF3>") + 6, content.IndexOf("<EOF4>") - (content.IndexOf("<EOF3>") + 6));
                            if (Modulo5SetHorasAux != Modulo5SetHoras)
                            {
                                Modulo5Horas = Modulo5SetHoras;
                                Modulo5SetHorasAux = Modulo5SetHoras;
                            }
                            if (Modulo5SetMinutosAux != Modulo5SetMinutos)
                            {
                                Modulo5Minutos = Modulo5SetMinutos;
                                Modulo5SetMinutosAux = Modulo5SetMinutos;
                            }
                            if (Modulo5TconsigAux != Modulo5SetTconsig)
                            {
                                //si la referencia del module es diferente a la del USUARIO, lo asignamos
                                ReceivedSetTconsig = Modulo5SetTconsig;
                                Modulo5TconsigAux = Modulo5SetTconsig;
                            }
                            else
                            {
                                Modulo5SetTconsig = ReceivedSetTconsig;
                                Modulo5TconsigAux = Modulo5SetTconsig;
                            }
                            //revisamos la extracción del tamaño de la foto en bytes
                            InitialEOF6 = bytesRead.Length - 6;
                            FinalEOF6 = content.IndexOf("<EOF6>") + 6;
                            //extraemos un arreglo de bytes correspondiente al buffer que recibimos que corresponde a la foto
                            Buffer.BlockCopy(bytesRead, FinalEOF6, Modulo5Foto, 0, InitialEOF6 - FinalEOF6);
                            Modulo5LengthFoto = InitialEOF6 - FinalEOF6;
                            Console.WriteLine("Tamaño de foto: " + Convert.ToString(Modulo5LengthFoto) + " bytes");

                            Console.WriteLine("El numero de ID recibido del MODULO es '" + ReciveIDModulo + "'\nEl password recibido del MODULO es: ********\nLa temperatura real recibida del MODULO es: " + Modulo5Treal);

                            Buffer.BlockCopy(Encoding.UTF8.GetBytes(ReceivedSetTconsig + "$" + Modulo5Horas + "%" + Modulo5Minutos + "&"), 0, DataToSend, 0, Encoding.UTF8.GetBytes(ReceivedSetTconsig + "$" + Modulo5Horas + "%" + Modulo5Minutos + "&").Length);
                            byte[] BytesToSend50 = new byte[Encoding.UTF8.GetBytes(ReceivedSetTconsig + "$" + Modulo5Horas + "%" + Modulo5Minutos + "&").Length];
                            Buffer.BlockCopy(DataToSend, 0, BytesToSend50, 0, BytesToSend50.Length);
                            Send(handler, BytesToSend50);
                            break;
                        // Unknown module ID: the connection is closed with no reply, and no stored
                        // field changes.
                        default:
                            //ID desconocido: cerramos la conexion con el cliente
                            handler.Close();
                            break;
                    }
                    
                }
                else
                {
                    // si llegamos a este punto es porque no hemos recibido todos los datos,
                    // por lo tanto no hemos leido la palabra termino "<EOF7>" and "<EOF5>"
                    // lo que significa que necesitamos continuar leyendo del buffer
                    handler.BeginReceive(state.buffer, 0, 65000, 0,
                        new AsyncCallback(ReadCallback), state);
                }

            }
            else
            {
                // el cliente cerro la conexion sin completar el mensaje
                handler.Close();
            }
        }
        catch (Exception e2)
        {
            // The exception is logged and the connection closed without a reply. Any module fields
            // assigned before the exception keep their new values, and the lock has already been
            // released when the exception left its block.
            Console.WriteLine(e2.ToString());
            // el mensaje no se pudo procesar: cerramos la conexion con el cliente
            handler.Close();
        }
    }

    /// <summary>
    /// Starts the asynchronous send and returns at once, so the caller still holds the lock for
    /// only a short time. The socket is passed as state so SendCallback can complete the send and
    /// then close it.
    /// </summary>
    private static void Send(Socket handler, byte[] data)
    {
        // Comenzar el envio de los datos de manera asincrona al cliente
        handler.BeginSend(data, 0, data.Length, 0,
            new AsyncCallback(SendCallback), handler);
    }

    /// <summary>
    /// Completes a reply by logging the byte count, then shutting down both directions and closing.
    /// Every connection therefore carries one request and one reply.
    /// </summary>
    private static void SendCallback(IAsyncResult ar)
    {
        try
        {
            // obtenemos la maquina de estado del handler socket
            // desde el objeto asincrono
            Socket handler = (Socket)ar.AsyncState;

            // Terminamos la operacion del envio de datos
            int bytesSent = handler.EndSend(ar);
            Console.WriteLine("Enviados {0} bytes al cliente.", bytesSent);

            handler.Shutdown(SocketShutdown.Both);
            handler.Close();
            Console.WriteLine("Se ha cerrado la conexion con el cliente.");

        }
        catch (Exception e3)
        {
            Console.WriteLine(e3.ToString());
        }
    }

    /// <summary>
    /// Entry point. The loop in StartListening never exits on its own, so StartListening returns
    /// only after its catch path has run and the console read has finished, and only then is 0
    /// returned.
    /// </summary>
    public static int Main(String[] args)
    {
        StartListening();
        return 0;
    }
}
