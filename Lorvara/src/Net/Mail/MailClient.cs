/*
 * Serves as the base for line-based mail protocol clients over one IPv4 TCP socket. Each concrete
 * Connect overload opens the socket with send and receive timeouts, wraps it in an InterBuffer
 * over a NetworkStream, and then calls the subclass's ConnectAccept. If any step fails, Disconnect
 * tears everything down and the exception is rethrown. Commands go out as ASCII lines ending in CR
 * LF, and ReceiveAnswer reads one line back. Disconnect is also reached from Dispose and the
 * finalizer, and it releases the buffer before the socket under the same lock that Connect takes.
 */
using System;
using System.Net;
using System.IO;
using System.Text;
using System.Net.Sockets;

using Lorvara.IO;

namespace Lorvara.Net.Mail
{
    public abstract class MailClient : IDisposable
    {
        /// <summary>
        /// Null before the first Connect and again after Disconnect, which Connected relies on.
        /// </summary>
        private Socket mSocket;
        /// <summary>
        /// Set by Command but not by WriteCommand, so it holds the last command sent through
        /// Command.
        /// </summary>
        protected string mCommand;
        protected InterBuffer mBuffer;

        public bool Connected
        {
            get
            {
                return mSocket != null && mSocket.Connected == true;
            }
        }

        #pragma warning disable CS8625
        ~MailClient()
        {
            Dispose(false);
        }
        
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Both Dispose() and the finalizer end up here, and both paths simply disconnect.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            this.Disconnect();
        }
        #pragma warning restore CS8625

        public virtual void Connect(string pHostname, int pPort)
        {
            // Socket timeouts are in milliseconds, so the default wait is 30 seconds for each send
            // or receive.
            this.Connect(pHostname, pPort, 30000);
        }

        public virtual void Connect(string pHostname, int pPort, int pWait)
        {
            lock(this)
            {
                // An existing live connection is kept as is, even if a different host or port is
                // requested now.
                if (mSocket != null && mSocket.Connected == true)
                {
                    return;
                }

                mSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                mSocket.ReceiveTimeout = pWait;
                mSocket.SendTimeout = pWait;

                try
                {
                    // Inside the try, so a refused connection disposes the new socket.
                    mSocket.Connect(pHostname, pPort);
                    // The stream does not own the socket (false), which is why Disconnect disposes
                    // the socket separately.
                    mBuffer = new InterBuffer(new NetworkStream(mSocket, false), true);
                    
                    this.ConnectAccept(pHostname);
                }
                catch (Exception)
                {
                    // Both fields are reset to null, so a later Connect starts from a fresh
                    // socket.
                    this.Disconnect();
                    throw;
                }
            }
        }

        public virtual void Connect(IPAddress pIPAddress, int pPort)
        {
            this.Connect(pIPAddress, pPort, 30000);
        }

        public virtual void Connect(IPAddress pIPAddress, int pPort, int pWait)
        {
            lock(this)
            {
                if (mSocket != null && mSocket.Connected == true)
                {
                    return;
                }

                mSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                mSocket.ReceiveTimeout = pWait;
                mSocket.SendTimeout = pWait;

                try
                {
                    // Inside the try, so a refused connection disposes the new socket.
                    mSocket.Connect(pIPAddress, pPort);
                    mBuffer = new InterBuffer(new NetworkStream(mSocket, false), true);
                    
#pragma warning disable CS8625
                    // The null argument tells ConnectAccept that no hostname was given.
                    ConnectAccept(null);
#pragma warning restore CS8625
                }
                catch (Exception)
                {
                    this.Disconnect();
                    throw;
                }
            }
        }

        public abstract void Connect(string pHostname);
        public abstract void Connect(IPAddress pIPAddress);

        public virtual void Disconnect()
        {
            // This is the same lock that Connect holds, so teardown cannot interleave with a
            // connection being set up.
            lock(this)
            {
                if (mBuffer != null)
                {
                    mBuffer.Dispose();
                    mBuffer = null;
                }
                if (mSocket != null)
                {
                    mSocket.Dispose();
                    mSocket = null;
                }
            }
        }

        /// <summary>
        /// Will be called after a connection is made to the mail server. 
        /// The parameter pHostname will be null when no hostname was used (but an IPAddress directly). 
        /// Use this handler to for example check whether the connection accepted and replied with a positive code.
        /// </summary>
        protected abstract void ConnectAccept(string pHostname);

        protected virtual string ReceiveAnswer()
        {
            // A reply is one line ending in bytes 13 and 10 (CR LF), decoded as ASCII.
            mBuffer.GotoBeyond(new byte[] { 13, 10 });
            return mBuffer.GetString(Encoding.ASCII, true);
        }

        public abstract void Authenticate(string pUsername, string pPassword);

        protected virtual void Command(string command)
        {
            // The command is recorded before the write, so mCommand is set even if the write
            // throws.
            mCommand = command;

            WriteCommand(command);
        }

        protected void WriteCommand(string command)
        {
            mBuffer.WriteASCII(command);
            mBuffer.WriteBytes(new byte[] { 13, 10 });
            // Flushing pushes the whole line to the server before any ReceiveAnswer waits for its
            // reply.
            mBuffer.Flush();
        }

        /// <summary>
        /// Retrieves the e-mail with sequence number pSequenceNum, as numbered by the server, and writes it to pTarget.
        /// </summary>
        public abstract void GetMessage(int pSequenceNum, Stream pTarget);
        
        public abstract int GetMessageCount();
    }
}
