namespace SellaTra.Application.Services.Interfaces
{
    /// <summary>
    /// Payload of SettingsChanged: the name of the setting that changed; "RefreshAll" asks
    /// listeners to reload everything.
    /// </summary>
    public class SettingsChangedEventArgs : EventArgs
    {
        public string SettingName { get; }

        public SettingsChangedEventArgs(string settingName)
        {
            SettingName = settingName;
        }
    }
}
