namespace App;

using System.Windows.Forms;

/// <summary>
/// Shows dialogs for view models.
/// </summary>
public interface IDialogService
{
    /// <summary>Shows the open-file dialog described by dialog over the active window; fills its FileNames on OK.</summary>
    DialogResult ShowDialog(object ownerViewModel, IOpenFileDialogSettings dialog);
}

public sealed class DialogService : IDialogService
{
    public DialogResult ShowDialog(object ownerViewModel, IOpenFileDialogSettings dialog)
    {
        using (var fileDialog = new OpenFileDialog
        {
            Filter = dialog.Filter,
            InitialDirectory = dialog.InitialDirectory,
            Title = dialog.Title,
            Multiselect = dialog.Multiselect
        })
        {
            // With no owner given, the dialog is owned by the active window (the main window).
            var result = fileDialog.ShowDialog();
            if (result == DialogResult.OK)
                dialog.FileNames = fileDialog.FileNames;
            return result;
        }
    }
}
