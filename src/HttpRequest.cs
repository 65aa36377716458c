using System;
using System.Collections;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

// Sends the panel's requests to the SDK server, each as JSON over HTTP POST, and calls back on the frame loop.
public class HttpRequest : MonoBehaviour
{
    private static HttpRequest instance;

    public static HttpRequest getInstance()
    {
        if (instance == null)
        {
            instance = new GameObject("HttpRequest").AddComponent<HttpRequest>();
        }
        return instance;
    }

    // The answer is parsed into T; a char[] is given the raw body.
    public void Request<T>(NorvelinMessage.Request request, Action<T> callback)
    {
        StartCoroutine(Send(request, callback));
    }

    private IEnumerator Send<T>(NorvelinMessage.Request request, Action<T> callback)
    {
        using (UnityWebRequest web = UnityWebRequest.Post(GameConstants.NorvelinServerUrl + request.path, JsonConvert.SerializeObject(request), "application/json"))
        {
            yield return web.SendWebRequest();
            if (web.isNetworkError || web.responseCode != 200)
            {
                Debug.Log("Norvelin server: " + request.path + " failed: " + (web.error ?? web.responseCode.ToString()));
                yield break;
            }
            string body = web.downloadHandler.text;
            callback(typeof(T) == typeof(char[]) ? (T)(object)body.ToCharArray() : JsonConvert.DeserializeObject<T>(body));
        }
    }
}
