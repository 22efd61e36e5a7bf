/*
 * Drives the whole app through an in-memory host built from Program. The tests check that each
 * page and the bootstrap files are served, that two pages prerender as interactive server
 * components, and that an unknown address gets the 404 page. The last test runs one CANopen decode
 * against the example device from the settings.
 */
using System.Net;
using BlazorApp.Models;
using Microsoft.AspNetCore.Mvc.Testing;

namespace BlazorApp.Tests;

public class AppTests : IClassFixture<WebApplicationFactory<Program>>
{
    private readonly HttpClient client;

    /// <summary>
    /// IClassFixture shares one factory, and so one host, across this class's tests; each test
    /// instance gets its own client on it.
    /// </summary>
    public AppTests(WebApplicationFactory<Program> factory) => client = factory.CreateClient();

    [Fact]
    public async Task ServesEveryPageAndTheBootstrapFiles()
    {
        string[] paths = ["/", "/can", "/counter", "/weather", "/Error",
            "/bootstrap/bootstrap.min.css", "/bootstrap/bootstrap.bundle.min.js"];
        foreach (var path in paths)
        {
            var response = await client.GetAsync(path);
            // The path and status go into the message, so a failure names the address that broke.
            Assert.True(response.IsSuccessStatusCode, $"{path}: {response.StatusCode}");
            Assert.NotEmpty(await response.Content.ReadAsByteArrayAsync());
        }
    }

    [Fact]
    public async Task RendersTheCanAndCounterPagesAsInteractiveServerComponents()
    {
        // Blazor writes this comment marker into prerendered markup for components with the
        // interactive server render mode.
        Assert.Contains("<!--Blazor:{\"type\":\"server\"", await client.GetStringAsync("/can"));
        Assert.Contains("<!--Blazor:{\"type\":\"server\"", await client.GetStringAsync("/counter"));
    }

    [Fact]
    public async Task AnswersAnUnknownAddressWithTheNotFoundPage()
    {
        var response = await client.GetAsync("/no-such-page");

        Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
        Assert.Contains("404 - Page Not Found", await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public void DecodesTheExampleDeviceFromTheSettings()
    {
        // 0x185 is TPDO1 of node 5. Bytes 37 00 read as 0x0037 = 55, and FA 00 as 250, which the
        // expected string shows as 25 rpm, a factor of 0.1.
        Assert.Equal("Statusword: 55, Velocity: 25 rpm",
            CanopenDecoder.GetValue(0x185, [0x37, 0x00, 0xFA, 0x00, 0x00, 0x00], 6));
    }
}
