/*
 * Keeps one framed TCP connection to the context server on a background thread, using TLS when
 * usingSSL is set. CreateAndReceive runs that thread: MakeConnection connects with growing
 * back-off and sends the login token first. Each later pass reads into a buffer, cuts complete
 * messages into incomingQueue, sends at most one buffer from outgoingQueue and pings every ten
 * seconds. Send enqueues from any thread, while Update drains incomingQueue on the main thread and
 * dispatches each FlatBuffers ServerResponse by tag. After Pause, a paused thread closes the
 * socket and exits once 20 seconds pass, and UnPause restarts it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using FlatBuffers;
using Daldatec;
using u;

namespace u
{
public class SocketManager : SingleMonoBehaviour<SocketManager>
{
    static bool usingSSL = true;
    static string hostName = "server.example";
    
    const int readTimeout = 1000;
    
    
    private const long TicksPerSecond = 10000000;
    
    static long socketStartTime;
    

    static byte playerLoginMessagesRecieved = 0;

    private static readonly Queue<byte[]> incomingQueue = new Queue<byte[]>();
    private static readonly Queue<byte[]> outgoingQueue = new Queue<byte[]>();

    static TcpClient client;
    private static SslStream sslStream;
    // The read under way on sslStream. The TLS stream can hold decrypted data while the raw socket
    // shows nothing available, so the receive loop waits on this read, not on the socket.
    private static System.Threading.Tasks.Task<int> sslRead;
    private static NetworkStream networkStream;
    internal static bool connectionReady = false;

    static bool shutDownCalled = false;

    static bool isShutDown => shutDownCalled || StatisticsManager.isQuitting;

    /// <summary>
    /// failCount rises on each failed attempt up to maxFailCount and is reset by each complete
    /// message. Waits grow with its square: 3 gives 18 s when no address connects and 36 s after a
    /// loop error, while 8 gives 128 s and 256 s.
    /// </summary>
    static int failCount;
    
    const int maxFailCount = 8;
    
    static uint incrementingPingId = 0; // Increments for each global ping sent, can wrap
    
    static Thread receiveThread;

    /// <summary>
    /// Each call starts a new receive thread; UnPause only calls it when no receive thread is
    /// running, so no second thread runs over the same static socket.
    /// </summary>
    public static void Startup()
    {
        failCount = 0;
        shutDownCalled = false;
        pauseTimeout = long.MaxValue;
        var bt = new Thread(CreateAndReceive)
        {
            Name = "DaldatecSocketThread",
            IsBackground = true //so Unity doesn't wait for it to quit
        };
        receiveThread = bt;
        bt.Start();
    }

    const int receiveBufferSize = 32768;
    const int sendBufferSize = 32768;
    const int receiveTimeout = 30000;
    const int sendTimeout = 120000;
    const int socketAckDelay = 10; //The server waits for this time before acknowledging socket instructions
    const int pauseTimeoutDelay = 20;
    public static long pauseTimeout = 0;
    const AddressFamily addressFamilyToIgnore = AddressFamily.InterNetworkV6;
    
        
    static void ConnectSocket(string server, int port)
    {
        // Resolved addresses are tried in turn. The first that connects, and passes the TLS
        // handshake when usingSSL, ends the search; a failure is logged and the next address is
        // tried. If none succeeds, client ends null.
        var addresses = Dns.GetHostEntry(server).AddressList;
        
        foreach (var address in addresses)
         {
            if (address.AddressFamily == addressFamilyToIgnore)
                continue;

            try
            {
                // This repeats on the same address while Connect returns without the client being
                // connected; a thrown error goes to the outer catch instead.
                while (true)
                {
                    var remoteEP = new IPEndPoint(address, port);

                    // Create a TCP/IP  socket.  
                    client = new TcpClient(address.AddressFamily)
                    {
                        ReceiveBufferSize = receiveBufferSize,
                        ReceiveTimeout = receiveTimeout,
                        SendBufferSize = sendBufferSize,
                        SendTimeout = sendTimeout
                    };

                    client.Connect(remoteEP);
                    if (!client.Connected)
                    {
                        CloseAllInternal();
                        continue;
                    }
                    
                    networkStream = client.GetStream();

                    if (!usingSSL)
                        break;

                    try
                    {
                        sslStream = new SslStream( networkStream, false, ValidateServerCertificate, null,
                            EncryptionPolicy.RequireEncryption);
                        
                     
                        // The handshake checks the certificate for hostName through
                        // ValidateServerCertificate, accepting only one with no policy errors. On
                        // failure the socket is closed and the error rethrown, so the outer catch
                        // moves on.
                        sslStream.AuthenticateAsClient(hostName);   
                        break;
                    }
                    catch (Exception)
                    {
                        CloseAllInternal();
                        throw;
                    }
                }
            }
            catch (Exception e)
            {
                UGen.LogException(e);
                CloseAllInternal();
                continue;
            }

            break;
        }
    }

    private static void CloseAllInternal()
    {
        try
        {
            networkStream  = null;
            sslRead = null;
            if (sslStream != null)
            {
                // Each field is cleared before its object is disposed, and the catch clears them
                // too if a Dispose throws.
                var s = sslStream;
                sslStream = null;
                s.Dispose();
            }

            if (client != null)
            {
                var t = client;
                client = null;
                t.Dispose();
            }
        }
        catch (Exception e)
        {
            sslStream = null;
            client = null;
            networkStream = null;
            UGen.LogException(e);   
        }
    }

    static bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
    {   
        if (sslPolicyErrors == SslPolicyErrors.None)
            return true;
        
        Debug.LogError("Validate server cert error?:  " + sslPolicyErrors + " " + certificate + " " + sender);
        
        return false;
    }

    static void MakeConnection()
    {
        while (true)
        {
            if (isShutDown)
                return;
            
            try
            {
                CloseSocket();
                ConnectSocket(Server.socketHost, Server.contextPort);
        
                if (isShutDown)
                    return;
                if (client == null)
                {
                    failCount = Mathf.Min(maxFailCount, failCount + 1);
                    
                    Debug.Log("FAIL connect");
                    Thread.Sleep(failCount * failCount * 2000);
                    continue;
                }
        
                socketStartTime = DateTime.UtcNow.Ticks;
                try
                {
                    // HACK here - we want to authenticate with the server before starting connecting to the server
                    // Thus we create the socket and connect, but wait until login before sending the first message
                    while (LoginManager.tokenRaw == null)
                        Thread.Sleep(readTimeout);
                    // The token goes out as the first framed message, after polling every
                    // readTimeout (1 s) until login provides one.
                    SendBuffer(LoginManager.tokenRaw);
                }
                catch (AuthenticationException e)
                {
                    UGen.LogException(e);
                    // Can be another (internal) exception not only from validation function
                    if (e.InnerException != null)
                        UGen.LogException(e.InnerException);
                    // Prints to Unity\Editor.log, just for info
                    Debug.LogError("Authentication failed - closing the connection.");
                    // All streams can be disposed here as error with certificate can signal some MITM-attack
                    CloseSocket();
                    failCount = Mathf.Min(maxFailCount, failCount + 1);
                    Thread.Sleep(failCount*failCount*2000);
                    // Returning without setting connectionReady makes CreateAndReceive call
                    // MakeConnection again on its next pass.
                    return;
                }
            }
            catch (Exception e)
            {
                UGen.LogException(e);
                failCount = Mathf.Min(maxFailCount, failCount + 1);
                // Other errors back off linearly, failCount times 2 s, unlike the squared wait
                // when no address connects.
                Thread.Sleep(failCount*2000);
                continue;
            }

            break;
        }
        
        connectionReady = true;
    }

    public static void Pause()
    {
        // Sets a deadline 20 seconds ahead, in ticks, after which a paused thread closes the
        // socket. UnPause clears it.
        pauseTimeout = DateTime.UtcNow.Ticks + pauseTimeoutDelay * TimeSpan.TicksPerSecond;
    }

    public static void UnPause()
    {
        pauseTimeout = long.MaxValue;
        if (receiveThread == null || !receiveThread.IsAlive)
            Startup();
    }

    static void CreateAndReceive()
    {
        long nextPingTime = 0;
       
        
        // The buffer is eight times the socket receive buffer, 262144 bytes. currentBufferSize
        // counts the unparsed bytes at its start.
        var inBuf = new byte[receiveBufferSize * 8];
        var currentBufferSize = 0;
        
        while (true)
        {

            if (isShutDown)
            {
                break;
            }

            // While the app is paused the loop only sleeps, neither reading nor sending, until the
            // Pause deadline passes and the thread closes the socket and ends.
            if (StatisticsManager.isPaused)
            {
                Thread.Sleep(500);
                if (DateTime.UtcNow.Ticks > pauseTimeout)
                {
                    CloseSocket();
                    return;
                }

                continue;
            }

            if (!connectionReady)
            {
                MakeConnection();
                continue;
            }
                

            try
            {
                var sleepOnListEmpty = true;
                // One ReadAsync stays pending across passes and is polled with IsCompleted, so the
                // loop does not block on the TLS stream. Without TLS it reads only when the socket
                // reports available bytes.
                if (usingSSL && sslRead == null)
                    sslRead = sslStream.ReadAsync(inBuf, currentBufferSize, inBuf.Length - currentBufferSize);
                if (usingSSL ? sslRead.IsCompleted : client.Available > 0)
                {
                    if (currentBufferSize <= inBuf.Length)
                    {
                        try
                        {
                            // A faulted read throws from Result. It is logged and rethrown to the
                            // outer catch, which closes the socket.
                            int newRead = usingSSL
                                ? sslRead.Result
                                : networkStream.Read(inBuf, currentBufferSize, inBuf.Length - currentBufferSize);
                            sslRead = null;
                            currentBufferSize = newRead + currentBufferSize;
                        }
                        catch (Exception)
                        {
                            UnityEngine.Debug.LogError("Read timeout");
                            throw; 
                        }
                    }

                    // Each message starts with its length as ASCII digits, ended by a zero byte.
                    while (currentBufferSize > 5)
                    {
                        // Parsing starts only with more than five bytes buffered: four digits, the
                        // zero and at least one body byte.
                        var len = 0;
                        var pos = 0;
                        bool gotError = false;
                        while (true)
                        {
                            var nextByte = inBuf[pos++];
                            if (nextByte == 0)
                                break;
                            // Up to seven digits are allowed. An eighth byte that is not the zero,
                            // or any non-digit, marks the header bad.
                            if (nextByte < 48 || nextByte > 57 || pos >= 8)
                            {
                                gotError = true;
                                break;
                            }

                            // socketAckDelay is 10, so each digit shifts len one decimal place:
                            // "0123" then the zero gives len 123 and pos 5, the index of the first
                            // body byte.
                            len *= socketAckDelay;
                            len += nextByte - 48;

                        }

                        if (gotError)
                        {
                            // A bad header drops everything buffered. With the count at zero the
                            // loop ends and reading starts again from an empty buffer.
                            currentBufferSize = 0;
                            Debug.LogError("Bad Socket header");
                            continue; 
                        }
                        if (len + pos <= currentBufferSize)
                        {
                            var thisBuf = UGen.SubBuffer(inBuf, pos, pos + len);

                            // With 20 bytes buffered, pos 5 and len 10, howManyLeft is 20 - 10 - 5
                            // = 5, so bytes 15 to 19 move to the front.
                            var howManyLeft = currentBufferSize - len - pos;
                            for (var i = 0; i < howManyLeft; i++)
                                inBuf[i] = inBuf[i + len + pos];
                            currentBufferSize = howManyLeft;
                            lock (incomingQueue)
                            {
                                incomingQueue.Enqueue(thisBuf);
                                failCount = 0;
                            }
                        }
                        else
                            break;
                    }
                    
                }

                byte[] bufferToSend = null;
                lock (outgoingQueue)
                {
                    // At most one queued buffer is sent per pass. A send skips the 200 ms sleep,
                    // so a backlog drains without that wait.
                    if (outgoingQueue.Count > 0)
                    {
                        bufferToSend = outgoingQueue.Dequeue();
                    }
                }

                if (bufferToSend != null)
                {
                    sleepOnListEmpty = false;
                    SendBuffer(bufferToSend);
                }

                if (StatisticsManager.isPaused)
                    continue;

                if (sleepOnListEmpty)
                    Thread.Sleep(200);

                var now = DateTime.UtcNow.Ticks;
                if (now > nextPingTime) // minimum ping is 10 seconds, to resolve any remaining poll commands
                {
                    nextPingTime = now + (socketAckDelay * TicksPerSecond);
                    if (!StatisticsManager.isPaused && connectionReady)
                        ContextServer.SendRequest<Ping>(builder => Ping.CreatePing(builder, incrementingPingId++));
                }

            }
            catch (Exception e)
            {
                // CloseSocket clears connectionReady, so the next pass reconnects through
                // MakeConnection after waiting 4 s times failCount squared. After Shutdown the
                // thread ends without logging.
                failCount = Mathf.Min(failCount + 1, maxFailCount);
                if (!shutDownCalled)
                    UnityEngine.Debug.LogError($"Exception {failCount}: " + e);
                CloseSocket();
                if (shutDownCalled)
                    break;

                Thread.Sleep(4000 * failCount * failCount);
            }

        }
    }

    private static void SendBuffer(byte[] toSend)
    {
        var count = toSend.Length;
        // Header: at least 4 ASCII digits, then the zero byte that the new array already holds.
        // Bodies of 10000 bytes or more use as many digits as needed.
        var header = count.ToString("D4");
        // For a 42-byte body the header is "0042", and the frame is 4 + 1 + 42 = 47 bytes with the
        // body starting at index 5.
        var inorderToSend = new byte[count + header.Length + 1];
        System.Text.Encoding.ASCII.GetBytes(header, 0, header.Length, inorderToSend, 0); //Forgive me - I was lazy and it has to be written as an ascii string
        for (int i = 0; i < count; i++)
            inorderToSend[i + header.Length + 1] = toSend[i];

        if (usingSSL)
        {
            sslStream.Write(inorderToSend);
            sslStream.Flush();
        }
        else
        {
            networkStream.Write(inorderToSend, 0, inorderToSend.Length);
            networkStream.Flush();
        }
    }

    public static void Send(byte[] data)
    {
        // The error is only logged. The data is still queued and goes out once the loop has a
        // ready connection.
        if (!connectionReady)
        {
            Debug.LogError("Invalid call to send - socket not connected");
        }
        lock (outgoingQueue)
        {
            outgoingQueue.Enqueue(data);
        }
    }

    // The scene's socket object connects at start-up; the connection sends the login token once it exists.
    void Start() => Startup();

    void Update()
    {
        while (incomingQueue.Count > 0)
        {
            byte[] nextBuffer;

            lock (incomingQueue)
            {
                nextBuffer = incomingQueue.Dequeue();
            }

            if (nextBuffer != null)
            {

                var byteBuffer = new ByteBuffer(nextBuffer);

                var response = ServerResponse.GetRootAsServerResponse(byteBuffer);

                short tag = response.Tag;
                
                // A non-zero tag answers a request in ContextServer.inFlight. Removing the
                // callback before calling it makes each one run at most once, and a tag with no
                // entry is dropped. Tag 0 is a server push passed to every global handler.
                if (tag != 0)
                {
                    if (ContextServer.inFlight.TryGetValue(tag, out var action))
                    {
                        ContextServer.inFlight.Remove(tag);
                        action(response);
                    }

                    
                }
                else
                {
                    ContextServer.globalMessageHandlers.ForEach(u => u(response));
                    if (response.BodyType == Response.PlayerLogin)
                    {
                        var pl = response.Body<PlayerLogin>();
                    }
                }
            }
        }
    }
    
    static void Noop()
    {
        ;
    }
    
    void ExitApp()
    {
        StatisticsManager.Quit();
    }

    static void CloseSocket()
    {
        connectionReady = false;
        CloseAllInternal();
    }

    public static void Shutdown()
    {
        shutDownCalled = true;
        CloseSocket();
        Debug.Log("Socket Shutdown");

    }
    protected override void OnDestroy()
    {
        base.OnDestroy();
        Shutdown();
    }

    
}
}
