/*
 * Tests StringTable's language switching, wording and table loading, label shrinking and quote
 * trimming against tables built in memory. Table assembles the binary layout the loaders read, and
 * RunToEnd drives each loader's coroutine to completion without waiting for frames. Each test
 * reads its results back from StringTable's static members after the load finishes.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using Xunit;

// The engine stand-in, the panel and StringTable keep their state in statics: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class StringTableTests
{
    // A table in the format FileDataInputStream reads; the first shortFields strings of a row have a 1-byte length.
    private static byte[] Table(int shortFields, params string[][] rows)
    {
        // Every row is flattened into one byte element, and each string is prefixed by its UTF-8
        // byte length rather than its character count.
        List<byte[]> elements = rows.Select(row => row.SelectMany((text, i) =>
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            // A short field gets a single length byte, so it must stay under 256 bytes; other
            // fields get a two-byte big-endian length, so "Sword" becomes 0x00 0x05 followed by
            // its five bytes.
            return (i < shortFields ? new[] { (byte)bytes.Length } : new[] { (byte)(bytes.Length >> 8), (byte)bytes.Length }).Concat(bytes);
        }).ToArray()).ToList();
        List<byte> table = FileDataInputStream.Header.Concat(BigEndian(rows.Length)).ToList();
        // The first element starts after the header, the row count and one 4-byte offset per row,
        // which assumes the header and count take 8 bytes together; with three rows it starts at
        // byte 20.
        int offset = 8 + 4 * rows.Length;
        foreach (byte[] element in elements)
        {
            table.AddRange(BigEndian(offset));
            offset += element.Length;
        }
        return table.Concat(elements.SelectMany(e => e)).ToArray();
    }

    private static byte[] BigEndian(int value)
    {
        // The most significant byte comes first, so 20 becomes 00 00 00 14.
        return new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
    }

    private static void RunToEnd(IEnumerator routine)
    {
        // Any values the loader yields are ignored.
        while (routine.MoveNext())
        {
        }
    }

    [Fact]
    public void LanguageChoosesWordingsZipNameAndFont()
    {
        StringTable.SetLanguageType(LanguageType.German);
        StringTable.SystemWordingDataLoad();
        Assert.Equal("GermanLanguage.zip", StringTable.GetLanguageZipName());
        Assert.Equal(LanguageType.German, NguiDynamicFont.languageType);
        Assert.Equal("Schließen", StringTable.CloseUI1);

        // Setting the field directly bypasses SetLanguageType, and the expected values show that
        // Max falls back to the Japanese zip and wordings.
        StringTable.languageType = LanguageType.Max;
        StringTable.SystemWordingDataLoad();
        Assert.Equal("JapaneseLanguage.zip", StringTable.GetLanguageZipName());
        Assert.Equal("閉じる", StringTable.CloseUI1);
    }

    [Fact]
    public void SystemWordingsLoadFromEachShippedFile()
    {
        HashSet<string> closeWords = new HashSet<string>();
        foreach (LanguageType language in System.Enum.GetValues<LanguageType>().Where(l => l != LanguageType.Max))
        {
            StringTable.SetLanguageType(language);
            StringTable.SystemWordingDataLoad();
            Assert.All(new[] { StringTable.CloseUI1, StringTable.RetryUI1, StringTable.PauseUI1, StringTable.ErrorUI1 }, Assert.NotEmpty);
            closeWords.Add(StringTable.CloseUI1);
        }
        // Eleven distinct words means that every language other than Max has its own close
        // wording.
        Assert.Equal(11, closeWords.Count);
        // This holds the wording of the last language in enum order, because the loop leaves it
        // loaded.
        Assert.Equal("Retry", StringTable.RetryUI1);
    }

    [Fact]
    public void WordingDataLoadReportsProgressAndLooksUp()
    {
        List<float> progress = new List<float>();
        byte[] table = Table(1, new[] { "LoginUI_Error", "Try again" }, new[] { "CloseUI1", "Close" }, new[] { "NoSuchCode", "x" });
        RunToEnd(StringTable.WordingDataLoad(table, table.Length, progress.Add));

        Assert.Equal(1.0f, progress.Last());
        Assert.Equal("Try again", StringTable.StringTableGetValue("LoginUI_Error"));
        Assert.Equal("Close", StringTable.GetStringTable(TableData.CLOSEUI1));
        // This code is in the table but still comes back empty, so the expectation is that rows
        // with unrecognised codes are not kept.
        Assert.Equal(string.Empty, StringTable.StringTableGetValue("NoSuchCode"));
        Assert.Equal(string.Empty, StringTable.GetStringTable(TableData.PAUSEUI1));

        byte[] notATable = Encoding.ASCII.GetBytes("PK\u0003\u0004 not a table");
        // A buffer without the table header must make the loader throw rather than yield nothing.
        Assert.Throws<InvalidDataException>(() => RunToEnd(StringTable.WordingDataLoad(notATable, notATable.Length, progress.Add)));
    }

    [Fact]
    public void StringTableLoadsOnTheFrameAndOnAThread()
    {
        // The first two fields form the key prefix, and each later non-empty field is stored under
        // prefix, underscore and its position from 1.
        byte[] table = Table(2, new[] { "item", "7", "Sword", "", "A blade", "", "" });
        RunToEnd(StringTable.StringTableLoad(table, table.Length));
        byte[] other = Table(2, new[] { "quest", "12", "", "Find the key", "", "", "Reward" });
        RunToEnd(StringTable.StringTableLoadAsync(other, other.Length));

        // Entries from the first load must survive the second one.
        Assert.Equal("Sword", StringTable.XlsDataDictionary["item7_1"]);
        Assert.Equal("A blade", StringTable.XlsDataDictionary["item7_3"]);
        Assert.False(StringTable.XlsDataDictionary.ContainsKey("item7_2"));
        Assert.Equal("Find the key", StringTable.XlsDataDictionary["quest12_2"]);
        Assert.Equal("Reward", StringTable.XlsDataDictionary["quest12_5"]);
        Assert.False(StringTable.XlsDataDictionary.ContainsKey("quest12_1"));
    }

    private static UILabel Label(string text, Transform parent = null)
    {
        UILabel label = new GameObject("label").AddComponent<UILabel>();
        label.text = text;
        label.transform.SetParent(parent);
        return label;
    }

    [Fact]
    public void LabelsShrinkToFit()
    {
        UILabel label = Label("0123456789\nline two");
        StringTable.LabelSizeCheck(ref label, 5f, 4f, false);
        // The width bound halves x, and with the flag false y is left at 1.
        Assert.Equal((0.5f, 1f), (label.transform.localScale.x, label.transform.localScale.y));
        StringTable.LabelSizeCheck(ref label, 5f, 1f, true);
        // With the flag true, both axes take the same scale.
        Assert.Equal((0.5f, 0.5f), (label.transform.localScale.x, label.transform.localScale.y));
        StringTable.LabelSizeCheck(ref label, 100f, 100f, true);
        // A roomier bound does not enlarge a label that was already shrunk.
        Assert.Equal((0.5f, 0.5f), (label.transform.localScale.x, label.transform.localScale.y));

        GameObject button = new GameObject("button");
        UILabel caption = Label("0123456789", button.transform);
        UISlicedSprite sprite = new GameObject("sprite").AddComponent<UISlicedSprite>();
        sprite.transform.SetParent(button.transform);
        sprite.transform.localScale = new Vector3(6f, 3f, 1f);
        // The sliced sprite's 6 by 3 scale sets the bounds for the sibling caption.
        StringTable.ButtonLabelSizeCheck(button, 1f, true);
        Assert.Equal((0.5f, 0.5f), (caption.transform.localScale.x, caption.transform.localScale.y));

        UILabel alone = Label("0123456789", new GameObject("bare button").transform);
        StringTable.ButtonLabelSizeCheck(alone.transform.parent.gameObject, 1f, true);
        // With no sprite under the button, the caption keeps its scale.
        Assert.Equal(1f, alone.transform.localScale.x);
    }

    [Fact]
    public void TrimDoubleQuotesTakesOnlyTheOuterOnes()
    {
        // Only the outermost pair of quotes is removed.
        Assert.Equal("say \"hi\"", StringTable.TrimDoubleQuotes("\"say \"hi\"\""));
        Assert.Equal("plain", StringTable.TrimDoubleQuotes("plain"));
    }
}
