// The host's part, as Unity and the game would do it: the frame loop, input and screen. It creates the account
// panel and asks it to authorize, then takes one user action a line from standard input:
//   click NAME | type NAME TEXT | call METHOD ARGS | lang LANGUAGE | wait SECONDS
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    /// <summary>
    /// PrintScreen lists these names in this order, each only when GameObject.Find returns an
    /// object by that name.
    /// </summary>
    private static readonly string[] Boards = { "main_login", "user_protocol", "entry", "login", "regist", "changePwd", "changeAccount", "pay", "share" };
    /// <summary>
    /// These are the only names that "call" accepts. Single throws unless the name matches one
    /// entry, so any other method name is reported as [cannot] instead of being invoked.
    /// </summary>
    private static readonly string[] GameCalls = { "Authorize", "Pay", "Share", "GuestToNorvelinAccount", "ShowNorveLinEntry", "ShowPayMsg", "ChangeConfigAutoLogin" };
    private static NorvelinAccount panel;

    // The game's callback: prints each answer and takes the account id of a sign-in.
    private static void OnAnswer(string json)
    {
        Console.WriteLine("[game] " + json);
        NorvelinMessage.AuthResult answer = JsonConvert.DeserializeObject<NorvelinMessage.AuthResult>(json);
        // Only a "success" answer with a user id sets AccountID; a failed or cancelled answer
        // leaves the earlier id as it was.
        if (answer.result == "success" && answer.userid != null)
        {
            NorvelinSDK.getInstance().AccountID = answer.userid;
        }
    }

    public static void Main()
    {
        bool quit = false;
        // Quitting ends the loop before the next line is read, so the current line's action and
        // screen still finish.
        Application.quitting += () => quit = true;
        panel = NorvelinAccount.Create();
        panel.Authorize(true, OnAnswer);
        PrintScreen();
        string line;
        while (!quit && (line = Console.ReadLine()) != null)
        {
            // A count of 3 keeps everything after the second space in the last word: "type
            // nickname Big Bear" types "Big Bear" into nickname.
            string[] words = line.Trim().Split(' ', 3);
            try
            {
                // Missing words become empty strings, so an empty line still reaches Act and falls
                // to its default case.
                Act(words[0], words.Length > 1 ? words[1] : string.Empty, words.Length > 2 ? words[2] : string.Empty);
            }
            catch (Exception e)
            {
                // Exceptions from a reflected call come wrapped in TargetInvocationException, and
                // the inner one carries the called method's own message.
                Console.WriteLine("[cannot] " + line + ": " + (e.InnerException ?? e).Message);
            }
            PrintScreen();
        }
    }

    private static void Act(string action, string name, string text)
    {
        switch (action)
        {
            case "click":
                GameObject shown = Shown(name);
                // A Button wins over a Toggle on the same object. An object with neither leaves
                // toggle null, fails on GetComponent<Button>().onClick, and is reported as
                // [cannot].
                Toggle toggle = shown.GetComponent<Button>() == null ? shown.GetComponent<Toggle>() : null;
                if (toggle != null)
                {
                    toggle.isOn = !toggle.isOn;
                }
                else
                {
                    shown.GetComponent<Button>().onClick.Invoke();
                }
                break;
            case "type":
                Shown(name).GetComponent<InputField>().text = text;
                break;
            case "call":
                if (panel == null)
                {
                    panel = NorvelinAccount.Create();
                }
                MethodInfo method = typeof(NorvelinAccount).GetMethod(GameCalls.Single(call => call == name), BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
                ParameterInfo[] parameters = method.GetParameters();
                // The text splits into no more pieces than there are parameters, the last piece
                // taking the rest, and piece i feeds parameter i. For (bool, Action<string>),
                // "call X true" gives ["true"] and the callback slot never reads args[1]; too few
                // pieces throw IndexOutOfRangeException.
                string[] args = text.Split(' ', parameters.Length);
                method.Invoke(panel, parameters.Select((parameter, i) => parameter.ParameterType == typeof(Action<string>)
                    ? (Action<string>)OnAnswer : Convert.ChangeType(args[i], parameter.ParameterType, CultureInfo.InvariantCulture)).ToArray());
                break;
            case "lang":
                // Parsing ignores case, so "lang english" works; a name that is not in
                // LanguageType throws and is reported.
                StringTable.SetLanguageType(Enum.Parse<LanguageType>(name, true));
                StringTable.SystemWordingDataLoad();
                // Only the public static string fields that are not null after the load are
                // printed.
                foreach (FieldInfo slot in typeof(StringTable).GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(string) && f.GetValue(null) != null))
                {
                    Console.WriteLine("[wording] " + slot.Name + " = " + slot.GetValue(null));
                }
                break;
            case "wait":
                // Seconds are parsed with the invariant culture, so "0.5" needs a dot whatever the
                // machine's locale.
                FrameLoop.Run(float.Parse(name, CultureInfo.InvariantCulture));
                break;
            default:
                throw new ArgumentException("say click, type, call, lang or wait");
        }
    }

    private static GameObject Shown(string name)
    {
        return GameObject.Find(name) ?? throw new ArgumentException("nothing of that name is shown");
    }

    // Runs frames until the line's exchange with the servers is done, then shows what is on the screen.
    private static void PrintScreen()
    {
        FrameLoop.Run(0);
        if (panel == null)
        {
            Console.WriteLine("[screen] the panel is closed");
            return;
        }
        Console.WriteLine("[screen] " + string.Join(" ", Boards.Where(board => GameObject.Find(board) != null)));
        if (GameObject.Find("errBoard") != null)
        {
            Console.WriteLine("[message] " + GameObject.Find("errMsg").GetComponent<Text>().text);
        }
        // Every component goes through Describe, which gives null for any kind but Button,
        // InputField and Toggle, and those nulls are dropped.
        Console.WriteLine("[controls] " + string.Join(" ", UnityEngine.Object.FindObjectsOfType<Component>().Select(Describe).Where(c => c != null)));
    }

    private static string Describe(Component control)
    {
        string name = control.gameObject.name;
        // The checks run Button, then InputField, then Toggle. A field prints as name="text" and a
        // toggle as name[x] or name[ ].
        return control is Button ? name
            : control is InputField field ? name + "=\"" + field.text + "\""
            : control is Toggle toggle ? name + (toggle.isOn ? "[x]" : "[ ]")
            : null;
    }
}
