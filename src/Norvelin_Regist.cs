/*
 * Adds a register button that raises onRegistAccount with the phone (0 when not a number), the
 * password and the code typed on the board.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class Norvelin_Regist : Norvelin_CodeBoard
{
    public event Action<long, string, string> onRegistAccount = delegate { };

    [SerializeField]
    private Button regist_button;

    protected override void Awake()
    {
        base.Awake();
        regist_button.onClick.AddListener(() => onRegistAccount(PhoneOf(phone), password.text, code.text));
    }
}
