namespace SerializedData
{
    // Writes one save file; PlatformInterface.SaveGameFunction is the one in use. May run on the
    // save thread.
    public delegate void SaveFunction(string filename, string jsonString);
}
