/*
 * Logs in a fresh account for each test through Client.LoggedIn and checks what the home screen
 * then prints. The checks cover starting coin 1000, no wins or losses, the tank list and stats,
 * the name panel, the opening story and the strengthen panel. The strengthen test follows coin and
 * cost through several upgrades until the coin runs out.
 */
using System.Text.RegularExpressions;
using Xunit;

// The home screen, name, story and strengthen after a new account logs in.
public class HomeJobTests
{
    [Fact]
    public void HomeShowsPlayerTanksAndButtons()
    {
        using (Client c = Client.LoggedIn())
        {
            string screen = c.ShowUntil("ShowingTank");
            Assert.Matches("IDText \"ID:\\d+\"", screen);
            Assert.Contains("CoinText \"1000\"", screen);
            Assert.Contains("ScoreText \"0胜 0负\"", screen);
            Assert.Contains("TimeText \"1942年03月01日\"", screen);
            Assert.Contains("Content/1 sprite=2", screen);
            Assert.Contains("Content/4 sprite=lock", screen);
            Assert.Contains("TankBox/ReloadTimeText \"1.50秒\"", screen);
            Assert.Contains("TankBox/MoveSpeedText \"4.5米/秒\"", screen);
            Assert.Contains("TipBox/TipText \"打几场仗，让剧情时间推进到三月三日\"", screen);
            Assert.Matches("ShowingTank .*\\[1\\(Clone\\)\\]", screen);

            // Clicking Content/1/1 switches the showing tank to skin 2 and its reload text to
            // 2.00.
            c.Send("click Content/1/1");
            Assert.Matches("ShowingTank .*\\[2\\(Clone\\)\\]", c.ShowUntil("TankBox/ReloadTimeText \"2.00秒\""));
            c.Send("click BtnBox/Btn4");
            c.ShowUntil("\"功能尚未开放\"");
            c.Send("click AlertPanel(Clone)/OkBtn", "click BtnBox/Btn3");
            c.ShowUntil("HelpPanel(Clone)/OkBtn");
            c.Send("click HelpPanel(Clone)/OkBtn");
            Assert.DoesNotContain("HelpPanel", c.Show());
        }
    }

    [Fact]
    public void NewAccountSetsAName()
    {
        using (Client c = Client.LoggedIn())
        {
            // The id comes from the screen that shows the name panel; a new account's default name
            // is player followed by that id.
            string id = Regex.Match(c.ShowUntil("SetNamePanel"), "\"ID:(\\d+)\"").Groups[1].Value;
            Assert.Contains("SetNamePanel(Clone)/NameText \"player" + id + "\"", c.Show());
            c.Send("click SetNamePanel(Clone)/ChangeBtn");
            // The changed name must differ from the default and show on both the name panel and
            // the player box.
            string screen = c.Show(1);
            string name = Regex.Match(screen, "SetNamePanel\\(Clone\\)/NameText \"([^\"]*)\"").Groups[1].Value;
            Assert.NotEqual("player" + id, name);
            Assert.Contains("PlayerBox/NameText \"" + name + "\"", screen);
            c.Send("click SetNamePanel(Clone)/OkBtn");
            Assert.DoesNotContain("SetNamePanel", c.Show());
        }
    }

    [Fact]
    public void FirstStoryShowsEachTipThenCloses()
    {
        using (Client c = Client.LoggedIn())
        {
            string screen = c.Show(0);
            Assert.Contains("StoryPanel(Clone)/Text \"一九四二年春，战线推进到了平原。\"", screen);
            Assert.Contains("StoryPanel(Clone)/Image sprite=story1", screen);
            // The second line follows within five seconds, and 3.5 seconds later the story panel
            // and its mask are gone.
            c.ShowUntil("StoryPanel(Clone)/Text \"你刚从训练营结业，分到了自己的第一辆坦克。\"", 5);
            screen = c.Show(3.5f);
            Assert.DoesNotContain("StoryPanel", screen);
            Assert.DoesNotContain("PanelSceneMask", screen);
        }
    }

    [Fact]
    public void StrengthenRaisesAStatUntilCoinRunsOut()
    {
        using (Client c = Client.LoggedIn())
        {
            c.Send("click TankBox/StrengthenBtn");
            string screen = c.ShowUntil("AttackBox/CostText");
            Assert.Contains("AttackBox/ValText \"20\"", screen);
            Assert.Contains("AttackBox/CostText \"100\"", screen);
            Assert.Contains("ReloadBox/ValText \"1.50秒\"", screen);
            Assert.Contains("SpeedBox/ValText \"4.5米/秒\"", screen);

            // Two clicks sent together, yet the coin drops by one cost only: 1000 to 900, attack
            // 20 to 25, and the next cost doubles to 200.
            c.Send("click Box/AttackBtn", "click Box/AttackBtn");
            screen = c.ShowUntil("\"强化成功\"");
            screen = c.ShowUntil("AttackBox/CostText \"200\"");
            Assert.Contains("AttackBox/ValText \"25\"", screen);
            Assert.Contains("CoinText \"900\"", screen);

            // The three upgrades together cost 300, taking the coin from 900 to 600, with reload
            // 1.50 to 1.35, max hp to 120 and speed 4.5 to 5.0.
            c.Send("click Box/ReloadBtn", "wait 0.5", "click Box/MaxHpBtn", "wait 0.5", "click Box/SpeedBtn");
            screen = c.ShowUntil("SpeedBox/ValText \"5.0米/秒\"");
            Assert.Contains("ReloadBox/ValText \"1.35秒\"", screen);
            Assert.Contains("MaxHpBox/ValText \"120\"", screen);
            Assert.Contains("CoinText \"600\"", screen);

            // Attack at 200 and then 400 spends the last 600 and reaches 35 with cost 800; the
            // third click finds no coin left.
            c.Send("click Box/AttackBtn", "wait 0.5", "click Box/AttackBtn", "wait 0.5", "click Box/AttackBtn");
            screen = c.ShowUntil("\"金币不足\"", 15);
            Assert.Contains("AttackBox/ValText \"35\"", screen);
            Assert.Contains("AttackBox/CostText \"800\"", screen);
            Assert.Contains("CoinText \"0\"", screen);
            Assert.DoesNotContain("PanelSceneMask", c.Show(3));
        }
    }
}
