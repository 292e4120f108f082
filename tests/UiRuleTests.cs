/*
 * Checks UI managers in the shared game: the alert queue, story opening by date, strengthen costs,
 * the home tank slots, reference-counted resource loading, the room list's refresh timer, and room
 * entry replacing panels. Each test sets state through manager calls or Deliver on the game's
 * thread. It then waits for a panel with Until or Frames and reads texts, sprites and colours from
 * the panel's skin by path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class UiRuleTests : GameTest
{
    [Fact]
    public void AlertsQueueOneAtATimeAndRunTheirActionOnlyWithAnOwner()
    {
        bool first = false, second = false;
        H.Do(() =>
        {
            // The first alert has an owner and the second has none. They show one at a time, and
            // the second's action is not run because it has no owner.
            AlertManager.Open("一", Main.inst, () => first = true);
            AlertManager.Open("二", null, () => second = true);
        });
        Assert.True(H.Until(() => AlertText() == "一"));
        // Only one alert sits under Canvas/Tip while the second waits.
        Assert.Single(H.Call(() => GameObject.Find("Root").transform.Find("Canvas/Tip").Cast<Transform>().ToList()));
        H.Do(() => Click<AlertPanel>("OkBtn"));
        Assert.True(first);
        Assert.True(H.Until(() => AlertText() == "二"));
        H.Do(() => Click<AlertPanel>("OkBtn"));
        // Half a second after the second OK, its action still has not run and no alert remains.
        H.Until(() => false, 0.5f);
        Assert.False(second);
        Assert.Null(AlertText());
    }

    [Fact]
    public void StoryOpensTheNewestReachedOnceAndNoOlder()
    {
        // Stamps for dates in 1942. One second before 3 March gives -1, 3 March gives story 1, and
        // 5 March gives story 2.
        Func<int, int, long> stamp = (month, day) => TimeUtils.DateTimeToStamp(new DateTime(1942, month, day));
        Assert.Equal(-1, H.Call(() => StoryManager.GetMaxIDByStoryTime(stamp(3, 1) - 1)));
        Assert.Equal(1, H.Call(() => StoryManager.GetMaxIDByStoryTime(stamp(3, 1))));
        Assert.Equal(2, H.Call(() => StoryManager.GetMaxIDByStoryTime(stamp(3, 5))));
        // CheckAndOpen opens the newest story reached and returns its id, here 2 for 4 March.
        // Asking again for the same date, or for 3 March, returns -1, so a story opens once and an
        // older one is not reopened after it.
        Assert.Equal(2, H.Call(() => StoryManager.CheckAndOpen(stamp(3, 4))));
        Assert.True(H.Until(() => Shown<StoryPanel>()));
        Assert.Equal(-1, H.Call(() => StoryManager.CheckAndOpen(stamp(3, 4))));
        Assert.Equal(-1, H.Call(() => StoryManager.CheckAndOpen(stamp(3, 1))));
        Assert.Equal("连队接到命令：守住河边的渡口。", H.Call(() => Part<Text>(PanelManager.GetPanel<StoryPanel>(), "Text").text));
        // The story panel closes on its own within seven seconds.
        Assert.True(H.Until(() => !Shown<StoryPanel>(), 7));
    }

    [Fact]
    public void StrengthenShowsTheNextLevelsCostAndMinusOnePastTheTable()
    {
        H.Do(() =>
        {
            // The tank's levels are attack 1, reload 3, max HP 4 and speed 5. Each cost text shows
            // the cost of the next level, and speed 5 is past the table, so it shows -1.
            HomeManager.msgCache = new home.MsgGetInfo
            {
                tanks = new[] { new home.TankData { id = 7, attack = 30, reloadTime = 1250, attackLevel = 1, reloadLevel = 3, maxHpLevel = 4, speedLevel = 5 } },
            };
            HomeManager.SetSelectTankId(7);
            StrengthenManager.Open();
        });
        Assert.True(H.Until(() => Shown<StrengthenPanel>()));
        H.Do(() =>
        {
            StrengthenPanel p = PanelManager.GetPanel<StrengthenPanel>();
            Assert.Equal("30", Part<Text>(p, "Box/AttackBox/ValText").text);
            // reloadTime 1250 is shown divided by 1000, as 1.25 with a seconds unit.
            Assert.Equal("1.25秒", Part<Text>(p, "Box/ReloadBox/ValText").text);
            Assert.Equal("100", Part<Text>(p, "Box/AttackBox/CostText").text);
            Assert.Equal("400", Part<Text>(p, "Box/ReloadBox/CostText").text);
            Assert.Equal("800", Part<Text>(p, "Box/MaxHpBox/CostText").text);
            Assert.Equal("-1", Part<Text>(p, "Box/SpeedBox/CostText").text);
        });
    }

    [Fact]
    public void HomePadsFiveSlotsAndSelectsOnlyOwnedTanks()
    {
        var msg = new home.MsgGetInfo
        {
            playerID = 5, name = "某人", storyTime = TimeUtils.DateTimeToStamp(new DateTime(1942, 3, 3)),
            tanks = new[] { new home.TankData { id = 11, cfgid = 1, attack = 21 }, new home.TankData { id = 12, cfgid = 3, attack = 45 } },
        };
        H.Do(() =>
        {
            // With the selection at -1, filling the panel picks the first owned tank, id 11.
            HomeManager.SetSelectTankId(-1);
            HomeManager.msgCache = msg;
            HomeManager.Open();
        });
        Assert.True(H.Until(() => Shown<HomePanel>()));
        // Reflash runs again on the opened panel, and two frames pass before the slots are read.
        H.Do(() => PanelManager.GetPanel<HomePanel>().Reflash(msg));
        H.Frames(2);
        H.Do(() =>
        {
            HomePanel p = PanelManager.GetPanel<HomePanel>();
            Transform content = p.skin.transform.Find("PlayerBox/ScrollView/Viewport/Content");
            Func<int, Image> icon = i => content.Find(i.ToString()).GetComponent<Image>();
            Func<int, float> sel = i => content.Find(i + "/SelImage").GetComponent<Image>().color.a;
            Assert.Equal(5, content.childCount);
            // The two owned tanks fill slots 0 and 1 with sprites named by cfgid, and three lock
            // slots pad the list to five. Only slot 0's selection image is opaque.
            Assert.Equal(new[] { "1", "3", "lock", "lock", "lock" }, Enumerable.Range(0, 5).Select(i => icon(i).sprite.name));
            Assert.Equal(11, HomeManager.GetSelectTankId());
            Assert.Equal(new[] { 1f, 0, 0, 0, 0 }, Enumerable.Range(0, 5).Select(sel));
            Assert.Equal("再打几场，三月六日会有新的命令", Part<Text>(p, "TipBox/TipText").text);

            // Clicking the button in locked slot 3 keeps the selection. Slot 1's button selects
            // tank 12, moves the opaque selection image there and shows its attack of 45.
            content.Find("3/3").GetComponent<Button>().onClick.Invoke();
            Assert.Equal(11, HomeManager.GetSelectTankId());
            content.Find("1/1").GetComponent<Button>().onClick.Invoke();
            Assert.Equal(12, HomeManager.GetSelectTankId());
            Assert.Equal(new[] { 0f, 1, 0, 0, 0 }, Enumerable.Range(0, 5).Select(sel));
            Assert.Equal("45", Part<Text>(p, "TankBox/AttackText").text);
        });

        // an info reply without a tank array locks every slot
        H.Do(() => PanelManager.GetPanel<HomePanel>().Reflash(new home.MsgGetInfo { playerID = 5, storyTime = msg.storyTime }));
        H.Frames(2);
        H.Do(() =>
        {
            HomePanel p = PanelManager.GetPanel<HomePanel>();
            Transform content = p.skin.transform.Find("PlayerBox/ScrollView/Viewport/Content");
            // The tip comes from storyTime, so it is unchanged when the reply has no tanks.
            Assert.Equal(Enumerable.Repeat("lock", 5), Enumerable.Range(0, 5).Select(i => content.Find(i.ToString()).GetComponent<Image>().sprite.name));
            Assert.Equal("再打几场，三月六日会有新的命令", Part<Text>(p, "TipBox/TipText").text);
        });
    }

    [Fact]
    public void ResourcesAreCountedAndAnUnloadDuringALoadCancelsIt()
    {
        const string path = "UIPrefab/Home/HelpPanel";
        var got = new List<GameObject>();
        Action<GameObject, string> done = (g, p) => got.Add(g);
        H.Do(() =>
        {
            // Two loads of one path call back twice and count 2. Each Unload takes one off the
            // count, and the entry is removed at zero.
            ResManager.LoadPrefab(path, Main.inst, done);
            ResManager.LoadPrefab(path, Main.inst, done);
        });
        Assert.True(H.Until(() => got.Count == 2));
        H.Do(() =>
        {
            Assert.Equal(2, ResManager.reslist[path].count);
            ResManager.Unload(path);
            Assert.Equal(1, ResManager.reslist[path].count);
            ResManager.Unload(path);
            Assert.False(ResManager.reslist.ContainsKey(path));
            // the prefab asset is let go, not destroyed
            Assert.True(got[0] != null);

            // An Unload straight after a load, before the load finishes, cancels it. The callback
            // gets null and no entry remains.
            ResManager.LoadPrefab(path, Main.inst, done);
            ResManager.Unload(path);
        });
        Assert.True(H.Until(() => got.Count == 3));
        Assert.Null(got[2]);
        H.Do(() =>
        {
            Assert.False(ResManager.reslist.ContainsKey(path));
            // Two loads and then one Unload: both callbacks still get the prefab and the count is
            // 1.
            ResManager.LoadPrefab(path, Main.inst, done);
            ResManager.LoadPrefab(path, Main.inst, done);
            ResManager.Unload(path);
        });
        Assert.True(H.Until(() => got.Count == 5));
        H.Do(() =>
        {
            Assert.True(got[3] != null && got[4] != null);
            Assert.Equal(1, ResManager.reslist[path].count);
            ResManager.Unload(path);
        });

        // a load cancelled while an earlier one holds the asset leaves that asset loaded
        const string table = "CfgJson/Tank";
        var texts = new List<TextAsset>();
        Action<TextAsset, string> read = (t, p) => texts.Add(t);
        // The first load holds the table. The next load is cancelled by Unload, but its callback
        // still fires, and the asset stays loaded, so the third load returns the same TextAsset
        // with a count of 2.
        H.Do(() => ResManager.LoadTextAsset(table, Main.inst, read));
        Assert.True(H.Until(() => texts.Count == 1));
        H.Do(() =>
        {
            ResManager.LoadTextAsset(table, Main.inst, read);
            ResManager.Unload(table);
        });
        Assert.True(H.Until(() => texts.Count == 2));
        H.Do(() => ResManager.LoadTextAsset(table, Main.inst, read));
        Assert.True(H.Until(() => texts.Count == 3));
        H.Do(() =>
        {
            Assert.Same(texts[0], texts[2]);
            Assert.Equal(2, ResManager.reslist[table].count);
            ResManager.Unload(table);
            ResManager.Unload(table);
        });
    }

    [Fact]
    public void LobbyCountsDownAndAsksForTheListEveryThirtySeconds()
    {
        using (var peer = new Peer(H))
        {
            H.Do(() => MatchManager.Open());
            Assert.True(H.Until(() => Shown<RoomListPanel>()));
            Func<string> label = () => Part<Text>(PanelManager.GetPanel<RoomListPanel>(), "Box/CtrlBox/ReflashButton/Text").text;
            // 12.4 s in, the label shows 30 - 12.4 = 17.6, floored to 17, and one list request
            // went out on opening. At 30.2 s the cycle has wrapped, a second request has gone and
            // the label shows 29. A click on refresh sends a third request at once.
            H.Until(() => false, 12.4f);
            Assert.Equal("刷新(17s)", H.Call(label));
            Assert.Equal(1, peer.Count("match.MsgRecommendList"));
            H.Until(() => false, 17.8f);
            Assert.Equal("刷新(29s)", H.Call(label));
            Assert.True(H.Net(() => peer.Count("match.MsgRecommendList") == 2));
            H.Do(() => Click<RoomListPanel>("Box/CtrlBox/ReflashButton"));
            Assert.True(H.Net(() => peer.Count("match.MsgRecommendList") == 3));
        }
    }

    [Fact]
    public void EnteringARoomReplacesTheRoomPanelAndFailuresLeaveThePanels()
    {
        H.Do(() => MatchManager.Open());
        Assert.True(H.Until(() => Shown<RoomListPanel>()));
        // A failed create shows its err text and opens no RoomPanel.
        H.Do(() => Deliver(new match.MsgCreateRoom { result = 1, err = "不行" }));
        Assert.True(H.Until(() => AlertText() == "不行"));
        Assert.Null(H.Call(() => PanelManager.GetPanel<RoomPanel>()));
        H.Do(() => Click<AlertPanel>("OkBtn"));

        H.Do(() => Deliver(new match.MsgCreateRoom { result = 0 }));
        Assert.True(H.Until(() => Shown<RoomPanel>()));
        RoomPanel first = H.Call(() => PanelManager.GetPanel<RoomPanel>());
        // An enter reply while a room panel is open replaces it with a new panel. One frame later
        // the old panel is destroyed, leaving a single RoomPanel(Clone) object.
        H.Do(() => Deliver(new match.MsgEnterRoom { result = 0 }));
        Assert.True(H.Until(() => Shown<RoomPanel>() && PanelManager.GetPanel<RoomPanel>() != first));
        H.Frames(1);
        Assert.True(H.Call(() => first == null));
        Assert.Single(H.Call(() => PlayerLoop.ActiveObjects().Where(o => o.name == "RoomPanel(Clone)").ToList()));

        RoomPanel second = H.Call(() => PanelManager.GetPanel<RoomPanel>());
        // A failed enter alerts and leaves both the room list and the current room panel in place.
        H.Do(() => Deliver(new match.MsgEnterRoom { result = 1, err = "房间已满" }));
        Assert.True(H.Until(() => AlertText() == "房间已满"));
        Assert.True(H.Call(() => Shown<RoomListPanel>() && PanelManager.GetPanel<RoomPanel>() == second));
    }
}
