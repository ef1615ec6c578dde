// Stand-in: the Pipe library's client, over System.IO.Pipes. Messages are lines of UTF-8 text;
// the client pings the server once it is connected, and a "pong" line raises Pong.
using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;

namespace Pipe
{
    public delegate void PongEvent(object sender, EventArgs e);

    public delegate void FaultEvent(object sender, MessageEventArgs e);

    public delegate void MessageEvent(object sender, MessageEventArgs e);

    public class MessageEventArgs : EventArgs
    {
        public string Message { get; set; }
    }

    public class PipeClient
    {
        private const int ConnectTimeout = 30000;
        private readonly string pipeName;
        private readonly object writeLock = new object();
        private NamedPipeClientStream stream;
        private StreamWriter writer;
        private volatile bool closing;

        public PipeClient(string pipeName)
        {
            this.pipeName = pipeName;
        }

        public event PongEvent Pong;
        public event EventHandler Disconnect;
        public event MessageEvent MessageReceived;
        public event FaultEvent Fault;

        /// <summary>Connects again when the server goes away, until Close.</summary>
        public bool Reconnect { get; set; } = true;

        public bool Connected => stream != null && stream.IsConnected;

        /// <summary>Connects on a background thread, waiting for the server to come up.</summary>
        public void Open()
        {
            closing = false;
            new Thread(run) { IsBackground = true, Name = "PipeClient " + pipeName }.Start();
        }

        public void Close()
        {
            closing = true;
            stream?.Dispose();
        }

        public void SendMessage(string message)
        {
            lock (writeLock)
            {
                if (writer == null)
                {
                    throw new IOException("The pipe is not connected.");
                }
                writer.WriteLine(message);
            }
        }

        /// <summary>
        /// Connects and reads until the server goes away, then connects again while Reconnect
        /// holds.
        /// </summary>
        private void run()
        {
            bool reconnecting = false;
            do
            {
                try
                {
                    stream = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut);
                    stream.Connect(ConnectTimeout);
                    reconnecting = true;
                    writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true };
                    SendMessage("ping");
                    var reader = new StreamReader(stream, Encoding.UTF8);
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        if (line == "pong")
                        {
                            Pong?.Invoke(this, EventArgs.Empty);
                        }
                        else
                        {
                            MessageReceived?.Invoke(this, new MessageEventArgs { Message = line });
                        }
                    }
                }
                catch (Exception e)
                {
                    // Losing a server that was there (a reset, or a server that does not come
                    // back in time) is a disconnect; any other failure is a fault.
                    if (!closing && !(reconnecting && (e is TimeoutException || e is IOException)))
                    {
                        Fault?.Invoke(this, new MessageEventArgs { Message = e.Message });
                    }
                }
                lock (writeLock)
                {
                    writer = null;
                }
                stream?.Dispose();
                if (!closing)
                {
                    Disconnect?.Invoke(this, EventArgs.Empty);
                }
            }
            while (Reconnect && !closing);
        }
    }
}
