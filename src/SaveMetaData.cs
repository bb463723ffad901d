/// <summary>
/// Value struct of three strings, Title, OptSubTitle and OptDescription, each null until assigned.
/// </summary>
public struct SaveMetaData
{
    public string Title;
    public string OptSubTitle;
    public string OptDescription;
}
