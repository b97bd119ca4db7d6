/// <summary>
/// Static fields that the example and the tests set directly, plus generatePassword, which is the
/// MD5 hex of email, purchase and a fixed salt.
/// </summary>
public class GUIAbout
{
	public static bool unibill = true;
	public static bool unlocked;
	public static int koins;
	public static bool showOK;
	public static string messageString = string.Empty;
	public static AppStore appStore;
	public static string expiration;
	public static string gameNameKEY = UnibillHelper.gameName;

	public static string generatePassword(string email, string purchase)
	{
		return Md5.Md5Sum(email + purchase + "YOUR_PASSWORD_SALT");
	}
}
