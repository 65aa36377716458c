// Stand-ins for the WeChat and Alipay apps that NorvelinSDK hands sign-in, pay and share to. The apps are not
// rebuilt: WeChat sign-in succeeds for this device, pay answers unpaid, and share answers done.
using System;

public static class WeChatApp
{
    // The sign-in answer: the user's open id on this device and an access token.
    public static (string openid, string token) SendAuth(string deviceId)
    {
        return ("wx_" + deviceId, Guid.NewGuid().ToString("N"));
    }

    public static string Pay(string appId, string partnerId, string prepayId, string nonceStr, string timeStamp, string packageValue, string sign)
    {
        return "unpaid (prepay " + prepayId + ")";
    }

    public static string ShareText(string text, string description, string scene)
    {
        return "done";
    }
}

public static class AlipayApp
{
    public static string Pay(string order, string sign)
    {
        return "unpaid (" + order + ")";
    }
}
