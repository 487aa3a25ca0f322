/*
 * Code-behind for a maintenance view that shows each history entry as a text block bound to its
 * Name. It lets the user pick image files, reads each one fully into memory, and hands it to the
 * task view model behind the clicked control as a pending photo, with a content type taken from
 * the file extension.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using SellaTra.Presentation.ViewModels.Maintenance;

namespace SellaTra.Presentation.Views.Maintenance
{
    public partial class MaintenanceTodayView : UserControl
    {
        /// <summary>
        /// The history panel names its task through the entry template.
        /// </summary>
        public MaintenanceTodayView()
        {
            InitializeComponent();
            // Both template arguments are ignored, so each presented entry gets a new TextBlock
            // whose binding resolves against that entry's DataContext.
            HistoryEntryPresenter.ContentTemplate = new FuncDataTemplate<object>((_, _) => EntryTextTemplate.Build());
        }

        /// <summary>
        /// Lets the user pick pictures; each becomes a pending photo of the task, uploaded with its next save.
        /// </summary>
        private async void OnAddPhotoClick(object? sender, RoutedEventArgs e)
        {
            // The handler quietly does nothing unless the clicked control's DataContext is a task
            // and the view is attached to a top level, which supplies the storage provider.
            if (sender is not Control { DataContext: MaintenanceTodayTaskViewModel task } || TopLevel.GetTopLevel(this) is not { } topLevel)
                return;

            var files = await topLevel.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
            {
                AllowMultiple = true,
                FileTypeFilter = [FilePickerFileTypes.ImageAll]
            });
            foreach (var file in files)
            {
                // Copying into a buffer gives a byte array that stays valid after the stream is
                // disposed at the end of the iteration.
                await using var stream = await file.OpenReadAsync();
                using var buffer = new MemoryStream();
                await stream.CopyToAsync(buffer);
                task.AddPhoto(new PendingMaintenancePhoto(file.Name, ContentTypeOf(file.Name), buffer.ToArray()));
            }
        }

        /// <summary>
        /// The extension is lowercased first, so "Photo.JPG" maps to "image/jpeg". An unknown or
        /// missing extension falls back to a generic binary type.
        /// </summary>
        private static string ContentTypeOf(string fileName) => Path.GetExtension(fileName).ToLowerInvariant() switch
        {
            ".jpg" or ".jpeg" => "image/jpeg",
            ".png" => "image/png",
            ".gif" => "image/gif",
            ".bmp" => "image/bmp",
            ".webp" => "image/webp",
            _ => "application/octet-stream"
        };

        private static class EntryTextTemplate
        {
            public static Control Build()
            {
                var textBlock = new TextBlock();
                textBlock.Bind(TextBlock.TextProperty, new Binding("Name"));
                return textBlock;
            }
        }
    }
}
