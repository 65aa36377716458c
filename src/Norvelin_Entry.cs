/*
 * The entry board turns each of its six buttons into an event of its own, leaving the panel to
 * decide what each way in does. Every event starts with an empty delegate, so a click with no
 * subscriber does nothing instead of throwing.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class Norvelin_Entry : Norvelin_Board
{
    public event Action onNorveLinEntry = delegate { };
    public event Action onWechatEntry = delegate { };
    public event Action onGuestEntry = delegate { };
    public event Action onRandomEntry = delegate { };
    public event Action onGarnorexEntry = delegate { };
    public event Action onLoginCancel = delegate { };

    [SerializeField]
    private Button norvelin;
    [SerializeField]
    private Button wechat;
    [SerializeField]
    private Button guest;
    [SerializeField]
    private Button random;
    [SerializeField]
    private Button garnorex;
    [SerializeField]
    private Button cancel;

    protected void Awake()
    {
        norvelin.onClick.AddListener(() => onNorveLinEntry());
        wechat.onClick.AddListener(() => onWechatEntry());
        guest.onClick.AddListener(() => onGuestEntry());
        random.onClick.AddListener(() => onRandomEntry());
        garnorex.onClick.AddListener(() => onGarnorexEntry());
        cancel.onClick.AddListener(() => onLoginCancel());
    }

    /// <summary>
    /// Only the guest button's visibility depends on useGuest; the other buttons stay as they were,
    /// and the whole board is then shown.
    /// </summary>
    public void Show(bool useGuest)
    {
        guest.gameObject.SetActive(useGuest);
        Show();
    }
}
