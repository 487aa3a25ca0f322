namespace SellaTra.Application.Services;

/// <summary>
/// The application's clock and local time zone, registered once so that services share it. It
/// keeps the system clock; a test can subclass it to pin the time or the zone.
/// </summary>
public class AppTimeProvider : TimeProvider
{
}
