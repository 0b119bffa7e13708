namespace App;

/// <summary>
/// The choices and the result of an open-file dialog.
/// </summary>
public interface IOpenFileDialogSettings
{
    string Filter { get; set; }

    string InitialDirectory { get; set; }

    string Title { get; set; }

    bool Multiselect { get; set; }

    string[] FileNames { get; set; }
}

public sealed class OpenFileDialogSettings : IOpenFileDialogSettings
{
    public string Filter { get; set; }

    public string InitialDirectory { get; set; }

    public string Title { get; set; }

    public bool Multiselect { get; set; }

    public string[] FileNames { get; set; }
}
