/*
 * Builds the app asynchronously from the command-line arguments, then runs it.
 */
using NordaFen.Api;

public class Program
{
    private static async Task Main(string[] args)
    {
        var app = await AppDaApi.ConstruirAsync(args);
        app.Run();
    }
}
