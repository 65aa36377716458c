/*
 * Runs an account panel for a game. It restores login settings from sdk.cache under the persistent
 * data path, asks the player to accept a user protocol, and then routes sign-in to guest,
 * random-guest, phone-and-password or WeChat flows. Each outcome goes to the callback given to
 * Authorize as a JSON string. Awake wires the subpanels' events to handlers here; these send
 * requests through the HttpRequest singleton and wait for answers in coroutines, while the static
 * data object, shared by every instance, is written back to the cache after most choices. The
 * panel also starts Alipay and WeChat payments, WeChat sharing, and a flow that binds a guest
 * account to a phone account through two web services.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Collections;
using System.Collections.Generic;

using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

using Newtonsoft.Json;
using UnityEngine.Networking;

/// <summary>
/// Coordinates the subpanels below: only one of them is meant to be visible at a time, with
/// main_login and dark_background swapped by MainShow and MainHide, and errBoard used as a shared
/// message area with a 30-second timeout.
/// </summary>
public class NorvelinAccount : UGUI.UIPanel
{
	#region Parameters

	[SerializeField]
	private Norvelin_Entry entry;
	[SerializeField]
	private Norvelin_Login login;
	[SerializeField]
	private Norvelin_Regist regist;
	[SerializeField]
	private Norvelin_ChangePwd changePwd;
	[SerializeField]
	private Norvelin_ChangeAccount changeAccount;
	[SerializeField]
	private Norvelin_Pay pay;
	[SerializeField]
	private Norvelin_Share share;

	/// <summary>
	/// Shared message board for all error and status texts; its Button gets extra click listeners
	/// in the pay and binding flows.
	/// </summary>
	[SerializeField]
	private GameObject errBoard;
	[SerializeField]
	private Text errMsg;

	[SerializeField]
	private RectTransform background;
	[SerializeField]
	private GameObject main_login;

	[SerializeField]
	private Image dark_background;

	[SerializeField]
	private Button account;

	[SerializeField]
	private Button user_protocol_button;

	[SerializeField]
	private Button start_game;

	[SerializeField]
	private GameObject user_protocol;
	[SerializeField]
	private Button protocol_agree;
	[SerializeField]
	private Button protocol_reject;

	/// <summary>
	/// Resource path of the panel prefab that Create instantiates.
	/// </summary>
	private static readonly string UI_PATH = "UGUI/NorvelinSDK/U_NorvelinSDK";

    /// <summary>
    /// Static, so every panel instance reads and writes the same cached settings; Awake reloads it
    /// from disk whenever a panel is created.
    /// </summary>
    public static Account data = new Account();
	/// <summary>
	/// Settings persisted as JSON in sdk.cache: auto-login flag, phone number, password, chosen
	/// platform and protocol consent.
	/// </summary>
	public class Account
	{
		public bool autoLogin;
		/// <summary>
		/// Zero means no phone is known; the login handlers refuse a zero number.
		/// </summary>
		public long mobilePhone;
		[JsonIgnore]
		public string passwd = string.Empty;
		// sdk.cache keeps the password encrypted with a key of this device's, not in plain text.
		[JsonProperty("passwd")]
		private string sealedPasswd
		{
			// Runs on every Save, and each call gets a fresh random IV from Aes.Create, so the
			// stored text changes even when the password does not.
			get { return Seal(passwd); }
			// Runs during deserialization in Load, so cache.passwd already holds the plain
			// password when it is copied.
			set { passwd = Unseal(value); }
		}
		/// <summary>
		/// Authorize also treats 5 as Weibo and 6 as Ali, which this list does not cover.
		/// </summary>
		public int platform = 0;//0 未选择 1 游客 2 小游 3 WeChat 4 QQ
		/// <summary>
		/// 0 means the protocol has not been accepted; OnUserProtocolButtonAgree sets 1, and the
		/// start and account buttons open the protocol while it is 0.
		/// </summary>
		public int agreeProtocol = 0;

		public void Load(string path, string filename)
        {
            FileInfo fileInfo = new FileInfo(path + "//" + filename);

            // With no cache file every field keeps its current value, which after startup are the
            // defaults above.
            if (fileInfo.Exists)
            {
                StreamReader reader = fileInfo.OpenText();
                string jsonCache = reader.ReadToEnd();
                try
                {
                    // A malformed file throws here and the empty catch leaves all fields
                    // untouched; a null result (for example an empty file) is also ignored.
                    Account cache = JsonConvert.DeserializeObject<Account>(jsonCache);
                    if (cache != null)
                    {
                        this.mobilePhone = cache.mobilePhone;
                        this.passwd = cache.passwd;
                        this.autoLogin = cache.autoLogin;
                        this.autoLogin = false; //Override sdk saved auto login at first
                        this.platform = cache.platform;
                        this.agreeProtocol = cache.agreeProtocol;
                    }
                }
                catch (Exception)
                {
                }
                // Closed after the try, so the file is released whether parsing succeeded or not.
                reader.Close();
                reader.Dispose();
            }
        }

        public void Save(string path, string filename)
        {
            // Creates the folder first, since CreateText fails when the directory is missing.
            DirectoryInfo directory = new DirectoryInfo(path);
            if (!directory.Exists)
            {
                directory.Create();
            }

            FileInfo fileInfo = new FileInfo(path + "//" + filename);
            // CreateText truncates any existing file, so each save replaces the whole cache.
            StreamWriter writer = fileInfo.CreateText();
            writer.WriteLine(JsonConvert.SerializeObject(this));
            writer.Close();
            writer.Dispose();
        }

        /// <summary>
        /// SHA-256 of the UTF-8 DeviceID gives a 32-byte key, so this is AES-256 with the default
        /// CBC mode and PKCS7 padding; a cache can only be opened again with the same DeviceID.
        /// </summary>
        private static Aes DeviceAes()
        {
            Aes aes = Aes.Create();
            aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(NorvelinSDK.getInstance().DeviceID));
            return aes;
        }

        private static string Seal(string text)
        {
            using (Aes aes = DeviceAes())
            {
                byte[] plain = Encoding.UTF8.GetBytes(text);
                // Output is "IV:cipher", both Base64; a 16-byte IV is always 24 Base64 characters,
                // and Base64 never contains ':', so Unseal's split yields exactly those two parts.
                return Convert.ToBase64String(aes.IV) + ":" + Convert.ToBase64String(aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length));
            }
        }

        // A cache written before in plain text is read as it is, and sealed when it is saved again.
        private static string Unseal(string text)
        {
            try
            {
                using (Aes aes = DeviceAes())
                {
                    // A plain-text password without ':' leaves parts with one element, so parts[1]
                    // throws and the catch returns the text unchanged.
                    string[] parts = text.Split(':');
                    byte[] cipher = Convert.FromBase64String(parts[1]);
                    // Decrypts with the key from DeviceAes and the IV read back from the first
                    // part, not the random IV that Aes.Create just generated.
                    return Encoding.UTF8.GetString(aes.CreateDecryptor(aes.Key, Convert.FromBase64String(parts[0])).TransformFinalBlock(cipher, 0, cipher.Length));
                }
            }
            catch (Exception)
            {
                // Any failure, whether a bad format, bad Base64 or a wrong key, returns the input
                // as the password.
                return text;
            }
        }
	}

	/// <summary>
	/// Starts as a no-op so ExecOnResponse can invoke it before Authorize has supplied a callback.
	/// </summary>
	private event System.Action<string> onResponse = (resp) => {
	};

	/// <summary>
	/// Records which button opened the protocol screen, so that agreeing can resume that button's
	/// action.
	/// </summary>
	private enum EnterProtocolType
	{
		start_button,
		account_button,
		protocol_button,
	}

    private EnterProtocolType mEnterProtocolType = EnterProtocolType.protocol_button;

    /// <summary>
    /// Passed to entry.Show to choose whether the guest option is offered.
    /// </summary>
    private bool mUseGuest = false;

	/// <summary>
	/// Null while a phone login is pending; waitToLogin polls it.
	/// </summary>
	private NorvelinMessage.LogonResult loginResult;

	#endregion

	#region Unity Callback

	protected static string Path
    {
        get { return Application.persistentDataPath; }
    }

    /// <summary>
    /// Saves straight away so the flag survives a restart, although Load replaces the saved value
    /// with false when the file is read.
    /// </summary>
    public static void ChangeConfigAutoLogin(bool auto)
	{
		data.autoLogin = auto;
		data.Save(Path, "sdk.cache");
	}

    public static NorvelinAccount Create()
    {
        return UGUI.UIUtil.CreatePanelUI<NorvelinAccount>(UI_PATH, UGUI.CanvasManager.Layer.SceneUI);
    }

	/// <summary>
	/// The cache is loaded before any handler is wired, so every flow below sees the restored
	/// settings; every subpanel and the message board start hidden.
	/// </summary>
	protected void Awake()
    {
		data.Load(Path, "sdk.cache");

		entry.onNorveLinEntry += onNorveLinEntry;
		entry.onWechatEntry += onWechatEntry;
		entry.onGuestEntry += onGuestEntry;
		entry.onLoginCancel += onLoginCancel;
		entry.onRandomEntry += onRandomEntry;
		entry.onGarnorexEntry += onGarnorexEntry;
		entry.Hide();

		login.onLogin += onLoginNorvelin;
		login.onLoginCancel += onLoginCancel;
		// Registration and password recovery just swap subpanels here; their submissions come back
		// through onRegistAccount and onChangePassword.
		login.onRegist += () => { login.Hide(); regist.Show(); };
		login.onForgetPassword += () => { login.Hide(); changePwd.Show(); };
		login.Hide();

		regist.onVerification += onVerification;
		regist.onRegistAccount += onRegistAccount;
		regist.Hide();

		changePwd.onVerification += onVerification;
		changePwd.onChangePassword += onChangePassword;
		changePwd.Hide();

		changeAccount.onChangeAccount += onChangeAccount;
		changeAccount.Hide();

		pay.onAliPay += onAliPay;
		pay.onWxPay += onWxPay;
		pay.onPayCancel += onPayCancel;
		pay.Hide();

		share.onShareCancel += onShareCancel;
		share.onWxShareMsg += onWxShareMsg;
		share.onWxShareTimeline += onWxShareTimeline;
        share.Hide();

        errBoard.gameObject.SetActive(false);

		account.onClick.AddListener(OnAccountClick);
		user_protocol_button.onClick.AddListener(OnUserProtocolClick);
		start_game.onClick.AddListener(OnStartGameClick);
		protocol_agree.onClick.AddListener(OnUserProtocolButtonAgree);
		protocol_reject.onClick.AddListener(OnUserProtocolButtonReject);
	}

	/// <summary>
	/// Maps server error codes 101 to 113 to Chinese messages; any other code hides the board. Each
	/// message hides itself after 30 seconds, and several such coroutines can overlap, so an
	/// earlier timer can hide a later message.
	/// </summary>
	private IEnumerator ShowErrorMsg(int code)
    {
        switch (code)
        {
	        case 101:
	        {
		        errBoard.gameObject.SetActive(true);
		        errMsg.text = "用户已存在";
	        }
	        break;
	        case 102:
	        {
		        errBoard.gameObject.SetActive(true);
		        errMsg.text = "手机号码已存在";
	        }
	        break;
	        case 103:
	        {
		        errBoard.gameObject.SetActive(true);
		        errMsg.text = "邮箱已存在";
	        }
	        break;
            case 104:
                {
                    errBoard.gameObject.SetActive(true);
                    errMsg.text = "解密失败";
                }
                break;
	        case 105:
	        {
		        errBoard.gameObject.SetActive(true);
		        errMsg.text = "用户名或密码不正确";
	        }
	        break;
	        case 106:
	        {
		        errBoard.gameObject.SetActive(true);
		        errMsg.text = "校验失败";
	        }
	        break;
	        case 107:
	        {
		        errBoard.gameObject.SetActive(true);
		        errMsg.text = "用户不存在";
	        }
	        break;
            case 108:
                {
                    errBoard.gameObject.SetActive(true);
                    errMsg.text = "服务器异常";
                }
                break;
            case 109:
                {
                    errBoard.gameObject.SetActive(true);
                    errMsg.text = "设备id不正确";
                }
                break;
	        case 110:
	        {
		        errBoard.gameObject.SetActive(true);
		        errMsg.text = "数据库异常";
	        }
	        break;
            case 111:
                {
                    errBoard.gameObject.SetActive(true);
                    errMsg.text = "JSON解析错误";
                }
                break;
	        case 112:
	        {
		        errBoard.gameObject.SetActive(true);
		        errMsg.text = "手机验证码错误";
	        }
	        break;
            case 113:
                {
                    errBoard.gameObject.SetActive(true);
                    errMsg.text = "手机验证码过期";
                }
                break;
	        default:
	        {
		        errBoard.gameObject.SetActive(false);
	        }
	        break;
        }

        yield return new WaitForSeconds(30);
        errBoard.gameObject.SetActive(false);
    }

	/// <summary>
	/// Messages for the result codes of the guest-to-phone account exchange service. After 30
	/// seconds it hides the board and destroys the whole panel, even for an unknown code.
	/// </summary>
	private IEnumerator ShowGuestToNorvelinMsg(int code)
    {
		switch (code)
		{
			case 1: //参数不能为空
				{
					errBoard.gameObject.SetActive(true);
					errMsg.text = "参数不能为空";
				}
				break;
			case 2: //新旧账号 不能相同
				{
					errBoard.gameObject.SetActive(true);
					errMsg.text = "新旧账号 不能相同";
				}
				break;
			case 3: //原账号认证错误
				{
					errBoard.gameObject.SetActive(true);
					errMsg.text = "原账号认证错误";
				}
				break;
			case 4: //新账号认证错误
				{
					errBoard.gameObject.SetActive(true);
					errMsg.text = "新账号认证错误";
				}
				break;
			case 5: //未知错误
				{
					errBoard.gameObject.SetActive(true);
					errMsg.text = "未知错误";
				}
				break;
			case 6: //该小游帐号不能多次绑定 交换账号失败
				{
					errBoard.gameObject.SetActive(true);
					errMsg.text = "该小游帐号不能多次绑定 交换账号失败";
				}
				break;
			case 7: //未找到旧账号的商城服 账号
				{
					errBoard.gameObject.SetActive(true);
					errMsg.text = "未找到旧账号的商城服 账号";
				}
				break;
			case 8: //未找到新账号的商城服 账号
				{
					errBoard.gameObject.SetActive(true);
					errMsg.text = "未找到新账号的商城服 账号";
				}
				break;
			case 9: //未找到旧账号的游戏服 账号
				{
					errBoard.gameObject.SetActive(true);
					errMsg.text = "未找到旧账号的游戏服 账号";
				}
				break;
			case 10: //未找到新账号的游戏服 账号
				{
					errBoard.gameObject.SetActive(true);
					errMsg.text = "未找到新账号的游戏服 账号";
				}
				break;
			case 11: //交换 商城账号 失败
				{
					errBoard.gameObject.SetActive(true);
					errMsg.text = "交换 商城账号 失败";
				}
				break;
			case 12: //交换 游戏账号 失败
				{
					errBoard.gameObject.SetActive(true);
					errMsg.text = "交换 游戏账号 失败";
				}
				break;
			case 13: //交换账号失败
				{
					errBoard.gameObject.SetActive(true);
					errMsg.text = "交换账号失败";
				}
				break;
			default:
				{
					errBoard.gameObject.SetActive(false);
				}
				break;
		}

		yield return new WaitForSeconds(30);
		errBoard.gameObject.SetActive(false);
		Destroy(this.gameObject);
	}

	/// <summary>
	/// Maps three known SMS or voice verification codes to friendly text; any other string,
	/// including a result that is not an error, is shown as it is.
	/// </summary>
	private IEnumerator ShowErrorMsg(string msg)
    {
        switch (msg)
        {
	        case "isv.MOBILE_NUMBER_ILLEGAL":
	        {
		        errBoard.gameObject.SetActive(true);
		        errMsg.text = "手机号码不存在";
	        }
	        break;
	        case "isv.BUSINESS_LIMIT_CONTROL":
	        {
		        errBoard.gameObject.SetActive(true);
		        errMsg.text = "请求验证码太频繁，请稍后再试";
	        }
	        break;
	        case "isv.BUSINESS_OK":
	        {
		        errBoard.gameObject.SetActive(true);
		        errMsg.text = "电话已呼出，会告知验证码，请注意接听";
	        }
	        break;
	        default:
	        {
		        errBoard.gameObject.SetActive(true);
		        errMsg.text = msg;
	        }
	        break;
        }

        yield return new WaitForSeconds(30);
        errBoard.gameObject.SetActive(false);
    }

	/// <summary>
	/// Closing all subpanels first leaves the message alone on screen; each call adds another
	/// listener that destroys the panel when the board is clicked.
	/// </summary>
	public void ShowPayMsg(string msg)
    {
		CloseAllBoard();
		errBoard.gameObject.SetActive(true);
		errMsg.gameObject.SetActive(true);
		errMsg.text = msg;

		errBoard.GetComponent<Button>().onClick.AddListener(() =>
        {
            Destroy(this.gameObject);
        });
    }
	#endregion

	#region Login Logic

	/// <summary>
	/// Stores the callback that receives every later result. Without autoLogin the main screen with
	/// its start, account and protocol buttons is shown; with it the saved platform picks the flow
	/// directly, e.g. platform 2 goes to onNorveLinEntry, which logs in silently if a phone and
	/// password are cached.
	/// </summary>
	public void Authorize(bool useGuest, System.Action<string> callback)
	{
        mUseGuest = useGuest;
		onResponse = callback;

		if (data.autoLogin)
		{
			MainHide();
			switch(data.platform)
			{
				// A saved guest login is reused only when the caller allows guests; otherwise the
				// entry board offers the other options.
				case 1: //guest
					{
						//guest login
						if (useGuest)
						{
							onGuestEntry();
						}
						else
						{
							entry.Show(useGuest);
						}
					}
					break;
				case 2: //norvelin
					{
						onNorveLinEntry();
					}
					break;
				case 4: //qq
					{
						onQQEntry();
					}
					break;
				case 3: //wechat
					{
						onWechatEntry();
					}
					break;
				case 5: //weibo
					{
						onWeiboEntry();
					}
					break;
				case 6: //ali
					{
						onAliEntry();
					}
					break;
				default:
					{
						entry.Show(useGuest);
					}
					break;
			}
		}
		else
		{
			MainShow();
		}
	}

    /// <summary>
    /// MainShow and MainHide are mirror images: the main login screen and the dimmed background are
    /// never active together.
    /// </summary>
    private void MainShow()
    {
		main_login.gameObject.SetActive(true);
		dark_background.gameObject.SetActive(false);
    }

	private void MainHide()
    {
		main_login.gameObject.SetActive(false);
		dark_background.gameObject.SetActive(true);
    }

	private void onLoginNorvelin(long mobilePhone, string passwd, bool autoLogin)
    {
		// An empty form is ignored silently, with no message and no request.
		if (mobilePhone == 0 || string.IsNullOrEmpty(passwd))
		{
			return;
		}
		login.Hide();
		// changeAccount shows the phone number while the request runs, and its button lets the
		// player abort through onChangeAccount.
		changeAccount.Show(mobilePhone);
		NorvelinMessage.NorvelinLogonRequest msg = new NorvelinMessage.NorvelinLogonRequest();
		msg.data.mobilephone = mobilePhone;
		msg.data.userpwd = passwd;
	    msg.data.deviceid = NorvelinSDK.getInstance().DeviceID;

		// The credentials and platform 2 are saved before the server answers, so a failed login
		// still leaves them in the cache.
		data.mobilePhone = mobilePhone;
		data.passwd = passwd;
		data.autoLogin = autoLogin;
		data.platform = 2;
		data.Save(Path, "sdk.cache");

		// Cleared before starting so waitToLogin cannot act on the result of an earlier attempt.
		loginResult = null;
		StartCoroutine(waitToLogin(msg));
	}

	private IEnumerator waitToLogin(NorvelinMessage.NorvelinLogonRequest req)
	{
		HttpRequest.getInstance().Request<NorvelinMessage.LogonResult>(req, (result) => {
			loginResult = result;
		});
		// Waits at least 3 seconds even when the answer arrives sooner, then polls once per frame
		// until the callback has stored a result.
		yield return new WaitForSeconds(3);
		while (loginResult == null)
		{
			yield return null;
		}
		if (loginResult.result == "SUCCESS")
		{
				NorvelinMessage.AuthResult response = new NorvelinMessage.AuthResult();
				response.result = "success";
				response.userid = loginResult.response.userid;
				response.deviceid = NorvelinSDK.getInstance().DeviceID;
				response.token = loginResult.response.token;
				response.platform = 2;
				// ExecOnResponse sees no "cancel", "fail" or "error" in this JSON and destroys the
				// panel after reporting.
				ExecOnResponse(JsonConvert.SerializeObject(response));
		}
	    else
	    {
		    changeAccount.Hide();
		    // Reopens the login form with empty fields and a close button, with the error code
		    // shown over it.
		    login.Show(data.autoLogin, 0, string.Empty, true);
		    StartCoroutine(ShowErrorMsg(loginResult.errcode));
	    }
	}

	/// <summary>
	/// With closeAll the panel is destroyed; otherwise it returns to the main screen so the player
	/// can try again.
	/// </summary>
	private void Close(bool closeAll = false)
    {
        if (closeAll)
        {
            Destroy(this.gameObject);
        }
        else
        {
			CloseAllBoard();
            MainShow();
		}
    }

	private void CloseAllBoard()
	{
		entry.Hide();
		login.Hide();
		regist.Hide();
		changePwd.Hide();
		changeAccount.Hide();
		pay.Hide();
        share.Hide();
    }

	private void onLoginCancel()
    {
        // The panel is reset before the callback runs; ExecOnResponse then sees "cancel" and
        // resets it again instead of destroying it.
        Close();
        NorvelinMessage.AuthResult response = new NorvelinMessage.AuthResult();
        response.result = "cancel";
        response.msg = "User Cancelled";
        ExecOnResponse(JsonConvert.SerializeObject(response));
    }

	private void onNorveLinEntry()
    {
        entry.Hide();
		// A silent login needs all three: auto-login on, a stored phone and a stored password;
		// otherwise the form opens prefilled with whatever is cached.
		if (data.autoLogin && data.mobilePhone != 0 && !string.IsNullOrEmpty(data.passwd))
        {
            onLoginNorvelin(data.mobilePhone, data.passwd, data.autoLogin);
        }
        else
        {
            login.Show(data.autoLogin, data.mobilePhone, data.passwd, true);
        }
	}

	public void ShowNorveLinEntry(bool showClose)
    {
        entry.Hide();
        login.Show(data.autoLogin, data.mobilePhone, data.passwd, showClose);
    }

	private void onWechatEntry()
    {
		NorvelinSDK.getInstance().AccountType = AccountType.WEIXIN;
        data.platform = 3;
        data.Save(Path, "sdk.cache");
        // Routes the SDK's WeChat result through ExecOnResponse, so it closes the panel by the
        // same success rule as the other flows.
        NorvelinSDK.getInstance().onAuthResult = ExecOnResponse;
        StartCoroutine(IEWaitWxLogin());
    }

    private IEnumerator IEWaitWxLogin()
    {
        login.Hide();
        changeAccount.ShowWxLogin();
        // changeAccount's WeChat view is shown for 3 seconds before the WeChat login starts;
        // onChangeAccount can stop this coroutine during that time.
        yield return new WaitForSeconds(3);
        NorvelinSDK.getInstance().WxLogin();
    }

	/// <summary>
	/// QQ, Weibo and Ali report "fail" at once, so ExecOnResponse returns the player to the main
	/// screen.
	/// </summary>
	private void onQQEntry()
    {
        NorvelinMessage.AuthResult response = new NorvelinMessage.AuthResult();
        response.result = "fail";
        response.msg = "Not Implemented";
        ExecOnResponse(JsonConvert.SerializeObject(response));
    }

    internal void Pay(string productId, string productType, string developmentPayload)
    {
		MainHide();
		// The start button is hidden while paying, so the main screen cannot be used to log in
		// again.
		start_game.gameObject.SetActive(false);
        pay.StartPay(productId, productType, developmentPayload);
    }

	private void onWeiboEntry()
    {
        NorvelinMessage.AuthResult response = new NorvelinMessage.AuthResult();
        response.result = "fail";
        response.msg = "Not Implemented";
        ExecOnResponse(JsonConvert.SerializeObject(response));
    }

	private void onAliEntry()
    {
		NorvelinMessage.AuthResult response = new NorvelinMessage.AuthResult();
		response.result = "fail";
		response.msg = "Not Implemented";
		ExecOnResponse(JsonConvert.SerializeObject(response));
	}

	/// <summary>
	/// Guest identity is the device itself: the DeviceID serves as user id and token, and
	/// auto-login is turned on so Authorize can reuse it.
	/// </summary>
	private void onGuestEntry()
    {
		data.autoLogin = true;
		data.platform = 1;
		data.Save(Path, "sdk.cache");

		NorvelinMessage.AuthResult response = new NorvelinMessage.AuthResult();
		response.result = "success";
		response.userid = NorvelinSDK.getInstance().DeviceID;
		response.deviceid = NorvelinSDK.getInstance().DeviceID;
		response.token = NorvelinSDK.getInstance().DeviceID;
		response.platform = 1;
		ExecOnResponse(JsonConvert.SerializeObject(response));
	}

	private void onRandomEntry()
    {
		data.autoLogin = true;
		data.platform = 1;
		data.Save(Path, "sdk.cache");

		NorvelinMessage.AuthResult response = new NorvelinMessage.AuthResult();
		response.result = "success";
		// Unlike onGuestEntry, each call produces a new random user id, while the token is still
		// the DeviceID; it is saved as platform 1 like a normal guest.
		response.userid = Guid.NewGuid().ToString();
		response.deviceid = NorvelinSDK.getInstance().DeviceID;
		response.token = NorvelinSDK.getInstance().DeviceID;
		response.platform = 1;
		ExecOnResponse(JsonConvert.SerializeObject(response));
	}

	private void onGarnorexEntry()
    {
	}

	#endregion

	#region Regist Logic

	private void onVerification(long mobilePhone)
    {
        NorvelinMessage.VerificationRequest msg = new NorvelinMessage.VerificationRequest();
        msg.data.mobilephone = mobilePhone;
		HttpRequest.getInstance().Request<NorvelinMessage.VerificationResult>(msg, (result) => {
			// Every answer goes to the string version of ShowErrorMsg, so the board shows the
			// provider's result even when the code was sent.
			StartCoroutine(ShowErrorMsg(result.errcode));
		});
	}

	/// <summary>
	/// Success is inferred by searching the whole JSON text, not a parsed field:
	/// {"result":"success",...} destroys the panel, while any text containing "cancel", "fail" or
	/// "error" in any field sends the player back to the main screen.
	/// </summary>
	private void ExecOnResponse(string json)
	{
		onResponse(json);
		Boolean success = !(
			json.Contains("cancel") 
			|| json.Contains("fail") 
			|| json.Contains("error")
			);
		Close(success);
	}

	private void onRegistAccount(long mobilePhone, string passwd, string code)
    {
        NorvelinMessage.RegisterRequest msg = new NorvelinMessage.RegisterRequest();
        msg.data.deviceid = NorvelinSDK.getInstance().DeviceID;
        msg.data.mobilephone = mobilePhone;
        msg.data.userpwd = passwd;
        msg.data.verifycode = code;

	    HttpRequest.getInstance().Request<NorvelinMessage.RegisterResult>(msg, result =>
          {
	          if (result.result == "SUCCESS")
	          {
		          data.mobilePhone = mobilePhone;
		          data.passwd = passwd;
		          data.Save(Path, "sdk.cache");

		          NorvelinMessage.AuthResult response = new NorvelinMessage.AuthResult();
		          response.result = "success";
		          response.userid = result.response.userid.ToString();
		          response.deviceid = NorvelinSDK.getInstance().DeviceID;
		          response.token = result.response.token;
		          response.platform = 2;
		          // Calls the callback directly and then Close(), so after a successful
		          // registration the panel stays up on the main screen instead of being destroyed.
		          onResponse(JsonConvert.SerializeObject(response));
		          Close();
	          }
	          else
	          {
		          StartCoroutine(ShowErrorMsg(result.errcode));
	          }
          });
   }
	#endregion

	#region ChangePwd Logic

	/// <summary>
	/// Changes the password with a verification code and, if that works, logs in with the new
	/// password at once, so one submission does both steps.
	/// </summary>
	private void onChangePassword(long mobilePhone, string passwd, string code)
    {
        NorvelinMessage.ChangePasswordRequest msg = new NorvelinMessage.ChangePasswordRequest();
        msg.data.mobilephone = mobilePhone;
        msg.data.userpwd = passwd;
        msg.data.verifycode = code;
	    HttpRequest.getInstance().Request<NorvelinMessage.ChangePasswordResult>(msg, change =>
          {
	          if (change.result == "SUCCESS")
	          {
		          // The new password is cached before the follow-up login runs, so it stays saved
		          // even if that login fails.
		          data.mobilePhone = mobilePhone;
		          data.passwd = passwd;
		          data.Save(Path, "sdk.cache");
		          NorvelinMessage.NorvelinLogonRequest logonMessage = new NorvelinMessage.NorvelinLogonRequest();
		          logonMessage.data.deviceid = NorvelinSDK.getInstance().DeviceID;
		          logonMessage.data.mobilephone = mobilePhone;
		          logonMessage.data.userpwd = passwd;
		          HttpRequest.getInstance().Request<NorvelinMessage.LogonResult>(logonMessage, (logon) => {
			          changePwd.Hide();
			          if (logon.result == "SUCCESS")
			          {
				          NorvelinMessage.AuthResult response = new NorvelinMessage.AuthResult();
				          response.result = "success";
				          response.userid = logon.response.userid;
				          response.deviceid = NorvelinSDK.getInstance().DeviceID;
				          response.token = logon.response.token;
				          response.platform = 2;
				          onResponse(JsonConvert.SerializeObject(response));
				          Close();
			          }
			          else
			          {
				          login.Show(data.autoLogin, 0, string.Empty, true);
				          StartCoroutine(ShowErrorMsg(logon.errcode));
			          }
		          });
	          }
	          else
	          {
		          StartCoroutine(ShowErrorMsg(change.errcode));
	          }
          });
    }

	#endregion

	#region ChangeAccount Logic

	private void onChangeAccount()
    {
		// Stops every coroutine on this panel, including a pending waitToLogin or WeChat wait, so
		// a late result never reaches the callback; running message timers stop too, leaving any
		// shown message visible.
		StopAllCoroutines();
		changeAccount.Hide();
		entry.Show(mUseGuest);
	}

	#endregion

	#region Pay Logic

	private void onPayCancel()
    {
		Dictionary<string, object> json = new Dictionary<string, object>();
		json.Add("result", "cancel");
		json.Add("msg", "User Cancel");
		onResponse(JsonConvert.SerializeObject(json));
		// Unlike the other cancel paths, a payment cancel destroys the panel at once.
		Close(true);
	}

	private void onAliPay(string sOrderId, string sProductName, string sProductDescription, string sPrice)
    {
		NorvelinMessage.SignAliOrderRequest aliPayReq = new NorvelinMessage.SignAliOrderRequest();
		// The trade number joins game, account, product name and order with dashes, e.g. GameID
		// "g1", AccountID "a2", product "gems" and order "77" give "g1-a2-gems-77".
		aliPayReq.data.out_trade_no = NorvelinSDK.getInstance().GameID + "-" + NorvelinSDK.getInstance().AccountID + '-' + sProductName + "-" + sOrderId;
		aliPayReq.data.subject = sProductName;
		aliPayReq.data.body = sProductDescription;
		aliPayReq.data.total_fee = sPrice;
	    HttpRequest.getInstance().Request<NorvelinMessage.SignAliOrderResult>(aliPayReq, aliPayRet =>
          {
	          // An empty signature means the server refused to sign; the caller gets a "fail"
	          // result and the main screen is restored.
	          if (string.IsNullOrEmpty(aliPayRet.sign))
	          {
		          Dictionary<string, object> json = new Dictionary<string, object>();
		          json.Add("result", "fail");
		          json.Add("msg", "Sign Error");
		          onResponse(JsonConvert.SerializeObject(json));
		          Close();
	          }
	          else
	          {
		          // The order string handed to the SDK is the same request, URL-encoded, so it
		          // matches what the server signed.
		          var order = aliPayReq.urlEncode();
		          AliPayTask(order, aliPayRet.sign);
	          }
          });
	}

	private void AliPayTask(string order, string sign)
	{
		NorvelinSDK.getInstance().AliPay(order, sign);
		Close();
	}

	private void onWxPay(string sOrderId, string sProductName, string sProductDescription, string sPrice)
    {
		NorvelinMessage.SignWxOrderRequest msg = new NorvelinMessage.SignWxOrderRequest();
		msg.data.out_trade_no = sOrderId;
		msg.data.body = sProductName;
		msg.data.detail = sProductDescription;
		msg.data.total_fee = sPrice;
	    HttpRequest.getInstance().Request<NorvelinMessage.SignWxOrderResult>(msg, wxPayRet =>
          {
	          // Here a non-empty retmsg from the server marks failure, whereas the Alipay path
	          // checks for a missing signature.
	          if (!string.IsNullOrEmpty(wxPayRet.retmsg))
	          {
		          Dictionary<string, object> json = new Dictionary<string, object>();
		          json.Add("result", "fail");
		          json.Add("msg", "Sign Error");
		          onResponse(JsonConvert.SerializeObject(json));
		          Close();
	          }
	          else
	          {
		          // All prepay fields are passed on as returned; only the timestamp is turned into
		          // a string for the SDK.
		          WxPayTask(wxPayRet.appid, wxPayRet.partnerid, wxPayRet.prepayid, wxPayRet.noncestr, wxPayRet.timestamp.ToString(), wxPayRet.package, wxPayRet.sign);
	          }
          });
	}

	private void WxPayTask(string appId, string partnerId, string prepayId, string nonceStr, string timeStamp, string packageValue, string sign)
	{
		NorvelinSDK.getInstance().WxPay(appId, partnerId, prepayId, nonceStr, timeStamp, packageValue, sign);
		Close();
	}

	#endregion

	#region Share Logic

	public void Share()
    {
        share.Show();
    }

	private void onShareCancel()
	{
		Close();
	}

	private void onWxShareMsg()
	{
		// Title and description are fixed texts; the scene argument alone decides between a chat
		// message and the timeline.
		NorvelinSDK.getInstance().WxShareText("Wechat Share Test", "Wechat Share Test", NorvelinSDK.WxShareScene.MESSAGE);
		Close();
	}

	private void onWxShareTimeline()
	{
		NorvelinSDK.getInstance().WxShareText("Wechat Share Test", "Wechat Share Test", NorvelinSDK.WxShareScene.TIMELINE);
		Close();
	}

	#endregion

	#region Garnorex

    /// <summary>
    /// Without consent the protocol screen opens first. Both lines below are needed in this order:
    /// OnUserProtocolClick sets the entry type to protocol_button, and the next line replaces it so
    /// that agreeing resumes here.
    /// </summary>
    public void OnStartGameClick()
    {
		if (data.agreeProtocol == 0)
		{
			OnUserProtocolClick();
			mEnterProtocolType = EnterProtocolType.start_button;
			return;
		}
		MainHide();
		switch(data.platform)
		{
			case 0:
			{
				// Platforms 0 and 1 both go to the entry board; a guest is not logged in again
				// automatically from this button.
				OnAccountClick();
				break;
			}
			case 1: //guest
            {
                OnAccountClick(); 
                break;
            }
			case 2: //norvelin account
			{
				// Uses the cached credentials; if either is missing, onLoginNorvelin returns and
				// only the main screen has been hidden.
				onLoginNorvelin(data.mobilePhone, data.passwd, data.autoLogin);
                break;
            }
			case 3: //wechat
            {
				onWechatEntry();
                break;
            }
			// Platforms 4 to 6 and unknown values hide the main screen and open nothing else.
			case 4: //qq
            {
                break;
            }
			case 5: //Weibo
            {
                break;
            }
			case 6:
			{
				break;
			}
			default:
			{
				break;
			}
		}
    }

	public void OnAccountClick()
    {
		if (data.agreeProtocol == 0)
		{
			OnUserProtocolClick();
			mEnterProtocolType = EnterProtocolType.account_button;
			return;
		}
		MainHide();
		entry.Show(mUseGuest);
	}



	public void OnUserProtocolClick()
    {
		// A direct click on the protocol button resets the entry type, so agreeing afterwards only
		// closes the protocol.
		mEnterProtocolType = EnterProtocolType.protocol_button;
		MainHide();
		user_protocol.SetActive(true);
    }

	public void OnUserProtocolInsideButton()
    {
		user_protocol.SetActive(false);
		MainShow();
	}

	/// <summary>
	/// Consent is saved before resuming, so the resumed OnStartGameClick or OnAccountClick passes
	/// its agreeProtocol check instead of reopening the protocol.
	/// </summary>
	public void OnUserProtocolButtonAgree()
	{
		data.agreeProtocol = 1;
		data.Save(Path, "sdk.cache");
		OnUserProtocolInsideButton();
		switch(mEnterProtocolType)
        {
			case EnterProtocolType.start_button:
				OnStartGameClick();
				break;
			case EnterProtocolType.account_button:
				OnAccountClick();
				break;
			default:
				break;
        }
	}

	/// <summary>
	/// Rejecting only closes the protocol; agreeProtocol stays 0, so the start and account buttons
	/// will ask again.
	/// </summary>
	public void OnUserProtocolButtonReject()
    {
		OnUserProtocolInsideButton();
    }

	public void OnMaintenanceAgreeClick()
    {

    }

    public void GuestToNorvelinAccount(string oldId, string oldToken)
    {
		StartCoroutine(GuestToNorvelinAccountCoroutine(oldId, oldToken));
    }


	/// <summary>
	/// Binds a guest account to a phone account: a phone login yields the new id and token, and
	/// then the old and new pairs are posted to an exchange service. A reply of 0 asks the player
	/// to restart and quits the app on click; other codes are shown and clicking the board destroys
	/// the panel.
	/// </summary>
	public IEnumerator GuestToNorvelinAccountCoroutine(string oldId, string oldToken)
    {
		bool hasGetCallBackResult = false;
		bool callBackResult = false;
		string newId = null;
		string newToken = null;
		GetNewGarnorexIdToken((result, newGarnorexId, newGarnorexToken) =>
		{
			login.Hide();
			hasGetCallBackResult = true;
			// callBackResult stays false unless the result is true and both strings are non-empty,
			// so a partial answer counts as failure.
			if (result && !string.IsNullOrEmpty(newGarnorexId) && !string.IsNullOrEmpty(newGarnorexToken))
            {
				callBackResult = result;
				newId = newGarnorexId;
				newToken = newGarnorexToken;
            }
		});

		// Waits until GetNewGarnorexIdToken's callback runs; if the player closes the login form,
		// the panel is destroyed and this coroutine ends with it.
		while(!hasGetCallBackResult)
        {
			yield return null;
        }

		if (callBackResult)
        {
			WWWForm form = new WWWForm();
			form.AddField("oldId", oldId); 
			form.AddField("oldToken", oldToken);
			form.AddField("newId", newId);
			form.AddField("newToken", newToken);
			using (UnityWebRequest webRequest = UnityWebRequest.Post("http://accountchange.example:5000/api/Account", form))
			{
				yield return webRequest.SendWebRequest();
				// A network error or any status other than 200 is shown as exchange code 13 and
				// ends the flow; code 13 also destroys the panel after 30 seconds.
				if (webRequest.isNetworkError || webRequest.responseCode != 200)
				{
					StartCoroutine(ShowGuestToNorvelinMsg(13));
					errBoard.GetComponent<Button>().onClick.AddListener(() =>
					{
						Destroy(this.gameObject);
					});
					yield break;
				}
				if (webRequest.responseCode == 200)
				{
					var result = webRequest.downloadHandler.text;
					int intResult = -1;
					// TryParse sets intResult to 0 when the body is not a number, which takes the
					// same branch as an explicit 0.
					Int32.TryParse(result, out intResult);
					if (intResult == 0)
					{
						errBoard.gameObject.SetActive(true);
						errMsg.text = "小游帐号绑定成功，请重新登陆";
						errBoard.GetComponent<Button>().onClick.AddListener(() =>
						{
							Application.Quit();
						});
					}
					else
					{
						StartCoroutine(ShowGuestToNorvelinMsg(intResult));
						errBoard.GetComponent<Button>().onClick.AddListener(() =>
						{
							Destroy(this.gameObject);
						});
					}
				}
			}
		}
		else
        {
			StartCoroutine(ShowErrorMsg("小游账号登陆失败"));
		}

	}


	/// <summary>
	/// Shows an empty login form whose close button destroys the panel; each call adds another such
	/// listener. Only a guest (platform 1) can bind: any other platform gets false at once. For a
	/// guest the login event is moved from onLoginNorvelin to OnGuestToNorvelinLogin, so the next
	/// submission binds instead of logging in.
	/// </summary>
	public void GetNewGarnorexIdToken(Action<bool, string, string> callBack)
    {
		GetNewGarnorexIdTokenCallBack = callBack;

		CloseAllBoard();
		MainHide();
		login.Show(false, 0, string.Empty, true);
		login.close.onClick.AddListener(() =>
		{
			Destroy(this.gameObject);
		});
		
		if (data.platform != 1)
        {
			GetNewGarnorexIdTokenCallBack(false, null, null);
			return;
        }
		login.onLogin -= onLoginNorvelin;
		login.onLogin += OnGuestToNorvelinLogin;

	}

	/// <summary>
	/// Set by GetNewGarnorexIdToken and called once by GuestToNorvelinLogin on each outcome, or
	/// directly when the player is not a guest.
	/// </summary>
	Action<bool, string, string> GetNewGarnorexIdTokenCallBack;
	private void OnGuestToNorvelinLogin(long mobilePhone, string passwd, bool autoLogin)
    {
		// As in onLoginNorvelin an empty form is ignored, but here nothing is cached and
		// changeAccount is not shown.
		if (mobilePhone == 0 || string.IsNullOrEmpty(passwd))
		{
			return;
		}
		NorvelinMessage.NorvelinLogonRequest msg = new NorvelinMessage.NorvelinLogonRequest();
		msg.data.mobilephone = mobilePhone;
		msg.data.userpwd = passwd;
		msg.data.deviceid = NorvelinSDK.getInstance().DeviceID;
		StartCoroutine(GuestToNorvelinLogin(msg));
	}

	private IEnumerator GuestToNorvelinLogin(NorvelinMessage.NorvelinLogonRequest req)
	{
		string newGarnorexId = null;
		string newGarnorexToken = null;

		NorvelinMessage.LogonResult guestToNorvelinLoginResult = null;

		HttpRequest.getInstance().Request<NorvelinMessage.LogonResult>(req, (result) => {
			guestToNorvelinLoginResult = result;
		});

		// No minimum wait here, unlike waitToLogin: it polls each frame until the logon answer
		// arrives.
		while (guestToNorvelinLoginResult == null)
		{
			yield return null;
		}

		if (guestToNorvelinLoginResult.result == "SUCCESS")
		{
			NorvelinMessage.AuthResult response = new NorvelinMessage.AuthResult();
			response.result = "success";
			response.userid = guestToNorvelinLoginResult.response.userid;
			response.deviceid = NorvelinSDK.getInstance().DeviceID;
			response.token = guestToNorvelinLoginResult.response.token;
			response.platform = 2;

			NorvelinMessage.GarnorexTokenRequest garnorexTokenRequest = new NorvelinMessage.GarnorexTokenRequest();
			garnorexTokenRequest.userid = response.userid;
			garnorexTokenRequest.platform = GameConstants.WebAPIDistributionCode;

			// Unknow acts as "pending": the token callback replaces it with Success or
			// GarnorexTokenNULL, and the loop below waits for that change.
			NorvelinSDK.ErrorCode errorCode = NorvelinSDK.ErrorCode.Unknow;

			HttpRequest.getInstance().Request<char[]>(garnorexTokenRequest, ret => {
				newGarnorexToken = new string(ret);
				if (!string.IsNullOrEmpty(newGarnorexToken))
				{
					errorCode = NorvelinSDK.ErrorCode.Success;
				}
				else
				{
					errorCode = NorvelinSDK.ErrorCode.GarnorexTokenNULL;
				}
			});

			while (errorCode == NorvelinSDK.ErrorCode.Unknow)
			{
				yield return null;
			}

			if (errorCode != NorvelinSDK.ErrorCode.Success)
			{
				GetNewGarnorexIdTokenCallBack(false, newGarnorexId, newGarnorexToken);
				yield break;
			}

			// Runs the lookup to its end before continuing; if the lookup never calls back,
			// newGarnorexId stays null and the check below reports failure.
			yield return StartCoroutine(GetGarnorexIdByNorvelinId(response.userid, newGarnorexToken, (asoid) => {
				newGarnorexId = asoid;
			}));
			if (string.IsNullOrEmpty(newGarnorexId))
			{
				GetNewGarnorexIdTokenCallBack(false, newGarnorexId, newGarnorexToken);
				yield break;
			}
		    GetNewGarnorexIdTokenCallBack(true, newGarnorexId, newGarnorexToken);
			yield break;
		}
		else
		{
			changeAccount.Hide();
			login.Show(false, 0, string.Empty, false);
			StartCoroutine(ShowErrorMsg("小游登陆失败"));
			GetNewGarnorexIdTokenCallBack(false, newGarnorexId, newGarnorexToken);
			yield break;
		}
	}

	/// <summary>
	/// Looks up the id with a token and a hash: authKey is the distribution code, "_" and the phone
	/// account id, joined with a fixed salt and hashed with SHA-1. BitConverter gives "AB-01-..."
	/// and removing dashes and lowering gives 40 hex characters such as "ab01...".
	/// </summary>
	private IEnumerator GetGarnorexIdByNorvelinId(string norvelinId, string garnorexToken, Action<string> callBack)
    {
		WWWForm form = new WWWForm();
		//键值字符串前面拼贴代理码，和小游者ID，并加入散列加密之后输出
		string authKey = GameConstants.WebAPIDistributionCode + "_" + norvelinId;
		// 用hash值加密字符串
		SHA1 sha1 = new SHA1CryptoServiceProvider();
		string addhash = "<HASH_SALT>";
		byte[] saltedKey = Encoding.Default.GetBytes(authKey + addhash);
		byte[] hash = sha1.ComputeHash(saltedKey);
		string result = BitConverter.ToString(hash).Replace("-", String.Empty).ToLower();

		const string url = @"http://auth.example/getAsoid";

		form.AddField("at", garnorexToken);

		form.AddField("hash", result);

		string garnorexId = null;
		using (var _request = UnityWebRequest.Post(url, form))
		{
			yield return _request.Send();
			if (_request.isNetworkError)
			{
				// A network error ends the coroutine without invoking callBack, so the caller's id
				// stays null.
				yield break;
			}
			// Any status other than 200 leaves garnorexId null, and the callback below still runs
			// with null.
			if (_request.responseCode == 200)
			{
				var returnString = _request.downloadHandler.text;
				garnorexId = returnString;
			}
		}
		callBack?.Invoke(garnorexId);
	}
    #endregion
}
