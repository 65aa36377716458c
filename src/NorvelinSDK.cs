using System;
using Newtonsoft.Json;
using UnityEngine;

public enum AccountType
{
    NONE,
    WEIXIN,
}

// The game's side of the Norvelin SDK: who plays, and the hand-over of sign-in, pay and share to the WeChat
// and Alipay apps. The apps' answers are logged.
public class NorvelinSDK
{
    public enum ErrorCode
    {
        Unknow,
        Success,
        GarnorexTokenNULL,
    }

    public enum WxShareScene
    {
        MESSAGE,
        TIMELINE,
    }

    private static NorvelinSDK instance;

    public static NorvelinSDK getInstance()
    {
        return instance ?? (instance = new NorvelinSDK());
    }

    public string DeviceID => SystemInfo.deviceUniqueIdentifier;
    public string GameID = "1001";
    // Set by the game after sign-in.
    public string AccountID;
    public AccountType AccountType;
    public Action<string> onAuthResult;

    // The WeChat app's sign-in answer goes to onAuthResult as an AuthResult.
    public void WxLogin()
    {
        var answer = WeChatApp.SendAuth(DeviceID);
        Debug.Log("WeChat sign-in: " + answer.openid);
        NorvelinMessage.AuthResult response = new NorvelinMessage.AuthResult();
        response.result = "success";
        response.userid = answer.openid;
        response.deviceid = DeviceID;
        response.token = answer.token;
        response.platform = 3;
        onAuthResult(JsonConvert.SerializeObject(response));
    }

    public void AliPay(string order, string sign)
    {
        Debug.Log("Alipay: " + AlipayApp.Pay(order, sign));
    }

    public void WxPay(string appId, string partnerId, string prepayId, string nonceStr, string timeStamp, string packageValue, string sign)
    {
        Debug.Log("WeChat pay: " + WeChatApp.Pay(appId, partnerId, prepayId, nonceStr, timeStamp, packageValue, sign));
    }

    public void WxShareText(string text, string description, WxShareScene scene)
    {
        Debug.Log("WeChat share to " + scene + ": " + WeChatApp.ShareText(text, description, scene.ToString()));
    }
}
