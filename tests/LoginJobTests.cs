/*
 * Drives the game through Client sessions that send typed and clicked commands and read back the
 * screen as text. The tests cover start-up, registration, login, a second login kicking the first,
 * and the server going away. Each step waits with ShowUntil for a marker string and then asserts
 * on the screen text it returned. Most clients take no port. The start-up test points at a port
 * nothing listens on. The kick test starts its own GameServer.Server on a free port so it can stop
 * that server partway through.
 */
using System.Net;
using System.Net.Sockets;
using Xunit;

// Start-up, register, log in, kick and disconnect, each from README's start: example/ against the server stand-in.
public class LoginJobTests
{
    /// <summary>
    /// Binds a listener to port 0 so the OS picks a free loopback port, reads that port back, then
    /// stops the listener, so a connect made right after it finds nothing listening.
    /// </summary>
    static int ClosedPort()
    {
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    [Fact]
    public void StartUpShowsLoginAndNoServerAlertsBackToLogin()
    {
        using (var c = new Client(ClosedPort()))
        {
            // Each Expect names a line that start-up must produce: four config tables and then the
            // background music, all before the login box is waited on.
            foreach (string table in new[] { "Tank", "Story", "StrengthenCost", "Test" }) c.Expect("获取配置文件 CfgJson/" + table);
            c.Expect("播放背景音乐 Sound/BeiZhanMiLu");
            string screen = c.ShowUntil("LoginBox/RegisterBtn");
            Assert.Contains("LoginBox/IdInput", screen);
            Assert.Contains("LoginBox/PwInput", screen);
            Assert.Contains("LoginBox/LoginBtn", screen);

            // With nothing behind the port, the login click must raise the connection alert, and
            // OK must leave the login box with no AlertPanel over it.
            c.Send("click LoginBox/LoginBtn");
            c.ShowUntil("\"连接失败或断开了\"");
            c.Send("click AlertPanel(Clone)/OkBtn");
            screen = c.ShowUntil("LoginBox/IdInput");
            Assert.DoesNotContain("AlertPanel", screen);
        }
    }

    [Fact]
    public void RegisterFillsLoginAndShowsServerErrors()
    {
        using (var c = new Client())
        {
            // Register returns the account it created. Success closes RegisterPanel and fills the
            // login id input with that account, shown in brackets.
            string account = c.Register(TestServer.NewAccount());
            string screen = c.ShowUntil("注册成功，请记住用户名 " + account);
            Assert.DoesNotContain("RegisterPanel", screen);
            Assert.Contains("LoginBox/IdInput [" + account + "]", screen);
            c.Send("click AlertPanel(Clone)/OkBtn");

            c.Send("click LoginBox/RegisterBtn");
            c.ShowUntil("RegisterPanel(Clone)/RegisterBtn");
            // Different password and repeat fields with a fresh name give the mismatch alert. The
            // panel stays open, so the name can be switched to the taken account, which gives the
            // exists alert with RegisterPanel still on screen.
            c.Send("type RegisterPanel(Clone)/IdInput " + TestServer.NewAccount(), "type RegisterPanel(Clone)/PwInput a",
                "type RegisterPanel(Clone)/RepInput b", "click RegisterPanel(Clone)/RegisterBtn");
            c.ShowUntil("\"两次密码不一致\"");
            c.Send("click AlertPanel(Clone)/OkBtn", "type RegisterPanel(Clone)/IdInput " + account, "click RegisterPanel(Clone)/RegisterBtn");
            Assert.Contains("RegisterPanel", c.ShowUntil("\"用户名已存在\""));
        }
    }

    [Fact]
    public void LoginOpensHomeAndWrongPasswordAlerts()
    {
        using (var c = new Client())
        {
            string account = c.Register(TestServer.NewAccount());
            c.Send("click AlertPanel(Clone)/OkBtn");
            // A wrong password alerts and keeps the login screen. The right one replaces
            // LoginPanel with HomePanel.
            c.Login(account, "wrong");
            c.ShowUntil("\"用户名或密码错误\"");
            c.Send("click AlertPanel(Clone)/OkBtn");
            c.Login(account);
            string screen = c.ShowUntil("HomePanel(Clone)/PlayerBox/IDText");
            Assert.DoesNotContain("LoginPanel", screen);
        }
    }

    [Fact]
    public void KickAndDisconnectAlertThenLogin()
    {
        // Port 0 lets the server take any free port. Start returns the bound port, and both
        // clients use it.
        var server = new GameServer.Server();
        int port = server.Start(0);
        using (var first = new Client(port))
        using (var second = new Client(port))
        {
            string account = first.Register(TestServer.NewAccount());
            first.Send("click AlertPanel(Clone)/OkBtn");
            first.Login(account);
            first.ShowUntil("HomePanel");
            // Logging in the same account on the second client kicks the first, whose OK then
            // returns it to login without HomePanel.
            second.ShowUntil("LoginBox/LoginBtn");
            second.Login(account);
            second.ShowUntil("HomePanel");
            first.ShowUntil("\"被踢下线了\"");
            first.Send("click AlertPanel(Clone)/OkBtn");
            Assert.DoesNotContain("HomePanel", first.ShowUntil("LoginBox/LoginBtn"));

            // Stopping the server drops the second client, which alerts and returns to login.
            server.Stop();
            second.ShowUntil("\"连接失败或断开了\"");
            second.Send("click AlertPanel(Clone)/OkBtn");
            Assert.DoesNotContain("HomePanel", second.ShowUntil("LoginBox/LoginBtn"));
        }
    }
}
