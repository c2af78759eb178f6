// Stand-in for the application server: listens on 127.0.0.1 and speaks the .NET Message Framing
// protocol of a NetTcpBinding channel without security. Each connection is one session with a
// Service of its own; each request goes by its Action to the IKNmIprerWCF method that names it.
namespace AppServer
{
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
    using KNmIprerBD.ServiceReference;

    public class Server : IDisposable
    {
        const string Namespace = "http://kactus";
        readonly TcpListener listener;
        readonly List<TcpClient> connections = new List<TcpClient>();
        readonly MessageEncoderFactory encoders = new BinaryMessageEncodingBindingElement().CreateMessageEncoderFactory();
        readonly BufferManager buffers = BufferManager.CreateBufferManager(0, int.MaxValue);

        /// <summary>
        /// Records and parameters by provider name, kept for as long as the server runs; locked
        /// on the server.
        /// </summary>
        internal readonly Dictionary<string, List<object>> Records = new Dictionary<string, List<object>>();
        internal readonly Dictionary<string, object> Params = new Dictionary<string, object>();

        public int Port { get; private set; }

        /// <summary>
        /// Time each reply waits after its call has run, so that a client can time out on a call
        /// the server has already carried out.
        /// </summary>
        public TimeSpan Delay { get; set; }

        /// <summary>
        /// Starts listening at once; port 0 takes a free port, which Port then gives.
        /// </summary>
        public Server(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Task.Run(Accept);
        }

        async Task Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient client = await listener.AcceptTcpClientAsync();
                    client.NoDelay = true;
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
            MessageEncoder encoder = encoders.CreateSessionEncoder();
            Service service = new Service(this);
            try
            {
                BinaryReader reader = new BinaryReader(client.GetStream());
                BinaryWriter writer = new BinaryWriter(client.GetStream());
                while (true)
                {
                    switch (reader.ReadByte())
                    {
                        case 0x00: reader.ReadBytes(2); break;                           // Version
                        case 0x01: case 0x03: reader.ReadByte(); break;                  // Mode, KnownEncoding
                        case 0x02: reader.ReadBytes(reader.Read7BitEncodedInt()); break; // Via
                        case 0x0C: writer.Write((byte)0x0B); break;                      // PreambleEnd: PreambleAck
                        case 0x06:                                                       // SizedEnvelope
                            byte[] request = reader.ReadBytes(reader.Read7BitEncodedInt());
                            Message reply = Dispatch(service, encoder.ReadMessage(new ArraySegment<byte>(request), buffers));
                            Thread.Sleep(Delay);
                            ArraySegment<byte> bytes = encoder.WriteMessage(reply, int.MaxValue, buffers);
                            writer.Write((byte)0x06);
                            writer.Write7BitEncodedInt(bytes.Count);
                            writer.Write(bytes.Array, bytes.Offset, bytes.Count);
                            break;
                        case 0x07: writer.Write((byte)0x07); return;                     // End
                        default: return;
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

        static Message Dispatch(Service service, Message request)
        {
            MethodInfo method = typeof(IKNmIprerWCF).GetMethods()
                .First(m => m.GetCustomAttribute<OperationContractAttribute>().Action == request.Headers.Action);
            object[] values = new object[method.GetParameters().Length];
            XmlDictionaryReader body = request.GetReaderAtBodyContents();
            body.ReadStartElement(method.Name, Namespace);
            foreach (ParameterInfo p in method.GetParameters().Where(p => !p.IsOut))
                values[p.Position] = Serializer(p.ParameterType, p.Name).ReadObject(body);

            Message reply;
            try
            {
                object result = method.Invoke(service, values);
                reply = Message.CreateMessage(request.Version, method.GetCustomAttribute<OperationContractAttribute>().ReplyAction,
                                              new Reply(method, result, values));
            }
            catch (TargetInvocationException e) when (e.InnerException is FaultException)
            {
                FaultException fault = (FaultException)e.InnerException;
                reply = Message.CreateMessage(request.Version, fault.Code, fault.Message, "http://www.w3.org/2005/08/addressing/soap/fault");
            }
            reply.Headers.RelatesTo = request.Headers.MessageId;
            return reply;
        }

        static DataContractSerializer Serializer(Type type, string name)
        {
            return new DataContractSerializer(type.IsByRef ? type.GetElementType() : type, name, Namespace, new[] { typeof(object[]) });
        }

        /// <summary>
        /// Body of a reply: &lt;MethodResponse&gt; holding &lt;MethodResult&gt; (unless void), then
        /// each ref and out parameter in order.
        /// </summary>
        class Reply : BodyWriter
        {
            readonly MethodInfo method;
            readonly object result;
            readonly object[] values;

            public Reply(MethodInfo method, object result, object[] values) : base(true)
            {
                this.method = method;
                this.result = result;
                this.values = values;
            }

            protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
            {
                writer.WriteStartElement(method.Name + "Response", Namespace);
                if (method.ReturnType != typeof(void))
                    Serializer(method.ReturnType, method.Name + "Result").WriteObject(writer, result);
                foreach (ParameterInfo p in method.GetParameters().Where(p => p.ParameterType.IsByRef))
                    Serializer(p.ParameterType, p.Name).WriteObject(writer, values[p.Position]);
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Stops listening and closes every open connection, as a server restart does.
        /// </summary>
        public void Dispose()
        {
            listener.Stop();
            lock (connections)
                foreach (TcpClient client in connections)
                {
                    client.LingerState = new LingerOption(true, 0);
                    client.Close();
                }
        }
    }
}
