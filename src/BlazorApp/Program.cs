/*
 * Starts the Blazor server app. It registers interactive Razor components, picks the CAN backend
 * by operating system (PCAN on Windows, SocketCAN on can0 elsewhere) and loads CANopen device
 * decoders from configuration. It then sets up the HTTP pipeline and runs.
 */
using BlazorApp.Components;
using BlazorApp.Models.Canopen;
using BlazorApp.Models.Canopen.Eds;
using BlazorApp.Services.Interfaces;
using BlazorApp.Services.Linux;
using BlazorApp.Services.Windows;
using System.Collections.Concurrent;

public class Program
{
    static void Main(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);

        builder.Services.AddRazorComponents()
            .AddInteractiveServerComponents();

        string canInterface = "can0";

        // The singleton is built on first resolve, and the factory only constructs the service; it
        // does not call InitAsync.
        builder.Services.AddSingleton<ICanService>(sp =>
            OperatingSystem.IsWindows()
                ? new PcanCanService()
                : new SocketCanService(canInterface, new ConcurrentQueue<uint>()));

        // Each device described under CanopenDevices in appsettings.json decodes its node's TPDOs.
        foreach (var device in builder.Configuration.GetSection("CanopenDevices").Get<List<EdsDevice>>() ?? new())
            CanopenDeviceRegistry.Register(new EdsDeviceDecoder(device));

        var app = builder.Build();

        // The error page and HSTS apply only outside the Development environment.
        if (!app.Environment.IsDevelopment())
        {
            app.UseExceptionHandler("/Error");
            app.UseHsts();
        }

        app.UseStatusCodePagesWithReExecute("/not-found", createScopeForStatusCodePages: true);
        app.UseHttpsRedirection();
        app.UseAntiforgery();

        app.MapStaticAssets();
        app.MapRazorComponents<App>()
            .AddInteractiveServerRenderMode();

        app.Run();
    }
}
