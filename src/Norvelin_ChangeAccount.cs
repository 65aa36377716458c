using System;
using UnityEngine;
using UnityEngine.UI;

// Shown while an account signs in, with a button to take another one instead.
public class Norvelin_ChangeAccount : Norvelin_Board
{
    public event Action onChangeAccount = delegate { };

    [SerializeField]
    private Text account_text;
    [SerializeField]
    private Button change_account;

    protected void Awake()
    {
        change_account.onClick.AddListener(() => onChangeAccount());
    }

    public void Show(long mobilePhone)
    {
        account_text.text = mobilePhone.ToString();
        Show();
    }

    public void ShowWxLogin()
    {
        account_text.text = "WeChat";
        Show();
    }
}
