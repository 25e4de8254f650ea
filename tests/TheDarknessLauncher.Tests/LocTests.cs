/*
 * Checks, in Spanish and English, that the fullscreen label and every default bind action have
 * real text rather than an empty string or the bare key.
 */
using TheDarknessLauncher.Models;
using TheDarknessLauncher.Services;

namespace TheDarknessLauncher.Tests;

public sealed class LocTests
{
    [Theory]
    [InlineData("es")]
    [InlineData("en")]
    public void EveryBindActionAndFullscreenHaveALabel(string language)
    {
        var loc = new Loc { Language = language };

        Assert.NotEqual("", loc.Fullscreen);
        // A label equal to the key name "fullscreen" counts as missing.
        Assert.NotEqual("fullscreen", loc.Fullscreen);
        foreach (var bind in KeyBind.Defaults)
        {
            var label = loc.BindAction(bind.Id);
            Assert.NotEqual("", label);
            // A label equal to the bind id means no translation was found.
            Assert.NotEqual(bind.Id, label);
        }
    }
}
