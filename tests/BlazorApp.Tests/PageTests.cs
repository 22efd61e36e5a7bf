/*
 * Renders the Counter and Weather pages with bUnit and checks their output after clicks or after
 * asynchronous loading.
 */
using BlazorApp.Components.Pages;
using Bunit;

namespace BlazorApp.Tests;

public class PageTests : BunitContext
{
    [Fact]
    public void CounterButtonsCountUpAndDown()
    {
        var cut = Render<Counter>();

        cut.Find("button.btn-primary").Click();
        cut.Find("button.btn-primary").Click();
        // Two clicks up and one down leave the count at 1.
        cut.Find("button.btn-danger").Click();

        Assert.Equal("Current count: 1", cut.Find("p[role=status]").TextContent);
    }

    [Fact]
    public void WeatherShowsFiveRowsOnceLoadedWithFahrenheitFromCelsius()
    {
        var cut = Render<Weather>();
        Assert.Contains("Loading...", cut.Markup);

        // Weather first shows Loading..., then fills five rows asynchronously; the test allows up
        // to five seconds.
        cut.WaitForAssertion(() => Assert.Equal(5, cut.FindAll("tbody tr").Count), TimeSpan.FromSeconds(5));
        foreach (var row in cut.FindAll("tbody tr"))
        {
            var cells = row.QuerySelectorAll("td");
            int celsius = int.Parse(cells[1].TextContent), fahrenheit = int.Parse(cells[2].TextContent);
            // The tolerance of ±1 absorbs integer display. For example, -3 °C is 26.6 °F, so 26 or
            // 27 passes.
            Assert.InRange(fahrenheit, 32 + celsius * 9 / 5.0 - 1, 32 + celsius * 9 / 5.0 + 1);
        }
    }
}
