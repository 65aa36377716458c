/*
 * Adds a change button that raises onChangePassword with the phone (0 when not a number), the
 * password and the code typed on the board.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class Norvelin_ChangePwd : Norvelin_CodeBoard
{
    public event Action<long, string, string> onChangePassword = delegate { };

    [SerializeField]
    private Button change_button;

    protected override void Awake()
    {
        base.Awake();
        change_button.onClick.AddListener(() => onChangePassword(PhoneOf(phone), password.text, code.text));
    }
}
