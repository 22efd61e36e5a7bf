using Microsoft.AspNetCore.Components.Web;

namespace BlazorApp.Components.Pages
{
    public partial class Can
    {

    }
}
