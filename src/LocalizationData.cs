/// <summary>
/// Filled from the reply key "Localization"; the game reads nothing from it yet.
/// </summary>
public class LocalizationData : DataObject<LocalizationData>
{
}
