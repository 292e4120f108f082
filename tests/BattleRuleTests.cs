/*
 * Runs the game's own classes in this process and builds a battle by handing them messages. Enter
 * sets the player id and delivers MsgEnterBattle with the two tanks from Info. It then waits for
 * the battle and aim panels and the other tank's skin, delivering MsgStartBattle before or after
 * that wait. Each test then sets tank fields or positions, delivers sync, hit, host or result
 * messages, and checks panels, camera, timers and positions. The tests that check what the client
 * sends use a Peer to count outgoing message names.
 */
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// A battle entered the way BattleTest enters it: tank 123 is the player's, 456 the other camp's.
public class BattleRuleTests : GameTest
{
    /// <summary>
    /// Every tank gets the same stats, and the move, steer and reload checks below rest on
    /// moveSpeed 5000, rotateSpeed 20 and reloadTime 2000.
    /// </summary>
    static battle.TankInfo Info(int id, int camp, float z, float ey)
    {
        return new battle.TankInfo
        {
            playerID = id, camp = camp, name = "t" + id, tankCfgID = 1, attack = 20, maxHp = 100, hp = 100,
            reloadTime = 2000, moveSpeed = 5000, rotateSpeed = 20, turretSpeed = 20, z = z, ey = ey,
        };
    }

    static void Enter(bool startFirst = false, int me = 123)
    {
        H.Do(() =>
        {
            // Set before the tanks arrive, so the tank with this id is the player's; 789 matches
            // neither tank.
            LoginManager.playerID = me;
            Deliver(new battle.MsgEnterBattle { tanks = new[] { Info(123, 1, -20, 0), Info(456, 2, 20, 180) } });
            // With startFirst, the start arrives in the same step as the entry, before any load
            // could finish.
            if (startFirst) Deliver(new battle.MsgStartBattle());
        });
        Assert.True(H.Until(() => Shown<BattlePanel>() && Shown<AimPanel>() && Bot().skin));
        if (!startFirst) H.Do(() => Deliver(new battle.MsgStartBattle()));
    }

    static BaseTank Me() { return TankManager.GetPlayerTank(); }
    static SyncTank Bot() { return TankManager.GetTank(456) as SyncTank; }
    static void Host(int hostID)
    {
        Deliver(new battle.MsgHostInfo { robotHost = new[] { new battle.RobotHost { robotID = 456, hostID = hostID } } });
    }

    [Fact]
    public void ReadyOnceAllResourcesLoadedThenPrepareFightAndPings()
    {
        using (var peer = new Peer(H))
        {
            Enter();
            // Exactly one MsgReady goes out once loading ends; after the 15 second pause it is
            // still one, and at least three pings have gone out.
            Assert.True(H.Net(() => peer.Count("battle.MsgReady") == 1));
            Assert.True(H.Until(() => Shown<PreparePanel>() && Shown<JoystickPanel>()));
            H.Do(() =>
            {
                Assert.True(Part<Transform>(PanelManager.GetPanel<PreparePanel>(), "Box2").gameObject.activeSelf);
                Assert.True(Part<Transform>(PanelManager.GetPanel<JoystickPanel>(), "FireBtn").gameObject.activeSelf);
                Assert.Equal("红:1", Part<Text>(PanelManager.GetPanel<BattlePanel>(), "CampInfo/Camp1Text").text);
            });
            Assert.True(H.Until(() => !Shown<PreparePanel>(), 2));
            // The condition never holds, so this only lets game time pass.
            H.Until(() => false, 15);
            Assert.True(H.Net(() => peer.Count("battle.MsgBattlePing") >= 3));
            Assert.Equal(1, peer.Count("battle.MsgReady"));
        }
    }

    [Fact]
    public void StartBeforeTheLoadsEndSkipsThePreparePanel()
    {
        Enter(startFirst: true);
        H.Frames(3);
        // The start came before loading ended, so the prepare panel never opens, yet the fire
        // button is already active.
        Assert.Null(H.Call(() => PanelManager.GetPanel<PreparePanel>()));
        Assert.True(H.Call(() => Part<Transform>(PanelManager.GetPanel<JoystickPanel>(), "FireBtn").gameObject.activeSelf));
    }

    [Fact]
    public void FireWaitsForTheReloadAndSmallAxesDoNotMove()
    {
        Enter();
        H.Do(() =>
        {
            BaseTank me = Me();
            // A shot just now: with reloadTime 2000 the check fails at once and still at 1.9
            // seconds, and passes by 2.1.
            me.lastFireTime = Time.time;
            Assert.False(me.CheckFireCD());
            Vector3 pos = me.transform.position;
            // Axis values of ±0.04 leave position and heading unchanged. 0.06 for 0.1 seconds
            // moves the full 0.5, as 5 units a second, although the axis is small, and a full
            // steer for 0.25 seconds turns 5 degrees, as 20 a second.
            me.MoveForward(0.04f, 0.1f);
            me.MoveSteer(-0.04f, 1);
            Assert.Equal(pos, me.transform.position);
            Assert.Equal(0, me.transform.eulerAngles.y, 3);
            me.MoveForward(0.06f, 0.1f);
            Assert.Equal(0.5f, me.transform.position.z - pos.z, 3);
            me.MoveSteer(1, 0.25f);
            Assert.Equal(5, me.transform.eulerAngles.y, 3);
        });
        H.Until(() => false, 1.9f);
        Assert.False(H.Call(() => Me().CheckFireCD()));
        H.Until(() => false, 0.2f);
        Assert.True(H.Call(() => Me().CheckFireCD()));
    }

    [Fact]
    public void HoldingFireAimsAndTheReleaseFires()
    {
        Enter();
        var data = new PointerEventData();
        H.Until(() => Me().CheckFireCD());
        H.Do(() => Part<RepeatPressEventTrigger>(PanelManager.GetPanel<JoystickPanel>(), "FireBtn").OnPointerDown(data));
        // Holding the button narrows the view to 15 degrees; the release must fire, moving
        // lastFireTime on, and widen the view back to 60.
        Assert.True(H.Until(() => Camera.main.fieldOfView == 15, 1.5f));
        float fired = H.Call(() => Me().lastFireTime);
        H.Do(() => Part<RepeatPressEventTrigger>(PanelManager.GetPanel<JoystickPanel>(), "FireBtn").OnPointerUp(data));
        Assert.True(H.Call(() => Me().lastFireTime > fired && Camera.main.fieldOfView == 60));

        // M held down aims once; the next press goes back
        H.Do(() => Input.SetKey(KeyCode.M, true));
        Assert.True(H.Until(() => Camera.main.fieldOfView == 15, 1.5f));
        // Checking 15 again after ten more held frames shows the toggle is not repeated each frame
        // the key stays down.
        H.Frames(10);
        Assert.Equal(15, H.Call(() => Camera.main.fieldOfView));
        H.Do(() => Input.SetKey(KeyCode.M, false));
        H.Frames(1);
        H.Do(() => Input.SetKey(KeyCode.M, true));
        Assert.True(H.Until(() => Camera.main.fieldOfView == 60, 1.5f));
        H.Do(() => Input.SetKey(KeyCode.M, false));
    }

    [Fact]
    public void SyncQueueSkipsAboveTwelveAndCatchesUpAboveFive()
    {
        Enter();
        // syncQueue is private, so its count is read through reflection as an ICollection.
        FieldInfo queue = typeof(SyncTank).GetField("syncQueue", BindingFlags.Instance | BindingFlags.NonPublic);
        Func<int> queued = () => ((ICollection)queue.GetValue(Bot())).Count;
        // Steps frames directly and counts how many pass before the queue length changes, which is
        // the time one queued pose takes.
        Func<int> framesToNext = () =>
        {
            int n = queued(), frames = 0;
            for (; queued() == n; frames++) PlayerLoop.Frame(Player.FrameTime);
            return frames;
        };
        H.Do(() =>
        {
            // Twenty poses, x from 0 to 19, all at z 20. After one frame 11 remain, and once the
            // queue empties the tank ends at x 19, the last pose.
            for (int i = 0; i < 20; i++) Deliver(new sync.MsgSyncTank { playerID = 456, x = i, z = 20 });
        });
        H.Frames(1);
        Assert.Equal(11, H.Call(queued));
        // the catch-up starts from the last skipped pose, not from the origin
        Assert.Equal(20, H.Call(() => Bot().transform.position.z), 3);
        int fast = H.Call(framesToNext);
        H.Until(() => queued() <= 5);
        // A pose leaves in fewer frames while more than five are queued than once five or fewer
        // remain.
        Assert.True(fast < H.Call(framesToNext));
        H.Until(() => queued() == 0);
        H.Until(() => false, 0.5f);
        Assert.Equal(19, H.Call(() => Bot().transform.position.x), 3);
    }

    [Fact]
    public void RobotSeesOnlyAheadOfItsTurretWithinRange()
    {
        Enter();
        Func<float, float, bool> sees = (degrees, distance) =>
        {
            H.Do(() =>
            {
                float r = degrees * Mathf.Deg2Rad;
                // Puts the player in the turret's local frame, at the given degrees from its
                // forward axis and the given distance, so 60 and 50 give (43.3, 0, 25). The
                // results place the edge of the view between 60 and 80 degrees and the range
                // between 50 and 160.
                Me().transform.position = Bot().turret.TransformPoint(new Vector3(Mathf.Sin(r) * distance, 0, Mathf.Cos(r) * distance));
                Bot().GetComponent<AIAgent>().target = null;
            });
            H.Until(() => false, 1.6f);
            return H.Call(() =>
            {
                AIAgent ai = Bot().GetComponent<AIAgent>();
                ai.SearchTarget();
                return ai.target == Me();
            });
        };
        Assert.True(sees(0, 50));
        Assert.True(sees(60, 50));
        Assert.False(sees(80, 50));
        Assert.False(sees(180, 50));
        Assert.False(sees(0, 160));
    }

    [Fact]
    public void HostInfoDecidesSingleAndAHitTurnsAHostedRobot()
    {
        Enter();
        // A host id other than the player's makes the battle not single; the player's own id makes
        // it single and marks the robot as hosted here.
        H.Do(() => Host(999));
        Assert.False(H.Call(() => TankManager.isSingle()));
        H.Do(() => Host(123));
        Assert.True(H.Call(() => TankManager.isSingle() && Bot().isHost));
        Assert.True(H.Call(() =>
        {
            // 30 behind the turret, where the sight test found nothing is seen, so only a hit can
            // set the target; thirty hits leave odds of 0.3^30, about 2e-16, that none does.
            Me().transform.position = Bot().turret.TransformPoint(new Vector3(0, 0, -30));
            AIAgent ai = Bot().GetComponent<AIAgent>();
            ai.target = null;
            // the robot turns on its attacker at 70 in 100 when it can't see it
            for (int i = 0; i < 30 && ai.target == null; i++)
            {
                Deliver(new sync.MsgHit { playerID = 123, targetID = 456, hp = 100 });
            }
            return ai.target == Me();
        }));
    }

    [Fact]
    public void DeathsShowKillAndDiePanelsHpStopsAtZeroAndLeaveGoesHome()
    {
        using (var peer = new Peer(H))
        {
            // Answers a sent MsgLeave with a MsgLeave; other messages get no reply.
            peer.reply = m => m is battle.MsgLeave ? new battle.MsgLeave() : null;
            Enter();
            H.Do(() => Deliver(new sync.MsgHit { playerID = 123, targetID = 456, hp = 0, damage = 100 }));
            Assert.True(H.Until(() => Shown<KillPanel>()));
            // Hp -30 and damage 130 go past zero, yet the panel must show hp:0 and an empty fill,
            // and both camp counts read 0.
            H.Do(() => Deliver(new sync.MsgHit { playerID = 456, targetID = 123, hp = -30, damage = 130 }));
            Assert.True(H.Until(() => Shown<DiePanel>()));
            H.Do(() =>
            {
                BattlePanel p = PanelManager.GetPanel<BattlePanel>();
                Assert.Equal("hp:0", Part<Text>(p, "HpBar/HpText").text);
                Assert.Equal(0, Part<Image>(p, "HpBar/Fill").fillAmount);
                Assert.Equal("红:0", Part<Text>(p, "CampInfo/Camp1Text").text);
                Assert.Equal("0:蓝", Part<Text>(p, "CampInfo/Camp2Text").text);
                Assert.NotNull(Me().transform.Find("Explosion(Clone)"));
                Click<DiePanel>("LeaveBtn");
            });
            Assert.True(H.Net(() => Shown<HomePanel>()));
            Assert.Null(H.Call(() => AlertText()));
            Assert.Null(H.Call(() => PanelManager.GetPanel<BattlePanel>()));
        }
    }

    [Fact]
    public void WithoutATankOfTheirOwnThePlayerStillSeesTagsAndCounts()
    {
        // Player 789 owns neither tank, yet both tanks get a Top(Clone) tag, the kill updates the
        // Camp2 count, and a result still shows its coin.
        Enter(me: 789);
        H.Frames(2);
        H.Do(() => Deliver(new sync.MsgHit { playerID = 123, targetID = 456, hp = 0, damage = 100 }));
        H.Do(() =>
        {
            BattlePanel p = PanelManager.GetPanel<BattlePanel>();
            Assert.Equal(2, p.skin.transform.Cast<Transform>().Count(t => t.name == "Top(Clone)"));
            Assert.Equal("0:蓝", Part<Text>(p, "CampInfo/Camp2Text").text);
            Deliver(new battle.MsgBattleResult { winCamp = 1, coin = 100 });
        });
        Assert.True(H.Until(() => Shown<ResultPanel>()));
        Assert.Equal("100", H.Call(() => Part<Text>(PanelManager.GetPanel<ResultPanel>(), "CoinText").text));
    }

    class TestEffect : ImageEffectBase
    {
        public Material Made { get { return material; } }
    }

    [Fact]
    public void ImageEffectNeedsASupportedShaderAndRemakesItsMaterial()
    {
        // Three effects, each on a new GameObject: one with no shader, one whose shader is built
        // with false, and one whose shader is built with true.
        var effects = H.Call(() => new[] { null, new Shader("none", false), new Shader("gray", true) }.Select(shader =>
        {
            TestEffect e = new GameObject("effect camera").AddComponent<TestEffect>();
            e.shader = shader;
            return e;
        }).ToArray());
        H.Frames(1);
        H.Do(() =>
        {
            // A camera is on the GameObject after a frame although the test added none; the two
            // effects without a usable shader end up disabled.
            Assert.NotNull(effects[2].GetComponent<Camera>());
            Assert.False(effects[0].enabled);
            Assert.False(effects[1].enabled);
            Assert.True(effects[2].enabled);
            Material m = effects[2].Made;
            Assert.Same(effects[2].shader, m.shader);
            // The material is kept between reads. It compares equal to null once the effect is
            // disabled, though the reference is still held, and a new one is made on the next
            // read.
            Assert.Same(m, effects[2].Made);
            effects[2].enabled = false;
            Assert.True(m == null);
            Assert.NotSame(m, effects[2].Made);
        });
    }
}
