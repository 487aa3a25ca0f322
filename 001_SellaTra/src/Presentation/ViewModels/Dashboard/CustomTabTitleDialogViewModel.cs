using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SellaTra.Application.Services.Interfaces;
using System;

namespace SellaTra.Presentation.ViewModels.Dashboard
{
    /// <summary>
    /// Custom tab title dialog view model.
    /// </summary>
    public partial class CustomTabTitleDialogViewModel : ObservableObject
    {
        #region - 01 Fields -

        private readonly ILanguageService _languageService;

        #endregion

        #region - 02 Observable Properties -

        /// <summary>
        /// Dialog title text.
        /// </summary>
        [ObservableProperty]
        private string _title = string.Empty;
        #endregion
        #region - 03 Properties -

        /// <summary>
        /// Dialog mode.
        /// </summary>
        public CustomTabDialogMode Mode { get; }

        /// <summary>
        /// Window title text.
        /// </summary>
        [ObservableProperty]
        private string _windowTitle = string.Empty;
        /// <summary>
        /// Header text.
        /// </summary>
        [ObservableProperty]
        private string _headerText = string.Empty;
        /// <summary>
        /// Title label text.
        /// </summary>
        [ObservableProperty]
        private string _titleLabel = string.Empty;

        /// <summary>
        /// Title watermark text.
        /// </summary>
        [ObservableProperty]
        private string _titleWatermark = string.Empty;

        /// <summary>
        /// Confirm button text.
        /// </summary>
        [ObservableProperty]
        private string _confirmButtonText = string.Empty;
        /// <summary>
        /// Cancel button text.
        /// </summary>
        [ObservableProperty]
        private string _cancelButtonText = string.Empty;
        /// <summary>
        /// Dialog result.
        /// </summary>
        public CustomTabDialogResult Result { get; private set; } = CustomTabDialogResult.Cancel;


        #endregion

        #region - 04 Constructors -

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomTabTitleDialogViewModel"/> class.
        /// </summary>
        /// <param name="mode">Dialog mode.</param>
        /// <param name="languageService">Language service.</param>
        /// <param name="initialTitle">Initial title text.</param>
        public CustomTabTitleDialogViewModel(CustomTabDialogMode mode, ILanguageService languageService, string initialTitle = "")
        {
            Mode = mode;
            _languageService = languageService;
            // With the default empty initial title, Create mode opens blank and Confirm does
            // nothing until a title is typed.
            Title = initialTitle;

            _languageService.LanguageChanged += OnLanguageChanged;
            _languageService.DataReloaded += OnDataReloaded;

            // The text properties start empty, so they must be filled once here; afterwards the
            // two events keep them current.
            RefreshLocalizedTexts();
        }

        #endregion

        #region - 05 Methods -

        /// <summary>
        /// Refreshes all localized text values for the current language.
        /// </summary>
        private void RefreshLocalizedTexts()
        {
            // Any mode other than Create gets the rename texts.
            var isCreateMode = Mode == CustomTabDialogMode.Create;

            // Set title based on mode
            WindowTitle = isCreateMode
                ? _languageService.GetAppText("NewCustomGraphPage", "New Custom Graph Page")
                : _languageService.GetAppText("RenameCustomGraphPage", "Rename Custom Graph Page");
            // Set header based on mode (uppercase)
            HeaderText = isCreateMode
                ? _languageService.GetAppText("CreateNewCustomGraphPage", "Create New Custom Graph Page").ToUpperInvariant()
                : _languageService.GetAppText("RenameCustomGraphPage", "Rename Custom Graph Page").ToUpperInvariant();

            // Set title label based on mode
            TitleLabel = isCreateMode
                ? _languageService.GetAppText("PageTitle", "Page Title:")
                : _languageService.GetAppText("NewPageTitle", "New Page Title:");

            // Set watermark based on mode
            TitleWatermark = isCreateMode
                ? _languageService.GetAppText("EnterDescriptiveTitle", "Enter a descriptive title for your custom graph page")
                : _languageService.GetAppText("EnterNewTitle", "Enter a new title for your custom graph page");

            // Set confirm button text based on mode
            ConfirmButtonText = isCreateMode
                ? _languageService.GetAppText("Create", "Create")
                : _languageService.GetAppText("Rename", "Rename");

            // Set localized cancel button text
            CancelButtonText = _languageService.GetAppText("Cancel", "Cancel");
        }

        /// <summary>
        /// Handles language change updates.
        /// </summary>
        /// <param name="sender">Event source.</param>
        /// <param name="e">Event payload.</param>
        private void OnLanguageChanged(object? sender, Presentation.Models.Localization.SupportedLanguage e)
        {
            RefreshLocalizedTexts();
        }

        /// <summary>
        /// Handles data reload updates.
        /// </summary>
        /// <param name="sender">Event source.</param>
        /// <param name="e">Event payload.</param>
        private void OnDataReloaded(object? sender, EventArgs e)
        {
            // Texts are looked up again because reloaded service data may change what GetAppText
            // returns.
            RefreshLocalizedTexts();
        }

        /// <summary>
        /// Confirms the dialog if title is valid.
        /// </summary>
        [RelayCommand]
        private void Confirm()
        {
            // Null, empty and whitespace-only titles such as "   " leave the dialog open with
            // Result unchanged. A valid title is not trimmed, so " Sales " is kept as typed.
            if (string.IsNullOrWhiteSpace(Title))
            {
                return;
            }

            // Result is set before CloseDialog raises CloseRequested, so a handler that reads
            // Result on close already sees the choice.
            Result = CustomTabDialogResult.Confirmed;
            CloseDialog();
        }

        /// <summary>
        /// Cancels the dialog and closes it.
        /// </summary>
        [RelayCommand]
        private void Cancel()
        {
            // Set explicitly, even though Cancel is the initial value, so the last button pressed
            // is what gets recorded.
            Result = CustomTabDialogResult.Cancel;
            CloseDialog();
        }

        /// <summary>
        /// Raised when the view should close the dialog.
        /// </summary>
        public event EventHandler? CloseRequested;

        /// <summary>
        /// Requests the dialog to close.
        /// </summary>
        private void CloseDialog()
        {
            // Unsubscribe before raising CloseRequested, because the service's events hold
            // references to this view model; otherwise a closed dialog would stay reachable and
            // keep refreshing its texts.
            _languageService.LanguageChanged -= OnLanguageChanged;
            _languageService.DataReloaded -= OnDataReloaded;
            // With no subscriber nothing closes, but Result has already been recorded.
            CloseRequested?.Invoke(this, EventArgs.Empty);
        }
        #endregion
    }
}
