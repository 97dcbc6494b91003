// Stand-in for Majorsoft.Blazor.Components.Loading, which the registry does not serve: only what the pages use.
namespace Majorsoft.Blazor.Components.Loading
{
    public enum ButtonTypes
    {
        Button,
        Submit,
        Reset
    }
}
