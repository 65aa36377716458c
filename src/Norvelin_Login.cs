/*
 * The login board raises onLogin with the phone (0 when empty or not a number), the password and
 * the auto-login toggle's state, and relays its register, forgotten-password and close buttons as
 * events. Show fills every field before the board appears.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class Norvelin_Login : Norvelin_Board
{
    public event Action<long, string, bool> onLogin = delegate { };
    public event Action onLoginCancel = delegate { };
    public event Action onRegist = delegate { };
    public event Action onForgetPassword = delegate { };

    [SerializeField]
    private InputField phone;
    [SerializeField]
    private InputField password;
    [SerializeField]
    private Toggle auto_login;
    [SerializeField]
    private Button login_button;
    [SerializeField]
    private Button regist_button;
    [SerializeField]
    private Button forget_password;

    public Button close;

    protected void Awake()
    {
        login_button.onClick.AddListener(() => onLogin(PhoneOf(phone), password.text, auto_login.isOn));
        regist_button.onClick.AddListener(() => onRegist());
        forget_password.onClick.AddListener(() => onForgetPassword());
        close.onClick.AddListener(() => onLoginCancel());
    }

    public void Show(bool autoLogin, long mobilePhone, string passwd, bool showClose)
    {
        auto_login.isOn = autoLogin;
        // 0 is shown as an empty field rather than "0", and PhoneOf turns an empty field back into
        // 0.
        phone.text = mobilePhone == 0 ? string.Empty : mobilePhone.ToString();
        password.text = passwd;
        close.gameObject.SetActive(showClose);
        Show();
    }
}
