// The dynamic font of the NGUI labels, which follows the language chosen.
public static class NguiDynamicFont
{
    public static LanguageType languageType { get; private set; } = LanguageType.Max;

    public static void SetLanguageType(LanguageType type)
    {
        languageType = type;
    }
}
