/*
 * Declares static state for a set of UI text entries: one public string field per entry, two empty
 * dictionaries, and ConvertTable, which maps each entry's key text to a TableData value. The key
 * strings in ConvertTable spell the string field names exactly, so a name held as text can be
 * turned into the TableData type that also keys WordingDataDictionary. Every field here is set
 * only by its initializer: the strings start null, the dictionaries start empty, bis starts null,
 * isWorking starts false and m_languageType starts at LanguageType.Max.
 */
using System.Collections.Generic;
using ICSharpCode.SharpZipLib.Zip;
using UnityEngine;

public static partial class StringTable
{
    /// <summary>
    /// Starts at LanguageType.Max, not at the enum's default value, and nothing in these
    /// declarations changes it.
    /// </summary>
    private static LanguageType m_languageType = LanguageType.Max;

    /// <summary>
    /// Each string field stays null until assigned. Its name is repeated as a key in ConvertTable,
    /// so renaming a field without changing that key breaks the match between them.
    /// </summary>
    public static string CloseUI1;

    /// <summary>
    /// SystemUI numbering has gaps: 21, 22, 26 to 30, 36, 40, 41, 49 and 50 are absent.
    /// ConvertTable has the same gaps, so adding or removing a field here means keeping the two
    /// lists in step.
    /// </summary>
    public static string SystemUI1;
    public static string SystemUI2;
    public static string SystemUI3;
    public static string SystemUI4;
    public static string SystemUI5;
    public static string SystemUI6;
    public static string SystemUI7;
    public static string SystemUI8;
    public static string SystemUI9;
    public static string SystemUI10;
    public static string SystemUI11;
    public static string SystemUI12;
    public static string SystemUI13;
    public static string SystemUI14;
    public static string SystemUI15;
    public static string SystemUI16;
    public static string SystemUI17;
    public static string SystemUI18;
    public static string SystemUI19;
    public static string SystemUI20;
    public static string SystemUI23;
    public static string SystemUI24;
    public static string SystemUI25;
    public static string SystemUI31;
    public static string SystemUI32;
    public static string SystemUI33;
    public static string SystemUI34;
    public static string SystemUI35;
    public static string SystemUI37;
    public static string SystemUI38;
    public static string SystemUI39;
    public static string SystemUI42;
    public static string SystemUI43;
    public static string SystemUI44;
    public static string SystemUI45;
    public static string SystemUI46;
    public static string SystemUI47;
    public static string SystemUI48;
    public static string SystemUI51;
    public static string SystemUI52;
    public static string SystemUI53;
    public static string SystemUI54;
    public static string SystemUI55;
    public static string SystemUI56;
    public static string SystemUI57;
    public static string SystemUI58;
    public static string ErrorUI1;
    public static string ErrorUI2;
    public static string RetryUI1;
    public static string PauseUI1;
    public static string LoginUI1;
    public static string LoginUI2;
    public static string LoginUI3;
    public static string LoginUI4;
    public static string LoginUI5;
    public static string LoginUI6;
    public static string LoginUI7;
    public static string LoginUI8;
    public static string LoginUI9;
    public static string LoginUI10;
    /// <summary>
    /// The underscore name keeps its exact casing as the ConvertTable key "LoginUI_Error", which
    /// maps to TableData.LOGINUI_ERROR.
    /// </summary>
    public static string LoginUI_Error;

    /// <summary>
    /// Keyed and valued by plain strings and created empty when the class loads. The default
    /// comparer makes lookups case-sensitive.
    /// </summary>
    public static Dictionary<string, string> XlsDataDictionary = new Dictionary<string, string>();
    /// <summary>
    /// Keyed by TableData, the same type ConvertTable yields, so a key string reaches this table in
    /// two lookups: "LoginUI3" gives TableData.LOGINUI3, which then indexes here.
    /// </summary>
    public static Dictionary<TableData, string> WordingDataDictionary = new Dictionary<TableData, string>();

    /// <summary>
    /// No stream exists when the class loads; bis stays null until it is assigned.
    /// </summary>
    private static ByteArrayInputStream bis = null;

    /// <summary>
    /// Flag starts false when the class loads.
    /// </summary>
    private static bool isWorking = false;

    /// <summary>
    /// Holds 62 entries, one per string field above. Each key is the field's name, and each value
    /// is the TableData member spelled in upper case. Keys are compared case-sensitively, so
    /// "systemui1" misses. A duplicate key in this initializer would throw when the type
    /// initializes, which would leave the whole class unusable.
    /// </summary>
    private static Dictionary<string, TableData> ConvertTable = new Dictionary<string, TableData>
        {
            { "CloseUI1", TableData.CLOSEUI1 },
            { "SystemUI1", TableData.SYSTEMUI1 },
            { "SystemUI2", TableData.SYSTEMUI2 },
            { "SystemUI3", TableData.SYSTEMUI3 },
            { "SystemUI4", TableData.SYSTEMUI4 },
            { "SystemUI5", TableData.SYSTEMUI5 },
            { "SystemUI6", TableData.SYSTEMUI6 },
            { "SystemUI7", TableData.SYSTEMUI7 },
            { "SystemUI8", TableData.SYSTEMUI8 },
            { "SystemUI9", TableData.SYSTEMUI9 },
            { "SystemUI10", TableData.SYSTEMUI10 },
            { "SystemUI11", TableData.SYSTEMUI11 },
            { "SystemUI12", TableData.SYSTEMUI12 },
            { "SystemUI13", TableData.SYSTEMUI13 },
            { "SystemUI14", TableData.SYSTEMUI14 },
            { "SystemUI15", TableData.SYSTEMUI15 },
            { "SystemUI16", TableData.SYSTEMUI16 },
            { "SystemUI17", TableData.SYSTEMUI17 },
            { "SystemUI18", TableData.SYSTEMUI18 },
            { "SystemUI19", TableData.SYSTEMUI19 },
            { "SystemUI20", TableData.SYSTEMUI20 },
            { "SystemUI23", TableData.SYSTEMUI23 },
            { "SystemUI24", TableData.SYSTEMUI24 },
            { "SystemUI25", TableData.SYSTEMUI25 },
            { "SystemUI31", TableData.SYSTEMUI31 },
            { "SystemUI32", TableData.SYSTEMUI32 },
            { "SystemUI33", TableData.SYSTEMUI33 },
            { "SystemUI34", TableData.SYSTEMUI34 },
            { "SystemUI35", TableData.SYSTEMUI35 },
            { "SystemUI37", TableData.SYSTEMUI37 },
            { "SystemUI38", TableData.SYSTEMUI38 },
            { "SystemUI39", TableData.SYSTEMUI39 },
            { "SystemUI42", TableData.SYSTEMUI42 },
            { "SystemUI43", TableData.SYSTEMUI43 },
            { "SystemUI44", TableData.SYSTEMUI44 },
            { "SystemUI45", TableData.SYSTEMUI45 },
            { "SystemUI46", TableData.SYSTEMUI46 },
            { "SystemUI47", TableData.SYSTEMUI47 },
            { "SystemUI48", TableData.SYSTEMUI48 },
            { "SystemUI51", TableData.SYSTEMUI51 },
            { "SystemUI52", TableData.SYSTEMUI52 },
            { "SystemUI53", TableData.SYSTEMUI53 },
            { "SystemUI54", TableData.SYSTEMUI54 },
            { "SystemUI55", TableData.SYSTEMUI55 },
            { "SystemUI56", TableData.SYSTEMUI56 },
            { "SystemUI57", TableData.SYSTEMUI57 },
            { "SystemUI58", TableData.SYSTEMUI58 },
            { "ErrorUI1", TableData.ERRORUI1 },
            { "ErrorUI2", TableData.ERRORUI2 },
            { "RetryUI1", TableData.RETRYUI1 },
            { "PauseUI1", TableData.PAUSEUI1 },
            { "LoginUI1", TableData.LOGINUI1 },
            { "LoginUI2", TableData.LOGINUI2 },
            { "LoginUI3", TableData.LOGINUI3 },
            { "LoginUI4", TableData.LOGINUI4 },
            { "LoginUI5", TableData.LOGINUI5 },
            { "LoginUI6", TableData.LOGINUI6 },
            { "LoginUI7", TableData.LOGINUI7 },
            { "LoginUI8", TableData.LOGINUI8 },
            { "LoginUI9", TableData.LOGINUI9 },
            { "LoginUI10", TableData.LOGINUI10 },
            { "LoginUI_Error", TableData.LOGINUI_ERROR }
        };
}
