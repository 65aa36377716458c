/*
 * Each request is serialized whole as the POST body, and path, marked JsonIgnore, only picks the
 * server address. User and order requests wrap their fields in a data object, while
 * GarnorexTokenRequest puts userid and platform at the top level. The answer classes mirror the
 * JSON sent back: Result and its subclasses carry result and errcode, the verification and signing
 * answers have fields of their own, and AuthResult is what the game's callback receives,
 * serialized to JSON.
 */
using System;
using Newtonsoft.Json;

// The messages that the account panel exchanges with the SDK server, and the AuthResult it answers the game with.
namespace NorvelinMessage
{
    // A request knows where it goes on the SDK server.
    public abstract class Request
    {
        /// <summary>
        /// HttpRequest appends this to the server URL, so "logon" goes to NorvelinServerUrl +
        /// "logon".
        /// </summary>
        [JsonIgnore]
        public abstract string path { get; }
    }

    public class UserData
    {
        /// <summary>
        /// This is a long so that an 11-digit phone such as 13800138000 fits, which is beyond an
        /// int's 2147483647; an unset phone serializes as 0.
        /// </summary>
        public long mobilephone;
        public string userpwd;
        public string deviceid;
        public string verifycode;
    }

    public abstract class UserRequest : Request
    {
        public UserData data = new UserData();
    }

    public class OrderData
    {
        public string out_trade_no;
        public string subject;
        public string body;
        public string detail;
        public string total_fee;
    }

    public abstract class OrderRequest : Request
    {
        public OrderData data = new OrderData();
    }

    public class NorvelinLogonRequest : UserRequest
    {
        public override string path => "logon";
    }

    public class VerificationRequest : UserRequest
    {
        public override string path => "verification";
    }

    public class RegisterRequest : UserRequest
    {
        public override string path => "register";
    }

    public class ChangePasswordRequest : UserRequest
    {
        public override string path => "changepwd";
    }

    public class SignAliOrderRequest : OrderRequest
    {
        public override string path => "signalipay";

        // The order as the Alipay app takes it, each value url-encoded.
        public string urlEncode()
        {
            // detail is left out of this string. Each of the four values is escaped on its own, so
            // a subject "100 gems" goes in as "100%20gems", and a null value makes
            // EscapeDataString throw ArgumentNullException.
            return "out_trade_no=" + Uri.EscapeDataString(data.out_trade_no) + "&subject=" + Uri.EscapeDataString(data.subject)
                + "&body=" + Uri.EscapeDataString(data.body) + "&total_fee=" + Uri.EscapeDataString(data.total_fee);
        }
    }

    public class SignWxOrderRequest : OrderRequest
    {
        public override string path => "signwxpay";
    }

    public class GarnorexTokenRequest : Request
    {
        public string userid;
        public string platform;
        public override string path => "garnorextoken";
    }

    public class Result
    {
        public string result;
        public int errcode;
    }

    public class LogonResult : Result
    {
        public class Response
        {
            public string userid;
            public string token;
        }

        public Response response;
    }

    public class RegisterResult : Result
    {
        public class Response
        {
            public long userid;
            public string token;
        }

        public Response response;
    }

    public class ChangePasswordResult : Result
    {
    }

    public class VerificationResult
    {
        public string errcode;
    }

    public class SignAliOrderResult
    {
        public string sign;
    }

    public class SignWxOrderResult
    {
        public string retmsg;
        public string appid;
        public string partnerid;
        public string prepayid;
        public string noncestr;
        /// <summary>
        /// The timestamp arrives as a number, while NorvelinSDK.WxPay takes it as a string.
        /// </summary>
        public long timestamp;
        public string package;
        public string sign;
    }

    public class AuthResult
    {
        public string result;
        public string msg;
        public string userid;
        public string deviceid;
        public string token;
        /// <summary>
        /// NorvelinSDK.WxLogin puts 3 here for a WeChat sign-in.
        /// </summary>
        public int platform;
    }
}
