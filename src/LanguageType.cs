/// <summary>
/// Max ends the list and is NguiDynamicFont's language until one is set.
/// </summary>
public enum LanguageType
{
    Japanese,
    Korean,
    Chinese,
    Taiwanese,
    Thai,
    French,
    German,
    Portuguese,
    Russian,
    Spanish,
    English,
    Max,
}
