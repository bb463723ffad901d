/// <summary>
/// Value struct holding two strings, a data path and a save-file extension; unset fields default to
/// null.
/// </summary>
public struct PersistencyConfig
{
    public string DataPath;
    public string SaveFileExtension;
}
