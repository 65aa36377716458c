using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using NorvelinMessage;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Each test drives the panel as the game and its user do: NorvelinAccount.Create(), the game's calls, clicks
// and typing, against the server stand-in reached as the HTTP proxy.
public class PanelTests : IDisposable
{
    private static readonly StandInServer server = new StandInServer(new IPEndPoint(IPAddress.Loopback, 0));
    private static readonly string demoPhone = StandInServer.DemoPhone.ToString();
    private readonly List<string> answers = new List<string>();
    private readonly StringWriter log = new StringWriter();
    private NorvelinAccount panel;

    public PanelTests()
    {
        HttpClient.DefaultProxy = new WebProxy("http://" + server.EndPoint);
        // A new folder per test keeps one test's sdk.cache from being read by another.
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "norvelin-tests", Guid.NewGuid().ToString());
        NorvelinAccount.data = new NorvelinAccount.Account { agreeProtocol = 1 };
        Console.SetOut(log);
    }

    public void Dispose()
    {
        Close();
        // Run(0) still runs frames while any live coroutine waits for a web request, so no request
        // is left pending into the next test.
        FrameLoop.Run(0);
    }

    // The game's panel goes before another is made.
    private void Close()
    {
        // With Unity's equality, a panel that has already destroyed itself counts as null and is
        // skipped.
        if (panel != null)
        {
            UnityEngine.Object.Destroy(panel.gameObject);
        }
    }

    /// <summary>
    /// With useGuest false, the guest button stays hidden, as GuestAndRandomLogin checks.
    /// </summary>
    private void Open(bool useGuest = true)
    {
        Close();
        panel = NorvelinAccount.Create();
        panel.Authorize(useGuest, answers.Add);
    }

    private static void Click(string name)
    {
        // A hidden control is not found, so clicking it throws and fails the test; Run(0) then
        // handles any web reply the click started.
        GameObject.Find(name).GetComponent<Button>().onClick.Invoke();
        FrameLoop.Run(0);
    }

    private static void Type(string name, string text)
    {
        // Only the text is stored; no change event runs.
        GameObject.Find(name).GetComponent<InputField>().text = text;
    }

    private static bool Shown(string name)
    {
        return GameObject.Find(name) != null;
    }

    /// <summary>
    /// Null while errBoard is hidden, so a test can check that a message has gone away.
    /// </summary>
    private static string Message => Shown("errBoard") ? GameObject.Find("errMsg").GetComponent<Text>().text : null;

    private AuthResult Answer => JsonConvert.DeserializeObject<AuthResult>(answers.Last());

    private void Login(string phone, string password)
    {
        Type("phone", phone);
        Type("password", password);
        Click("login_button");
        // Three seconds of game time lets timed waits after the reply finish.
        FrameLoop.Run(3);
    }

    private void Register(string phone, string password)
    {
        Click("account");
        Click("norvelin");
        Click("regist_button");
        Type("phone", phone);
        Type("password", password);
        Click("get_code");
        // The server keeps each code it sent under the phone number read as a number.
        Type("code", server.Codes[long.Parse(phone)]);
        Click("regist_button");
    }

    [Fact]
    public void ResumesBySavedPlatformOnceAutoLoginIsOn()
    {
        Open();
        Assert.True(Shown("main_login"));
        panel.ShowNorveLinEntry(true);
        Login(demoPhone, StandInServer.DemoPassword);
        Assert.True(panel == null);
        Assert.DoesNotContain(StandInServer.DemoPassword, File.ReadAllText(Path.Combine(Application.persistentDataPath, "sdk.cache")));

        // Only the in-memory account is cleared; sdk.cache stays in this test's folder.
        NorvelinAccount.data = new NorvelinAccount.Account();
        Open();
        Assert.True(Shown("main_login"));
        Close();

        panel = NorvelinAccount.Create();
        NorvelinAccount.ChangeConfigAutoLogin(true);
        panel.Authorize(true, answers.Add);
        FrameLoop.Run(3);
        // Two answers in all, from the first login and the automatic one: the opening with a fresh
        // account shows the main screen and answers nothing.
        Assert.Equal(2, answers.Count);
        Assert.Equal(("success", 2, "10000"), (Answer.result, Answer.platform, Answer.userid));
    }

    [Fact]
    public void UserProtocolIsAgreedOnTheWayToStartTheGame()
    {
        NorvelinAccount.data.agreeProtocol = 0;
        Open();
        Click("start_game");
        Assert.True(Shown("user_protocol") && !Shown("main_login"));
        // Rejecting returns to the main screen without reaching the entry board.
        Click("protocol_reject");
        Assert.True(Shown("main_login") && !Shown("user_protocol"));
        Assert.False(Shown("entry"));

        Click("start_game");
        Click("protocol_agree");
        Assert.True(Shown("entry") && !Shown("user_protocol"));
        NorvelinAccount.Account saved = new NorvelinAccount.Account();
        saved.Load(Application.persistentDataPath, "sdk.cache");
        Assert.Equal(1, saved.agreeProtocol);
    }

    [Fact]
    public void NorvelinLoginIgnoresEmptyFieldsAndShowsAWrongPassword()
    {
        Open();
        Click("account");
        Click("norvelin");
        // Empty fields leave the login board up and give no answer.
        Login("", "");
        Assert.True(Shown("login"));
        Login(demoPhone, "wrong");
        Assert.Equal("用户名或密码不正确", Message);
        Assert.True(Shown("login"));
        Assert.Empty(answers);

        Login(demoPhone, StandInServer.DemoPassword);
        Assert.Equal(("success", 2), (Answer.result, Answer.platform));
        Assert.True(panel == null);
    }

    [Fact]
    public void GuestAndRandomLogin()
    {
        Open(false);
        Click("account");
        // The guest button is hidden when Authorize is called with useGuest false.
        Assert.False(Shown("guest"));
        Click("cancel");

        Open();
        Click("account");
        Click("guest");
        // Platform 1 with the device's identifier as user ID marks the guest login.
        Assert.Equal((1, SystemInfo.deviceUniqueIdentifier), (Answer.platform, Answer.userid));
        Assert.True(panel == null);

        Open();
        Click("account");
        Click("random");
        Assert.Equal("success", Answer.result);
        Assert.True(Guid.TryParse(Answer.userid, out _));
    }

    [Fact]
    public void WeChatLogin()
    {
        Open();
        Click("account");
        Click("wechat");
        // The account label changes at once, but the answer comes only after frames run.
        Assert.Equal("WeChat", GameObject.Find("account_text").GetComponent<Text>().text);
        FrameLoop.Run(3);
        Assert.Equal(("success", 3, "wx_" + SystemInfo.deviceUniqueIdentifier), (Answer.result, Answer.platform, Answer.userid));
        Assert.Equal(3, NorvelinAccount.data.platform);
    }

    [Fact]
    public void CancelledLoginReturnsToTheMainScreen()
    {
        Open();
        Click("account");
        Click("cancel");
        Assert.Equal("cancel", Answer.result);
        // Cancelling answers the game with "cancel" but keeps the panel, unlike cancelling a
        // payment.
        Assert.True(Shown("main_login") && panel != null);
    }

    [Fact]
    public void VerificationCodeIsRefusedForABadNumber()
    {
        Open();
        Click("account");
        Click("norvelin");
        Click("regist_button");
        Type("phone", "12345");
        Click("get_code");
        Assert.Equal("手机号码不存在", Message);
        Type("phone", "13900000001");
        Click("get_code");
        Assert.Equal("电话已呼出，会告知验证码，请注意接听", Message);
        // The code is recorded under the number even though the user is told it arrives by call.
        Assert.True(server.Codes.ContainsKey(13900000001));
        FrameLoop.Run(30);
        // After thirty seconds of game time the message board is hidden again.
        Assert.Null(Message);
    }

    [Fact]
    public void RegisterThenLogin()
    {
        Open();
        Click("account");
        Click("norvelin");
        Click("regist_button");
        Type("phone", "13900000002");
        Type("password", "first");
        Click("get_code");
        Type("code", "wrong");
        Click("regist_button");
        Assert.Equal("手机验证码错误", Message);
        Type("code", server.Codes[13900000002]);
        Click("regist_button");
        Assert.Equal("success", Answer.result);
        // New accounts get IDs above the demo account's 10000.
        Assert.True(long.Parse(Answer.userid) > 10000);
        Assert.True(Shown("main_login"));

        Register("13900000002", "again");
        Assert.Equal("手机号码已存在", Message);

        Open();
        Click("account");
        Click("norvelin");
        Login("13900000002", "first");
        // The refused second registration adds no answer, so the two answers come from the
        // registration and this login.
        Assert.Equal(2, answers.Count);
        Assert.Equal(("success", 2), (Answer.result, Answer.platform));
    }

    [Fact]
    public void ChangePasswordThenLogin()
    {
        Open();
        Register("13900000003", "first");
        Click("account");
        Click("norvelin");
        Click("forget_password");
        // A number with no account still gets a code; only the change itself is refused.
        Type("phone", "13900000009");
        Click("get_code");
        Type("code", server.Codes[13900000009]);
        Click("change_button");
        Assert.Equal("用户不存在", Message);

        Type("phone", "13900000003");
        Type("password", "second");
        Click("get_code");
        Type("code", server.Codes[13900000003]);
        Click("change_button");
        Assert.Equal(2, answers.Count);
        Assert.Equal(("success", 2), (Answer.result, Answer.platform));
        // The new password is what the panel keeps in the account.
        Assert.Equal("second", NorvelinAccount.data.passwd);
    }

    [Fact]
    public void ChangeAccountWhileSigningIn()
    {
        Open();
        Click("account");
        Click("norvelin");
        Type("phone", demoPhone);
        Type("password", StandInServer.DemoPassword);
        // No frames run after this click, so the sign-in is still under way when the account is
        // changed.
        Click("login_button");
        Assert.Equal(demoPhone, GameObject.Find("account_text").GetComponent<Text>().text);
        Click("change_account");
        FrameLoop.Run(5);
        Assert.True(Shown("entry") && !Shown("changeAccount"));
        // Even after five seconds, the abandoned sign-in never answers the game.
        Assert.Empty(answers);
    }

    [Fact]
    public void PayWithAlipayAndWeChatSignsTheOrderAndTheAppsAnswerUnpaid()
    {
        // Payments use this account ID, which appears in the logged order.
        NorvelinSDK.getInstance().AccountID = "10000";
        Open();
        panel.Pay("gem_60", "consumable", "order-7");
        Assert.Equal("6.00", GameObject.Find("price").GetComponent<Text>().text);
        Click("alipay");
        // The order string carries the account ID, the product's subject and the game's order ID.
        Assert.Contains("Alipay: unpaid (out_trade_no=1001-10000-60%20Gems-order-7&subject=60%20Gems", log.ToString());
        Assert.True(Shown("main_login") && !Shown("pay"));

        panel.Pay("gem_300", "consumable", "order-8");
        Click("wxpay");
        Assert.Contains("WeChat pay: unpaid (prepay wx", log.ToString());
        // A payment the app leaves unpaid gives the game no answer.
        Assert.Empty(answers);

        panel.Pay("no_such_product", "consumable", "order-9");
        Click("alipay");
        panel.Pay("no_such_product", "consumable", "order-9");
        Click("wxpay");
        // Each payment way answers an unknown product with a sign error, two answers in all.
        Assert.Equal(2, answers.Count(a => a.Contains("Sign Error")));

        panel.Pay("gem_60", "consumable", "order-10");
        Click("cancel");
        Assert.Equal("cancel", Answer.result);
        // Cancelling a payment answers "cancel" and destroys the panel.
        Assert.True(panel == null);
    }

    [Fact]
    public void ShareToMessageAndTimeline()
    {
        Open();
        panel.Share();
        Click("message");
        panel.Share();
        Click("timeline");
        panel.Share();
        Click("cancel");
        Assert.Contains("WeChat share to MESSAGE: done", log.ToString());
        Assert.Contains("WeChat share to TIMELINE: done", log.ToString());
        // Cancelling the share choice returns to the main screen.
        Assert.True(Shown("main_login") && !Shown("share"));
    }

    [Fact]
    public void GuestIsBoundToANorvelinAccountAndANonGuestIsRefused()
    {
        Open();
        Click("account");
        Click("guest");
        string guestToken = null;
        GarnorexTokenRequest tokenRequest = new GarnorexTokenRequest { userid = SystemInfo.deviceUniqueIdentifier, platform = GameConstants.WebAPIDistributionCode };
        // Run(0) below waits for the token request, so guestToken is set before it is used.
        HttpRequest.getInstance().Request<char[]>(tokenRequest, token => guestToken = new string(token));
        FrameLoop.Run(0);

        bool quit = false;
        Application.quitting += () => quit = true;
        Close();
        panel = NorvelinAccount.Create();
        panel.GuestToNorvelinAccount(StandInServer.GarnorexId(SystemInfo.deviceUniqueIdentifier), guestToken);
        Login(demoPhone, StandInServer.DemoPassword);
        Assert.Equal("小游帐号绑定成功，请重新登陆", Message);
        Click("errBoard");
        Assert.True(quit);

        Close();
        panel = NorvelinAccount.Create();
        // Platform 2 is the one a Norvelin login answers with, not the guest's 1, so the binding
        // is refused.
        NorvelinAccount.data.platform = 2;
        panel.GuestToNorvelinAccount("GX1", "token");
        FrameLoop.Run(0);
        Assert.Equal("小游账号登陆失败", Message);
    }

    [Fact]
    public void PayMessageAndNorvelinEntryShownByTheGame()
    {
        Open();
        panel.ShowPayMsg("Payment received");
        Assert.Equal("Payment received", Message);
        Click("errBoard");
        // Clicking the message board closes the whole panel.
        Assert.True(panel == null);

        NorvelinAccount.data.mobilePhone = StandInServer.DemoPhone;
        Open();
        panel.ShowNorveLinEntry(false);
        // With the entry shown this way, there is no close button and the saved phone fills the
        // phone field.
        Assert.True(Shown("login") && !Shown("close"));
        Assert.Equal(demoPhone, GameObject.Find("phone").GetComponent<InputField>().text);
    }
}
