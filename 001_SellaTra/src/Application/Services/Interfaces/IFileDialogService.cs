/*
 * Picks a save file path from a suggested name; the result is nullable.
 */
using Avalonia.Controls;

namespace SellaTra.Application.Services.Interfaces
{
    public interface IFileDialogService
    {
        Task<string?> PickSavePathAsync(TopLevel? topLevel, string suggestedFileName);
    }
}
