// Stand-in for the application server, which can't be had here: a plain net.tcp listener on the
// loopback address that speaks just enough of the framing and of the binary message encoding to
// serve the contract IKNmTraopWCF through Service, one Service per connection, that is per session.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel.Channels;
using System.Threading;
using System.Xml;
using KNmTraopBD.ServiceReference;


namespace AppServer
{
    public static class Program
    {
        const string Ns = "http://kactus";
        const string Soap = "http://www.w3.org/2003/05/soap-envelope";

        /// <summary>
        /// dotnet run --project stubs/AppServer -- &lt;port&gt; [&lt;idle seconds&gt;]
        /// </summary>
        public static void Main(string[] args)
        {
            int port = Start(int.Parse(args[0]), args.Length > 1 ? int.Parse(args[1]) : 600);
            Console.WriteLine("AppServer listening on net.tcp://127.0.0.1:" + port);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Listens on the loopback address in the background (port 0 takes a free one) and returns
        /// the port. A session that sends nothing for idleSeconds is closed.
        /// </summary>
        public static int Start(int port, int idleSeconds)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    Socket socket = listener.AcceptSocket();
                    socket.ReceiveTimeout = idleSeconds * 1000;
                    socket.NoDelay = true;
                    new Thread(() => Serve(socket)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        static void Serve(Socket socket)
        {
            using (NetworkStream stream = new NetworkStream(socket, true))
            {
                try
                {
                    // Preamble: version, mode, via and encoding records up to the preamble end,
                    // which is acknowledged.
                    int record;
                    while ((record = stream.ReadByte()) != 0x0C)
                    {
                        switch (record)
                        {
                            case 0x00: Read(stream, 2); break;
                            case 0x01: case 0x03: Read(stream, 1); break;
                            case 0x02: Read(stream, ReadSize(stream)); break;
                            default: return;
                        }
                    }
                    stream.WriteByte(0x0B);

                    MessageEncoder encoder = new BinaryMessageEncodingBindingElement().CreateMessageEncoderFactory().CreateSessionEncoder();
                    BufferManager buffers = BufferManager.CreateBufferManager(0, int.MaxValue);
                    Service service = new Service();
                    // Sized envelopes until the end record.
                    while ((record = stream.ReadByte()) == 0x06)
                    {
                        Message request = encoder.ReadMessage(new ArraySegment<byte>(Read(stream, ReadSize(stream))), buffers);
                        ArraySegment<byte> reply = encoder.WriteMessage(Dispatch(service, request), int.MaxValue, buffers);
                        stream.WriteByte(0x06);
                        WriteSize(stream, reply.Count);
                        stream.Write(reply.Array, reply.Offset, reply.Count);
                    }
                    if (record == 0x07)
                    {
                        stream.WriteByte(0x07);
                    }
                }
                catch (Exception ex)
                {
                    // The idle limit, or a client that dropped its connection: only this session ends.
                    Console.WriteLine("Session closed: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Calls the method named by the request's Action and answers with its result, ref and out
        /// parameters, or with a SOAP fault that carries the exception's message.
        /// </summary>
        static Message Dispatch(Service service, Message request)
        {
            string action = request.Headers.Action;
            string name = action.Substring(action.LastIndexOf('/') + 1);
            Message reply;
            try
            {
                MethodInfo method = typeof(IKNmTraopWCF).GetMethod(name);
                ParameterInfo[] parameters = method.GetParameters();
                object[] args = new object[parameters.Length];
                XmlDictionaryReader body = request.GetReaderAtBodyContents();
                body.ReadStartElement(name, Ns);
                foreach (ParameterInfo p in parameters)
                {
                    if (!p.IsOut)
                    {
                        args[p.Position] = Serializer(p.ParameterType, p.Name).ReadObject(body);
                    }
                }
                if (name != "ProgramLogin" && service.User == null)
                {
                    throw new Exception("Debe iniciar sesión");
                }
                object result = method.Invoke(service, args);
                reply = Message.CreateMessage(request.Version, action + "Response", new Body(writer =>
                {
                    writer.WriteStartElement(name + "Response", Ns);
                    if (method.ReturnType != typeof(void))
                    {
                        Serializer(method.ReturnType, name + "Result").WriteObject(writer, result);
                    }
                    foreach (ParameterInfo p in parameters)
                    {
                        if (p.ParameterType.IsByRef)
                        {
                            Serializer(p.ParameterType, p.Name).WriteObject(writer, args[p.Position]);
                        }
                    }
                    writer.WriteEndElement();
                }));
            }
            catch (Exception ex)
            {
                string text = ex is TargetInvocationException ? ex.InnerException.Message : ex.Message;
                reply = Message.CreateMessage(request.Version, "http://www.w3.org/2005/08/addressing/soap/fault", new Body(writer =>
                {
                    writer.WriteStartElement("s", "Fault", Soap);
                    writer.WriteStartElement("s", "Code", Soap);
                    writer.WriteStartElement("s", "Value", Soap);
                    writer.WriteQualifiedName("Sender", Soap);
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement("s", "Reason", Soap);
                    writer.WriteStartElement("s", "Text", Soap);
                    writer.WriteAttributeString("xml", "lang", null, "es");
                    writer.WriteString(text);
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }));
            }
            reply.Headers.RelatesTo = request.Headers.MessageId;
            return reply;
        }

        static DataContractSerializer Serializer(Type type, string name)
        {
            return new DataContractSerializer(type.IsByRef ? type.GetElementType() : type, name, Ns, new[] { typeof(object[]) });
        }

        static byte[] Read(Stream stream, int count)
        {
            byte[] bytes = new byte[count];
            stream.ReadExactly(bytes);
            return bytes;
        }

        /// <summary>
        /// A size in the framing's 7-bit encoding: low bits first, the high bit set on all but the last byte.
        /// </summary>
        static int ReadSize(Stream stream)
        {
            int size = 0;
            for (int shift = 0; ; shift += 7)
            {
                int b = stream.ReadByte();
                if (b < 0)
                {
                    throw new EndOfStreamException();
                }
                size |= (b & 0x7F) << shift;
                if (b < 0x80)
                {
                    return size;
                }
            }
        }

        static void WriteSize(Stream stream, int size)
        {
            for (; size >= 0x80; size >>= 7)
            {
                stream.WriteByte((byte)(size | 0x80));
            }
            stream.WriteByte((byte)size);
        }

        /// <summary>
        /// A message body written by a callback.
        /// </summary>
        class Body : BodyWriter
        {
            readonly Action<XmlDictionaryWriter> write;

            public Body(Action<XmlDictionaryWriter> write) : base(true)
            {
                this.write = write;
            }

            protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
            {
                write(writer);
            }
        }
    }
}
