using System.Globalization;

namespace SellaTra.Application.Services.Interfaces
{
    /// <summary>
    /// Number separators chosen in the settings pane (user state), applied wherever numbers are
    /// shown.
    /// </summary>
    public interface INumberFormatService
    {
        /// <summary>Group separators the settings pane offers.</summary>
        IReadOnlyList<string> GroupSeparators { get; }

        /// <summary>Decimal separators the settings pane offers.</summary>
        IReadOnlyList<string> DecimalSeparators { get; }

        /// <summary>The group separator in use.</summary>
        string GroupSeparator { get; }

        /// <summary>The decimal separator in use.</summary>
        string DecimalSeparator { get; }

        /// <summary>
        /// A new, writable format with the separators in use; callers may change their copy.
        /// </summary>
        NumberFormatInfo GetNumberFormatInfo();

        /// <summary>
        /// Raised when the separators in use change (after the user state is loaded or saved).
        /// </summary>
        event EventHandler NumberFormatChanged;
    }
}
