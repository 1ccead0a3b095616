/// <summary>
/// A style as the game offers it: its data and whether the player may select it.
/// </summary>
public class Style
{
    public Styles.StyleData Data { get; private set; }

    public Style(Styles.StyleData data)
    {
        Data = data;
    }

    public bool IsUnlocked
    {
        get { return Data.UnlockData == null || PlayerDataManager.GetStyleUnlocked(Data.StyleName); }
    }

    public string UnlockDescription
    {
        get { return Data.UnlockData != null ? Data.UnlockData.Description : string.Empty; }
    }
}
