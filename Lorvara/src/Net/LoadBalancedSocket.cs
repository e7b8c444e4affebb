/*
 * Spreads socket work over a fixed set of TCP connection slots that connect lazily. Each call
 * picks a slot by its Num count and raises that count. It then locks the slot so only one caller
 * uses its socket at a time, connects the socket if needed and runs the caller's delegate. If
 * anything throws, the socket is disposed so the next call on that slot starts with a fresh one,
 * and Num is lowered in every case.
 */
using System;
using System.Net.Sockets;
using System.Threading;

namespace Lorvara.Net
{
    public class LoadBalancedSocket
    {
        /// <summary>
        /// One state per instance. Each holds its own socket, the connection settings and a count
        /// of callers that are using the slot or waiting for it.
        /// </summary>
        private BalanceState[] mStates;

        public LoadBalancedSocket(int numInstances, string hostname, int port)
            : this(numInstances, hostname, port, null)
        { }
        public LoadBalancedSocket(int numInstances, string hostname, int port, Action<Socket> init)
        {
            mStates = numInstances.Create(x => new BalanceState(hostname, port, init));
        }

        public void Do(Action<Socket> action)
        {
            var tsk = mStates.MinOrDefault(x => x.Num);
            // The count goes up before the lock is taken, so it includes callers still waiting.
            // Picking a slot and raising its count are not one atomic step, so two callers may
            // land on the same slot, and the lock below then runs them one after the other.
            Interlocked.Increment(ref tsk.Num);
            try
            {
                lock (tsk)
                {
                    try
                    {
                        tsk.ValidateSocket();
                        action(tsk.Socket);
                    }
                    catch
                    {
                        // Any failure, whether in connecting or in the action, disposes the socket
                        // and nulls it so ValidateSocket builds a new one next time; the exception
                        // is then rethrown unchanged.
                        tsk.Free();
                        throw;
                    }
                }
            }
            finally
            {
                // Runs on success and on failure, so the count only reflects callers that are
                // still inside Do.
                Interlocked.Decrement(ref tsk.Num);
            }
        }

        /// <summary>
        /// Works the same as the Action overload but passes the function's result back from inside
        /// the lock.
        /// </summary>
        public T Do<T>(Func<Socket, T> func)
        {
            var tsk = mStates.MinOrDefault(x => x.Num);
            Interlocked.Increment(ref tsk.Num);
            try
            {
                lock (tsk)
                {
                    try
                    {
                        tsk.ValidateSocket();
                        return func(tsk.Socket);
                    }
                    catch
                    {
                        tsk.Free();
                        throw;
                    }
                }
            }
            finally
            {
                Interlocked.Decrement(ref tsk.Num);
            }
        }

        class BalanceState
        {
            public Socket Socket;
            public Int32 Num;

            private Action<Socket> mInit;
            private String mHostname;
            private Int32 mPort;

            public BalanceState(String host, Int32 port, Action<Socket> init)
            {
                mHostname = host;
                mPort = port;

                mInit = init;
            }
            public void ValidateSocket()
            {
                if (Socket == null)
                {
                    Socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    // Values are milliseconds: 3 * 1000 gives a 3-second limit on each blocking
                    // receive and send.
                    Socket.ReceiveTimeout = 3 * 1000;
                    Socket.SendTimeout = 3 * 1000;
                }
                // After each successful connect, the optional init callback runs again on the
                // socket before the action sees it.
                if (!Socket.Connected)
                {
                    Socket.Connect(mHostname, mPort);
                    if (mInit != null)
                    {
                        mInit(Socket);
                    }
                }
            }
            public void Free()
            {
                if (Socket != null)
                {
                    Socket.Dispose();
                    Socket = null;
                }
            }
        }
    }
}
