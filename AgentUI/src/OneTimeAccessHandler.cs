namespace Agent.UI
{
    /// <summary>
    /// Handler that checks a one-time access challenge against its response.
    /// </summary>
    public delegate bool OneTimeAccessHandler(string challenge, string response);
}
