/*
 * Builds the MAUI host with App as the application type and registers nothing else.
 */
namespace DraveTra
{
    public static class MauiProgram
    {
        public static MauiApp CreateMauiApp()
        {
            var builder = MauiApp.CreateBuilder();
            builder
                .UseMauiApp<App>();

            return builder.Build();
        }
    }
}
