/*
 * Rebinds a key from the menu by clicking its button and pressing a key, then checks the button
 * text, the PlayerPrefs string under the binding's name, and KeyBindings; the reset button brings
 * back the default E.
 */
using UnityEngine;
using Xunit;

public class MainMenuTests
{
    const string InteractButton = "KeyBindings/Keys/InteractKey/Button";

    [Fact]
    public void RebindingAKeyShowsAndSavesIt()
    {
        Play play = new Play().Run("click " + InteractButton, "key F");

        Assert.Contains(InteractButton + ": F", play.Screen);
        Assert.Equal("F", PlayerPrefs.GetString("InteractKey"));
        Assert.Equal(KeyCode.F, KeyBindings.InteractKey);

        // a button that cannot be pressed is not pressed
        Shell.Find<UnityEngine.UI.Button>(InteractButton).interactable = false;
        // With the button set non-interactable, the click is refused and reported in play.Output,
        // so the following G press never replaces F.
        play.Run("click " + InteractButton, "key G");
        Assert.Equal("F", PlayerPrefs.GetString("InteractKey"));
        Assert.Contains("error: the Button at " + InteractButton + " cannot be used", play.Output);
    }

    [Fact]
    public void ResettingTheKeyBindingsBringsBackTheDefaults()
    {
        Play play = new Play().Run("click " + InteractButton, "key F", "click KeyBindings/ResetKeyBindingsButton");

        Assert.Contains(InteractButton + ": E", play.Screen);
        Assert.Equal("E", PlayerPrefs.GetString("InteractKey"));
    }
}
