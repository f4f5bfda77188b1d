// Stand-in for the game's server: the context socket server (length-framed FlatBuffers: login token, pings, metrics, leaderboards, messages).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Daldatec;
using FlatBuffers;

namespace GameServer
{
    public partial class Server
    {
        TcpListener context;
        public int ContextPort { get; private set; }
        readonly Dictionary<int, List<Stream>> sockets = new Dictionary<int, List<Stream>>();

        void StartContext()
        {
            context = new TcpListener(IPAddress.Loopback, 0);
            context.Start();
            ContextPort = ((IPEndPoint)context.LocalEndpoint).Port;
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient c;
                    try { c = context.AcceptTcpClient(); } catch (Exception) { return; }
                    new Thread(() => ServeSocket(c)) { IsBackground = true, Name = "GameServerContextClient" }.Start();
                }
            }) { IsBackground = true, Name = "GameServerContext" }.Start();
        }

        void StopContext()
        {
            try { context?.Stop(); } catch (Exception) { }
            lock (sockets) { foreach (var s in sockets.Values.SelectMany(x => x).ToList()) try { s.Dispose(); } catch (Exception) { } sockets.Clear(); }
        }

        // Frame: the body length in ASCII digits, a zero byte, then the body.
        static byte[] ReadFrame(Stream s)
        {
            int len = 0, b, n = 0;
            while ((b = s.ReadByte()) != 0)
            {
                if (b < '0' || b > '9' || ++n > 7) return null;
                len = len * 10 + (b - '0');
            }
            var buf = new byte[len]; int got = 0;
            while (got < len) { int r = s.Read(buf, got, len - got); if (r <= 0) return null; got += r; }
            return buf;
        }

        static void WriteFrame(Stream s, byte[] body)
        {
            var head = Encoding.ASCII.GetBytes(body.Length.ToString());
            lock (s) { s.Write(head, 0, head.Length); s.WriteByte(0); s.Write(body, 0, body.Length); s.Flush(); }
        }

        void ServeSocket(TcpClient c)
        {
            PlayerRec me = null; Stream s = c.GetStream();
            try
            {
                // The first message is the session token.
                var token = ReadFrame(s); if (token == null) return;
                me = State.ByToken(Encoding.UTF8.GetString(token));
                if (me == null) return;
                lock (sockets) { if (!sockets.TryGetValue(me.Ugid, out var l)) sockets[me.Ugid] = l = new List<Stream>(); l.Add(s); }
                Send(me.Ugid, 0, Response.PlayerLogin, b => PlayerLogin.CreatePlayerLogin(b, (uint)me.Ugid).Value);
                while (true)
                {
                    var frame = ReadFrame(s); if (frame == null) return;
                    var req = ClientRequest.GetRootAsClientRequest(new ByteBuffer(frame));
                    lock (State) HandleContext(me, s, req);
                }
            }
            catch (Exception) { }
            finally
            {
                if (me != null) lock (sockets) if (sockets.TryGetValue(me.Ugid, out var l)) l.Remove(s);
                c.Dispose();
            }
        }

        void HandleContext(PlayerRec me, Stream s, ClientRequest req)
        {
            switch (req.BodyType)
            {
                case Request.PlayerMetric:
                {
                    var m = req.Body<PlayerMetric>().Value;
                    var data = Enumerable.Range(0, m.DataLength).Select(m.Data).ToList();
                    State.ContextLog.Add((me.Ugid, "metric", m.Metric + ":" + m.Count + (data.Count > 0 ? ":" + string.Join(",", data) : "")));
                    AddMetric(me, m.Metric.ToString(), m.Count);
                    break;
                }
                case Request.LeaderboardRecord:
                {
                    var r = req.Body<LeaderboardRecord>().Value;
                    State.ContextLog.Add((me.Ugid, "leaderboard", r.Outpost + "/" + r.Metric + "=" + r.Value));
                    if (RecordScore(me, r.Outpost, r.Metric, r.Value)) Send(me.Ugid, 0, Response.LeaderboardChange, null);
                    break;
                }
                case Request.Message:
                {
                    var m = req.Body<Daldatec.Message>().Value;
                    State.ContextLog.Add((me.Ugid, "message", m.Ugid + ":" + m.Text));
                    var text = m.Text;
                    Send((int)m.Ugid, 0, Response.Message, b => Daldatec.Message.CreateMessage(b, (uint)me.Ugid, b.CreateString(text ?? "")).Value);
                    break;
                }
                default:
                    State.ContextLog.Add((me.Ugid, req.BodyType.ToString(), null));
                    break;
            }
            // A request sent with a handler gets its acknowledgement under the same tag.
            if (req.Tag != 0) WriteFrame(s, Frame(req.Tag, Response.Basic, null));
        }

        static byte[] Frame(short tag, Response type, Func<FlatBufferBuilder, int> body)
        {
            var b = new FlatBufferBuilder(256);
            int off = body?.Invoke(b) ?? 0;
            b.Finish(ServerResponse.CreateServerResponse(b, tag, type, off).Value);
            return b.SizedByteArray();
        }

        // Pushes a message to every socket the player has open (tag 0: the game's global handlers get it).
        public void Send(int ugid, short tag, Response type, Func<FlatBufferBuilder, int> body)
        {
            List<Stream> l;
            lock (sockets) l = sockets.TryGetValue(ugid, out var x) ? x.ToList() : new List<Stream>();
            var frame = Frame(tag, type, body);
            foreach (var s in l) try { WriteFrame(s, frame); } catch (Exception) { }
        }

        // A rewarded ad the ad network confirmed: only a test's own call makes one (no ad is ever watched here).
        public void PushAdReward(int ugid, PlayerAdKind kind) => Send(ugid, 0, Response.PlayerAdReward, b => PlayerAd.CreatePlayerAd(b, (uint)ugid, kind).Value);

        public bool IsConnected(int ugid) { lock (sockets) return sockets.TryGetValue(ugid, out var l) && l.Count > 0; }
    }
}
