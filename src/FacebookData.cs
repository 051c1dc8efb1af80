/// <summary>
/// Facebook data kept by FacebookManager; it holds nothing yet.
/// </summary>
public class FacebookData
{
}
