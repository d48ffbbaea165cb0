/// <summary>
/// File names of the agent's programs, found beside the tray application.
/// </summary>
public static class ClientFileNames
{
	/// <summary>The program that encrypts a file with the secret parameters of a Smart Encryption message.</summary>
	public const string Secret = "Secret.exe";
}
