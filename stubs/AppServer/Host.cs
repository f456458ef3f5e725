// Stand-in for the application server behind IKNmRcNSwWCF, which can't be had here. It is no WCF
// server: it serves the contract on 127.0.0.1 with the net.tcp framing and the binary encoding that
// the .NET WCF client speaks with NetTcpBinding(SecurityMode.None), one session per connection.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using KNmRcNSwBD.ServiceReference;

namespace AppServer
{
    public class Host
    {
        const string Ns = "http://kactus";

        readonly int port;
        readonly string user;
        readonly string password;
        // The providers live as long as the stand-in, across Stop and Start.
        readonly Dictionary<string, Provider> providers = new Dictionary<string, Provider>();
        readonly List<TcpClient> connections = new List<TcpClient>();
        TcpListener listener;

        public Host(int port, string user, string password)
        {
            this.port = port;
            this.user = user;
            this.password = password;
        }

        /// <summary>How long each reply waits once its request has been served, as on a slow server.</summary>
        public TimeSpan ReplyDelay { get; set; }

        public void Start()
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            _ = Accept(listener);
        }

        /// <summary>
        /// Closes the listener and every open connection, as a server going down does.
        /// </summary>
        public void Stop()
        {
            listener.Stop();
            lock (connections)
            {
                connections.ForEach(c => c.Close());
                connections.Clear();
            }
        }

        async Task Accept(TcpListener listening)
        {
            try
            {
                while (true)
                {
                    TcpClient client = await listening.AcceptTcpClientAsync();
                    lock (connections)
                        connections.Add(client);
                    _ = Task.Run(() => Serve(client));
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        void Serve(TcpClient client)
        {
            var service = new Service(providers, user, password);
            MessageEncoder encoder = new BinaryMessageEncodingBindingElement().CreateMessageEncoderFactory().CreateSessionEncoder();
            BufferManager buffers = BufferManager.CreateBufferManager(0, int.MaxValue);
            try
            {
                NetworkStream stream = client.GetStream();
                while (true)
                {
                    int record = stream.ReadByte();
                    if (record == 0x00)          // version
                        Read(stream, 2);
                    else if (record == 0x01 || record == 0x03)  // mode, known encoding
                        Read(stream, 1);
                    else if (record == 0x02)     // via
                        Read(stream, ReadSize(stream));
                    else if (record == 0x0C)     // preamble end
                        stream.WriteByte(0x0B);
                    else if (record == 0x06)     // sized envelope
                    {
                        Message request = encoder.ReadMessage(new ArraySegment<byte>(Read(stream, ReadSize(stream))), buffers);
                        ArraySegment<byte> reply = encoder.WriteMessage(Dispatch(service, request), int.MaxValue, buffers);
                        Thread.Sleep(ReplyDelay);
                        stream.WriteByte(0x06);
                        WriteSize(stream, reply.Count);
                        stream.Write(reply.Array, reply.Offset, reply.Count);
                    }
                    else
                    {
                        if (record == 0x07)      // end
                            stream.WriteByte(0x07);
                        break;
                    }
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            finally
            {
                lock (connections)
                    connections.Remove(client);
                client.Close();
            }
        }

        /// <summary>
        /// Calls the contract's operation whose Action the request names, with the parameters read
        /// from its body, and answers its result, out and ref parameters, or a fault.
        /// </summary>
        static Message Dispatch(Service service, Message request)
        {
            Message reply;
            try
            {
                MethodInfo method = typeof(IKNmRcNSwWCF).GetMethods()
                    .First(m => m.GetCustomAttribute<OperationContractAttribute>().Action == request.Headers.Action);
                ParameterInfo[] parameters = method.GetParameters();
                var args = new object[parameters.Length];
                using (XmlDictionaryReader reader = request.GetReaderAtBodyContents())
                {
                    reader.ReadStartElement(method.Name, Ns);
                    foreach (ParameterInfo p in parameters.Where(p => !p.IsOut))
                        args[p.Position] = Serializer(p.ParameterType, p.Name).ReadObject(reader);
                }
                if (!service.Open && method.Name != nameof(IKNmRcNSwWCF.ProgramLogin))
                    throw new InvalidOperationException("La sesión no ha sido iniciada: ingrese primero con ProgramLogin");
                object result = method.Invoke(service, args);
                reply = Message.CreateMessage(request.Version,
                    method.GetCustomAttribute<OperationContractAttribute>().ReplyAction, new ReplyBody(method, result, args));
            }
            catch (Exception ex)
            {
                string text = ex is TargetInvocationException ? ex.InnerException.Message : ex.Message;
                reply = Message.CreateMessage(request.Version, new FaultCode("Sender"), text, "http://www.w3.org/2005/08/addressing/soap/fault");
            }
            reply.Headers.RelatesTo = request.Headers.MessageId;
            return reply;
        }

        static DataContractSerializer Serializer(Type type, string name)
        {
            return new DataContractSerializer(type.IsByRef ? type.GetElementType() : type, name, Ns, new[] { typeof(object[]) });
        }

        /// <summary>
        /// {Method}Response holding {Method}Result, when the method returns a value, then each out
        /// and ref parameter in order.
        /// </summary>
        class ReplyBody : BodyWriter
        {
            readonly MethodInfo method;
            readonly object result;
            readonly object[] args;

            public ReplyBody(MethodInfo method, object result, object[] args) : base(true)
            {
                this.method = method;
                this.result = result;
                this.args = args;
            }

            protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
            {
                writer.WriteStartElement(method.Name + "Response", Ns);
                if (method.ReturnType != typeof(void))
                    Serializer(method.ReturnType, method.Name + "Result").WriteObject(writer, result);
                foreach (ParameterInfo p in method.GetParameters().Where(p => p.ParameterType.IsByRef))
                    Serializer(p.ParameterType, p.Name).WriteObject(writer, args[p.Position]);
                writer.WriteEndElement();
            }
        }

        static int ReadSize(Stream stream)
        {
            int size = 0;
            for (int shift = 0; ; shift += 7)
            {
                int b = stream.ReadByte();
                if (b < 0)
                    throw new EndOfStreamException();
                size |= (b & 0x7F) << shift;
                if (b < 0x80)
                    return size;
            }
        }

        static void WriteSize(Stream stream, int size)
        {
            for (; size >= 0x80; size >>= 7)
                stream.WriteByte((byte)(size | 0x80));
            stream.WriteByte((byte)size);
        }

        static byte[] Read(Stream stream, int count)
        {
            var bytes = new byte[count];
            stream.ReadExactly(bytes);
            return bytes;
        }
    }
}
