/*
 * The share board relays its three buttons as events: WeChat message, WeChat timeline and cancel.
 * Empty delegates as defaults make a click with no subscriber do nothing.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class Norvelin_Share : Norvelin_Board
{
    public event Action onWxShareMsg = delegate { };
    public event Action onWxShareTimeline = delegate { };
    public event Action onShareCancel = delegate { };

    [SerializeField]
    private Button message;
    [SerializeField]
    private Button timeline;
    [SerializeField]
    private Button cancel;

    protected void Awake()
    {
        message.onClick.AddListener(() => onWxShareMsg());
        timeline.onClick.AddListener(() => onWxShareTimeline());
        cancel.onClick.AddListener(() => onShareCancel());
    }
}
