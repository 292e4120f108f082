/*
 * Drives separate game processes through Client. Each LoggedIn client has a fresh account on the
 * shared in-process server. Commands go in through Send, and Show or ShowUntil read back the
 * printed screen, whose lines name objects with their text, sprite, fill or position. Send does
 * not wait, so a click usually follows a ShowUntil that has already seen its target. Two-client
 * tests act on one client and check the other's screen, which shows the server passed the change
 * on. Coord turns a screen line back into numbers for the movement checks.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using Xunit;

// The lobby, the room and the battle, with one client and with two.
public class BattleJobTests
{
    // From the home screen: a room of one, started; the battle has begun.
    static string StartAlone(Client c)
    {
        // Each ShowUntil waits for the next button before it is clicked; the last one returns the
        // first screen that lists the fire button, by which time the aim panel has also been seen.
        c.Send("click FightBtn");
        c.ShowUntil("CtrlBox/CreateButton");
        c.Send("click Box/CtrlBox/CreateButton");
        c.ShowUntil("StartButton");
        c.Send("click RoomPanel(Clone)/Box/CtrlBox/StartButton");
        c.ShowUntil("AimPanel(Clone)/Box");
        return c.ShowUntil("JoystickPanel(Clone)/FireBtn");
    }

    static float Coord(string screen, string obj, int axis)
    {
        // Matches a line such as Tank_7 (1.00, 0.00, 20.00) y=180.00: groups 1 to 3 are the
        // position and group 4 the y= value, so axis 0, 1 and 2 pick x, y and z, and axis 3 picks
        // 180.00 here. The name is escaped because paths contain parentheses.
        Match m = Regex.Match(screen, Regex.Escape(obj) + " \\(([-\\d.]+), ([-\\d.]+), ([-\\d.]+)\\) y=([-\\d.]+)");
        Assert.True(m.Success, obj + " not on screen:\n" + screen);
        // Invariant culture, so the dot in the printed numbers parses on any locale.
        return float.Parse(m.Groups[axis + 1].Value, CultureInfo.InvariantCulture);
    }

    [Fact]
    public void LobbyAndRoomWithTwoPlayers()
    {
        using (Client a = Client.LoggedIn())
        using (Client b = Client.LoggedIn())
        {
            a.Send("click FightBtn");
            // Either of two second counts is accepted, so a second passing before the screen is
            // read does not fail the test.
            Assert.Matches("ReflashButton/Text \"刷新\\((29|30)s\\)\"", a.ShowUntil("ReflashButton/Text", 5));
            a.Send("click Box/CtrlBox/CreateButton");
            string screen = a.ShowUntil("OwnerText \"房主\"");
            Assert.Contains("CampText \"红\"", screen);

            b.Send("click FightBtn");
            // The room number is read from b's room list and then clicked as the list entry named
            // by that number.
            string id = Regex.Match(b.ShowUntil("IdText \"房间"), "IdText \"房间(\\d+)\"").Groups[1].Value;
            b.Send("click Room(Clone)/" + id);
            screen = b.ShowUntil("CampText \"蓝\"");
            Assert.Contains("CampText \"红\"", screen);
            Assert.Contains("CampText \"蓝\"", a.ShowUntil("CampText \"蓝\""));
            b.Send("click RoomPanel(Clone)/Box/CtrlBox/StartButton");
            b.ShowUntil("\"只有房主才能开始战斗\"");
            b.Send("click AlertPanel(Clone)/OkBtn", "click RoomPanel(Clone)/Box/CloseBtn");
            // Show(1) waits a second, long enough for b's leaving to reach a's screen as well.
            Assert.DoesNotContain("RoomPanel", b.Show(1));
            Assert.DoesNotContain("CampText \"蓝\"", a.Show(1));

            // the room goes with its last player; joining it then fails
            a.Send("click RoomPanel(Clone)/Box/CloseBtn");
            Assert.DoesNotContain("RoomPanel", a.Show(1));
            b.Send("click Room(Clone)/" + id);
            b.ShowUntil("\"房间不存在\"");
            b.Send("click AlertPanel(Clone)/OkBtn", "click RoomListPanel(Clone)/Box/CloseBtn");
            Assert.DoesNotContain("RoomListPanel", b.Show(1));
        }
    }

    [Fact]
    public void BattleEntryShootAndRobot()
    {
        using (Client c = Client.LoggedIn())
        {
            string screen = StartAlone(c);
            Assert.Contains(c.Lines(), l => l.Contains("播放背景音乐 Sound/6"));
            // The first Tank_ name on the screen is taken as the player's own; the next line
            // expects it with skin 1(Clone).
            string me = Regex.Match(screen, "Tank_\\d+ ").Value.Trim();
            Assert.Matches(me + " \\(.*\\[1\\(Clone\\)\\]", screen);
            Assert.Matches("Tank_100001 .*\\[\\d\\(Clone\\)\\]", screen);
            Assert.Matches("HpBar/HpText \"hp:\\d+\"", screen);
            Assert.Contains("Camp1Text \"红:1\"", screen);
            Assert.Contains("Camp2Text \"1:蓝\"", screen);
            Assert.Contains("AimPanel(Clone)/Box", screen);

            // Holds Space for a tenth of a second, then waits up to five seconds for a Top(Clone)
            // fill line.
            c.Send("key Space 0.1");
            c.ShowUntil("Top(Clone)/Fill fill=", 5);
            // the robot, hosted here, finds this tank and fires on it
            c.ShowUntil("HpBar/Fill fill=", 20);
        }
    }

    [Fact]
    public void GmWinShowsResultAndOkReturnsHome()
    {
        using (Client c = Client.LoggedIn("BattleGm"))
        {
            StartAlone(c);
            c.ShowUntil("PreparePanel(Clone)/Box2");
            c.Send("wait 1", "gui 战斗胜利");
            string screen = c.ShowUntil("ResultPanel(Clone)/OkBtn");
            Assert.Contains("WinImage/Text \"胜利\"", screen);
            Assert.Contains("StoryText \"1天\"", screen);
            Assert.Contains("ResultPanel(Clone)/CoinText \"100\"", screen);
            c.Send("click ResultPanel(Clone)/OkBtn");
            screen = c.ShowUntil("CoinText \"1100\"");
            Assert.Contains("ScoreText \"1胜 0负\"", screen);
            Assert.DoesNotContain("BattlePanel", screen);
            Assert.DoesNotContain("Tank_", screen);
            Assert.DoesNotContain("Mask/Panel", c.Show(2));
        }
    }

    [Fact]
    public void GmLoseShowsLostResult()
    {
        using (Client c = Client.LoggedIn("BattleGm"))
        {
            StartAlone(c);
            c.ShowUntil("PreparePanel(Clone)/Box2");
            c.Send("wait 1", "gui 战斗失败");
            string screen = c.ShowUntil("ResultPanel(Clone)/OkBtn");
            Assert.Contains("LostImage/Text \"失败\"", screen);
            Assert.DoesNotContain("WinImage", screen);
        }
    }

    [Fact]
    public void OtherPlayersTankMovesAndFiresThere()
    {
        using (Client a = Client.LoggedIn())
        using (Client b = Client.LoggedIn())
        {
            a.Send("click FightBtn");
            a.ShowUntil("CtrlBox/CreateButton");
            a.Send("click Box/CtrlBox/CreateButton");
            a.ShowUntil("StartButton");
            b.Send("click FightBtn");
            string id = Regex.Match(b.ShowUntil("IdText \"房间"), "IdText \"房间(\\d+)\"").Groups[1].Value;
            b.Send("click Room(Clone)/" + id);
            a.ShowUntil("CampText \"蓝\"");
            a.Send("click RoomPanel(Clone)/Box/CtrlBox/StartButton");
            string sb = b.ShowUntil("JoystickPanel(Clone)/FireBtn");
            a.ShowUntil("JoystickPanel(Clone)/FireBtn");
            // b's own tank is the one b's screen shows at z 20.00; Split keeps only its name.
            string bTank = Regex.Match(sb, "Tank_\\d+ \\([-\\d.]+, [-\\d.]+, 20.00\\)").Value.Split(' ')[0];

            // One second of W must bring b's tank 4 to 5 units lower in z, both on a after two
            // seconds for the sync and on b itself.
            float z = Coord(a.Show(), bTank, 2);
            b.Send("key W 1");
            string sa = a.Show(2);
            Assert.InRange(z - Coord(sa, bTank, 2), 4f, 5f);
            Assert.InRange(z - Coord(b.Show(), bTank, 2), 4f, 5f);

            b.Send("key Space 0.1");
            sa = a.ShowUntil("Fire(Clone)", 5);
            Assert.Contains("HpText \"hp:", sa);
            // The shot lands on a: its fill drops to 0.80 within five seconds.
            a.ShowUntil("HpBar/Fill fill=0.80", 5);

            // on b: the joystick turns the tank, the turret drag the camera, a held FireBtn aims
            float y = Coord(b.Show(), bTank, 3);
            // Axis 3 of Coord is the y= value, which must change once the joystick is dragged
            // sideways; the camera check below reads axis 0, its x.
            b.Send("drag Joystick 100 0");
            sb = b.Show(1.5f);
            Assert.NotEqual(y, Coord(sb, bTank, 3));
            float cam = Coord(sb, "Main Camera", 0);
            b.Send("drag TurretScroll 100 0");
            Assert.NotEqual(cam, Coord(b.Show(1.5f), "Main Camera", 0));
            // Holding the fire button brings up the cancel button; entering it and then releasing
            // fire must remove it again.
            b.Send("press JoystickPanel(Clone)/FireBtn");
            b.ShowUntil("JoystickPanel(Clone)/CancelBtn", 3);
            b.Send("enter JoystickPanel(Clone)/CancelBtn", "release JoystickPanel(Clone)/FireBtn");
            Assert.DoesNotContain("CancelBtn", b.Show());
        }
    }

    [Fact]
    public void OfflineBattleRunsWithoutServer()
    {
        // Port 1 with BattleTest added: the screen goes straight to a battle holding tanks 123 and
        // 456, with no login panel.
        using (var c = new Client(1, "BattleTest"))
        {
            string screen = c.ShowUntil("PreparePanel(Clone)/Box1");
            Assert.DoesNotContain("LoginPanel", screen);
            Assert.Contains("Tank_123", screen);
            Assert.Contains("Tank_456", screen);
            c.ShowUntil("JoystickPanel(Clone)/FireBtn", 5);
            float y = Coord(c.Show(), "Tank_123", 3);
            c.Send("key A 1");
            Assert.NotEqual(y, Coord(c.Show(1.5f), "Tank_123", 3));
            // The -- objects line confirms show ran before quit. Dispose then closes input and
            // waits for the exit, so the whole output is in before it is scanned.
            c.Send("show", "quit");
            c.Expect("-- objects");
            c.Dispose();
            Assert.DoesNotContain(c.Lines(), l => l.Contains("Exception") || l.Contains("Socket"));
        }
    }
}
