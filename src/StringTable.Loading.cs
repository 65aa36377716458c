/*
 * Keeps the current language and loads localized text into two dictionaries:
 * WordingDataDictionary, keyed by the TableData enum, and XlsDataDictionary, keyed by composed
 * strings. Every loader reads a FileDataInputStream the same way: header, then a record count,
 * then each record reached by seeking to its index. The coroutine loaders yield a frame after 8 ms
 * of work. The threaded loader passes its input through the static bis field and signals
 * completion through isWorking, which its coroutine polls. The chosen language also picks the
 * system wording file and language zip name, and separate helpers shrink labels to fit a size.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Diagnostics;
using System.Threading;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;

public static partial class StringTable
{
    // 言語をセットする
    public static LanguageType languageType {
        // The setter also passes the language to NguiDynamicFont, so writing m_languageType
        // directly would leave the font side on the old language.
        set {
            m_languageType = value;
            NguiDynamicFont.SetLanguageType(value);
        }

        get {
            return m_languageType;
        }
    }

    // 文言コードから対応するenumを返す
    public static TableData GetDefined(string tableData)
    {
        TableData defined = TableData.NONE_DATA;
        // NONE_DATA is the not-found sentinel that the setters below check before storing
        // anything.
        if (ConvertTable.TryGetValue(tableData, out defined))
        {
            return defined;
        }
        else
        {
            return TableData.NONE_DATA;
        }
    }

    public static void SetLanguageType(LanguageType langType)
    {
        languageType = langType;
    }

    // 辞書データから指定文字列を返す
    public static string GetStringTable(TableData tableData)
    {
        string str = null;
        // A key that was never loaded throws from the indexer, and the catch turns that into
        // string.Empty instead of an exception.
        try
        {
            str = WordingDataDictionary[tableData];
        }
        catch
        {
            str = string.Empty;
        }

        return str;
    }

    // 辞書データをセットする
    public static void SetStringTable(TableData tableData, string text)
    {
        // The indexer overwrites an existing entry, while the loaders use Add, which throws on a
        // duplicate key.
        WordingDataDictionary[tableData] = text;
    }

    public static void StringTableSetValue(string name, string val)
    {
        // Names starting with "@" are wording codes mapped through ConvertTable, and a duplicate
        // code makes Add throw ArgumentException, which is not caught here.
        if (name.StartsWith("@"))
        {
            TableData td = GetDefined(name);
            if (td != TableData.NONE_DATA)
            {
                WordingDataDictionary.Add(td, val);
            }
        }
        else
        {
            Type type = typeof(StringTable);
            try
            {
                // Any other name is treated as a public static field of StringTable; GetField
                // returns null for an unknown name, so nothing is stored, and the target argument
                // of SetValue is ignored for a static field.
                FieldInfo field = type.GetField(name);
                if (field != null)
                {
                    field.SetValue(type, val);
                }
            }
            catch
            {
                // Reached only when reflection throws, for example when the field cannot take a
                // string, in which case the name is tried as a wording code instead.
                TableData td = GetDefined(name);
                if (td != TableData.NONE_DATA)
                {
                    WordingDataDictionary.Add(td, val);
                }
            }
        }
    }

    public static void StringTableSetValue2(string name, string val)
    {
        // Same as the "@" branch above but without the reflection path, so plain names are only
        // stored if ConvertTable knows them.
        TableData td = GetDefined(name);
        if (td != TableData.NONE_DATA)
        {
            WordingDataDictionary.Add(td, val);
        }
    }

    public static string StringTableGetValue(string name)
    {
        TableData td = GetDefined(name);
        // An unknown name becomes NONE_DATA, which normally has no entry, so the result is
        // string.Empty.
        return GetStringTable(td);
    }

    public static IEnumerator StringTableLoad(byte[] bytes, int size)
    {
        ByteArrayInputStream bis = new ByteArrayInputStream(bytes, size);
        if (bis == null) {
            yield break;
        }

        FileDataInputStream dis = new FileDataInputStream(bis);
        // The header must be read before the count, and seekElementAt positions each record
        // independently of how much of the previous one was read.
        dis.readHeader();

        int N = dis.readInt();
        Stopwatch sw = new Stopwatch();
        sw.Start();
        for(int i = 0; i < N; ++i) {
            dis.seekElementAt(i);
            string file_name = dis.readUtf8Len1();
            string id = dis.readUtf8Len1();
            string val1 = dis.readUtf8Len2();
            string val2 = dis.readUtf8Len2();
            string val3 = dis.readUtf8Len2();
            string val4 = dis.readUtf8Len2();
            string val5 = dis.readUtf8Len2();

            try
            {
                // Keys join file name, id and the column number, so file "a", id "b" and the
                // second value give "ab_2"; empty columns get no key at all, and a duplicate key
                // throws into the catch, skipping the remaining columns of that record.
                if (val1 != string.Empty)
                    XlsDataDictionary.Add(file_name + id + "_1", val1);
                if (val2 != string.Empty)
                    XlsDataDictionary.Add(file_name + id + "_2", val2);
                if (val3 != string.Empty)
                    XlsDataDictionary.Add(file_name + id + "_3", val3);
                if (val4 != string.Empty)
                    XlsDataDictionary.Add(file_name + id + "_4", val4);
                if (val5 != string.Empty)
                    XlsDataDictionary.Add(file_name + id + "_5", val5);
            }
            catch (System.ArgumentException)
            {
            }
            catch
            {
            }

            // Time slicing: once 8 ms have passed it yields one frame and restarts the clock, so
            // roughly 30 ms of parsing spreads over about four frames.
            if (sw.ElapsedMilliseconds >= 8)
            {
                yield return null;
                sw.Reset();
                sw.Start();
            }
        }
        sw.Stop();
    }

    // Loadと違い、処理させたくないのでスレッドをとばす
    public static IEnumerator StringTableLoadAsync(byte[] bytes, int size)
    {
        // The stream goes into a static field because the worker thread's entry method takes no
        // parameter and reads it from there.
        bis = new ByteArrayInputStream(bytes, size);
        if (bis == null)
        {
            yield break;
        }

        // Set before the thread starts so the polling loop below cannot see a stale false and
        // finish at once.
        isWorking = true;

        Thread thread = new Thread(DoStringTableLoadAsync);
        // A background thread does not keep the process alive on exit.
        thread.IsBackground = true;
        thread.Priority = System.Threading.ThreadPriority.Normal;
        thread.Start();

        while (isWorking)
        {
            yield return null;
        }
    }

    private static void DoStringTableLoadAsync()
    {
        // Same record layout and key rules as StringTableLoad, without the frame budget because it
        // runs off the main thread.
        FileDataInputStream dis = new FileDataInputStream(bis);
        dis.readHeader();

        int N = dis.readInt();
        for(int i = 0; i < N; ++i) {
            dis.seekElementAt(i);
            string file_name = dis.readUtf8Len1();
            string id = dis.readUtf8Len1();
            string val1 = dis.readUtf8Len2();
            string val2 = dis.readUtf8Len2();
            string val3 = dis.readUtf8Len2();
            string val4 = dis.readUtf8Len2();
            string val5 = dis.readUtf8Len2();

            try
            {
                if (val1 != string.Empty)
                    XlsDataDictionary.Add(file_name + id + "_1", val1);
                if (val2 != string.Empty)
                    XlsDataDictionary.Add(file_name + id + "_2", val2);
                if (val3 != string.Empty)
                    XlsDataDictionary.Add(file_name + id + "_3", val3);
                if (val4 != string.Empty)
                    XlsDataDictionary.Add(file_name + id + "_4", val4);
                if (val5 != string.Empty)
                    XlsDataDictionary.Add(file_name + id + "_5", val5);
            }
            catch (System.ArgumentException)
            {
            }
            catch
            {
            }
        }

        // Releases the polling loop in StringTableLoadAsync.
        isWorking = false;
    }

    public static IEnumerator WordingDataLoad(byte[] bytes, int size, Action<float> progress)
    {

        // Clearing first lets a reload use Add without colliding with codes from the previous
        // load.
        WordingDataDictionary.Clear();

        ByteArrayInputStream bis = new ByteArrayInputStream(bytes, size);
        if (bis == null) {
            yield break;
        }

        FileDataInputStream dis = new FileDataInputStream(bis);
        dis.readHeader();

        int N = dis.readInt();
        Stopwatch sw = new Stopwatch();
        sw.Start();
        for(int i = 0; i < N; ++i) {
            dis.seekElementAt(i);
            string id = dis.readUtf8Len1();
            string wording = dis.readUtf8Len2();
            // A code that appears twice in the data throws ArgumentException here, and nothing
            // catches it.
            StringTableSetValue2(id, wording);

            if (sw.ElapsedMilliseconds >= 8) {
                // Progress is the fraction of records done, e.g. i = 250 of N = 1000 reports 0.25;
                // with N = 0 only the final 1.0 is reported.
                progress((float)i / N);
                yield return null;
                sw.Reset();
                sw.Start();
            }
        }
        sw.Stop();
        progress(1.0f);
    }

    private static string GetSystemWordingsPathOnLanguage()
    {
        string wordingFileName = string.Empty;

        // Japanese is both an explicit case and the fallback for any unlisted language.
        if (languageType == LanguageType.Japanese)
        {
            wordingFileName = "data/JapaneseWordings";
        }
        else if (languageType == LanguageType.Korean)
        {
            wordingFileName = "data/KoreanWordings";
        }
        else if (languageType == LanguageType.Chinese)
        {
            wordingFileName = "data/ChineseWordings";
        }
        else if (languageType == LanguageType.Taiwanese)
        {
            wordingFileName = "data/TaiwaneseWordings";
        }
        else if (languageType == LanguageType.Thai)
        {
            wordingFileName = "data/ThaiWordings";
        }
        else if (languageType == LanguageType.French)
        {
            wordingFileName = "data/FrenchWordings";
        }
        else if (languageType == LanguageType.German)
        {
            wordingFileName = "data/GermanWordings";
        }
        else if (languageType == LanguageType.Portuguese)
        {
            wordingFileName = "data/PortugueseWordings";
        }
        else if (languageType == LanguageType.Russian)
        {
            wordingFileName = "data/RussianWordings";
        }
        else if (languageType == LanguageType.Spanish)
        {
            wordingFileName = "data/SpanishWordings";
        }
        else if (languageType == LanguageType.English)
        {
            wordingFileName = "data/EnglishWordings";
        }
        else
        {
            wordingFileName = "data/JapaneseWordings";
        }
    
        return wordingFileName;
    }

    /// <summary>
    /// 言語ファイルのzipファイル名を取得.
    /// </summary>
    public static string GetLanguageZipName()
    {
        var zipFileName = string.Empty;

        // Japanese has no case of its own and falls under default.
        switch (languageType)
        {
        case LanguageType.Korean: zipFileName = "KoreanLanguage.zip"; break;
        case LanguageType.Chinese: zipFileName = "ChineseLanguage.zip"; break;
        case LanguageType.Taiwanese: zipFileName = "TaiwaneseLanguage.zip"; break;
        case LanguageType.Thai: zipFileName = "ThaiLanguage.zip"; break;
        case LanguageType.French: zipFileName = "FrenchLanguage.zip"; break;
        case LanguageType.German: zipFileName = "GermanLanguage.zip"; break;
        case LanguageType.Portuguese: zipFileName = "PortugueseLanguage.zip"; break;
        case LanguageType.Russian: zipFileName = "RussianLanguage.zip"; break;
        case LanguageType.Spanish: zipFileName = "SpanishLanguage.zip"; break;
        case LanguageType.English: zipFileName = "EnglishLanguage.zip"; break;
        default: zipFileName = "JapaneseLanguage.zip"; break;
        }

        return zipFileName;
    }

    public static void SystemWordingDataLoad()
    {

        string targetSystemWordings = GetSystemWordingsPathOnLanguage();

        // Runs synchronously in one call and does not clear the dictionary, so loading again
        // throws on "@" codes that are already stored.
        FileDataInputStream dis = CommonUtilBase.OpenFileDataInputStream(targetSystemWordings);
        dis.readHeader();

        int N = dis.readInt();
        for(int i = 0; i < N; ++i) {
            dis.seekElementAt(i);
            string id = dis.readUtf8Len1();
            string wording = dis.readUtf8Len2();
            StringTableSetValue(id, wording);
        }
    }

    public static void LabelSizeCheck(ref UILabel label, float x_maxSize, float y_maxSize, bool keepAspectRatio)
    {
        Vector3 scale = label.transform.localScale;

        // Rendered size is relativeSize times scale; e.g. relativeSize.x 2 at scale.x 100 gives
        // 200, and with a limit of 150 scale.x becomes 100 × 150/200 = 75.
        Vector2 actualSize = new Vector2(label.relativeSize.x * scale.x, label.relativeSize.y * scale.y);
        bool changed = false;
        if (actualSize.x > x_maxSize)
        {
            scale.x *= x_maxSize / actualSize.x;
            changed = true;
        }
        if (actualSize.y > y_maxSize)
        {
            scale.y *= y_maxSize / actualSize.y;
            changed = true;
        }
        // With keepAspectRatio set, both axes take the smaller scale so the text keeps its aspect ratio.
        if (keepAspectRatio && changed)
        {
            // If only x shrank to 75 and y stayed at 100, both axes become 75; z is kept.
            float min = Mathf.Min(scale.x, scale.y);
            scale = new Vector3(min, min, scale.z);
        }
        if (changed)
        {
            // The scale is written only when it shrank, so labels are never enlarged.
            label.transform.localScale = scale;
        }
    }

    public static void ButtonLabelSizeCheck(GameObject button, float offset, bool keepAspectRatio)
    {
        Transform parent = button.transform;
        // Each search returns the first matching component on the button or its descendants; if
        // either is missing, the label is left alone.
        UILabel label = parent.GetComponentInChildren<UILabel>();
        UISlicedSprite sprite = parent.GetComponentInChildren<UISlicedSprite>();
        if (label == null || sprite == null)
        {
            return;
        }
        Vector3 labelScale = label.transform.localScale;
        Vector3 spriteScale = sprite.transform.localScale;
        Vector2 actualSize = new Vector2(
            label.relativeSize.x * labelScale.x,
            label.relativeSize.y * labelScale.y
        );
        // The limit is the sprite's scale reduced by offset on each axis; only this local copy
        // changes, not the sprite.
        spriteScale = new Vector3(spriteScale.x - offset, spriteScale.y - offset, spriteScale.z);
        bool changed = false;
        if (actualSize.x > spriteScale.x)
        {
            labelScale.x *= spriteScale.x / actualSize.x;
            changed = true;
        }
        if (actualSize.y > spriteScale.y)
        {
            labelScale.y *= spriteScale.y / actualSize.y;
            changed = true;
        }
        if (keepAspectRatio && changed)
        {
            float min = Mathf.Min(labelScale.x, labelScale.y);
            labelScale = new Vector3(min, min, labelScale.z);
        }
        if (changed)
        {
            label.transform.localScale = labelScale;
        }
    }

    public static string TrimDoubleQuotes(string _base_text)
    {
        // Removes at most one leading and one trailing double quote, each on its own, so "\"abc\""
        // and "\"abc" both become abc and inner quotes stay.
        return Regex.Replace(_base_text, @"^""|""$", string.Empty);
    }
}
