/*
 * Runs assertions inside one game booted in this process and reached through GameHost H. Do and
 * Call run code on the game's thread, Until and Net wait for a condition up to a given time and
 * report whether it held, and Frames advances frames. GameTest reopens login before each test and
 * adds helpers to find panel parts, click buttons, read the alert text and inject a message as if
 * it had arrived. NetRuleTests covers the config tables, the message codec, frame splitting,
 * cross-thread events, close handling, failed lookups and heartbeats. It uses Peer where the raw
 * socket must be seen or shaped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Tests through the game booted in this process (GameHost); each starts from the login screen.
[Collection("game")]
public abstract class GameTest
{
    /// <summary>
    /// There is one shared game for every test in the "game" collection, and xUnit runs the tests
    /// of a collection one after another, never in parallel against it.
    /// </summary>
    protected static GameHost H { get { return GameHost.Instance.Value; } }

    protected GameTest()
    {
        // Each test begins by reopening login and waiting until that panel's skin is loaded.
        H.Do(() => LoginManager.Open());
        H.Until(() => Shown<LoginPanel>());
    }

    // A message arriving, as NetManager hands it on.
    protected static void Deliver(MsgBase msg)
    {
        // No socket is involved: whatever listener is registered for the message's _cmd runs as if
        // the frame had been received.
        EventManager.Fire(NetManager.GetMsgEventName(msg._cmd), msg);
    }

    protected static bool Shown<T>() where T : BasePanel
    {
        T panel = PanelManager.GetPanel<T>();
        // A panel counts as shown only when it exists and its skin is set. Unity's bool conversion
        // also treats a destroyed object as false.
        return panel && panel.skin;
    }

    protected static T Part<T>(BasePanel panel, string path)
    {
        return panel.skin.transform.Find(path).GetComponent<T>();
    }

    protected static void Click<T>(string path) where T : BasePanel
    {
        Part<Button>(PanelManager.GetPanel<T>(), path).onClick.Invoke();
    }

    protected static string AlertText()
    {
        // Null when no alert is up, so "no alert" differs from an alert with empty text.
        return Shown<AlertPanel>() ? Part<Text>(PanelManager.GetPanel<AlertPanel>(), "Text").text : null;
    }
}

public class NetRuleTests : GameTest
{
    [Fact]
    public void BootFillsTheBarAndReadsTables()
    {
        // The loading bar must be full by the time the host has booted.
        Assert.Equal(1f, H.loadingBar.value);
        H.Do(() =>
        {
            config.Test test = CfgManager.Get<config.Test>(1);
            Assert.Equal(new[] { "a", "b" }, test.names);
            Assert.Equal("one", test.testDict.y);
            Assert.Equal(3, test.testDicts[1].x);
            Assert.Equal(new[] { 4, 5 }, test.testArray.x);
            Assert.Equal(new[] { 7, 8 }, test.testArrays[1].x);
            // The Tank table has three rows, and an id not in it gives null.
            Assert.Equal(3, CfgManager.Get<config.Tank>().Count);
            Assert.Null(CfgManager.Get<config.Tank>(99));
            int again = 0;
            // A second Init after boot reports -1 through its callback.
            CfgManager.Init(r => again = r);
            Assert.Equal(-1, again);
        });
    }

    [Fact]
    public void CodecNamesMessagesByFullTypeName()
    {
        // Names include the namespace, so the two MsgLeave classes stay distinct.
        Assert.Equal("battle.MsgLeave", new battle.MsgLeave()._cmd);
        Assert.Equal("match.MsgLeave", new match.MsgLeave()._cmd);
        byte[] name = MsgBase.EncodeName(new sys.MsgPing());
        int count;
        Assert.Equal("sys.MsgPing", MsgBase.DecodeName(name, 0, out count));
        Assert.Equal(name.Length, count);
        // A name cut after five bytes decodes to an empty string with count 0, meaning nothing was
        // consumed.
        Assert.Equal("", MsgBase.DecodeName(name.Take(5).ToArray(), 0, out count));
        Assert.Equal(0, count);
        // An unknown type name decodes to null even with a valid empty JSON body.
        Assert.Null(MsgBase.Decode("sys.NoSuchMsg", new byte[] { (byte)'{', (byte)'}' }, 0, 2));
        byte[] body = MsgBase.Encode(new login.MsgLogin { account = "账号", playerID = 7 });
        var back = (login.MsgLogin)MsgBase.Decode("login.MsgLogin", body, 0, body.Length);
        Assert.Equal("账号", back.account);
        Assert.Equal(7, back.playerID);
    }

    [Fact]
    public void FramesSplitJoinedOrLargerThanTheBufferArriveWhole()
    {
        var got = new List<MsgBase>();
        GameObject owner = H.Call(() => new GameObject("listener"));
        H.Do(() =>
        {
            NetManager.AddMsgListener<home.MsgGenName>(owner, p => got.Add((MsgBase)p[0]));
            NetManager.AddMsgListener<sys.MsgPong>(owner, p => got.Add((MsgBase)p[0]));
        });
        using (var peer = new Peer(H))
        {
            byte[] split = Peer.Frame(new home.MsgGenName { name = "甲" });
            // The first five bytes of a frame alone deliver nothing, even after 0.3 s; the
            // remaining bytes complete it into one message.
            peer.Write(split.Take(5).ToArray());
            H.Until(() => false, 0.3f);
            Assert.Empty(got);
            peer.Write(split.Skip(5).ToArray());
            Assert.True(H.Until(() => got.Count == 1));

            // Two frames in one write arrive as two messages in order. The 1500-character name
            // makes a frame larger than the receive buffer, and it must still arrive whole.
            peer.Write(Peer.Frame(new sys.MsgPong()).Concat(Peer.Frame(new home.MsgGenName { name = "乙" })).ToArray());
            Assert.True(H.Until(() => got.Count == 3));
            string large = new string('丙', 1500);
            peer.Write(Peer.Frame(new home.MsgGenName { name = large }));
            Assert.True(H.Until(() => got.Count == 4));
        }
        // MsgPong has no name, so it maps to null in the expected order.
        Assert.Equal(new[] { "甲", null, "乙", new string('丙', 1500) }, got.Select(m => (m as home.MsgGenName)?.name));
        H.Do(() => UnityEngine.Object.DestroyImmediate(owner));
    }

    [Fact]
    public void EventsFromOtherThreadsWaitForTheFrameEachWithItsOwnArguments()
    {
        var got = new List<object>();
        GameObject owner = H.Call(() => new GameObject("listener"));
        H.Do(() => EventManager.AddListener("test_event", owner, p => got.Add(p[0])));
        var t = new Thread(() =>
        {
            // Fires from another thread wait for the next frame, and each keeps its own argument.
            // The third fire is still waiting when its owner is destroyed, so it reaches no
            // listener and the count stays 2.
            EventManager.Fire("test_event", 1);
            EventManager.Fire("test_event", 2);
        });
        t.Start();
        t.Join();
        Assert.Empty(got);
        H.Frames(1);
        Assert.Equal(new object[] { 1, 2 }, got);

        t = new Thread(() => EventManager.Fire("test_event", 3));
        t.Start();
        t.Join();
        H.Do(() => UnityEngine.Object.DestroyImmediate(owner));
        H.Frames(1);
        Assert.Equal(2, got.Count);
    }

    [Fact]
    public void DeliberateCloseIsSilentOtherClosesAlert()
    {
        // Opening login after a connect closes the link on purpose, so no alert appears within a
        // second. A direct NetManager.Close does raise the alert.
        H.Do(() => LoginManager.Connect());
        Assert.True(H.Net(() => NetManager.GetStatus() == NetManager.STATUS_CONNECTED));
        H.Do(() => LoginManager.Open());
        H.Until(() => false, 1);
        Assert.Null(AlertText());

        H.Do(() => LoginManager.Connect());
        Assert.True(H.Net(() => NetManager.GetStatus() == NetManager.STATUS_CONNECTED));
        H.Do(() => NetManager.Close("测试"));
        Assert.True(H.Net(() => AlertText() == "连接失败或断开了"));
        H.Do(() => Click<AlertPanel>("OkBtn"));

        using (var peer = new Peer(H))
        {
            // A reset from the far end also raises the alert.
            peer.Reset();
            Assert.True(H.Net(() => AlertText() == "连接失败或断开了"));
            H.Do(() => Click<AlertPanel>("OkBtn"));
        }

        // a far end that reads nothing yet, so the sends queue and the close waits for them
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        H.Do(() => NetManager.Connect("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port));
        using (Socket far = listener.AcceptSocket())
        {
            Assert.True(H.Net(() => NetManager.GetStatus() == NetManager.STATUS_CONNECTED));
            H.Do(() =>
            {
                // 300 sends of 60000 characters each are more than the socket takes while the far
                // end reads nothing. Close therefore leaves the status at CLOSING until the reader
                // thread drains the socket and the close finishes with the alert.
                for (int i = 0; i < 300; i++) NetManager.Send(new home.MsgGenName { name = new string('x', 60000) });
                NetManager.Close("测试");
            });
            Assert.Equal(NetManager.STATUS_CLOSING, H.Call(() => NetManager.GetStatus()));
            new Thread(() =>
            {
                var buf = new byte[65536];
                try { while (far.Receive(buf) > 0) { } }
                catch (SocketException) { }
            }) { IsBackground = true }.Start();
            Assert.True(H.Net(() => AlertText() == "连接失败或断开了"));
        }
        listener.Stop();
        H.Do(() => Click<AlertPanel>("OkBtn"));
    }

    [Fact]
    public void ALookupThatFailsLeavesTheNextConnectFree()
    {
        // The unresolvable host throws out of Connect itself. The next Connect must still reach
        // CONNECTED.
        Assert.ThrowsAny<SocketException>(() => H.Do(() => NetManager.Connect("nosuch.invalid", TestServer.Port)));
        H.Do(() => LoginManager.Connect());
        Assert.True(H.Net(() => NetManager.GetStatus() == NetManager.STATUS_CONNECTED));
    }

    [Fact]
    public void HeartbeatPongsKeepTheLinkAndSilenceClosesIt()
    {
        H.Do(() =>
        {
            // Ping once a second. The server answers, so six seconds later the link is still
            // connected. Peer never replies, so within six seconds the link closes with the alert
            // after three to five pings.
            NetManager.isUsePing = true;
            NetManager.pingInterval = 1;
        });
        try
        {
            H.Do(() => LoginManager.Connect());
            Assert.True(H.Net(() => NetManager.GetStatus() == NetManager.STATUS_CONNECTED));
            H.Until(() => false, 6);
            Assert.Equal(NetManager.STATUS_CONNECTED, H.Call(() => NetManager.GetStatus()));
            H.Do(() => LoginManager.Open());

            using (var peer = new Peer(H))
            {
                Assert.True(H.Until(() => AlertText() == "连接失败或断开了", 6));
                Assert.InRange(peer.Count("sys.MsgPing"), 3, 5);
                H.Do(() => Click<AlertPanel>("OkBtn"));
            }
        }
        finally
        {
            // Restored in finally so later tests on the shared game do not ping.
            H.Do(() => NetManager.isUsePing = false);
        }
    }
}
