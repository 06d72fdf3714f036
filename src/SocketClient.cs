/*
 * Keeps one TCP connection to a game server and exchanges carriage-return-terminated text lines
 * with it. Connect opens the socket, sends a version line and starts a chain of asynchronous
 * receives; each callback appends decoded bytes to a shared buffer and re-arms the next receive.
 * Callers then pull whole lines with getTelvirioCommand. The socket, the connection state and the
 * receive buffer are static, so every instance shares them. On failure, the class returns the game
 * to its main screen, and some failure paths also show an alert.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace JalsaTor
{
    class SocketClient
    {

        /// <summary>
        /// ERROR has the same value, -1, as DISCONNECTED, so any comparison with one also matches
        /// the other.
        /// </summary>
        public enum States
        {
            NOT_CONNECTED = 0,
            CONNECTED = 2,
            DISCONNECTED = -1,
            CONNECTING = 1,
            CLOSING = 4,
            ERROR = -1,
            CONNECTION_ERROR = -3
        }
        public bool neededclosing = false;
        public bool doingclose = false;
        /// <summary>
        /// Static and shared with receiveCallback, which re-arms the next receive on this socket
        /// rather than on the one held in its StateObject.
        /// </summary>
        public static Socket clientSocket = null;
        public static States state = States.NOT_CONNECTED;
        private object sendlock = new object();
        public static object readlock = new object();
        private int receiveBufferSize = 65536;
        public DateTime starttime;
        /// <summary>
        /// Holds decoded text that has not yet been returned as a line. It is guarded by readlock,
        /// because receive callbacks append to it while the game reads from it.
        /// </summary>
        private static string receivedText = "";
        private StateObject stateObject;


        public bool Connected()
        {
            return state == States.CONNECTED;
        }

        public static void addReceivedText(string text)
        {
            lock (readlock)
            {
                receivedText += text;
            }
        }

        public async Task Connect(String hostName, int portNumber)
        {
            // Proceeds only from NOT_CONNECTED, DISCONNECTED (and so ERROR) or CONNECTION_ERROR. A
            // call made while CONNECTING, CONNECTED or CLOSING returns without doing anything.
            if (state != States.DISCONNECTED && state != States.NOT_CONNECTED && state != States.CONNECTION_ERROR)
            {
                return; //older connection is still open and if it does not work (no reply), do not make another one
            } 
            try
            {
                // An IPv6 socket with DualMode set can also reach IPv4 addresses, so the first DNS
                // result works whatever its family.
                clientSocket = new Socket(AddressFamily.InterNetworkV6, SocketType.Stream, ProtocolType.Tcp);
                clientSocket.DualMode = true;
                IPEndPoint ep = new IPEndPoint(Dns.GetHostEntry(hostName).AddressList[0], portNumber);
                state = States.CONNECTING;
                try
                {
                    // A blocking connect: the awaiting caller does not get control back until it
                    // succeeds or throws.
                    clientSocket.Connect(ep);
                }
                catch (Exception exc)
                {
                    Console.Write(exc.StackTrace);
                    clientSocket.Dispose();
                    // The alert and the CONNECTION_ERROR state are skipped while the app is
                    // starting or the user is closing.
                    if (App.Game1.getGameState() != GamePage.GAMESTATE_APPSTARTED && App.Game1.getGameState() != GamePage.GAMESTATE_USERCLOSING)
                    {
                        state = States.CONNECTION_ERROR;
                        App._App.ShowAlert("No connection to Talaria! Please try again little later!");
                        App.Game1.toMainScreen(true);
                    }
                    return;
                }
                state = States.CONNECTED;
                stateObject = new StateObject(receiveBufferSize, clientSocket);

                // The version line is sent before the first receive is posted, and Send accepts it
                // because state is already CONNECTED.
                Send("ve  6client " + GamePage.CLIENTVERSION);

                clientSocket.BeginReceive(stateObject.sBuffer, 0, stateObject.sBuffer.Length, 0,
                    new AsyncCallback(receiveCallback), stateObject);

                state = States.CONNECTED;
                starttime = DateTime.UtcNow;
            }
            catch (Exception exc)
            {
                // Reached by failures outside the connect call itself, such as DNS lookup or
                // BeginReceive.
                Console.Write(exc.StackTrace);
                App.Game1.toMainScreen(false);
                clientSocket.Dispose();
                clientSocket = null;
                state = States.CONNECTION_ERROR;
            }
        }

        public async Task Send(String data)
        {
            // Data is dropped silently unless the state is CONNECTED.
            if (state == States.CONNECTED)
            {
                lock (sendlock)
                {
                    // Each message ends with "\r", which is the same delimiter getTelvirioCommand
                    // splits on.
                    byte[] bytesOut = System.Text.Encoding.GetEncoding("iso-8859-1").GetBytes(data + "\r");

                    try
                    {
                        clientSocket.BeginSend(bytesOut, 0, bytesOut.Length, 0, new AsyncCallback(SendCallback), clientSocket);
                    }
                    catch(Exception exc)
                    {
                        Console.Write(exc.StackTrace);
                        state = States.DISCONNECTED;
                        App.Game1.toMainScreen(false);
                    }
                }
            }
        }

        private static void SendCallback(IAsyncResult ar)
        {
            try
            {
                // Retrieve the socket from the state object. 
                Socket client = (Socket)ar.AsyncState;
                // Complete sending the data to the remote device.
                client.EndSend(ar);
            }
            catch (Exception e)
            {
                Console.Write("SendCallback Exception");
                Console.WriteLine(e.ToString());
            }
        }

        public static void receiveCallback( IAsyncResult asyncReceive ) 
        {
            try
            {
                StateObject so = (StateObject)asyncReceive.AsyncState;
                int read = so.sSocket.EndReceive(asyncReceive);
                // A zero-byte read means the peer closed the connection. The message contains
                // "closed" at index 11, so the catch below treats it as a lost connection.
                if (read == 0) throw new Exception("connection closed by the server");
                addReceivedText(System.Text.Encoding.GetEncoding("iso-8859-1").GetString(so.sBuffer, 0, read));
                // Posting the next receive keeps the loop alive. Any exception skips this step,
                // which ends receiving.
                clientSocket.BeginReceive(so.sBuffer, 0, so.sBuffer.Length, 0, new AsyncCallback(receiveCallback), so);
            }
            catch ( Exception anyE ) 
            {
                Console.Write("receiveCallback Exception");
                Console.WriteLine(anyE.ToString());

                // IndexOf must be greater than 0, so a keyword found at the very start of the
                // message does not count.
                if(anyE.Message.ToLower().IndexOf("closed")>0 || anyE.Message.ToLower().IndexOf("failed")>0 || anyE.Message.ToLower().IndexOf("aborted")>0)
                {
                    state = States.DISCONNECTED;
                    if (!App.Game1.getDied() && App.Game1.getGameState() != GamePage.GAMESTATE_USERCLOSING && App.Game1.getGameState() != GamePage.GAMESTATE_APPSTARTED)
                    {
                        App._App.ShowAlert("Your connection to Talaria was lost! Please connect again. ");
                        App.Game1.toMainScreen(false);
                    }
                }
                else
                {
                    state = States.DISCONNECTED;
                } 
            }
        }



        class StateObject
        {
            internal byte[] sBuffer;
            internal Socket sSocket;

            internal StateObject(int size, Socket sock)
            {
                sBuffer = new byte[size];
                sSocket = sock;
            }
        }


        /// <summary>
        /// Returns the text before the first "\r" and removes that text and the "\r" from the
        /// buffer. For example, "ab\rcd" returns "ab" and leaves "cd". If there is no complete line
        /// yet, it returns "" and leaves the buffer unchanged.
        /// </summary>
        public string getTelvirioCommand()
        {
            string text = "";
            lock (readlock)
            {
                if (receivedText.Length > 0)
                {
                    int gt = receivedText.IndexOf("\r");
                    if (gt >= 0)
                    {
                        try
                        {
                            text = receivedText.Substring(0,gt);
                            receivedText = receivedText.Substring(gt+1);
                        }
                        catch(Exception exc)
                        {
                            Console.Write(exc);
                            receivedText = "";
                        }
                    }
                }
            }
            return text;
        }

        /// <summary>
        /// Disposes the shared socket but leaves the field set, then allows a later Connect by
        /// setting NOT_CONNECTED.
        /// </summary>
        public void Close()
        {
            state = States.CLOSING;
            if (clientSocket != null)
            {
                clientSocket.Dispose();
            }
            state = States.NOT_CONNECTED;
        }

    }


}
